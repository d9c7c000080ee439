/*
 * Settles an open dice roll as a "XIU" (low) result: it rejects rolls that are missing, rolling,
 * finished or cancelled, then claims the roll through ClaimRoll before touching any bet. Bets
 * placed inside the roll's time window are split by type, XIU bets are paid out and TAI bets are
 * recorded as lost, and each settled bet gets a log row. Only when no XIU bet is left unpaid does
 * it store the result and mark the roll finished. Otherwise it calls ReleaseRoll so the action can
 * be run again. When the REPLAY setting is "yes", a new roll is started afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Identity;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Newtonsoft.Json;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        public async Task<IActionResult> FinishDalneVioData(int id)
        {
            // First throws if there is no REPLAY setting; the trimmed, lower-cased content is
            // compared with "yes" at the end.
            string replay = settingRepository.Settings.First(s => s.SettingCode.Equals("REPLAY")).SettingContent.Trim().ToLower();
            TblRoll roll = rollRepository.Rolls.FirstOrDefault (r => r.RollID == id);
            if (roll == null) 
            {
                TempData ["type"] = "NG";
                TempData ["message"] = "Vòng roll không tồn tại.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }
            if (roll.RollStatus == (int)OldClockStatus.Rolling) 
            {
                TempData ["type"] = "NG";
                TempData ["message"] = "Đang rolling nên không thực hiện được.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }
            if (roll.RollStatus == (int)OldClockStatus.Rolled) 
            {
                TempData ["type"] = "NG";
                TempData ["message"] = "Vòng roll này đã hoàn thành.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }
            if (roll.RollStatus == (int)OldClockStatus.Canceled) 
            {
                TempData ["type"] = "NG";
                TempData ["message"] = "Vòng roll này đã bị hủy.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }
            // A false result from ClaimRoll stops the action before any gold or transaction is
            // changed.
            if (!ClaimRoll(roll, (int)OldClockStatus.Rolled)) 
            {
                TempData ["type"] = "NG";
                TempData ["message"] = "Vòng roll này đã hoàn thành.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }

            AppUser au = CurrentUserOnly();
            // The roll's transactions are loaded once. The two queries below are deferred LINQ
            // over this list, so each enumeration re-applies the filters to the same, possibly
            // mutated, objects.
            var all_tran_list = tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();

            // Only bets created within the roll's start and finish times (both inclusive) that are
            // not yet finished count, oldest first.
            var tai_list = all_tran_list.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_TAI") && !t.IsFinished).OrderBy(t => t.CreatedDate);
            var xiu_list = all_tran_list.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_XIU") && !t.IsFinished).OrderBy(t => t.CreatedDate);

            List<AspNetRolesExtend> roleEx = null;
            double PercentReturn = 0d;
            AppUser appUser_before, appUser_after;
            Int64 gold_before = 0;
            int gold_get = 0;
            IdentityResult result = null;
            TblLogTransactions trLog;
            int bonus_master_gold = 0;
            TblAccountProfit profit;

            foreach (TblGoldTransaction tran in xiu_list) 
            {
                // A user with no extended role is skipped, so that bet stays unfinished and is
                // caught by the xiu_list.Any() check below.
                roleEx = await GetRoleExtendByUser(tran.UserID);
                if (roleEx.Count > 0 && !tran.IsFinished) 
                {
                    PercentReturn = roleEx[0].PercentReturn;
                    appUser_before = await userManager.FindByIdAsync(tran.UserID);
                    gold_before = appUser_before.MyGolds;
                    // The payout is the stake times (2 − PercentReturn/100), truncated. For
                    // example, a stake of 1000 with PercentReturn 5 gives 1000 × 1.95 = 1950.
                    gold_get = (int)Math.Truncate(tran.TransactionGold * (2 - (PercentReturn / 100d)));
                    appUser_before.MyGolds = appUser_before.MyGolds + gold_get;
                    result = await userManager.UpdateAsync(appUser_before);
                    if (result.Succeeded) 
                    {
                        trLog = new TblLogTransactions();
                        trLog.UserID = appUser_before.Id;
                        trLog.UserName = appUser_before.UserName;
                        trLog.UserInGame = appUser_before.InGame;
                        trLog.UserEmail = appUser_before.Email;
                        trLog.PlayType = tran.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        trLog.ResultType = "Thắng";
                        trLog.GoldPlay = tran.TransactionGold;
                        trLog.GoldGet = gold_get;
                        // GoldAfterPlay stores the balance read before the payout, and
                        // GoldAfterGet stores the balance after it.
                        trLog.GoldAfterPlay = gold_before;
                        trLog.GoldAfterGet = appUser_before.MyGolds;
                        trLog.RollID = roll.RollID;
                        trLog.RollStartedTime = roll.Started_Time;
                        trLog.RollFinishedTime = roll.Finished_Time;
                        trLog.CreatedTime = DateTime.Now;
                        trLog.PlayedTime = tran.CreatedDate;
                        trLog.GotTime = DateTime.Now;
                        trLog.Remark = string.Format("[XỈU] - Đã thắng và nhận về {0} Gold từ Roll {1}", gold_get, roll.RollID);
                        logTranRepository.SaveLog(trLog);
                    // This block sits inside the Succeeded branch, so a bet is marked won and
                    // finished only after the user's balance update succeeded.
                    tran.IsWIN = true;
                    tran.IsFinished = true;
                    tran.UpdatedDate = DateTime.Now;
                    tran.UpdatedUser = au.Id;
                    tranRepository.SaveTransaction(tran);

                    // The house keeps twice the stake minus the payout. In the example above, 2000
                    // − 1950 = 50, which is recorded as profit for this user and roll.
                    bonus_master_gold = ((2 * tran.TransactionGold) - gold_get);

                    profit = new TblAccountProfit();
                    profit.ProfitGold = bonus_master_gold;
                    profit.ProfitType = "DAT_XIU";
                    profit.UserID = tran.UserID;
                    profit.UserName = tran.UserName;
                    profit.UserInGame = tran.UserInGame;
                    profit.UserEmail = tran.UserEmail;
                    profit.RollID = tran.RollID;
                    profit.CreatedDate = DateTime.Now;
                    profit.UpdatedDate = DateTime.Now;
                    accProfitRepository.SaveProfit(profit);
                    }
                    else
                    {
                        // This only restores the in-memory balance; nothing is saved, and the bet
                        // stays unfinished.
                        appUser_before.MyGolds = gold_before;
                    }
                }
            }

            // The transaction is saved as lost first, and GoldLost is raised only if that save
            // succeeds. MyGolds is not changed here, so the log shows the same balance before and
            // after with GoldGet 0.
            foreach (TblGoldTransaction tran in tai_list) 
            {
                tran.IsWIN = false;
                tran.IsFinished = true;
                tran.UpdatedDate = DateTime.Now;
                tran.UpdatedUser = au.Id;
                if (tranRepository.SaveTransaction(tran)) 
                {
                    appUser_after = await userManager.FindByIdAsync(tran.UserID);
                    appUser_after.GoldLost = appUser_after.GoldLost + tran.TransactionGold;
                    result = await userManager.UpdateAsync(appUser_after);
                    if (result.Succeeded) 
                    {
                        trLog = new TblLogTransactions();
                        trLog.UserID = appUser_after.Id;
                        trLog.UserName = appUser_after.UserName;
                        trLog.UserInGame = appUser_after.InGame;
                        trLog.UserEmail = appUser_after.Email;
                        trLog.PlayType = tran.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        trLog.ResultType = "Thua";
                        trLog.GoldPlay = tran.TransactionGold;
                        trLog.GoldGet = 0;
                        trLog.GoldAfterPlay = appUser_after.MyGolds;
                        trLog.GoldAfterGet = appUser_after.MyGolds;
                        trLog.RollID = roll.RollID;
                        trLog.RollStartedTime = roll.Started_Time;
                        trLog.RollFinishedTime = roll.Finished_Time;
                        trLog.CreatedTime = DateTime.Now;
                        trLog.PlayedTime = tran.CreatedDate;
                        trLog.GotTime = DateTime.Now;
                        trLog.Remark = string.Format("[XỈU] - Đã thua {0} Gold từ Roll {1}", tran.TransactionGold, roll.RollID);
                        logTranRepository.SaveLog(trLog);
                    }
                }
            }

            // This re-runs the deferred query. Paid bets now have IsFinished set, so it is true
            // only if some XIU bet was skipped or its payout failed. TAI bets settled above stay
            // finished, so a retry will not count them twice.
            if (xiu_list.Any()) 
            {
                ReleaseRoll(roll);
                TempData ["type"] = "NG";
                TempData ["message"] = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại.";
                return RedirectToAction ("RollingControl", "AdminLTE");
            }

            // The result is saved before the status change; the two are written by separate
            // SaveRoll calls.
            roll.TAI_XIU = "XIU";
            rollRepository.SaveRoll(roll);

            // Blocks the request thread for three seconds between saving the result and marking
            // the roll Rolled.
            System.Threading.Thread.Sleep(3000);

            roll.RollStatus = (int)OldClockStatus.Rolled;
            roll.UpdatedDate = DateTime.Now;
            roll.UpdatedUser = au.Id;
            roll.UpdatedUserName = au.UserName;
            rollRepository.SaveRoll(roll);

            // With replay on, a new roll is created, and no success message is put into TempData.
            if (replay.Equals("yes")) 
            {
                CreateNewRoll();
            }
            else 
            {
                TempData["type"] = "OK";
                TempData["message"] = "Đã kết thúc vòng roll.";
            }

            return RedirectToAction ("RollingControl", "AdminLTE");
        }
    }
}
