/*
 * Settles rolls through the admin screens as boss, then checks balances, bet amounts, logs and
 * profit rows in the database. NewRoll creates the rolls and site.Bet writes the bets without
 * touching the players' balances. The helpers Bets, Logs and Profit read back the result for one
 * roll. Players from Player start at 1000 gold, so a winning bet of 100 shows as 1195 and the 5
 * kept shows in Profit. Many tests end with CancelOpenRolls, so the rolls they made do not reach
 * other tests on the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CalviVel.Models;
using Xunit;

namespace CalviVel.Tests
{
    // Closing the betting of a roll (chốt kèo) and settling it for Tài or Xỉu, as boss from RollingControl.
    // The bets are written straight into the database: placing them is another screen's job.
    public class SettlementTests
    {
        private SiteFactory site = SiteFactory.Shared;
        /// <summary>
        /// The page whose token the settlement posts are made from.
        /// </summary>
        private const string Control = "/AdminLTE/RollingControl";

        private int NewRoll(int status = 1)
        {
            // Started a minute ago; TAI_XIU stays empty until a settlement writes TAI or XIU.
            var roll = new TblRoll { RollStatus = status, TAI_XIU = "", Started_Time = DateTime.Now.AddMinutes(-1),
                CreatedDate = DateTime.Now, ChotKeoDate = DateTime.Now, UpdatedDate = DateTime.Now };
            // An open roll (status 1) gets Finished_Time equal to its start; any other status gets
            // the current time.
            roll.Finished_Time = status == 1 ? roll.Started_Time : DateTime.Now;
            site.Change(db => db.Rolls.Add(roll));
            // Change saves the roll, so RollID now holds the database's id.
            return roll.RollID;
        }

        // A roll whose betting is closed: a bets Tài 100, b bets Xỉu 100.
        private int ClosedRoll(string a, string b)
        {
            // Status 2 is the closed state the settling actions require.
            int roll = NewRoll(2);
            site.Bet(a, roll, "DAT_TAI", 100, 30);
            site.Bet(b, roll, "DAT_XIU", 100, 20);
            return roll;
        }

        /// <summary>
        /// Amounts of one roll's bets of one type, earliest CreatedDate first, so cuts taken from
        /// the latest bets show at the end.
        /// </summary>
        private int[] Bets(int roll, string type) => site.Db(db => db.TblGoldTransactions.Where(t => t.RollID == roll && t.TransactionType == type)
            .OrderBy(t => t.CreatedDate).Select(t => t.TransactionGold).ToArray());
        /// <summary>
        /// Log rows as user:result:gold, joined by commas in insert order; an empty string when the
        /// roll has none.
        /// </summary>
        private string Logs(int roll) => site.Db(db => string.Join(",", db.LogTransactions.Where(l => l.RollID == roll)
            .OrderBy(l => l.ID).Select(l => l.UserName + ":" + l.ResultType + ":" + l.GoldGet)));
        /// <summary>
        /// Sum of the AccountProfits rows written for the roll.
        /// </summary>
        private long Profit(int roll) => site.Db(db => db.AccountProfits.Where(p => p.RollID == roll).Sum(p => p.ProfitGold));

        private static async Task<JsonElement> Json(HttpResponseMessage res) =>
            JsonDocument.Parse(await res.Content.ReadAsStringAsync()).RootElement;

        /// <summary>
        /// HAVE_REPLAY on the CLC clock decides whether OpenRoll opens a new roll, as
        /// ReplayOpensANewRoll checks.
        /// </summary>
        private void SetClockReplay(bool on) => site.Change(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").HAVE_REPLAY = on);

        // A stored user name that Identity's validator refuses: userManager.UpdateAsync fails for this player.
        private void RefuseUpdates(string name, bool refuse) =>
            site.Change(db => db.Users.First(u => u.UserName == (refuse ? name : name + " ")).UserName = refuse ? name + " " : name);

        /// <summary>
        /// FinishKhi takes a JSON body holding Rollid and is posted without a form; ChangeStatus
        /// and FinishDalneVioData take the roll in field id, and every other action in Rollid.
        /// </summary>
        private Task<HttpResponseMessage> Settle(Browser admin, string action, int roll) => action == "FinishKhi"
            ? admin.Client.PostAsync("/AdminLTE/FinishKhi", new StringContent("{\"Rollid\":" + roll + "}", Encoding.UTF8, "application/json"))
            : admin.Post(Control, "/AdminLTE/" + action, (action == "ChangeStatus" || action == "FinishDalneVioData" ? "id" : "Rollid", roll.ToString()));

        [Fact]
        public async Task ChotKeoClosesBettingAndRefundsTheLargerSide()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int roll = NewRoll();
            // The expected orders in these tests treat the larger last argument of Bet as the
            // earlier bet: here a's 50 comes before b's 40.
            site.Bet(a, roll, "DAT_TAI", 100, 50);
            site.Bet(b, roll, "DAT_TAI", 200, 40);
            site.Bet(b, roll, "DAT_XIU", 150, 30);
            Browser admin = await Browser.Admin();
            // The control page contains the ChotKeo address.
            Assert.Contains("/AdminLTE/ChotKeo", await admin.Get(Control));
            // Tài has 300 against Xỉu's 150, so closing refunds the 150 difference from the latest
            // Tài bet, b's 200, which drops to 50.
            JsonElement res = await Json(await admin.Post(Control, "/AdminLTE/ChotKeo", ("Rollid", roll.ToString())));
            Assert.Equal("OK", res.GetProperty("error").GetString());
            // The first ckok entry names b, whose bet was cut.
            Assert.Equal(b, res.GetProperty("ckok")[0].GetProperty("usernameclient").GetString());
            TblRoll closed = site.Roll(roll);
            // Status 2, both sides at 150 after the refund, two Tài bettors and one Xỉu bettor.
            Assert.Equal((2, 150L, 150L, 2, 1), (closed.RollStatus, closed.Total_TAI, closed.Total_XIU, closed.Total_Nguoi_Dat_TAI, closed.Total_Nguoi_Dat_XIU));
            Assert.Equal(new[] { 100, 50 }, Bets(roll, "DAT_TAI"));
            // b gets the 150 back: 1000 + 150.
            Assert.Equal(1150, site.User(b).MyGolds);
            Assert.Equal(b + ":Trả lại:150", Logs(roll));
            // The roll stays at status 2, so it is cancelled for the tests that follow.
            site.CancelOpenRolls();
        }

        [Fact]
        public async Task RefundGoesToTheLastBetsInTimeOrder()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int roll = NewRoll();
            // Xỉu has 300 against Tài's 150, so 150 comes off the Xỉu bets, starting from the
            // latest.
            site.Bet(a, roll, "DAT_XIU", 100, 50);
            site.Bet(b, roll, "DAT_XIU", 100, 40);
            site.Bet(a, roll, "DAT_XIU", 100, 30);
            site.Bet(b, roll, "DAT_TAI", 150, 20);
            Browser admin = await Browser.Admin();
            // CloseRoll is posted from a form with field id and answers with a page instead of
            // JSON.
            string page = await admin.PostText(Control, "/AdminLTE/CloseRoll", ("id", roll.ToString()));
            Assert.Contains("Đã chốt kèo thành công.", page);
            // The latest bet, a's third, goes from 100 to 0, and b's from 100 to 50: 100 + 50 =
            // 150.
            Assert.Equal(new[] { 100, 50, 0 }, Bets(roll, "DAT_XIU"));
            // a gets 100 and b gets 50 back on top of 1000.
            Assert.Equal((1100L, 1050L), (site.User(a).MyGolds, site.User(b).MyGolds));
            Assert.Equal(2, site.Roll(roll).RollStatus);
            site.CancelOpenRolls();
        }

        // The round from the screens: boss's gold through ImportGoldByAdmin, equal bets from the dashboard, ChotKeo, ChangeStatus.
        [Fact]
        public async Task RoundFromTheScreensWithEqualSides()
        {
            // No other open roll may compete with the one CreateRoll makes.
            site.CancelOpenRolls();
            Browser admin = await Browser.Admin(), pa = site.NewBrowser(), pb = site.NewBrowser();
            await admin.Post(Control, "/AdminLTE/CreateRoll");
            // The roll just created is taken to be the one with the highest id.
            int roll = site.Db(db => db.Rolls.Max(r => r.RollID));
            // Registered players start without gold, so the 500 boss imports is their whole
            // balance.
            string a = await pa.Register(), b = await pb.Register();
            foreach (string n in new[] { a, b })
                await admin.Post("/AdminLTE/ImportGoldManagement", "/AdminLTE/ImportGoldByAdmin", ("AdminImport_Username", n), ("AdminImport_NumberOfGold", "500"));
            // These bets go through the dashboard endpoints, so unlike site.Bet they take the 100
            // from the balance.
            await pa.Post("/AdminLTE/Index", "/AdminLTE/PlayTaiStore", ("UserID", site.User(a).Id), ("TaiTransactionGold", "100"));
            await pb.Post("/AdminLTE/Index", "/AdminLTE/PlayXiuStore", ("UserID", site.User(b).Id), ("XiuTransactionGold", "100"));
            JsonElement ck = await Json(await admin.Post(Control, "/AdminLTE/ChotKeo", ("Rollid", roll.ToString())));
            // Equal sides, so nothing is refunded.
            Assert.Equal((100, 100), (ck.GetProperty("goldTotalTai").GetInt64(), ck.GetProperty("goldTotalXiu").GetInt64()));
            Assert.Equal((100L, 100L), (site.Roll(roll).Total_TAI, site.Roll(roll).Total_XIU));
            Assert.Contains("Đã kết thúc vòng roll.", await admin.PostText(Control, "/AdminLTE/ChangeStatus", ("id", roll.ToString())));
            // a: 500 - 100 + 195 = 595; b keeps 400, and its GoldLost rises by the 100 lost.
            Assert.Equal((595L, 400L, 100L), (site.User(a).MyGolds, site.User(b).MyGolds, site.User(b).GoldLost));
            Assert.Equal(a + ":Thắng:195," + b + ":Thua:0", Logs(roll));
            // Of the 200 staked, 5 (200 - 195) is kept as the roll's profit, and ChangeStatus
            // settled for Tài with status 3.
            Assert.Equal((3, "TAI", 5L), (site.Roll(roll).RollStatus, site.Roll(roll).TAI_XIU, Profit(roll)));
        }

        [Fact]
        public async Task FinishKhiPaysTaiWinnersByPercentReturn()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int roll = ClosedRoll(a, b);
            Browser admin = await Browser.Admin();
            var json = new StringContent("{\"Rollid\":" + roll + "}", Encoding.UTF8, "application/json");
            JsonElement res = await Json(await admin.Client.PostAsync("/AdminLTE/FinishKhi", json));
            Assert.Equal("OK", res.GetProperty("ecode").GetString());
            // site.Bet did not take the stake, so a's 1000 + 195 shows the full payout.
            Assert.Equal(1195, site.User(a).MyGolds);
            // b's balance is untouched, and the lost 100 goes to GoldLost.
            Assert.Equal((1000L, 100L), (site.User(b).MyGolds, site.User(b).GoldLost));
            Assert.Equal(a + ":Thắng:195," + b + ":Thua:0", Logs(roll));
            Assert.Equal(5, Profit(roll));
            Assert.Equal("TAI", site.Roll(roll).TAI_XIU);
            // Settling stops the clock.
            Assert.False(site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").IS_RUNNING));
        }

        [Fact]
        public async Task FinishLamNgocPaysXiuWinners()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int roll = ClosedRoll(a, b);
            Browser admin = await Browser.Admin();
            JsonElement res = await Json(await admin.Post(Control, "/AdminLTE/FinishLamNgoc", ("Rollid", roll.ToString())));
            // FinishLamNgoc answers in key and settles for Xỉu.
            Assert.Equal("OK", res.GetProperty("key").GetString());
            Assert.Equal((1000L, 100L), (site.User(a).MyGolds, site.User(a).GoldLost));
            Assert.Equal(1195, site.User(b).MyGolds);
            Assert.Equal(b + ":Thắng:195," + a + ":Thua:0", Logs(roll));
            Assert.Equal(5, Profit(roll));
            TblRoll done = site.Roll(roll);
            // Besides status 3 and XIU, the roll gets the result image path.
            Assert.Equal((3, "XIU", @"\User\linhvat\linhvat_no1.png"), (done.RollStatus, done.TAI_XIU, done.RS_IMG));
        }

        [Fact]
        public async Task AWinnerWhoseGoldCannotBeSavedStaysUnpaidUntilTheRollIsFinishedAgain()
        {
            Browser admin = await Browser.Admin();
            // Each action paired with the side it settles for: the first three pay Tài, the rest
            // Xỉu.
            foreach ((string action, bool taiWins) in new[] { ("ChangeStatus", true), ("FinishThuLinh", true), ("FinishKhi", true),
                ("FinishLamNgoc", false), ("OpenRoll", false), ("FinishDalneVioData", false) })
            {
                string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player(), winner = taiWins ? a : b;
                int roll = ClosedRoll(a, b);
                // The winner's saves now fail, so its payout cannot be written.
                RefuseUpdates(winner, true);
                await Settle(admin, action, roll);
                // The action is part of each tuple, so a failing assertion names it. Under its
                // changed name the winner keeps 1000, its bet is not finished, no profit is
                // written, and the roll stays at 2, ready to be settled again.
                Assert.Equal((action, 1000L, false, 0L, 2), (action, site.Gold(winner + " "),
                    site.Db(db => db.TblGoldTransactions.First(t => t.RollID == roll && t.UserID == db.Users.First(u => u.UserName == winner + " ").Id).IsFinished),
                    Profit(roll), site.Roll(roll).RollStatus));
                // The name is restored, so the next settling can save.
                RefuseUpdates(winner, false);
                await Settle(admin, action, roll);
                // The second settling pays the winner once (1195), writes profit 5 and leaves a
                // single win log.
                Assert.Equal((action, 1195L, 5L, 1), (action, site.Gold(winner), Profit(roll), Logs(roll).Split(',').Count(l => l == winner + ":Thắng:195")));
                // The roll has moved past status 2.
                Assert.NotEqual(2, site.Roll(roll).RollStatus);
            }
        }

        [Fact]
        public async Task ADoubleClickSettlesTheRollOnce()
        {
            Browser admin = await Browser.Admin();
            foreach (string action in new[] { "ChangeStatus", "FinishLamNgoc" })
            {
                int roll = ClosedRoll(await site.NewBrowser().Player(), await site.NewBrowser().Player());
                // One form and one token for both posts, as a double click would send.
                var form = new Dictionary<string, string> { [action == "ChangeStatus" ? "id" : "Rollid"] = roll.ToString(), ["__RequestVerificationToken"] = await admin.Token(Control) };
                await Task.WhenAll(admin.Client.PostAsync("/AdminLTE/" + action, new FormUrlEncodedContent(form)),
                    admin.Client.PostAsync("/AdminLTE/" + action, new FormUrlEncodedContent(form)));
                // Exactly one win log and profit 5, however the two requests interleaved.
                Assert.Equal((action, 1, 5L), (action, site.Db(db => db.LogTransactions.Count(l => l.RollID == roll && l.ResultType == "Thắng")), Profit(roll)));
            }
        }

        [Fact]
        public async Task ARefundThatCannotBeSavedLeavesTheBetWhole()
        {
            Browser admin = await Browser.Admin();
            // Each of the three closing actions is checked on a roll of its own.
            foreach (string action in new[] { "ChotKeo", "CloseRoll", "CheckWinLose" })
            {
                string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
                int roll = NewRoll();
                // Tài 300 against Xỉu 150: the 150 refund would come off b's 200, the later Tài
                // bet.
                site.Bet(a, roll, "DAT_TAI", 100, 50);
                site.Bet(b, roll, "DAT_TAI", 200, 40);
                site.Bet(a, roll, "DAT_XIU", 150, 30);
                // b cannot be saved, so b's refund fails.
                RefuseUpdates(b, true);
                await admin.Post(Control, "/AdminLTE/" + action, (action == "ChotKeo" ? "Rollid" : "id", roll.ToString()));
                // The bets stay at 100 and 200, b keeps 1000 under its changed name and no log is
                // written: the cut is not kept without the refund.
                Assert.Equal((action, "100,200", 1000L, ""), (action, string.Join(",", Bets(roll, "DAT_TAI")), site.Gold(b + " "), Logs(roll)));
            }
            site.CancelOpenRolls();
        }

        [Fact]
        public async Task RollNotInTheRightStatusIsRefused()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int open = NewRoll();
            site.Bet(a, open, "DAT_TAI", 100, 30);
            site.Bet(b, open, "DAT_XIU", 100, 20);
            int closed = NewRoll(2);
            Browser admin = await Browser.Admin();
            try
            {
                // FinishKhi on a roll that is still open is refused.
                JsonElement khi = await Json(await admin.Client.PostAsync("/AdminLTE/FinishKhi", new StringContent("{\"Rollid\":" + open + "}", Encoding.UTF8, "application/json")));
                Assert.Equal("Không có vòng roll nào đã chốt kèo.", khi.GetProperty("message").GetString());
                // ChangeStatus on an open roll is refused because the roll is still running.
                Assert.Contains("Đang rolling nên không thực hiện được.", await admin.PostText(Control, "/AdminLTE/ChangeStatus", ("id", open.ToString())));
                // ChotKeo on a roll already closed answers NG.
                JsonElement ck = await Json(await admin.Post(Control, "/AdminLTE/ChotKeo", ("Rollid", closed.ToString())));
                Assert.Equal("NG", ck.GetProperty("error").GetString());
                Assert.Contains("Vòng roll này đã được chốt kèo.", await admin.PostText(Control, "/AdminLTE/CloseRoll", ("id", closed.ToString())));
                // No roll has id 0.
                JsonElement none = await Json(await admin.Post(Control, "/AdminLTE/OpenRoll", ("Rollid", "0")));
                Assert.Equal("Vòng roll không tồn tại.", none.GetProperty("message").GetString());
                // None of the refused calls changed a status or a balance, or wrote a log.
                Assert.Equal((1, 2), (site.Roll(open).RollStatus, site.Roll(closed).RollStatus));
                Assert.Equal((1000L, 1000L), (site.User(a).MyGolds, site.User(b).MyGolds));
                Assert.Equal("", Logs(open));
            }
            finally { site.CancelOpenRolls(); }
        }

        [Fact]
        public async Task ReplayOpensANewRoll()
        {
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player();
            int byClock = ClosedRoll(a, b);
            Browser admin = await Browser.Admin();
            int newByClock = 0, newBySetting = 0;
            // Restored in the finally block below, even when an assertion fails.
            SetClockReplay(true);
            try
            {
                // With HAVE_REPLAY on, OpenRoll settles the roll and answers with havereplay yes
                // and the new roll's id.
                JsonElement res = await Json(await admin.Post(Control, "/AdminLTE/OpenRoll", ("Rollid", byClock.ToString())));
                Assert.Equal("yes", res.GetProperty("havereplay").GetString());
                newByClock = res.GetProperty("newroll").GetInt32();
                Assert.True(newByClock > byClock);
                // The new roll is open and the old one is settled.
                Assert.Equal((1, 3), (site.Roll(newByClock).RollStatus, site.Roll(byClock).RollStatus));
                TblClock clock = site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC"));
                // The clock now points at the new roll and is running.
                Assert.Equal((newByClock, true), (clock.CURRENT_ROLL_ID, clock.IS_RUNNING));
            }
            finally { SetClockReplay(false); site.CancelOpenRolls(); }
            // Made only now: the cancelling above takes the closed rolls too.
            int bySetting = ClosedRoll(a, b);
            // A second route to a replay: the REPLAY setting, while the clock flag is off again.
            site.SetSetting("REPLAY", "yes");
            try
            {
                // The reply is not read; the new roll is found through the clock's
                // CURRENT_ROLL_ID.
                await admin.Post(Control, "/AdminLTE/FinishDalneVioData", ("id", bySetting.ToString()));
                newBySetting = site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").CURRENT_ROLL_ID);
                Assert.True(newBySetting > bySetting);
                Assert.Equal(1, site.Roll(newBySetting).RollStatus);
                // The settled roll has status 3 and result XIU.
                Assert.Equal((3, "XIU"), (site.Roll(bySetting).RollStatus, site.Roll(bySetting).TAI_XIU));
            }
            finally { site.SetSetting("REPLAY", "no"); site.CancelOpenRolls(); }
        }

        [Fact]
        public async Task CreateAccountMakesTheAccountInTheChosenOrDefaultRole()
        {
            Browser admin = await Browser.Admin();
            // Vip2's role id, posted as RoleID.
            string vip2 = site.Db(db => db.Roles.First(r => r.Name == "Vip2").Id);
            // Any existing game server serves for GameServerID.
            int server = site.Db(db => db.GameServers.First().ID);
            string chosen = SiteFactory.Unique("acc"), plain = SiteFactory.Unique("acc");
            HttpResponseMessage res = await admin.Post("/AdminLTE/CreateAccount", "/AdminLTE/CreateAccount", ("Name", chosen),
                ("Email", chosen + "@x.vn"), ("Password", "secret1"), ("InGame", chosen + "ig"), ("GameServerID", server.ToString()), ("RoleID", vip2));
            // The client follows the redirect, so the last request's path shows where the create
            // ended up.
            Assert.EndsWith("/AdminLTE/UserManager", res.RequestMessage.RequestUri.AbsolutePath);
            // This time RoleID is empty and a FullName is given.
            await admin.Post("/AdminLTE/CreateAccount", "/AdminLTE/CreateAccount", ("Name", plain),
                ("Email", plain + "@x.vn"), ("Password", "secret1"), ("InGame", plain + "ig"), ("FullName", "Họ Tên"), ("GameServerID", server.ToString()), ("RoleID", ""));
            // Role name of a user who must hold exactly one role.
            string Role(string name) => site.Db(db => db.UserRoles.Where(r => r.User.UserName == name).Select(r => r.Role.Name).Single());
            // The chosen role is kept, and an empty role falls back to Vip0.
            Assert.Equal(("Vip2", "Vip0"), (Role(chosen), Role(plain)));
            AppUser made = site.User(chosen);
            // Without a FullName the account gets the placeholder display name, its InGame as
            // posted and no gold.
            Assert.Equal(("[Tên hiển thị]", chosen + "ig", 0L), (made.FullName, made.InGame, made.MyGolds));
            Assert.Equal("Họ Tên", site.User(plain).FullName);
            // Posting the same name again shows Identity's duplicate user name error on the page.
            string again = await admin.PostText("/AdminLTE/CreateAccount", "/AdminLTE/CreateAccount", ("Name", chosen),
                ("Email", chosen + "@x.vn"), ("Password", "secret1"), ("GameServerID", server.ToString()));
            Assert.Contains("is already taken", again);
        }
    }
}
