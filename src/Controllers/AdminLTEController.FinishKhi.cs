/*
 * Settles a betting roll as a TAI result through one JSON action, FinishKhi. It reads the roll id
 * posted in FinishKhiData, pays each unfinished DAT_TAI bet placed inside the roll's time window,
 * and marks each DAT_XIU bet in that window as lost. Each payout or loss first updates the user
 * through userManager, then writes a log row; payouts also save the transaction and a profit row.
 * The roll is closed only when no DAT_TAI bet in the window is left unfinished; otherwise it is
 * released and the caller is asked to finish it again. After closing, the clock's HAVE_REPLAY flag
 * chooses between opening a new roll and stopping the clock.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using CalviVel.Models.ViewModels;
using CalviVel.Infrastructure;
using System;
using System.Collections.Generic;
using PaulMiami.AspNetCore.Mvc.Recaptcha;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration.UserSecrets;
using System.Security.Cryptography.X509Certificates;
using System.Dynamic;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        #region Finish PP

        /// <summary>
        /// Returns JSON whose ecode is "OK" or "NG". On "OK", ckdatalist holds one entry per paid
        /// bet and per loss with a nonzero stake. newrollid is the new roll's id when one was
        /// opened, else the finished roll's id.
        /// </summary>
        public async Task<IActionResult> FinishKhi([FromBody]FinishKhiData fdata)
        {
            // First throws when no clock has code "CLC", so the action fails before any roll or
            // balance is touched.
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == fdata.Rollid);
            if(roll == null)
            {
                return Json(new { ecode = "NG", message = "Vòng roll không tồn tại." });
            }
            // ClaimRoll runs only when the roll is in CHOTKEO, because && stops at the first false
            // test. A roll in any other status, or one ClaimRoll refuses, returns here with
            // nothing changed.
            if(roll.RollStatus != (int)ROLLSTATUS.CHOTKEO || !ClaimRoll(roll, (int)ROLLSTATUS.HUY))
            {
                return Json(new { ecode = "NG", message = "Không có vòng roll nào đã chốt kèo." });
            }
            AppUser currentUser = CurrentUserOnly();

            IEnumerable<TblGoldTransaction> trans = tranRepository.Transactions.Where(t => t.RollID == roll.RollID);

            // Only bets made between Started_Time and Finished_Time inclusive and not yet finished
            // count. These sequences are deferred, so each foreach and the Any() call below run
            // the filters again against IsFinished as it then stands.
            IEnumerable<TblGoldTransaction> transWin = trans.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_TAI") && !t.IsFinished).OrderBy(t => t.CreatedDate);
            IEnumerable<TblGoldTransaction> transLoss = trans.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_XIU") && !t.IsFinished).OrderBy(t => t.CreatedDate);

            // These working variables are reused across iterations of both loops rather than
            // declared per bet.
            List<AspNetRolesExtend> roleExtendP = null;
            double extendPercentReturn = 0;
            AppUser ownerLogUser = null;
            AppUser ownerOfTr = null;
            // Balance before the payout, kept to restore the in-memory user if the update fails
            // and logged as GoldAfterPlay.
            long global_userGameRestoreGold = 0;
            int globarl_userGameReceivedGold = 0;

            int profitGold = 0;

            IdentityResult result = null;

            TblLogTransactions logTransactions = null;
            TblAccountProfit accountprofit = null;
            int crollid = 0;
            string needReplay;

            List<CkReturnData> ckReturnDataList = new List<CkReturnData>();

            foreach (TblGoldTransaction transactionWin in transWin)
            {
                roleExtendP = await GetRoleExtendByUser(transactionWin.UserID);
                // A bettor with no role extension gets no payout, and the bet stays unfinished.
                // That later makes transWin.Any() true and keeps the roll from closing.
                if (roleExtendP.Count > 0 && !transactionWin.IsFinished)
                {
                    extendPercentReturn = roleExtendP[0].PercentReturn;
                    ownerOfTr = await userManager.FindByIdAsync(transactionWin.UserID);
                    global_userGameRestoreGold = ownerOfTr.MyGolds;
                    // The payout is twice the stake minus the role's PercentReturn share,
                    // truncated to an int. For example, a stake of 1000 with PercentReturn 5 gives
                    // 1000 × 1.95 = 1950.
                    globarl_userGameReceivedGold = (int)Math.Truncate(transactionWin.TransactionGold * (2 - (extendPercentReturn / 100)));
                    ownerOfTr.MyGolds += globarl_userGameReceivedGold;
                    result = await userManager.UpdateAsync(ownerOfTr);
                    // The notification, log, finished mark and profit row are all written inside
                    // this branch, so a failed balance update leaves the bet open for the next
                    // call.
                    if (result.Succeeded)
                    {
                        ckReturnDataList.Add(new CkReturnData() {
                            Usernameclient = ownerOfTr.UserName,
                            Msg = string.Format("Bạn đã được cộng {0} Gold từ Roll {1}", globarl_userGameReceivedGold, fdata.Rollid),
                            Cmygolds = ownerOfTr.MyGolds,
                            Rollid = transactionWin.RollID,
                            Ntype = "win"
                        });

                        //initialization log
                        logTransactions = new TblLogTransactions();
                        logTransactions.UserID = ownerOfTr.Id;
                        logTransactions.UserName = ownerOfTr.UserName;
                        logTransactions.UserInGame = ownerOfTr.InGame;
                        logTransactions.UserEmail = ownerOfTr.Email;
                        logTransactions.PlayType = transactionWin.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        logTransactions.ResultType = "Thắng";
                        logTransactions.GoldPlay = transactionWin.TransactionGold;
                        logTransactions.GoldGet = globarl_userGameReceivedGold;
                        logTransactions.GoldAfterPlay = global_userGameRestoreGold;
                        logTransactions.GoldAfterGet = ownerOfTr.MyGolds;
                        logTransactions.RollID = roll.RollID;
                        logTransactions.RollStartedTime = roll.Started_Time;
                        logTransactions.RollFinishedTime = roll.Finished_Time;
                        logTransactions.CreatedTime = DateTime.Now;
                        logTransactions.PlayedTime = transactionWin.CreatedDate;
                        logTransactions.GotTime = DateTime.Now;
                        logTransactions.Remark = string.Format("[TÀI] - Đã thắng và nhận về {0} Gold từ Roll {1}", globarl_userGameReceivedGold, roll.RollID);
                        logTranRepository.SaveLog(logTransactions);

                    transactionWin.IsWIN = true;
                    transactionWin.IsFinished = true;
                    transactionWin.UpdatedDate = DateTime.Now;
                    transactionWin.UpdatedUser = currentUser.Id;
                    tranRepository.SaveTransaction(transactionWin);

                    // The profit is the part of the doubled stake that is withheld. In the example
                    // above it is 2 × 1000 − 1950 = 50.
                    profitGold = ((2 * transactionWin.TransactionGold) - globarl_userGameReceivedGold);
                    accountprofit = new TblAccountProfit();
                    accountprofit.ProfitGold = profitGold;
                    accountprofit.ProfitType = "DAT_TAI";
                    accountprofit.UserID = transactionWin.UserID;
                    accountprofit.UserName = transactionWin.UserName;
                    accountprofit.UserInGame = transactionWin.UserInGame;
                    accountprofit.UserEmail = transactionWin.UserEmail;
                    accountprofit.RollID = transactionWin.RollID;
                    accountprofit.CreatedDate = DateTime.Now;
                    accountprofit.UpdatedDate = DateTime.Now;
                    accProfitRepository.SaveProfit(accountprofit);
                    }
                    else
                    {
                        // Only the in-memory user is reset; the bet stays unfinished and is
                        // retried on a later call.
                        ownerOfTr.MyGolds = global_userGameRestoreGold;
                    }
                }
            }

            foreach (TblGoldTransaction transactionLoss in transLoss)
            {
                transactionLoss.IsWIN = false;
                transactionLoss.IsFinished = true;
                transactionLoss.UpdatedDate = DateTime.Now;
                transactionLoss.UpdatedUser = currentUser.Id;
                // The bet is saved as finished before the user is touched. GoldLost rises only
                // when that save reports success, and MyGolds is not changed for a loss.
                if (tranRepository.SaveTransaction(transactionLoss))
                {
                    ownerLogUser = await userManager.FindByIdAsync(transactionLoss.UserID);
                    ownerLogUser.GoldLost += transactionLoss.TransactionGold;
                    result = await userManager.UpdateAsync(ownerLogUser);
                    if (result.Succeeded)
                    {
                        // A zero-stake loss is still logged, but it gets no notification.
                        if (transactionLoss.TransactionGold != 0)
                        {
                            ckReturnDataList.Add(new CkReturnData()
                            {
                                Usernameclient = ownerLogUser.UserName,
                                Msg = "Chúc bạn may mắn lần sau.",
                                Cmygolds = ownerLogUser.MyGolds,
                                Rollid = transactionLoss.RollID,
                                Ntype = "loss"
                            });
                        }


                        logTransactions = new TblLogTransactions();
                        logTransactions.UserID = ownerLogUser.Id;
                        logTransactions.UserName = ownerLogUser.UserName;
                        logTransactions.UserInGame = ownerLogUser.InGame;
                        logTransactions.UserEmail = ownerLogUser.Email;
                        logTransactions.PlayType = transactionLoss.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        logTransactions.ResultType = "Thua";
                        logTransactions.GoldPlay = transactionLoss.TransactionGold;
                        logTransactions.GoldGet = 0;
                        // Both balances are the same value because a loss adds nothing to MyGolds.
                        logTransactions.GoldAfterPlay = ownerLogUser.MyGolds;
                        logTransactions.GoldAfterGet = ownerLogUser.MyGolds;
                        logTransactions.RollID = roll.RollID;
                        logTransactions.RollStartedTime = roll.Started_Time;
                        logTransactions.RollFinishedTime = roll.Finished_Time;
                        logTransactions.CreatedTime = DateTime.Now;
                        logTransactions.PlayedTime = transactionLoss.CreatedDate;
                        logTransactions.GotTime = DateTime.Now;
                        logTransactions.Remark = string.Format("[TÀI] - Đã thua {0} Gold từ Roll {1}", transactionLoss.TransactionGold, roll.RollID);
                        logTranRepository.SaveLog(logTransactions);
                    }
                }
            }

            // Losses settled above are already marked finished, so a repeat call skips them and
            // handles only the wins still open.
            if (transWin.Any())
            {
                // The roll claimed above is released so that a later call can claim and finish it
                // again.
                ReleaseRoll(roll);
                return Json(new { ecode = "NG", message = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại." });
            }

            // The roll is closed and saved only once every DAT_TAI bet in the window is finished.
            roll.TAI_XIU = "TAI";
            roll.RollStatus = (int)ROLLSTATUS.HUY;
            roll.RS_IMG = @"\User\linhvat\linhvat_khi1.png";
            roll.UpdatedDate = DateTime.Now;
            roll.UpdatedUser = currentUser.Id;
            roll.UpdatedUserName = currentUser.UserName;

            rollRepository.SaveRoll(roll);
            // This defaults to the finished roll's id and is replaced only when a new roll is
            // created.
            crollid = roll.RollID;

            //TỰ ĐỘNG MỞ ROLL MỚI
            needReplay = clock.HAVE_REPLAY ? "yes" : "no";
            // HAVE_REPLAY comes from the "CLC" clock read at the start, so a change made to it
            // during this call is not seen here.
            if (clock.HAVE_REPLAY)
            {
                crollid = CreateNewRoll();
            }
            else
            {
                UpdateClockStopped();
            }
            return Json(new
            {
                ecode = "OK",
                message = "Đã kết thúc vòng roll.",
                ckdatalist = ckReturnDataList,
                havereplay = needReplay,
                newrollid = crollid
            });
        }
        #endregion
    }
}
