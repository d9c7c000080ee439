/*
 * Settles a roll whose betting is closed as a XIU result: it pays each open XIU bet its stake plus
 * the stake times (1 - the user's return percentage), records the house margin, and marks each
 * open TAI bet as lost. Winners and losers are each written to the transaction log and gathered
 * into a notification list for the client. If any XIU bet is still open after payout, the roll is
 * released and the call reports failure so it can be run again. Otherwise the roll is stamped as
 * XIU and either a new roll is created or the clock is stopped, depending on the clock's replay
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CalviVel.Infrastructure;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        public async Task<IActionResult> FinishLamNgoc(FinishLamNgocData fdata)
        {           
            // First throws if no clock has code CLC, so the action fails before any bet is
            // touched. The clock is only read at the end to choose between replay and stop.
            var clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            var roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == fdata.Rollid);
            if (roll == null)
            {
                return Json(new { Key = "NG", Msg = "Vòng roll không tồn tại." });
            }

            // The roll must be in CHOTKEO (betting closed) and ClaimRoll must succeed. If the
            // status check fails, ClaimRoll is not called.
            if (roll.RollStatus != (int)ROLLSTATUS.CHOTKEO || !ClaimRoll(roll, (int)OldClockStatus.Rolled))
            {
                return Json(new { Key = "NG", Msg = "Không có vòng roll nào đã chốt kèo." });
            }

            AppUser currentUser = this.CurrentUserOnly();

            // Finish all bet has for roll
            IEnumerable<TblGoldTransaction> tList = tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();

            // Both time bounds are inclusive. These queries run over the in-memory tList and are
            // re-evaluated each time they are enumerated, so a bet marked IsFinished earlier drops
            // out of them later.
            var lostList = tList.Where(t => t.CreatedDate >= roll.Started_Time
                                            && t.CreatedDate <= roll.Finished_Time
                                            && t.TransactionType.Equals("DAT_TAI")
                                            && !t.IsFinished)
                                            .OrderBy(t => t.CreatedDate);

            var winLamList = tList.Where(t => t.CreatedDate >= roll.Started_Time
                                            && t.CreatedDate <= roll.Finished_Time
                                            && t.TransactionType.Equals("DAT_XIU")
                                            && !t.IsFinished)
                                            .OrderBy(t => t.CreatedDate);

            // These working variables are shared by both loops and overwritten on every iteration.
            List<AspNetRolesExtend> listp = null;
            double myP = 0.0;
            AppUser currUserWin = null;
            AppUser curUserLost = null;
            long wMyGold = 0;
            int moneyReturned = 0;
            int profitGold = 0;
            IdentityResult result = null;

            TblLogTransactions log = null;
            TblAccountProfit profit = null;
            // Resolve Win
            var listReturnData = new List<CkReturnData>();
            foreach (var t in winLamList)
            {
                // Get Percentage of user
                listp = await GetRoleExtendByUser(t.UserID);
                // A winner with no extended role row is skipped and stays unfinished. That makes
                // the check at the end fail the whole call.
                if (listp.Count > 0 && !t.IsFinished)
                {
                    myP = listp[0].PercentReturn;

                    currUserWin = await userManager.FindByIdAsync(t.UserID);
                    // Get Bet's money
                    wMyGold = currUserWin.MyGolds;
                    // For example, a stake of 1000 with PercentReturn 5 gives 1000 * 1.95 = 1950.
                    // A stake of 333 gives 649.35, which is truncated to 649.
                    moneyReturned = (int)Math.Truncate(t.TransactionGold * (2 - myP / 100));
                    currUserWin.MyGolds += moneyReturned;
                    result = await userManager.UpdateAsync(currUserWin);
                    // The payout notification, the log entry, finishing the bet and the profit
                    // record all happen only when the balance update succeeded.
                    if (result.Succeeded)
                    {
                        listReturnData.Add(new CkReturnData()
                        {
                            Usernameclient = currUserWin.UserName,
                            Msg = string.Format("Bạn đã được cộng {0} Gold từ Roll {1}", moneyReturned, fdata.Rollid),
                            Cmygolds = currUserWin.MyGolds,
                            Rollid = t.RollID,
                            Ntype = "win"
                        });

                        log = new TblLogTransactions();
                        log.UserID = currUserWin.Id;
                        log.UserName = currUserWin.UserName;
                        log.UserInGame = currUserWin.InGame;
                        log.UserEmail = currUserWin.Email;
                        log.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        log.ResultType = "Thắng";
                        log.GoldPlay = t.TransactionGold;
                        log.GoldGet = moneyReturned;
                        // wMyGold is the balance before the payout was added.
                        log.GoldAfterPlay = wMyGold;
                        log.GoldAfterGet = currUserWin.MyGolds;
                        log.RollID = roll.RollID;
                        log.RollStartedTime = roll.Started_Time;
                        log.RollFinishedTime = roll.Finished_Time;
                        log.CreatedTime = DateTime.Now;
                        log.PlayedTime = t.CreatedDate;
                        log.GotTime = DateTime.Now;
                        log.Remark = string.Format("[XỈU] - Đã thắng và nhận về {0} Gold từ Roll {1}", moneyReturned, roll.RollID);
                        logTranRepository.SaveLog(log);

                    t.IsWIN = true;
                    t.IsFinished = true;
                    t.UpdatedDate = DateTime.Now;
                    t.UpdatedUser = currentUser.Id;
                    tranRepository.SaveTransaction(t);

                    // Gold in profit
                    profitGold = 2 * t.TransactionGold - moneyReturned;
                    profit = new TblAccountProfit();
                    profit.ProfitGold = profitGold;
                    profit.ProfitType = "DAT_XIU";
                    profit.UserID = t.UserID;
                    profit.UserName = t.UserName;
                    profit.UserInGame = t.UserInGame;
                    profit.UserEmail = t.UserEmail;
                    profit.RollID = t.RollID;
                    profit.CreatedDate = DateTime.Now;
                    profit.UpdatedDate = DateTime.Now;
                    accProfitRepository.SaveProfit(profit);
                    }
                    else
                    {
                        // This rolls back the in-memory balance so the tracked user entity does
                        // not keep the unsaved payout. The bet stays unfinished.
                        currUserWin.MyGolds = wMyGold;
                    }
                }
            }

            // All bet Lost not finish
            foreach (var t in lostList)
            {
                // A losing bet is finished before the user is loaded. GoldLost is increased only
                // if that save returned true.
                t.IsWIN = false;
                t.IsFinished = true;
                t.UpdatedDate = DateTime.Now;
                t.UpdatedUser = currentUser.Id;
                if (tranRepository.SaveTransaction(t))
                {
                    curUserLost = await userManager.FindByIdAsync(t.UserID);
                    curUserLost.GoldLost += t.TransactionGold;           
                    result = await userManager.UpdateAsync(curUserLost);
                    if (result.Succeeded)
                    {
                        // A zero stake still gets a log entry but no client notification.
                        if (t.TransactionGold != 0)
                        {
                            listReturnData.Add(new CkReturnData()
                            {
                                Usernameclient = curUserLost.UserName,
                                Msg = "Chúc bạn may mắn lần sau.",
                                Cmygolds = curUserLost.MyGolds,                               
                                Rollid = t.RollID,
                                Ntype = "loss"
                            });                      
                        }

                        log = new TblLogTransactions();
                        log.UserID = curUserLost.Id;
                        log.UserName = curUserLost.UserName;
                        log.UserInGame = curUserLost.InGame;
                        log.UserEmail = curUserLost.Email;
                        log.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        log.ResultType = "Thua";
                        log.GoldPlay = t.TransactionGold;
                        log.GoldGet = 0;
                        // No gold moves here, so both balance fields record the current MyGolds.
                        log.GoldAfterPlay = curUserLost.MyGolds;
                        log.GoldAfterGet = curUserLost.MyGolds;
                        log.RollID = roll.RollID;
                        log.RollStartedTime = roll.Started_Time;
                        log.RollFinishedTime = roll.Finished_Time;
                        log.CreatedTime = DateTime.Now;
                        log.PlayedTime = t.CreatedDate;
                        log.GotTime = DateTime.Now;
                        log.Remark = string.Format("[XỈU] - Đã thua {0} Gold từ Roll {1}", t.TransactionGold, roll.RollID);
                        logTranRepository.SaveLog(log);
                    }
                }
            }

            // winLamList is re-queried here, so it only holds XIU bets that were not finished
            // above. Losers already saved stay finished. A retry therefore only picks up bets
            // still marked unfinished.
            if (winLamList.Any())
            {
                // ReleaseRoll undoes the claim from the start, so the roll can be finished again.
                ReleaseRoll(roll);
                return Json(new { Key = "NG", Msg = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại." });
            }

            roll.TAI_XIU = "XIU";

            // The roll status is set from the OldClockStatus enum, not from ROLLSTATUS.
            roll.RollStatus = (int)OldClockStatus.Rolled; // Done
            roll.RS_IMG = "\\User\\linhvat\\linhvat_no1.png";
            roll.UpdatedDate = DateTime.Now;
            roll.UpdatedUser = currentUser.Id;
            roll.UpdatedUserName = currentUser.UserName;
            // Save Roll
            rollRepository.SaveRoll(roll);
            // rc defaults to the finished roll's ID. It is replaced by the new roll's ID when
            // replay is on.
            var rc = roll.RollID;
            var rcasei = clock.HAVE_REPLAY == true ? "yes" : "no";

            if (clock.HAVE_REPLAY)
            {
                rc = CreateNewRoll();
            }
            else
            {
                // Update stopped time for Clock.
                UpdateClockStopped();
            }

            // Replay tells the client whether a new roll started ("yes"/"no"). Rcas carries either
            // the new roll's ID or the finished one's.
            return Json(new { Key = "OK", Msg = "Đã kết thúc vòng roll.", Data = listReturnData, Replay = rcasei, Rcas = rc });            
        }
    }
}
