/*
 * Settles a locked dice-style roll with "XIU" as the result and creates user accounts. OpenRoll
 * loads the roll and its unfinished bets, then handles each XIU bet. Each one pays the user a
 * stake-based amount reduced by their group's return percent, records a log and a profit row, and
 * marks the bet won. Each TAI bet is marked lost and its stake is added to the user's GoldLost.
 * The roll is closed only when no XIU bet is left unfinished, and then a new roll opens or the
 * clock stops. CreateAccount creates an Identity user, fills profile defaults and assigns a role.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using CalviVel.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Security.Claims;
using System.Linq;
using Microsoft.AspNetCore.Http;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Authentication;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Controllers
{
	public partial class AdminLTEController : Controller
	{
		#region User Management
		public async Task<IActionResult> OpenRoll(FinishNhenData fdata)
		{
			// The "CLC" clock row is read first because its HAVE_REPLAY flag decides, at the end,
			// whether a new roll follows this one.
			TblClock oldclock = clockRepository.Clocks.First(c => c.CLOCK_CODE.Equals("CLC"));
			var roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == fdata.Rollid);
			if (roll == null)
			{
				return Json(new { Status = "NG", Message = "Vòng roll không tồn tại." });
			}

			// Settlement goes ahead only for a roll in the CHOTKEO status, and ClaimRoll must also
			// return true. Otherwise nothing is touched.
			if (roll.RollStatus != (int)ROLLSTATUS.CHOTKEO || !ClaimRoll(roll, (int)OldClockStatus.Rolled))
			{
				return Json(new { Status = "NG", Message = "Không có vòng roll nào đã chốt kèo." });
			}

			var admin = CurrentUserOnly();

			var alltransactions_of_roll = tranRepository.Transactions.Where(t => t.RollID == roll.RollID).ToList();

			// These are deferred LINQ queries over the loaded list, so the IsFinished filter is
			// checked again each time they are enumerated. Bets are settled oldest first.
			var tai_transactions = alltransactions_of_roll.Where(t => t.TransactionType == "DAT_TAI" && !t.IsFinished).OrderBy(t => t.CreatedDate);
			var xiu_transactions = alltransactions_of_roll.Where(t => t.TransactionType == "DAT_XIU" && !t.IsFinished).OrderBy(t => t.CreatedDate);


			#region XIU WIN

			var ttgroups = new List<AspNetRolesExtend>();
			var percentReturn = 0.0;
			var user = default(AppUser);
			var ouser = default(AppUser);
			var oldMyGolds = 0L;
			var newGetGolds = 0;
			var sresult = default(IdentityResult);
			var log = default(TblLogTransactions);
			var profit = default(TblAccountProfit);
			var ckm = new List<CkReturnData>();
			
			foreach (var transaction in xiu_transactions)
			{
				ttgroups = await GetRoleExtendByUser(transaction.UserID);
				// A user with no extended role group is skipped. Their bet stays unfinished, which
				// later keeps the roll open.
				if (ttgroups.Count > 0 && !transaction.IsFinished)
				{
					percentReturn = ttgroups[0].PercentReturn;

					user = await userManager.FindByIdAsync(transaction.UserID);
					oldMyGolds = user.MyGolds;
					// Payout is twice the stake minus the group's percent of the stake, truncated.
					// For example, a stake of 1000 with PercentReturn 25 gives 1000 × 1.75 = 1750,
					// so the profit row records 2000 − 1750 = 250.
					newGetGolds = (int)(Math.Truncate(transaction.TransactionGold * (2.0 - (percentReturn / 100.0))));
					user.MyGolds += newGetGolds;

					sresult = await userManager.UpdateAsync(user);
					if (sresult.Succeeded)
					{
						ckm.Add(new CkReturnData
						{
							Usernameclient = user.UserName,
							Msg = string.Format("Bạn đã được cộng {0} Gold từ Roll {1}", newGetGolds, fdata.Rollid),
							Cmygolds = user.MyGolds,
							Rollid = transaction.RollID,
							Ntype = "win"
						});

						log = new TblLogTransactions();
						log.UserID = user.Id;
						log.UserName = user.UserName;
						log.UserInGame = user.InGame;
						log.UserEmail = user.Email;
						log.PlayType = transaction.TransactionType == "DAT_TAI" ? "Tài": "Xỉu";
						log.ResultType = "Thắng";
						log.GoldPlay = transaction.TransactionGold;
						log.GoldGet = newGetGolds;
						// GoldAfterPlay holds the balance before the payout, and GoldAfterGet
						// holds it after.
						log.GoldAfterPlay = oldMyGolds;
						log.GoldAfterGet = user.MyGolds;
						log.RollID = roll.RollID;
						log.RollStartedTime = roll.Started_Time;
						log.RollFinishedTime = roll.Finished_Time;
						log.CreatedTime = DateTime.Now;
						log.PlayedTime = transaction.CreatedDate;
						log.GotTime = DateTime.Now;
						log.Remark = string.Format("[XỈU] - Đã thắng và nhận về {0} Gold từ Roll {1}", newGetGolds, roll.RollID);
						
						logTranRepository.SaveLog(log);
					
					// The bet is marked won and finished only after the user's balance update
					// succeeds. That ordering is what lets the pending-XIU check below detect
					// failed payouts.
					transaction.IsWIN = true;
					transaction.IsFinished = true;
					transaction.UpdatedDate = DateTime.Now;
					transaction.UpdatedUser = admin.Id;

					tranRepository.SaveTransaction(transaction);

					profit = new TblAccountProfit();
					profit.ProfitGold = (2 *  transaction.TransactionGold) - newGetGolds; // chỗ này nó bị trừ 2 lần vàng lần 1 trừ khi mình roll và lần 2 là đây nhưng do nó trừ trước ko được cộng lại nên mới tính là nhân đôi
					profit.ProfitType = "DAT_XIU";
					profit.UserID = transaction.UserID;
					profit.UserName = transaction.UserName;
					profit.UserInGame = transaction.UserInGame;
					profit.UserEmail = transaction.UserEmail;
					profit.RollID = transaction.RollID;
					profit.CreatedDate = DateTime.Now;
					profit.UpdatedDate = DateTime.Now;

					accProfitRepository.SaveProfit(profit);
					}
					else
					{
						// A failed update leaves the bet unfinished. The in-memory balance is put
						// back so the entity does not carry the unsaved payout.
						user.MyGolds = oldMyGolds;
					}
				}
			}

			#endregion

			#region TAI LOSS

			// A losing bet pays nothing, so MyGolds is left as is. The stake is only added to the
			// user's GoldLost running total.
			foreach (var transaction in tai_transactions)
			{
				transaction.IsWIN = false;
				transaction.IsFinished = true;
				transaction.UpdatedDate = DateTime.Now;
				transaction.UpdatedUser = admin.Id;
				// The user is updated and the loss logged only when the transaction save reports
				// success.
				if (tranRepository.SaveTransaction(transaction))
				{
					ouser = await userManager.FindByIdAsync(transaction.UserID);
					ouser.GoldLost += transaction.TransactionGold;
					sresult = await userManager.UpdateAsync(ouser);
					if (sresult.Succeeded)
					{
						// Zero-stake bets get no client notification, but they are still logged.
						if (transaction.TransactionGold != 0)
						{
							ckm.Add(new CkReturnData
							{
								Usernameclient = ouser.UserName,
								Msg = "Chúc bạn may mắn lần sau.",
								Cmygolds = ouser.MyGolds,
								Rollid = transaction.RollID,
								Ntype = "loss"
							});
						}
						


						log = new TblLogTransactions();
						log.UserID = ouser.Id;
						log.UserName = ouser.UserName;
						log.UserInGame = ouser.InGame;
						log.UserEmail = ouser.Email;
						log.PlayType = transaction.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";
						log.ResultType = "Thua";
						log.GoldPlay = transaction.TransactionGold;
						log.GoldGet = 0;
						log.GoldAfterPlay = ouser.MyGolds;
						log.GoldAfterGet = ouser.MyGolds;
						log.RollID = roll.RollID;
						log.RollStartedTime = roll.Started_Time;
						log.RollFinishedTime = roll.Finished_Time;
						log.CreatedTime = DateTime.Now;
						log.PlayedTime = transaction.CreatedDate;
						log.GotTime = DateTime.Now;
						log.Remark = string.Format("[XỈU] - Đã thua {0} Gold từ Roll {1}", transaction.TransactionGold, roll.RollID);

						logTranRepository.SaveLog(log);
					}
				}
			}
			#endregion

			// This enumerates the query again, so it now yields only XIU bets still unfinished
			// after the loop, such as skipped users or failed updates. In that case the roll is
			// released and left locked so settlement can be run again. Bets already paid are
			// finished and will not be paid twice.
			if (xiu_transactions.Any())
			{
				ReleaseRoll(roll);
				return Json(new { Status = "NG", Message = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại." });
			}

			roll.TAI_XIU = "XIU";
			// The stored status switches to OldClockStatus.Rolled, which is no longer CHOTKEO. A
			// repeat call for this roll is therefore refused at the status check.
			roll.RollStatus = (int)OldClockStatus.Rolled;
			roll.RS_IMG = @"\User\linhvat\linhvat_nhen1.png";
			roll.UpdatedDate = DateTime.Now;
			roll.UpdatedUser = admin.Id;
			roll.UpdatedUserName = admin.UserName;
			rollRepository.SaveRoll(roll);

			// newroll in the response is the new roll's ID when replay is on, and otherwise the
			// settled roll's own ID.
			int newrid = roll.RollID;
			string repeatRoll = oldclock.HAVE_REPLAY ? "yes" : "no";
			if (oldclock.HAVE_REPLAY)
			{
				newrid = CreateNewRoll();
			}
			else
			{
				UpdateClockStopped();
			}

			// dataCkm carries one entry per paid winner and per nonzero loser, for the client to
			// notify those users.
			return Json(new { Status = "OK", Message = "Đã kết thúc vòng roll.", dataCkm = ckm, havereplay = repeatRoll, newroll = newrid });
		}

		/// <summary>
		/// Creates the user with the submitted name, email and password, then loads it by name to
		/// fill profile defaults and assign a role. It redirects to UserManager on success, and
		/// otherwise re-renders the form.
		/// </summary>
		public async Task<IActionResult> CreateAccount(CreateUserModel model)
		{
			if (ModelState.IsValid)
			{
				AppUser user = new AppUser();
				user.UserName = model.Name;
				user.Email = model.Email;
				IdentityResult result = await userManager.CreateAsync(user, model.Password);
				if (result.Succeeded)
				{
					var createdUser = await userManager.FindByNameAsync(model.Name);
					createdUser.FullName = model.FullName;
					createdUser.Avatar = @"\User\profile\noavatar.png";
					// This assignment overrides the one above, so a null FullName becomes the
					// placeholder display name.
					createdUser.FullName = model.FullName ?? "[Tên hiển thị]";
					createdUser.DateOfBirth = new DateTime(1999, 1, 1);
					createdUser.JoinedDate = DateTime.Now;
					// New accounts start with zero gold, zero GoldLost and zero EXP.
					createdUser.LastAccessTime = new DateTime(1900, 1, 1, 0, 0, 0);
					createdUser.Location = "";
					createdUser.City = "";
					createdUser.JobTitle = "";
					createdUser.Qualifications = "";
					createdUser.Education = "";
					createdUser.Skills = "";
					createdUser.Experience = "";
					createdUser.Notes = "";
					createdUser.GameServerID = model.GameServerID;
					createdUser.GameServerName = gameServerRepository.GameServers.FirstOrDefault(s => s.ID == model.GameServerID).ServerName;
					createdUser.InGame = model.InGame;
					createdUser.MyGolds = 0;
					createdUser.TitleColor = "#000000";
					createdUser.GoldLost = 0;
					createdUser.EXP_Per = 0;
					createdUser.EXP_Title = "";
					await userManager.UpdateAsync(createdUser);
					// A RoleID that matches no role falls back to the role named by the trimmed
					// DEFAULT_GROUP setting.
					IdentityRole ir = await roleManager.FindByIdAsync(model.RoleID);
					if (ir != null)
					{
						await userManager.AddToRoleAsync(createdUser,
							ir.Name);
					}
					else
					{
						var defaultGroup = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
						await userManager.AddToRoleAsync(createdUser,
							defaultGroup);
					}
					TempData["type"] = "OK";
					TempData["message"] = string.Format("Tài khoản {0} đã được tạo thành công.", model.Name);
					return RedirectToAction("UserManager");
				}
				else
				{
					// Identity errors are added under the empty key, so they show as model-level
					// errors on the re-rendered form.
					foreach (IdentityError error in result.Errors)
					{
						ModelState.AddModelError("", error.Description);
					}
				}

			}
			return View(model);
		}
		#endregion
	}
}
