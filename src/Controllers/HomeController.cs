/*
 * The home page hands the injected repository's Products, unfiltered and unsorted, to the Index
 * view as its model.
 */
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;

namespace CalviVel.Controllers
{
    public class HomeController : Controller
    {
        private IProductsRepository repository;

        public HomeController(IProductsRepository repo)
        {
            repository = repo;
        }

        public IActionResult Index()
        {
            return View(repository.Products);
        }
    }
}
