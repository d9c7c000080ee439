/*
 * Handles a signed-in user's gold-moving requests: donations, withdrawal requests, and bets on the
 * Tài or Xỉu side of the running roll. Each action gets the user from CurrentUserOnly and checks
 * the input against the MyGolds balance. It then subtracts the amount, saves the user through
 * userManager, and writes records through the repositories or the EF context. Donations produce a
 * TblAccountGeneral, a TblAccountProfit and a PlayDonateData row, withdrawals a TblAccountGeneral,
 * and bets a TblGoldTransaction. All actions except UserAddGoldStore answer with JSON whose type
 * is "OK" or "NG"; UserAddGoldStore reports through TempData and redirects to UserExportGold.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Records a donation and reports it as JSON. For example, a user holding 120 gold who
        /// donates 50 is left with 70, and the response carries the in-game name, the amount and
        /// the reason.
        /// </summary>
        public async Task<IActionResult> PlayDonateStore(PlayDonateData pdonatedata)
        {
            AppUser user = CurrentUserOnly();

            // Rejects a missing or empty reason and any amount below 50 before the balance is
            // looked at, so 49 fails and 50 passes.
            if (pdonatedata.ReasonForDonate == null ||
                pdonatedata.ReasonForDonate.Equals("") ||
                pdonatedata.InputGoldForDonate < 50)
            {
                return Json(new { type = "NG", message = "Thông tin Donate chưa đầy đủ. / Số Gold Donate ít nhất phải từ 50." });
            }

            // A balance exactly equal to the amount is accepted and leaves the user at 0.
            if (user.MyGolds < pdonatedata.InputGoldForDonate)
            {
                return Json(new { type = "NG", message = $"Số dư không đủ để Donate với {pdonatedata.InputGoldForDonate} Gold." });
            }

            TblAccountGeneral general = new TblAccountGeneral();
            general.GeneralGold = pdonatedata.InputGoldForDonate;
            general.GeneralType = "DONATE";
            // GeneralReason keeps at most the first 40 characters of the reason. A 55-character
            // reason is cut to 40 here, while the PlayDonateData row and the JSON response still
            // carry the full text.
            if (pdonatedata.ReasonForDonate.Length > 40)
            {
                general.GeneralReason = $"Lý do Donate: {pdonatedata.ReasonForDonate.Substring(0, 40)}";
            }
            else
            {
                general.GeneralReason = $"Lý do Donate: {pdonatedata.ReasonForDonate}";
            }
            // Donation records are written with status 2, whereas the withdrawal actions below
            // write status 1.
            general.GeneralStatus = 2;
            general.CancelReason = string.Empty;

            general.UserID = user.Id;
            general.UserName = user.UserName;
            general.UserInGame = user.InGame;
            general.UserEmail = user.Email;

            general.CreatedDate = DateTime.Now;
            general.UpdatedDate = DateTime.Now;

            // The subtraction only changes the in-memory user; UpdateAsync is what persists the
            // new balance.
            user.MyGolds -= general.GeneralGold;
            var updateResult = await userManager.UpdateAsync(user);
            // The || short-circuits, so SaveGeneral runs only after the user update has succeeded.
            // Either failure returns the generic NG message, and no profit or donation row is
            // written.
            if (!updateResult.Succeeded || !accGeneralRepository.SaveGeneral(general))
            {
                return Json(new { type = "NG", message = "Đã xảy ra lỗi trong quá trình Xử lý. Liên lạc quản trị viên." });
            }

            // Mirrors the donated amount and the user fields of the general record into a profit
            // entry. RollID is 0 here, while bet transactions store the RollID of the current
            // roll.
            TblAccountProfit profit = new TblAccountProfit();
            profit.ProfitGold = general.GeneralGold;
            profit.ProfitType = "DONATE";
            profit.UserID = general.UserID;
            profit.UserName = general.UserName;
            profit.UserInGame = general.UserInGame;
            profit.UserEmail = general.UserEmail;
            profit.RollID = 0;
            profit.CreatedDate = DateTime.Now;
            profit.UpdatedDate = DateTime.Now;

            accProfitRepository.SaveProfit(profit);

            // Saves the bound request object itself through the EF context, stamped with local
            // time, after the balance and both account records have been handled.
            pdonatedata.TransDateTime = DateTime.Now;
            _db.PlayDonateData.Add(pdonatedata);
            await _db.SaveChangesAsync();

            return Json(new
            {
                type = "OK",
                ingame = user.InGame,
                gold = pdonatedata.InputGoldForDonate,
                content = pdonatedata.ReasonForDonate,
                message = $"Bạn đã donate {pdonatedata.InputGoldForDonate} Gold.<br />Nội dung: {pdonatedata.ReasonForDonate}.<br />Xin cảm ơn!"
            });
        }

        /// <summary>
        /// Form-posted withdrawal request. It follows the same steps as ExportGoldStoreJson but
        /// reports the outcome through TempData and redirects to UserExportGold on every path.
        /// </summary>
        public async Task<IActionResult> UserAddGoldStore(ExportGoldViewModel model)
        {
            // When model validation fails, the action redirects without setting TempData, so the
            // page receives no type or message.
            if (ModelState.IsValid)
            {
                AppUser user = CurrentUserOnly();

                // Rejects a zero or negative amount and an empty reason. Unlike a donation, there
                // is no 50-gold minimum, and the reason is not shortened.
                if (model.UserExportGold_NumberOfGold <= 0 || model.UserExportGold_ReasonForExport.Equals(""))
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Thông tin Rút Gold chưa đầy đủ.";
                    return RedirectToAction("UserExportGold", "AdminLTE");
                }

                if (user.MyGolds < model.UserExportGold_NumberOfGold)
                {
                    TempData["type"] = "NG";
                    TempData["message"] = $"Số dư không đủ để rút {model.UserExportGold_NumberOfGold} Gold.";
                    return RedirectToAction("UserExportGold", "AdminLTE");
                }

                TblAccountGeneral general = new TblAccountGeneral();
                general.GeneralGold = model.UserExportGold_NumberOfGold;
                general.GeneralType = "RUT_GOLD";
                general.GeneralReason = $"Lý do Rút Gold: {model.UserExportGold_ReasonForExport}";
                // Type RUT_GOLD with status 1 is exactly the pair that ExportGoldStoreJson counts
                // in totalPending.
                general.GeneralStatus = 1;
                general.CancelReason = string.Empty;

                general.UserID = user.Id;
                general.UserName = user.UserName;
                general.UserInGame = user.InGame;
                general.UserEmail = user.Email;

                general.CreatedDate = DateTime.Now;
                general.UpdatedDate = DateTime.Now;

                // The gold leaves the balance as soon as the request is filed, not when the
                // request is later handled.
                user.MyGolds -= model.UserExportGold_NumberOfGold;
                var updateResult = await userManager.UpdateAsync(user);
                if (!updateResult.Succeeded || !accGeneralRepository.SaveGeneral(general))
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Đã xảy ra lỗi trong quá trình Xử lý. Liên lạc quản trị viên.";
                    return RedirectToAction("UserExportGold", "AdminLTE");
                }

                TempData["type"] = "OK";
                TempData["message"] = $"Đã gửi yêu cầu Rút {model.UserExportGold_NumberOfGold} Gold với Ghi chú: {model.UserExportGold_ReasonForExport}";
                return RedirectToAction("UserExportGold", "AdminLTE");
            }

            return RedirectToAction("UserExportGold", "AdminLTE");
        }

        /// <summary>
        /// JSON counterpart of UserAddGoldStore. On success it also returns the caller's new
        /// balance and the number of RUT_GOLD records with status 1.
        /// </summary>
        public async Task<IActionResult> ExportGoldStoreJson(ExportGoldData edata)
        {
            if (ModelState.IsValid)
            {
                AppUser user = CurrentUserOnly();

                // Same input rule as the form action: a positive Numgold and a non-empty Reasonex.
                if (edata.Numgold <= 0 || edata.Reasonex.Equals(""))
                {
                    return Json(new { type = "NG", message = "Thông tin Rút Gold chưa đầy đủ." });
                }

                if (user.MyGolds < edata.Numgold)
                {
                    return Json(new { type = "NG", message = $"Số dư không đủ để rút {edata.Numgold} Gold." });
                }

                TblAccountGeneral general = new TblAccountGeneral();
                general.GeneralGold = edata.Numgold;
                general.GeneralType = "RUT_GOLD";
                general.GeneralReason = $"Lý do Rút Gold: {edata.Reasonex}";
                general.GeneralStatus = 1;
                general.CancelReason = string.Empty;

                general.UserID = user.Id;
                general.UserName = user.UserName;
                general.UserInGame = user.InGame;
                general.UserEmail = user.Email;

                general.CreatedDate = DateTime.Now;
                general.UpdatedDate = DateTime.Now;

                user.MyGolds -= edata.Numgold;
                var updateResult = await userManager.UpdateAsync(user);
                if (!updateResult.Succeeded || !accGeneralRepository.SaveGeneral(general))
                {
                    return Json(new { type = "NG", message = "Đã xảy ra lỗi trong quá trình Xử lý. Liên lạc quản trị viên." });
                }

                // The count runs after the new record is saved, so it includes this request. It
                // spans every user's records, not just the caller's.
                var totalPending = accGeneralRepository.Generals.Where(a => a.GeneralStatus == 1 && a.GeneralType.Equals("RUT_GOLD")).Count();

                // mygolds is the balance after the deduction; a user with 100 gold withdrawing 30
                // gets 70.
                return Json(new
                {
                    type = "OK",
                    totalpending = totalPending,
                    mygolds = user.MyGolds,
                    message = $"Đã gửi yêu cầu Rút {edata.Numgold} Gold với Ghi chú: {edata.Reasonex}"
                });
            }

            // A failed model validation returns the same NG message as incomplete input.
            return Json(new { type = "NG", message = "Thông tin Rút Gold chưa đầy đủ." });
        }

        /// <summary>
        /// Places a Tài bet on the roll that is currently rolling and answers with JSON.
        /// </summary>
        public async Task<IActionResult> PlayTaiStore(PlayTaiData ptaidata)
        {
            // Bets are taken only while some roll has status OldClockStatus.Rolling.
            // FirstOrDefault takes the first such roll, and when none exists every bet is refused.
            var getCurrentRolling = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling);
            if (getCurrentRolling == null)
            {
                return Json(new { type = "NG", message = "Hiện tại không nhận kèo." });
            }

            AppUser user = CurrentUserOnly();

            // The UserID posted with the bet must equal the signed-in user's Id, so a request
            // naming another account is refused.
            if (user.Id != ptaidata.UserID)
            {
                return Json(new { type = "NG", message = "Bạn là hàng fake. Vui lòng chơi lại." });
            }

            if (ptaidata.TaiTransactionGold <= 0)
            {
                return Json(new { type = "NG", message = "Bạn chưa đặt cược." });
            }

            // A zero or negative balance gets its own message, which is checked before the
            // comparison with the stake.
            if (user.MyGolds <= 0)
            {
                return Json(new { type = "NG", message = "Hiện tại số dư của bạn không còn." });
            }

            if (user.MyGolds < ptaidata.TaiTransactionGold)
            {
                return Json(new { type = "NG", message = "Hiện tại số dư của bạn không đủ." });
            }

            if (user.MyGolds >= ptaidata.TaiTransactionGold)
            {
                // The bet is stored already approved, with the bettor as creator, updater and
                // approver. IsWIN and IsFinished are false, and RollID ties the bet to the current
                // roll.
                TblGoldTransaction transaction = new TblGoldTransaction()
                {
                    TransactionID = 0,
                    TransactionType = "DAT_TAI",
                    TransactionName = "Tài",
                    IsWIN = false,
                    IsFinished = false,
                    UserID = user.Id,
                    UserName = user.UserName,
                    UserEmail = user.Email,
                    UserInGame = user.InGame,
                    TransactionGold = ptaidata.TaiTransactionGold,
                    TransactionStatus = 2,
                    TransactionStatusName = "Approved",
                    RollID = getCurrentRolling.RollID,
                    CreatedDate = DateTime.Now,
                    CreatedUser = user.Id,
                    UpdatedDate = DateTime.Now,
                    UpdatedUser = user.Id,
                    ApprovedDate = DateTime.Now,
                    ApprovedUser = user.Id,
                    Remark = string.Empty
                };

                // The balance is saved before the transaction. If UpdateAsync fails, the NG reply
                // goes out and no transaction is written.
                user.MyGolds = user.MyGolds - ptaidata.TaiTransactionGold;
                var updateResult = await userManager.UpdateAsync(user);
                if (!updateResult.Succeeded)
                {
                    return Json(new { type = "NG", message = "Có lỗi xảy ra. Vui lòng chơi lại." });
                }

                tranRepository.SaveTransaction(transaction);
            }

            return Json(new { type = "OK", message = $"Bạn đã đặt {ptaidata.TaiTransactionGold} Gold cho cửa TÀI." });
        }

        /// <summary>
        /// Same flow as PlayTaiStore for the Xỉu side. It differs only in the posted field names,
        /// the DAT_XIU type, the Xỉu name and the reply text.
        /// </summary>
        public async Task<IActionResult> PlayXiuStore(PlayXiuData pxiudata)
        {
            // As with Tài, a bet needs a roll in Rolling status; without one the request is
            // refused.
            var getCurrentRolling = rollRepository.Rolls.FirstOrDefault(r => r.RollStatus == (int)OldClockStatus.Rolling);
            if (getCurrentRolling == null)
            {
                return Json(new { type = "NG", message = "Hiện tại không nhận kèo." });
            }

            AppUser user = CurrentUserOnly();

            if (user.Id != pxiudata.UserID)
            {
                return Json(new { type = "NG", message = "Bạn là hàng fake. Vui lòng chơi lại." });
            }

            if (pxiudata.XiuTransactionGold <= 0)
            {
                return Json(new { type = "NG", message = "Bạn chưa đặt cược." });
            }

            if (user.MyGolds <= 0)
            {
                return Json(new { type = "NG", message = "Hiện tại số dư của bạn không còn." });
            }

            if (user.MyGolds < pxiudata.XiuTransactionGold)
            {
                return Json(new { type = "NG", message = "Hiện tại số dư của bạn không đủ." });
            }

            if (user.MyGolds >= pxiudata.XiuTransactionGold)
            {
                // Built like the Tài record, with the same approval fields and the current RollID,
                // but typed DAT_XIU.
                TblGoldTransaction transaction = new TblGoldTransaction()
                {
                    TransactionID = 0,
                    TransactionType = "DAT_XIU",
                    TransactionName = "Xỉu",
                    IsWIN = false,
                    IsFinished = false,
                    UserID = user.Id,
                    UserName = user.UserName,
                    UserEmail = user.Email,
                    UserInGame = user.InGame,
                    TransactionGold = pxiudata.XiuTransactionGold,
                    TransactionStatus = 2,
                    TransactionStatusName = "Approved",
                    RollID = getCurrentRolling.RollID,
                    CreatedDate = DateTime.Now,
                    CreatedUser = user.Id,
                    UpdatedDate = DateTime.Now,
                    UpdatedUser = user.Id,
                    ApprovedDate = DateTime.Now,
                    ApprovedUser = user.Id,
                    Remark = string.Empty
                };

                // Deducted and saved before the transaction row. A failed update returns NG
                // without saving the bet.
                user.MyGolds = user.MyGolds - pxiudata.XiuTransactionGold;
                var updateResult = await userManager.UpdateAsync(user);
                if (!updateResult.Succeeded)
                {
                    return Json(new { type = "NG", message = "Có lỗi xảy ra. Vui lòng chơi lại." });
                }

                tranRepository.SaveTransaction(transaction);
            }

            return Json(new { type = "OK", message = $"Bạn đã đặt {pxiudata.XiuTransactionGold} Gold cho cửa XỈU." });
        }
    }
}
