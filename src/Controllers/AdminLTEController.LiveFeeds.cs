/*
 * Serves the dashboard's polling Ajax endpoints. Each one is a GET that only reads repositories
 * and returns a small JSON object whose keys start with KoQ_. Several endpoints find the roll
 * whose status is Rolling or CHOTKEO and total the DAT_TAI and DAT_XIU bets for it three ways:
 * overall, for the signed-in user, and as distinct bettor counts. The rest count pending account
 * requests by type, report the current user's gold and role badge, count recently active users,
 * and build ready-made HTML fragments of past rolls and recent chat lines. All of them share the
 * controller's repository fields and userManager, and none of them writes anything back.
 */
using System;
using System.Linq;
using System.Net;
using CalviVel.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers {
    public partial class AdminLTEController : Controller {

        #region 1. Ajax for Dashboard
        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetCurrentRolling() {
            // Takes the first roll in either the Rolling or the CHOTKEO status, with no ordering,
            // so if several rolls match, the one picked depends on the store. When none matches,
            // all six totals stay zero.
            TblRoll rolling = rollRepository.Rolls.Where(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO).FirstOrDefault();
            int TotalTaiAll = 0;
            int TotalXiuAll = 0;
            int TotalTaiMy = 0;
            int TotalXiuMy = 0;
            int TotalTaiUsers = 0;
            int TotalXiuUsers = 0;
            if (rolling != null) {
                // Every query below is filtered by the chosen roll's ID and the bet type, and the
                // Tai and Xiu sides are kept apart.
                TotalTaiAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Sum(x => x.TransactionGold);
                TotalXiuAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Sum(x => x.TransactionGold);

                // The caller's own totals match on UserName against User.Identity.Name, while the
                // bettor counts below use distinct UserID. For example, one user betting 100, 200
                // and 300 on Tai adds 600 to TotalTaiMy but only 1 to TotalTaiUsers.
                TotalTaiMy = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI" && t.UserName == User.Identity.Name).Sum(x => x.TransactionGold);
                TotalXiuMy = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU" && t.UserName == User.Identity.Name).Sum(x => x.TransactionGold);

                TotalTaiUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Select(x => x.UserID).Distinct().Count();
                TotalXiuUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Select(x => x.UserID).Distinct().Count();
            }
            // Returns the same six keys whether or not a roll was found, so the client always
            // receives numbers.
            return Json(new {
                KoQ_TotalTaiMy = TotalTaiMy,
                KoQ_TotalXiuMy = TotalXiuMy,

                KoQ_TotalTaiAll = TotalTaiAll,
                KoQ_TotalXiuAll = TotalXiuAll,

                KoQ_TotalTaiUsers = TotalTaiUsers,
                KoQ_TotalXiuUsers = TotalXiuUsers
            });
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetNewRequirements() {
            // CurrentUserOnly can return null here, in which case gold stays "0" and the role
            // lookup below is skipped. The "n0" format adds group separators and no decimals, so
            // 1234567 becomes "1,234,567" under an en-US culture.
            AppUser user = CurrentUserOnly();
            string strMyGold = "0";
            if (user != null) {
                strMyGold = user.MyGolds.ToString("n0");
            }

            // These count requests with GeneralStatus 1 for each of the three request types. The
            // same three queries appear in GetNotificationReq under different JSON keys.
            int strDaPhatDat = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("NAP_GOLD")).Count();
            int strCanThanhToan = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("RUT_GOLD")).Count();
            int strCanThanhDonate = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("DONATE")).Count();

            string strDonateUser = "";
            string strDonateReason = "";
            string strDonateGold = "";
            int IsDonate = 0;

            // A DONATE row with status 6 is the donation to announce. IsDonate becomes 6 only when
            // such a row exists, and otherwise stays 0 with empty donor fields.
            TblAccountGeneral genDonateProc = accGeneralRepository.Generals.Where(g => g.GeneralType.Equals("DONATE") && g.GeneralStatus == 6).FirstOrDefault();
            if (genDonateProc != null) {
                IsDonate = 6;
                strDonateUser = genDonateProc.UserInGame;
                strDonateGold = genDonateProc.GeneralGold.ToString("n0");
                // Removes the "Lý do Donate:" prefix so only the reason text itself is sent.
                strDonateReason = genDonateProc.GeneralReason.Replace("Lý do Donate:", "").Trim();
            }

            string strRoleImg = "";
            string strRoleTitle = "";
            if (user != null) {
                // Blocks on the async role query, then uses only the first role name to find the
                // matching role extension row.
                var tempRName = userManager.GetRolesAsync(user).Result.ToList();
                AspNetRolesExtend rExt = roleExtendRepository.RoleExtends.Where(e => e.RoleName == tempRName.FirstOrDefault()).FirstOrDefault();
                // If no extension row matches, both the badge image and the title fall back to
                // empty strings.
                strRoleImg = rExt?.RoleImg ?? "";
                strRoleTitle = rExt?.Remark ?? "";
            }

            return Json(new {
                KoQ_MyGold = strMyGold,
                KoQ_DaPhatDat = strDaPhatDat,
                KoQ_CanThanhToan = strCanThanhToan,
                KoQ_CanThanhDonate = strCanThanhDonate,

                KoQ_RoleImgURL = strRoleImg,
                KoQ_RoleRemark = strRoleTitle,

                KoQ_IsDonate = IsDonate,
                KoQ_DonateUser = strDonateUser,
                KoQ_DonateGold = strDonateGold,
                KoQ_DonateReason = strDonateReason});
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetMoreRolled(int num) {
            // Takes the num newest rolls by CreatedDate. A roll whose TAI_XIU is neither "TAI" nor
            // "XIU" adds nothing, so the fragment can hold fewer than num boxes.
            var list = rollRepository.Rolls.OrderByDescending(r => r.CreatedDate).Take(num);
            string strRolled = string.Empty;

            foreach (TblRoll roll in list) {
                if (roll.TAI_XIU.Equals("TAI")) {
                    // The wrapper class infoWrapperTai, or infoWrapperXiu in the other branch, is
                    // what tells the two outcomes apart visually.
                    strRolled += "<div class='info-box infoWrapperTai'>";
                    strRolled += "<span class='infoBoxEx info-box-icon'>";
                    strRolled = strRolled + "<img src='" + roll.RS_IMG + "' width='120'>";
                    strRolled += "</span>";
                    strRolled += "<div class='info-box-content'>";
                    // Pads RollID to five digits, so 42 becomes "00042", and shows Total_TAI
                    // formatted with "n0".
                    strRolled = strRolled + "<span class='info-box-number'>[" +
                        roll.RollID.ToString("00000") + "] TÀI / " + roll.Total_TAI.ToString("n0") + "G</span>";
                    strRolled += "<div class='progress' style='height:1px !important;'><div class='progress-bar' style='width:100%;background:#dedede;'></div></div>";
                    strRolled += "<span class='progress-description' style='color:#fefefe;'>";
                    // Shows the roll date as dd/MM/yyyy, followed by the time in 24-hour HH:mm
                    // inside brackets.
                    strRolled = strRolled + "Roll lúc: " + roll.CreatedDate.ToString("dd/MM/yyyy") + " [" + roll.CreatedDate.ToString("HH:mm") + "]";
                    strRolled += "</span></div></div>";
                } else if (roll.TAI_XIU.Equals("XIU")) {
                    strRolled += "<div class='info-box infoWrapperXiu'>";
                    strRolled += "<span class='infoBoxEx info-box-icon'>";
                    strRolled = strRolled + "<img src='" + roll.RS_IMG + "' width='120'>";
                    strRolled += "</span>";
                    strRolled += "<div class='info-box-content'>";
                    // Same layout as the Tai box, but it shows Total_XIU.
                    strRolled = strRolled + "<span class='info-box-number'>[" +
                        roll.RollID.ToString("00000") + "] XỈU / " + roll.Total_XIU.ToString("n0") + "G</span>";
                    strRolled += "<div class='progress' style='height:1px !important;'><div class='progress-bar' style='width:100%;background:#dedede;'></div></div>";
                    strRolled += "<span class='progress-description' style='color:#fefefe;'>";
                    strRolled = strRolled + "Roll lúc: " + roll.CreatedDate.ToString("dd/MM/yyyy") + " [" + roll.CreatedDate.ToString("HH:mm") + "]";
                    strRolled += "</span></div></div>";
                }
            }
            return Json (new { KoQ_Rolled = strRolled});
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetOnlineUserCount() {
            // A user counts as online if LastAccessTime is set, is not 1900-01-01 (which is
            // treated as never accessed), and lies within valid_authen hours of the server's local
            // time. For example, a last access at 10:00 still counts at 15:59 but no longer at
            // 16:01.
            int valid_authen = 6;
            DateTime dtNull = new DateTime(1900,1,1,0,0,0);
            int online_number = userManager.Users.Where(u => u.LastAccessTime != null &&
                                    u.LastAccessTime != dtNull &&
                                    u.LastAccessTime.AddHours(valid_authen) >= DateTime.Now)
                                    .Count();
            return Json(new { KoQ_Count = online_number});
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetNotificationReq() {
            // Returns only the three pending-request counts, without the gold, role and donation
            // data that GetNewRequirements bundles with them.
            int strDaPhatDat = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("NAP_GOLD")).Count();
            int strCanThanhToan = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("RUT_GOLD")).Count();            
            int strCanThanhDonate = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("DONATE")).Count();

            return Json (new {
                KoQ_CountDat = strDaPhatDat,
                KoQ_CountPayment = strCanThanhToan,
                KoQ_CountDonate = strCanThanhDonate});
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetUserMyGolds() {
            // Formats the current user's gold with "n0", as GetNewRequirements does.
            string strMyGold = CurrentUserOnly().MyGolds.ToString("n0");
            return Json(new { KoQ_MyGold = strMyGold});
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetForUpdatePlay() {
            // Picks the roll and builds the same six totals in the same way as GetCurrentRolling,
            // under identical keys.
            TblRoll rolling = rollRepository.Rolls.Where(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO).FirstOrDefault();
            int TotalTaiAll = 0;
            int TotalXiuAll = 0;
            int TotalTaiMy = 0;
            int TotalXiuMy = 0;
            int TotalTaiUsers = 0;
            int TotalXiuUsers = 0;
            if (rolling != null) {
                TotalTaiAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Sum(x => x.TransactionGold);
                TotalXiuAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Sum(x => x.TransactionGold);

                TotalTaiMy = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI" && t.UserName == User.Identity.Name).Sum(x => x.TransactionGold);
                TotalXiuMy = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU" && t.UserName == User.Identity.Name).Sum(x => x.TransactionGold);

                TotalTaiUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Select(x => x.UserID).Distinct().Count();
                TotalXiuUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Select(x => x.UserID).Distinct().Count();
            }
            return Json(new {
                KoQ_TotalTaiMy = TotalTaiMy,
                KoQ_TotalXiuMy = TotalXiuMy,

                KoQ_TotalTaiAll = TotalTaiAll,
                KoQ_TotalXiuAll = TotalXiuAll,

                KoQ_TotalTaiUsers = TotalTaiUsers,
                KoQ_TotalXiuUsers = TotalXiuUsers
            });
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetForUpdateWhenCK() {
            // Looks only for a roll in the CHOTKEO status, ignoring Rolling ones. It returns just
            // the overall sums and bettor counts, so the result does not depend on who is calling.
            TblRoll rolling = rollRepository.Rolls.Where(r => r.RollStatus == (int)ROLLSTATUS.CHOTKEO).FirstOrDefault();
            int TotalTaiAll = 0;
            int TotalXiuAll = 0;
            int TotalTaiUsers = 0;
            int TotalXiuUsers = 0;
            if (rolling != null) {
                // Per-side totals for the CHOTKEO roll, matched by roll ID and bet type. All four
                // values stay zero when no such roll exists.
                TotalTaiAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Sum(x => x.TransactionGold);
                TotalXiuAll = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Sum(x => x.TransactionGold);

                TotalTaiUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_TAI").Select(x => x.UserID).Distinct().Count();
                TotalXiuUsers = tranRepository.Transactions.Where(t => t.RollID == rolling.RollID && t.TransactionType == "DAT_XIU").Select(x => x.UserID).Distinct().Count();
            }
            return Json(new {
                KoQ_TotalTaiAll = TotalTaiAll,
                KoQ_TotalXiuAll = TotalXiuAll,

                KoQ_TotalTaiUsers = TotalTaiUsers,
                KoQ_TotalXiuUsers = TotalXiuUsers
            });
        }

        [HttpGet, AutoValidateAntiforgeryToken]
        public IActionResult GetPreviousMessage() {
            // Takes the 30 newest messages, then reorders them oldest-first so the fragment reads
            // top to bottom in time order.
            var messages = chatRepository.Messages.OrderByDescending(c => c.SendDate).Take(30).OrderBy(c => c.SendDate);
            string strMessages = string.Empty;

            foreach (TblChatMessage message in messages) {
                strMessages += "<div class='item'>";
                // Avatar URLs, names, colours and message text are HTML-encoded before being
                // spliced into the markup.
                strMessages = strMessages + "<img src='" + WebUtility.HtmlEncode(message?.UserAvatar) + "'>";
                strMessages += "<div class='cssChatIconVip'>";
                strMessages = strMessages + "<img src='" + WebUtility.HtmlEncode(message?.RoleAvatarSmall) + "' width='39' height='17'></div>";
                strMessages += "<p class='message' style='margin-top: -14px;'>";
                strMessages += "<a href='#' class='name'>";
                // Shows only HH:mm, so messages sent on different days look alike in this
                // fragment.
                strMessages = strMessages + "<small class='text-muted pull-right'><i class='fa fa-clock-o'></i> " + message.SendDate.ToString("HH:mm") + "</small>";

                #region Rainbow feature
                // The name's style depends on RoleName: SuperAdmins get the rainbow class, Admins
                // and Moderators get rainbowV2, and everyone else gets an inline colour taken from
                // UserTitleColor.
                if (message.RoleName.Equals("SuperAdmins")) {
                    strMessages = strMessages + "<span class='rainbow'>" + WebUtility.HtmlEncode(message?.UserInGame) + "</span></a>";
                } else if (message.RoleName.Equals("Admins") || message.RoleName.Equals("Moderators")) {
                    strMessages = strMessages + "<span class='rainbowV2'>" + WebUtility.HtmlEncode(message?.UserInGame) + "</span></a>";
                } else {
                    strMessages = strMessages + "<span style='color:" + WebUtility.HtmlEncode(message.UserTitleColor) + ";'>" + WebUtility.HtmlEncode(message?.UserInGame) + "</span></a>";
                }
                #endregion End Rainbow

                // Appends the encoded message text and closes the paragraph and item tags opened
                // at the start of the loop.
                strMessages = strMessages + WebUtility.HtmlEncode(message.Message) + "</p></div>";
            }
            // The chat fragment is returned under the key KoQ_Rolled, the same key that
            // GetMoreRolled uses for its roll fragment.
            return Json(new { KoQ_Rolled = strMessages});
        }
        #endregion End 1. Ajax for Dashboard

    }// End AdminLTEController class
}// End CalviVel namespace
