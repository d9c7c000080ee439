/*
 * Exercises the admin gold screens and the player account pages over HTTP against the shared site,
 * checking both the pages returned and the rows left in the database. Helpers set a player's gold
 * or role directly. Pending inserts a waiting request the way a player's own action would, so each
 * admin action can be tried twice and checked for crediting or refunding exactly once. Every test
 * registers its own player and reads balances through site.Gold or site.Db, so assertions compare
 * against amounts the test itself set. The report and top-up statistics tests compare before and
 * after readings, because other rows in the shared database also count.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Xunit;

namespace CalviVel.Tests
{
    public class GoldAdminTests
    {
        private SiteFactory site = SiteFactory.Shared;

        /// <summary>
        /// Overwrites the balance outright rather than adding to it, so a test starts from a known
        /// amount.
        /// </summary>
        private void SetGold(string name, long gold) => site.Change(db => db.Users.First(u => u.UserName == name).MyGolds = gold);

        // A player's pending request, made as the player's actions make it (export and donate take the gold first).
        private int Pending(string name, string type, long gold)
        {
            // Status 1 is the waiting state the admin actions act on; a completed import is later
            // found with status 2.
            var general = new TblAccountGeneral { GeneralType = type, GeneralGold = gold, GeneralStatus = 1, GeneralReason = "r",
                CancelReason = "", CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now };
            site.Change(db =>
            {
                AppUser u = db.Users.First(x => x.UserName == name);
                // An export or donation takes the gold when it is requested, so a later deny or
                // cancel has to give it back; an import moves nothing until it is approved.
                // Example: 1000 gold with a 300 export pending leaves 700, and denying the export
                // returns the balance to 1000.
                if (type != "NAP_GOLD") u.MyGolds -= gold;
                general.UserID = u.Id; general.UserName = u.UserName; general.UserInGame = u.InGame;
                db.TblAccountGenerals.Add(general);
            });
            // Read after site.Change has run rather than inside the lambda, so the admin URLs use
            // the key the row was given on saving.
            return general.GeneralID;
        }

        private void SetRole(string name, string role) => site.Change(db =>
        {
            AppUser u = db.Users.First(x => x.UserName == name);
            // All current roles are removed first, so the user ends with exactly the one named
            // role.
            db.UserRoles.RemoveRange(db.UserRoles.Where(r => r.UserId == u.Id));
            db.UserRoles.Add(new AppUserRoles { UserId = u.Id, RoleId = db.Roles.First(r => r.Name == role).Id });
        });

        /// <summary>
        /// Every admin action is posted with the import management page as the form page, whichever
        /// screen it belongs to.
        /// </summary>
        private Task<string> AdminPost(Browser admin, string action, params (string, string)[] fields) =>
            admin.PostText("/AdminLTE/ImportGoldManagement", "/AdminLTE/" + action, fields);

        /// <summary>
        /// Parses the first match's first group; if the pattern does not match, long.Parse throws
        /// and the test fails there.
        /// </summary>
        private static long Number(string page, string pattern) => long.Parse(Regex.Match(page, pattern).Groups[1].Value);

        [Fact]
        public async Task AdminImportsGoldAndRefusesUnknownAccountOrZero()
        {
            Browser admin = await Browser.Admin(), player = site.NewBrowser();
            string name = await player.Register();
            // A non-admin player posting the same import gets nothing, and a freshly registered
            // balance stays 0.
            await player.Post("/AdminLTE/Index", "/AdminLTE/ImportGoldByAdmin", ("AdminImport_Username", name), ("AdminImport_NumberOfGold", "900"));
            Assert.Equal(0, site.Gold(name));
            Assert.Contains("Đã nạp 700 Gold", await AdminPost(admin, "ImportGoldByAdmin", ("AdminImport_Username", name), ("AdminImport_NumberOfGold", "700")));
            Assert.Contains("Tài khoản người chơi không chính xác", await AdminPost(admin, "ImportGoldByAdmin", ("AdminImport_Username", name + "x"), ("AdminImport_NumberOfGold", "5")));
            Assert.Contains("phải lớn hơn 0", await AdminPost(admin, "ImportGoldByAdmin", ("AdminImport_Username", name), ("AdminImport_NumberOfGold", "0")));
            Assert.Equal(700, site.Gold(name));
            // A direct admin import still leaves a NAP_GOLD request row, already at status 2 and
            // marked with the admin's user name.
            Assert.True(site.Db(db => db.TblAccountGenerals.Any(g => g.UserName == name && g.GeneralType == "NAP_GOLD" && g.GeneralStatus == 2 && g.UpdatedUserName == "boss")));
        }

        [Fact]
        public async Task AdminImportsWithoutRequestAndExportsButNotMoreThanThePlayerHas()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            Assert.Contains("Đã nạp 500 Gold", await AdminPost(admin, "ImportGoldByAdminWithoutRequest", ("AdminImport_Username", name),
                ("AdminImport_NumberOfGold", "500"), ("AdminImport_ReasonForImport", "thưởng")));
            Assert.Contains("Đã rút 200 Gold", await AdminPost(admin, "ExportGoldByAdmin", ("AdminExport_Username", name),
                ("AdminExport_NumberOfGold", "200"), ("AdminExport_ReasonForExport", "trừ")));
            // 301 is one more than the 300 left after 500 in and 200 out, so the export is refused
            // and the message states the remaining balance.
            Assert.Contains("hiện chỉ còn 300 Gold", await AdminPost(admin, "ExportGoldByAdmin", ("AdminExport_Username", name), ("AdminExport_NumberOfGold", "301")));
            Assert.Equal(300, site.Gold(name));
            // Only the two completed actions are logged, in ID order; the refused export adds no
            // row.
            Assert.Equal("NAP_GOLD_KL:500,RUT_GOLD_KL:200", site.Db(db => string.Join(",", db.ImExNotInReqs.Where(a => a.ActionUserName == name)
                .OrderBy(a => a.ID).Select(a => a.ActionType + ":" + a.ActionGolds))));
        }

        [Fact]
        public async Task ApprovingAnImportTwiceCreditsOnce()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            int id = Pending(name, "NAP_GOLD", 400);
            // The waiting request is listed with a link to its approve route.
            Assert.Contains("/AdminLTE/ApproveImportGold/" + id, await admin.Get("/AdminLTE/ImportGoldManagement"));
            await admin.Get("/AdminLTE/ApproveImportGold/" + id); // a plain link approves nothing
            // The first post credits 400. The second finds the request no longer waiting, so the
            // balance stays at 400 from a starting 0.
            Assert.Contains("Đã duyệt yêu cầu và cộng 400 Gold", await AdminPost(admin, "ApproveImportGold/" + id));
            Assert.Contains("Yêu cầu đã được duyệt hoặc bị hủy", await AdminPost(admin, "ApproveImportGold/" + id));
            Assert.Equal(400, site.Gold(name));
        }

        [Fact]
        public async Task DenyingAnExportTwiceReturnsTheGoldOnce()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            SetGold(name, 1000);
            // Pending takes the 300 at once, leaving 700 until the deny.
            int id = Pending(name, "RUT_GOLD", 300);
            Assert.Contains("/AdminLTE/DenyExportGold/" + id, await admin.Get("/AdminLTE/ExportGoldManagement"));
            await admin.Get("/AdminLTE/DenyExportGold/" + id);
            Assert.Contains("cộng lại 300 Gold", await AdminPost(admin, "DenyExportGold/" + id));
            Assert.Contains("Yêu cầu đã được duyệt hoặc bị hủy", await AdminPost(admin, "DenyExportGold/" + id));
            Assert.Equal(1000, site.Gold(name));
        }

        [Fact]
        public async Task CancellingADonationTwiceReturnsTheGoldOnce()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            SetGold(name, 500);
            // Requesting the donation drops the balance from 500 to 380; the cancel must bring it
            // back to 500 exactly once.
            int id = Pending(name, "DONATE", 120);
            Assert.Contains("/AdminLTE/CancelDonate/" + id, await admin.Get("/AdminLTE/DonateManagement"));
            await admin.Get("/AdminLTE/CancelDonate/" + id);
            Assert.Contains("cộng lại 120 Gold", await AdminPost(admin, "CancelDonate/" + id));
            Assert.Contains("Yêu cầu đã được duyệt hoặc bị hủy", await AdminPost(admin, "CancelDonate/" + id));
            // ID 0 matches no request and gets the not-found message instead.
            Assert.Contains("Yêu cầu không tồn tại", await AdminPost(admin, "CancelDonate/0"));
            Assert.Equal(500, site.Gold(name));
        }

        [Fact]
        public async Task WhenThePlayerCannotBeSavedNothingIsStoredAndAnErrorIsShown()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            SetGold(name, 1000);
            // Balance after these requests is 1000 minus the export's 20 and the donation's 30,
            // which is 950; the import takes nothing.
            int imp = Pending(name, "NAP_GOLD", 10), exp = Pending(name, "RUT_GOLD", 20), don = Pending(name, "DONATE", 30);
            string id = site.User(name).Id;
            // A stored user name that Identity's validator refuses: userManager.UpdateAsync fails for this player.
            site.Change(db => db.Users.First(u => u.Id == id).UserName = name + " ");
            // All six actions, with and without a waiting request, are tried against the player
            // whose save fails, and each page must carry the same error text.
            foreach (string page in new[] {
                await AdminPost(admin, "ImportGoldByAdmin", ("AdminImport_Username", name), ("AdminImport_NumberOfGold", "5")),
                await AdminPost(admin, "ImportGoldByAdminWithoutRequest", ("AdminImport_Username", name), ("AdminImport_NumberOfGold", "5")),
                await AdminPost(admin, "ExportGoldByAdmin", ("AdminExport_Username", name), ("AdminExport_NumberOfGold", "5")),
                await AdminPost(admin, "ApproveImportGold/" + imp), await AdminPost(admin, "DenyExportGold/" + exp), await AdminPost(admin, "CancelDonate/" + don) })
            {
                Assert.Contains("Có lỗi xảy ra trong quá trình xử lý", page);
            }
            // 950 means no action changed the balance: nothing was credited, nothing taken and
            // nothing refunded.
            Assert.Equal(950, site.Db(db => db.Users.First(u => u.Id == id).MyGolds));
            // All three requests stay at status 1, and no log row outside requests was written.
            Assert.Equal("1,1,1", site.Db(db => string.Join(",", db.TblAccountGenerals.Where(g => g.UserID == id).Select(g => g.GeneralStatus))));
            Assert.False(site.Db(db => db.ImExNotInReqs.Any(a => a.ActionUserID == id)));
        }

        [Fact]
        public async Task GeneralReportAndCenterManagementCountAnApprovedImport()
        {
            Browser admin = await Browser.Admin();
            string name = await site.NewBrowser().Register();
            // The player's own game server names the row to read in the center management table.
            string server = site.Db(db => db.GameServers.First(s => s.ID == db.Users.First(u => u.UserName == name).GameServerID).ServerName);
            // Group 1 is the first number after the server name and group 2 the third; the second
            // number is skipped.
            string row = "<td>" + server + @"</td>\s*<td>(\d+)</td>\s*<td>\d+</td>\s*<td>(\d+)</td>";
            // Snapshots are taken before the import is even requested. Since a waiting import
            // moves no gold, only the approval changes the totals.
            string report = await admin.Get("/AdminLTE/GeneralReport"), center = await admin.Get("/AdminLTE/CenterManagement");
            await AdminPost(admin, "ApproveImportGold/" + Pending(name, "NAP_GOLD", 777));
            string report2 = await admin.Get("/AdminLTE/GeneralReport"), center2 = await admin.Get("/AdminLTE/CenterManagement");
            // Each figure is compared as a difference, so gold held by other players in the shared
            // database cancels out.
            Assert.Equal(777, Number(report2, @"đã nạp</th><td>(\d+)") - Number(report, @"đã nạp</th><td>(\d+)"));
            Assert.Equal(777, Number(report2, @"đang giữ</th><td>(\d+)") - Number(report, @"đang giữ</th><td>(\d+)"));
            Assert.Equal(777, Number(center2, row) - Number(center, row));
            Assert.Equal(777, long.Parse(Regex.Match(center2, row).Groups[2].Value) - long.Parse(Regex.Match(center, row).Groups[2].Value));
        }

        [Fact]
        public async Task StatMoneyTopUpLeavesOutUsersOfHigherRoles()
        {
            Browser viewer = site.NewBrowser();
            string me = await viewer.Register(), higher = await site.NewBrowser().Register(), lower = await site.NewBrowser().Register();
            // The viewer becomes Vip3 and another player Vip5, while the third player keeps the
            // role Register gave.
            SetRole(me, "Vip3");
            SetRole(higher, "Vip5");
            // The total may be negative, hence the optional minus sign in the pattern.
            long before = Number(await viewer.Get("/AdminLTE/StatMoneyTopUp"), @"TotalGold"">(-?\d+)");
            site.Change(db =>
            {
                db.Users.First(u => u.UserName == higher).GoldLost += 1000;
                db.Users.First(u => u.UserName == lower).GoldLost += 7;
                db.Users.First(u => u.UserName == me).GoldLost += 50;
            });
            // Only the 7 shows up: the Vip5 player's 1000 is left out, and so is the viewer's own
            // 50.
            Assert.Equal(before + 7, Number(await viewer.Get("/AdminLTE/StatMoneyTopUp"), @"TotalGold"">(-?\d+)"));
        }

        [Fact]
        public async Task AccountInfoAndProfileShowTheUserAndUpdateProfileStoresTheAvatar()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            SetGold(name, 4321);
            Assert.Contains("4321", await b.Get("/AdminLTE/AccountInfo"));
            // Fields are bound by name, and the empty titleColor is what comes back stored as
            // #000000. The antiforgery token is read from the Profile page, and the file part is
            // four raw bytes named a.png.
            var form = new MultipartFormDataContent
            {
                { new StringContent("Trần Thị B"), "fullName" }, { new StringContent(name + "@x.vn"), "email" },
                { new StringContent("1991-02-03"), "dateOfBirth" }, { new StringContent("1"), "gameServerID" },
                { new StringContent("Đại Mạc"), "gameServerName" }, { new StringContent(""), "titleColor" },
                { new StringContent(await b.Token("/AdminLTE/Profile")), "__RequestVerificationToken" },
                { new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), "file", "a.png" }
            };
            string page = await (await b.Client.PostAsync("/AdminLTE/UpdateProfile", form)).Content.ReadAsStringAsync();
            AppUser user = site.Db(db => db.Users.First(u => u.UserName == name));
            Assert.Equal("Trần Thị B", user.FullName);
            Assert.Equal("#000000", user.TitleColor);
            // The avatar path sits under a folder named after the user's Id.
            Assert.StartsWith("/User/profile/" + user.Id + "/", user.Avatar);
            Assert.Contains(user.Avatar, page);
            // The upload is written under wwwroot in the test's working directory; the folder is
            // deleted so the run leaves no files behind.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot/User/profile/" + user.Id);
            Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + user.Avatar)));
            Directory.Delete(folder, true);
            Assert.Contains("Trần Thị B", await b.Get("/AdminLTE/Profile"));
        }

        [Fact]
        public async Task ChangePasswordRefusesAMismatchAndSignsOutOnSuccess()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            // Two different new passwords are refused before the old password is even checked.
            string bad = await b.PostText("/AdminLTE/ChangePassword", "/AdminLTE/ChangePassword", ("NewPassword1", "newpass1"), ("NewPassword2", "newpass2"));
            Assert.Contains("Xác nhận mật khẩu mới không khớp", bad);
            // secret9 is refused as the old password, while secret1, used next, is the one
            // Register set.
            string wrongOld = await b.PostText("/AdminLTE/ChangePassword", "/AdminLTE/ChangePassword", ("OldPass", "secret9"), ("NewPassword1", "newpass1"), ("NewPassword2", "newpass1"));
            Assert.Contains("Mật khẩu cũ không đúng", wrongOld);
            await b.Post("/AdminLTE/ChangePassword", "/AdminLTE/ChangePassword", ("OldPass", "secret1"), ("NewPassword1", "newpass1"), ("NewPassword2", "newpass1"));
            // A successful change signs the browser out, so the home page no longer shows the user
            // name.
            Assert.DoesNotContain(name, await b.Get("/"));
            HttpResponseMessage ok = await b.Login(name, "newpass1");
            Assert.EndsWith("/AdminLTE/Index", ok.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public async Task HistoriesAnswerTheRowsBetweenTheDates()
        {
            Browser admin = await Browser.Admin();
            // A random hour offset from a fixed base gives each run its own time window, so rows
            // from other runs rarely fall inside it.
            DateTime from = new DateTime(1990, 1, 1).AddHours(new Random().Next(100000));
            site.Change(db =>
            {
                // Adds two trading rows one minute after from: 300 with a user name built from the
                // ticks, and -120 with none.
                foreach (int gold in new[] { 300, -120 })
                {
                    db.TblGoldTransactions.Add(new TblGoldTransaction { CreatedDate = from.AddMinutes(1), ApprovedDate = from, UpdatedDate = from, TransactionGold = gold, TransactionType = "DAT_TAI",
                        UserName = gold > 0 ? "h" + from.Ticks : null });
                }
                // This row's CreatedDate is an hour before from while its other dates equal from.
                // The total of 2 below shows the range is applied to CreatedDate.
                db.TblGoldTransactions.Add(new TblGoldTransaction { CreatedDate = from.AddHours(-1), ApprovedDate = from, UpdatedDate = from, TransactionGold = 9 });
                db.PlayDonateData.Add(new PlayDonateData { TransDateTime = from.AddMinutes(2), InputGoldForDonate = 60, ReasonForDonate = "ủng hộ" });
            });
            // A ten-minute window in sortable format holds both trading rows and the donation at
            // two minutes.
            string range = "?createDatebyDate=" + from.ToString("s") + "&toCreateDateDate=" + from.AddMinutes(10).ToString("s");
            JsonElement ex = JsonDocument.Parse(await admin.Get("/AdminLTE/HistoryExchangeGold" + range)).RootElement;
            Assert.Equal(2, ex.GetProperty("totalRecord").GetInt32());
            // totalGold sums both rows (300 - 120 = 180), while totalTransactionGoldIn holds only
            // the negative one.
            Assert.Equal(180, ex.GetProperty("totalGold").GetInt32());
            Assert.Equal(-120, ex.GetProperty("totalTransactionGoldIn").GetInt32());
            // Each filter leaves one row: the user name matches only the 300 row, minGold=1 keeps
            // 300, and maxGold=-1 keeps -120.
            foreach (string filter in new[] { "&username=h" + from.Ticks, "&minGold=1", "&maxGold=-1" })
            {
                Assert.Equal(1, JsonDocument.Parse(await admin.Get("/AdminLTE/HistoryExchangeGold" + range + filter)).RootElement.GetProperty("totalRecord").GetInt32());
            }
            // Paging cuts the list to one row while totalRecord still counts both.
            JsonElement page = JsonDocument.Parse(await admin.Get("/AdminLTE/HistoryExchangeGold" + range + "&pageSize=1&pageIndex=1")).RootElement;
            Assert.Equal((2, 1), (page.GetProperty("totalRecord").GetInt32(), page.GetProperty("listTransaction").GetArrayLength()));
            // The donation history for the same window returns the donation added above with its
            // reason.
            JsonElement donate = JsonDocument.Parse(await admin.Get("/AdminLTE/HistoryDonateTcoin" + range)).RootElement;
            Assert.Equal("ủng hộ", donate.GetProperty("listTransaction")[0].GetProperty("reasonForDonate").GetString());
        }
    }
}
