/*
 * Handles admin-panel actions: finishing and adjusting rolls through rollRepository and
 * logTranRepository, changing the clock row whose CLOCK_CODE is "CLC", and managing Identity users
 * and roles. Roll actions load a TblRoll by id, hand it to a repository method and reply with
 * JSON. Form actions set TempData "type" and "message" and redirect to a manager page. User
 * editing and role membership listing also apply a ranking check through IsRoleHightThanUser on
 * top of the Authorize role lists. Role extension settings and uploaded images go to the database
 * through stored procedures on a direct SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Identity;
using CalviVel.Infrastructure;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Security.Cryptography;
using PaulMiami.AspNetCore.Mvc.Recaptcha;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Sets the three CHOTKEO fields of one roll from a posted CKData. value_1 selects the roll
        /// by RollID, and value_2, value_3 and value_4 become CHOTKEO_1, CHOTKEO_2 and CHOTKEO_3,
        /// so the client must post them in that order. The reply is JSON status "NG" when no roll
        /// matches and "ok" otherwise.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollChotKeoJson(CKData ckdata)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == ckdata.value_1);
            if (roll == null)
            {
                return Json(new { status = "NG" });
            }
            roll.CHOTKEO_1 = ckdata.value_2;
            roll.CHOTKEO_2 = ckdata.value_3;
            roll.CHOTKEO_3 = ckdata.value_4;

            // UpdateRoll is awaited before replying, so "ok" is sent only after the save has
            // completed.
            await rollRepository.UpdateRoll(roll);

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Records the Tai outcome for a roll by passing the loaded entity to
        /// UpdateRollResulWinTai. The JSON reply is "ok" whether or not a roll was found; only the
        /// repository call depends on the lookup.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinTai(int id)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == id);
            // RollID > 0 is checked on top of the null check, so a stored roll with an id of 0 or
            // below is also skipped.
            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinTai(roll);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Uses the same lookup as RollWinTai, but finishes the roll through
        /// UpdateRollResulWinTaiKhi_ThuLinh with the posted win value and the five winType values
        /// from FinishKhiData's _wt_khi fields, passed in order 1 to 5.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinTai_Khi(FinishKhiData fdata)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == fdata.roll_id_wt_khi);

            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinTaiKhi_ThuLinh(
                    roll, fdata.win_wt_khi, 
                    fdata.winType_wt_khi1, fdata.winType_wt_khi2, fdata.winType_wt_khi3, 
                    fdata.winType_wt_khi4, fdata.winType_wt_khi5);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Calls the same UpdateRollResulWinTaiKhi_ThuLinh as RollWinTai_Khi. Only the bound model
        /// and its _wt_tl field names differ, so both forms fill the same five winType slots.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinTai_ThuLinh(FinishThuLinhData fdata)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == fdata.roll_id_wt_tl);

            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinTaiKhi_ThuLinh(
                    roll, fdata.win_wt_tl, 
                    fdata.winType_wt_tl1, fdata.winType_wt_tl2, fdata.winType_wt_tl3, 
                    fdata.winType_wt_tl4, fdata.winType_wt_tl5);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Xiu counterpart of RollWinTai: calls UpdateRollResulWinXiu on the matched roll and
        /// replies "ok" in every case.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinXiu(int id)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == id);
            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinXiu(roll);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Finishes a roll through UpdateRollResulWinXiu_LamNgoc_Nhen with the win value and three
        /// winType values. This passes three slots, unlike the five of the Tai variants.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinXiu_LamNgoc(FinishLamNgocData fdata)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == fdata.roll_id_xiu_lamngoc);

            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinXiu_LamNgoc_Nhen(
                    roll, fdata.win_xiu_lamngoc, fdata.winType_xiu_ln1, fdata.winType_xiu_ln2, fdata.winType_xiu_ln3);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Differs from RollWinXiu_LamNgoc only in the bound model and its _nhen field names; both
        /// reach the same repository method.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RollWinXiu_Nhen(FinishNhenData fdata)
        {
            TblRoll roll = await rollRepository.Rolls
                .FirstOrDefaultAsync(r => r.RollID == fdata.roll_id_xiu_nhen);

            if (roll != null && roll.RollID > 0)
            {
                await logTranRepository.UpdateRollResulWinXiu_LamNgoc_Nhen(
                    roll, fdata.win_xiu_nhen, fdata.winType_xiu_nhen1, fdata.winType_xiu_nhen2, fdata.winType_xiu_nhen3);
            }

            return Json(new
            {
                status = "ok"
            });
        }

        /// <summary>
        /// Only SuperAdmins may delete a roll. The roll is read first only to choose the outcome:
        /// DeleteRoll is called with the id, and TempData gets "OK" or "NG" plus a message for the
        /// RollManager page that the redirect leads to.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult DeleteRoll(int id)
        {
            TblRoll roll = rollRepository.Rolls.FirstOrDefault(r => r.RollID == id);

            if (roll != null)
            {
                rollRepository.DeleteRoll(id);
                TempData["type"] = "OK";
                TempData["message"] = string.Format("Đã xóa vòng quay {0} thành công.", id);
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Vòng quay không tồn tại. Thực hiện lại hoặc liên hệ quản trị.";
            }

            return RedirectToAction("RollManager", "AdminLTE");
        }

        /// <summary>
        /// Lists every transaction log ordered by RollID descending, so the highest roll id comes
        /// first. OrderByDescending is deferred, so the query runs when the view enumerates it.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult RollTransactionLog()
        {

            return View(logTranRepository.TranLogs.OrderByDescending(l => l.RollID));
        }

        /// <summary>
        /// Writes the posted value into TIME_SET of the clock row with CLOCK_CODE "CLC". First
        /// throws if that row is missing. The value is stored as given with no range check, so 0 or
        /// a negative number is saved as is.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SetRollTime(int timeset_input)
        {
            TblClock clock_update = clockRepository.Clocks.First(c => c.CLOCK_CODE == "CLC");
            clock_update.TIME_SET = timeset_input;

            clockRepository.UpdateClock(clock_update);

            TempData["type"] = "OK";
            TempData["message"] = "Đã cập nhật thời gian 1 vòng quay.";

                return RedirectToAction("RollingControl", "AdminLTE");
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators, Roller")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SetReplay(int replay_ck)
        {
            TblClock clock_update = clockRepository.Clocks.First(c => c.CLOCK_CODE == "CLC");

            // Only 1 and 0 change HAVE_REPLAY; any other value leaves the flag as it was, yet the
            // row is still saved and the success message is still set.
            if (replay_ck == 1)
            {
                clock_update.HAVE_REPLAY = true;
            }
            else if (replay_ck == 0)
            {
                clock_update.HAVE_REPLAY = false;
            }

            clockRepository.UpdateClock(clock_update);

            TempData["type"] = "OK";
            TempData["message"] = "Đã cập nhật replay thành công.";

            return RedirectToAction("RollingControl", "AdminLTE");
        }

        #region User

        /// <summary>
        /// SuperAdmins see all users. Admins get the list without any user whose lowercased name is
        /// "boss", so "Boss" or "BOSS" is hidden as well.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserManager()
        {
            if (User.IsInRole("SuperAdmins"))
            {
                return View(userManager.Users);
            }

            return View(userManager.Users.Where(u => !u.UserName.ToLower().Equals("boss")));
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CreateUser()
        {
            return View();
        }

        /// <summary>
        /// Builds an AppUser from the form and lets CreateAsync hash the password and run
        /// Identity's validators. Each failure is copied into ModelState so the redisplayed form
        /// shows it. No role is assigned here. Moderators may post this form, but the UserManager
        /// page that a successful post redirects to admits only SuperAdmins and Admins.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> CreateUser(CreateUserModel model)
        {
            if (ModelState.IsValid)
            {
                AppUser user = new AppUser
                {
                    UserName = model.Name,
                    Email = model.Email,
                    InGame = model.InGame,
                    FullName = model.FullName,
                    AffiliateID = model.AffiliateID,
                    AccessRuleID = model.AccessRuleID,
                    GameServerID = model.GameServerID
                };

                IdentityResult result
                        = await userManager.CreateAsync(user, model.Password);

                if (result.Succeeded)
                {
                    return RedirectToAction("UserManager", "AdminLTE");
                }
                else
                {
                    AddErrorsFromResult(result);
                }
            }

            return View(model);
        }

        /// <summary>
        /// Shows the user with the given id, or returns to UserManager when the id matches none.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> EditUser(string id)
        {
            AppUser user = await userManager.FindByIdAsync(id);

            if (user != null)
            {
                return View(user);
            }
            else
            {
                return RedirectToAction("UserManager", "AdminLTE");
            }
        }

        /// <summary>
        /// Applies the email, in-game name, full name and server id, plus an optional new password,
        /// after the ranking check. A blank password keeps the stored hash.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> EditUser(string id, string email,
            string password, string inGame, string fullName, int gameServerID)
        {
            AppUser user = await userManager.FindByIdAsync(id);

            if (user != null)
            {
                //Access Rule: every role of the edited user ranks below a role of the current user
                IList<string> roleOfCurrent = await userManager.GetRolesAsync(await CurrentUser);
                // Example: the current user has {Admins} and the edited user has {Moderators,
                // Vip1}. The edit is allowed only if IsRoleHightThanUser("Admins", r) is true for
                // both roles. A user with no roles always passes, because All over an empty list
                // is true.
                if (!(await userManager.GetRolesAsync(user)).All(r => roleOfCurrent.Any(c => IsRoleHightThanUser(c, r))))
                {
                    return Forbid();
                }
                user.Email = email;
                user.InGame = inGame;
                user.FullName = fullName;
                user.GameServerID = gameServerID;
                // Starts as Success so that a blank password goes straight to UpdateAsync.
                IdentityResult validPass = IdentityResult.Success;
                if (!string.IsNullOrEmpty(password))
                {
                    validPass = await passwordValidator.ValidateAsync(userManager, user, password);
                    // The new hash is set on the in-memory user before the validation result is
                    // checked. It is persisted only when validPass succeeded, because UpdateAsync
                    // is skipped otherwise.
                    user.PasswordHash = userManager.PasswordHasher.HashPassword(user, password);
                }
                // validEmail holds either the UpdateAsync result or the failed password result, so
                // errors from both paths reach AddErrorsFromResult.
                IdentityResult validEmail
                        = validPass.Succeeded ? await userManager.UpdateAsync(user) : validPass;

                if (validEmail.Succeeded)
                {
                    return RedirectToAction("UserManager", "AdminLTE");
                }
                else
                {
                    AddErrorsFromResult(validEmail);
                }
            }
            else
            {
                ModelState.AddModelError("", "User Not Found");
            }
            // When no user was found, user is null here, and the view receives a null model
            // together with the "User Not Found" error.
            return View(user);
        }

        /// <summary>
        /// Deletes the user through Identity and returns to UserManager. A failed delete renders
        /// the DeleteUser view with the Identity errors, and an unknown id renders it with no
        /// error. No ranking check is made, unlike EditUser.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> DeleteUser(string id)
        {
            AppUser user = await userManager.FindByIdAsync(id);
            if (user != null)
            {
                IdentityResult result = await userManager.DeleteAsync(user);

                if (result.Succeeded)
                {
                    return RedirectToAction("UserManager", "AdminLTE");
                }
                else
                {
                    AddErrorsFromResult(result);
                }
            }

            return View();
        }

        #endregion User
        #region Roles

        /// <summary>
        /// Builds a fixed, ordered list of role names instead of listing roleManager.Roles, so
        /// roles outside this list never appear, and SuperAdmins appears only when the viewer is a
        /// SuperAdmins member. FirstOrDefault yields null for a name with no role, so the list can
        /// contain null entries.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult RolesManager()
        {
            List<IdentityRole> listRoles = new List<IdentityRole>();

            if (User.IsInRole("SuperAdmins"))
            {
                listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("SuperAdmins")));
            }

            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Admins")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Moderators")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Roller")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip5")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip4")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip3")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip2")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip1")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Vip0")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Promotion")));
            listRoles.Add(roleManager.Roles.FirstOrDefault(r => r.Name.Equals("Test")));

            return View(listRoles);
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult CreateRole()
        {
            return View();
        }

        /// <summary>
        /// Creates a role that has only a name. Duplicate or invalid names come back as
        /// IdentityResult errors and are shown on the redisplayed form.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> CreateRole(CreateRoleModel model)
        {
            if (ModelState.IsValid)
            {
                IdentityRole role = new IdentityRole
                {
                    Name = model.Name
                };

                IdentityResult result = await roleManager.CreateAsync(role);

                if (result.Succeeded)
                {
                    return RedirectToAction("RolesManager", "AdminLTE");
                }
                else
                {
                    AddErrorsFromResult(result);
                }
            }
            return View(model);
        }

        /// <summary>
        /// Sets an "NG" message only when deletion fails. Success and an unknown id both redirect
        /// to RolesManager without a message.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> DeleteRole(string id)
        {
            IdentityRole role = await roleManager.FindByIdAsync(id);
            if (role != null)
            {
                IdentityResult result = await roleManager.DeleteAsync(role);
                if (!result.Succeeded)
                {
                    TempData["type"] = "NG";
                    TempData["message"] = "Đã có lỗi xảy ra trong quá trình thao tác. Làm lại hoặc liên hệ quản trị.";
                }
            }

            return RedirectToAction("RolesManager", "AdminLTE");
        }

        /// <summary>
        /// Splits all users into members and non-members of the role for the editing view. Users
        /// who have roles are kept only if the current user outranks them.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> EditRoleUsers(string id)
        {
            IdentityRole role = await roleManager.FindByIdAsync(id);

            List<AppUser> members = new List<AppUser>();
            List<AppUser> nonMembers = new List<AppUser>();

            if (role != null)
            {
                foreach (AppUser user in userManager.Users.ToList())
                {
                    //Access Rule of Edit-User, CurrentUser(Logging)
                    List<string> roleOfCurrent = userManager.GetRolesAsync(CurrentUserOnly()).Result.ToList();

                    //Access Rule of User
                    List<string> userInRoles = await userManager.GetRolesAsync(user) as List<string>;
                    // Only the first role, userInRoles[0], is compared. Example: a user in {Vip1,
                    // Admins} with Vip1 listed first is shown to a Moderator if
                    // IsRoleHightThanUser("Moderators", "Vip1") is true.
                    if (userInRoles.Count > 0)
                    {
                        bool currentHasRoleHight = false;
                        foreach (var r in roleOfCurrent)
                        {
                            if (IsRoleHightThanUser(r, userInRoles[0]))
                            {
                                currentHasRoleHight = true;
                                break;
                            }
                        }


                        if (currentHasRoleHight)
                        {
                            // A "boss" user, in any letter case, is added to a throwaway list, so
                            // it appears in neither column.
                            var list = user.UserName.ToLower() != "boss" ? (userInRoles.Contains(role.Name) ? members : nonMembers) : new List<AppUser>();
                            list.Add(user);
                        }
                    }
                    else
                    {
                        // Users with no roles skip the ranking test and go into nonMembers, except
                        // "boss".
                        if (user.UserName.ToLower() != "boss")
                        {
                            nonMembers.Add(user);
                        }
                    }
                }
            }

            // If the id matches no role, the view receives a null Role and two empty lists.
            return View(new RoleEditModel
            {
                Role = role,
                Members = members.Distinct(),
                NonMembers = nonMembers.Distinct()
            });
        }

        /// <summary>
        /// Finds the extension rows for this RoleId in rolesNameExtend and shows the first one.
        /// When none exists, a new empty AspNetRolesExtend is shown so the form starts blank.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RoleExtend(string id)
        {
            IdentityRole role = await roleManager.FindByIdAsync(id);
            var rolex = rolesNameExtend.Where(e => e.RoleId == id).ToList();
            if (rolex.Count() == 0)
            {
                return View(new AspNetRolesExtend());
            }
            else
            {
                return View(rolex.First());
            }
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> RoleExtend([Required]string roleId,
                                                    [Required]string roleName,
                                                    [Required]double percentReturn,
                                                    [Required]int limitForReset,
                                                    [Required]int limitMembers,
                                                    [Required]string roleImg,
                                                    [Required]int orders,
                                                    [Required]bool isUsed,
                                                    [Required]string remark,
                                                    IFormFile file)
        {
            try
            {
                DateTime currentUTC = DateTime.UtcNow;
                using SqlConnection conn = new SqlConnection(AppSettings.SQLAdoNetConnectionString);

                await conn.OpenAsync();

                // With CommandType.StoredProcedure the parameters are bound by name, so each name
                // and SQL type must match the procedure, while the order of the Add calls does not
                // matter.
                SqlCommand command = new SqlCommand("AspNetRoles_Extend_Set", conn);
                command.CommandType = System.Data.CommandType.StoredProcedure;

                command.Parameters.Add(new SqlParameter { ParameterName = "@roleId", SqlDbType = System.Data.SqlDbType.NVarChar, Value = roleId });
                command.Parameters.Add(new SqlParameter { ParameterName = "@percentReturn", SqlDbType = System.Data.SqlDbType.Float, Value = percentReturn });
                command.Parameters.Add(new SqlParameter { ParameterName = "@limitForReset", SqlDbType = System.Data.SqlDbType.Int, Value = limitForReset });
                command.Parameters.Add(new SqlParameter { ParameterName = "@limitMembers", SqlDbType = System.Data.SqlDbType.Int, Value = limitMembers });
                command.Parameters.Add(new SqlParameter { ParameterName = "@orders", SqlDbType = System.Data.SqlDbType.Int, Value = orders });
                command.Parameters.Add(new SqlParameter { ParameterName = "@isUsed", SqlDbType = System.Data.SqlDbType.Bit, Value = isUsed });
                command.Parameters.Add(new SqlParameter { ParameterName = "@remark", SqlDbType = System.Data.SqlDbType.NVarChar, Value = remark });
                command.Parameters.Add(new SqlParameter { ParameterName = "@CurrentUTC", SqlDbType = System.Data.SqlDbType.DateTime, Value = currentUTC });
                command.Parameters.Add(new SqlParameter { ParameterName = "@updatedBy", SqlDbType = System.Data.SqlDbType.NVarChar, Value = userManager.GetUserId(User) });

                await command.ExecuteNonQueryAsync();

                // The image step runs only for a non-empty upload, after the settings have been
                // written. A failure here leaves those settings already saved.
                if (file != null && file.Length > 0)
                {
                    // Each path joins the API root folder and a sub-folder by plain string
                    // concatenation, so any separator must already be part of the configured
                    // values.
                    string filePath = string.Format("{0}{1}",
                        AppSettings.WebApiRootFolder,
                        AppSettings.WebApiBannerFolder);

                    string filePath2 = string.Format("{0}{1}",
                        AppSettings.WebApiRootFolder,
                        AppSettings.WebApiRoleImgFolder);

                    // The same upload is stored twice, once under the banner folder and once under
                    // the role image folder. Each returned string replaces its path variable, and
                    // only the banner result is saved as @infoImage.
                    filePath = await this.FileManager(filePath, file);
                    filePath2 = await this.FileManager(filePath2, file);

                    command = new SqlCommand("AspNetRoles_Info_Extend_UpdateImage", conn);
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.Add(new SqlParameter { ParameterName = "@roleId", SqlDbType = System.Data.SqlDbType.NVarChar, Value = roleId });
                    command.Parameters.Add(new SqlParameter { ParameterName = "@infoImage", SqlDbType = System.Data.SqlDbType.NVarChar, Value = filePath });

                    await command.ExecuteNonQueryAsync();
                }

                TempData["type"] = "ok";
                TempData["message"] = "Đã cập nhật thông tin role thành công.";

                return RedirectToAction("RolesManager", "AdminLTE");
            }
            catch (Exception ex)
            {
                // Errors are not turned into a TempData message; any SQL or file error leaves the
                // action as an exception.
                throw ex;
            }
        }

        #endregion Roles
        #region Functions Of User

        /// <summary>
        /// Copies each IdentityError's description into ModelState under the empty key. This makes
        /// them model-level errors for a validation summary rather than errors tied to a field.
        /// </summary>
        private void AddErrorsFromResult(IdentityResult result)
        {
            foreach (IdentityError error in result.Errors)
            {
                ModelState.AddModelError("", error.Description);
            }
        }

        /// <summary>
        /// Returns a new task on each access, so each await runs a fresh lookup by the signed-in
        /// user's name.
        /// </summary>
        private Task<AppUser> CurrentUser =>
            userManager.FindByNameAsync(HttpContext.User.Identity.Name);

        /// <summary>
        /// Synchronous variant that blocks on the lookup through Result. Returns null when the
        /// request has no identity name.
        /// </summary>
        private AppUser CurrentUserOnly()
        {
            if (HttpContext.User.Identity.Name != null)
            {
                return userManager.FindByNameAsync(HttpContext.User.Identity.Name).Result;
            }

            return null;
        }
        #endregion Functions Of User
        #region Authorization Extends Role

        /// <summary>
        /// Joins the current user's role names with rolesNameExtend by upper-casing both sides, so
        /// "admins" matches "Admins". Each match is copied into a new object with Role reloaded by
        /// name. A role with no extension row is left out, and a role with several rows appears
        /// once per row.
        /// </summary>
        private async Task<List<AspNetRolesExtend>> CurrentExtendRoles()
        {
            var rolesName = await userManager.GetRolesAsync(await CurrentUser) as List<string>;

            var rolesExtendByUser = rolesName.Join(rolesNameExtend,
                r => r.ToUpper(),
                re => re.Role.Name.ToUpper(),
                (r, re) => new AspNetRolesExtend
                {
                    RoleImg = re.RoleImg
                    ,
                    PercentReturn = re.PercentReturn
                    ,
                    LimitForReset = re.LimitForReset
                    ,
                    Remark = re.Remark
                    ,
                    Role = roleManager.FindByNameAsync(r).Result
                    ,
                    Orders = re.Orders
                }).ToList();

            return rolesExtendByUser;
        }
        /// <summary>
        /// Same join and copy as CurrentExtendRoles, but for the user found by userID instead of
        /// the signed-in user.
        /// </summary>
        private async Task<List<AspNetRolesExtend>> GetRoleExtendByUser(string userID)
        {
            var user = await userManager.FindByIdAsync(userID);

            var rolesName = await userManager.GetRolesAsync(user) as List<string>;

            var rolesExtendByUser = rolesName.Join(rolesNameExtend,
                r => r.ToUpper(),
                re => re.Role.Name.ToUpper(),
                (r, re) => new AspNetRolesExtend
                {
                    RoleImg = re.RoleImg
                    ,
                    PercentReturn = re.PercentReturn
                    ,
                    LimitForReset = re.LimitForReset
                    ,
                    Remark = re.Remark
                    ,
                    Role = roleManager.FindByNameAsync(r).Result
                    ,
                    Orders = re.Orders
                }).ToList();

            return rolesExtendByUser;
        }
        #endregion Authorization Extends Role


        #region Obsolete
        /// <summary>
        /// These actions only render their view and carry no Authorize or HTTP-verb attribute,
        /// unlike the actions above.
        /// </summary>
        public IActionResult RequestByUser()
        {
            return View();
        }

        public IActionResult Example_Lockscreen()
        {
            return View();
        }

        public IActionResult Example_404_Error()
        {
            return View();
        }

        public IActionResult Example_500_Error()
        {
            return View();
        }

        public IActionResult Example_Blank()
        {
            return View();
        }

        public IActionResult Example_Pace()
        {
            return View();
        }

        public IActionResult Documentation()
        {
            return View();
        }

        #endregion Obsolete
    }
}
