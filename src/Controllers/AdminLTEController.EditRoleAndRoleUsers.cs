/*
 * Lets an admin edit a role's extension record and change which users belong to a role. The GET
 * EditRole loads the extension for a role id, or builds an unsaved one carrying the role's name.
 * The POST checks that the role exists, then creates or updates the extension from the form values
 * and recounts its users. It can also store an uploaded image under the web root and delete the
 * previous one. EditRoleUsers adds and removes users, and any error placed in ModelState stops the
 * save or the success redirect. Outcomes reach the next page through TempData "type" and
 * "message".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        // GET show form edit role
        public async Task<IActionResult> EditRole(string id)
        {
            // No extension row exists yet for a role that has never been extended, so this yields
            // null.
            AspNetRolesExtend rExtend = roleExtendRepository.RoleExtends.FirstOrDefault(
                    r => r.RoleId == id);

            if (rExtend == null)
            {
                // This record is only shown in the form and is not saved here; the POST creates
                // it. An unknown id leaves RoleName null through the ?. operator.
                rExtend = new AspNetRolesExtend();
                rExtend.RoleId = id;
                rExtend.RoleName = (await roleManager.FindByIdAsync(id))?.Name;
            }

            return View(rExtend);
        }

        // POST update or set extend to role
        [HttpPost]
        public async Task<IActionResult> EditRole(string roleId,
            double percentReturn, int limitForReset, int limitMembers, bool isUsed,
            string remark, int orders, IFormFile file)
        {
            // With an invalid ModelState nothing is changed, and the user is redirected without
            // any TempData message.
            if (ModelState.IsValid)
            {
                // Check role exists
                IdentityRole roleTemp = await roleManager.FindByIdAsync(roleId);
                if (roleTemp == null)
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Nhóm người dùng không tồn tại.";
                    return RedirectToAction("RolesManager", "AdminLTE");
                }
                // End check role exists

                // Check and create (ready to active extend feature)
                AspNetRolesExtend rExtend = roleExtendRepository.RoleExtends.FirstOrDefault(
                    r => r.RoleId == roleId);

                // A role seen for the first time gets a new record; otherwise the tracked one is
                // edited in place.
                if (rExtend == null)
                {
                    rExtend = new AspNetRolesExtend();
                    rExtend.RoleId = roleId;
                }
                // RoleName is copied from Identity on each save, so the extension follows renames
                // of the role.
                rExtend.RoleName = roleTemp.Name;
                rExtend.PercentReturn = percentReturn;
                rExtend.LimitForReset = limitForReset;
                rExtend.LimitMembers = limitMembers;
                rExtend.IsUsed = isUsed;
                rExtend.Remark = remark;
                rExtend.Orders = orders;
                // .Result waits synchronously for the count. TotalUsers is a snapshot taken at
                // save time.
                rExtend.TotalUsers = userManager.GetUsersInRoleAsync(
                    roleTemp.Name).Result.Count;
                // End create

                // Check avatar data (Edit)
                string avatarDefault = @"\User\roles\noavatar.png";
                // A missing or zero-length upload keeps the current image; the else branch only
                // fills in the default when no image is set.
                if (file != null && file.Length != 0)
                {
                    if (IsValidAvatarFile(file))
                    {
                        // Get avatar to delete
                        string avatarDelete = rExtend.RoleImg;

                        // Check folder, create if don't exist
                        string dicAvatarPath = Path.Combine(_hostingEnvironment.WebRootPath,
                            "User", "roles", roleId);
                        // Images are kept per role in wwwroot/User/roles/{roleId}. If creating the
                        // folder fails, the error goes into ModelState, which blocks the save, and
                        // the Exists check below skips the upload.
                        if (!Directory.Exists(dicAvatarPath))
                        {
                            try
                            {
                                Directory.CreateDirectory(dicAvatarPath);
                            }
                            catch (System.Exception ex)
                            {
                                ModelState.AddModelError("", ex.Message);
                            }
                        }
                        // End

                        if (Directory.Exists(dicAvatarPath))
                        {
                            // Upload file and get path & name
                            string uploadFPath = Path.Combine(_hostingEnvironment.WebRootPath,
                                "User", "roles", roleId,
                                DateTime.Now.ToString("yyyyMMddHHmmss_") + Path.GetFileName(file.FileName));
                            // The yyyyMMddHHmmss_ prefix makes names unique only per second, and
                            // FileMode.Create overwrites a same-named file. RoleImg then keeps
                            // only the part after WebRootPath. For example, with WebRootPath
                            // "C:\site\wwwroot" the stored value is
                            // "\User\roles\{roleId}\{stamp}_a.png", the same shape as
                            // avatarDefault.
                            using (var fileStream = new FileStream(uploadFPath, FileMode.Create))
                            {
                                await file.CopyToAsync(fileStream);
                            }
                            // Save avatar path
                            rExtend.RoleImg = uploadFPath.Substring(
                                _hostingEnvironment.WebRootPath.Length);

                            // Clean old file
                            if (avatarDelete != null && !avatarDelete.Equals("")
                                && !avatarDelete.Equals(avatarDefault))
                            {
                                // Stored paths begin with a separator. Trimming it stops
                                // Path.Combine from treating the value as rooted and returning it
                                // without the web root.
                                string dicAvatarDeletePath = Path.Combine(
                                    _hostingEnvironment.WebRootPath,
                                    avatarDelete.Replace('\\', '/').TrimStart('/'));
                                try
                                {
                                    // The old file is deleted only after the new one is written. A
                                    // delete failure still adds a model error, so the save is
                                    // skipped even though the new file is on disk.
                                    System.IO.File.Delete(dicAvatarDeletePath);
                                }
                                catch (System.Exception ex)
                                {
                                    ModelState.AddModelError("", ex.Message);
                                }
                            }
                        }
                    }
                    else
                        ModelState.AddModelError("", "Image extension of size invalid.");
                }
                else
                {
                    // This runs only when there is no upload; a null or empty image becomes the
                    // shared default.
                    if (rExtend.RoleImg == null || rExtend.RoleImg.Equals(""))
                        rExtend.RoleImg = avatarDefault;
                }
                // End check avatar data (Edit)

                bool saveFlag = ModelState.IsValid && roleExtendRepository.SaveRoleExtend(rExtend);
                // If any earlier step added a model error, && short-circuits and SaveRoleExtend is
                // never called, so the NG message is shown.
                if (saveFlag)
                {
                    TempData["type"] = "OK";
                    TempData["message"] = string.Format("Đã cập nhật mở rộng cho Nhóm {0} thành công.",
                        rExtend.RoleName);
                }
                else
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Đã có lỗi xảy ra trong quá trình thao tác. Làm lại hoặc liên hệ quản trị.";
                }
            }

            // Every path ends with this redirect, and the result is shown only through TempData.
            return RedirectToAction("RolesManager", "AdminLTE");
        }

        // Get extends of the roles of the current user
        private async Task<List<AspNetRolesExtend>> GetCurrentUserRolesExtend()
        {
            List<AspNetRolesExtend> rExtendsAll = new List<AspNetRolesExtend>();
            IList<string> listRoleUser = await userManager.GetRolesAsync(CurrentUserOnly());
            IdentityRole rTemp = null;
            AspNetRolesExtend rOrder = null;
            // Roles without an extension record are skipped, so the list can be shorter than the
            // user's roles. It keeps the order returned by GetRolesAsync.
            foreach (var name in listRoleUser)
            {
                rTemp = await roleManager.FindByNameAsync(name);
                rOrder = roleExtendRepository.RoleExtends.FirstOrDefault(
                        r => r.RoleId == rTemp.Id);
                if (rOrder != null)
                    rExtendsAll.Add(rOrder);
            }

            return rExtendsAll;
        }

        // POST update role users
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> EditRoleUsers(RoleModificationModel model)
        {
            if (ModelState.IsValid)
            {
                // A null IdsToAdd or IdsToDelete is treated as empty, so a post may add only,
                // delete only, or do neither. Ids that match no user are ignored.
                foreach (string userId in model.IdsToAdd ?? new string[] { })
                {
                    AppUser user = await userManager.FindByIdAsync(userId);
                    if (user != null)
                    {
                        IdentityResult result = await userManager.AddToRoleAsync(user,
                            model.RoleName);
                        // A failure does not stop the loop; each failed result adds its errors to
                        // ModelState and the other users are still processed.
                        if (!result.Succeeded)
                        {
                            AddErrorsFromResult(result);
                        }
                    }
                }
                foreach (string userId in model.IdsToDelete ?? new string[] { })
                {
                    AppUser user = await userManager.FindByIdAsync(userId);
                    if (user != null)
                    {
                        IdentityResult result = await userManager.RemoveFromRoleAsync(user,
                            model.RoleName);
                        if (!result.Succeeded)
                        {
                            AddErrorsFromResult(result);
                        }
                    }
                }
            }

            // ModelState is checked again because the add and remove loops may have added errors.
            // Changes that already succeeded are not rolled back.
            if (ModelState.IsValid)
            {
                TempData["type"] = "OK";
                TempData["message"] = string.Format("Nhóm {0} đã được cập nhật.",
                    model.RoleName);
                return RedirectToAction(nameof(RolesManager));
            }
            else
            {
                // On errors the form is shown again through the overload that takes the role id,
                // rather than redirecting.
                return await EditRoleUsers(model.RoleId);
            }
        }
    }
}
