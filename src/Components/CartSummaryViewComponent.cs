/*
 * Renders the cart summary view, passing the TblCarts instance injected through the constructor as
 * the view model.
 */
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;

namespace CalviVel.Components
{
    public class CartSummaryViewComponent : ViewComponent
    {
        private TblCarts cart;
        public CartSummaryViewComponent(TblCarts cartService)
        {
            cart = cartService;
        }
        public IViewComponentResult Invoke()
        {
            return View(cart);
        }
    }
}
