/*
 * Provides create, edit, list and delete pages for products, open only to the Admins role through
 * the class attribute. Every write goes through IProductsRepository: SaveProduct reports success
 * as a bool, and DeleteProduct returns an entity or null. Outcomes reach the next page through the
 * TempData entries "type" ("OK" or "NG") and "message". Successful writes redirect to
 * Products_List.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using Microsoft.AspNetCore.Authorization;

namespace CalviVel.Controllers
{
    [Authorize(Roles = "Admins")]
    public class ProductsController : Controller
    {
        private IProductsRepository repository;

        public ProductsController(IProductsRepository repo)
        {
            repository = repo;
        }

        public IActionResult Products_List() => View(repository.Products);

        public IActionResult Product_Create() => View();

        [HttpPost]
        public IActionResult Product_Create(TblProducts product)
        {
            if (ModelState.IsValid)
            {
                if (repository.SaveProduct(product))
                {
                    TempData["type"] = "OK";
                    TempData["message"] = $"Product { product.Name} has been successfully created.";
                    return RedirectToAction(nameof(Products_List));
                }
                else
                {
                    // A failed create sets only the message, with no "type" entry, and redirects
                    // to a blank create form, so the entered values are not kept.
                    TempData["message"] = $"Cannot create this product: {product.Name}. Possible causes are [1. This product is existed] OR [2. An error occurred while processing]";
                    return RedirectToAction(nameof(Product_Create));
                }
            }
            else
            {
                // Invalid input returns the same view with the posted product, so its values and
                // validation errors are shown again.
                return View(product);
            }
        }

        public IActionResult Product_Edit(int id)
        {
            TblProducts product = repository.Products.Where(p => p.ProductID == id).FirstOrDefault();
            if (product == null)
            {
                TempData["type"] = "NG";
                TempData["message"] = "The product is not found!";
                return RedirectToAction(nameof(Products_List));
            }
            else
            {
                return View(product);
            }
        }

        [HttpPost]
        public IActionResult Product_Edit(TblProducts product)
        {
            if (ModelState.IsValid)
            {
                // The ID is checked before saving, and a product that is not found goes back to
                // the list with a not-found message.
                TblProducts prod = repository.Products.FirstOrDefault(p => p.ProductID == product.ProductID);
                if (prod != null)
                {
                    if (repository.SaveProduct(product))
                    {
                        TempData["type"] = "OK";
                        TempData["message"] = $"Product { product.Name} has been successfully updated.";
                        return RedirectToAction(nameof(Products_List));
                    }
                    else
                    {
                        TempData["type"] = "NG";
                        TempData["message"] = $"Cannot update this product: { product.Name}. Possible causes are [1. The information related to ProductName & Category was existed] OR [2. An error occurred while processing]";
                        // A failed update stays on the edit view with the posted values, whereas a
                        // failed create redirects.
                        return View(product);
                    }
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "The product is not found!";
                    return RedirectToAction(nameof(Products_List));
                }
            }
            else
            {
                return View(product);
            }
        }

        [HttpPost]
        public IActionResult Product_Delete(int id)
        {
            // The product is loaded first so that its name is still available for the message
            // after deletion.
            TblProducts product = repository.Products.Where(p => p.ProductID == id).FirstOrDefault();
            if (product != null)
            {
                // A null result from DeleteProduct is treated as failure, and any non-null result
                // as success.
                if (repository.DeleteProduct(id) != null)
                {
                    TempData["type"] = "OK";
                    TempData["message"] = $"Product {product.Name} has been successfully deleted.";
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = $"Cannot delete this product: {product.Name}. Possible causes are [1. The relationship was established] OR [2. An error occurred while processing]";
                }
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "The product is not found!";
            }
            // Every delete outcome ends on the list page, with the result carried in TempData.
            return RedirectToAction(nameof(Products_List));
        }
    }
}
