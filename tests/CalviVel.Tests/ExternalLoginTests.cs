/*
 * Drives the external sign-in flow end to end through a browser client, then checks the final page
 * and the stored user, role and login rows. Each test calls SignIn, which opens a provider's login
 * route, reads the hidden state value from the page it lands on, and posts that value back with an
 * address. Every test shares one site and its settings. Each therefore uses a fresh address from
 * SiteFactory.Unique and restores every setting it changes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace CalviVel.Tests
{
    public class ExternalLoginTests
    {
        /// <summary>
        /// Every test in the class works against the same shared site and database, which is why
        /// each address is made unique per test.
        /// </summary>
        private SiteFactory site = SiteFactory.Shared;

        // Follows the provider's button to the stand-in's page and gives it the address; answers the final page.
        private static async Task<HttpResponseMessage> SignIn(Browser b, string provider, string email, string returnUrl)
        {
            // page.RequestMessage holds the last request made, so its path is wherever the login
            // route finally led, and the form is posted back to that path.
            HttpResponseMessage page = await b.Client.GetAsync("/Account/" + provider + "Login?returnUrl=" + Uri.EscapeDataString(returnUrl));
            // Captures the value of the first hidden field named state, up to its closing quote.
            string state = Regex.Match(await page.Content.ReadAsStringAsync(), "name=\"state\" value=\"([^\"]+)\"").Groups[1].Value;
            return await b.Client.PostAsync(page.RequestMessage.RequestUri.AbsolutePath, new FormUrlEncodedContent(new Dictionary<string, string>
                { ["state"] = state, ["Email"] = email }));
        }

        [Fact]
        public async Task FirstSignInMakesTheAccountAndSecondSignsStraightIn()
        {
            string email = SiteFactory.Unique("g") + "@gmail.com";
            Browser b = site.NewBrowser();
            // With /Account/SendCode asked as return address, the first sign-in must end there
            // with the address on the page. The account gets the default full name, the default
            // in-game name, role Vip0 and a Google login keyed by the address.
            HttpResponseMessage first = await SignIn(b, "Google", email, "/Account/SendCode");
            Assert.Equal("/Account/SendCode", first.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(email, await first.Content.ReadAsStringAsync());
            var made = site.Db(db => db.Users.Single(u => u.UserName == email));
            Assert.Equal(("no name", "[Cập nhật]"), (made.FullName, made.InGame));
            Assert.Equal("Vip0", site.Db(db => db.UserRoles.Where(r => r.User.UserName == email).Select(r => r.Role.Name).Single()));
            Assert.Equal("Google", site.Db(db => db.UserLogins.Single(l => l.ProviderKey == email).LoginProvider));

            // A new browser carries no cookies, so the second sign-in goes through the stored
            // login. Its LastAccessTime must be later than the value read after the first sign-in.
            Browser again = site.NewBrowser();
            HttpResponseMessage second = await SignIn(again, "Google", email, "/");
            Assert.Contains(email, await second.Content.ReadAsStringAsync());
            Assert.True(site.Db(db => db.Users.Single(u => u.UserName == email).LastAccessTime) > made.LastAccessTime);
            // The same address coming through Facebook is refused with an access message, and the
            // count below confirms no second user was made.
            Assert.Contains("Bạn không có quyền truy cập trang này", await (await SignIn(site.NewBrowser(), "Facebook", email, "/")).Content.ReadAsStringAsync());
            Assert.Equal(1, site.Db(db => db.Users.Count(u => u.Email == email)));
        }

        [Fact]
        public async Task NewAddressIsSentToRegisterWhenRegistrationIsClosed()
        {
            string email = SiteFactory.Unique("f") + "@gmail.com";
            // Registration is closed only inside the try; finally reopens it even if an assertion
            // fails, because later tests on the shared site need it open.
            site.SetSetting("ALLOW_REGISTER", "deny");
            try
            {
                HttpResponseMessage res = await SignIn(site.NewBrowser(), "Facebook", email, "/");
                Assert.Equal("/Account/Register", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("Chức năng đăng ký đã bị khóa", await res.Content.ReadAsStringAsync());
            }
            finally { site.SetSetting("ALLOW_REGISTER", "allow"); }
            // Checked after registration is reopened: the refused sign-in must have stored no
            // user.
            Assert.False(site.Db(db => db.Users.Any(u => u.UserName == email)));
        }

        [Fact]
        public async Task OutsideReturnAddressStaysOnSiteAndLockedOrTestModeIsRefused()
        {
            string email = SiteFactory.Unique("m") + "@gmail.com";
            // An absolute outside return address still ends on localhost. This sign-in also
            // creates the account the rest of the test uses.
            Assert.Equal("localhost", (await SignIn(site.NewBrowser(), "Microsoft", email, "http://example.com/")).RequestMessage.RequestUri.Host);
            site.SetSetting("TEST_MODE", "allow");
            Browser b = site.NewBrowser();
            try { Assert.Contains("chế độ Test", await (await SignIn(b, "Microsoft", email, "/")).Content.ReadAsStringAsync()); }
            finally { site.SetSetting("TEST_MODE", "no"); }
            // The same browser b is checked after each refusal; the home page must not show the
            // address, so the refused sign-in left no session.
            Assert.DoesNotContain(email, await b.Get("/"));
            // Locking is written straight to the database, so the next sign-in meets an already
            // locked account.
            site.Change(db => db.Users.First(u => u.UserName == email).IsLocked = true);
            Assert.Contains("Tài khoản đã bị khóa", await (await SignIn(b, "Microsoft", email, "/")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(email, await b.Get("/"));
        }
    }
}
