/*
 * Serves the dashboard, profile, password and inbox pages of a Tai/Xiu betting round, plus JSON
 * endpoints that the pages poll for countdowns, totals, win notices and recent bets. Most actions
 * look up the round whose RollStatus is Rolling or CHOTKEO again on each request and aggregate its
 * gold transactions or transaction logs, so no round state is kept in the controller. The clock
 * row with code CLC is written by UpdateClock and the two private clock helpers (CURRENT_TIME and
 * IS_RUNNING), and GetClock reads those values back to drive the on-page timer.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Caching.Memory;
using PaulMiami.AspNetCore.Mvc.Recaptcha;
using Microsoft.AspNetCore.Authorization;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Each of these fields is set once in the constructor from its injected service, and no
        /// action shown here reassigns any of them.
        /// </summary>
        private UserManager<AppUser> userManager;
        private IUserValidator<AppUser> userValidator;
        private IPasswordValidator<AppUser> passwordValidator;
        private IPasswordHasher<AppUser> passwordHasher;
        private SignInManager<AppUser> signInManager;
        private RoleManager<IdentityRole> roleManager;
        private IRollRepository rollRepository;
        private IGoldTransactionRepository tranRepository;
        private IAspNetRolesExtend roleExtendRepository;
        private IAccountProfit accProfitRepository;
        private IAccountGeneral accGeneralRepository;
        private ILogTransactions logTranRepository;
        private IGameServerRepository gameServerRepository;
        private ISettingsRepository settingRepository;
        private IChatMessage chatRepository;
        private IImExNotInReq imExNotInReqRepository;
        private IEventLog eventLogRepository;
        private IClock clockRepository;
        private IHostingEnvironment _hostingEnvironment;
        private string _ConnectionString;

        public AdminLTEController(UserManager<AppUser> userMgr, 
            IUserValidator<AppUser> userValid, 
            IPasswordValidator<AppUser> passValid, 
            IPasswordHasher<AppUser> passHash, 
            SignInManager<AppUser> signInS, 
            RoleManager<IdentityRole> roleMgr, 
            IRollRepository repoRoll, 
            IGoldTransactionRepository repoTran, 
            IAspNetRolesExtend repoRoleExtend,
            IAccountProfit repoProfit,
            IAccountGeneral repoGeneral,
            ILogTransactions repoLogTran,
            IGameServerRepository repoGameServer,
            ISettingsRepository repoSetting,
            IChatMessage repoChat,
            IImExNotInReq repoImExNotInReq,
            IEventLog repoEventLog,
            IClock repoClock,
            IHostingEnvironment environment,
            IConfiguration config)
        {
            userManager = userMgr;
            userValidator = userValid;
            passwordValidator = passValid;
            passwordHasher = passHash;
            signInManager = signInS;
            roleManager = roleMgr;
            rollRepository = repoRoll;
            tranRepository = repoTran;
            roleExtendRepository = repoRoleExtend;
            accProfitRepository = repoProfit;
            accGeneralRepository = repoGeneral;
            logTranRepository = repoLogTran;
            gameServerRepository = repoGameServer;
            settingRepository = repoSetting;
            chatRepository = repoChat;
            imExNotInReqRepository = repoImExNotInReq;
            eventLogRepository = repoEventLog;
            clockRepository = repoClock;
            _hostingEnvironment = environment;
            // The IConfiguration indexer returns null when the key is absent, so a missing
            // Data:TorvaFenIdentity:ConnectionString entry leaves this field null when it is
            // passed to CheckRecaptcha.
            _ConnectionString = config["Data:TorvaFenIdentity:ConnectionString"];
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult Index()
        {
            BigAdminViewModel model = new BigAdminViewModel();
            model.CurrentUser = CurrentUserOnly();
            // GlobalVar is assigned through its type name, so this is a static member shared by
            // every request, and it holds whichever user loaded Index most recently.
            GlobalVar.CURRENT_APP_USER = model.CurrentUser;
            model.ExtendRoles = roleExtendRepository.RoleExtends.OrderBy(e => e.Orders);
            model.Settings = settingRepository.Settings;
            // First throws InvalidOperationException when nothing matches, so the NOTIFICATION,
            // ADMIN_NOTE and LIVE_STREAM settings must exist or the dashboard fails.
            model.Notification = settingRepository.Settings.First(s => s.SettingCode.Equals("NOTIFICATION"));
            model.WebNote = settingRepository.Settings.First(s => s.SettingCode.Equals("ADMIN_NOTE"));
            model.WebStream = settingRepository.Settings.First(s => s.SettingCode.Equals("LIVE_STREAM"));

            // No ordering is applied, so if several rolls are in Rolling or CHOTKEO status, the
            // one used is whichever the query yields first.
            TblRoll currentRolling = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO);
            if (currentRolling != null)
            {
                if (currentRolling.RollStatus == (int)OldClockStatus.Rolling)
                {
                    model.RollStatus_RunOrNo = "Đang nhận";
                } else if (currentRolling.RollStatus == (int)ROLLSTATUS.CHOTKEO)
                {
                    model.RollStatus_RunOrNo = "Ngưng nhận";
                }
                // Total gold staked on each side of the active roll by all users.
                model.TotalTai_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_TAI").Sum(x => x.TransactionGold);
                model.TotalXiu_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_XIU").Sum(x => x.TransactionGold);
                // Per-user stakes are filled only for a signed-in user. Anonymous visitors keep
                // the model's default values.
                if (model.CurrentUser != null)
                {
                    model.CurrentTai_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_TAI" && t.UserID == model.CurrentUser.Id).Sum(x => x.TransactionGold);
                    model.CurrentXiu_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_XIU" && t.UserID == model.CurrentUser.Id).Sum(x => x.TransactionGold);
                }                
                // Distinct UserIDs are counted, so a user who bets on Tai three times adds one to
                // PeopleTai_Rolling.
                model.PeopleTai_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_TAI").Select(x => x.UserID).Distinct().Count();
                model.PeopleXiu_Rolling = tranRepository.Transactions.Where(t => t.RollID == currentRolling.RollID && t.TransactionType == "DAT_XIU").Select(x => x.UserID).Distinct().Count();
            } else
            {
                // With no active roll, the status text is set to the closed value and every total
                // and head count is zero.
                model.RollStatus_RunOrNo = "Ngưng nhận";
                model.CurrentTai_Rolling = 0;
                model.CurrentXiu_Rolling = 0;
                model.TotalTai_Rolling = 0;
                model.TotalXiu_Rolling = 0;
                model.PeopleTai_Rolling = 0;
                model.PeopleXiu_Rolling = 0;
            }

            // Only rolls with a non-empty TAI_XIU result are counted. For example, 10 such rolls
            // with 6 TAI, 3 XIU and 1 other value give totals 10/6/3, so Total_Tai plus Total_Xiu
            // need not equal Total_Rolls.
            var tmpRolls = rollRepository.Rolls.Where(r => r.TAI_XIU != null && !r.TAI_XIU.Equals(""));
            int total_rolls = tmpRolls.Count();
            int total_tai = tmpRolls.Where(r => r.TAI_XIU.Equals("TAI")).Count();
            int total_xiu = tmpRolls.Where(r => r.TAI_XIU.Equals("XIU")).Count();
            model.RollStatistic = new RollStatisticViewModel { Total_Rolls = total_rolls, Total_Tai = total_tai, Total_Xiu = total_xiu };
            return View(model);
        }

        public IActionResult ChatClient()
        {
            return View();
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UserProfile()
        {
            var currUser = await CurrentUser;
            return View(currUser);
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UserProfile([Required]string id, [Required]string userName, [Required]string fullName, [Required]string email, [Required]string avatar, [Required]DateTime dateOfBirth, [Required]int gameServerID, [Required]string gameServerName, [Required]string inGame, [Required]string titleColor, IFormFile file)
        {
            // The profile edited is always the signed-in user. The id, userName and avatar
            // parameters do not select or change the record.
            AppUser profile = await CurrentUser;
            if (profile != null) {
                // An upload that fails IsValidAvatarFile is ignored without an error, and the rest
                // of the profile is still saved.
                if (file != null && this.IsValidAvatarFile(file))
                {
                    // The name follows the pattern {UserName}-avatar-MM-dd-yyyy-HH-mm-ss plus the
                    // uploaded file's extension, so uploads by one user within the same second
                    // share a name.
                    string filename = String.Format(@"{0}-avatar-{1:MM-dd-yyyy-HH-mm-ss}" + Path.GetExtension(file.FileName), profile.UserName, DateTime.Now);
                    String uploadedFileName = Path.Combine(_hostingEnvironment.WebRootPath, "images", filename);
                    // FileMode.Create overwrites any existing file with the same name.
                    using (Stream fileStream = new FileStream(uploadedFileName, FileMode.Create))
                    {
                        await file.CopyToAsync(fileStream);
                    }

                    // The previous avatar is deleted only after the new file is written, and the
                    // shared DEFAULT_USER.png is never removed. Path.GetFileName strips the stored
                    // "/images/" prefix so that only a file under the web root's images folder is
                    // targeted.
                    if (profile.Avatar != null && !profile.Avatar.Equals("DEFAULT_USER.png"))
                    {
                        String deletedFileName = Path.Combine(_hostingEnvironment.WebRootPath, "images", Path.GetFileName(profile.Avatar));
                        if (System.IO.File.Exists(deletedFileName))
                        {
                            System.IO.File.Delete(deletedFileName);
                        }
                    }
                    // The stored value is a web-relative path, not the disk path used for writing.
                    profile.Avatar = "/images/" + filename;
                }

                profile.FullName = fullName;
                profile.DateOfBirth = dateOfBirth;
                profile.Email = email;
                profile.ChatTitleColor = titleColor;

                // When gameServerID matches no server, a new server of type ORG is created under
                // the submitted name. The profile then takes gameServer.ID as it stands after
                // SaveServer returns.
                TblGameServer hasServer = gameServerRepository.GameServers.FirstOrDefault(s => s.ID == gameServerID);
                
                if (hasServer != null)
                {
                    // The server name comes from the form, not from the matched server row, so the
                    // two can differ.
                    profile.GameServerID = gameServerID;
                    profile.GameServerName = gameServerName;            
                }
                else
                {
                    TblGameServer gameServer = new TblGameServer();
                    gameServer.ServerName = gameServerName;
                    gameServer.ServerType = "ORG";
                    gameServerRepository.SaveServer(gameServer);
                    profile.GameServerID = gameServer.ID;
                    profile.GameServerName = gameServerName;
                }
                // The first update saves every field except InGame. InGame is written in a second
                // UpdateAsync only when it differs, so if that second update fails, the other
                // changes stay saved.
                IdentityResult result = await userManager.UpdateAsync(profile);
                if (result.Succeeded)
                {
                    if (profile.InGame.Equals(inGame))
                    {
                        return RedirectToAction("Index");
                    }
                    else
                    {
                        profile.InGame = inGame;
                        IdentityResult igResult = await userManager.UpdateAsync(profile);
                        if (igResult.Succeeded)
                        {
                            return RedirectToAction("Index");
                        }
                        else
                        {
                            Errors(igResult);
                        }
                    }
                }
                else
                {
                    Errors(result);
                }
            }

            // Reached when no user is found or an update fails. The view is rendered without a
            // model, with any errors added by Errors.
            return View();
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult ChangePasswd()
        {
            return View();
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ChangePasswd(ChangePassViewModel model)
        {
            // The reCAPTCHA check runs before model validation, so a failed check returns the form
            // without trying the password change.
            if (await CheckRecaptcha(Request, _ConnectionString) == false)
            {
                ViewBag.ErrorMessage = "Bạn hãy click vào ô 'Tôi không phải là người máy' trước khi submit form.";
                return View();
            }
            if (ModelState.IsValid)
            {
                AppUser currUser = await CurrentUser;
                // ChangePasswordAsync checks OldPass against the stored hash and applies the
                // password validators to NewPass, reporting failures through result.
                IdentityResult result = await userManager.ChangePasswordAsync(currUser, model.OldPass, model.NewPass);
                if (result.Succeeded)
                {
                    ViewBag.SuccessMessage = "Successfully.";
                    return View();
                }
                else
                {
                    Errors(result);
                    // The detailed identity errors are added through Errors, and a generic message
                    // is also set for the view.
                    ViewBag.ErrorMessage = "Not successfully! Please contact administrator.";
                }
            }

            return View();
        }

        private bool IsValidAvatarFile(IFormFile file)
        {
            // ToLower makes the check case-insensitive, so ".JPG" passes while ".jpeg" and a
            // missing extension are rejected.
            string extension = Path.GetExtension(file.FileName).ToLower();
            if (extension.Equals(".png") || extension.Equals(".jpg") || extension.Equals(".bmp") || extension.Equals(".gif"))
            {
                // Integer division by 1048576 (bytes per MiB) truncates. A 10.9 MiB file gives 10
                // and passes, and an 11 MiB file gives 11 and fails, so the real limit is just
                // under 11 MiB.
                long fileSize = file.Length / 1048576;
                if (fileSize > 10)
                {
                    return false;
                }
                return true;
            } else
            {
                return false;
            }
        }

        [Authorize]
        public async Task<IActionResult> UserMailBox_Inbox()
        {
            AppUser currUser = await CurrentUser;
            // ToList fixes the list in memory, so the MessageFromAns values set below stay on the
            // same objects that go to the view. Both sent and received messages are included.
            IEnumerable<TblChatMessage> chatMessages = chatRepository.Messages.Where(c => c.UserID == currUser.Id || c.PairedUserID == currUser.Id).ToList();
            
            foreach (TblChatMessage m in chatMessages)
            {
                // When the current user is the recipient, the other party is the sender (UserID).
                // Otherwise it is the recipient (PairedUserID). Each message triggers its own
                // FindByIdAsync lookup.
                if (currUser.Id.Equals(m.PairedUserID))
                {
                    AppUser userFrom = await userManager.FindByIdAsync(m.UserID);
                    if (userFrom != null) {
                        m.MessageFromAns = userFrom.FullName;
                    } else
                    {
                        m.MessageFromAns = "Người Lạ";
                    }
                } else
                {
                    // A null PairedUserID is replaced by an empty string before the lookup. When
                    // no user comes back, the fixed fallback label is shown.
                    AppUser userTo = await userManager.FindByIdAsync(m.PairedUserID ?? "");
                    if (userTo != null)
                    {
                        m.MessageFromAns = userTo.FullName;
                    }
                    else
                    {
                        m.MessageFromAns = "Người Lạ";
                    }
                }
            }
            return View(chatMessages);
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetRealTimeNotify()
        {
            TblRoll selectedRoll = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO);
            if (selectedRoll != null)
            {
                // The result is sent only after Finished_Time has passed. Before that, taixiu is
                // blank so the client cannot see the outcome early.
                if (selectedRoll.Finished_Time < DateTime.Now)
                {
                    return Json(new { mInMinute = 0, mInSecond = 0, taixiu = selectedRoll.TAI_XIU, rollStatus = selectedRoll.RollStatus});
                }
                TimeSpan remainTime = selectedRoll.Finished_Time - DateTime.Now;
                // Minutes and Seconds are components, not totals. For example, 1 h 2 min 5 s
                // remaining is sent as 2 and 5, and the hour is dropped.
                return Json(new { mInMinute = remainTime.Minutes, mInSecond = remainTime.Seconds, taixiu = "", rollStatus = selectedRoll.RollStatus });
            }
            else
            {
                // rollStatus 0 tells the client that no round is open or closing.
                return Json(new { mInMinute = 0, mInSecond = 0, taixiu = "" , rollStatus = 0});
            }
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetStatistic()
        {
            AppUser cUser = CurrentUserOnly();

            var tmpRolls = rollRepository.Rolls.Where(r => r.TAI_XIU != null && !r.TAI_XIU.Equals(""));
            int total_rolls = tmpRolls.Count();
            int total_tai = tmpRolls.Where(r => r.TAI_XIU.Equals("TAI")).Count();
            int total_xiu = tmpRolls.Where(r => r.TAI_XIU.Equals("XIU")).Count();

            // The latest roll is taken as the one with the highest RollID. First throws if the
            // roll table is empty.
            int maxRollID = rollRepository.Rolls.OrderByDescending(r => r.RollID).First().RollID;

            #region Notify When Win
            string resultLog = "NO_LOG";
            string resultMessage = String.Format("<div style='color:#00f;font-size:16px;font-weight:700;'>Roll {0}</div><br />", maxRollID);
            int countIsWin = 0;
            // The current user's logs for that roll are read in GotTime order, so the wins are
            // numbered in the order they were recorded.
            IQueryable<TblLogTransactions> logs = logTranRepository.TranLogs.Where(t => t.UserID == cUser.Id && t.RollID == maxRollID).OrderBy(t => t.GotTime);
            if (cUser != null && logs.Count() > 0)
            {
                resultLog = "HAVE_LOG";
                foreach (TblLogTransactions log in logs)
                {
                    // Only entries with positive GoldGet and ResultType "Thắng" count. Two such
                    // entries of 500 and 1,000 gold produce lines numbered 1 and 2.
                    if (log.GoldGet > 0 && log.ResultType.Equals("Thắng"))
                    {
                        countIsWin++;
                        resultMessage += String.Format("Đặt lần {0} [{1}] - Nhận về {2} Gold<br />", countIsWin, log.ResultType, log.GoldGet);
                    }
                }
            }
            // resultLog can be HAVE_LOG while countIsWin is 0, for example when the user bet but
            // lost. In that case the closing line is appended instead of any win lines.
            if (countIsWin == 0)
            {
                resultMessage += "Chúc bạn may mắn ở vòng Roll tiếp theo.";
            }
            #endregion

            return Json(new { totalInSystem = total_rolls, taiCount = total_tai, xiuCount = total_xiu, resultLog = resultLog, resultMessage = resultMessage });
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetNotifyCK()
        {
            AppUser cUser = CurrentUserOnly();
            string resultLog = "NO_LOG";
            string resultMessage = "";
            // Only a roll in CHOTKEO status is considered. Without one, the response has an empty
            // message and NO_LOG.
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)ROLLSTATUS.CHOTKEO);
            if (roll != null)
            {
                IQueryable<TblLogTransactions> logs = logTranRepository.TranLogs.Where(t => t.UserID == cUser.Id && t.RollID == roll.RollID).OrderBy(t => t.GotTime);
                // The roll header and CHOTKEO banner are added whenever such a roll exists, even
                // when the user has no logs and resultLog stays NO_LOG.
                resultMessage += String.Format("<div style='color:#00f;font-size:16px;font-weight:700;'>Roll {0}</div><br />", roll.RollID);
                resultMessage += "<div style='color:#a40000;font-size:14px;font-weight:700;'>CHỐT KÈO<br />";
                if (cUser != null && logs.Count() > 0)
                {
                    resultLog = "HAVE_LOG";
                    foreach (TblLogTransactions log in logs)
                    {
                        // Only entries whose ResultType is "Trả lại" with positive GoldGet are
                        // listed, giving one line per returned amount.
                        if (log.GoldGet > 0 && log.ResultType.Equals("Trả lại"))
                        {
                            resultMessage += String.Format("Trả lại {0} Gold sau khi chốt kèo<br />", log.GoldGet);
                        }
                    }
                }
            }
            
            return Json(new { resultLog = resultLog, resultMessage = resultMessage });
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetDisplayRollingTrans()
        {
            // Unlike GetRealTimeNotify, this looks only at Rolling status, so during CHOTKEO the
            // countdown is sent as zero.
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling);
            int remainMinute = 0;
            int remainSecond = 0;
            if (roll != null)
            {
                if (roll.Finished_Time < DateTime.Now)
                {
                    remainMinute = 0;
                    remainSecond = 0;
                }
                else
                {
                    TimeSpan remainTime = roll.Finished_Time - DateTime.Now;
                    remainMinute = remainTime.Minutes;
                    remainSecond = remainTime.Seconds;
                }
            }
            // The transaction list is returned exactly as stored in the CURRENT_ROLL setting's
            // content. It is not built from transactions here, and First throws if that setting is
            // missing.
            var currentRolling = settingRepository.Settings.First(s => s.SettingCode.Equals("CURRENT_ROLL"));
            return Json(new { mInMinute = remainMinute, mInSecond = remainSecond, totalTranList = currentRolling.SettingContent });
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetClock()
        {
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            int remainMinute = 0;
            int remainSecond = 0;
            int clockSecond = 0;
            // Once CURRENT_TIME has passed, all three values stay zero while IS_RUNNING is still
            // reported as stored.
            if (clock.CURRENT_TIME >= DateTime.Now)
            {
                TimeSpan remainTime = clock.CURRENT_TIME - DateTime.Now;
                // The displayed time runs CLOCK_DELAY minus 1 seconds behind the target. With
                // CURRENT_TIME 70 s ahead and CLOCK_DELAY 10, clockSecond is 70 and the display
                // shows 1 min 1 s (61 s).
                TimeSpan tmpTimeSpan = clock.CURRENT_TIME - DateTime.Now.AddSeconds(clock.CLOCK_DELAY - 1);
                // Convert.ToInt32 on a double rounds to the nearest integer, with halves going to
                // the even value, rather than truncating.
                clockSecond = Convert.ToInt32(remainTime.TotalSeconds);
                remainMinute = tmpTimeSpan.Minutes;
                remainSecond = tmpTimeSpan.Seconds;
                
            }
            return Json(new { isRunning = clock.IS_RUNNING, remainMinute = remainMinute, remainSecond = remainSecond, clockSecond = clockSecond });
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult UpdateClock()
        {
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            // The target is TIME_SET plus CLOCK_DELAY seconds from now. With TIME_SET 60 and
            // CLOCK_DELAY 10, the target is 70 s ahead, and GetClock shows 1:01 right after the
            // update.
            clock.CURRENT_TIME = DateTime.Now.AddSeconds(clock.TIME_SET + clock.CLOCK_DELAY);
            clock.IS_RUNNING = true;
            clockRepository.UpdateClock(clock);
            return Json(new { isSuccess = "OK", message = "Đã cập nhật Clock." });
        }

        /// <summary>
        /// Performs the same update as UpdateClock, for use inside other actions, without returning
        /// a response.
        /// </summary>
        private void UpdateClockAlone()
        {
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            clock.CURRENT_TIME = DateTime.Now.AddSeconds(clock.TIME_SET + clock.CLOCK_DELAY);
            clock.IS_RUNNING = true;
            clockRepository.UpdateClock(clock);
        }

        /// <summary>
        /// Only IS_RUNNING is cleared. CURRENT_TIME keeps its last target.
        /// </summary>
        private void UpdateClockStopped()
        {
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            clock.IS_RUNNING = false;
            clockRepository.UpdateClock(clock);
        }

        [HttpGet]
        [AutoValidateAntiforgeryToken]
        public IActionResult GetFirstRollingDetail()
        {
            // Returns the 20 most recent positive-gold transactions, sorted by newest roll first
            // and then newest CreatedDate within a roll, regardless of transaction type.
            IEnumerable<TblGoldTransaction> trans = tranRepository.Transactions.Where(t => t.TransactionGold > 0).OrderByDescending(t => t.RollID).ThenByDescending(t => t.CreatedDate).Take(20);
            String returnMessage = "";
            foreach (TblGoldTransaction tran in trans)
            {
                returnMessage += "<tr>";
                returnMessage += "<td>" + tran.RollID.ToString() + "</td>";
                returnMessage += "<td>" + tran.CreatedDate.ToString("HH:mm:ss") + "</td>";
                // "n0" gives group separators and no decimals, for example 1500000 as "1,500,000"
                // under an English culture.
                returnMessage += "<td>" + tran.TransactionGold.ToString("n0") + "</td>";
                // Only DAT_TAI and DAT_XIU rows get the side cell. Any other type produces a row
                // with one fewer cell.
                if (tran.TransactionType.Equals("DAT_TAI"))
                {
                    returnMessage += "<td style='text-align:center;'><div class='cssRealTimeTai'>" + tran.TransactionName + "</div></td>";
                } else if (tran.TransactionType.Equals("DAT_XIU"))
                {
                    returnMessage += "<td style='text-align:center;'><div class='cssRealTimeXiu'>" + tran.TransactionName + "</div></td>";
                }
                // UserInGame is HTML-encoded before it is placed in the markup string.
                returnMessage += "<td>" + WebUtility.HtmlEncode(tran.UserInGame) + "</td>";
                returnMessage += "</tr>";
            }
            return Json(new { resultMessage = returnMessage });
        }
    }
}
