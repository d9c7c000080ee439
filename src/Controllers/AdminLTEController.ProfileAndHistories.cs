/*
 * Admin-panel actions for the signed-in account and for transaction histories. StatMoneyTopUp sums
 * a gold figure over users picked from a user-role join. AccountInfo, Profile and UpdateProfile
 * read or edit the current user. UpdateProfile also stores an uploaded avatar under a per-user
 * folder in wwwroot and removes the replaced file. ChangePassword checks the old password, stores
 * a new hash and signs the user out. The two History actions return JSON for a date range to staff
 * roles only.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using CalviVel.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Authorization;
using CalviVel.Models.ViewModels;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {

        public async Task<IActionResult> StatMoneyTopUp()
        {
            var _AppUser = CurrentUserOnly();
            // Every user-role link is materialized with its user and role so GetListUserInRoles
            // can filter the list in memory against the current user.
            var lstAppUserRoleJoin = _db.UserRoles.Include(p => p.User).Include(p => p.Role).Join(_db.Roles, u => u.RoleId, r => r.Id,
            (u, r) => new AppUserRoles()
            {
                UserId = u.UserId,
                RoleId = u.RoleId,
                Role = r,
                User = u.User
            }).ToList();
            var query = GetListUserInRoles(_AppUser, lstAppUserRoleJoin);
            // The sum covers only the users kept by GetListUserInRoles; an empty result gives 0.
            ViewData["TotalGold"] = query.Sum(p => p.User.GoldLost);
            return PartialView("../PartialView/PS_StatMoney");
        }

        public async Task<IActionResult> AccountInfo()
        {
            // The lookup uses the authenticated name rather than CurrentUser; an unknown name
            // sends the caller back to the dashboard.
            var _AppUser = await userManager.FindByNameAsync(User.Identity.Name);
            if (_AppUser == null)
            {
                return RedirectToAction("Index", "AdminLTE");
            }
            return View(_AppUser);
        }

        public async Task<IActionResult> UpdateProfile(string fullName, string email, DateTime dateOfBirth, int gameServerID, string gameServerName, string inGame, string titleColor, IFormFile file)
        {
            if (ModelState.IsValid)
            {
                var _AppUser = await CurrentUser;
                _AppUser.FullName = fullName;
                _AppUser.Email = email;
                _AppUser.DateOfBirth = dateOfBirth;
                _AppUser.GameServerID = gameServerID;
                _AppUser.GameServerName = gameServerName;
                // Only admin roles may change InGame; for anyone else the posted value is ignored.
                if (User.IsInRole("SuperAdmins") || User.IsInRole("Admins"))
                {
                    _AppUser.InGame = inGame;
                }
                // A missing or empty colour falls back to black.
                if (titleColor == null || titleColor.ToString().Equals(""))
                {
                    _AppUser.TitleColor = "#000000";
                }
                else
                {
                    _AppUser.TitleColor = titleColor;
                }
                // This default path uses backslashes, while uploaded avatars get forward-slash
                // paths, so the equality checks below only match this exact string.
                string noAvatar = "\\User\\profile\\noavatar.png";
                if (file == null || file.Length == 0)
                {
                    // With no upload, an existing avatar is kept; only an empty one gets the
                    // default.
                    if (_AppUser.Avatar == null || _AppUser.Avatar.Equals(""))
                    {
                        _AppUser.Avatar = noAvatar;
                    }
                }
                else if (IsValidAvatarFile(file))
                {
                    string oldAvatar = _AppUser.Avatar;
                    string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot/User/profile/" + _AppUser.Id + "/");
                    if (!Directory.Exists(folder))
                    {
                        try
                        {
                            Directory.CreateDirectory(folder);
                        }
                        catch (Exception ex)
                        {
                            ModelState.AddModelError("", ex.Message);
                        }
                    }
                    if (Directory.Exists(folder))
                    {
                        // The name is a timestamp prefix plus the client file name, e.g.
                        // "yyyyMMddHHmmss_a.png", so repeated uploads of a.png do not overwrite
                        // each other.
                        string filePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot/User/profile/" + _AppUser.Id + "/", DateTime.Now.ToString("yyyyMMddHHmmss_") + Path.GetFileName(file.FileName));
                        using (var stream = new FileStream(filePath, FileMode.Create))
                        {
                            await file.CopyToAsync(stream);
                            // Keeping the text from "/User/profile" onward turns the disk path
                            // into a path relative to wwwroot, which is later rebuilt as "wwwroot"
                            // + Avatar for deletion.
                            _AppUser.Avatar = filePath.Substring(filePath.IndexOf("/User/profile"));
                            // The old file is deleted only after the new one is written, and never
                            // when it is the shared default image.
                            if (oldAvatar != null && !oldAvatar.Equals("") && !oldAvatar.Equals(noAvatar))
                            {
                                string oldPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + oldAvatar);
                                try
                                {
                                    System.IO.File.Delete(oldPath);
                                }
                                catch (Exception ex)
                                {
                                    ModelState.AddModelError("", ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Failed uploads and other errors land in ModelState, but the remaining
                    // profile fields are still saved by UpdateAsync below.
                    ModelState.AddModelError("", "Image extension of size invalid.");
                }
                await userManager.UpdateAsync(_AppUser);
            }
            return View(await CurrentUser);
        }

        public async Task<IActionResult> ChangePassword(ChangePassViewModel model)
        {
            if (ModelState.IsValid)
            {
                var _AppUser = CurrentUserOnly();
                // Confirmation is checked first; two empty entries match and fall through to the
                // empty check, which returns the view unchanged.
                if (model.NewPassword1 != model.NewPassword2)
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Xác nhận mật khẩu mới không khớp.";
                    return View();
                }
                IdentityResult result = null;
                if (!string.IsNullOrEmpty(model.NewPassword1))
                {
                    // A null old password is tested as an empty string.
                    if (!await userManager.CheckPasswordAsync(_AppUser, model.OldPass ?? string.Empty))
                    {
                        TempData["type"] = "NG";
                        TempData["message"] = "Mật khẩu cũ không đúng.";
                        return View();
                    }
                    result = await passwordValidator.ValidateAsync(userManager, _AppUser, model.NewPassword1);
                    if (result.Succeeded)
                    {
                        // Setting the hash only changes the object. UpdateSecurityStampAsync
                        // writes the user, including the hash, and invalidates existing cookies
                        // before the sign-out.
                        _AppUser.PasswordHash = passwordHasher.HashPassword(_AppUser, model.NewPassword1);
                        await userManager.UpdateSecurityStampAsync(_AppUser);
                        await signInManager.SignOutAsync();
                        return RedirectToAction("Index", "AdminLTE");
                    }
                    TempData["type"] = "NG";
                    TempData["message"] = "Mật khẩu không hợp lệ.";
                    return View();
                }
            }
            return View();
        }

        public async Task<IActionResult> Profile()
        {
            var _AppUser = await CurrentUser;
            return View(_AppUser);
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins,Admins,Developers,CSKH")]
        public async Task<IActionResult> HistoryExchangeGold(DateTime createDatebyDate, DateTime toCreateDateDate, string username, int minGold, int maxGold, int pageSize = 30, int pageIndex = 0, int choose = 0)
        {
            // Both date bounds are inclusive, an empty username matches everyone, and a zero
            // minGold or maxGold turns that bound off. OrderBy then Reverse yields newest first.
            var _query = _db.TblGoldTransactions.Where(p => p.CreatedDate >= createDatebyDate && p.CreatedDate <= toCreateDateDate
                && (string.IsNullOrEmpty(username) || p.UserName == username)
                && (minGold == 0 || p.TransactionGold >= minGold) && (maxGold == 0 || p.TransactionGold <= maxGold)).OrderBy(p => p.CreatedDate).Reverse();

            return Json(new
            {
                TotalRecord = _query.Count(),
                ListTransaction = _query.Skip(pageIndex * pageSize).Take(pageSize).ToList(),
                TotalGold = _query.Sum(p => p.TransactionGold),
                TotalTransactionGoldIn = _query.Where(p => p.TransactionGold < 0).Sum(p => p.TransactionGold),
                TotalTransactionGoldOut = _query.Where(p => p.TransactionGold >= 0).Sum(p => p.TransactionGold)
            });
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins,Admins,Developers,CSKH")]
        public async Task<IActionResult> HistoryDonateTcoin(DateTime createDatebyDate, DateTime toCreateDateDate)
        {
            // Same inclusive range and newest-first order, but every matching row is returned
            // without paging.
            var _query = _db.PlayDonateData.Where(p => p.TransDateTime >= createDatebyDate && p.TransDateTime <= toCreateDateDate).OrderBy(p => p.TransDateTime).Reverse();

            return Json(new
            {
                TotalRecord = _query.Count(),
                ListTransaction = _query.ToList()
            });
        }
    }
}
