/*
 * Admin actions that change a player's MyGolds balance and log each change. The direct import and
 * export actions look up a player by user name, check the amount, and record the change in the
 * general table or the TblImExNotInReq table. The request actions load a TblAccountGeneral record
 * by id and act only if its status is 1. Every action takes the acting admin from CurrentUserOnly,
 * writes the new balance through userManager.UpdateAsync, and then saves the log row. Results go
 * to TempData as "type" (OK or NG) plus "message": direct actions re-render the view, and request
 * actions redirect to the management lists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.SignalR;
using CalviVel.Models.ViewModels;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        #region NAP - RUT GOLD

		/// <summary>
		/// Credits gold straight to a player and logs it as a NAP_GOLD general record with status
		/// 2, the same status ApproveImportGold sets, so the entry is already in its approved state
		/// when it is created.
		/// </summary>
		[HttpPost]
		[Authorize(Roles = "SuperAdmins, Admins")]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> ImportGoldByAdmin(ImportGoldByAdminViewModel model)
		{
			if (ModelState.IsValid)
			{
				// The lookup uses the trimmed user name, so surrounding spaces typed into the form
				// do not cause a miss.
				AppUser user = await userManager.FindByNameAsync(model.AdminImport_Username.Trim()); // Account
				if (user == null)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Tài khoản người chơi không chính xác. Kiểm tra lại.";
					return View();
				}
				// The amount is checked after the lookup, so an unknown player gets the account
				// error even if the amount is also invalid.
				if (model.AdminImport_NumberOfGold <= 0)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Sô Gold nạp phải lớn hơn 0.";
					return View();
				}

				// The admin doing the import is stored in the Updated* fields, while the User*
				// fields describe the player receiving the gold.
				AppUser currentUser = CurrentUserOnly(); // Người nạp gold

				// Nhật ký Admin nạp Gold trực tiếp
				TblAccountGeneral tagGeneral = new TblAccountGeneral();
				tagGeneral.GeneralGold = model.AdminImport_NumberOfGold;
				tagGeneral.GeneralType = "NAP_GOLD";
				tagGeneral.GeneralReason = "Lý do Nạp Gold: Được nạp Gold trực tiếp";
				tagGeneral.GeneralStatus = 2;
				tagGeneral.CancelReason = string.Empty;
				tagGeneral.UserID = user.Id;
				tagGeneral.UserName = user.UserName;
				tagGeneral.UserInGame = user.InGame;
				tagGeneral.UserEmail = user.Email;
				tagGeneral.CreatedDate = DateTime.Now;
				tagGeneral.UpdatedDate = DateTime.Now;
				tagGeneral.UpdatedUserID = currentUser.Id;
				tagGeneral.UpdatedUserInGame = currentUser.InGame;
				tagGeneral.UpdatedUserName = currentUser.UserName;

				// The balance changes only in memory here. For example, 100 imported onto 50 gives
				// 150. UpdateAsync persists it, and because && short-circuits, SaveGeneral runs
				// only if that update succeeded.
				user.MyGolds += tagGeneral.GeneralGold;
				if ((await userManager.UpdateAsync(user)).Succeeded && accGeneralRepository.SaveGeneral(tagGeneral))
				{
					TempData["type"] = "OK";
					TempData["message"] = string.Format("Đã nạp {0} Gold vào tài khoản {1}.", tagGeneral.GeneralGold, tagGeneral.UserInGame);
					return View();
				}
				else
				{
					TempData["type"] = "NG";
					TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
					return View();
				}
			}
			else
			{
				// With an invalid model no TempData is set, so only the model-state validation
				// messages reach the view.
				return View();
			}
		}

		/// <summary>
		/// Same flow as ImportGoldByAdmin, but the log goes to TblImExNotInReq as NAP_GOLD_KL and
		/// keeps the reason the admin typed in as ActionNote.
		/// </summary>
		[HttpPost]
		[Authorize(Roles = "SuperAdmins, Admins")]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> ImportGoldByAdminWithoutRequest(ImportGoldByAdminViewModel model)
		{
			if (ModelState.IsValid)
			{
				AppUser user = await userManager.FindByNameAsync(model.AdminImport_Username.Trim()); // Account
				if (user == null)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Tài khoản người chơi không chính xác. Kiểm tra lại.";
					return View();
				}
				if (model.AdminImport_NumberOfGold <= 0)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Số Gold nạp phải lớn hơn 0.";
					return View();
				}

				AppUser currentUser = CurrentUserOnly(); // Người nạp gold

				// Nhật ký Admin nạp Gold không qua hình thức nạp
				TblImExNotInReq tag = new TblImExNotInReq();
				tag.ActionGolds = model.AdminImport_NumberOfGold;
				tag.ActionNote = model.AdminImport_ReasonForImport;
				tag.ActionType = "NAP_GOLD_KL";
				tag.ActionUserID = user.Id;
				tag.ActionUserName = user.UserName;
				tag.ActionUserInGame = user.InGame;
				tag.CreatedDate = DateTime.Now;
				tag.CreatedByUserId = currentUser.Id;
				tag.CreatedByUserName = currentUser.UserName;
				tag.CreatedByInGame = currentUser.InGame;

				// The balance is written through UpdateAsync first, and SaveAction is attempted
				// only when that write succeeds.
				user.MyGolds += tag.ActionGolds;
				if ((await userManager.UpdateAsync(user)).Succeeded && imExNotInReqRepository.SaveAction(tag))
				{
					TempData["type"] = "OK";
					TempData["message"] = string.Format("Đã nạp {0} Gold vào tài khoản {1}.", tag.ActionGolds, user.InGame);
					return View();
				}
				else
				{
					TempData["type"] = "NG";
					TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
					return View();
				}
			}
			else
			{
				return View();
			}
		}

		/// <summary>
		/// Removes gold from a player directly and logs it to TblImExNotInReq as RUT_GOLD_KL with
		/// the admin's reason.
		/// </summary>
		[HttpPost]
		[Authorize(Roles = "SuperAdmins, Admins")]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> ExportGoldByAdmin(ExportGoldByAdminViewModel model)
		{
			if (ModelState.IsValid)
			{
				AppUser user = await userManager.FindByNameAsync(model.AdminExport_Username.Trim()); // Account
				if (user == null)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Tài khoản người chơi không chính xác. Kiểm tra lại.";
					return View();
				}
				if (model.AdminExport_NumberOfGold <= 0)
				{
					TempData["type"] = "NG";
					TempData["message"] = "Số Gold rút phải lớn hơn 0.";
					return View();
				}
				// This check caps the amount at the current balance. With a balance of 30, a
				// request for 50 is rejected, while 30 is allowed and leaves 0.
				if (model.AdminExport_NumberOfGold > user.MyGolds)
				{
					TempData["type"] = "NG";
					TempData["message"] = string.Format("Không thể rút {0} Gold vì tài khoản của {1} hiện chỉ còn {2} Gold.", model.AdminExport_NumberOfGold, user.InGame, user.MyGolds);
					return View();
				}

				AppUser currentUser = CurrentUserOnly(); // Người rút gold

				// Nhật ký Admin rút Gold
				TblImExNotInReq tag = new TblImExNotInReq();
				tag.ActionGolds = model.AdminExport_NumberOfGold;
				tag.ActionNote = model.AdminExport_ReasonForExport;
				tag.ActionType = "RUT_GOLD_KL";
				tag.ActionUserID = user.Id;
				tag.ActionUserName = user.UserName;
				tag.ActionUserInGame = user.InGame;
				tag.CreatedDate = DateTime.Now;
				tag.CreatedByUserId = currentUser.Id;
				tag.CreatedByUserName = currentUser.UserName;
				tag.CreatedByInGame = currentUser.InGame;

				// The subtraction cannot go negative because of the balance check above.
				user.MyGolds -= tag.ActionGolds;
				if ((await userManager.UpdateAsync(user)).Succeeded && imExNotInReqRepository.SaveAction(tag))
				{
					TempData["type"] = "OK";
					TempData["message"] = string.Format("Đã rút {0} Gold từ tài khoản {1}.", tag.ActionGolds, user.InGame);
					return View();
				}
				else
				{
					TempData["type"] = "NG";
					TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
					return View();
				}
			}
			else
			{
				return View();
			}
		}

        #endregion GET - RUT GOLD

        #region QUAN LÝ PHIẾU NẠP GOLD

        /// <summary>
        /// Approves a pending import request. It loads the general record by id, requires status 1,
        /// sets status 2 with the approving admin and time, and credits GeneralGold to the player
        /// who owns the record.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ApproveImportGold(int id)
        {
			TblAccountGeneral general = accGeneralRepository.Generals.FirstOrDefault(g => g.GeneralID == id);
			if (general == null)
			{
				TempData["type"] = "NG";
				TempData["message"] = "Yêu cầu không tồn tại.";
				return RedirectToAction("ImportGoldManagement", "AdminLTE"); //Yêu cầu không tồn tại
			} // Yêu cầu không tồn tại

			// Only status 1 is processed. A repeated post for a record that is already approved or
			// cancelled is turned away here, so the gold is not credited twice.
			if (general.GeneralStatus != 1)
			{
				TempData["type"] = "NG";
				TempData["message"] = "Yêu cầu đã được duyệt hoặc bị hủy.";
				return RedirectToAction("ImportGoldManagement", "AdminLTE"); // Yêu cầu đã được duyệt hoặc bị hủy
			} // Yêu cầu đã được duyệt hoặc bị hủy

			// The player is found by the UserID stored on the record, not by user name.
			AppUser userGeneral = await userManager.FindByIdAsync(general.UserID);

			AppUser currentUser = CurrentUserOnly(); // Người xử lý

            general.GeneralStatus = 2;
            general.UpdatedDate = DateTime.Now;
            general.UpdatedUserID = currentUser.Id;
            general.UpdatedUserInGame = currentUser.InGame;
            general.UpdatedUserName = currentUser.UserName;

            // For example, a request for 200 on a player holding 1,000 leaves 1,200 once
            // UpdateAsync succeeds. SaveGeneral then stores the record with status 2.
            userGeneral.MyGolds += general.GeneralGold;
            if ((await userManager.UpdateAsync(userGeneral)).Succeeded && accGeneralRepository.SaveGeneral(general))
            {
				TempData["type"] = "OK";
				TempData["message"] = string.Format("Đã duyệt yêu cầu và cộng {0} Gold vào tài khoản {1}.", general.GeneralGold, general.UserInGame);
				return RedirectToAction("ImportGoldManagement", "AdminLTE");
			}
            else
            {
				TempData["type"] = "NG";
				TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
				return RedirectToAction("ImportGoldManagement", "AdminLTE");
			}
        }

		#endregion

		#region QUAN LÝ PHIẾU RÚT GOLD

		/// <summary>
		/// Cancels a pending export request. It requires status 1, sets status 3 with a fixed
		/// cancel reason and the acting admin, and adds the request's GeneralGold to the player's
		/// balance.
		/// </summary>
		[HttpPost]
		[Authorize(Roles = "SuperAdmins, Admins")]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> DenyExportGold(int id)
		{
			TblAccountGeneral general = accGeneralRepository.Generals.FirstOrDefault(g => g.GeneralID == id);
			if (general == null)
			{
				TempData["type"] = "NG";
				TempData["message"] = "Yêu cầu không tồn tại.";
				return RedirectToAction("ExportGoldManagement", "AdminLTE"); //Yêu cầu không tồn tại
			} // Yêu cầu không tồn tại

			// The same status-1 guard as in approval, so a repeated cancellation does not add the
			// gold a second time.
			if (general.GeneralStatus != 1)
			{
				TempData["type"] = "NG";
				TempData["message"] = "Yêu cầu đã được duyệt hoặc bị hủy.";
				return RedirectToAction("ExportGoldManagement", "AdminLTE"); // Yêu cầu đã được duyệt hoặc bị hủy
			} // Yêu cầu đã được duyệt hoặc bị hủy

			AppUser userGeneral = await userManager.FindByIdAsync(general.UserID);

			AppUser currentUser = CurrentUserOnly(); // Người xử lý

			general.GeneralStatus = 3;
			general.CancelReason = "Hủy yêu cầu rút Gold";
			general.UpdatedDate = DateTime.Now;
			general.UpdatedUserID = currentUser.Id;
			general.UpdatedUserInGame = currentUser.InGame;
			general.UpdatedUserName = currentUser.UserName;

			// Here the amount is added, not subtracted. For example, cancelling a 300 request for
			// a player holding 100 leaves 400.
			userGeneral.MyGolds += general.GeneralGold;
			if ((await userManager.UpdateAsync(userGeneral)).Succeeded && accGeneralRepository.SaveGeneral(general))
			{
				TempData["type"] = "OK";
				TempData["message"] = string.Format("Đã hủy yêu cầu thành công và cộng lại {0} Gold cho người chơi {1}.", general.GeneralGold, general.UserInGame);
				return RedirectToAction("ExportGoldManagement", "AdminLTE");
			}
			else
			{
				TempData["type"] = "NG";
				TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
				return RedirectToAction("ExportGoldManagement", "AdminLTE");
			}
		}

		#endregion
	}
}
