/*
 * Settles a round as a "TAI" result. It loads the round by id and turns it away if it is missing,
 * or if its status is Rolling, Rolled or Canceled. It then gets past ClaimRoll and pays each
 * unfinished DAT_TAI bet placed inside the round's time window, recording a log and a profit entry
 * for each one. Each unfinished DAT_XIU bet is marked lost and logged. The round is saved as TAI
 * and Rolled only if no TAI bet is left unfinished, and a new round may follow, depending on the
 * REPLAY setting.
 */
namespace CalviVel.Controllers
{
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Identity;
    using System.Security.Claims;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Configuration;
    using Google.Apis.Analytics.v3;
    using Google.Apis.Auth.OAuth2;
    using System.Threading;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.EntityFrameworkCore;
    using Newtonsoft.Json;
    using Microsoft.Extensions.Logging;
    using CalviVel.Models;
    using CalviVel.Models.ViewModels;
        
    public partial class AdminLTEController : Controller
    {
		[Authorize]
		public async Task<IActionResult> ChangeStatus(int id) {
			// First throws if no REPLAY setting exists, so the request fails before the round is
			// read. The value is trimmed and lower-cased, so " YES " later matches "yes".
			var timo=settingRepository.Settings.First(s=>s.SettingCode.Equals("REPLAY")).SettingContent.Trim().ToLower();
			TblRoll roll = rollRepository.Rolls.FirstOrDefault(r=>r.RollID==id);
			if (roll==null){
				TempData["type"]="NG";
				TempData["message"]="Vòng roll không tồn tại.";
				return RedirectToAction("RollingControl","AdminLTE");   
			}
			if (roll.RollStatus==(int)OldClockStatus.Rolling){
				TempData["type"]="NG";
				TempData["message"]="Đang rolling nên không thực hiện được.";
				return RedirectToAction("RollingControl","AdminLTE");   
			}
			if (roll.RollStatus==(int)OldClockStatus.Rolled){
				TempData["type"]="NG";
				TempData["message"]="Vòng roll này đã hoàn thành.";
				return RedirectToAction("RollingControl","AdminLTE");   
			}
            if (roll.RollStatus==(int)OldClockStatus.Canceled){
				TempData["type"]="NG";
				TempData["message"]="Vòng roll này đã bị hủy.";
				return RedirectToAction("RollingControl","AdminLTE");   
			}
			// If ClaimRoll returns false, the request stops here with the same message as an
			// already finished round, and no bets are touched.
			if (!ClaimRoll(roll,(int)OldClockStatus.Rolled)){
				TempData["type"]="NG";
				TempData["message"]="Vòng roll này đã hoàn thành.";
				return RedirectToAction("RollingControl","AdminLTE");   
			}
			AppUser curUser=CurrentUserOnly();
			IEnumerable<TblGoldTransaction> tranByrollId = tranRepository.Transactions.Where(t=>t.RollID==roll.RollID);
			// Both bet queries are deferred. Only bets created between Started_Time and
			// Finished_Time inclusive, with IsFinished false, are settled. Bets are processed
			// oldest first.
			var lsTranForTai = tranByrollId.Where((t) => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_TAI") && t.IsFinished == false).OrderBy(t => t.CreatedDate);
			var lsTranForXiu = tranByrollId.Where((t) => t.CreatedDate >= roll.Started_Time && t.CreatedDate <= roll.Finished_Time && t.TransactionType.Equals("DAT_XIU") && t.IsFinished == false).OrderBy(t => t.CreatedDate);

			List<AspNetRolesExtend> ListRoleEx = null;
			double valurPercent = 0;

			AppUser userXiu = null, userTai = null;
			long UserOldGold = 0;
			int goldGetChange = 0;
			int profit = 0;

			IdentityResult resultxiu = null, resulttai = null;

			TblLogTransactions logT = null;

			TblAccountProfit profitTai = null;

			foreach (TblGoldTransaction TG in lsTranForTai)
			{
				ListRoleEx = await GetRoleExtendByUser(TG.UserID);
				// A bet whose user has no role extension rows is skipped and keeps IsFinished
				// false. The Any() check after the loops then sends the request down the release
				// path.
				if (ListRoleEx.Count > 0 && !TG.IsFinished)
				{
					// Only the first role row's PercentReturn is used.
					valurPercent = ListRoleEx[0].PercentReturn;
					userTai = await userManager.FindByIdAsync(TG.UserID);
					UserOldGold = userTai.MyGolds;

					//Tính theo %
					goldGetChange = (int)Math.Truncate(TG.TransactionGold * (2 - (valurPercent / 100)));

					userTai.MyGolds = userTai.MyGolds + goldGetChange;

					// The bet is marked finished and the profit is recorded only when the balance
					// update succeeds. A failed update leaves the bet unfinished so a later run
					// can retry it.
					resulttai = await userManager.UpdateAsync(userTai);
					if (resulttai.Succeeded)
					{
						logT = new TblLogTransactions();
						logT.UserID = userTai.Id;
                        logT.UserName = userTai.UserName;
                        logT.UserInGame = userTai.InGame;
                        logT.UserEmail = userTai.Email;
						logT.PlayType = TG.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";

						logT.ResultType = "Thắng";
						logT.GoldPlay = TG.TransactionGold;
						logT.GoldGet = goldGetChange;

						// GoldAfterPlay holds the balance before the payout, and GoldAfterGet
						// holds the balance after it.
						logT.GoldAfterPlay = UserOldGold;
						logT.GoldAfterGet = userTai.MyGolds;

						logT.RollID = roll.RollID;
						logT.RollStartedTime = roll.Started_Time;
						logT.RollFinishedTime = roll.Finished_Time;

						logT.CreatedTime = DateTime.Now;
						logT.PlayedTime = TG.CreatedDate;
						logT.GotTime = DateTime.Now;

						logT.Remark = string.Format("[TÀI] - Đã thắng và nhận về {0} Gold từ Roll {1}", goldGetChange, roll.RollID);

						logTranRepository.SaveLog(logT);

                    TG.IsWIN = true;
                    TG.IsFinished = true;

                    TG.UpdatedDate = DateTime.Now;
                    TG.UpdatedUser = curUser.Id;
                    tranRepository.SaveTransaction(TG);

                    // Profit is the part of the doubled stake that was kept. In the example above,
                    // 2000 − 1950 = 50.
                    profit = 2 * TG.TransactionGold - goldGetChange;

                    profitTai = new Models.TblAccountProfit();
                    profitTai.ProfitGold = profit;
                    profitTai.ProfitType = "DAT_TAI";
                    profitTai.UserID = TG.UserID;
                    profitTai.UserName = TG.UserName;
                    profitTai.UserInGame = TG.UserInGame;
                    profitTai.UserEmail = TG.UserEmail;
                    profitTai.RollID = TG.RollID;
                    profitTai.CreatedDate = DateTime.Now;
                    profitTai.UpdatedDate = DateTime.Now;

                    accProfitRepository.SaveProfit(profitTai);
					}
					else
					{
						// This only restores the in-memory object after a failed update. Nothing
						// else is saved for this bet.
						userTai.MyGolds = UserOldGold;
					}
                }
			}
			foreach (TblGoldTransaction TG in lsTranForXiu)
			{
				TG.IsWIN = false;
				TG.IsFinished = true;

				TG.UpdatedDate = DateTime.Now;
				TG.UpdatedUser = curUser.Id;
				// For a losing bet the order is reversed: the bet is saved first. GoldLost is
				// raised only if that save returns true. MyGolds is not changed, so both balance
				// fields in the log are equal.
				if (tranRepository.SaveTransaction(TG))
				{
					userXiu = await userManager.FindByIdAsync(TG.UserID);

					userXiu.GoldLost = userXiu.GoldLost + TG.TransactionGold;

					resultxiu = await userManager.UpdateAsync(userXiu);
					if (resultxiu.Succeeded)
					{
						logT = new TblLogTransactions();
						logT.UserID = userXiu.Id;
                        logT.UserName = userXiu.UserName;
                        logT.UserInGame = userXiu.InGame;
                        logT.UserEmail = userXiu.Email;
						logT.PlayType = TG.TransactionType == "DAT_TAI" ? "Tài" : "Xỉu";

						logT.ResultType = "Thua";
						logT.GoldPlay = TG.TransactionGold;
						logT.GoldGet = 0;

						logT.GoldAfterPlay = userXiu.MyGolds;
						logT.GoldAfterGet = userXiu.MyGolds;

						logT.RollID = roll.RollID;
						logT.RollStartedTime = roll.Started_Time;
						logT.RollFinishedTime = roll.Finished_Time;

						logT.CreatedTime = DateTime.Now;
						logT.PlayedTime = TG.CreatedDate;
						logT.GotTime = DateTime.Now;

						logT.Remark = string.Format("[TÀI] - Đã thua {0} Gold từ Roll {1}", TG.TransactionGold, roll.RollID);

						logTranRepository.SaveLog(logT);
					}
				}
			}
			// Any() enumerates the TAI query again, checking for bets that still match the
			// unfinished filter. In that case ReleaseRoll is called and the round's status is not
			// set to Rolled.
			if (lsTranForTai.Any())
			{
				ReleaseRoll(roll);
				TempData["type"] = "NG";
				TempData["message"] = "Chưa cộng được Gold cho mọi người thắng. Vòng roll vẫn chốt kèo, hãy kết thúc lại.";
				return RedirectToAction("RollingControl","AdminLTE");
			}
			// The result is saved before the status change, with a three-second blocking pause
			// between the two saves.
			roll.TAI_XIU = "TAI";
			rollRepository.SaveRoll(roll);
			Thread.Sleep(3000);
			roll.RollStatus = (int)OldClockStatus.Rolled;
			roll.UpdatedDate = DateTime.Now;
			roll.UpdatedUser = curUser.Id;
			roll.UpdatedUserName = curUser.UserName;
			rollRepository.SaveRoll(roll);
			// When REPLAY is "yes", CreateNewRoll runs and no success message is set in TempData.
			if (timo.Equals("yes"))
			{
				CreateNewRoll();
			}
			else
			{
				TempData["type"] = "OK";
				TempData["message"] = "Đã kết thúc vòng roll.";
			}
			return RedirectToAction("RollingControl","AdminLTE");   
		}
	}
}
