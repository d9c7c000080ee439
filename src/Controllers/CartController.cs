/*
 * Shows the shopping cart and adds products to it. Both actions work on the TblCarts instance that
 * dependency injection hands this controller, so the cart the page shows is the one AddToCart
 * changed.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;

namespace CalviVel.Controllers
{
    public class CartController : Controller
    {
        private IProductsRepository repository;
        private TblCarts cart;

        public CartController(IProductsRepository repo, TblCarts cartService)
        {
            repository = repo;
            cart = cartService;
        }

        public IActionResult Index(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View(cart);
        }

        [HttpPost]
        public IActionResult AddToCart(int productID, string returnUrl)
        {
            TblProducts product = repository.Products.FirstOrDefault(p => p.ProductID == productID);
            // An unknown productID adds nothing, and the action still redirects.
            if (product != null)
            {
                cart.AddItem(product, 1);
            }
            // Redirects to Index instead of rendering the cart, so a browser refresh repeats the
            // GET and not the add; returnUrl travels along.
            return RedirectToAction(nameof(Index), new { returnUrl });
        }
    }
}
