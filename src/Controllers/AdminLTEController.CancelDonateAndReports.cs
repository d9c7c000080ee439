/*
 * Handles admin actions over Generals records and player gold. CancelDonate takes a record in
 * status 1, moves it to status 3, stamps the acting admin on it and credits its GeneralGold back
 * to the owning user, then redirects to DonateManagement with the outcome in TempData.
 * GeneralReport and CenterManagement both sum status-2 NAP_GOLD and RUT_GOLD amounts and the
 * MyGolds of users holding any Vip0 to Vip5 role. GeneralReport gives site-wide totals, and
 * CenterManagement repeats the sums for each game server, matching records to servers through the
 * owning user's GameServerID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.VisualBasic;
using Microsoft.AspNetCore.Routing.Constraints;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Primitives;
using CalviVel.Models.ViewModels;
using Microsoft.EntityFrameworkCore;
using CalviVel.Models.ViewModels.Admin;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        #region FRONT
        #region DONATE
        /// <summary>
        /// Requires one of the two admin roles and an antiforgery token. Every branch ends in a
        /// redirect, with TempData "type" set to OK or NG so the page knows which outcome the
        /// message describes.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CancelDonate(int id)
        {
            var general = accGeneralRepository.Generals.FirstOrDefault(g => g.GeneralID == id);
            if (general == null)
            {
                // Return
                TempData["type"] = "NG";
                TempData["message"] = "Yêu cầu không tồn tại.";
                return RedirectToAction("DonateManagement", "AdminLTE");
            }
            // Only status 1 can be cancelled, so a repeated post for the same id lands here
            // instead of refunding the gold a second time.
            if (general.GeneralStatus != 1)
            {
                // Return
                TempData["type"] = "NG";
                TempData["message"] = "Yêu cầu đã được duyệt hoặc bị hủy.";
                return RedirectToAction("DonateManagement", "AdminLTE");
            }
            else
            {
                // Get AppUser
                var player = await userManager.FindByIdAsync(general.UserID);
                var admin = CurrentUserOnly();

                // These changes are made in memory first, and nothing is persisted until the
                // combined check below.
                general.GeneralStatus = 3;
                general.CancelReason = "Hủy yêu cầu Donate";
                general.UpdatedDate = DateTime.Now;
                general.UpdatedUserID = admin.Id;
                general.UpdatedUserInGame = admin.InGame;
                general.UpdatedUserName = admin.UserName;
                // Refund example: a record with GeneralGold 500 and a player holding 1,200 leaves
                // the player at 1,700 once the update goes through.
                player.MyGolds += general.GeneralGold;
                // Because && short-circuits, SaveGeneral runs only if the user update reported
                // success. Either call returning false sends the NG message.
                if ((await userManager.UpdateAsync(player)).Succeeded && accGeneralRepository.SaveGeneral(general))
                {
                    //return ok
                    TempData["type"] = "OK";
                    TempData["message"] = string.Format("Đã hủy yêu cầu Donate và cộng lại {0} Gold cho người chơi {1}", general.GeneralGold, general.UserInGame);
                    return RedirectToAction("DonateManagement", "AdminLTE");
                }
                else
                {
                    // Transaction failed
                    //return fail
                    TempData["type"] = "NG";
                    TempData["message"] = "Có lỗi xảy ra trong quá trình xử lý. Liên lạc quản trị viên.";
                    return RedirectToAction("DonateManagement", "AdminLTE");
                }
            }

        }
        public async Task<IActionResult> GeneralReport()
        {
            // Both queries stay deferred, so the sums below and the view's enumeration of Imports
            // and Exports each evaluate them again.
            var imports = accGeneralRepository.Generals.Where(p => p.GeneralType.Equals("NAP_GOLD") && p.GeneralStatus == 2).OrderByDescending(p => p.CreatedDate);
            var exports = accGeneralRepository.Generals.Where(p => p.GeneralType.Equals("RUT_GOLD") && p.GeneralStatus == 2).OrderByDescending(p => p.CreatedDate);

            // The sums are taken as long, and an empty set gives 0.
            long Total_Import = imports.Sum(p => p.GeneralGold);
            long Total_Export = exports.Sum(p => p.GeneralGold);
            long Total_Have = 0;

            // Only users with at least one of the six Vip roles count. A user with Vip2 and 300
            // MyGolds adds 300, while a user with no Vip role adds nothing whatever their balance.
            foreach(var user in userManager.Users.ToList())
            {
                var _userRoles = await userManager.GetRolesAsync(user);
                var userRoles = new List<String>(_userRoles);
                if (userRoles.Contains("Vip5") || userRoles.Contains("Vip4") || userRoles.Contains("Vip3") || userRoles.Contains("Vip2") || userRoles.Contains("Vip1") || userRoles.Contains("Vip0"))
                {
                    Total_Have += user.MyGolds;
                }
            }

            

            var viewModel = new GeneralViewModel
            {
                Total_Have = Total_Have,
                Total_Import = Total_Import,
                Total_Export = Total_Export,
                Imports = imports,
                Exports = exports
            };
            return View(viewModel);
        }
        #endregion

        #region CenterManagement
        public async Task<IActionResult> CenterManagement()
        {
            var gameServers = gameServerRepository.GameServers.ToList();
            // Each server pass enumerates these queries again and looks up every record's owner. A
            // record therefore counts toward the server its user is assigned to when the report
            // runs.
            var Generals_NAP = accGeneralRepository.Generals.Where(g => g.GeneralType.Equals("NAP_GOLD") && g.GeneralStatus == 2);
            var Generals_RUT = accGeneralRepository.Generals.Where(g => g.GeneralType.Equals("RUT_GOLD") && g.GeneralStatus == 2);

            List<ServerGoldViewModel> viewModel = new List<ServerGoldViewModel>();

            long Total_Import, Total_Export, Total_Hold;
            foreach (var gs in gameServers)
            {
                // The totals are reset at the start of each server pass, so each view model row
                // holds only that server's sums.
                Total_Import = 0;
                Total_Export = 0;
                Total_Hold = 0;
                //Find Import
                foreach (var gen in Generals_NAP)
                {
                    var player = await userManager.FindByIdAsync(gen.UserID);
                    if (player.GameServerID == gs.ID)
                    {
                        Total_Import += gen.GeneralGold;
                    }                       
                }
                //Find Export
                foreach (var gen in Generals_RUT)
                {
                    var player = await userManager.FindByIdAsync(gen.UserID);
                    if (player.GameServerID == gs.ID)
                    {
                        Total_Export += gen.GeneralGold;
                    }
                }
                //Find Have
                List<String> userRoles;
                IList<String> _userRoles;
                foreach (var user in userManager.Users.ToList())
                {
                    // Users on other servers are skipped before the role lookup, which avoids a
                    // role query for them.
                    if (user.GameServerID != gs.ID) continue;
                    _userRoles = await userManager.GetRolesAsync(user);
                    userRoles = new List<String>(_userRoles);
                    if (userRoles.Contains("Vip5") || userRoles.Contains("Vip4") || userRoles.Contains("Vip3") || userRoles.Contains("Vip2") || userRoles.Contains("Vip1") || userRoles.Contains("Vip0"))
                    {
                        Total_Hold += user.MyGolds;
                    }
                }
                // Adds one row per game server, in the order the repository returned them. A
                // server with no matching records or users still gets a row, with all three totals
                // at zero.
                viewModel.Add(new ServerGoldViewModel
                {
                    GameServers = gs,
                    Total_Import = Total_Import,
                    Total_Export = Total_Export,
                    Total_Hold = Total_Hold
                });
         
            }
            return View(viewModel);
        }
        #endregion
        #endregion
    }
}
