/*
 * Shows an error page for the HTTP status code in /StatusCode/{statusCode} and logs the code
 * together with the original request path.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CalviVel.Controllers
{
    public class StatusCodeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        public StatusCodeController(ILogger<HomeController> logger)
        {
            _logger = logger;
        }

        [Route("/StatusCode/{statusCode}")]
        public IActionResult Index(int statusCode)
        {
            // The feature is null when the route is requested directly, and the original path is
            // then logged as empty.
            var re = HttpContext.Features.Get<IStatusCodeReExecuteFeature>();
            _logger.LogInformation($"Unexpected Status Code: {statusCode}, OriginalPath: {re?.OriginalPath}");
            return View(statusCode);
        }
    }
}
