/*
 * Serves the site's ranking panels, a public IP lookup, a realtime active-user count, chat
 * posting, gold donations between players, and gold top-up requests. Both ranking actions load
 * every user, pair each user's first role with its AspNetRolesExtend record, then bucket users by
 * role name and build the HTML in C#. The chat action and the two top-up actions go through
 * repositories. A donation instead edits both users and adds two TblAccountGeneral rows on one
 * DbContext, then saves them in a single call. GoldLost, which a donation raises for the sender,
 * is the sort key for both ranking actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Analytics.v3;
using Google.Apis.Services;
using Google.Apis.Analytics.v3.Data;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Returns seven HTML fragments as JSON: one admin/moderator block, then one block per VIP
        /// tier. Each tier is sorted by GoldLost, highest first.
        /// </summary>
        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetRanks()
        {
            // Each entry pairs a user with the role extension for that user's first role only. A
            // user with several roles is ranked under whichever role GetRolesAsync lists first.
            List<AppUserRoles> dataTemp = new List<AppUserRoles>();
            List<string> tempRName = null;
            // Users without any role, and the account named "boss", are skipped. Each user costs
            // one blocking role query plus one role-extension lookup.
            foreach (AppUser user in userManager.Users.ToList())
            {
                tempRName = userManager.GetRolesAsync(user).Result.ToList();
                if (tempRName.Count > 0 && !user.UserName.Equals("boss"))
                {
                    dataTemp.Add(new AppUserRoles
                    {
                        User = user,
                        RoleExtend = roleExtendRepository.RoleExtends.FirstOrDefault(e => e.RoleName == tempRName[0])
                    });
                }
            }

            // These filters lowercase the role name, so stored casing does not matter for
            // grouping. The label check in the admin loop below compares exact casing, though.
            var result1 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("admins") || g.RoleExtend.RoleName.ToLower().Equals("moderators"));
            // The vip5 and vip4 groups are not capped. The vip3 to vip0 groups keep only the top
            // five by GoldLost. For example, eight vip3 users with GoldLost 900, 800 … 200 yield
            // the five with 900 down to 500.
            var result2 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip5")).OrderByDescending(g => g.User.GoldLost);
            var result3 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip4")).OrderByDescending(g => g.User.GoldLost);
            var result4 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip3")).OrderByDescending(g => g.User.GoldLost).Take(5);
            var result5 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip2")).OrderByDescending(g => g.User.GoldLost).Take(5);
            var result6 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip1")).OrderByDescending(g => g.User.GoldLost).Take(5);
            var result7 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip0")).OrderByDescending(g => g.User.GoldLost).Take(5);

            string adminElement = string.Empty;
            // The variable names sit one tier above their contents. result2 (vip5) fills ad,
            // result3 (vip4) fills vip5, and so on down to result7 (vip0), which fills vip1. The
            // JSON keys below follow the variable names.
            string ad = string.Empty, vip5 = string.Empty, vip4 = string.Empty, vip3 = string.Empty, vip2 = string.Empty, vip1 = string.Empty;
            foreach (AppUserRoles r1 in result1)
            {
                // Avatar and in-game name are HTML-encoded before they are placed into attributes
                // and text.
                adminElement += "<div style='display:inline-block; margin:15px; font-size:16px;'>";
                adminElement += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:60px !important;'>";
                adminElement += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span>";
                adminElement += "<a class='users-list-name' href='javascript:void(0);'>";
                adminElement += "<img src='" + r1.RoleExtend.RoleImg + "' width='48' />&nbsp;";
                // The label depends on exact casing. "Admins" shows as Super Admin and
                // "Moderators" as Admin. Any other casing of either name gets the block with no
                // label span.
                if (r1.RoleExtend.RoleName.Equals("Admins"))
                {
                    adminElement += "<span>Super Admin</span>";
                } else if(r1.RoleExtend.RoleName.Equals("Moderators"))
                {
                    adminElement += "<span>Admin</span>";
                }
                adminElement += "</a></div>";
            }
            foreach (AppUserRoles r1 in result2)
            {
                ad += "<div style='display:inline-block; margin:15px;'>";
                ad += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                ad += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }
            foreach (AppUserRoles r1 in result3)
            {
                vip5 += "<div style='display:inline-block; margin:15px;'>";
                vip5 += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                vip5 += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }
            foreach (AppUserRoles r1 in result4)
            {
                vip4 += "<div style='display:inline-block; margin:15px;'>";
                vip4 += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                vip4 += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }
            foreach (AppUserRoles r1 in result5)
            {
                vip3 += "<div style='display:inline-block; margin:15px;'>";
                vip3 += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                vip3 += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }
            foreach (AppUserRoles r1 in result6)
            {
                vip2 += "<div style='display:inline-block; margin:15px;'>";
                vip2 += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                vip2 += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }
            foreach (AppUserRoles r1 in result7)
            {
                vip1 += "<div style='display:inline-block; margin:15px;'>";
                vip1 += "<img src='" + WebUtility.HtmlEncode(r1.User.Avatar) + "' alt='" + WebUtility.HtmlEncode(r1.User.InGame) + "' class='img-circle' style='width:48px !important; height:48px !important;'>";
                vip1 += "<span class='users-list-date'>" + WebUtility.HtmlEncode(r1.User.InGame) + "</span></div>";
            }

            // Key to group mapping: topad is vip5, topvip5 is vip4, topvip4 is vip3, topvip3 is
            // vip2, topvip2 is vip1, and topvip1 is vip0.
            return Json(new { admin = adminElement, topad = ad, topvip5 = vip5, topvip4 = vip4, topvip3 = vip3, topvip2 = vip2, topvip1 = vip1 });
        }

        /// <summary>
        /// Builds the same role pairing as GetRanks, but returns a single list of &lt;li&gt; items.
        /// Each item shows the in-game name and GoldLost with a "$" suffix.
        /// </summary>
        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetRanks2()
        {
            List<AppUserRoles> dataTemp = new List<AppUserRoles>();
            List<string> tempRName = null;
            foreach (AppUser user in userManager.Users.ToList())
            {
                tempRName = userManager.GetRolesAsync(user).Result.ToList();
                if (tempRName.Count > 0 && !user.UserName.Equals("boss"))
                {
                    dataTemp.Add(new AppUserRoles
                    {
                        User = user,
                        RoleExtend = roleExtendRepository.RoleExtends.FirstOrDefault(e => e.RoleName == tempRName[0])
                    });
                }
            }

            // Same grouping as GetRanks except that vip0 is not collected. The list runs admins
            // and moderators first, then vip5 down to vip1, each tier in descending GoldLost.
            var result1 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("admins") || g.RoleExtend.RoleName.ToLower().Equals("moderators"));
            var result2 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip5")).OrderByDescending(g => g.User.GoldLost);
            var result3 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip4")).OrderByDescending(g => g.User.GoldLost);
            var result4 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip3")).OrderByDescending(g => g.User.GoldLost).Take(5);
            var result5 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip2")).OrderByDescending(g => g.User.GoldLost).Take(5);
            var result6 = dataTemp.Where(g => g.RoleExtend.RoleName.ToLower().Equals("vip1")).OrderByDescending(g => g.User.GoldLost).Take(5);

            string adminElement = string.Empty;
            foreach (AppUserRoles r1 in result1)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                // Admins and moderators both get the same fixed image. Each tier uses a fixed path
                // here rather than the role's RoleImg.
                adminElement += "<img src='/User/rank/rank_Admins.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }
            foreach (AppUserRoles r1 in result2)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                adminElement += "<img src='/User/rank/rank_Vip5.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }
            foreach (AppUserRoles r1 in result3)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                adminElement += "<img src='/User/rank/rank_Vip4.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }
            foreach (AppUserRoles r1 in result4)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                adminElement += "<img src='/User/rank/rank_Vip3.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }
            foreach (AppUserRoles r1 in result5)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                adminElement += "<img src='/User/rank/rank_Vip2.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }
            foreach (AppUserRoles r1 in result6)
            {
                adminElement += "<li class='ranking'><a href='javascript:void(0);'>";
                adminElement += "<img src='/User/rank/rank_Vip1.png'>&nbsp;";
                adminElement += "<span>" + WebUtility.HtmlEncode(r1.User.InGame) + ": " + r1.User.GoldLost + "$</span></a></li>";
            }

            // Every group is concatenated into the one admin string, so the client receives the
            // whole ranking as one block.
            return Json(new { admin = adminElement });
        }

        /// <summary>
        /// Fetches the text at the URL held in configuration key Data:CheckIP:Url and returns the
        /// first dotted-quad found in it.
        /// </summary>
        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetPublicIP([FromServices] IConfiguration config)
        {
            using (WebClient client = new WebClient())
            {
                // The download is not wrapped in a try, so a network or HTTP failure propagates
                // out of the action.
                string externalip = client.DownloadString(config["Data:CheckIP:Url"]);
                MatchCollection ips = (new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}"))
                .Matches(externalip);
                // When the response contains no match, publicip is an empty string.
                externalip = ips.Count > 0 ? ips[0].ToString() : string.Empty;

                return Json(new { publicip = externalip });
            }
        }

        /// <summary>
        /// Asks the Analytics v3 Realtime API for the active-user total of one view. It
        /// authenticates as a service account with a .p12 certificate.
        /// </summary>
        private int GA_UserOnlines()
        {
            try
            {
                string GA_ViewID = "YOUR_GA_VIEW_ID";
                string metric = "rt:activeUsers";
                string[] scope = { AnalyticsService.Scope.Analytics };
                // The certificate is read from User/files under the content root, so the file must
                // be deployed with the application.
                string file = Path.Combine(_hostingEnvironment.ContentRootPath, "User", "files", "syvanix.p12");
                string account = "YOUR_SERVICE_ACCOUNT@YOUR_PROJECT_ID.iam.gserviceaccount.com";
                
                //reading the certificate file
                var certificate = new X509Certificate2(file, "notasecret", X509KeyStorageFlags.MachineKeySet);
                //creating ServiceAccountCredential to access the analytics v3 api
                var credential = new ServiceAccountCredential(new ServiceAccountCredential
                    .Initializer(account) { Scopes = scope }.FromCertificate(certificate));

                //creating analytics service to get the response
                var service = new AnalyticsService(new BaseClientService.Initializer() { HttpClientInitializer = credential });
                // The Realtime API expects the view ID with a "ga:" prefix. The requested metric
                // must be the same key read back from TotalsForAllResults.
                var realtimeRequest = service.Data.Realtime.Get("ga:" + GA_ViewID, metric);
                RealtimeData realtimeData = realtimeRequest.Execute();
                // Totals come back as strings keyed by metric name, and Convert.ToInt32 parses the
                // count.
                return Convert.ToInt32(realtimeData.TotalsForAllResults["rt:activeUsers"]);
            }
            catch
            {
                // Any failure, including a missing file, bad credentials or a network error,
                // returns 0. Callers therefore cannot tell an error apart from zero users online.
                return 0;
            }
            
        }

        /// <summary>
        /// Builds a GENERAL-category chat message from the signed-in user's profile and the posted
        /// text, then stores it through chatRepository. The JSON result reports OK or NG along with
        /// the sender's in-game name.
        /// </summary>
        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult SendMessage(ChatData chatdata)
        {
            AppUser C_USER = CurrentUserOnly();
            TblChatMessage chatmsg = new TblChatMessage();
            chatmsg.MsgID = 0;
            chatmsg.ChatCate = "GENERAL";
            chatmsg.Message = chatdata.Message;
            chatmsg.UserID = C_USER.Id;
            chatmsg.UserInGame = C_USER.InGame;
            chatmsg.UserName = C_USER.UserName;
            chatmsg.UserAvatar = C_USER.Avatar;
            chatmsg.UserTitleColor = C_USER.ChatTitleColor;
            // A user with no role gets an empty role name rather than null, so the lowercase
            // comparisons below cannot hit a null.
            chatmsg.RoleName = userManager.GetRolesAsync(C_USER).Result.FirstOrDefault() ?? string.Empty;
            // When no role extension matches, the null-conditional reads leave both role images
            // null instead of throwing.
            AspNetRolesExtend roleEx = roleExtendRepository.RoleExtends.FirstOrDefault(e => e.RoleName == chatmsg.RoleName);
            chatmsg.RoleAvatar = roleEx?.RoleImg;
            chatmsg.RoleAvatarSmall = roleEx?.RoleImgSmall;
            // The display role name is mapped: superadmins and admins show as "Super Admins", and
            // moderators show as "Admins". Any other role, such as vip3, is shown unchanged.
            if (chatmsg.RoleName.ToLower().Equals("superadmins") || chatmsg.RoleName.ToLower().Equals("admins"))
            {
                chatmsg.RoleNameFake = "Super Admins";
            }
            else if (chatmsg.RoleName.ToLower().Equals("moderators"))
            {
                chatmsg.RoleNameFake = "Admins";
            }
            else
            {
                chatmsg.RoleNameFake = chatmsg.RoleName;
            }
            // General chat has no counterpart user, so the paired-user fields are left empty.
            chatmsg.PairedUserID = string.Empty;
            chatmsg.PairedUserInGame = string.Empty;
            chatmsg.PairedUserName = string.Empty;
            chatmsg.SendDate = DateTime.Now;
            // The IP and MAC address are copied from the posted ChatData, that is, whatever the
            // client sent. Nothing here derives them from the connection.
            chatmsg.PublicIP = chatdata.Publicip;
            chatmsg.MacAddress = chatdata.Macaddress;

            if (chatRepository.AddMessage(chatmsg))
            {
                return Json(new { message = "OK", username = chatmsg.UserInGame });
            }
            return Json(new { message = "NG", username = chatmsg.UserInGame });
        }

        /// <summary>
        /// Moves gold from the signed-in user to another player found by in-game name. It records
        /// one ledger row for each side.
        /// </summary>
        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UserDonate(PlayDonateData pdonatedata)
        {
            // The repository's DbContext is used directly so that both balance changes and both
            // ledger rows are saved by the single SaveChangesAsync below.
            ApplicationDbContext context = accGeneralRepository.AccountGeneralDbContext;
            ClaimsPrincipal currentUser = User;
            // The user ID comes from the NameIdentifier claim. If the claim is missing or empty,
            // the method falls through to the final not-logged-in message.
            string currentUserId = currentUser.FindFirstValue(ClaimTypes.NameIdentifier);
            if (!string.IsNullOrEmpty(currentUserId))
            {
                AppUser FromUser = await context.CasinoAppUsers.SingleOrDefaultAsync(u => u.Id == currentUserId);
                // The amount must be positive and no larger than the sender's Gold, the target
                // must be named, and the sender cannot target their own in-game name. With Gold
                // 100, a donation of 100 passes and 101 fails.
                if (pdonatedata.Numgold > 0 && FromUser.Gold >= pdonatedata.Numgold && !string.IsNullOrEmpty(pdonatedata.Touser) && FromUser.InGame != pdonatedata.Touser)
                {
                    // SingleOrDefaultAsync throws if two users share the in-game name. It returns
                    // null when none match, which is answered with an error message.
                    AppUser ToUser = await context.CasinoAppUsers.SingleOrDefaultAsync(u => u.InGame == pdonatedata.Touser);
                    if (ToUser == null)
                    {
                        return Json(new { message = "NG", errmsg = "Không có nhân vật nào tên: " + pdonatedata.Touser });
                    }

                    // Role extensions are matched on RoleRank equal to each user's UserRank, and
                    // SingleOrDefault throws if a rank appears twice.
                    AspNetRolesExtend roleExFromUser = context.CasinoRoleExtends.SingleOrDefault(x => x.RoleRank == FromUser.UserRank);
                    AspNetRolesExtend roleExToUser = context.CasinoRoleExtends.SingleOrDefault(x => x.RoleRank == ToUser.UserRank);

                    // A rank above 15 on either side rejects the donation, so no balance is
                    // touched.
                    if (roleExToUser.RoleRank > 15 || roleExFromUser.RoleRank > 15)
                    {
                        return Json(new { message = "NG", errmsg = "Admin không thể hoạt động trong chức năng này." });
                    } else
                    {
                        // The note is rewritten in place into a prefixed note, or a fixed no-note
                        // text, and is then reused in both ledger reasons.
                        if (!string.IsNullOrEmpty(pdonatedata.Reasonim))
                        {
                            pdonatedata.Reasonim = "Ghi chú: " + pdonatedata.Reasonim;
                        } else
                        {
                            pdonatedata.Reasonim = "Không có ghi chú.";
                        }
                        // Recipients with UserRank 10 or below are shown with a fixed label in the
                        // sender's ledger text. Higher ranks show the role's RoleNameFake.
                        string strRoleName = ToUser.UserRank <= 10 ? "DÂN ĐEN" : roleExToUser.RoleNameFake;
                        // Example: sender Gold 500 and GoldLost 1000, recipient Gold 50, donating
                        // 200. The sender ends at 300 Gold and 1200 GoldLost, and the recipient at
                        // 250 Gold. The higher GoldLost moves the sender up in both ranking
                        // actions.
                        FromUser.Gold -= pdonatedata.Numgold;
                        FromUser.GoldLost += pdonatedata.Numgold;
                        ToUser.Gold += pdonatedata.Numgold;
                        // New stamps mark both rows as changed. Where ConcurrencyStamp is a
                        // concurrency token, a user row altered by another request since it was
                        // loaded makes the save throw DbUpdateConcurrencyException.
                        FromUser.ConcurrencyStamp = Guid.NewGuid().ToString();
                        ToUser.ConcurrencyStamp = Guid.NewGuid().ToString();

                        #region Insert into Table TblAccountGeneral
                        // The sender's row has type DONATE_TO_USER and status 3. This differs from
                        // the status 1 used by pending top-up requests below.
                        TblAccountGeneral general = new TblAccountGeneral();
                        general.GeneralGold = pdonatedata.Numgold;
                        general.GeneralType = "DONATE_TO_USER";
                        general.GeneralReason = string.Format("Bạn Donate {0} Gold đến: {1} [{2}]. {3}.", pdonatedata.Numgold, pdonatedata.Touser, strRoleName, pdonatedata.Reasonim);
                        general.GeneralStatus = 3;
                        general.CancelReason = string.Empty;
                        general.UserID = FromUser.Id;
                        general.UserName = FromUser.UserName;
                        general.UserInGame = FromUser.InGame;
                        general.UserEmail = FromUser.Email;
                        general.CreatedDate = DateTime.Now;
                        general.UpdatedDate = DateTime.Now;
                        context.TblAccountGenerals.Add(general);
                        #endregion

                        #region Insert into Table TblAccountGeneral
                        // The recipient's row has type USER_DONATE and names the sender with the
                        // sender's RoleNameFake.
                        TblAccountGeneral general2 = new TblAccountGeneral();
                        general2.GeneralGold = pdonatedata.Numgold;
                        general2.GeneralType = "USER_DONATE";
                        general2.GeneralReason = string.Format("Bạn nhận Donate {0} Gold từ: {1} [{2}]. {3}.", pdonatedata.Numgold, FromUser.InGame, roleExFromUser.RoleNameFake, pdonatedata.Reasonim);
                        general2.GeneralStatus = 3;
                        general2.CancelReason = string.Empty;
                        general2.UserID = ToUser.Id;
                        general2.UserName = ToUser.UserName;
                        general2.UserInGame = ToUser.InGame;
                        general2.UserEmail = ToUser.Email;
                        general2.CreatedDate = DateTime.Now;
                        general2.UpdatedDate = DateTime.Now;
                        context.TblAccountGenerals.Add(general2);
                        #endregion

                        try
                        {
                            // One save commits both balances and both ledger rows together. With a
                            // relational provider, they are written within one transaction.
                            await context.SaveChangesAsync();
                        }
                        catch (DbUpdateConcurrencyException)
                        {
                            // Only concurrency conflicts are turned into an NG reply. Any other
                            // exception from the save propagates.
                            return Json(new { message = "NG", errmsg = "Có lỗi xảy ra. Vui lòng thử lại." });
                        }

                        return Json(new { message = "OK", errmsg = string.Format("Donate {0} Gold đến {1} thành công.", pdonatedata.Numgold, ToUser.InGame) });
                    }
                } else
                {
                    return Json(new { message = "NG", errmsg = "Số dư trong tài khoản của bạn không đủ hoặc tên người chơi chưa được chỉ định." });
                }
            }
            return Json(new { message = "NG", errmsg = "Không có người chơi đăng nhập trong hệ thống." });
        }

        /// <summary>
        /// Shows the top-up form with the current user and the IMPORT_GUIDE setting. The setting is
        /// null if no row has that code.
        /// </summary>
        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserImportGold()
        {
            ImportGoldViewModel itemView = new ImportGoldViewModel();
            itemView.C_USER = CurrentUserOnly();
            itemView.ImportGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("IMPORT_GUIDE"));

            return View(itemView);
        }

        /// <summary>
        /// Form version of the top-up request. It records a pending NAP_GOLD row and passes the
        /// outcome through TempData across the redirect.
        /// </summary>
        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserImportGold(ImportGoldViewModel model)
        {
            // When model validation fails, the user is redirected without any TempData message.
            if (ModelState.IsValid)
            {
                AppUser C_USER = CurrentUserOnly();
                // Only an amount of exactly 0 or an empty reason counts as incomplete here. A null
                // reason would throw on Equals.
                if (model.UserImportGold_NumberOfGold == 0 || model.UserImportGold_ReasonForImport.Equals(""))
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Thông tin Nạp Gold chưa đầy đủ.";
                } else
                {
                    TblAccountGeneral general = new TblAccountGeneral();
                    general.GeneralGold = model.UserImportGold_NumberOfGold;
                    general.GeneralType = "NAP_GOLD";
                    general.GeneralReason = string.Format("Lý do Nạp Gold: {0}", model.UserImportGold_ReasonForImport);
                    // Status 1 leaves the request pending, and the user's Gold is not changed by
                    // this action.
                    general.GeneralStatus = 1;
                    general.CancelReason = string.Empty;
                    general.UserID = C_USER.Id;
                    general.UserName = C_USER.UserName;
                    general.UserInGame = C_USER.InGame;
                    general.UserEmail = C_USER.Email;
                    general.CreatedDate = DateTime.Now;
                    general.UpdatedDate = DateTime.Now;
                    if (accGeneralRepository.SaveGeneral(general))
                    {
                        TempData["type"] = "OK";
                        TempData["message"] = string.Format("Đã gửi yêu cầu Nạp {0} Gold với Ghi chú: {1}", model.UserImportGold_NumberOfGold, model.UserImportGold_ReasonForImport);
                    }
                    else
                    {
                        TempData["type"] = "NG";
                        TempData["message"] = "Đã xảy ra lỗi trong quá trình Xử lý. Liên lạc quản trị viên.";
                    }
                }
                
            }
            // Every branch ends in the redirect, so a browser refresh repeats the GET rather than
            // the POST.
            return RedirectToAction("UserImportGold", "AdminLTE");
        }

        /// <summary>
        /// JSON version of the top-up request. On success it also returns curr, the number of
        /// pending NAP_GOLD requests.
        /// </summary>
        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserImportGoldJson(ImportGoldData idata)
        {
            if (ModelState.IsValid)
            {
                AppUser C_USER = CurrentUserOnly();
                if (idata.Numgold == 0 || idata.Reasonim.Equals(""))
                {
                    return Json(new { message = "NG", errmsg = "Thông tin Nạp Gold chưa đầy đủ." });
                }
                else
                {
                    TblAccountGeneral general = new TblAccountGeneral();
                    general.GeneralGold = idata.Numgold;
                    general.GeneralType = "NAP_GOLD";
                    general.GeneralReason = string.Format("Lý do Nạp Gold: {0}", idata.Reasonim);
                    general.GeneralStatus = 1;
                    general.CancelReason = string.Empty;
                    general.UserID = C_USER.Id;
                    general.UserName = C_USER.UserName;
                    general.UserInGame = C_USER.InGame;
                    general.UserEmail = C_USER.Email;
                    general.CreatedDate = DateTime.Now;
                    general.UpdatedDate = DateTime.Now;
                    if (accGeneralRepository.SaveGeneral(general))
                    {
                        // The count covers all users' pending NAP_GOLD rows, not just this user's.
                        // With three pending before this save, curr is 4.
                        int currentGoldRequest = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("NAP_GOLD")).Count();

                        return Json(new { message = "OK", curr = currentGoldRequest, errmsg = string.Format("Đã gửi yêu cầu Nạp {0} Gold với Ghi chú: {1}", idata.Numgold, idata.Reasonim) });
                    } else
                    {
                        return Json(new { message = "NG", errmsg = "Đã xảy ra lỗi trong quá trình Xử lý. Liên lạc quản trị viên." });
                    }
                }
            }
            // An invalid model gets the same incomplete-information message as a zero amount or
            // empty reason.
            return Json(new { message = "NG", errmsg = "Thông tin Nạp Gold chưa đầy đủ." });
        }
    }
}
