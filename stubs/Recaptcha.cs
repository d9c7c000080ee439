// Stand-in for PaulMiami.AspNetCore.Mvc.Recaptcha (not served): the reCAPTCHA check that CheckRecaptcha asks.
// Google's verification service cannot be reached here: a non-empty g-recaptcha-response (the view's
// "I'm not a robot" box) passes, an empty one is refused.
using System.Threading.Tasks;

namespace PaulMiami.AspNetCore.Mvc.Recaptcha
{
    public interface IRecaptchaValidationService
    {
        Task<bool> ValidateResponseAsync(string response, string remoteIp);
    }

    public class RecaptchaValidationService : IRecaptchaValidationService
    {
        public Task<bool> ValidateResponseAsync(string response, string remoteIp)
        {
            return Task.FromResult(!string.IsNullOrWhiteSpace(response));
        }
    }
}
