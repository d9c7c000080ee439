/*
 * Drives the player-facing gold screens over HTTP as a logged-in player, then checks the effect in
 * the database through the shared SiteFactory. Each test creates its own player with
 * NewBrowser().Player(gold), so balances can be compared exactly even though the database is
 * shared. Betting tests wrap their requests in WithOpenRoll, which points the CLC clock at a fresh
 * roll and afterwards puts the previous roll id back. Replies are parsed with Json and read with
 * Str, and AtOnce fires identical posts in parallel to check that a balance is not spent twice.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CalviVel.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalviVel.Tests
{
    // Betting, import / export requests, donations, chat, ranks, public IP and ResetVip, as a player does them.
    public class PlayerGoldTests
    {
        /// <summary>
        /// Test classes share one factory and so one database, so each test works on players it
        /// creates itself and finds rows by their user name or by a unique text.
        /// </summary>
        private SiteFactory site = SiteFactory.Shared;
        /// <summary>
        /// Every post in this class names this page as the one the request is made from, whatever
        /// endpoint it goes to.
        /// </summary>
        private const string Form = "/AdminLTE/UserImportGold";

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
        /// <summary>
        /// JsonElement.ToString gives a string's value and a number's raw text, so numeric fields
        /// such as myBalance compare as "800".
        /// </summary>
        private static string Str(JsonElement e, string name) => e.GetProperty(name).ToString();

        // A roll taking bets with the clock CLC pointing at it (roll creation is the admin's job elsewhere);
        // cancelled afterwards and the clock restored.
        private async Task WithOpenRoll(Func<int, Task> body)
        {
            // Cancels whatever roll is open, so the roll added next is the only one a bet can land
            // on.
            site.CancelOpenRolls();
            // RollStatus 1 is the open state in which the bets below are accepted.
            TblRoll roll = new TblRoll { RollStatus = 1, CreatedDate = DateTime.Now, Started_Time = DateTime.Now, UpdatedDate = DateTime.Now, Duration_Time = 5 };
            site.Change(db => db.Rolls.Add(roll));
            // Read before the change, so the finally block can point the clock back at the roll it
            // had.
            int oldRoll = site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").CURRENT_ROLL_ID);
            // RollID is read after Change has saved the roll, so it holds the id the database
            // assigned.
            site.Change(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").CURRENT_ROLL_ID = roll.RollID);
            // The body gets the roll id so it can filter transactions to this roll only.
            try { await body(roll.RollID); }
            finally
            {
                // Runs even when an assertion in the body throws, so a failed test leaves no roll
                // taking bets; this class uses status 7 to cancel.
                site.Change(db => db.Rolls.First(r => r.RollID == roll.RollID).RollStatus = 7);
                site.Change(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").CURRENT_ROLL_ID = oldRoll);
            }
        }

        [Fact]
        public async Task BetsOnBothSidesAreTransactionsOfTheCurrentRoll()
        {
            Browser b = site.NewBrowser();
            // The new player gets 1000 gold, and its id is the value the betting forms must carry
            // in UserID.
            string name = await b.Player(1000), id = site.User(name).Id;
            await WithOpenRoll(async roll =>
            {
                // PlayTaiStore and PlayXiuStore report success in type, while LuckyTai reports it
                // in message, so each reply is read where its endpoint puts it.
                Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/PlayTaiStore", ("UserID", id), ("TaiTransactionGold", "100"))), "type"));
                Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/PlayXiuStore", ("UserID", id), ("XiuTransactionGold", "50"))), "type"));
                Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/LuckyTai", ("UserID", id), ("TaiTransactionGold", "20"))), "message"));
                JsonElement xiu = Json(await b.PostText(Form, "/AdminLTE/LuckyXiu", ("UserID", id), ("XiuTransactionGold", "30")));
                // 1000 - 100 - 50 - 20 - 30 = 800: the balance returned after the fourth bet
                // already counts all four.
                Assert.Equal("800", Str(xiu, "myBalance"));
                // Each row becomes its type followed by its amount, so DAT_TAI with 100 gives
                // DAT_TAI100, in the order the posts were made.
                var bets = site.Db(db => db.TblGoldTransactions.Where(t => t.UserName == name && t.RollID == roll)
                    .OrderBy(t => t.TransactionID).Select(t => t.TransactionType + t.TransactionGold).ToList());
                Assert.Equal(new[] { "DAT_TAI100", "DAT_XIU50", "DAT_TAI20", "DAT_XIU30" }, bets);
            });
            // The stored balance matches the 800 the last reply showed.
            Assert.Equal(800, site.Gold(name));
        }

        [Fact]
        public async Task BetsAreRefusedWithoutRollZeroAmountOrAnotherPlayersId()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(1000), id = site.User(name).Id;
            site.CancelOpenRolls();
            // With no open roll every bet is refused; PlayTaiStore puts the message in message,
            // LuckyXiu puts it in text.
            Assert.Equal("Hiện tại không nhận kèo.", Str(Json(await b.PostText(Form, "/AdminLTE/PlayTaiStore", ("UserID", id), ("TaiTransactionGold", "10"))), "message"));
            Assert.Equal("Hiện tại không nhận kèo.", Str(Json(await b.PostText(Form, "/AdminLTE/LuckyXiu", ("UserID", id), ("XiuTransactionGold", "10"))), "text"));
            // The id of the seeded boss account, posted in place of the player's own id.
            string other = site.Db(db => db.Users.First(u => u.UserName == "boss").Id);
            await WithOpenRoll(async roll =>
            {
                // An amount of 0 is refused as no bet at all.
                Assert.Equal("Bạn chưa đặt cược.", Str(Json(await b.PostText(Form, "/AdminLTE/PlayXiuStore", ("UserID", id), ("XiuTransactionGold", "0"))), "message"));
                // A bet carrying another user's id is refused even though the roll is open.
                Assert.Equal("Bạn là hàng fake. Vui lòng chơi lại.", Str(Json(await b.PostText(Form, "/AdminLTE/LuckyTai", ("UserID", other), ("TaiTransactionGold", "10"))), "text"));
            });
            // None of the four refusals changed the balance or wrote a transaction.
            Assert.Equal(1000, site.Gold(name));
            Assert.False(site.Db(db => db.TblGoldTransactions.Any(t => t.UserName == name)));
        }

        [Fact]
        public async Task BetNeverTakesMoreGoldThanThePlayerHas()
        {
            Browser b = site.NewBrowser();
            // 100 gold is enough for one bet of exactly 100 and nothing after it.
            string name = await b.Player(100), id = site.User(name).Id;
            await WithOpenRoll(async roll =>
            {
                // 101 and 150 both exceed the 100 available and get the same refusal.
                Assert.Equal("Hiện tại số dư của bạn không đủ.", Str(Json(await b.PostText(Form, "/AdminLTE/PlayTaiStore", ("UserID", id), ("TaiTransactionGold", "101"))), "message"));
                Assert.Equal("Hiện tại số dư của bạn không đủ.", Str(Json(await b.PostText(Form, "/AdminLTE/LuckyXiu", ("UserID", id), ("XiuTransactionGold", "150"))), "text"));
                // A bet of exactly the whole balance is accepted and leaves 0.
                Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/PlayXiuStore", ("UserID", id), ("XiuTransactionGold", "100"))), "type"));
                // At a zero balance the refusal message differs from the insufficient-balance one
                // above.
                Assert.Equal("Hiện tại số dư của bạn không còn.", Str(Json(await b.PostText(Form, "/AdminLTE/LuckyTai", ("UserID", id), ("TaiTransactionGold", "1"))), "text"));
            });
            Assert.Equal(0, site.Gold(name));
            // Only the accepted 100 was recorded.
            Assert.Equal(100, site.Db(db => db.TblGoldTransactions.Where(t => t.UserName == name).Sum(t => t.TransactionGold)));
        }

        // The same request posted n times at once, each with its own antiforgery token.
        private static Task<string[]> AtOnce(Browser b, int n, string url, params (string, string)[] fields) =>
            Task.WhenAll(Enumerable.Range(0, n).Select(_ => b.PostText(Form, url, fields)));

        [Fact]
        public async Task ConcurrentBetsNeverSpendMoreThanTheGold()
        {
            // Each of the four betting endpoints is raced separately, each time with a new player
            // and a new roll.
            foreach (var (url, field) in new[] { ("PlayTaiStore", "TaiTransactionGold"), ("PlayXiuStore", "XiuTransactionGold"),
                ("LuckyTai", "TaiTransactionGold"), ("LuckyXiu", "XiuTransactionGold") })
            {
                Browser b = site.NewBrowser();
                string name = await b.Player(1000), id = site.User(name).Id;
                await WithOpenRoll(async roll =>
                {
                    // Six bets of 300 against 1000 gold: at most three fit (900), since a fourth
                    // would need 1200.
                    await AtOnce(b, 6, "/AdminLTE/" + url, ("UserID", id), (field, "300"));
                    int bets = site.Db(db => db.TblGoldTransactions.Where(t => t.UserName == name && t.RollID == roll).Sum(t => t.TransactionGold));
                    // Whatever number got through, the balance must equal 1000 minus the recorded
                    // bets, so no bet is charged without a row and no row exists without a charge.
                    Assert.Equal(1000 - bets, site.Gold(name));
                    Assert.True(bets <= 900, url);
                });
            }
        }

        [Fact]
        public async Task ImportRequestIsPending()
        {
            Browser b = site.NewBrowser();
            // The player starts at 0 gold, so the import request cannot depend on the balance.
            string name = await b.Player(0);
            Assert.Contains("Nạp Gold", await b.Get(Form));
            // The form post answers with a page that confirms the amount requested.
            string page = await b.PostText(Form, Form, ("UserImportGold_NumberOfGold", "500"), ("UserImportGold_ReasonForImport", "chuyển khoản"));
            Assert.Contains("Đã gửi yêu cầu Nạp 500 Gold", page);
            // UserImportGoldJson takes the same request with fields Numgold and Reasonim and
            // answers OK in message.
            Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/UserImportGoldJson", ("Numgold", "200"), ("Reasonim", "momo"))), "message"));
            // Both requests are stored as NAP_GOLD rows with GeneralStatus 1, in the order they
            // were posted.
            var rows = site.Db(db => db.TblAccountGenerals.Where(g => g.UserName == name && g.GeneralType == "NAP_GOLD" && g.GeneralStatus == 1)
                .OrderBy(g => g.GeneralID).Select(g => g.GeneralGold).ToList());
            Assert.Equal(new long[] { 500, 200 }, rows);
            // The balance is still 0: a request alone credits nothing.
            Assert.Equal(0, site.Gold(name));
        }

        [Fact]
        public async Task ImportRequestWithoutReasonOrGoldIsRefused()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(0);
            // The form refuses an empty reason.
            Assert.Contains("Thông tin Nạp Gold chưa đầy đủ.", await b.PostText(Form, Form, ("UserImportGold_NumberOfGold", "500"), ("UserImportGold_ReasonForImport", "")));
            // The JSON endpoint refuses a gold amount of 0.
            Assert.Equal("NG", Str(Json(await b.PostText(Form, "/AdminLTE/UserImportGoldJson", ("Numgold", "0"), ("Reasonim", "momo"))), "message"));
            // Neither refusal left any row for the player.
            Assert.False(site.Db(db => db.TblAccountGenerals.Any(g => g.UserName == name)));
        }

        [Fact]
        public async Task ExportRequestTakesTheGoldOnce()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(300);
            // Unlike an import, an export takes the gold at once: 300 - 100 = 200.
            await b.Post(Form, "/AdminLTE/UserAddGoldStore", ("UserExportGold_NumberOfGold", "100"), ("UserExportGold_ReasonForExport", "về MB"));
            Assert.Equal(200, site.Gold(name));
            // mygolds in the reply is the new balance, 200 - 50 = 150.
            JsonElement json = Json(await b.PostText(Form, "/AdminLTE/ExportGoldStoreJson", ("Numgold", "50"), ("Reasonex", "momo")));
            Assert.Equal("150", Str(json, "mygolds"));
            // 151 is one more than the 150 left, so it is refused and the message names the
            // amount.
            Assert.Equal("Số dư không đủ để rút 151 Gold.", Str(Json(await b.PostText(Form, "/AdminLTE/ExportGoldStoreJson", ("Numgold", "151"), ("Reasonex", "momo"))), "message"));
            // The form refuses 151 too; it answers with a page, so only the balance is checked.
            await b.Post(Form, "/AdminLTE/UserAddGoldStore", ("UserExportGold_NumberOfGold", "151"), ("UserExportGold_ReasonForExport", "về MB"));
            Assert.Equal(150, site.Gold(name));
            var rows = site.Db(db => db.TblAccountGenerals.Where(g => g.UserName == name && g.GeneralType == "RUT_GOLD" && g.GeneralStatus == 1)
                .OrderBy(g => g.GeneralID).Select(g => g.GeneralGold).ToList());
            // Only the two accepted exports became RUT_GOLD rows.
            Assert.Equal(new long[] { 100, 50 }, rows);
            // Both endpoints refuse a negative amount, so an export cannot raise the balance.
            Assert.Equal("NG", Str(Json(await b.PostText(Form, "/AdminLTE/ExportGoldStoreJson", ("Numgold", "-50"), ("Reasonex", "momo"))), "type"));
            await b.Post(Form, "/AdminLTE/UserAddGoldStore", ("UserExportGold_NumberOfGold", "-50"), ("UserExportGold_ReasonForExport", "về MB"));
            Assert.Equal(150, site.Gold(name));
            // The balance is reset to 100 for the race, so only one of the eight exports of 60
            // fits.
            site.Change(db => db.Users.First(u => u.UserName == name).MyGolds = 100);
            await AtOnce(b, 8, "/AdminLTE/ExportGoldStoreJson", ("Numgold", "60"), ("Reasonex", "momo"));
            // This sum has no status filter, so it includes the earlier 100 and 50: 150 + 60 =
            // 210, with 100 - 60 = 40 left.
            Assert.Equal(210, site.Db(db => db.TblAccountGenerals.Where(g => g.UserName == name && g.GeneralType == "RUT_GOLD").Sum(g => g.GeneralGold)));
            Assert.Equal(40, site.Gold(name));
        }

        [Fact]
        public async Task DonateIsStoredAndListedByDate()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(100);
            // The unique text lets the test pick its own entry out of a history shared with other
            // tests.
            string reason = SiteFactory.Unique("ủng hộ ");
            // 49 is refused and 60 accepted, so the smallest donation allowed lies between them.
            Assert.Equal("NG", Str(Json(await b.PostText(Form, "/AdminLTE/PlayDonateStore", ("InputGoldForDonate", "49"), ("ReasonForDonate", reason))), "type"));
            Assert.Equal("OK", Str(Json(await b.PostText(Form, "/AdminLTE/PlayDonateStore", ("InputGoldForDonate", "60"), ("ReasonForDonate", reason))), "type"));
            Assert.Equal(40, site.Gold(name));
            // One donation writes a DONATE account row and a DONATE profit row of the same amount.
            Assert.Equal(60, site.Db(db => db.TblAccountGenerals.Single(g => g.UserName == name && g.GeneralType == "DONATE").GeneralGold));
            Assert.Equal(60, site.Db(db => db.AccountProfits.Single(p => p.UserName == name && p.ProfitType == "DONATE").ProfitGold));
            // The history is requested for the span from today to tomorrow, which includes the
            // donation just made.
            string day = DateTime.Now.ToString("yyyy-MM-dd"), next = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            // A separate admin browser reads the history, not the donating player.
            JsonElement history = Json(await (await Browser.Admin()).Get("/AdminLTE/HistoryDonateTcoin?createDatebyDate=" + day + "&toCreateDateDate=" + next));
            Assert.Contains(history.GetProperty("listTransaction").EnumerateArray(),
                d => Str(d, "reasonForDonate") == reason && Str(d, "inputGoldForDonate") == "60");
        }

        [Fact]
        public async Task UserDonateMovesGoldToAnotherPlayer()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(100);
            // The recipient starts at 0, so the 30 it receives is its whole balance.
            string toName = await site.NewBrowser().Player(0);
            // Touser is the recipient's in-game name, which for players made by Player is the user
            // name followed by ig.
            JsonElement json = Json(await b.PostText(Form, "/AdminLTE/UserDonate", ("Touser", toName + "ig"), ("Numgold", "30"), ("Reasonim", "quà")));
            Assert.Equal("OK", Str(json, "message"));
            Assert.Equal(70, site.Gold(name));
            Assert.Equal(30, site.Gold(toName));
            // The 30 sent is also added to the sender's GoldLost.
            Assert.Equal(30, site.Db(db => db.Users.First(u => u.UserName == name).GoldLost));
            // Each side gets its own row: DONATE_TO_USER for the sender, holding the note, and
            // USER_DONATE for the recipient, naming the sender's in-game name.
            Assert.Contains("Ghi chú: quà", site.Db(db => db.TblAccountGenerals.Single(g => g.UserName == name && g.GeneralType == "DONATE_TO_USER").GeneralReason));
            Assert.Contains(name + "ig", site.Db(db => db.TblAccountGenerals.Single(g => g.UserName == toName && g.GeneralType == "USER_DONATE").GeneralReason));
        }

        [Fact]
        public async Task ConcurrentDonationsSpendTheGoldOnce()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(100);
            string toName = await site.NewBrowser().Player(0);
            // Five donations of 60 from 100 gold, of which only one fits.
            await AtOnce(b, 5, "/AdminLTE/UserDonate", ("Touser", toName + "ig"), ("Numgold", "60"), ("Reasonim", "quà"));
            int sent = site.Db(db => db.TblAccountGenerals.Count(g => g.UserName == name && g.GeneralType == "DONATE_TO_USER"));
            // One row, 100 - 60 = 40 left, and the recipient received 60 exactly once.
            Assert.Equal((1, 40L, 60L), (sent, site.Gold(name), site.Gold(toName)));
            site.Change(db => db.Users.First(u => u.UserName == name).MyGolds = 100);
            // The same race on PlayDonateStore after resetting the balance to 100.
            await AtOnce(b, 5, "/AdminLTE/PlayDonateStore", ("InputGoldForDonate", "60"), ("ReasonForDonate", "ủng hộ"));
            long donated = site.Db(db => db.TblAccountGenerals.Where(g => g.UserName == name && g.GeneralType == "DONATE").Sum(g => g.GeneralGold));
            Assert.Equal((60L, 40L), (donated, site.Gold(name)));
        }

        [Fact]
        public async Task DonationToOneselfOrUnknownNameIsRefused()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(100);
            // The sender's own in-game name is refused.
            JsonElement self = Json(await b.PostText(Form, "/AdminLTE/UserDonate", ("Touser", name + "ig"), ("Numgold", "10"), ("Reasonim", "")));
            Assert.Equal("NG", Str(self, "message"));
            // A name with no account is refused, with errmsg naming it.
            JsonElement unknown = Json(await b.PostText(Form, "/AdminLTE/UserDonate", ("Touser", "x" + name), ("Numgold", "10"), ("Reasonim", "")));
            Assert.Equal("Không có nhân vật nào tên: x" + name, Str(unknown, "errmsg"));
            string toName = await site.NewBrowser().Player(0);
            // A negative amount to a real player is refused, so a donation cannot pull gold from
            // the recipient.
            Assert.Equal("NG", Str(Json(await b.PostText(Form, "/AdminLTE/UserDonate", ("Touser", toName + "ig"), ("Numgold", "-10"), ("Reasonim", ""))), "message"));
            Assert.Equal(0, site.Gold(toName));
            Assert.Equal(100, site.Gold(name));
            // None of the three refusals wrote a row for the sender.
            Assert.False(site.Db(db => db.TblAccountGenerals.Any(g => g.UserName == name)));
        }

        [Fact]
        public async Task ChatMessageIsStoredAndShown()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(0), id = site.User(name).Id;
            string text = SiteFactory.Unique("xin chao ");
            // The posted fields name boss and the SuperAdmins role, but the stored row must
            // describe the player who is logged in.
            JsonElement json = Json(await b.PostText(Form, "/AdminLTE/SendMessage", ("Chatuserid", site.User("boss").Id), ("Chatingame", "boss"),
                ("Chatusername", "boss"), ("Rname", "SuperAdmins"), ("Message", text)));
            Assert.Equal("OK", Str(json, "message"));
            TblChatMessage stored = site.Db(db => db.ChatMessages.Single(m => m.Message == text));
            // Id, in-game name, user name and both role names come from the sender's own account,
            // which is Vip0 for a new player.
            Assert.Equal((id, name + "ig", name, "Vip0", "Vip0"), (stored.UserID, stored.UserInGame, stored.UserName, stored.RoleName, stored.RoleNameFake));
            // The previous-messages reply carries the text in koQ_Rolled.
            Assert.Contains(text, Str(Json(await b.Get("/AdminLTE/GetPreviousMessage")), "koQ_Rolled"));
        }

        [Fact]
        public async Task RanksListPlayersByRoleAndGoldLost()
        {
            Browser b = site.NewBrowser();
            string name = await b.Player(0);
            Browser vip1 = site.NewBrowser();
            // A second player, moved from its role into Vip1 below.
            string vipName = await vip1.Register();
            site.Change(db =>
            {
                // A GoldLost far above int's maximum of 2147483647.
                db.Users.First(u => u.UserName == name).GoldLost = 900000000000;
                // The in-game names contain HTML tags, which must come back encoded in the ranks,
                // as both assertions check.
                db.Users.First(u => u.UserName == name).InGame = "<b>" + name + "ig</b>";
                db.Users.First(u => u.UserName == vipName).GoldLost = 777;
                db.Users.First(u => u.UserName == vipName).InGame = "<i>" + vipName + "ig</i>";
                // The role is swapped by removing the user's role row and adding a Vip1 row with
                // the same user id.
                AppUserRoles row = db.UserRoles.First(r => r.User.UserName == vipName);
                db.UserRoles.Remove(row);
                db.UserRoles.Add(new AppUserRoles { UserId = row.UserId, RoleId = db.Roles.First(r => r.Name == "Vip1").Id });
            });
            Assert.Contains("&lt;b&gt;" + name + "ig&lt;/b&gt;", Str(Json(await b.Get("/AdminLTE/GetRanks")), "topvip1"));
            // GetRanks2 lists the Vip1 player in admin as its in-game name, a colon and its
            // GoldLost followed by $.
            Assert.Contains("&lt;i&gt;" + vipName + "ig&lt;/i&gt;: 777$", Str(Json(await b.Get("/AdminLTE/GetRanks2")), "admin"));
        }

        [Fact]
        public async Task PublicIpComesFromTheCheckipServer()
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener checkip = new HttpListener();
            checkip.Prefixes.Add("http://127.0.0.1:" + port + "/");
            checkip.Start();
            // Answers exactly one request, with a page that carries the caller's address.
            Task answer = Task.Run(async () =>
            {
                HttpListenerContext ctx = await checkip.GetContextAsync();
                byte[] body = Encoding.UTF8.GetBytes("<body>Current IP Address: " + ctx.Request.RemoteEndPoint.Address + "</body>");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            // The site's own configuration is changed in memory, so GetPublicIP queries the local
            // listener.
            IConfiguration config = site.Services.GetRequiredService<IConfiguration>();
            string old = config["Data:CheckIP:Url"];
            config["Data:CheckIP:Url"] = "http://127.0.0.1:" + port + "/";
            try
            {
                Browser b = site.NewBrowser();
                await b.Player(0);
                Assert.Equal("127.0.0.1", Str(Json(await b.Get("/AdminLTE/GetPublicIP")), "publicip"));
            }
            finally
            {
                // Restored even on failure, because the configuration belongs to the shared
                // factory.
                config["Data:CheckIP:Url"] = old;
                checkip.Stop();
            }
        }

        [Fact]
        public async Task ResetVipTakesPlayersOutOfVipRoles()
        {
            Browser p = site.NewBrowser();
            string name = await p.Player(0);
            // Non-zero counters, so the reset has something visible to clear.
            site.Change(db => { AppUser u = db.Users.First(x => x.UserName == name); u.SportingTai = 3; u.SportingVIPWeek = 2; });
            // Redirects are not followed, so the redirect ResetVip answers with can be read from
            // Location.
            Browser admin = new Browser(site.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }));
            await admin.Login("boss", SiteFactory.AdminPassword);
            HttpResponseMessage res = await admin.Client.GetAsync("/AdminLTE/ResetVip");
            Assert.Equal("/AdminLTE/ResetVipAccounts", res.Headers.Location.OriginalString);
            // The player has lost every role row.
            Assert.False(site.Db(db => db.UserRoles.Any(r => r.User.UserName == name)));
            Assert.Equal(0, site.Db(db => db.Users.First(x => x.UserName == name).SportingTai + db.Users.First(x => x.UserName == name).SportingVIPWeek));
            // The admin account keeps exactly one role, SuperAdmins.
            Assert.Equal("SuperAdmins", site.Db(db => db.UserRoles.Where(r => r.User.UserName == "boss").Select(r => r.Role.Name).Single()));
        }
    }
}
