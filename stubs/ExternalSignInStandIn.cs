// Stands in for the Google, Facebook, Twitter and Microsoft sign-in services (Microsoft.AspNetCore.Authentication
// .Google / .Facebook / .Twitter / .MicrosoftAccount), which cannot be reached here. One handler under the four
// scheme names: its challenge shows a local page at /signin-<scheme> where the person types an e-mail address; that
// address is signed (NameIdentifier and Email claims) into Identity's external cookie with the challenge's
// properties (their LoginProvider item names the scheme), and the browser returns to their RedirectUri.
using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalviVel.Stubs
{
    public class ExternalSignInStandIn : RemoteAuthenticationHandler<RemoteAuthenticationOptions>
    {
        public ExternalSignInStandIn(IOptionsMonitor<RemoteAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder) { }

        private PropertiesDataFormat State => new PropertiesDataFormat(Context.RequestServices
            .GetRequiredService<IDataProtectionProvider>().CreateProtector(nameof(ExternalSignInStandIn), Scheme.Name));

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Unlike the Google, Facebook, Twitter and Microsoft handlers, which redirect to the
            // provider's sign-in page and set a correlation cookie, this challenge stays on the
            // site and carries the properties only in the protected state value.
            Response.Redirect(Options.CallbackPath + QueryString.Create("state", State.Protect(properties)));
            return Task.CompletedTask;
        }

        protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
        {
            IFormCollection form = HttpMethods.IsPost(Request.Method) ? await Request.ReadFormAsync() : null;
            string state = form != null ? form["state"] : Request.Query["state"];
            string email = form != null ? form["Email"].ToString().Trim() : "";
            AuthenticationProperties properties = State.Unprotect(state);
            if (properties == null)
            {
                return HandleRequestResult.Fail("Yêu cầu đăng nhập không hợp lệ.");
            }
            // Any non-blank typed address is taken as the identity as it stands, while the real
            // handlers read the user from the provider's answer.
            if (email != "")
            {
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, email), new Claim(ClaimTypes.Email, email) }, Scheme.Name);
                return HandleRequestResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), properties, Scheme.Name));
            }
            Response.ContentType = "text/html; charset=utf-8";
            await Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>Đăng nhập bằng " + Scheme.Name
                + "</title></head><body><h2>Đăng nhập bằng " + Scheme.Name + "</h2>"
                + (form != null ? "<p class=\"message\">Hãy nhập địa chỉ e-mail.</p>" : "")
                + "<form method=\"post\" action=\"" + Options.CallbackPath + "\"><input type=\"hidden\" name=\"state\" value=\""
                + WebUtility.HtmlEncode(state) + "\" /><p><label>E-mail <input name=\"Email\" type=\"email\" /></label></p>"
                + "<button type=\"submit\">Đăng nhập</button></form></body></html>");
            return HandleRequestResult.Handle();
        }
    }

    public static class ExternalSignInStandInExtensions
    {
        public static AuthenticationBuilder AddExternalSignInStandIn(this AuthenticationBuilder builder, params string[] schemes)
        {
            foreach (string scheme in schemes)
            {
                builder.AddRemoteScheme<RemoteAuthenticationOptions, ExternalSignInStandIn>(scheme, scheme, opts =>
                {
                    opts.CallbackPath = "/signin-" + scheme.ToLower();
                    opts.SignInScheme = IdentityConstants.ExternalScheme;
                });
            }
            return builder;
        }
    }
}
