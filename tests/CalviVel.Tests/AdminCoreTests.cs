/*
 * Exercises the admin area end to end: each test signs in through browser objects, drives the
 * AdminLTE pages and JSON endpoints, and checks both the HTML returned and the rows left in the
 * shared database. Roll tests follow a roll's life. CreateRoll opens it, and it shows status 1
 * while bets come in. RollChotKeo evens the two sides and moves it to status 2. A RollWin action
 * pays the winners and moves it to status 3. Files written by uploads are deleted in finally
 * blocks so the web root is left as it was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalviVel.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalviVel.Tests
{
    // AdminLTE core (Controllers/AdminLTEController.cs, .2.cs, .3.cs, .11.cs): dashboard, profile, rolls, reports, users, roles.
    public class AdminCoreTests
    {
        private SiteFactory site = SiteFactory.Shared;
        /// <summary>
        /// Bytes uploaded as every image in this class; files served back are compared with them
        /// byte for byte to show the upload was stored unchanged.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>
        /// Takes the highest RollID as the new roll, which is right only if no other roll is
        /// created between the post and the read.
        /// </summary>
        private async Task<int> NewRoll(Browser admin)
        {
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/CreateRoll");
            return site.Db(db => db.Rolls.Max(r => r.RollID));
        }

        /// <summary>
        /// Builds a multipart post the way the browser form would: each field, then the
        /// anti-forgery token read by the same browser from formUrl, then Png under the field name
        /// file with the given file name.
        /// </summary>
        private async Task<HttpResponseMessage> PostFile(Browser b, string formUrl, string postUrl, string fileName, params (string, string)[] fields)
        {
            var content = new MultipartFormDataContent();
            foreach (var f in fields.Append(("__RequestVerificationToken", await b.Token(formUrl))))
            {
                content.Add(new StringContent(f.Item2), f.Item1);
            }
            content.Add(new ByteArrayContent(Png), "file", fileName);
            return await b.Client.PostAsync(postUrl, content);
        }

        /// <summary>
        /// Registers a player and adds it to Admins through UserManager resolved from its own
        /// service scope. The player then logs in again because the sign-in from registration was
        /// issued before the role existed, and the new sign-in must carry the role.
        /// </summary>
        private async Task<Browser> AdminsMember()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            using (IServiceScope scope = site.Services.CreateScope())
            {
                UserManager<AppUser> users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
                await users.AddToRoleAsync(await users.FindByNameAsync(name), "Admins");
            }
            await b.Login(name, "secret1");
            return b;
        }

        /// <summary>
        /// CancelOpenRolls runs first and last so bets on other open rolls do not mix into the
        /// totals this test reads.
        /// </summary>
        [Fact]
        public async Task DashboardAndLiveFeedsShowTheRollingBets()
        {
            site.CancelOpenRolls();
            Browser admin = await Browser.Admin();
            int roll = await NewRoll(admin);
            Browser player = site.NewBrowser();
            string name = await player.Register();
            // The in-game name gets HTML tags so the detail feed can be checked for escaping: the
            // parsed JSON message must hold &lt;b&gt;, not a live tag.
            site.Change(db => db.Users.First(u => u.UserName == name).InGame = "<b>" + name + "ig</b>");
            // A single 120 Tai bet makes the dashboard's Tai total exactly 120 and the transaction
            // count 1.
            site.Bet(name, roll, "DAT_TAI", 120);
            string index = await player.Get("/AdminLTE/Index");
            Assert.Contains("<td id=\"total-tai\">120</td>", index);
            Assert.Contains("Đang nhận", index);
            Assert.Contains("\"rollStatus\":1", await player.Get("/AdminLTE/GetRealTimeNotify"));
            Assert.Contains("Roll " + roll, await player.Get("/AdminLTE/GetStatistic"));
            // GetStatistic must also answer a browser that has not signed in.
            Assert.Contains("Roll " + roll, await site.NewBrowser().Get("/AdminLTE/GetStatistic"));
            Assert.Contains("\"totalTranList\":\"1\"", await player.Get("/AdminLTE/GetDisplayRollingTrans"));
            Assert.Contains("&lt;b&gt;" + name + "ig&lt;/b&gt;", System.Text.Json.JsonDocument.Parse(await player.Get("/AdminLTE/GetFirstRollingDetail")).RootElement.GetProperty("resultMessage").GetString());
            Assert.Contains("Chốt kèo roll " + roll, await admin.Get("/AdminLTE/RollingControl"));
            Assert.Contains("Roll hiện tại: <b id=\"current-roll\">" + roll, await admin.Get("/AdminLTE/RollingDetail"));
            site.CancelOpenRolls();
        }

        /// <summary>
        /// The clock row is shared by the whole site, so TIME_SET, HAVE_REPLAY and IS_RUNNING are
        /// restored in finally from the snapshot read first. A player's UpdateClock must leave
        /// CURRENT_TIME unchanged.
        /// </summary>
        [Fact]
        public async Task ClockRollTimeAndReplayAreSet()
        {
            Browser admin = await Browser.Admin();
            TblClock before = site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC"));
            try
            {
                Browser player = site.NewBrowser();
                await player.Register();
                await player.Post("/AdminLTE/Index", "/AdminLTE/UpdateClock");
                Assert.Equal(before.CURRENT_TIME, site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").CURRENT_TIME));
                // TIME_SET is stored as posted (45), and replay_ck 1 turns replay on; UpdateClock
                // then reports success and a running clock.
                await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/SetRollTime", ("timeset_input", "45"));
                await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/SetReplay", ("replay_ck", "1"));
                Assert.Contains("isSuccess", await admin.PostText("/AdminLTE/RollingControl", "/AdminLTE/UpdateClock"));
                TblClock clock = site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC"));
                Assert.Equal(45, clock.TIME_SET);
                Assert.True(clock.HAVE_REPLAY && clock.IS_RUNNING);
                Assert.Contains("\"isRunning\":true", await admin.Get("/AdminLTE/GetClock"));
                // A replay_ck of 5 is expected to leave replay on.
                await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/SetReplay", ("replay_ck", "5"));
                Assert.True(site.Db(db => db.Clocks.First(c => c.CLOCK_CODE == "CLC").HAVE_REPLAY));
            }
            finally
            {
                site.Change(db => { TblClock c = db.Clocks.First(x => x.CLOCK_CODE == "CLC"); c.TIME_SET = before.TIME_SET; c.HAVE_REPLAY = before.HAVE_REPLAY; c.IS_RUNNING = before.IS_RUNNING; });
            }
        }

        /// <summary>
        /// a and b bet 100 and 200 on Tai and c bets 150 on Xiu, so Tai leads by 300 − 150 = 150.
        /// The whole 150 comes back from b: b's transaction drops from 200 to 50 and b ends at
        /// 1150, while a and c end at 1000. Both sides then stand at 150, the roll is at status 2,
        /// and one log row records the refund.
        /// </summary>
        [Fact]
        public async Task ChotKeoRefundsOnlyTheLargerSidesExcess()
        {
            site.CancelOpenRolls();
            Browser admin = await Browser.Admin();
            int roll = await NewRoll(admin);
            string a = await site.NewBrowser().Player(), b = await site.NewBrowser().Player(), c = await site.NewBrowser().Player();
            site.Bet(a, roll, "DAT_TAI", 100);
            site.Bet(b, roll, "DAT_TAI", 200);
            site.Bet(c, roll, "DAT_XIU", 150);
            string page = await admin.PostText("/AdminLTE/RollingControl", "/AdminLTE/RollChotKeo", ("id", roll.ToString()));
            Assert.Contains($"Vòng quay {roll} đã hoàn thành", page);
            Assert.Equal(1000, site.User(a).MyGolds);
            Assert.Equal(1150, site.User(b).MyGolds);
            Assert.Equal(1000, site.User(c).MyGolds);
            Assert.Equal(50, site.Db(db => db.TblGoldTransactions.First(t => t.RollID == roll && t.UserName == b).TransactionGold));
            TblRoll closed = site.Roll(roll);
            Assert.Equal(2, closed.RollStatus);
            Assert.Equal(150, closed.Total_TAI);
            Assert.Equal(150, closed.Total_XIU);
            Assert.Equal("Trả lại", site.Db(db => db.LogTransactions.Single(l => l.RollID == roll).ResultType));
            Browser pb = site.NewBrowser();
            await pb.Login(b, "secret1");
            // Only b, once signed in, sees the 150 refund notice; an anonymous browser gets the
            // general closing notice.
            Assert.Contains("Trả lại 150 Gold", await pb.Get("/AdminLTE/GetNotifyCK"));
            Assert.Contains("CHỐT KÈO", await site.NewBrowser().Get("/AdminLTE/GetNotifyCK"));

            // A second close of the same roll is refused and refunds nothing again, so b stays at
            // 1150.
            string again = await admin.PostText("/AdminLTE/RollingControl", "/AdminLTE/RollChotKeo", ("id", roll.ToString()));
            Assert.Contains("Không thể chốt kèo", again);
            Assert.Equal(1150, site.User(b).MyGolds);
            // RollChotKeoJson stores value_2 to value_4 in CHOTKEO_1 to CHOTKEO_3 of the roll
            // named by value_1.
            Assert.Contains("\"status\":\"ok\"", await admin.PostText("/AdminLTE/RollingControl", "/AdminLTE/RollChotKeoJson",
                ("value_1", roll.ToString()), ("value_2", "k1"), ("value_3", "k2"), ("value_4", "k3")));
            Assert.Equal("k1k2k3", string.Concat(site.Roll(roll).CHOTKEO_1, site.Roll(roll).CHOTKEO_2, site.Roll(roll).CHOTKEO_3));
            site.CancelOpenRolls();
        }

        /// <summary>
        /// Equal 100 stakes on each side mean closing refunds nothing. Tai wins, so a ends at 1195,
        /// c keeps 1000 with 100 counted as lost, and the 5 kept from a's payout is written as the
        /// roll's profit.
        /// </summary>
        [Fact]
        public async Task WinPaysByPercentReturnAndWritesTheProfit()
        {
            Browser admin = await Browser.Admin();
            int roll = await NewRoll(admin);
            string a = await site.NewBrowser().Player(), c = await site.NewBrowser().Player();
            site.Bet(a, roll, "DAT_TAI", 100);
            site.Bet(c, roll, "DAT_XIU", 100);
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/RollChotKeo", ("id", roll.ToString()));
            // The posted win value 1 shows up in the stored result image name, linhvat_khi1.
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/RollWinTai_Khi", ("roll_id_wt_khi", roll.ToString()), ("win_wt_khi", "1"));
            // Vip0's extension keeps 5%: 100 * (2 - 5 / 100) = 195.
            Assert.Equal(1195, site.User(a).MyGolds);
            Assert.Equal(1000, site.User(c).MyGolds);
            Assert.Equal(100, site.User(c).GoldLost);
            Assert.Equal(5, site.Db(db => db.AccountProfits.Single(p => p.RollID == roll).ProfitGold));
            TblRoll done = site.Roll(roll);
            Assert.Equal(("TAI", 3), (done.TAI_XIU, done.RollStatus));
            Assert.Equal(@"\User\linhvat\linhvat_khi1.png", done.RS_IMG);
            // Finishing marks each transaction of the roll as finished, and both the win and the
            // loss appear in the transaction log.
            Assert.True(site.Db(db => db.TblGoldTransactions.Where(t => t.RollID == roll).All(t => t.IsFinished)));
            Assert.Contains($"[TÀI] - Đã thắng và nhận về 195 Gold từ Roll {roll}", await admin.Get("/AdminLTE/RollTransactionLog"));
            Assert.Contains($"[TÀI] - Đã thua 100 Gold từ Roll {roll}", await admin.Get("/AdminLTE/RollTransactionLog"));
            Assert.Contains($"<td>{a}ig</td><td>DAT_TAI</td><td>5</td>", await admin.Get("/AdminLTE/SumAccountProfit"));
        }

        /// <summary>
        /// paid bets 200 on Xiu and 400 on Tai, and unpaid, who has no role, bets 200 on Xiu. Both
        /// sides hold 400, so nothing is refunded. Xiu wins and paid gets 200 × (2 − 5/100) = 390,
        /// ending at 1390 with 400 lost. unpaid stays at 1000 with an unfinished transaction, and
        /// the roll stays at status 2 with no result. Once the Vip0 row is back, the same call pays
        /// unpaid 390 and finishes the roll without paying paid twice.
        /// </summary>
        [Fact]
        public async Task UserWithoutRoleExtensionIsNotPaidAndTheRollStaysToBeFinishedAgain()
        {
            Browser admin = await Browser.Admin();
            int roll = await NewRoll(admin);
            string paid = await site.NewBrowser().Player(), unpaid = await site.NewBrowser().Player();
            // The Vip0 role id and the user id are read before the role rows are removed, so the
            // row can be rebuilt later.
            string vip0 = site.Db(db => db.UserRoles.First(r => r.User.UserName == unpaid).RoleId), unpaidId = site.User(unpaid).Id;
            site.Change(db => db.UserRoles.RemoveRange(db.UserRoles.Where(r => r.User.UserName == unpaid)));
            site.Bet(paid, roll, "DAT_XIU", 200);
            site.Bet(unpaid, roll, "DAT_XIU", 200);
            site.Bet(paid, roll, "DAT_TAI", 400);
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/RollChotKeo", ("id", roll.ToString()));
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/RollWinXiu_Nhen", ("roll_id_xiu_nhen", roll.ToString()), ("win_xiu_nhen", "2"));
            Assert.Equal(1000 + 390, site.User(paid).MyGolds);
            Assert.Equal(400, site.User(paid).GoldLost);
            Assert.Equal(1000, site.User(unpaid).MyGolds);
            Assert.False(site.Db(db => db.TblGoldTransactions.First(t => t.RollID == roll && t.UserName == unpaid).IsFinished));
            Assert.Equal((2, ""), (site.Roll(roll).RollStatus, site.Roll(roll).TAI_XIU));
            site.Change(db => db.UserRoles.Add(new AppUserRoles { UserId = unpaidId, RoleId = vip0 }));
            await admin.Post("/AdminLTE/RollingControl", "/AdminLTE/RollWinXiu_Nhen", ("roll_id_xiu_nhen", roll.ToString()), ("win_xiu_nhen", "2"));
            Assert.Equal((1000 + 390L, 1000 + 390L, 400L), (site.User(paid).MyGolds, site.User(unpaid).MyGolds, site.User(paid).GoldLost));
            Assert.Equal((3, "XIU", @"\User\linhvat\linhvat_nhen1.png"), (site.Roll(roll).RollStatus, site.Roll(roll).TAI_XIU, site.Roll(roll).RS_IMG));
        }

        /// <summary>
        /// A cancelled roll disappears from an Admins member's roll list but stays visible to boss,
        /// who can then delete it; deleting it again reports that the roll does not exist.
        /// </summary>
        [Fact]
        public async Task CancelRollHidesItFromNonSuperAdminsAndDeleteRollRemovesIt()
        {
            Browser boss = await Browser.Admin();
            Assert.Contains("\"status\":\"OK\"", await boss.PostText("/AdminLTE/RollingControl", "/AdminLTE/CreateRollJson"));
            int roll = site.Db(db => db.Rolls.Max(r => r.RollID));
            Browser admins = await AdminsMember();
            Assert.Contains($"id=\"roll-{roll}\"", await admins.Get("/AdminLTE/RollManager"));
            Assert.Contains($"Đã hủy vòng quay {roll}", await boss.PostText("/AdminLTE/RollManager", "/AdminLTE/CancelRoll", ("id", roll.ToString())));
            Assert.DoesNotContain($"id=\"roll-{roll}\"", await admins.Get("/AdminLTE/RollManager"));
            Assert.Contains($"id=\"roll-{roll}\"", await boss.Get("/AdminLTE/RollManager"));
            Assert.Contains($"Đã xóa vòng quay {roll}", await boss.PostText("/AdminLTE/RollManager", "/AdminLTE/DeleteRoll", ("id", roll.ToString())));
            Assert.Contains("Vòng quay không tồn tại", await boss.PostText("/AdminLTE/RollingControl", "/AdminLTE/DeleteRoll", ("id", roll.ToString())));
        }

        /// <summary>
        /// gameServerID 0 with a new server name must point the profile at a newly created server
        /// of that name. The avatar is stored under /images with the user name in the file name and
        /// is served back unchanged. The finally block removes it from the web root that Startup
        /// puts in AppSettings.WebApiRootFolder.
        /// </summary>
        [Fact]
        public async Task ProfileSavesFieldsAvatarAndNewGameServer()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            // A unique name, so the Single lookup finds exactly the server this post created.
            string server = SiteFactory.Unique("Máy chủ ");
            string avatar = null;
            try
            {
                HttpResponseMessage res = await PostFile(b, "/AdminLTE/UserProfile", "/AdminLTE/UserProfile", "me.png", ("id", "x"),
                    ("userName", name), ("avatar", "x"), ("fullName", "Trần Văn B"), ("email", name + "@x.vn"), ("dateOfBirth", "1990-05-06"),
                    ("gameServerID", "0"), ("gameServerName", server), ("inGame", name + "ig2"), ("titleColor", "#ff0000"));
                AppUser u = site.User(name);
                avatar = u.Avatar;
                Assert.Equal(("Trần Văn B", name + "ig2", new DateTime(1990, 5, 6)), (u.FullName, u.InGame, u.DateOfBirth));
                Assert.Equal(site.Db(db => db.GameServers.Single(s => s.ServerName == server).ID), u.GameServerID);
                Assert.StartsWith("/images/" + name + "-avatar-", avatar);
                Assert.Contains("src=\"" + avatar + "\"", await b.Get("/AdminLTE/UserProfile"));
                Assert.Equal(Png, await b.Client.GetByteArrayAsync(avatar));
            }
            finally
            {
                if (avatar != null) File.Delete(Path.Combine(AppSettings.WebApiRootFolder, "images", Path.GetFileName(avatar)));
            }
        }

        /// <summary>
        /// Three tries in order. Without a g-recaptcha-response field the robot-box message
        /// appears, and a wrong old password fails. The right one succeeds, and the new password
        /// then works from a fresh browser.
        /// </summary>
        [Fact]
        public async Task ChangePasswdNeedsTheRobotBoxAndTheOldPassword()
        {
            Browser b = site.NewBrowser();
            string name = await b.Register();
            Assert.Contains("Tôi không phải là người máy", await b.PostText("/AdminLTE/ChangePasswd", "/AdminLTE/ChangePasswd",
                ("OldPass", "secret1"), ("NewPass", "secret2")));
            Assert.Contains("Not successfully", await b.PostText("/AdminLTE/ChangePasswd", "/AdminLTE/ChangePasswd",
                ("OldPass", "wrong1"), ("NewPass", "secret2"), ("g-recaptcha-response", "checked")));
            Assert.Contains("Successfully.", await b.PostText("/AdminLTE/ChangePasswd", "/AdminLTE/ChangePasswd",
                ("OldPass", "secret1"), ("NewPass", "secret2"), ("g-recaptcha-response", "checked")));
            Browser again = site.NewBrowser();
            Assert.EndsWith("/AdminLTE/Index", (await again.Login(name, "secret2")).RequestMessage.RequestUri.AbsolutePath);
        }

        /// <summary>
        /// A PRIVATE message must show the sender's full name, while a GENERAL message with an
        /// empty PairedUserID shows the fixed name Người Lạ.
        /// </summary>
        [Fact]
        public async Task MailboxListsPrivateMessagesWithTheOtherSide()
        {
            Browser b = site.NewBrowser();
            string me = await b.Register(), other = await site.NewBrowser().Register();
            string meId = site.User(me).Id, otherId = site.User(other).Id;
            site.Change(db =>
            {
                db.Users.First(u => u.Id == otherId).FullName = "Bạn " + other;
                db.ChatMessages.Add(new TblChatMessage { ChatCate = "PRIVATE", Message = "gửi " + me, UserID = otherId, PairedUserID = meId, RoleName = "Vip0", SendDate = DateTime.Now });
                db.ChatMessages.Add(new TblChatMessage { ChatCate = "GENERAL", Message = "chung " + me, UserID = meId, PairedUserID = "", RoleName = "Vip0", SendDate = DateTime.Now });
            });
            // An anonymous request to the inbox lands on /Account/Login, the LoginPath set in
            // Startup.
            Assert.Equal("/Account/Login", (await site.NewBrowser().Client.GetAsync("/AdminLTE/UserMailBox_Inbox")).RequestMessage.RequestUri.AbsolutePath);
            string inbox = await b.Get("/AdminLTE/UserMailBox_Inbox");
            Assert.Contains("<td>Bạn " + other + "</td><td>gửi " + me + "</td>", inbox);
            Assert.Contains("<td>Người Lạ</td><td>chung " + me + "</td>", inbox);
            Assert.Contains("name=\"Message\"", await b.Get("/AdminLTE/ChatClient"));
        }

        /// <summary>
        /// SumAccountGeneral shows a profit of 7 as -7 for the player. SumServerGolds must show the
        /// first server's gold as the n0-formatted sum of its users' MyGolds. FIRST_BALANCE is
        /// changed through the form and restored in finally.
        /// </summary>
        [Fact]
        public async Task ReportsShowPlayersServersAndFirstBalance()
        {
            Browser admin = await Browser.Admin();
            string a = await site.NewBrowser().Player();
            site.Change(db => db.AccountProfits.Add(new TblAccountProfit { UserID = site.User(a).Id, UserName = a, UserInGame = a + "ig",
                ProfitGold = 7, ProfitType = "DAT_TAI", CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now }));
            Assert.Contains($"<td>{a}ig</td><td>-7</td>", await admin.Get("/AdminLTE/SumAccountGeneral"));
            TblGameServer first = site.Db(db => db.GameServers.OrderBy(s => s.ID).First());
            long held = site.Db(db => db.Users.Where(u => u.GameServerID == first.ID).Sum(u => u.MyGolds));
            Assert.Contains($"<td>{first.ServerName}</td><td>{held:n0}</td>", await admin.Get("/AdminLTE/SumServerGolds"));
            TblSettings fb = site.Db(db => db.Settings.First(s => s.SettingCode == "FIRST_BALANCE"));
            try
            {
                string page = await admin.PostText("/AdminLTE/SumFirstBalance", "/AdminLTE/UpdateFirstBalance",
                    ("sys_first_balance", "5000"), ("sys_first_date", "01/12/2026"));
                Assert.Contains("Cập nhật số dư đầu kỳ thành công", page);
                // 5000 comes back with a thousands separator, as 5,000.
                Assert.Contains("<b id=\"first-balance\">5,000</b>", page);
            }
            finally
            {
                site.Change(db => { TblSettings s = db.Settings.First(x => x.SettingCode == "FIRST_BALANCE"); s.SettingContent = fb.SettingContent; s.SettingRemark = fb.SettingRemark; });
            }
        }

        /// <summary>
        /// A create without Email fails model validation. After a full create the user is listed,
        /// and an edit changes the names and the password, which logging in with secret9 confirms.
        /// An unknown id reports User Not Found, and deleting an already deleted user fails.
        /// </summary>
        [Fact]
        public async Task AdminCreatesEditsAndDeletesUsers()
        {
            Browser admin = await Browser.Admin();
            string name = SiteFactory.Unique("u");
            Assert.Contains("The Email field is required", await admin.PostText("/AdminLTE/CreateUser", "/AdminLTE/CreateUser",
                ("Name", name), ("Password", "secret1")));
            await admin.Post("/AdminLTE/CreateUser", "/AdminLTE/CreateUser", ("Name", name), ("Email", name + "@x.vn"),
                ("Password", "secret1"), ("InGame", name + "ig"), ("FullName", "Mới"), ("GameServerID", "1"));
            Assert.Contains("<td>" + name + "</td>", await admin.Get("/AdminLTE/UserManager"));
            string id = site.User(name).Id;
            await admin.Post("/AdminLTE/EditUser/" + id, "/AdminLTE/EditUser", ("id", id), ("email", "e" + name + "@x.vn"),
                ("password", "secret9"), ("inGame", name + "ig2"), ("fullName", "Đã sửa"), ("gameServerID", "1"));
            Assert.Equal(("Đã sửa", name + "ig2"), (site.User(name).FullName, site.User(name).InGame));
            Assert.EndsWith("/AdminLTE/Index", (await site.NewBrowser().Login(name, "secret9")).RequestMessage.RequestUri.AbsolutePath);
            // An empty password keeps the old one; a short one is refused by the password rules.
            await admin.Post("/AdminLTE/EditUser/" + id, "/AdminLTE/EditUser", ("id", id), ("email", name + "@y.vn"), ("password", ""),
                ("inGame", name + "ig2"), ("fullName", "Đã sửa"), ("gameServerID", "1"));
            Assert.Equal(name + "@y.vn", site.User(name).Email);
            // The six-character minimum comes from the Identity options in Startup; secret9 still
            // logging in afterwards shows the refused edit changed nothing.
            Assert.Contains("at least 6 characters", await admin.PostText("/AdminLTE/EditUser/" + id, "/AdminLTE/EditUser", ("id", id), ("password", "abc")));
            Assert.EndsWith("/AdminLTE/Index", (await site.NewBrowser().Login(name, "secret9")).RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("User Not Found", await admin.PostText("/AdminLTE/UserManager", "/AdminLTE/EditUser", ("id", "nope"), ("password", "x")));
            await admin.Post("/AdminLTE/UserManager", "/AdminLTE/DeleteUser", ("id", id));
            Assert.False(site.Db(db => db.Users.Any(u => u.UserName == name)));
            Assert.Contains("Không xóa được người dùng", await admin.PostText("/AdminLTE/UserManager", "/AdminLTE/DeleteUser", ("id", id)));
        }

        /// <summary>
        /// An Admins member's post editing boss must leave boss's email unchanged.
        /// </summary>
        [Fact]
        public async Task AnAdminsMemberCannotEditTheSuperAdmin()
        {
            Browser member = await AdminsMember();
            string boss = site.User("boss").Id;
            await member.Post("/AdminLTE/UserManager", "/AdminLTE/EditUser", ("id", boss), ("email", "x@x.vn"), ("password", "secret2"), ("gameServerID", "1"));
            Assert.NotEqual("x@x.vn", site.User("boss").Email);
        }

        /// <summary>
        /// Creates a role and refuses the same name twice. It then adds a player through
        /// EditRoleUsers and checks that an anonymous post without a token removes nobody. Last, it
        /// writes the role extension, uploads role images and deletes the role.
        /// </summary>
        [Fact]
        public async Task AdminManagesRolesMembersAndExtensions()
        {
            Browser admin = await Browser.Admin();
            string role = SiteFactory.Unique("Nhom");
            await admin.Post("/AdminLTE/CreateRole", "/AdminLTE/CreateRole", ("Name", role));
            Assert.Contains("is already taken", await admin.PostText("/AdminLTE/CreateRole", "/AdminLTE/CreateRole", ("Name", role)));
            string roleId = site.Db(db => db.Roles.First(r => r.Name == role).Id);
            Assert.Contains("id=\"role-Vip0\"", await admin.Get("/AdminLTE/RolesManager"));

            string player = await site.NewBrowser().Register();
            string playerId = site.User(player).Id;
            Assert.Contains(player, await admin.Get("/AdminLTE/EditRoleUsers/" + roleId));
            await admin.Post("/AdminLTE/EditRoleUsers/" + roleId, "/AdminLTE/EditRoleUsers", ("RoleName", role), ("RoleId", roleId), ("IdsToAdd", playerId));
            Assert.True(site.Db(db => db.UserRoles.Any(r => r.UserId == playerId && r.RoleId == roleId)));
            // Posted with no sign-in and no anti-forgery token, so the membership must survive.
            await site.NewBrowser().Client.PostAsync("/AdminLTE/EditRoleUsers", new FormUrlEncodedContent(new[] { KeyValuePair.Create("RoleName", role),
                KeyValuePair.Create("RoleId", roleId), KeyValuePair.Create("IdsToDelete", playerId) }));
            Assert.True(site.Db(db => db.UserRoles.Any(r => r.UserId == playerId && r.RoleId == roleId)));

            // RoleExtend through the stored procedures: inserts the extension, then updates it.
            Assert.Contains("name=\"roleId\" value=\"" + roleId + "\"", await admin.Get("/AdminLTE/RoleExtend/" + roleId));
            (string, string)[] ext = { ("roleId", roleId), ("roleName", role), ("percentReturn", "4.5"), ("limitForReset", "1"),
                ("limitMembers", "9"), ("roleImg", "x"), ("orders", "30"), ("isUsed", "true"), ("remark", "mới") };
            Assert.Contains("Đã cập nhật thông tin role thành công", await admin.PostText("/AdminLTE/RoleExtend/" + roleId, "/AdminLTE/RoleExtend", ext));
            AspNetRolesExtend e1 = site.Db(db => db.CasinoRoleExtends.Single(e => e.RoleId == roleId));
            Assert.Equal((4.5, "mới"), (e1.PercentReturn, e1.Remark));
            Assert.Contains("value=\"4.5\"", await admin.Get("/AdminLTE/RoleExtend/" + roleId));
            // With an image, AspNetRoles_Info_Extend_UpdateImage stores the URL it is served at.
            await PostFile(admin, "/AdminLTE/RoleExtend/" + roleId, "/AdminLTE/RoleExtend", "x.png", ext);
            // The stored RoleImg is a served URL, and the bytes fetched from it must equal Png.
            string img = site.Db(db => db.CasinoRoleExtends.Single(e => e.RoleId == roleId).RoleImg);
            Assert.Equal(Png, await admin.Client.GetByteArrayAsync(img));
            // Deletes the file under the banner folder and the same name under the roles folder,
            // the two folders Startup puts in AppSettings.
            foreach (string f in new[] { img, img.Replace("/User/banner/", "/User/roles/") }) File.Delete(AppSettings.WebApiRootFolder + f);

            // EditRole stores the uploaded image under wwwroot/User/roles/<roleId>.
            string folder = Path.Combine(AppSettings.WebApiRootFolder, "User", "roles", roleId);
            try
            {
                await PostFile(admin, "/AdminLTE/EditRole/" + roleId, "/AdminLTE/EditRole", "r.png", ("roleId", roleId), ("percentReturn", "6"),
                    ("limitForReset", "1"), ("limitMembers", "9"), ("isUsed", "true"), ("remark", "sửa"), ("orders", "30"));
                AspNetRolesExtend e2 = site.Db(db => db.CasinoRoleExtends.Single(e => e.RoleId == roleId));
                // TotalUsers is expected to be 1: the single member added above, whom the
                // anonymous post did not remove.
                Assert.Equal((6.0, 1), (e2.PercentReturn, e2.TotalUsers));
                Assert.StartsWith("/User/roles/" + roleId + "/", e2.RoleImg);
                Assert.Equal(Png, await admin.Client.GetByteArrayAsync(e2.RoleImg));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            // An unknown roleId gives the unknown-group message instead of an error.
            Assert.Contains("Nhóm người dùng không tồn tại", await admin.PostText("/AdminLTE/RolesManager", "/AdminLTE/EditRole", ("roleId", "nope")));
            await admin.Post("/AdminLTE/RolesManager", "/AdminLTE/DeleteRole", ("id", roleId));
            Assert.False(site.Db(db => db.Roles.Any(r => r.Id == roleId)));
        }

        /// <summary>
        /// Each plain page must answer with success and contain an h2 heading; the page name is the
        /// assert message, so a failure shows which page broke.
        /// </summary>
        [Fact]
        public async Task PlainPagesRender()
        {
            Browser admin = await Browser.Admin();
            foreach (string page in new[] { "RequestByUser", "Example_Lockscreen", "Example_404_Error", "Example_500_Error",
                "Example_Blank", "Example_Pace", "Documentation", "CreateRoll" })
            {
                HttpResponseMessage res = await admin.Client.GetAsync("/AdminLTE/" + page);
                Assert.True(res.IsSuccessStatusCode, page);
                Assert.Contains("<h2>", await res.Content.ReadAsStringAsync());
            }
        }
    }
}
