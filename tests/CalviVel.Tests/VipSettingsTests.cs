/*
 * Checks the dashboard side of the site: JSON feeds that sum the open roll's bets, gold and
 * notification counters, withdrawal requests as a file or JSON, Tai/Xiu play posts, per-player
 * histories, VIP rank reset, sync and fill, and admin settings pages. Setup writes rows through
 * SiteFactory.Bet and Change instead of the UI. Results are read back from JSON parsed with
 * System.Text.Json, from page text or from the database. Where a test changes rows other tests
 * read (rolls, role extends, settings), it does so inside try/finally and puts them back, because
 * the database is shared.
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
    // VIP ranks, site settings, player histories and dashboard feeds.
    public class VipSettingsTests
    {
        private SiteFactory site = SiteFactory.Shared;
        private const string PlayForm = "/AdminLTE/UserHistoryPlayGold";
        /// <summary>
        /// The VIP role names from highest rank down to Vip0.
        /// </summary>
        private static readonly string[] Vips = { "Vip5", "Vip4", "Vip3", "Vip2", "Vip1", "Vip0" };

        /// <summary>
        /// The user's role names are joined with commas, giving an empty string when the user has
        /// none.
        /// </summary>
        private string RoleOf(string name) =>
            site.Db(db => string.Join(",", db.UserRoles.Where(r => r.User.UserName == name).Select(r => r.Role.Name)));

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        [Fact]
        public async Task RollFeedsSumTheOpenRollsBets()
        {
            Browser b = site.NewBrowser();
            // me is signed in on b, and the second player uses a browser that is never used again.
            string me = await b.Player(0), other = await site.NewBrowser().Player(0);
            // Other rolls are cancelled first so the new roll is the only one in status 1 and the
            // feeds pick it.
            site.CancelOpenRolls();
            TblRoll roll = new TblRoll { RollStatus = 1, TAI_XIU = "", CreatedDate = DateTime.Now };
            TblRoll done = new TblRoll { RollStatus = 3, TAI_XIU = "TAI", RS_IMG = "/r.png", Total_TAI = 321, CreatedDate = DateTime.Now };
            // IDs are filled in by SaveChanges, so roll.RollID and done.RollID can be used
            // afterwards.
            site.Change(db => db.Rolls.AddRange(roll, done));
            try
            {
                // me bets 7 on TAI, and other bets 5 on TAI and 9 on XIU: my TAI is 7, all TAI is
                // 7 + 5 = 12, all XIU is 9, and two players are on TAI.
                site.Bet(me, roll.RollID, "DAT_TAI", 7);
                site.Bet(other, roll.RollID, "DAT_TAI", 5);
                site.Bet(other, roll.RollID, "DAT_XIU", 9);
                foreach (string feed in new[] { "GetCurrentRolling", "GetForUpdatePlay" })
                {
                    JsonElement j = Json(await b.Get("/AdminLTE/" + feed));
                    Assert.Equal(7, j.GetProperty("koQ_TotalTaiMy").GetInt32());
                    Assert.Equal(12, j.GetProperty("koQ_TotalTaiAll").GetInt32());
                    Assert.Equal(9, j.GetProperty("koQ_TotalXiuAll").GetInt32());
                    Assert.Equal(2, j.GetProperty("koQ_TotalTaiUsers").GetInt32());
                }
                // This feed counts nothing while the roll is in status 1 and reports 12 once the
                // roll is moved to status 2.
                Assert.Equal(0, Json(await b.Get("/AdminLTE/GetForUpdateWhenCK")).GetProperty("koQ_TotalTaiAll").GetInt32());
                site.Change(db => db.Rolls.First(r => r.RollID == roll.RollID).RollStatus = 2);
                Assert.Equal(12, Json(await b.Get("/AdminLTE/GetForUpdateWhenCK")).GetProperty("koQ_TotalTaiAll").GetInt32());
                // A finished roll is listed with its ID padded to five digits, e.g. ID 42 gives
                // "00042] TÀI / 321G".
                Assert.Contains(done.RollID.ToString("00000") + "] TÀI / 321G",
                    Json(await b.Get("/AdminLTE/GetMoreRolled?num=2")).GetProperty("koQ_Rolled").GetString());
            }
            finally { site.CancelOpenRolls(); }
        }

        [Fact]
        public async Task CountersAnswerFromTheDatabase()
        {
            Browser b = site.NewBrowser();
            AppUser me = site.User(await b.Player(777));
            // One more approved NAP_GOLD row makes sure the expected count is at least one.
            site.Change(db => db.TblAccountGenerals.Add(new TblAccountGeneral { UserID = me.Id, GeneralType = "NAP_GOLD", GeneralStatus = 1, GeneralGold = 5 }));
            site.Change(db => db.ChatMessages.Add(new TblChatMessage { Message = "hello " + me.UserName, RoleName = "Vip0", UserInGame = me.InGame, SendDate = DateTime.Now }));
            // Expected counts are read from the database at the same moment, because rows from
            // other tests are counted too; a user counts as online if their last access is within
            // the last six hours.
            int naps = site.Db(db => db.TblAccountGenerals.Count(g => g.GeneralStatus == 1 && g.GeneralType == "NAP_GOLD"));
            int onlines = site.Db(db => db.Users.Count(u => u.LastAccessTime >= DateTime.Now.AddHours(-6)));
            // The gold feed returns the amount as a string.
            Assert.Equal("777", Json(await b.Get("/AdminLTE/GetUserMyGolds")).GetProperty("koQ_MyGold").GetString());
            Assert.Equal(naps, Json(await b.Get("/AdminLTE/GetNotificationReq")).GetProperty("koQ_CountDat").GetInt32());
            Assert.Equal(naps, Json(await b.Get("/AdminLTE/InitReqNotify")).GetProperty("importCount").GetInt32());
            JsonElement req = Json(await b.Get("/AdminLTE/GetNewRequirements"));
            Assert.Equal("777", req.GetProperty("koQ_MyGold").GetString());
            // A newly registered player shows the Vip0 role image.
            Assert.Equal("/User/roles/vip0.png", req.GetProperty("koQ_RoleImgURL").GetString());
            Assert.Equal(onlines, Json(await b.Get("/AdminLTE/GetOnlineUserCount")).GetProperty("koQ_Count").GetInt32());
            Assert.Contains("hello " + me.UserName, Json(await b.Get("/AdminLTE/GetPreviousMessage")).GetProperty("koQ_Rolled").GetString());
        }

        [Fact]
        public async Task UserExportGoldGivesMbbankFileAndTakesGold()
        {
            Browser b = site.NewBrowser();
            AppUser me = site.User(await b.Player(1000));
            // The page shows the current gold, here 1000.
            Assert.Contains("Số Gold hiện có: 1", await b.Get("/AdminLTE/UserExportGold"));
            HttpResponseMessage res = await b.Post("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold",
                ("ExportGold", "300"), ("ExportBank", "Mbbank"), ("ExportNumber", "0123"), ("ExportMotor", "Nguyen Van A"));
            Assert.Equal("text/plain", res.Content.Headers.ContentType.MediaType);
            // The body is decoded as UTF-8 and checked for the Mbbank header and the account
            // number.
            string file = Encoding.UTF8.GetString(await res.Content.ReadAsByteArrayAsync());
            Assert.Contains("THONG TIN RUT MBBANK", file);
            Assert.Contains("So tai khoan: 0123", file);
            // 1000 - 300 leaves 700, and the 300 is recorded both as a RUT_GOLD request and as a
            // RUT_GOLD transaction.
            Assert.Equal(700, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
            Assert.Equal(300, site.Db(db => db.TblAccountGenerals.Single(g => g.UserID == me.Id && g.GeneralType == "RUT_GOLD").GeneralGold));
            Assert.Equal(300, site.Db(db => db.TblGoldTransactions.Single(t => t.UserID == me.Id && t.TransactionType == "RUT_GOLD").TransactionGold));
        }

        [Fact]
        public async Task OtherBankAndBadInputGetTheNgMessage()
        {
            Browser b = site.NewBrowser();
            await b.Player(1000);
            // A bank other than Mbbank, or an empty bank, gets the export error message instead of
            // a file.
            string other = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold",
                ("ExportGold", "100"), ("ExportBank", "Vietcombank"), ("ExportNumber", "1"), ("ExportMotor", "A"));
            Assert.Contains("Lỗi bất ngờ, không tạo file Export.", other);
            Assert.Contains("Lỗi bất ngờ, không tạo file Export.", await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold", ("ExportGold", "100"), ("ExportBank", ""), ("ExportNumber", "1"), ("ExportMotor", "A")));
            // 5000 is more than the balance of 1000, so the post is refused as not enough gold.
            Assert.Contains("Số lượng Gold không đủ.", await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold",
                ("ExportGold", "5000"), ("ExportBank", "Mbbank"), ("ExportNumber", "1"), ("ExportMotor", "A")));
            // A non-numeric amount with missing fields is caught as an input error.
            string bad = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold", ("ExportGold", "abc"), ("ExportBank", "Mbbank"));
            Assert.Contains("Lỗi dữ liệu nhập.", bad);
        }

        [Fact]
        public async Task UserExportGoldJsonRecordsRequestAndRefusesShortBalance()
        {
            Browser b = site.NewBrowser();
            AppUser me = site.User(await b.Player(500));
            string ok = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGoldJson", ("MotorBalance", "500"),
                ("ExportAmount", "200"), ("ExportBank", "MoMo"), ("ExportNumber", "0909"), ("ExportName", "Nam"));
            Assert.Contains("\"success\":\"OK\"", ok);
            TblAccountGeneral g = site.Db(db => db.TblAccountGenerals.Single(x => x.UserID == me.Id && x.GeneralType == "RUT_GOLD"));
            // The account number is stored in UserComment, the name in UserCommentSource and the
            // bank in AdminComment.
            Assert.Equal(("0909", "Nam", "MoMo", 200L), (g.UserComment, g.UserCommentSource, g.AdminComment, g.GeneralGold));
            // 500 - 200 leaves 300.
            Assert.Equal(300, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
            string refused = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGoldJson", ("MotorBalance", "300"),
                ("ExportAmount", "301"), ("ExportBank", "MoMo"), ("ExportNumber", "0909"), ("ExportName", "Nam"));
            Assert.Contains("Số lượng Gold không đủ.", refused);
            // Even with MotorBalance posted as 9999, 301 and -5 are refused, so the check does not
            // rest on the posted balance; gold stays 300.
            foreach (string amount in new[] { "301", "-5" })
                Assert.Contains("Số lượng Gold không đủ.", await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGoldJson", ("MotorBalance", "9999"),
                    ("ExportAmount", amount), ("ExportBank", "MoMo"), ("ExportNumber", "0909"), ("ExportName", "Nam")));
            Assert.Equal(300, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
        }

        [Fact]
        public async Task ProcessingPlayWritesGeneralAndOutRangeRows()
        {
            Browser b = site.NewBrowser();
            AppUser me = site.User(await b.Player(100));
            // A unique map keeps this test's OutRange rows apart from those of other runs.
            string map = SiteFactory.Unique("S1S");
            Assert.Contains("Đặt Tài Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "5"), ("PlayXiu", "0"), ("PlayMap", map)));
            Assert.Contains("Đặt Xỉu Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGold", ("PlayTai", "0"), ("PlayXiu", "6"), ("PlayMap", map)));
            Assert.Contains("Đặt Tài Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGoldV2", ("PlayTai", "7"), ("PlayXiu", "0"), ("PlayMap", map)));
            Assert.Contains("Đặt Xỉu Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGoldV2", ("PlayTai", "0"), ("PlayXiu", "20"), ("PlayMap", map)));
            List<TblAccountGeneral> gens = site.Db(db => db.TblAccountGenerals.Where(g => g.UserID == me.Id && g.GeneralType == "PLY_TAI_XIU").OrderBy(g => g.GeneralID).ToList());
            // Each of the four plays writes one PLY_TAI_XIU row with its amount, in posting order.
            Assert.Equal(new long[] { 5, 6, 7, 20 }, gens.Select(g => g.GeneralGold));
            // UserComment holds the map with every S removed, e.g. "S1S1234561" becomes
            // "11234561".
            Assert.All(gens, g => Assert.Equal(map.Replace("S", ""), g.UserComment));
            List<TblOutRange> outs = site.Db(db => db.OutRanges.Where(o => o.PlayMap == map).OrderBy(o => o.ID).ToList());
            // The first two endpoints link their OutRange row to the general row through
            // GeneralRef; the V2 endpoints leave it 0.
            Assert.Equal(new[] { (5, 0, gens[0].GeneralID), (0, 6, gens[1].GeneralID), (7, 0, 0), (0, 20, 0) },
                outs.Select(o => (o.PlayTAI, o.PlayXIU, o.GeneralRef)));
        }

        [Fact]
        public async Task ProcessingPlayRefusesBothSidesMoreThan20AndMoreThanTheGold()
        {
            Browser b = site.NewBrowser();
            // The player has 10 gold.
            AppUser me = site.User(await b.Player(10));
            // Amounts on both sides, or more than 20 on one side, are refused as invalid client
            // data before the balance is checked.
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "5"), ("PlayXiu", "5"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGoldV2", ("PlayTai", "3"), ("PlayXiu", "3"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGoldV2", ("PlayTai", "21"), ("PlayXiu", "0"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGold", ("PlayTai", "0"), ("PlayXiu", "21"), ("PlayMap", "S")));
            // 11 is within the per-side limit but above the 10 gold held, so the post is refused
            // as not enough gold.
            Assert.Contains("không đủ Gold", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "11"), ("PlayXiu", "0"), ("PlayMap", "S")));
            // None of the refused posts wrote a general row.
            Assert.False(site.Db(db => db.TblAccountGenerals.Any(g => g.UserID == me.Id)));
        }

        [Fact]
        public async Task HistoriesListThePlayersOwnRows()
        {
            Browser b = site.NewBrowser();
            AppUser me = site.User(await b.Player(0)), other = site.User(await site.NewBrowser().Player(0));
            string m = SiteFactory.Unique("h");
            // Bets go on roll 0: one lost and one won bet for me, and one won bet for the other
            // player.
            int lost = site.Bet(me.UserName, 0, "DAT_TAI", 1), won = site.Bet(me.UserName, 0, "DAT_XIU", 1, win: true),
                others = site.Bet(other.UserName, 0, "DAT_TAI", 1, win: true);
            site.Change(db =>
            {
                db.TblAccountGenerals.AddRange(new TblAccountGeneral { UserID = me.Id, GeneralType = "NAP_GOLD", GeneralReason = m + "nap" },
                    new TblAccountGeneral { UserID = me.Id, GeneralType = "RUT_GOLD", GeneralReason = m + "rut" },
                    new TblAccountGeneral { UserID = other.Id, GeneralType = "NAP_GOLD", GeneralReason = m + "other" });
                // The marker m is written into each row's name so the pages can be searched for
                // this test's rows only.
                db.TblGoldTransactions.Find(lost).TransactionName = m + "lost";
                db.TblGoldTransactions.Find(won).TransactionName = m + "won";
                db.TblGoldTransactions.Find(others).TransactionName = m + "other";
            });
            string nap = await b.Get("/AdminLTE/UserHistoryImportGold");
            Assert.True(nap.Contains(m + "nap") && !nap.Contains(m + "rut") && !nap.Contains(m + "other"));
            string rut = await b.Get("/AdminLTE/UserHistoryExportGold");
            Assert.True(rut.Contains(m + "rut") && !rut.Contains(m + "nap"));
            string play = await b.Get("/AdminLTE/UserHistoryPlayGold");
            // The play history lists my won and lost bets but not the other player's.
            Assert.True(play.Contains(m + "lost") && play.Contains(m + "won") && !play.Contains(m + "other"));
            string win = await b.Get("/AdminLTE/UserHistoryWinGold");
            // The win history lists only my rows marked IsWIN.
            Assert.True(win.Contains(m + "won") && !win.Contains(m + "lost") && !win.Contains(m + "other"));
        }

        [Fact]
        public async Task ResetVipAccountsEmptiesThePlayerRoles()
        {
            AppUser me = site.User(await site.NewBrowser().Player(0));
            // Nonzero counters make the reset visible.
            site.Change(db => { AppUser u = db.Users.First(x => x.Id == me.Id); u.SportingTai = 3; u.SportingVIPWeek = 4; });
            Browser admin = await Browser.Admin();
            string list = await admin.Get("/AdminLTE/ResetVipAccounts");
            Assert.Contains(me.InGame, list);
            // The list page links to ResetVip.
            Assert.Contains("href=\"/AdminLTE/ResetVip\"", list);
            string page = await admin.PostText("/AdminLTE/ResetVipAccounts", "/AdminLTE/ResetVipAccounts");
            Assert.Contains("Reset các vị trí thành công", page);
            // The reset removes every role from the player, and their counters return to zero.
            Assert.Equal("", RoleOf(me.UserName));
            AppUser after = site.Db(db => db.Users.First(u => u.Id == me.Id));
            Assert.Equal((0, 0), (after.SportingTai, after.SportingVIPWeek));
            // boss keeps exactly the SuperAdmins role.
            Assert.Equal("SuperAdmins", RoleOf("boss"));
        }

        [Fact]
        public async Task SyncVipAccountsSetsPointsFromTheRoleRatios()
        {
            AppUser me = site.User(await site.NewBrowser().Player(0));
            // The Vip0 ratios are set to known values and put back to 0 in the finally block.
            site.Change(db => { AspNetRolesExtend e = db.CasinoRoleExtends.First(r => r.RoleName == "Vip0"); e.RatioTai = 5000; e.RatioXiu = 300; });
            try
            {
                Browser admin = await Browser.Admin();
                Assert.Contains(me.InGame, await admin.Get("/AdminLTE/SyncVipAccounts"));
                Assert.Contains("Reset các vị trí thành công", await admin.PostText("/AdminLTE/SyncVipAccounts", "/AdminLTE/SyncVipAccounts"));
                AppUser u = site.Db(db => db.Users.First(x => x.Id == me.Id));
                // With those ratios, a Vip0 player gets 5 TAI points, 300 XIU points and 6 for
                // both week counters.
                Assert.Equal((5, 300, 6, 6), (u.SportingTai, u.SportingXiu, u.SportingVIPWeek, u.SportingVIPWeekKeep));
            }
            finally
            {
                site.Change(db => { AspNetRolesExtend e = db.CasinoRoleExtends.First(r => r.RoleName == "Vip0"); e.RatioTai = 0; e.RatioXiu = 0; });
            }
        }

        [Fact]
        public async Task UpdateRoleVIPMemberFillsVip5FirstInGoldLostOrder()
        {
            // GoldLost values above 10^12 rank these three above players left by earlier tests;
            // created out of order, they must still be ranked by GoldLost, highest first.
            AppUser third = site.User(await site.NewBrowser().Player(0, 1_000_000_000_001));
            AppUser first = site.User(await site.NewBrowser().Player(0, 1_000_000_000_003));
            AppUser second = site.User(await site.NewBrowser().Player(0, 1_000_000_000_002));
            // The current limits are saved so the finally block can restore them.
            Dictionary<string, int> limits = site.Db(db => db.CasinoRoleExtends.Where(e => Vips.Contains(e.RoleName)).ToDictionary(e => e.RoleName, e => e.LimitMembers));
            // Only two Vip5 places and one Vip4 place are left open; every other VIP rank gets 0.
            site.Change(db => db.CasinoRoleExtends.Where(e => Vips.Contains(e.RoleName)).ToList()
                .ForEach(e => e.LimitMembers = e.RoleName == "Vip5" ? 2 : e.RoleName == "Vip4" ? 1 : 0));
            try
            {
                Browser admin = await Browser.Admin();
                // The response body is exactly "true".
                Assert.Equal("true", await admin.PostText("/AdminLTE/SyncVipAccounts", "/AdminLTE/UpdateRoleVIPMember"));
                // By GoldLost, first and second fill the two Vip5 places and third takes the
                // single Vip4 place.
                Assert.Equal(("Vip5", "Vip5", "Vip4"), (RoleOf(first.UserName), RoleOf(second.UserName), RoleOf(third.UserName)));
                AppUser later = site.User(await site.NewBrowser().Player(0));
                // A player registered afterwards still lands in Vip0 even though its limit is 0.
                Assert.Equal("Vip0", RoleOf(later.UserName));
            }
            finally
            {
                site.Change(db => db.CasinoRoleExtends.Where(e => Vips.Contains(e.RoleName)).ToList().ForEach(e => e.LimitMembers = limits[e.RoleName]));
            }
        }

        [Fact]
        public async Task SiteSettingsAreSaved()
        {
            // The codes are in the same order as the prefixes s, i, e, n, r, a checked below.
            string[] codes = { "LIVE_STREAM", "IMPORT_GUIDE", "EXPORT_GUIDE", "NOTIFICATION", "ROLLING_DETAIL_NOTE", "ADMIN_NOTE" };
            Dictionary<string, string> before = site.Db(db => db.Settings.Where(s => codes.Contains(s.SettingCode)).ToDictionary(s => s.SettingCode, s => s.SettingContent));
            string v = SiteFactory.Unique("v");
            Browser admin = await Browser.Admin();
            try
            {
                // The content is posted with spaces around it but expected back as "s" + v, so the
                // spaces must be trimmed before saving.
                Assert.Contains("Đã lưu Stream URL thành công.", await admin.PostText("/AdminLTE/SetStreamURL", "/AdminLTE/SetStreamURL", ("SettingContent", " s" + v + " ")));
                await admin.Post("/AdminLTE/ImExGuide", "/AdminLTE/ImportGuide", ("guideContent", "i" + v));
                Assert.Contains("e" + v, await admin.PostText("/AdminLTE/ImExGuide", "/AdminLTE/ExportGuide", ("guideContent", "e" + v)));
                await admin.Post("/AdminLTE/WebNofitication", "/AdminLTE/WebNofitication", ("notification", "n" + v));
                Assert.Contains("r" + v, await admin.PostText("/AdminLTE/WebNofitication", "/AdminLTE/WebNofiticationRD", ("notificationRD", "r" + v)));
                Assert.Contains("Đã lưu chú ý thành công.", await admin.PostText("/AdminLTE/WebNote", "/AdminLTE/WebNote", ("ckeditorcontent", "a" + v)));
                Assert.Equal(new[] { "s", "i", "e", "n", "r", "a" }.Select(p => p + v),
                    codes.Select(c => site.Db(db => db.Settings.First(s => s.SettingCode == c).SettingContent)));
                Browser player = site.NewBrowser();
                await player.Player(0);
                // An ordinary player is sent to AccessDenied from the settings pages.
                Assert.EndsWith("/Account/AccessDenied", (await player.Client.GetAsync("/AdminLTE/WebNote")).RequestMessage.RequestUri.AbsolutePath);
            }
            finally
            {
                // Each setting is put back to the content saved before the test.
                site.Change(db => db.Settings.Where(s => codes.Contains(s.SettingCode)).ToList().ForEach(s => s.SettingContent = before[s.SettingCode]));
            }
        }
    }
}
