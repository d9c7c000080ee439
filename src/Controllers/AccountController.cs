/*
 * Handles account registration, password login, logout and sign-in through four external providers
 * (Google, Facebook, Twitter and Microsoft) for an MVC site built on ASP.NET Core Identity. Rows
 * from the settings repository, looked up by exact SettingCode, gate the flows: ALLOW_REGISTER
 * opens registration, NOT_REGISTER lists forbidden in-game names, TEST_MODE limits login to four
 * roles, and DEFAULT_GROUP names the role given to new accounts. Each external flow takes two
 * requests. The *Login action challenges the provider with a callback to the matching *Response
 * action, which runs ExternalLoginRefused and then either signs in a linked account or creates,
 * fills in, role-assigns and links a new one. Successful sign-ins in Register, Login and the
 * new-account branches store the user in the static GlobalVar.CURRENT_APP_USER, and Logout sets it
 * back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers
{
    /// <summary>
    /// Because of the class-level Authorize, every action needs an authenticated user unless it
    /// carries AllowAnonymous; Logout is the only public action here without it.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        /// <summary>
        /// These dependencies are set once by the constructor. userManager creates, finds and
        /// updates accounts and roles, and signInManager issues and clears the sign-in cookie and
        /// reads external login info. The game server repository supplies server names, and the
        /// settings repository supplies the rows that gate each flow.
        /// </summary>
        private UserManager<AppUser> userManager;
        private SignInManager<AppUser> signInManager;
        private IGameServerRepository gameServerRepository;
        private ISettingsRepository settingRepository;
        public AccountController(UserManager<AppUser> userMgr, SignInManager<AppUser> signInMgr, IGameServerRepository gameServerRepo, ISettingsRepository settingRepo)
        {
            userManager = userMgr;
            signInManager = signInMgr;
            gameServerRepository = gameServerRepo;
            settingRepository = settingRepo;
        }

        #region Local 

        /// <summary>
        /// Shows an empty registration form; the POST overload below handles submission.
        /// </summary>
        [AllowAnonymous]
        public IActionResult Register()
        {
            return View();
        }
        /// <summary>
        /// Checks run in a fixed order: model validity, the ALLOW_REGISTER switch, the
        /// forbidden-name list, in-game name uniqueness, Identity account creation, and then role
        /// assignment and sign-in.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Register(RegisterViewModel registerModel)
        {
            // An invalid model skips everything and falls through to the shared message at the
            // end.
            if (ModelState.IsValid)
            {
                // ALLOW_REGISTER content is lower-cased and trimmed, and only the exact word
                // "allow" opens registration. For example, " Allow " becomes "allow" and passes,
                // while "yes" keeps registration closed.
                string allowRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ALLOW_REGISTER")).SettingContent.ToLower().Trim();
                // NOT_REGISTER holds comma-separated forbidden in-game names; the whole value is
                // lower-cased here before splitting.
                string notRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("NOT_REGISTER")).SettingContent.ToLower().Trim();
                // Each piece is trimmed after the split, so "Admin, GM " gives ["admin", "gm"].
                string[] notResArr = notRes.Split(',').Select(n => n.Trim()).ToArray();
                if (allowRes.Equals("allow"))
                {
                    // The entered name is lower-cased but not trimmed before an exact match. With
                    // the list above, "GM" is blocked, while "GM1" or " GM" with a leading space
                    // is not.
                    if (notResArr.Contains(registerModel.NameInGame.ToLower()))
                    {
                        TempData["message"] = string.Format("Tên nhân vật [{0}] không được phép đặt.", registerModel.NameInGame);
                        return View(registerModel);
                    }
                    else if (userManager.Users.FirstOrDefault(u => u.InGame.ToLower().Equals(registerModel.NameInGame.ToLower())) != null)
                    {
                        // Reached when an existing account's InGame equals the entered name
                        // ignoring case, so in-game names stay unique case-insensitively at
                        // registration; the check scans userManager.Users.
                        TempData["message"] = string.Format("Tên nhân vật [{0}] đã tồn tại.", registerModel.NameInGame);
                        return View(registerModel);
                    }

                    // The new account gets placeholder profile values. Its Email is the user name
                    // followed by a fixed mail domain suffix. GameServerName comes from the server
                    // whose ID matches the chosen GameServerID and stays null if no server has
                    // that ID, because of the null-conditional access.
                    AppUser user = new AppUser
                    {
                        UserName = registerModel.UserName,
                        Email = string.Concat(registerModel.UserName, "@gmail.com"),
                        Avatar = @"\User\profile\noavatar.png",
                        FullName = "[Tên hiển thị]",
                        DateOfBirth = new DateTime(1999, 1, 1),
                        JoinedDate = DateTime.Now,
                        LastAccessTime = DateTime.Now,
                        GameServerID = registerModel.GameServerID,
                        GameServerName = gameServerRepository.GameServers.Where(s => s.ID == registerModel.GameServerID).FirstOrDefault()?.ServerName,
                        InGame = registerModel.NameInGame,
                        MyGolds = 0,
                        TitleColor = "#000000",
                        GoldLost = 0,
                        EXP_Per = 0,
                        EXP_Title = "",
                        Location = "",
                        City = "",
                        JobTitle = "",
                        Qualifications = "",
                        Education = "",
                        Skills = "",
                        Experience = "",
                        Notes = "",
                    };
                    // CreateAsync runs Identity's user and password validators and stores the
                    // password hash; if any validator fails, Succeeded is false and nothing more
                    // is done for this user.
                    IdentityResult result = await userManager.CreateAsync(user, registerModel.Password);
                    if (result.Succeeded)
                    {
                        // The role name is read from DEFAULT_GROUP and trimmed. Role assignment
                        // comes after CreateAsync because the account must exist in the store
                        // first.
                        string group = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
                        await userManager.AddToRoleAsync(user, group);
                        // isPersistent false issues a session cookie rather than a persistent one.
                        await signInManager.SignInAsync(user, false);

                        GlobalVar.CURRENT_APP_USER = user;
                        return RedirectToAction("Index", "AdminLTE");
                    }
                    // Identity errors become model-level errors with an empty key, so a validation
                    // summary shows them. Control then continues to the shared message below and
                    // re-renders the form.
                    foreach (IdentityError error in result.Errors)
                    {
                        ModelState.AddModelError("", error.Description);
                    }
                }
                else
                {
                    // Registration is switched off, so the form is returned with the submitted
                    // values kept.
                    TempData["message"] = "Chức năng đăng ký đã bị khóa. Liên lạc quản trị viên.";
                    return View(registerModel);
                }
            }
            // This is reached for an invalid model or a failed CreateAsync. The same message is
            // set in both cases, alongside any Identity errors added above.
            TempData["message"] = "Hãy tích chọn I'm not a robot / Tôi không phải là người máy. Hoặc xem lại Tài khoản/ Mật khẩu.";
            return View(registerModel);
        }

        #region Login
        /// <summary>
        /// Puts returnUrl into the view model so that the POST can send the user back to where they
        /// started.
        /// </summary>
        [AllowAnonymous]
        public IActionResult Login(string returnUrl)
        {
            return View(
                new LoginViewModel
                {
                    ReturnUrl = returnUrl
                }
                );
        }
        /// <summary>
        /// The user is looked up by name, then checked against the lock flag and test mode. Only
        /// then is the password verified, so a locked or excluded user is refused before any
        /// password check.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginViewModel loginModel)
        {
            if (ModelState.IsValid)
            {
                // TEST_MODE is read before the user lookup and is only consulted once an account
                // has been found.
                TblSettings testMode = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("TEST_MODE"));
                AppUser user = await userManager.FindByNameAsync(loginModel.Name);
                if (user != null)
                {
                    // IsLocked is a flag on AppUser, separate from Identity's own lockout. A
                    // locked account is redirected back to Login with a message.
                    if (user.IsLocked)
                    {
                        TempData["message"] = "Tài khoản đã bị khóa. Liên lạc quản trị viên.";
                        return RedirectToAction("Login", "Account");
                    }
                    else
                    {
                        // With TEST_MODE set to "allow", only members of SuperAdmins, Admins,
                        // Moderators or Test may continue; everyone else is redirected even with a
                        // correct password.
                        if (testMode.SettingContent.Trim().ToLower().Equals("allow"))
                        {
                            IList<string> roles = await userManager.GetRolesAsync(user);
                            List<string> userRoles = new List<string>(roles);

                            if (!(userRoles.Contains("SuperAdmins") || userRoles.Contains("Admins") || userRoles.Contains("Moderators") || userRoles.Contains("Test")))
                            {
                                TempData["message"] = "Website hiện đang trong chế độ Test. Vui lòng quay lại sau.";
                                return RedirectToAction("Login", "Account");
                            }
                        }

                        // The two false arguments make the cookie session-only and keep failed
                        // attempts from counting toward Identity lockout.
                        var result = await signInManager.PasswordSignInAsync(
                                                    user, loginModel.Password,
                                                    false, false);

                        if (result.Succeeded)
                        {
                            GlobalVar.CURRENT_APP_USER = user;
                            // Url.IsLocalUrl keeps only local paths. For example, "/Forum/Topic/5"
                            // is followed, while an absolute URL to another host, or a missing
                            // ReturnUrl, falls back to "/AdminLTE/Index".
                            return Redirect(Url.IsLocalUrl(loginModel?.ReturnUrl) ? loginModel.ReturnUrl : "/AdminLTE/Index");
                        }
                    }
                }
                else
                {
                    // An unknown user name gets the same message as a wrong password, so the
                    // response does not show whether the name exists.
                    testMode = null;
                    user = null;
                }
            }
            // This message is shared by an invalid model, an unknown name and a failed password
            // sign-in.
            TempData["message"] = "Hãy tích chọn I'm not a robot / Tôi không phải là người máy. Hoặc xem lại Tài khoản/ Mật khẩu.";
            return View(loginModel);
        }
        #endregion

        /// <summary>
        /// Only renders the SendCode view.
        /// </summary>
        [AllowAnonymous]
        public IActionResult SendCode()
        {
            return View();
        }
        /// <summary>
        /// Also returned directly by the external response actions when account creation or linking
        /// fails.
        /// </summary>
        [AllowAnonymous]
        public IActionResult AccessDenied()
        {
            return View();
        }

        /// <summary>
        /// Signing out clears the authentication cookie and the static current user. returnUrl
        /// defaults to "/" and is followed only if it is local.
        /// </summary>
        public async Task<RedirectResult> Logout(string returnUrl = "/")
        {
            await signInManager.SignOutAsync();
            GlobalVar.CURRENT_APP_USER = null;
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
        }

        #endregion

        #region External 
        // The lock and TEST_MODE checks of Login, for an account that signs in through an external provider.
        private async Task<string> ExternalLoginRefused(ExternalLoginInfo info)
        {
            // FindByLoginAsync returns the account already linked to this provider key, or null on
            // a first visit. A null account passes both checks, so first-time users continue to
            // the registration branch.
            AppUser known = await userManager.FindByLoginAsync(info.LoginProvider, info.ProviderKey);
            // This is the same IsLocked flag that password Login checks.
            if (known != null && known.IsLocked)
            {
                return "Tài khoản đã bị khóa. Liên lạc quản trị viên.";
            }
            // Test-mode rule as in Login: the TEST_MODE content is trimmed and lower-cased, and
            // the account must hold one of the four listed roles.
            if (known != null && settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("TEST_MODE")).SettingContent.Trim().ToLower().Equals("allow")
                && !(await userManager.GetRolesAsync(known)).Any(r => r == "SuperAdmins" || r == "Admins" || r == "Moderators" || r == "Test"))
            {
                return "Website hiện đang trong chế độ Test. Vui lòng quay lại sau.";
            }
            // Null means no refusal; callers test only for null and otherwise show the returned
            // text as the message.
            return null;
        }

        #region Google External Login
        /// <summary>
        /// Builds the callback URL to GoogleResponse carrying returnUrl.
        /// ConfigureExternalAuthenticationProperties records the provider and that redirect so that
        /// GetExternalLoginInfoAsync can read the result later. ChallengeResult then sends the
        /// browser to the Google scheme.
        /// </summary>
        [AllowAnonymous]
        public IActionResult GoogleLogin(string returnUrl)
        {
            string redirectUrl = Url.Action("GoogleResponse", "Account", new { returnUrl = returnUrl });
            var props = signInManager.ConfigureExternalAuthenticationProperties("Google", redirectUrl);

            return new ChallengeResult("Google", props);
        }

        /// <summary>
        /// Runs when the provider redirects back. A linked account is signed in. An unlinked one
        /// becomes a new account, if registration is open, that is created, filled with defaults,
        /// given the default role, linked and signed in.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> GoogleResponse(string returnUrl = "/")
        {
            // Info is null when there is no external login data for this request, for example when
            // the callback is opened directly. The user is sent back to Login.
            ExternalLoginInfo info = await signInManager.GetExternalLoginInfoAsync();
            if (info == null)
            {
                return RedirectToAction(nameof(Login));
            }
            // Lock and test-mode refusals happen before any sign-in attempt.
            string refused = await ExternalLoginRefused(info);
            if (refused != null)
            {
                TempData["message"] = refused;
                return RedirectToAction("Login", "Account");
            }
            // Succeeds only when this provider key is already linked to an account; otherwise the
            // else branch below treats it as a registration.
            var result = await signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, false);
            if (result.Succeeded)
            {
                // The account is found by a user name equal to the email claim, matching how the
                // branch below names new accounts, and its LastAccessTime is saved.
                AppUser au = await userManager.FindByNameAsync(info.Principal.FindFirst(ClaimTypes.Email).Value);
                au.LastAccessTime = DateTime.Now;
                await userManager.UpdateAsync(au);
                return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            }
            else
            {
                // ALLOW_REGISTER also gates first-time external sign-ins, using the same trimmed,
                // lower-cased comparison with "allow". When it is closed, the user is sent to the
                // Register page with a message.
                string allowRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ALLOW_REGISTER")).SettingContent.ToLower().Trim();
                if (!allowRes.Equals("allow"))
                {
                    TempData["message"] = "Chức năng đăng ký đã bị khóa. Liên lạc quản trị viên.";
                    return RedirectToAction("Register", "Account");
                }
                // Both Email and UserName come from the provider's email claim, which the success
                // branch above relies on to find the account again.
                AppUser user = new AppUser
                {
                    Email = info.Principal.FindFirst(ClaimTypes.Email).Value,
                    UserName = info.Principal.FindFirst(ClaimTypes.Email).Value
                };

                // CreateAsync without a password stores no password hash, so the account starts
                // with only the external login added below.
                IdentityResult identresult = await userManager.CreateAsync(user);
                if (identresult.Succeeded)
                {
                    // Profile defaults are set after creation and saved with UpdateAsync. The game
                    // server is ID 1 with a fixed name, and InGame gets a placeholder for the user
                    // to change.
                    user.Avatar = @"\User\profile\noavatar.png";
                    user.FullName = "no name";
                    user.DateOfBirth = new DateTime(1999, 1, 1);
                    user.JoinedDate = DateTime.Now;
                    user.LastAccessTime = DateTime.Now;
                    user.Location = "";
                    user.City = "";
                    user.JobTitle = "";
                    user.Qualifications = "";
                    user.Education = "";
                    user.Skills = "";
                    user.Experience = "";
                    user.Notes = "";
                    user.GameServerID = 1;
                    user.GameServerName = "Đại Mạc";
                    user.InGame = "[Cập nhật]";
                    user.MyGolds = 0;
                    user.TitleColor = "#000000";
                    user.GoldLost = 0;
                    user.EXP_Per = 0;
                    user.EXP_Title = "";
                    await userManager.UpdateAsync(user);
                    // The default role comes from DEFAULT_GROUP, as in local registration.
                    string group = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
                    IdentityResult identresultgroup = await userManager.AddToRoleAsync(user, group);

                    // AddLoginAsync links this provider key to the new account, so the next
                    // callback takes the success branch at ExternalLoginSignInAsync.
                    identresult = await userManager.AddLoginAsync(user, info);
                    if (identresult.Succeeded)
                    {
                        // Signs in with a session cookie before the static current user is set and
                        // the local-only redirect is made.
                        await signInManager.SignInAsync(user, false);

                        GlobalVar.CURRENT_APP_USER = user;
                        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
                    }
                }
                // Reached when CreateAsync or AddLoginAsync fails; the AccessDenied view is
                // rendered directly under the callback URL.
                return AccessDenied();
            }
        }
        #endregion
        #region Facebook External Login
        /// <summary>
        /// Uses the same challenge pattern as GoogleLogin, with the Facebook scheme and
        /// FacebookResponse as the callback.
        /// </summary>
        [AllowAnonymous]
        public IActionResult FacebookLogin(string returnUrl)
        {
            string redirectUrl = Url.Action("FacebookResponse", "Account", new { returnUrl = returnUrl });
            var props = signInManager.ConfigureExternalAuthenticationProperties("Facebook", redirectUrl);

            return new ChallengeResult("Facebook", props);
        }
        
        /// <summary>
        /// Repeats GoogleResponse step for step, so a change to one response action usually needs
        /// the same change in the other three.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> FacebookResponse(string returnUrl = "/")
        {
            ExternalLoginInfo info = await signInManager.GetExternalLoginInfoAsync();
            if (info == null)
            {
                return RedirectToAction(nameof(Login));
            }
            string refused = await ExternalLoginRefused(info);
            if (refused != null)
            {
                TempData["message"] = refused;
                return RedirectToAction("Login", "Account");
            }
            var result = await signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, false);
            if (result.Succeeded)
            {
                // A linked Facebook account is found by a user name equal to its email claim, and
                // its LastAccessTime is refreshed.
                AppUser user = await userManager.FindByNameAsync(info.Principal.FindFirst(ClaimTypes.Email).Value);
                user.LastAccessTime = DateTime.Now;
                await userManager.UpdateAsync(user);
                return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            }
            else
            {
                // The first Facebook sign-in for a key becomes a registration only while
                // ALLOW_REGISTER is "allow".
                string allowRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ALLOW_REGISTER")).SettingContent.ToLower().Trim();
                if (!allowRes.Equals("allow"))
                {
                    TempData["message"] = "Chức năng đăng ký đã bị khóa. Liên lạc quản trị viên.";
                    return RedirectToAction("Register", "Account");
                }
                AppUser user = new AppUser
                {
                    Email = info.Principal.FindFirst(ClaimTypes.Email).Value,
                    UserName = info.Principal.FindFirst(ClaimTypes.Email).Value
                };

                // The account is created with no password, using the email claim as both user name
                // and email.
                IdentityResult identresult = await userManager.CreateAsync(user);
                if (identresult.Succeeded)
                {
                    user.Avatar = @"\User\profile\noavatar.png";
                    user.FullName = "no name";
                    user.DateOfBirth = new DateTime(1999, 1, 1);
                    user.JoinedDate = DateTime.Now;
                    user.LastAccessTime = DateTime.Now;
                    user.Location = "";
                    user.City = "";
                    user.JobTitle = "";
                    user.Qualifications = "";
                    user.Education = "";
                    user.Skills = "";
                    user.Experience = "";
                    user.Notes = "";
                    user.GameServerID = 1;
                    user.GameServerName = "Đại Mạc";
                    user.InGame = "[Cập nhật]";
                    user.MyGolds = 0;
                    user.TitleColor = "#000000";
                    user.GoldLost = 0;
                    user.EXP_Per = 0;
                    user.EXP_Title = "";
                    await userManager.UpdateAsync(user);
                    string group = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
                    IdentityResult identresultgroup = await userManager.AddToRoleAsync(user, group);

                    // Linking the provider key here lets later Facebook visits sign in directly.
                    identresult = await userManager.AddLoginAsync(user, info);
                    if (identresult.Succeeded)
                    {
                        await signInManager.SignInAsync(user, false);

                        GlobalVar.CURRENT_APP_USER = user;
                        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
                    }
                }
                // Failure to create or link the account ends on the AccessDenied view.
                return AccessDenied();
            }
        }
        #endregion
        #region Twitter External Login
        /// <summary>
        /// Uses the same challenge pattern as GoogleLogin, with the Twitter scheme and
        /// TwitterResponse as the callback.
        /// </summary>
        [AllowAnonymous]
        public IActionResult TwitterLogin(string returnUrl)
        {
            string redirectUrl = Url.Action("TwitterResponse", "Account", new { returnUrl = returnUrl });
            var props = signInManager.ConfigureExternalAuthenticationProperties("Twitter", redirectUrl);

            return new ChallengeResult("Twitter", props);
        }
        
        /// <summary>
        /// Uses the same flow as GoogleResponse, with Twitter as the provider.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> TwitterResponse(string returnUrl = "/")
        {
            ExternalLoginInfo info = await signInManager.GetExternalLoginInfoAsync();
            if (info == null)
            {
                return RedirectToAction(nameof(Login));
            }
            string refused = await ExternalLoginRefused(info);
            if (refused != null)
            {
                TempData["message"] = refused;
                return RedirectToAction("Login", "Account");
            }
            var result = await signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, false);
            if (result.Succeeded)
            {
                // The lookup uses the email claim as the user name, so it depends on Twitter
                // returning an email claim for the account.
                AppUser user = await userManager.FindByNameAsync(info.Principal.FindFirst(ClaimTypes.Email).Value);
                user.LastAccessTime = DateTime.Now;
                await userManager.UpdateAsync(user);
                return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            }
            else
            {
                string allowRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ALLOW_REGISTER")).SettingContent.ToLower().Trim();
                if (!allowRes.Equals("allow"))
                {
                    TempData["message"] = "Chức năng đăng ký đã bị khóa. Liên lạc quản trị viên.";
                    return RedirectToAction("Register", "Account");
                }
                // The new account takes its user name and email from the Twitter email claim.
                AppUser user = new AppUser
                {
                    Email = info.Principal.FindFirst(ClaimTypes.Email).Value,
                    UserName = info.Principal.FindFirst(ClaimTypes.Email).Value
                };

                IdentityResult identresult = await userManager.CreateAsync(user);
                if (identresult.Succeeded)
                {
                    user.Avatar = @"\User\profile\noavatar.png";
                    user.FullName = "no name";
                    user.DateOfBirth = new DateTime(1999, 1, 1);
                    user.JoinedDate = DateTime.Now;
                    user.LastAccessTime = DateTime.Now;
                    user.Location = "";
                    user.City = "";
                    user.JobTitle = "";
                    user.Qualifications = "";
                    user.Education = "";
                    user.Skills = "";
                    user.Experience = "";
                    user.Notes = "";
                    user.GameServerID = 1;
                    user.GameServerName = "Đại Mạc";
                    user.InGame = "[Cập nhật]";
                    user.MyGolds = 0;
                    user.TitleColor = "#000000";
                    user.GoldLost = 0;
                    user.EXP_Per = 0;
                    user.EXP_Title = "";
                    await userManager.UpdateAsync(user);
                    string group = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
                    IdentityResult identresultgroup = await userManager.AddToRoleAsync(user, group);

                    // The link added here is what ExternalLoginSignInAsync finds on the next
                    // Twitter callback.
                    identresult = await userManager.AddLoginAsync(user, info);
                    if (identresult.Succeeded)
                    {
                        await signInManager.SignInAsync(user, false);

                        GlobalVar.CURRENT_APP_USER = user;
                        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
                    }
                }
                // Reached if creation or linking fails for a Twitter registration.
                return AccessDenied();
            }
        }
        #endregion

        #region Microsoft External Login
        /// <summary>
        /// Uses the same challenge pattern as GoogleLogin, with the Microsoft scheme and
        /// MicrosoftResponse as the callback.
        /// </summary>
        [AllowAnonymous]
        public IActionResult MicrosoftLogin(string returnUrl)
        {
            string redirectUrl = Url.Action("MicrosoftResponse", "Account", new { returnUrl = returnUrl });
            var props = signInManager.ConfigureExternalAuthenticationProperties("Microsoft", redirectUrl);

            return new ChallengeResult("Microsoft", props);
        }        
        /// <summary>
        /// Uses the same flow as GoogleResponse, with Microsoft as the provider.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> MicrosoftResponse(string returnUrl = "/")
        {
            ExternalLoginInfo info = await signInManager.GetExternalLoginInfoAsync();
            if (info == null)
            {
                return RedirectToAction(nameof(Login));
            }
            string refused = await ExternalLoginRefused(info);
            if (refused != null)
            {
                TempData["message"] = refused;
                return RedirectToAction("Login", "Account");
            }
            var result = await signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, false);
            if (result.Succeeded)
            {
                // A linked Microsoft account is found by a user name equal to its email claim, and
                // its LastAccessTime is saved.
                AppUser user = await userManager.FindByNameAsync(info.Principal.FindFirst(ClaimTypes.Email).Value);
                user.LastAccessTime = DateTime.Now;
                await userManager.UpdateAsync(user);
                return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            }
            else
            {
                string allowRes = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ALLOW_REGISTER")).SettingContent.ToLower().Trim();
                if (!allowRes.Equals("allow"))
                {
                    TempData["message"] = "Chức năng đăng ký đã bị khóa. Liên lạc quản trị viên.";
                    return RedirectToAction("Register", "Account");
                }
                AppUser user = new AppUser
                {
                    Email = info.Principal.FindFirst(ClaimTypes.Email).Value,
                    UserName = info.Principal.FindFirst(ClaimTypes.Email).Value
                };

                // Creates the account without a password; on success the same defaults, role and
                // link are applied as for the other providers.
                IdentityResult identresult = await userManager.CreateAsync(user);
                if (identresult.Succeeded)
                {
                    user.Avatar = @"\User\profile\noavatar.png";
                    user.FullName = "no name";
                    user.DateOfBirth = new DateTime(1999, 1, 1);
                    user.JoinedDate = DateTime.Now;
                    user.LastAccessTime = DateTime.Now;
                    user.Location = "";
                    user.City = "";
                    user.JobTitle = "";
                    user.Qualifications = "";
                    user.Education = "";
                    user.Skills = "";
                    user.Experience = "";
                    user.Notes = "";
                    user.GameServerID = 1;
                    user.GameServerName = "Đại Mạc";
                    user.InGame = "[Cập nhật]";
                    user.MyGolds = 0;
                    user.TitleColor = "#000000";
                    user.GoldLost = 0;
                    user.EXP_Per = 0;
                    user.EXP_Title = "";
                    await userManager.UpdateAsync(user);
                    string group = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("DEFAULT_GROUP")).SettingContent.Trim();
                    IdentityResult identresultgroup = await userManager.AddToRoleAsync(user, group);

                    // Links the Microsoft provider key to the new account before signing it in.
                    identresult = await userManager.AddLoginAsync(user, info);
                    if (identresult.Succeeded)
                    {
                        await signInManager.SignInAsync(user, false);

                        GlobalVar.CURRENT_APP_USER = user;
                        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
                    }
                }
                // This is the final fallback for a Microsoft registration whose creation or
                // linking did not succeed.
                return AccessDenied();
            }
        }
        #endregion
        #endregion       
    }
}
