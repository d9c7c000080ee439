/*
 * Takes bets on one of two sides (Xỉu or Tài) for the roll that is currently open, and lets an
 * admin reset VIP status. LuckyXiu and LuckyTai follow the same path: find the roll whose status
 * is Rolling, check that the posted user ID matches the signed-in user, and validate the stake
 * against the balance. They then deduct the stake through the Identity user manager, save a gold
 * transaction tied to the roll, and return JSON with running totals for that side. Failures return
 * JSON with Message "NG" and a text, and success returns "OK". ResetVip calls a stored procedure
 * and redirects back with a TempData notice.
 */
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Google.Apis.Analytics.v3;
using Google.Apis.Analytics.v3.Data;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Handles a Xỉu bet; the stake in pxiudata.XiuTransactionGold must be positive and no more
        /// than the user's MyGolds.
        /// </summary>
        public async Task<IActionResult> LuckyXiu(Models.ViewModels.PlayXiuData pxiudata)
        {
            // Bets are accepted only while a roll has Rolling status; if several match, the first
            // one the repository returns is used and its RollID is stamped on the transaction.
            TblRoll rolling = this.rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling);
            if (rolling == null)
            {
                return Json(new { Message = "NG", Text = "Hiện tại không nhận kèo." });
            }
            else
            {
                AppUser user = this.CurrentUserOnly();

                // Rejects a request whose posted UserID differs from the signed-in account, so a
                // client cannot bet against another user's balance.
                if (user.Id != pxiudata.UserID)
                {
                    return Json(new { Message = "NG", Text = "Bạn là hàng fake. Vui lòng chơi lại." });
                }

                if (pxiudata.XiuTransactionGold <= 0)
                {
                    return Json(new { Message = "NG", Text = "Bạn chưa đặt cược." });
                }
                else
                {
                    // The zero-balance check comes first so an empty wallet gets its own message;
                    // with 500 gold, a 600 stake then fails the next check while a 500 stake
                    // passes.
                    if (user.MyGolds <= 0)
                    {
                        return Json(new { Message = "NG", Text = "Hiện tại số dư của bạn không còn." });
                    }
                    else if (user.MyGolds < pxiudata.XiuTransactionGold)
                    {
                        return Json(new { Message = "NG", Text = "Hiện tại số dư của bạn không đủ." });
                    }
                    else
                    {
                        TblGoldTransaction trans = new TblGoldTransaction();
                        trans.TransactionID = 0;
                        trans.TransactionType = "DAT_XIU"; //Type cược
                        trans.TransactionName = "Xỉu"; //Tên cược
                        // The bet starts as neither won nor finished; status code 2 is stored
                        // together with the name "Approved", so the record is approved at creation
                        // by the betting user.
                        trans.IsWIN = false;
                        trans.IsFinished = false;
                        trans.UserID = user.Id;
                        trans.UserName = user.UserName;
                        trans.UserEmail = user.Email;
                        trans.UserInGame = user.InGame;
                        trans.TransactionGold = pxiudata.XiuTransactionGold;
                        trans.TransactionStatus = 2;
                        trans.TransactionStatusName = "Approved";
                        trans.RollID = rolling.RollID;
                        trans.CreatedDate = DateTime.Now;
                        trans.CreatedUser = user.Id;
                        trans.UpdatedDate = DateTime.Now;
                        trans.UpdatedUser = user.Id;
                        trans.ApprovedDate = DateTime.Now;
                        trans.ApprovedUser = user.Id;
                        trans.Remark = string.Empty;
                        // Example: a balance of 500 and a stake of 200 leave 300, which is also
                        // returned as MyBalance.
                        user.MyGolds = user.MyGolds - pxiudata.XiuTransactionGold; //Trừ tiền.
                        // The new balance is persisted before the transaction is written; if the
                        // update does not succeed, no transaction is saved and the request returns
                        // NG.
                        if (!(await userManager.UpdateAsync(user)).Succeeded)
                        {
                            return Json(new { Message = "NG", Text = "Có lỗi xảy ra. Vui lòng chơi lại." });
                        }
                        this.tranRepository.SaveTransaction(trans); //Lưu giao dịch.
                        // Looks up the roll for the totals again, this time matching Rolling or
                        // CHOTKEO status; First throws if neither exists.
                        var rollings = this.rollRepository.Rolls.First(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO); //Trong trạng thái cho nhận cược.

                        int total_radio = 0;
                        int total_diepXiu = 0;
                        int total_diepXiuCount = 0;

                        if (rollings != null)
                        {
                            // TotalRadio is the gold of every Xỉu bet in that roll, TotalDiepXiu
                            // is the part placed by the signed-in user (matched by user name), and
                            // TotalPlayer counts distinct users who bet Xỉu, so repeat bets by one
                            // user count once.
                            total_radio = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_XIU").Sum(x => x.TransactionGold);
                            total_diepXiu = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_XIU" && t.UserName == this.User.Identity.Name).Sum(x => x.TransactionGold);
                            total_diepXiuCount = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_XIU").Select(x => x.UserID).Distinct().Count();
                        }
                        // CreateDate is sent as the 24-hour time of day only, for example
                        // 14:05:09.
                        return Json(new { Message = "OK", TotalRadio = total_radio, TotalDiepXiu = total_diepXiu, TotalPlayer = total_diepXiuCount, MyBalance = user.MyGolds, RollNumber = trans.RollID, CreateDate = trans.CreatedDate.ToString("HH:mm:ss"), ChangingGold = trans.TransactionGold, PlayType = trans.TransactionName, UserInGame = trans.UserInGame });
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors LuckyXiu for the Tài side, with the same checks and order but type DAT_TAI, name
        /// Tài and the stake taken from TaiTransactionGold.
        /// </summary>
        public async Task<IActionResult> LuckyTai(Models.ViewModels.PlayTaiData ptaidata)
        {
            TblRoll rolling = this.rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling);
            if (rolling == null)
            {
                return Json(new { Message = "NG", Text = "Hiện tại không nhận kèo." });
            }
            else
            {
                AppUser user = this.CurrentUserOnly();

                if(user.Id != ptaidata.UserID)
                {
                    return Json(new { Message = "NG", Text = "Bạn là hàng fake. Vui lòng chơi lại." });
                }

                if (ptaidata.TaiTransactionGold <= 0)
                {
                    return Json(new { Message = "NG", Text = "Bạn chưa đặt cược." });
                }
                else
                {
                    if (user.MyGolds <= 0)
                    {
                        return Json(new { Message = "NG", Text = "Hiện tại số dư của bạn không còn." });
                    }
                    else if (user.MyGolds < ptaidata.TaiTransactionGold)
                    {
                        return Json(new { Message = "NG", Text = "Hiện tại số dư của bạn không đủ." });
                    }
                    else
                    {
                        TblGoldTransaction trans = new TblGoldTransaction();
                        trans.TransactionID = 0;
                        trans.TransactionType = "DAT_TAI";
                        trans.TransactionName = "Tài";
                        trans.IsWIN = false;
                        trans.IsFinished = false;
                        trans.UserID = user.Id;
                        trans.UserName = user.UserName;
                        trans.UserEmail = user.Email;
                        trans.UserInGame = user.InGame;
                        trans.TransactionGold = ptaidata.TaiTransactionGold;
                        trans.TransactionStatus = 2;
                        trans.TransactionStatusName = "Approved";
                        trans.RollID = rolling.RollID;
                        trans.CreatedDate = DateTime.Now;
                        trans.CreatedUser = user.Id;
                        trans.UpdatedDate = DateTime.Now;
                        trans.UpdatedUser = user.Id;
                        trans.ApprovedDate = DateTime.Now;
                        trans.ApprovedUser = user.Id;
                        trans.Remark = string.Empty;
                        user.MyGolds = user.MyGolds - ptaidata.TaiTransactionGold;
                        // As in LuckyXiu, the deduction is saved before the transaction, and a
                        // failed update stops the request without recording a bet.
                        if (!(await userManager.UpdateAsync(user)).Succeeded)
                        {
                            return Json(new { Message = "NG", Text = "Có lỗi xảy ra. Vui lòng chơi lại." });
                        }
                        this.tranRepository.SaveTransaction(trans);
                        var rollings = this.rollRepository.Rolls.First(r => r.RollStatus == (int)OldClockStatus.Rolling || r.RollStatus == (int)ROLLSTATUS.CHOTKEO);

                        int total_radio = 0;
                        int total_diepTai = 0;
                        int total_diepTaiCount = 0;
                        
                        if(rollings != null)
                        {
                            // Totals cover only DAT_TAI bets in the roll, so each side's response
                            // reports its own pot and player count.
                            total_radio = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_TAI").Sum(x => x.TransactionGold);
                            total_diepTai = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_TAI" && t.UserName == this.User.Identity.Name).Sum(x => x.TransactionGold);
                            total_diepTaiCount = tranRepository.Transactions.Where(t => t.RollID == rollings.RollID && t.TransactionType == "DAT_TAI").Select(x => x.UserID).Distinct().Count();
                        }
                        return Json(new { Message = "OK", TotalRadio = total_radio, TotalDiepTai = total_diepTai, TotalPlayer = total_diepTaiCount, MyBalance = user.MyGolds, RollNumber = trans.RollID, CreateDate = trans.CreatedDate.ToString("HH:mm:ss"), ChangingGold = trans.TransactionGold, PlayType = trans.TransactionName, UserInGame = trans.UserInGame });
                    }
                }
            }
            
        }

        /// <summary>
        /// Runs the ResetVip stored procedure with no parameters over _ConnectionString, so every
        /// VIP change happens inside the database.
        /// </summary>
        public async Task<IActionResult> ResetVip()
        {
            using (SqlConnection conn = new SqlConnection(this._ConnectionString))
            {
                string query = "ResetVip";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.Open();
                    // The query runs only when Open has left the connection in the Open state.
                    if (conn.State == ConnectionState.Open)
                    {
                        await cmd.ExecuteNonQueryAsync();
                        conn.Close();
                    }
                }
            }

            // TempData keeps the notice across the redirect so the ResetVipAccounts page can show
            // it once.
            TempData["type"] = "OK";
            TempData["message"] = "Đã reset Vip thành công.";
            return RedirectToAction("ResetVipAccounts", "AdminLTE");
        }
    }
}
