/*
 * Drives the account pages over HTTP with browser objects and checks both the pages and the
 * database. Each test registers its own player so names do not collide. Any setting a test flips
 * is put back in a finally block, because the database outlives the test. Players are registered,
 * and logged in again, with the password secret1.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace CalviVel.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// The site and database are shared with every class that reads SiteFactory.Shared, so
        /// assertions look only at rows tied to this test's own names.
        /// </summary>
        private SiteFactory site = SiteFactory.Shared;

        /// <summary>
        /// The joined role names must equal "Vip0" exactly, so a second role on a new player would
        /// fail the test.
        /// </summary>
        [Fact]
        public async Task RegisterPutsPlayerInDefaultGroupAndSignsIn()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            Assert.Contains(name, await b.Get("/"));
            string roles = site.Db(db => string.Join(",", db.UserRoles.Where(r => r.User.UserName == name).Select(r => r.Role.Name)));
            Assert.Equal("Vip0", roles);
        }

        [Fact]
        public async Task RegisterRefusesTakenOrForbiddenNameAndClosedRegistration()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            int server = site.Db(db => db.GameServers.First().ID);
            Browser other = site.NewBrowser();
            // The username is new, but the in-game name name+"ig" is the one the first
            // registration is expected to hold, so the request is refused as taken.
            string taken = await other.PostText("/Account/Register", "/Account/Register", ("UserName", "x" + name),
                ("Password", "secret1"), ("NameInGame", name + "ig"), ("GameServerID", server.ToString()));
            Assert.Contains("đã tồn tại", taken);
            string forbidden = await other.PostText("/Account/Register", "/Account/Register", ("UserName", "y" + name),
                ("Password", "secret1"), ("NameInGame", "Boss"), ("GameServerID", server.ToString()));
            Assert.Contains("không được phép đặt", forbidden);
            // Registration is closed through a database setting; the finally block reopens it even
            // if the assert fails, since later registrations on the shared site depend on it.
            site.SetSetting("ALLOW_REGISTER", "deny");
            try
            {
                string closed = await other.PostText("/Account/Register", "/Account/Register", ("UserName", "z" + name),
                    ("Password", "secret1"), ("NameInGame", "z" + name), ("GameServerID", server.ToString()));
                Assert.Contains("Chức năng đăng ký đã bị khóa", closed);
            }
            finally { site.SetSetting("ALLOW_REGISTER", "allow"); }
            // Only the taken-name and closed-registration usernames are checked here to have left
            // no user.
            Assert.False(site.Db(db => db.Users.Any(u => u.UserName == "z" + name || u.UserName == "x" + name)));
        }

        /// <summary>
        /// Logging out must remove the name from the home page. A wrong password returns the page
        /// with its error, the right one ends at the dashboard, and the seeded boss account must
        /// still log in.
        /// </summary>
        [Fact]
        public async Task LoginLogoutAndWrongPassword()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            await b.Get("/Account/Logout");
            Assert.DoesNotContain(name, await b.Get("/"));
            string wrong = await (await b.Login(name, "nope123")).Content.ReadAsStringAsync();
            Assert.Contains("xem lại Tài khoản/ Mật khẩu", wrong);
            HttpResponseMessage ok = await b.Login(name, "secret1");
            Assert.EndsWith("/AdminLTE/Index", ok.RequestMessage.RequestUri.AbsolutePath);
            Browser admin = await Browser.Admin();
            Assert.Contains("boss", await admin.Get("/"));
        }

        [Fact]
        public async Task OutsideReturnAddressStaysOnSite()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            // RequestUri is the address after the client followed the redirects, so staying on
            // localhost shows the outside return address was not used.
            Assert.Equal("localhost", (await b.Client.GetAsync("/Account/Logout?returnUrl=http%3A%2F%2Fexample.com%2F")).RequestMessage.RequestUri.Host);
            // A login posted with an outside ReturnUrl must still end at the dashboard path.
            HttpResponseMessage login = await b.Post("/Account/Login", "/Account/Login", ("Name", name), ("Password", "secret1"), ("ReturnUrl", "http://example.com/"));
            Assert.Equal("localhost/AdminLTE/Index", login.RequestMessage.RequestUri.Host + login.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public async Task LockedAccountAndTestModeAreRefused()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            await b.Get("/Account/Logout");
            // TEST_MODE refuses a player's login while boss, checked in the same window, still
            // gets in; the setting goes back to "no" afterwards.
            site.SetSetting("TEST_MODE", "allow");
            try
            {
                string page = await (await b.Login(name, "secret1")).Content.ReadAsStringAsync();
                Assert.Contains("chế độ Test", page);
                Assert.Contains("boss", await (await Browser.Admin()).Get("/"));
            }
            finally { site.SetSetting("TEST_MODE", "no"); }
            // Locking is a flag on the user row, set directly in the database; the next login must
            // show the locked message.
            site.Change(db => db.Users.First(u => u.UserName == name).IsLocked = true);
            string locked = await (await b.Login(name, "secret1")).Content.ReadAsStringAsync();
            Assert.Contains("Tài khoản đã bị khóa", locked);
        }

        [Fact]
        public async Task PagesAndStatusCodesRender()
        {
            Browser b = site.NewBrowser();
            // Unknown paths answer 404 with the site's error page for both GET and POST, through
            // the status-code re-execution set in Startup.
            HttpResponseMessage missing = await b.Client.GetAsync("/nowhere");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("Lỗi 404", await missing.Content.ReadAsStringAsync());
            HttpResponseMessage posted = await b.Client.PostAsync("/nowhere", new StringContent(""));
            Assert.Equal((HttpStatusCode.NotFound, true), (posted.StatusCode, (await posted.Content.ReadAsStringAsync()).Contains("Lỗi 404")));
            Assert.Contains("Bạn không có quyền", await b.Get("/Account/AccessDenied"));
            Assert.Contains("Gửi mã", await b.Get("/Account/SendCode"));
            Assert.Contains("CalviVel", await b.Get("/"));
        }
    }
}
