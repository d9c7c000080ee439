using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalviVel.Models;
using Xunit;

namespace CalviVel.Tests
{
    // VIP ranks, site settings, player histories and dashboard feeds (issue 7).
    public class VipSettingsTests
    {
        private SiteFactory site = SiteFactory.Shared;
        private const string PlayForm = "/AdminLTE/UserHistoryPlayGold";
        private static readonly string[] Vips = { "Vip5", "Vip4", "Vip3", "Vip2", "Vip1", "Vip0" };

        private async Task<(Browser, AppUser)> Player(long gold = 0, long goldLost = 0)
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            site.Change(db => { AppUser u = db.Users.First(x => x.UserName == name); u.MyGolds = gold; u.GoldLost = goldLost; });
            return (b, site.Db(db => db.Users.First(u => u.UserName == name)));
        }

        private string RoleOf(string name) =>
            site.Db(db => string.Join(",", db.UserRoles.Where(r => r.User.UserName == name).Select(r => r.Role.Name)));

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        private static TblGoldTransaction Bet(int roll, AppUser u, string type, int gold, bool win = false) => new TblGoldTransaction
        {
            RollID = roll, UserID = u.Id, UserName = u.UserName, TransactionType = type, TransactionName = type,
            TransactionGold = gold, IsWIN = win, CreatedDate = DateTime.Now, TransactionStatusName = "Approved"
        };

        [Fact]
        public async Task RollFeedsSumTheOpenRollsBets()
        {
            var (b, me) = await Player();
            var (_, other) = await Player();
            Dictionary<int, int> open = site.Db(db => db.Rolls.Where(r => r.RollStatus == 1 || r.RollStatus == 2).ToDictionary(r => r.RollID, r => r.RollStatus));
            site.Change(db => db.Rolls.Where(r => open.Keys.Contains(r.RollID)).ToList().ForEach(r => r.RollStatus = 3));
            TblRoll roll = new TblRoll { RollStatus = 1, TAI_XIU = "", CreatedDate = DateTime.Now };
            TblRoll done = new TblRoll { RollStatus = 3, TAI_XIU = "TAI", RS_IMG = "/r.png", Total_TAI = 321, CreatedDate = DateTime.Now };
            site.Change(db => db.Rolls.AddRange(roll, done));
            try
            {
                site.Change(db => db.TblGoldTransactions.AddRange(Bet(roll.RollID, me, "DAT_TAI", 7),
                    Bet(roll.RollID, other, "DAT_TAI", 5), Bet(roll.RollID, other, "DAT_XIU", 9)));
                foreach (string feed in new[] { "GetCurrentRolling", "GetForUpdatePlay" })
                {
                    JsonElement j = Json(await b.Get("/AdminLTE/" + feed));
                    Assert.Equal(7, j.GetProperty("koQ_TotalTaiMy").GetInt32());
                    Assert.Equal(12, j.GetProperty("koQ_TotalTaiAll").GetInt32());
                    Assert.Equal(9, j.GetProperty("koQ_TotalXiuAll").GetInt32());
                    Assert.Equal(2, j.GetProperty("koQ_TotalTaiUsers").GetInt32());
                }
                Assert.Equal(0, Json(await b.Get("/AdminLTE/GetForUpdateWhenCK")).GetProperty("koQ_TotalTaiAll").GetInt32());
                site.Change(db => db.Rolls.First(r => r.RollID == roll.RollID).RollStatus = 2);
                Assert.Equal(12, Json(await b.Get("/AdminLTE/GetForUpdateWhenCK")).GetProperty("koQ_TotalTaiAll").GetInt32());
                Assert.Contains(done.RollID.ToString("00000") + "] TÀI / 321G",
                    Json(await b.Get("/AdminLTE/GetMoreRolled?num=2")).GetProperty("koQ_Rolled").GetString());
            }
            finally
            {
                site.Change(db => db.Rolls.Where(r => open.Keys.Contains(r.RollID) || r.RollID == roll.RollID).ToList()
                    .ForEach(r => r.RollStatus = r.RollID == roll.RollID ? 3 : open[r.RollID]));
            }
        }

        [Fact]
        public async Task CountersAnswerFromTheDatabase()
        {
            var (b, me) = await Player(777);
            site.Change(db => db.TblAccountGenerals.Add(new TblAccountGeneral { UserID = me.Id, GeneralType = "NAP_GOLD", GeneralStatus = 1, GeneralGold = 5 }));
            site.Change(db => db.ChatMessages.Add(new TblChatMessage { Message = "hello " + me.UserName, RoleName = "Vip0", UserInGame = me.InGame, SendDate = DateTime.Now }));
            int naps = site.Db(db => db.TblAccountGenerals.Count(g => g.GeneralStatus == 1 && g.GeneralType == "NAP_GOLD"));
            int onlines = site.Db(db => db.Users.Count(u => u.LastAccessTime >= DateTime.Now.AddHours(-6)));
            Assert.Equal("777", Json(await b.Get("/AdminLTE/GetUserMyGolds")).GetProperty("koQ_MyGold").GetString());
            Assert.Equal(naps, Json(await b.Get("/AdminLTE/GetNotificationReq")).GetProperty("koQ_CountDat").GetInt32());
            Assert.Equal(naps, Json(await b.Get("/AdminLTE/InitReqNotify")).GetProperty("importCount").GetInt32());
            JsonElement req = Json(await b.Get("/AdminLTE/GetNewRequirements"));
            Assert.Equal("777", req.GetProperty("koQ_MyGold").GetString());
            Assert.Equal("/User/roles/vip0.png", req.GetProperty("koQ_RoleImgURL").GetString());
            Assert.Equal(onlines, Json(await b.Get("/AdminLTE/GetOnlineUserCount")).GetProperty("koQ_Count").GetInt32());
            Assert.Contains("hello " + me.UserName, Json(await b.Get("/AdminLTE/GetPreviousMessage")).GetProperty("koQ_Rolled").GetString());
        }

        [Fact]
        public async Task UserExportGoldGivesMbbankFileAndTakesGold()
        {
            var (b, me) = await Player(1000);
            Assert.Contains("Số Gold hiện có: 1", await b.Get("/AdminLTE/UserExportGold"));
            HttpResponseMessage res = await b.Post("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold",
                ("ExportGold", "300"), ("ExportBank", "Mbbank"), ("ExportNumber", "0123"), ("ExportMotor", "Nguyen Van A"));
            Assert.Equal("text/plain", res.Content.Headers.ContentType.MediaType);
            string file = Encoding.Unicode.GetString(await res.Content.ReadAsByteArrayAsync());
            Assert.Contains("THONG TIN RUT MBBANK", file);
            Assert.Contains("So tai khoan: 0123", file);
            Assert.Equal(700, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
            Assert.Equal(300, site.Db(db => db.TblAccountGenerals.Single(g => g.UserID == me.Id && g.GeneralType == "RUT_GOLD").GeneralGold));
            Assert.Equal(300, site.Db(db => db.TblGoldTransactions.Single(t => t.UserID == me.Id && t.TransactionType == "RUT_GOLD").TransactionGold));
        }

        [Fact]
        public async Task OtherBankAndBadInputGetTheNgMessage()
        {
            var (b, me) = await Player(1000);
            string other = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold",
                ("ExportGold", "100"), ("ExportBank", "Vietcombank"), ("ExportNumber", "1"), ("ExportMotor", "A"));
            Assert.Contains("Lỗi bất ngờ, không tạo file Export.", other);
            string bad = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGold", ("ExportGold", "abc"), ("ExportBank", "Mbbank"));
            Assert.Contains("Lỗi dữ liệu nhập.", bad);
        }

        [Fact]
        public async Task UserExportGoldJsonRecordsRequestAndRefusesShortBalance()
        {
            var (b, me) = await Player(500);
            string ok = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGoldJson", ("MotorBalance", "500"),
                ("ExportAmount", "200"), ("ExportBank", "MoMo"), ("ExportNumber", "0909"), ("ExportName", "Nam"));
            Assert.Contains("\"success\":\"OK\"", ok);
            TblAccountGeneral g = site.Db(db => db.TblAccountGenerals.Single(x => x.UserID == me.Id && x.GeneralType == "RUT_GOLD"));
            Assert.Equal(("0909", "Nam", "MoMo", 200L), (g.UserComment, g.UserCommentSource, g.AdminComment, g.GeneralGold));
            Assert.Equal(300, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
            string refused = await b.PostText("/AdminLTE/UserExportGold", "/AdminLTE/UserExportGoldJson", ("MotorBalance", "300"),
                ("ExportAmount", "301"), ("ExportBank", "MoMo"), ("ExportNumber", "0909"), ("ExportName", "Nam"));
            Assert.Contains("Số lượng Gold không đủ.", refused);
            Assert.Equal(300, site.Db(db => db.Users.First(u => u.Id == me.Id).MyGolds));
        }

        [Fact]
        public async Task ProcessingPlayWritesGeneralAndOutRangeRows()
        {
            var (b, me) = await Player(100);
            string map = SiteFactory.Unique("S1S");
            Assert.Contains("Đặt Tài Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "5"), ("PlayXiu", "0"), ("PlayMap", map)));
            Assert.Contains("Đặt Xỉu Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGold", ("PlayTai", "0"), ("PlayXiu", "6"), ("PlayMap", map)));
            Assert.Contains("Đặt Tài Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGoldV2", ("PlayTai", "7"), ("PlayXiu", "0"), ("PlayMap", map)));
            Assert.Contains("Đặt Xỉu Thành Công", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGoldV2", ("PlayTai", "0"), ("PlayXiu", "20"), ("PlayMap", map)));
            List<TblAccountGeneral> gens = site.Db(db => db.TblAccountGenerals.Where(g => g.UserID == me.Id && g.GeneralType == "PLY_TAI_XIU").OrderBy(g => g.GeneralID).ToList());
            Assert.Equal(new long[] { 5, 6, 7, 20 }, gens.Select(g => g.GeneralGold));
            Assert.All(gens, g => Assert.Equal(map.Replace("S", ""), g.UserComment));
            List<TblOutRange> outs = site.Db(db => db.OutRanges.Where(o => o.PlayMap == map).OrderBy(o => o.ID).ToList());
            Assert.Equal(new[] { (5, 0, gens[0].GeneralID), (0, 6, gens[1].GeneralID), (7, 0, 0), (0, 20, 0) },
                outs.Select(o => (o.PlayTAI, o.PlayXIU, o.GeneralRef)));
        }

        [Fact]
        public async Task ProcessingPlayRefusesBothSidesMoreThan20AndMoreThanTheGold()
        {
            var (b, me) = await Player(10);
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "5"), ("PlayXiu", "5"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGoldV2", ("PlayTai", "3"), ("PlayXiu", "3"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGoldV2", ("PlayTai", "21"), ("PlayXiu", "0"), ("PlayMap", "S")));
            Assert.Contains("Dữ liệu Client không hợp lệ", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayXiuGold", ("PlayTai", "0"), ("PlayXiu", "21"), ("PlayMap", "S")));
            Assert.Contains("không đủ Gold", await b.PostText(PlayForm, "/AdminLTE/ProcessingPlayTaiGold", ("PlayTai", "11"), ("PlayXiu", "0"), ("PlayMap", "S")));
            Assert.False(site.Db(db => db.TblAccountGenerals.Any(g => g.UserID == me.Id)));
        }

        [Fact]
        public async Task HistoriesListThePlayersOwnRows()
        {
            var (b, me) = await Player();
            var (_, other) = await Player();
            string m = SiteFactory.Unique("h");
            site.Change(db =>
            {
                db.TblAccountGenerals.AddRange(new TblAccountGeneral { UserID = me.Id, GeneralType = "NAP_GOLD", GeneralReason = m + "nap" },
                    new TblAccountGeneral { UserID = me.Id, GeneralType = "RUT_GOLD", GeneralReason = m + "rut" },
                    new TblAccountGeneral { UserID = other.Id, GeneralType = "NAP_GOLD", GeneralReason = m + "other" });
                TblGoldTransaction lost = Bet(0, me, "DAT_TAI", 1), won = Bet(0, me, "DAT_XIU", 1, true), others = Bet(0, other, "DAT_TAI", 1, true);
                (lost.TransactionName, won.TransactionName, others.TransactionName) = (m + "lost", m + "won", m + "other");
                db.TblGoldTransactions.AddRange(lost, won, others);
            });
            string nap = await b.Get("/AdminLTE/UserHistoryImportGold");
            Assert.True(nap.Contains(m + "nap") && !nap.Contains(m + "rut") && !nap.Contains(m + "other"));
            string rut = await b.Get("/AdminLTE/UserHistoryExportGold");
            Assert.True(rut.Contains(m + "rut") && !rut.Contains(m + "nap"));
            string play = await b.Get("/AdminLTE/UserHistoryPlayGold");
            Assert.True(play.Contains(m + "lost") && play.Contains(m + "won") && !play.Contains(m + "other"));
            string win = await b.Get("/AdminLTE/UserHistoryWinGold");
            Assert.True(win.Contains(m + "won") && !win.Contains(m + "lost") && !win.Contains(m + "other"));
        }

        [Fact]
        public async Task ResetVipAccountsEmptiesThePlayerRoles()
        {
            var (_, me) = await Player();
            site.Change(db => { AppUser u = db.Users.First(x => x.Id == me.Id); u.SportingTai = 3; u.SportingVIPWeek = 4; });
            Browser admin = await Browser.Admin();
            string list = await admin.Get("/AdminLTE/ResetVipAccounts");
            Assert.Contains(me.InGame, list);
            Assert.Contains("href=\"/AdminLTE/ResetVip\"", list);
            Assert.True((await admin.Client.GetAsync(Regex.Match(list, "<img src=\"([^\"]+)\"").Groups[1].Value)).IsSuccessStatusCode);
            string page = await admin.PostText("/AdminLTE/ResetVipAccounts", "/AdminLTE/ResetVipAccounts");
            Assert.Contains("Reset các vị trí thành công", page);
            Assert.Equal("", RoleOf(me.UserName));
            AppUser after = site.Db(db => db.Users.First(u => u.Id == me.Id));
            Assert.Equal((0, 0), (after.SportingTai, after.SportingVIPWeek));
            Assert.Equal("SuperAdmins", RoleOf("boss"));
        }

        [Fact]
        public async Task SyncVipAccountsSetsPointsFromTheRoleRatios()
        {
            var (_, me) = await Player();
            site.Change(db => { AspNetRolesExtend e = db.CasinoRoleExtends.First(r => r.RoleName == "Vip0"); e.RatioTai = 5000; e.RatioXiu = 300; });
            try
            {
                Browser admin = await Browser.Admin();
                Assert.Contains(me.InGame, await admin.Get("/AdminLTE/SyncVipAccounts"));
                Assert.Contains("Reset các vị trí thành công", await admin.PostText("/AdminLTE/SyncVipAccounts", "/AdminLTE/SyncVipAccounts"));
                AppUser u = site.Db(db => db.Users.First(x => x.Id == me.Id));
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
            var (_, third) = await Player(goldLost: 1_000_000_000_001);
            var (_, first) = await Player(goldLost: 1_000_000_000_003);
            var (_, second) = await Player(goldLost: 1_000_000_000_002);
            Dictionary<string, int> limits = site.Db(db => db.CasinoRoleExtends.Where(e => Vips.Contains(e.RoleName)).ToDictionary(e => e.RoleName, e => e.LimitMembers));
            site.Change(db => db.CasinoRoleExtends.Where(e => Vips.Contains(e.RoleName)).ToList()
                .ForEach(e => e.LimitMembers = e.RoleName == "Vip5" ? 2 : e.RoleName == "Vip4" ? 1 : 0));
            try
            {
                Browser admin = await Browser.Admin();
                Assert.Equal("true", await admin.PostText("/AdminLTE/SyncVipAccounts", "/AdminLTE/UpdateRoleVIPMember"));
                Assert.Equal(("Vip5", "Vip5", "Vip4"), (RoleOf(first.UserName), RoleOf(second.UserName), RoleOf(third.UserName)));
                var (_, later) = await Player();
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
            string[] codes = { "LIVE_STREAM", "IMPORT_GUIDE", "EXPORT_GUIDE", "NOTIFICATION", "ROLLING_DETAIL_NOTE", "ADMIN_NOTE" };
            Dictionary<string, string> before = site.Db(db => db.Settings.Where(s => codes.Contains(s.SettingCode)).ToDictionary(s => s.SettingCode, s => s.SettingContent));
            string v = SiteFactory.Unique("v");
            Browser admin = await Browser.Admin();
            try
            {
                Assert.Contains("Đã lưu Stream URL thành công.", await admin.PostText("/AdminLTE/SetStreamURL", "/AdminLTE/SetStreamURL", ("SettingContent", " s" + v + " ")));
                await admin.Post("/AdminLTE/ImExGuide", "/AdminLTE/ImportGuide", ("guideContent", "i" + v));
                Assert.Contains("e" + v, await admin.PostText("/AdminLTE/ImExGuide", "/AdminLTE/ExportGuide", ("guideContent", "e" + v)));
                await admin.Post("/AdminLTE/WebNofitication", "/AdminLTE/WebNofitication", ("notification", "n" + v));
                Assert.Contains("r" + v, await admin.PostText("/AdminLTE/WebNofitication", "/AdminLTE/WebNofiticationRD", ("notificationRD", "r" + v)));
                Assert.Contains("Đã lưu chú ý thành công.", await admin.PostText("/AdminLTE/WebNote", "/AdminLTE/WebNote", ("ckeditorcontent", "a" + v)));
                Assert.Equal(new[] { "s", "i", "e", "n", "r", "a" }.Select(p => p + v),
                    codes.Select(c => site.Db(db => db.Settings.First(s => s.SettingCode == c).SettingContent)));
                var (player, _) = await Player();
                Assert.EndsWith("/Account/AccessDenied", (await player.Client.GetAsync("/AdminLTE/WebNote")).RequestMessage.RequestUri.AbsolutePath);
            }
            finally
            {
                site.Change(db => db.Settings.Where(s => codes.Contains(s.SettingCode)).ToList().ForEach(s => s.SettingContent = before[s.SettingCode]));
            }
        }
    }
}
