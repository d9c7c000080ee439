/*
 * Drives the shop end to end over HTTP through the shared SiteFactory. An admin-role browser
 * creates products, a visitor fills a cart and checks out, and signed-in players list, view, print
 * and ship orders. ShopAdmin and NewProduct prepare the admin and products, while AddToCart and
 * Checkout drive one visitor's cookie session. Each test uses names from SiteFactory.Unique
 * because every test in the run shares one database that is never reset between tests.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalviVel.Models;
using Xunit;

namespace CalviVel.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// The shared factory means one host and one database for every test, so rows left by
        /// earlier tests are still present.
        /// </summary>
        private SiteFactory site = SiteFactory.Shared;

        // A registered player that boss puts in the Admins role (EditRoleUsers), signed in again so the cookie carries it.
        private async Task<Browser> ShopAdmin()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            // The role edit form posts IDs, so both the role ID and the new user's ID are read
            // straight from the database.
            string roleId = site.Db(db => db.Roles.First(r => r.Name == "Admins").Id), userId = site.Db(db => db.Users.First(u => u.UserName == name).Id);
            // The role change is posted by the boss browser from Browser.Admin, not by b, which
            // has no rights yet.
            await (await Browser.Admin()).Post("/AdminLTE/EditRoleUsers/" + roleId, "/AdminLTE/EditRoleUsers",
                ("RoleName", "Admins"), ("RoleId", roleId), ("IdsToAdd", userId));
            // The password is the one that Register posts.
            await b.Login(name, "secret1");
            return b;
        }

        private async Task<int> NewProduct(Browser admin, string name, decimal price)
        {
            // Invariant culture makes a price such as 12.5 go out as "12.5" whatever the culture
            // of the test machine is.
            await admin.Post("/Products/Product_Create", "/Products/Product_Create", ("Name", name),
                ("Category", "Shop"), ("Description", "d"), ("Price", price.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // The new ID is found by name, so the name must be unique; with duplicates First would
            // return an arbitrary match.
            return site.Db(db => db.Products.First(p => p.Name == name).ProductID);
        }

        /// <summary>
        /// The antiforgery token comes from the home page, and returnUrl is sent back as "/".
        /// </summary>
        private Task<HttpResponseMessage> AddToCart(Browser b, int id) =>
            b.Post("/", "/Cart/AddToCart", ("productID", id.ToString()), ("returnUrl", "/"));

        private static readonly (string, string)[] Address = { ("Name", "Nguyễn Văn A"), ("Line1", "12 Lê Lợi"),
            ("City", "Huế"), ("State", "TT"), ("Country", "Việt Nam"), ("PhoneNumber", "0901234567"), ("PaymentMethod", "Tiền mặt") };

        private async Task<int> Checkout(Browser b)
        {
            HttpResponseMessage done = await b.Post("/Order/Checkout", "/Order/Checkout", Address);
            Assert.Contains("Đơn hàng số", await done.Content.ReadAsStringAsync());
            // HttpClient follows the redirect, so RequestUri is the confirmation page; the query
            // is split on '=' and the second piece parsed, e.g. "?orderID=42" gives 42, which only
            // works while the query holds a single parameter.
            return int.Parse(done.RequestMessage.RequestUri.Query.Split('=')[1]);
        }

        [Fact]
        public async Task AdminListsCreatesEditsAndDeletesProducts()
        {
            Browser admin = await ShopAdmin();
            string name = SiteFactory.Unique("prod");
            int id = await NewProduct(admin, name, 12);
            Assert.Contains(name, await admin.Get("/Products/Products_List"));
            // Reposting the same name must be refused with the duplicate-product message instead
            // of creating a second row.
            string again = await admin.PostText("/Products/Product_Create", "/Products/Product_Create", ("Name", name),
                ("Category", "Shop"), ("Description", "x"), ("Price", "1"));
            Assert.Contains("This product is existed", again);
            string edited = await admin.PostText("/Products/Product_Edit/" + id, "/Products/Product_Edit/" + id, ("ProductID", id.ToString()),
                ("Name", name + "e"), ("Category", "Shop"), ("Description", "d2"), ("Price", "15"));
            Assert.Contains(name + "e has been successfully updated", edited);
            // The edited price is checked in the database as well as in the page.
            Assert.Equal(15m, site.Db(db => db.Products.First(p => p.ProductID == id).Price));
            // The delete form's token is taken from the list page.
            string deleted = await admin.PostText("/Products/Products_List", "/Products/Product_Delete", ("id", id.ToString()));
            Assert.Contains("successfully deleted", deleted);
            Assert.False(site.Db(db => db.Products.Any(p => p.ProductID == id)));
            Browser player = site.NewBrowser();
            await player.Register();
            // GetAsync is used directly to read where the redirect lands: an ordinary player ends
            // up on AccessDenied.
            HttpResponseMessage refused = await player.Client.GetAsync("/Products/Products_List");
            Assert.Contains("/Account/AccessDenied", refused.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public async Task VisitorFillsCartAndChecksOut()
        {
            Browser admin = await ShopAdmin();
            string name = SiteFactory.Unique("cart");
            int a = await NewProduct(admin, name + "a", 10);
            int c = await NewProduct(admin, name + "c", 20);
            Browser visitor = site.NewBrowser();
            // With an empty cart, checkout redirects to /Cart.
            HttpResponseMessage empty = await visitor.Client.GetAsync("/Order/Checkout");
            Assert.Equal("/Cart", empty.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(name + "a", await visitor.Get("/"));
            await AddToCart(visitor, a);
            // The add-to-cart response, after its redirect, is the page that lists the cart
            // contents.
            string cart = await (await AddToCart(visitor, c)).Content.ReadAsStringAsync();
            Assert.Contains(name + "a", cart);
            Assert.Contains(name + "c", cart);
            Assert.Contains("Giỏ hàng: 2 sản phẩm", await visitor.Get("/"));
            // The address is posted with City blanked so model validation refuses the order.
            string refused = await visitor.PostText("/Order/Checkout", "/Order/Checkout",
                Address.Select(f => f.Item1 == "City" ? ("City", "") : f).ToArray());
            Assert.Contains("The City field is required", refused);
            int order = await Checkout(visitor);
            // The expected array is in creation order, so it matches the ascending sort only while
            // a's ID is below c's.
            Assert.Equal(new[] { a, c }, site.Db(db => db.Orders.Where(o => o.OrderID == order).SelectMany(o => o.Lines).Select(l => l.ProductID.Value).OrderBy(id => id).ToArray()));
            // A successful checkout clears the cart, so the home page shows zero items.
            Assert.Contains("Giỏ hàng: 0 sản phẩm", await visitor.Get("/"));
        }

        [Fact]
        public async Task OrdersAreListedViewedPrintedAndShipped()
        {
            Browser admin = await ShopAdmin();
            Browser visitor = site.NewBrowser();
            await AddToCart(visitor, await NewProduct(admin, SiteFactory.Unique("ord"), 5));
            int order = await Checkout(visitor);
            // An anonymous visitor is redirected to the login page for each of the three order
            // pages.
            foreach (string page in new[] { "List", "OrderView?orderID=" + order, "OrderPrint?orderID=" + order })
                Assert.Contains("/Account/Login", (await visitor.Client.GetAsync("/Order/" + page)).RequestMessage.RequestUri.AbsolutePath);
            Browser staff = site.NewBrowser();
            // A plain registered player is enough to open the order pages, unlike the product
            // admin pages.
            await staff.Register();
            // The closing quote stops a short ID such as 12 from matching inside the link of order
            // 123.
            Assert.Contains("orderID=" + order + "\"", await staff.Get("/Order/List"));
            Assert.Contains("Total", await staff.Get("/Order/OrderView?orderID=" + order));
            Assert.Contains("Tax 10%", await staff.Get("/Order/OrderPrint?orderID=" + order));
            await staff.Post("/Order/List", "/Order/MarkShipped", ("orderID", order.ToString()));
            // A shipped order no longer appears in the list.
            Assert.DoesNotContain("orderID=" + order + "\"", await staff.Get("/Order/List"));
            Assert.True(site.Db(db => db.Orders.First(o => o.OrderID == order).Shipped));
        }

        [Fact]
        public async Task OrderTotalsComeFromLinePricesAndQuantities()
        {
            Browser admin = await ShopAdmin();
            string name = SiteFactory.Unique("tot");
            // Two of a at 12.5 plus one of c at 30 give a subtotal of 25 + 30 = 55.
            int a = await NewProduct(admin, name + "a", 12.5m);
            int c = await NewProduct(admin, name + "c", 30);
            Browser visitor = site.NewBrowser();
            await AddToCart(visitor, a);
            await AddToCart(visitor, a);
            await AddToCart(visitor, c);
            int order = await Checkout(visitor);
            TblOrders saved = site.Db(db => db.Orders.First(o => o.OrderID == order));
            Assert.Equal(55, saved.SubTotal);
            // The stored Tax is the rate of 10, while the page shows the amount 5.50, i.e. 10% of
            // 55, and the total 55 + 5.5 = 60.5.
            Assert.Equal(10, saved.Tax);
            Assert.Equal(60.5, saved.Total);
            string view = await admin.Get("/Order/OrderView?orderID=" + order);
            // The order page renders money with two decimals.
            Assert.Contains("<td>55.00</td>", view);
            Assert.Contains("<td>5.50</td>", view);
            Assert.Contains("<td>60.50</td>", view);
        }
    }
}
