/*
 * Handles the order lifecycle: checkout builds a TblOrders from the cart lines, prices it and
 * saves it through IOrderRepository, and Completed then clears the cart. Authorized actions list
 * unshipped orders, show or print one order by ID, and mark an order shipped. The GET Checkout
 * reads the cart from the session key "Cart", while the POST Checkout and Completed use the
 * TblCarts instance injected through the constructor. Order lookups that find no match redirect to
 * List.
 */
using System.Linq;
using System;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using CalviVel.Infrastructure;
using Microsoft.AspNetCore.Authorization;


namespace CalviVel.Controllers
{
    public class OrderController : Controller
    {
        private IOrderRepository repository;
        private TblCarts cart;
        public OrderController(IOrderRepository repoService, TblCarts cartService)
        {
            repository = repoService;
            cart = cartService;
        }

        /// <summary>
        /// Only orders not yet shipped are listed, so an order drops out of this view once
        /// MarkShipped sets its flag.
        /// </summary>
        [Authorize]
        public IActionResult List() => View(repository.Orders.Where(o => !o.Shipped));

        [Authorize]
        [HttpPost]
        public IActionResult MarkShipped(int orderID)
        {
            TblOrders order = repository.Orders
                .FirstOrDefault(o => o.OrderID == orderID);

            // An unknown ID is ignored, and either way the user returns to List.
            if (order != null)
            {
                order.Shipped = true;
                repository.SaveOrder(order);
            }

            return RedirectToAction(nameof(List));
        }

        public IActionResult Checkout()
        {
            TblCarts cart = HttpContext.Session.GetJson<TblCarts>("Cart") ?? new TblCarts();

            // A cart with no lines sends the user to the cart page, with the site root as the
            // encoded return URL, instead of showing an empty order form.
            if (cart.Lines.Count() > 0)
                return View(new TblOrders());
            else
                return Redirect("/Cart?returnUrl=" + System.Net.WebUtility.UrlEncode("/"));
        }

        [HttpPost]
        public IActionResult Checkout(TblOrders order)
        {
            // Adding a model error makes ModelState invalid, so an empty cart redisplays the form
            // instead of saving.
            if (cart.Lines.Count() == 0)
            {
                ModelState.AddModelError("", "Sorry, your cart is empty!");
            }
            if (ModelState.IsValid)
            {
                order.Lines = cart.Lines.ToArray();
                order.AccountName = "113-123456";
                order.CreatedDate = System.DateTime.Now;
                // The payment date is set seven days after the creation time.
                order.PaymentDate = order.CreatedDate.AddDays(7);

                order.ShippingFee = 0;
                order.Tax = 10;
                // The subtotal sums quantity times unit price over the lines; for example, lines
                // of 2×50 and 1×100 give 200.
                order.SubTotal = Convert.ToDouble(order.Lines.Sum(l => l.Quality * l.Product.Price));
                // Tax is a percentage of the subtotal: with subtotal 200, fee 0 and tax 10, the
                // total is 200 + 0 + 20 = 220.
                order.Total = (order.SubTotal + order.ShippingFee + (order.SubTotal * order.Tax / 100));

                int orderID = repository.SaveOrder(order);
                // SaveOrder returns an int, and only a positive value counts as success; that
                // value is passed on as orderID in the redirect route.
                if (orderID > 0)
                    return RedirectToAction(nameof(Completed), new { orderID });
                else
                {
                    TempData["message"] = "Errors has occurred.";
                    return View();
                }
            }
            else
            {
                return View(order);
            }
        }

        public IActionResult Completed(int orderID)
        {
            // The cart is emptied when the completion page is shown, which is where a successful
            // checkout redirects.
            cart.Clear();
            return View(orderID);
        }

        [Authorize]
        public IActionResult OrderView(int orderID)
        {
            // OrderView and OrderPrint load the same order and differ only in the view they
            // render.
            TblOrders order = repository.Orders.FirstOrDefault(o => o.OrderID == orderID);
            if (order != null)
                return View(order);
            else
                return RedirectToAction(nameof(List));
        }

        [Authorize]
        public IActionResult OrderPrint(int orderID)
        {
            TblOrders order = repository.Orders.FirstOrDefault(o => o.OrderID == orderID);
            if (order != null)
                return View(order);
            else
                return RedirectToAction(nameof(List));
        }
    }
}
