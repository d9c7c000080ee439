/*
 * Settles a closed Tài/Xỉu roll with Tài as the winning side and returns a JSON result for the
 * admin page. It checks the roll and claims it, then processes every unfinished Tài bet placed
 * inside the roll's time window. Each paid bet gets a balance credit, a win log, a finished flag
 * and a house-profit record. Xỉu bets in the same window are then marked lost and logged. The
 * roll's result is saved only if no Tài bet is left unsettled; the method then either opens the
 * next roll or stops the clock, and returns the per-user notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using CalviVel.Models;
using CalviVel.Models.ViewModels;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// fdata supplies only Rollid. Every error path returns ErrCode "NG" with a message, and
        /// success returns "OK".
        /// </summary>
        public async Task<IActionResult> FinishThuLinh(FinishThuLinhData fdata)
        {
            // First throws if no clock matches the code. The clock is read before the roll is
            // checked, and its HAVE_REPLAY flag decides at the end whether a new roll is created.
            TblClock clock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
            int newRollID = 0;
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == fdata.Rollid);            
            // A roll that exists must also be in the CHOTKEO status, and ClaimRoll must return
            // true, before any bet is touched.
            if (roll == null)
            {
                return Json(new { ErrCode = "NG", Msg = "Vòng roll không tồn tại." });
            }
            else if (roll.RollStatus != (int)ROLLSTATUS.CHOTKEO || !ClaimRoll(roll, (int)OldClockStatus.Rolled))
            {
                return Json(new { ErrCode = "NG", Msg = "Không có vòng roll nào đã chốt kèo." });
            }
               
            // The returned user's Id and UserName are stamped as the updater on every bet and on
            // the roll.
            var findData = CurrentUserOnly();
            IEnumerable<TblGoldTransaction> trans = tranRepository.Transactions
                .Where(t => t.RollID == roll.RollID);

            // Both queries are deferred. They only pick bets that are not yet finished and whose
            // CreatedDate lies within the roll's start and finish times, inclusive, so bets
            // settled by an earlier run are not paid twice.
            var tai = trans.Where(t =>
                    t.CreatedDate >= roll.Started_Time &&
                    t.CreatedDate <= roll.Finished_Time &&
                    t.TransactionType.Equals("DAT_TAI") && (t.IsFinished == false)
                    ).OrderBy(t => t.CreatedDate);

            var xiu = trans.Where(t =>
                    t.CreatedDate >= roll.Started_Time &&
                    t.CreatedDate <= roll.Finished_Time &&
                    t.TransactionType.Equals("DAT_XIU") && (t.IsFinished == false)
                    ).OrderBy(t => t.CreatedDate);

            //Xử lý dữ liệu TẠI TRƯỚC
            List<AspNetRolesExtend> listRolesExtend;
            double PRoll_Tai;
            AppUser appUserTai;
            long currentGoldTai;
            int newGoldTai;
            int GoldAfterPlayTai;
            IdentityResult resutlTai;
            TblLogTransactions newLogTai;
            IdentityResult resutlXiu;
            TblLogTransactions newLogXiu;
            TblAccountProfit newProfitTai;
            List<CkReturnData> retDataTai = new List<CkReturnData>();

            foreach (TblGoldTransaction t in tai)
            {
                listRolesExtend = await GetRoleExtendByUser(t.UserID);
                // A bettor with no role-extension entry is skipped and left unfinished. That later
                // makes tai.Any() true and blocks completion of the roll.
                if (listRolesExtend.Count > 0)
                {
                    if (!t.IsFinished)
                    {
                        // Only the first role entry's PercentReturn is used, as a percentage fee
                        // taken from the doubled stake.
                        PRoll_Tai = listRolesExtend[0].PercentReturn;
                        appUserTai = await userManager.FindByIdAsync(t.UserID);
                        currentGoldTai = appUserTai.MyGolds;
                        // Payout is stake × (2 − fee/100), truncated. For example, a stake of 1000
                        // with a fee of 5 gives 1950, and a stake of 333 with a fee of 5 gives
                        // 649.35, which becomes 649.
                        newGoldTai = (int)Math.Truncate((t.TransactionGold * (2 - PRoll_Tai / 100)));
                        appUserTai.MyGolds = appUserTai.MyGolds + newGoldTai;                        
                        resutlTai = await userManager.UpdateAsync(appUserTai);
                        if (resutlTai.Succeeded)
                        {
                            retDataTai.Add(new CkReturnData()
                            {
                                Usernameclient = appUserTai.UserName,
                                Msg = $"Bạn đã được cộng {newGoldTai} Gold từ Roll {fdata.Rollid}",
                                Cmygolds = appUserTai.MyGolds,
                                Rollid = t.RollID,
                                Ntype = "win"
                            });
                            newLogTai = new TblLogTransactions();
                            newLogTai.UserID = appUserTai.Id;
                            newLogTai.UserName = appUserTai.UserName;
                            newLogTai.UserInGame = appUserTai.InGame;
                            newLogTai.UserEmail = appUserTai.Email;
                            newLogTai.PlayType = t.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                            newLogTai.ResultType = "Thắng";
                            newLogTai.GoldPlay = t.TransactionGold;
                            newLogTai.GoldGet = newGoldTai;
                            // GoldAfterPlay records the balance before the credit, and
                            // GoldAfterGet records it after.
                            newLogTai.GoldAfterPlay = currentGoldTai;
                            newLogTai.GoldAfterGet = appUserTai.MyGolds;
                            newLogTai.RollID = roll.RollID;
                            newLogTai.RollStartedTime = roll.Started_Time;
                            newLogTai.RollFinishedTime = roll.Finished_Time;
                            newLogTai.CreatedTime = DateTime.Now;
                            newLogTai.PlayedTime = t.CreatedDate;
                            newLogTai.GotTime = DateTime.Now;
                            newLogTai.Remark = $"[TÀI] - Đã thắng và nhận về {newGoldTai} Gold từ Roll {roll.RollID}";
                            logTranRepository.SaveLog(newLogTai);

                        //Ghi nhận kết quả của ván game
                        t.IsWIN = true;
                        t.IsFinished = true;
                        t.UpdatedDate = DateTime.Now;
                        t.UpdatedUser = findData.Id;
                        // The bet is only marked won and finished after the balance update
                        // succeeds, so a failed credit leaves it eligible for a retry.
                        tranRepository.SaveTransaction(t);

                        //Ghi nhặt thông tin siêu lợi nhuận
                        GoldAfterPlayTai = (2 * t.TransactionGold) - newGoldTai;
                        newProfitTai = new TblAccountProfit();
                        newProfitTai.ProfitGold = GoldAfterPlayTai;
                        newProfitTai.ProfitType = "DAT_TAI";
                        newProfitTai.UserID = t.UserID;
                        newProfitTai.UserName = t.UserName;
                        newProfitTai.UserInGame = t.UserInGame;
                        newProfitTai.UserEmail = t.UserEmail;
                        newProfitTai.RollID = t.RollID;
                        newProfitTai.CreatedDate = DateTime.Now;
                        newProfitTai.UpdatedDate = DateTime.Now;
                        accProfitRepository.SaveProfit(newProfitTai);
                        }
                        else
                        {
                            // When UpdateAsync fails, the in-memory balance is reset and the bet
                            // is left unfinished.
                            appUserTai.MyGolds = currentGoldTai;
                        }
                    }                    
                }
            }

         

            //Xử lý dữ liệu thua Xỉu
            List<CkReturnData> retDataXiu = new List<CkReturnData>();
            // Xỉu bets are marked lost even when the method later returns the "not everyone was
            // paid" error.
            foreach (TblGoldTransaction x in xiu)
            {
                x.IsWIN = false;
                x.IsFinished = true;
                x.UpdatedDate = DateTime.Now;
                x.UpdatedUser = findData.Id;
                // The user's GoldLost is only increased after the bet itself has been saved as
                // finished.
                if (tranRepository.SaveTransaction(x))
                {
                    AppUser appUser = await userManager.FindByIdAsync(x.UserID);
                    appUser.GoldLost += x.TransactionGold;
                    resutlXiu = await userManager.UpdateAsync(appUser);
                    if (resutlXiu.Succeeded)
                    {
                        // A zero-gold bet still gets a loss log but sends no notice to the player.
                        if(x.TransactionGold != 0)
                        {
                            retDataXiu.Add(new CkReturnData()
                            {
                                Usernameclient = appUser.UserName,
                                Msg = $"Chúc bạn may mắn lần sau.",
                                Cmygolds = appUser.MyGolds,
                                Rollid = x.RollID,
                                Ntype = "loss"
                            });
                        }
                        
                        newLogXiu = new TblLogTransactions();
                        newLogXiu.UserID = appUser.Id;
                        newLogXiu.UserName = appUser.UserName;
                        newLogXiu.UserInGame = appUser.InGame;
                        newLogXiu.UserEmail = appUser.Email;
                        newLogXiu.PlayType = x.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
                        newLogXiu.ResultType = "Thua";
                        newLogXiu.GoldPlay = x.TransactionGold;
                        newLogXiu.GoldGet = 0;
                        // A loss does not change MyGolds here, so the before and after balances in
                        // the log are the same.
                        newLogXiu.GoldAfterPlay = appUser.MyGolds;
                        newLogXiu.GoldAfterGet = appUser.MyGolds;
                        newLogXiu.RollID = roll.RollID;
                        newLogXiu.RollStartedTime = roll.Started_Time;
                        newLogXiu.RollFinishedTime = roll.Finished_Time;
                        newLogXiu.CreatedTime = DateTime.Now;
                        newLogXiu.PlayedTime = x.CreatedDate;
                        newLogXiu.GotTime = DateTime.Now;
                        newLogXiu.Remark = $"[TÀI] - Đã thua {x.TransactionGold} Gold từ Roll {roll.RollID}";
                        logTranRepository.SaveLog(newLogXiu);
                    }
                }
            }

            // Any re-runs the deferred Tài query. If it still yields an unfinished bet, the roll
            // is released and left in CHOTKEO so the admin can run this again. Only the unpaid
            // bets are retried.
            if (tai.Any())
            {
                ReleaseRoll(roll);
                return Json(new { ErrCode = "NG", Msg = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại." });
            }

            //Cập nhập kết quả TÀI cho vòng roll
                roll.TAI_XIU = "TAI";
                // Setting the status here means the ClaimRoll check will reject this roll on any
                // later call.
                roll.RollStatus = (int)OldClockStatus.Rolled;
                roll.RS_IMG = "\\User\\linhvat\\" + "linhvat_gau" + 1 + ".png";
                roll.UpdatedDate = DateTime.Now;
                roll.UpdatedUser = findData.Id;
                roll.UpdatedUserName = findData.UserName;
                rollRepository.SaveRoll(roll);
                int rollid = roll.RollID;
                string Creplay =  clock.HAVE_REPLAY == true ? "yes" : "no";
                // With replay on, CreateNewRoll supplies the next roll's id. Without it, the clock
                // is stopped and newrollId echoes the finished roll's id.
                if(clock.HAVE_REPLAY == true)
                {
                    //Tạo vòng roll mới
                    newRollID = CreateNewRoll();
                }
                else
                {
                    //Cập nhật lại giá trị Comming -> Stopped
                    UpdateClockStopped();
                    newRollID = rollid;                    
                }
            // Win notices come before loss notices in listdata, and ckReplay tells the client
            // whether a new roll was started.
            retDataTai.AddRange(retDataXiu);
            return Json(new
            {
                ErrCode = "OK",
                Msg = "Đã kết thúc vòng roll.",
                listdata = retDataTai,
                ckReplay = Creplay,
                newrollId = newRollID
            });
            }
    }
}
