/*
 * Balances the two betting sides of a roll by refunding the larger side's excess to its bettors,
 * then reports each bettor's outcome. Both actions load the roll's unfinished DAT_TAI and DAT_XIU
 * bets placed between Started_Time and now, and sum each side. They walk the larger side's bets
 * oldest first and refund to the user's MyGolds everything past the point where that side's
 * running total reaches the smaller side's total, logging each refund and reducing the bet's
 * stake. CloseRoll then stores totals, bettor counts and the closing admin on the roll with status
 * CHOTKEO. CheckWinLose instead returns JSON rows marking the larger side THẮNG and the other
 * THUA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.FileProviders;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using CalviVel.Infrastructure;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Only the lookup, the three status checks and ClaimRoll stand between the request and the
        /// refunds, so every rejection below exits before any balance or bet changes.
        /// </summary>
        public async Task<IActionResult> CloseRoll(int id)
        {
            // A missing id yields null here and is reported through TempData rather than an error
            // page.
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == id);
            if (roll == null)
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng roll không tồn tại.";
                return RedirectToAction(nameof(RollingControl));
            }
            // Each rejected state redirects with an NG message and changes nothing; the Rolled and
            // Canceled checks compare RollStatus with OldClockStatus values, not ROLLSTATUS.
            if (roll.RollStatus == (int)ROLLSTATUS.CHOTKEO)
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng roll này đã được chốt kèo.";
                return RedirectToAction(nameof(RollingControl));
            }
            if (roll.RollStatus == (int)OldClockStatus.Rolled)
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng roll này đã hoàn thành.";
                return RedirectToAction(nameof(RollingControl));
            }
            if (roll.RollStatus == (int)OldClockStatus.Canceled)
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng roll này đã bị hủy.";
                return RedirectToAction(nameof(RollingControl));
            }
            // ClaimRoll is called with CHOTKEO before any money moves; a false result is reported
            // with the same already-closed message as the status check above, and no refunds run.
            if (!ClaimRoll(roll, (int)ROLLSTATUS.CHOTKEO))
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng roll này đã được chốt kèo.";
                return RedirectToAction(nameof(RollingControl));
            }
            // The admin's Id is stamped on every adjusted bet and on the roll as ChotKeoUser.
            AppUser currentAdmin = CurrentUserOnly();
            // Setting Finished_Time to now fixes the upper end of the bet window used by both
            // filters below; it is set again before the roll is saved.
            roll.Finished_Time = DateTime.Now;
            // Bets are loaded once into memory; taiList and xiuList are lazy views over this list,
            // so each enumeration sees the same objects, including any changes made to them in the
            // loops.
            List<TblGoldTransaction> pList = tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();
            // Bets are ordered oldest first, which decides who is refunded: earlier bets are
            // matched in full and the latest ones give back their excess.
            IEnumerable<TblGoldTransaction> taiList = pList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_TAI") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            IEnumerable<TblGoldTransaction> xiuList = pList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_XIU") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            int sumTai = taiList.Sum(t => t.TransactionGold);
            int sumXiu = xiuList.Sum(t => t.TransactionGold);
            AppUser u = null;
            long moneyUp = 0;
            int gold2Up = 0;
            IdentityResult result = null;
            TblLogTransactions newLog = null;
            // With equal totals neither branch runs and nobody is refunded. sumTai and sumXiu are
            // not changed by the first branch, so at most one of the two branches runs.
            if (sumTai > sumXiu)
            {
                // sumCur is the running stake total in time order; sendExtra is the part of that
                // total already matched or refunded, starting at the smaller side's total.
                int sumCur = 0;
                int sendExtra = sumXiu;
                foreach (TblGoldTransaction t in taiList)
                {
                    sumCur += t.TransactionGold;
                    // Example: xiu totals 100 and tai bets are 60, 70, 50. At 60 nothing happens.
                    // At 130 the bet gets 30 back and keeps 40. At 180 the bet gets all 50 back
                    // and keeps 0, so tai is left matched at exactly 100.
                    if (sumCur >= sumXiu && !t.IsFinished)
                    {
                        // moneyUp keeps the balance before the refund, both for the log and for
                        // restoring the in-memory value if the update fails.
                        u = await userManager.FindByIdAsync(t.UserID);
                        moneyUp = u.MyGolds;
                        // For the bet that crosses the smaller total this is the part beyond it;
                        // for every later bet it equals that bet's full stake, because sendExtra
                        // was moved up to the previous running total.
                        gold2Up = sumCur - sendExtra;
                        u.MyGolds += gold2Up;
                        // The balance is written through the Identity user manager, separately
                        // from the bet and log repositories.
                        result = await userManager.UpdateAsync(u);
                        if (result.Succeeded)
                        {
                            // The log is filled before the stake is reduced, so GoldPlay is the
                            // original stake. GoldAfterPlay is the balance before the refund and
                            // GoldAfterGet the balance after it.
                            newLog = new TblLogTransactions();
                            newLog.UserID = u.Id;
                            newLog.UserName = u.UserName;
                            newLog.UserInGame = u.InGame;
                            newLog.UserEmail = u.Email;
                            // DAT_TAI maps to "Tài"; any other type, which here can only be
                            // DAT_XIU, maps to "Xỉu".
                            newLog.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            newLog.ResultType = "Trả lại";
                            newLog.GoldPlay = t.TransactionGold;
                            newLog.GoldGet = gold2Up;
                            newLog.GoldAfterPlay = moneyUp;
                            newLog.GoldAfterGet = u.MyGolds;
                            newLog.RollID = roll.RollID;
                            newLog.RollStartedTime = roll.Started_Time;
                            newLog.RollFinishedTime = roll.Finished_Time;
                            newLog.CreatedTime = DateTime.Now;
                            newLog.PlayedTime = t.CreatedDate;
                            newLog.GotTime = DateTime.Now;
                            // The third value is the stake left on the bet after this refund, e.g.
                            // 70 - 30 = 40 in the example above.
                            newLog.Remark = string.Format(@"[TÀI > XỈU] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold",
                                gold2Up, roll.RollID, (t.TransactionGold - gold2Up));
                            logTranRepository.SaveLog(newLog);
                        // These updates sit inside the Succeeded block, so the stake is reduced
                        // and saved only when the balance update went through; a fully refunded
                        // bet ends with stake 0.
                        t.IsWIN = false;
                        t.TransactionGold = t.TransactionGold - gold2Up;
                        t.UpdatedDate = DateTime.Now;
                        t.UpdatedUser = currentAdmin.Id;
                        tranRepository.SaveTransaction(t);
                        }
                        else
                        {
                            // On a failed update the in-memory balance is put back, and the bet
                            // keeps its full stake with no log written.
                            u.MyGolds = moneyUp;
                        }
                        // This runs whether or not the update succeeded, so a failed refund is not
                        // carried over to the next bet.
                        sendExtra = sumCur;
                    }
                }
            }
            // Mirror of the branch above with the sides swapped: xiu bets past tai's total are
            // refunded.
            if (sumXiu > sumTai)
            {
                int sumCur = 0;
                int sendExtra = sumTai;
                foreach (TblGoldTransaction t in xiuList)
                {
                    sumCur += t.TransactionGold;
                    if (sumCur >= sumTai && !t.IsFinished)
                    {
                        u = await userManager.FindByIdAsync(t.UserID);
                        moneyUp = u.MyGolds;
                        gold2Up = sumCur - sendExtra;
                        u.MyGolds += gold2Up;
                        result = await userManager.UpdateAsync(u);
                        if (result.Succeeded)
                        {
                            newLog = new TblLogTransactions();
                            newLog.UserID = u.Id;
                            newLog.UserName = u.UserName;
                            newLog.UserInGame = u.InGame;
                            newLog.UserEmail = u.Email;
                            newLog.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            newLog.ResultType = "Trả lại";
                            newLog.GoldPlay = t.TransactionGold;
                            newLog.GoldGet = gold2Up;
                            newLog.GoldAfterPlay = moneyUp;
                            newLog.GoldAfterGet = u.MyGolds;
                            newLog.RollID = roll.RollID;
                            newLog.RollStartedTime = roll.Started_Time;
                            newLog.RollFinishedTime = roll.Finished_Time;
                            newLog.CreatedTime = DateTime.Now;
                            newLog.PlayedTime = t.CreatedDate;
                            newLog.GotTime = DateTime.Now;
                            newLog.Remark = string.Format(@"[XỈU > TÀI] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold",
                                gold2Up, roll.RollID, (t.TransactionGold - gold2Up));
                            logTranRepository.SaveLog(newLog);
                        t.IsWIN = false;
                        t.TransactionGold = t.TransactionGold - gold2Up;
                        t.UpdatedDate = DateTime.Now;
                        t.UpdatedUser = currentAdmin.Id;
                        tranRepository.SaveTransaction(t);
                        }
                        else
                        {
                            u.MyGolds = moneyUp;
                        }
                        sendExtra = sumCur;
                    }
                }
            }

            // The bets are read again from the repository after the refunds were saved, so the
            // totals stored on the roll reflect the reduced stakes.
            IEnumerable<TblGoldTransaction> cList = tranRepository.Transactions.Where(t => t.RollID == roll.RollID);
            // These queries are lazy, so their filters read roll.Finished_Time when they are
            // summed below, after it has been reset to the later time.
            IEnumerable<TblGoldTransaction> adList = cList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_TAI") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            IEnumerable<TblGoldTransaction> axList = cList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_XIU") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            // Status and closing time are set here, after the refunds; the roll row is written
            // only by SaveRoll at the end.
            roll.RollStatus = (int)ROLLSTATUS.CHOTKEO;
            roll.Finished_Time = DateTime.Now;
            // Duration is the window length in seconds; Convert.ToInt32 rounds to the nearest
            // integer, so 90.6 s is stored as 91.
            roll.Duration_Time = Convert.ToInt32((roll.Finished_Time - roll.Started_Time).TotalSeconds);
            // After a successful refund pass both totals equal the smaller side's original total.
            roll.Total_TAI = adList.Sum(t => t.TransactionGold);
            roll.Total_XIU = axList.Sum(t => t.TransactionGold);
            // Distinct UserIDs are counted, so a user with several bets on one side counts once.
            roll.Total_Nguoi_Dat_TAI = adList.Select(m => m.UserID).Distinct().Count();
            roll.Total_Nguoi_Dat_XIU = axList.Select(m => m.UserID).Distinct().Count();
            roll.ChotKeoDate = DateTime.Now;
            roll.ChotKeoUser = currentAdmin.Id;
            roll.ChotKeoUserName = currentAdmin.UserName;
            // Only this call persists the roll's new status, totals and closing fields.
            rollRepository.SaveRoll(roll);
            TempData["type"] = "OK";
            TempData["message"] = "Đã chốt kèo thành công.";
            return RedirectToAction(nameof(RollingControl));
        }

        /// <summary>
        /// Runs the same refund pass as CloseRoll, without the status checks, ClaimRoll or a status
        /// change, and answers with JSON instead of a redirect. It does not call SaveRoll, so the
        /// Finished_Time set below is not written by this method.
        /// </summary>
        public async Task<IActionResult> CheckWinLose(CKData ckdata)
        {
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == ckdata.id);
            if (roll == null)
            {
                // An unknown id gives a 404 here instead of a TempData message.
                return NotFound();
            }
            AppUser currentAdmin = CurrentUserOnly();
            roll.Finished_Time = DateTime.Now;
            // Same in-memory load and lazy views as in CloseRoll; the xiu view is reused below
            // when building the response.
            List<TblGoldTransaction> pList = tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();
            IEnumerable<TblGoldTransaction> taiList = pList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_TAI") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            IEnumerable<TblGoldTransaction> xiuList = pList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_XIU") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            int sumTai = taiList.Sum(t => t.TransactionGold);
            int sumXiu = xiuList.Sum(t => t.TransactionGold);
            AppUser u = null;
            long moneyUp = 0;
            int gold2Up = 0;
            List<CkReturnData> rDatas = new List<CkReturnData>();
            IdentityResult result = null;
            TblLogTransactions newLog = null;
            // Refund pass identical to CloseRoll: the larger side's latest bets give back
            // everything past the smaller total, with a balance update, log and stake reduction
            // for each success.
            if (sumTai > sumXiu)
            {
                int sumCur = 0;
                int sendExtra = sumXiu;
                foreach (TblGoldTransaction t in taiList)
                {
                    sumCur += t.TransactionGold;
                    if (sumCur >= sumXiu && !t.IsFinished)
                    {
                        u = await userManager.FindByIdAsync(t.UserID);
                        moneyUp = u.MyGolds;
                        gold2Up = sumCur - sendExtra;
                        u.MyGolds += gold2Up;
                        result = await userManager.UpdateAsync(u);
                        if (result.Succeeded)
                        {
                            newLog = new TblLogTransactions();
                            newLog.UserID = u.Id;
                            newLog.UserName = u.UserName;
                            newLog.UserInGame = u.InGame;
                            newLog.UserEmail = u.Email;
                            newLog.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            newLog.ResultType = "Trả lại";
                            newLog.GoldPlay = t.TransactionGold;
                            newLog.GoldGet = gold2Up;
                            newLog.GoldAfterPlay = moneyUp;
                            newLog.GoldAfterGet = u.MyGolds;
                            newLog.RollID = roll.RollID;
                            newLog.RollStartedTime = roll.Started_Time;
                            newLog.RollFinishedTime = roll.Finished_Time;
                            newLog.CreatedTime = DateTime.Now;
                            newLog.PlayedTime = t.CreatedDate;
                            newLog.GotTime = DateTime.Now;
                            newLog.Remark = string.Format(@"[TÀI > XỈU] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold",
                                gold2Up, roll.RollID, (t.TransactionGold - gold2Up));
                            logTranRepository.SaveLog(newLog);
                        t.IsWIN = false;
                        t.TransactionGold = t.TransactionGold - gold2Up;
                        t.UpdatedDate = DateTime.Now;
                        t.UpdatedUser = currentAdmin.Id;
                        tranRepository.SaveTransaction(t);
                        }
                        else
                        {
                            u.MyGolds = moneyUp;
                        }
                        sendExtra = sumCur;
                    }
                }
            }
            if (sumXiu > sumTai)
            {
                int sumCur = 0;
                int sendExtra = sumTai;
                foreach (TblGoldTransaction t in xiuList)
                {
                    sumCur += t.TransactionGold;
                    if (sumCur >= sumTai && !t.IsFinished)
                    {
                        u = await userManager.FindByIdAsync(t.UserID);
                        moneyUp = u.MyGolds;
                        gold2Up = sumCur - sendExtra;
                        u.MyGolds += gold2Up;
                        result = await userManager.UpdateAsync(u);
                        if (result.Succeeded)
                        {
                            newLog = new TblLogTransactions();
                            newLog.UserID = u.Id;
                            newLog.UserName = u.UserName;
                            newLog.UserInGame = u.InGame;
                            newLog.UserEmail = u.Email;
                            newLog.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            newLog.ResultType = "Trả lại";
                            newLog.GoldPlay = t.TransactionGold;
                            newLog.GoldGet = gold2Up;
                            newLog.GoldAfterPlay = moneyUp;
                            newLog.GoldAfterGet = u.MyGolds;
                            newLog.RollID = roll.RollID;
                            newLog.RollStartedTime = roll.Started_Time;
                            newLog.RollFinishedTime = roll.Finished_Time;
                            newLog.CreatedTime = DateTime.Now;
                            newLog.PlayedTime = t.CreatedDate;
                            newLog.GotTime = DateTime.Now;
                            newLog.Remark = string.Format(@"[XỈU > TÀI] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold",
                                gold2Up, roll.RollID, (t.TransactionGold - gold2Up));
                            logTranRepository.SaveLog(newLog);
                        t.IsWIN = false;
                        t.TransactionGold = t.TransactionGold - gold2Up;
                        t.UpdatedDate = DateTime.Now;
                        t.UpdatedUser = currentAdmin.Id;
                        tranRepository.SaveTransaction(t);
                        }
                        else
                        {
                            u.MyGolds = moneyUp;
                        }
                        sendExtra = sumCur;
                    }
                }
            }

            // The re-read bets carry the reduced stakes and are the source for the response rows,
            // except the winning xiu rows, which come from the in-memory list.
            IQueryable<TblGoldTransaction> cList = tranRepository.Transactions.Where(t => t.RollID == roll.RollID);
            IEnumerable<TblGoldTransaction> adList = cList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_TAI") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            IEnumerable<TblGoldTransaction> axList = cList.Where(t =>
                t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time &&
                t.TransactionType.Equals("DAT_XIU") && !t.IsFinished)
                .OrderBy(t => t.CreatedDate);
            
            //PREPARE RESPONSE VALUE
            if (sumTai > sumXiu)
            {
                // sumCur restarts at 0 and runs over the re-read tai bets in time order, comparing
                // against the original xiu total.
                int sumCur = 0;
                foreach (TblGoldTransaction t in adList)
                {
                    sumCur += t.TransactionGold;
                    // Bets whose running total stays below the xiu total are flagged as partially
                    // deposited with their full stake; e.g. with xiu at 100 and stakes 60, 40, 0,
                    // only the first bet's running total (60) is below 100.
                    if (sumCur < sumXiu)
                    {
                        t.IsPartialDeposited = true;
                        t.DepositedMoney = t.TransactionGold;
                    }
                    else
                    {
                        // A bet at or past the matched total that is already flagged IsWIN gets no
                        // row at all; others have the deposit flag cleared and DepositedMoney set
                        // to 0.
                        if (t.IsWIN)
                        {
                            continue;
                        }
                        else
                        {
                            t.IsPartialDeposited = false;
                            t.DepositedMoney = 0;
                        }
                    }
                    // The hall code and name are the admin's DefaultHall, and InGame is used
                    // instead unless it equals HALL_STAGE. Either way the amount reported equals
                    // the bet's current stake.
                    CkReturnData r = new CkReturnData(t.UserID, t.UserName, currentAdmin.DefaultHall,
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? currentAdmin.DefaultHall : currentAdmin.InGame),
                        HallControl.GetHallName(currentAdmin.DefaultHall), 
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? HallControl.GetHallName(currentAdmin.DefaultHall) : HallControl.GetHallName(currentAdmin.InGame)), 
                        "Xỉu > Tài", t.TransactionGold, t.IsPartialDeposited ? t.DepositedMoney : t.TransactionGold, "THẮNG");
                    rDatas.Add(r);
                }
                // Every bet on the smaller side is reported as THUA with its stake and 0 returned.
                foreach (TblGoldTransaction t in axList)
                {
                    CkReturnData r = new CkReturnData(t.UserID, t.UserName, currentAdmin.DefaultHall,
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? currentAdmin.DefaultHall : currentAdmin.InGame), 
                        HallControl.GetHallName(currentAdmin.DefaultHall), 
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? HallControl.GetHallName(currentAdmin.DefaultHall) : HallControl.GetHallName(currentAdmin.InGame)), 
                        "Tài > Xỉu", 
                        t.TransactionGold, 0, "THUA");
                    rDatas.Add(r);
                }
            }
            if (sumXiu > sumTai)
            {
                int sumCur = 0;
                // Here the winners come from xiuList, the in-memory view used by the refund pass,
                // whose objects already carry the reduced stakes; the losers come from the re-read
                // tai bets.
                foreach (TblGoldTransaction t in xiuList)
                {
                    sumCur += t.TransactionGold;
                    // Same rule as the tai branch, with the original tai total as the threshold.
                    if (sumCur < sumTai)
                    {
                        t.IsPartialDeposited = true;
                        t.DepositedMoney = t.TransactionGold;
                    }
                    else
                    {
                        if (t.IsWIN)
                        {
                            continue;
                        }
                        else
                        {
                            t.IsPartialDeposited = false;
                            t.DepositedMoney = 0;
                        }
                    }
                    CkReturnData r = new CkReturnData(t.UserID, t.UserName, currentAdmin.DefaultHall,
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? currentAdmin.DefaultHall : currentAdmin.InGame),
                        HallControl.GetHallName(currentAdmin.DefaultHall),
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? HallControl.GetHallName(currentAdmin.DefaultHall) : HallControl.GetHallName(currentAdmin.InGame)), 
                        "Tài > Xỉu", t.TransactionGold, t.IsPartialDeposited ? t.DepositedMoney : t.TransactionGold, "THẮNG");
                    rDatas.Add(r);
                }
                // All re-read tai bets are reported as THUA with 0 returned.
                foreach (TblGoldTransaction t in adList)
                {
                    CkReturnData r = new CkReturnData(t.UserID, t.UserName, currentAdmin.DefaultHall, 
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? currentAdmin.DefaultHall : currentAdmin.InGame), 
                        HallControl.GetHallName(currentAdmin.DefaultHall),
                        (currentAdmin.InGame == TransactionHallCodes.HALL_STAGE ? HallControl.GetHallName(currentAdmin.DefaultHall) : HallControl.GetHallName(currentAdmin.InGame)),
                        "Xỉu > Tài", t.TransactionGold, 0, "THUA");
                    rDatas.Add(r);
                }
            }
            // Rows are sorted by username; when the totals are equal neither branch adds rows and
            // the list is empty.
            return Json(rDatas.OrderBy(r => r.username));
        }
    }
}
