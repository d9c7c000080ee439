using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
