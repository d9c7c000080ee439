/*
 * Closes betting on a roll. It checks that the roll is still open, then totals the unfinished Tài
 * and Xỉu bets placed inside the roll's time window. When one side outweighs the other, it refunds
 * the larger side's excess so both sides stake the same amount. Refunds walk the larger side's
 * bets oldest first, so earlier bets stay matched and later ones are cut back or refunded whole.
 * Each refund updates the user's balance through the user manager, writes a log row and reduces
 * the saved bet. The roll is then stamped with its final status, duration and bettor counts,
 * saved, and returned as JSON with the list of refund notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Handles the close request for the roll id in ckdata and answers with JSON whose Error
        /// field is "OK" or "NG"; the NG paths return before any bet or balance is touched.
        /// </summary>
        public async Task<IActionResult> ChotKeo(CKData ckdata)
        {
            var roll = this.rollRepository.Rolls.FirstOrDefault(r => r.RollID == ckdata.Rollid);
            if (roll == null) return Json(new { Error = "NG", ErrorMsg = "Vòng roll không tồn tại." });

            // Only a roll still in the Rolling state can be closed, and ClaimRoll must also return
            // true; because of the short-circuit, ClaimRoll is only called on a rolling roll.
            if (roll.RollStatus != (int)OldClockStatus.Rolling || !ClaimRoll(roll, (int)ROLLSTATUS.CHOTKEO)) return Json(new { Error = "NG", ErrorMsg = "Không có vòng roll nào đang quay." });

            var CurUsr = this.CurrentUserOnly();

            // This first Finished_Time is the cutoff for which bets count, so bets created after
            // it are left out; it is overwritten again just before saving.
            roll.Finished_Time = System.DateTime.Now;

            // Bets are loaded into memory once, so the two filtered, date-ordered sequences below
            // run over this list each time they are enumerated, by Sum and again by the refund
            // loop.
            var listOfAllTran = this.tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();
            var listOfTaiTran = listOfAllTran.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_TAI") && t.IsFinished == false).OrderBy(t => t.CreatedDate);
            var listOfXiuTran = listOfAllTran.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_XIU") && t.IsFinished == false).OrderBy(t => t.CreatedDate);

            int GoldTotalTai = listOfTaiTran.Sum(t => t.TransactionGold);
            int GoldTotalXiu = listOfXiuTran.Sum(t => t.TransactionGold);

            AppUser CurAppUser = null;
            long OldGold = 0;
            int NewGold = 0;
            IdentityResult ir = null;
            TblLogTransactions logTran = null;

            List<CkReturnData> ret_di = new List<CkReturnData>();

            roll.Total_TAI = GoldTotalTai; // equal sides keep their totals (the branches below set them when one side is larger)
            roll.Total_XIU = GoldTotalXiu;
            // Tài outweighs Xỉu, so the matched amount is the Xỉu total and any Tài stake beyond
            // it is refunded.
            if (GoldTotalTai > GoldTotalXiu)
            {
                roll.Total_TAI = GoldTotalXiu;
                roll.Total_XIU = GoldTotalXiu;

                // TichLuyTai is the running sum of Tài stakes in creation order, and SubTai marks
                // how much of that sum is already matched or refunded, starting at the Xỉu total.
                // For example, with a Xỉu total of 100 and Tài bets of 60, 70 and 30: at 60
                // nothing happens; at 130 the refund is 130-100=30 and the bet keeps 40; SubTai
                // then becomes 130, so the 30 bet gets 160-130=30 back, which is its whole stake.
                int TichLuyTai = 0;
                int SubTai = GoldTotalXiu;
                foreach (var tran in listOfTaiTran)
                {
                    TichLuyTai += tran.TransactionGold;
                    // A bet is touched only once the running sum reaches the matched amount, so
                    // bets entirely below it keep their full stake.
                    if (TichLuyTai >= GoldTotalXiu && !tran.IsFinished)
                    {
                        CurAppUser = await this.userManager.FindByIdAsync(tran.UserID);
                        OldGold = CurAppUser.MyGolds;
                        NewGold = TichLuyTai - SubTai;
                        CurAppUser.MyGolds = CurAppUser.MyGolds + NewGold;
                        ir = await this.userManager.UpdateAsync(CurAppUser);
                        // The log row and the bet change are saved only when the user update
                        // succeeds.
                        if (ir.Succeeded)
                        {
                            ret_di.Add(new CkReturnData { Usernameclient = CurAppUser.UserName, Msg = String.Format("Đã trả lại {0} Gold từ Roll {1}", NewGold, ckdata.Rollid), Cmygolds = CurAppUser.MyGolds, Rollid = tran.RollID, Ntype = "return" });

                            logTran = new TblLogTransactions();
                            logTran.UserID = CurAppUser.Id;
                            logTran.UserName = CurAppUser.UserName;
                            logTran.UserInGame = CurAppUser.InGame;
                            logTran.UserEmail = CurAppUser.Email;
                            logTran.PlayType = tran.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            logTran.ResultType = "Trả lại";
                            logTran.GoldPlay = tran.TransactionGold;
                            logTran.GoldGet = NewGold;
                            // GoldAfterPlay holds the balance before the refund and GoldAfterGet
                            // holds the balance after it.
                            logTran.GoldAfterPlay = OldGold;
                            logTran.GoldAfterGet = CurAppUser.MyGolds;
                            logTran.RollID = roll.RollID;

                            logTran.RollStartedTime = roll.Started_Time;
                            logTran.RollFinishedTime = roll.Finished_Time;
                            logTran.CreatedTime = System.DateTime.Now;
                            logTran.PlayedTime = tran.CreatedDate;
                            logTran.GotTime = System.DateTime.Now;

                            // The remaining stake is computed here, before the bet is reduced
                            // below.
                            logTran.Remark = String.Format("[TÀI > XỈU] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold", NewGold, roll.RollID, (tran.TransactionGold - NewGold));
                            logTranRepository.SaveLog(logTran);

                        tran.IsWIN = false;
                        // The saved bet keeps only its matched part, which is zero when the whole
                        // stake was refunded.
                        tran.TransactionGold = tran.TransactionGold - NewGold;
                        tran.UpdatedDate = System.DateTime.Now;
                        tran.UpdatedUser = CurUsr.Id;

                        this.tranRepository.SaveTransaction(tran);
                        }
                        else
                        {
                            // On a failed update the in-memory balance goes back to OldGold, and
                            // no log row or bet change is saved for this bet.
                            CurAppUser.MyGolds = OldGold;
                        }

                        // The next bet's refund is measured from the running sum reached here.
                        SubTai = TichLuyTai;

                    }
                }
            }
            else if (GoldTotalTai < GoldTotalXiu)
            {
                roll.Total_TAI = GoldTotalTai;
                roll.Total_XIU = GoldTotalTai;

                int SubXiu = 0;
                int TichLuyXiu = GoldTotalTai;

                foreach (var tran in listOfXiuTran)
                {
                    SubXiu += tran.TransactionGold;
                    if (SubXiu >= GoldTotalTai && !tran.IsFinished)
                    {
                        CurAppUser = await this.userManager.FindByIdAsync(tran.UserID);
                        OldGold = CurAppUser.MyGolds;
                        NewGold = SubXiu - TichLuyXiu;
                        CurAppUser.MyGolds = CurAppUser.MyGolds + NewGold;
                        ir = await this.userManager.UpdateAsync(CurAppUser);
                        if (ir.Succeeded)
                        {
                            ret_di.Add(new CkReturnData { Usernameclient = CurAppUser.UserName, Msg = String.Format("Đã trả lại {0} Gold từ Roll {1}", NewGold, ckdata.Rollid), Cmygolds = CurAppUser.MyGolds, Rollid = tran.RollID, Ntype = "return" });

                            logTran = new TblLogTransactions();
                            logTran.UserID = CurAppUser.Id;
                            logTran.UserName = CurAppUser.UserName;
                            logTran.UserInGame = CurAppUser.InGame;
                            logTran.UserEmail = CurAppUser.Email;
                            logTran.PlayType = tran.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            logTran.ResultType = "Trả lại";
                            logTran.GoldPlay = tran.TransactionGold;
                            logTran.GoldGet = NewGold;
                            logTran.GoldAfterPlay = OldGold;
                            logTran.GoldAfterGet = CurAppUser.MyGolds;
                            logTran.RollID = roll.RollID;
                            logTran.RollStartedTime = roll.Started_Time;
                            logTran.RollFinishedTime = roll.Finished_Time;
                            logTran.CreatedTime = System.DateTime.Now;
                            logTran.PlayedTime = tran.CreatedDate;
                            logTran.GotTime = System.DateTime.Now;
                            logTran.Remark = String.Format("[XỈU > TÀI] - Đã nhận về {0} Gold từ Roll {1} và Số Gold đặt cược còn lại là {2} Gold", NewGold, roll.RollID, (tran.TransactionGold - NewGold));
                            logTranRepository.SaveLog(logTran);

                        tran.IsWIN = false;
                        tran.TransactionGold = tran.TransactionGold - NewGold;
                        tran.UpdatedDate = System.DateTime.Now;
                        tran.UpdatedUser = CurUsr.Id;

                        this.tranRepository.SaveTransaction(tran);
                        }
                        else
                        {
                            CurAppUser.MyGolds = OldGold;
                        }

                        TichLuyXiu = SubXiu;

                    }
                }
            }

            // Bets are queried again after the refunds so the bettor counts reflect the saved
            // bets; this query is not materialized, so each filter below enumerates the repository
            // source.
            IEnumerable<TblGoldTransaction> listOfAllTranEnd = this.tranRepository.Transactions.Where(t => t.RollID == roll.RollID);
            var listOfTaiTranEnd = listOfAllTranEnd.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_TAI") && t.IsFinished == false).OrderBy(t => t.CreatedDate);
            var listOfXiuTranEnd = listOfAllTranEnd.Where(t => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_XIU") && t.IsFinished == false).OrderBy(t => t.CreatedDate);

            roll.RollStatus = (int)ROLLSTATUS.CHOTKEO;
            // The close time is reset here, so Duration_Time also covers the refund work;
            // Convert.ToInt32 rounds the fractional seconds to a whole number.
            roll.Finished_Time = System.DateTime.Now;
            roll.Duration_Time = Convert.ToInt32((roll.Finished_Time - roll.Started_Time).TotalSeconds);
            // Distinct user ids are counted, so a user with several bets on one side counts once.
            roll.Total_Nguoi_Dat_TAI = listOfTaiTranEnd.Select(m => m.UserID).Distinct().Count();
            roll.Total_Nguoi_Dat_XIU = listOfXiuTranEnd.Select(m => m.UserID).Distinct().Count();
            roll.ChotKeoDate = System.DateTime.Now;
            roll.ChotKeoUser = CurUsr.Id;
            roll.ChotKeoUserName = CurUsr.UserName;

            this.rollRepository.SaveRoll(roll);

            // GoldTotalTai and GoldTotalXiu report the matched totals set above, which are equal
            // on both sides, and ckok carries one notice per successful refund.
            return Json(new { Error = "OK", ErrorMsg = "Chốt kèo thành công", ckok = ret_di, GoldTotalTai = roll.Total_TAI, GoldTotalXiu = roll.Total_XIU, NumOfTaiUser = roll.Total_Nguoi_Dat_TAI, NumOfXiuUser = roll.Total_Nguoi_Dat_XIU });
        }
    }
}
