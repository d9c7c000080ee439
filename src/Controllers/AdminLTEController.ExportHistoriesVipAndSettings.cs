/*
 * Handles a signed-in user's gold withdrawal, either as a form post that returns a text file or as
 * a JSON call. It also records tai/xiu bets, lists a user's deposit, withdrawal and play history,
 * and lets admin roles reset or recompute VIP role data and edit settings rows. Money actions
 * write TblAccountGeneral rows through accGeneralRepository, tagged with a GeneralType string and
 * a GeneralStatus; InitReqNotify counts the rows with status 1. Each bet saves its
 * TblAccountGeneral row first and then a TblOutRange row, which the non-V2 actions link back to it
 * by the id handed to a save callback. VIP actions walk the extended roles in Orders order,
 * skipping SuperAdmins, Admins and Moderators, and update each member through userManager.
 * Settings actions look up one TblSettings row by SettingCode, overwrite its SettingContent and
 * report OK or NG through TempData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CalviVel.Models;
using CalviVel.Models.ViewModels;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using CalviVel.Infrastructure;
using Google.Apis.Analytics.v3;
using Google.Apis.Services;
using Google.Apis.Analytics.v3.Data;
using System.Security.Cryptography.X509Certificates;
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;
using CalviVel.Models.ViewModels.GLive;

namespace CalviVel.Controllers {
    public partial class AdminLTEController : Controller {
        /// <summary>
        /// AutoValidateAntiforgeryToken only checks unsafe HTTP methods, so on this and the other
        /// GET actions it has no effect; on the POST actions it requires a valid antiforgery token.
        /// </summary>
        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserExportGold() {
            // Builds the withdrawal form model from the current user and the EXPORT_GUIDE setting,
            // which the view shows as instructions.
            ExportGoldViewModel model = new ExportGoldViewModel();
            model.C_USER = CurrentUserOnly();
            // FirstOrDefault yields null when no EXPORT_GUIDE row exists, so the view must
            // tolerate a null guide.
            model.ExportGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("EXPORT_GUIDE"));

            return View(model);
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UserExportGold(ExportGoldViewModel model) {
            // On invalid input the form is re-rendered with its data, after C_USER and ExportGuide
            // are refilled, because those two are not posted back.
            if(ModelState.IsValid) {
                // Get C_USER
                AppUser cUser = CurrentUserOnly();
                // Rejects zero, negative and over-balance amounts against MyGolds before anything
                // is written; for example, with 50 in MyGolds, a request for 60 fails here and a
                // request for 50 passes.
                if(model.ExportGold <= 0 || cUser.MyGolds < model.ExportGold) {
                    TempData["type"] = "NG";
                    TempData["message"] = "Số lượng Gold không đủ.";

                    return RedirectToAction("UserExportGold", "AdminLTE");
                }

                // Transaction Type for PLAY = 0; NAP GOLD = 1, RUT GOLD = 2, BO CONG GOLD = 3, BO TRU GOLD = 4, HOAN TRA GOLD = 5, CHUYEN TIEN = 6;
                AccountGeneralStatic accStatic = new AccountGeneralStatic(accGeneralRepository, tranRepository);
                // The balance change goes through AccountGeneralStatic, which is built over both
                // repositories, and is tagged with the WithdrawGold transaction type.
                await accStatic.Change_UserGold_With_Transaction(cUser.Id, model.ExportGold, (int)AccountGeneralStatic.TransactionGoldTypeEnum.WithdrawGold);

                // Create Transaction Acount
                TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                accUserGeneral.UserID = cUser.Id;
                accUserGeneral.GeneralAmount = model.ExportGold;
                // RUT_GOLD is the type string that UserHistoryExportGold and InitReqNotify filter
                // on, so it must match exactly.
                accUserGeneral.GeneralType = "RUT_GOLD";
                accUserGeneral.CreatedDate = DateTime.Now;
                // Status 1 is what InitReqNotify counts as a pending request, so a new withdrawal
                // shows up in that count.
                accUserGeneral.GeneralStatus = 1;
                // Wait() blocks until the save finishes, so the record exists before the response
                // is built.
                accGeneralRepository.SaveGeneralAsync(accUserGeneral).Wait();

                // Create File Export
                StringWriter strWriter = null;
                // The bank name is matched by substring, ignoring case, so "MBBank Hanoi" counts
                // as Mbbank; a null ExportBank makes the comparison false, and strWriter stays
                // null.
                if(model.ExportBank?.IndexOf("Mbbank", StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    // Loại Mbbank
                    strWriter = new StringWriter();
                    strWriter.WriteLine("------ THONG TIN RUT MBBANK -------");
                    strWriter.WriteLine("So tien rut: " + model.ExportGold);
                    strWriter.WriteLine("Ngan hang: " + model.ExportBank);
                    strWriter.WriteLine("So tai khoan: " + model.ExportNumber);
                    strWriter.WriteLine("Ten tai khoan: " + model.ExportMotor);
                    strWriter.WriteLine("Tel: " + cUser.PhoneNumber);
                    strWriter.WriteLine("------ HET -------");
                }
                // This check runs even when the Mbbank block already matched, so a bank name
                // containing both words ends up with the MoMo text.
                if(model.ExportBank?.IndexOf("MoMo", StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    // Loại có số Momo
                    strWriter = new StringWriter();
                    strWriter.WriteLine("------ THONG TIN RUT MoMo -------");
                    strWriter.WriteLine("So tien rut: " + model.ExportGold);
                    strWriter.WriteLine("Ngan hang: " + model.ExportBank);
                    strWriter.WriteLine("So tai khoan: " + model.ExportNumber);
                    strWriter.WriteLine("Ten tai khoan: " + model.ExportMotor);
                    strWriter.WriteLine("Tel: " + cUser.PhoneNumber);
                    strWriter.WriteLine("------ HET -------");
                }
                // strWriter is non-null only when one of the two bank names matched; otherwise the
                // user is redirected back to the form with an error.
                if(strWriter != null) {
                    // Sends the withdrawal details as a UTF-8 plain-text download whose file name
                    // carries the current short date in the server's culture format.
                    return File(System.Text.Encoding.UTF8.GetBytes(strWriter.ToString()), "text/plain; charset=utf-8", "rut_gold_" + DateTime.Now.ToShortDateString() + ".txt");
                } else {
                    TempData["type"] = "NG";
                    TempData["message"] = "Lỗi bất ngờ, không tạo file Export.";

                    return RedirectToAction("UserExportGold", "AdminLTE");
                }
            } else {
                TempData["type"] = "NG";
                TempData["message"] = "Lỗi dữ liệu nhập.";

                model.C_USER = CurrentUserOnly();
                model.ExportGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("EXPORT_GUIDE"));

                return View(model);
            }
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> UserExportGoldJson(ExportGoldData edata)
        {
            // The JSON variant takes its data from ExportGoldData and returns an ObjectResult with
            // no status code set. That result is a 200 response, so the client tells success from
            // failure by whether the body has a Success or an Error key.
            if(ModelState.IsValid)
            {
                // Get C_USER
                AppUser cUser = CurrentUserOnly();

                // Transaction Type for PLAY = 0; NAP GOLD = 1, RUT GOLD = 2, BO CONG GOLD = 3, BO TRU GOLD = 4, HOAN TRA GOLD = 5, CHUYEN TIEN = 6;
                AccountGeneralStatic accStatic = new AccountGeneralStatic(accGeneralRepository, tranRepository);

                // Same balance rule as the form action: the amount must be positive and at most
                // MyGolds, so 0 and overdrafts fall through to the Error reply.
                if(edata.ExportAmount > 0 && cUser.MyGolds >= edata.ExportAmount)
                {
                    // In this action the amount is passed negated to
                    // Change_UserGold_With_Transaction.
                    await accStatic.Change_UserGold_With_Transaction(cUser.Id, -edata.ExportAmount, (int)AccountGeneralStatic.TransactionGoldTypeEnum.WithdrawGold);
                    
                    // Create Transaction Acount
                    TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                    accUserGeneral.UserID = cUser.Id;
                    accUserGeneral.GeneralAmount = edata.ExportAmount;
                    accUserGeneral.GeneralType = "RUT_GOLD";
                    accUserGeneral.CreatedDate = DateTime.Now;
                    accUserGeneral.GeneralStatus = 1;
                    // Instead of producing a file, this action stores the payout details on the
                    // record itself: the account number goes in UserComment, the account name in
                    // UserCommentSource and the bank in AdminComment.
                    accUserGeneral.UserComment = edata.ExportNumber;
                    accUserGeneral.UserCommentSource = edata.ExportName;
                    accUserGeneral.AdminComment = edata.ExportBank;
                    accGeneralRepository.SaveGeneralAsync(accUserGeneral).Wait();

                    // Return to Client
                    return new ObjectResult(new { Success = "OK"});
                }
                else
                {
                    return new ObjectResult(new {Error = "Số lượng Gold không đủ."});
                }
            }
            else
            {
                return new ObjectResult(new {Error = "Dữ liệu client không chính xác."});
            }
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ProcessingPlayTaiGold(PlayTaiData ptaidata)
        {
            // A Tai bet must be at most 20 and carry no Xiu stake; because of the PlayXiu == 0
            // rule, a request staking both sides is rejected as invalid.
            if(ModelState.IsValid && ptaidata.PlayTai <= 20 && ptaidata.PlayXiu == 0)
            {
                AppUser cUser = CurrentUserOnly();
                // The stake is checked against Cash, not against MyGolds as in the withdrawal
                // actions.
                if(ptaidata.PlayTai > cUser.Cash)
                {
                    return new ObjectResult(new {Err = "Bạn không đủ Gold trong tài khoản để chơi."});
                }
                
                // Create Transaction for Account
                TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                accUserGeneral.UserID = cUser.Id;
                accUserGeneral.GeneralAmount = ptaidata.PlayTai;
                accUserGeneral.GeneralType = "PLY_TAI_XIU";
                accUserGeneral.CreatedDate = DateTime.Now;
                accUserGeneral.GeneralStatus = 1; // Thông qua sẽ hiển thị
                // UserComment stores PlayMap passed through the Filtering extension with 'S',
                // while the TblOutRange row below keeps the unfiltered PlayMap.
                accUserGeneral.UserComment = ptaidata.PlayMap.Filtering('S');
                accUserGeneral.AdminComment = "BoPhieu";

                int accID = 0;
                // The callback receives an int from SaveGeneralAsync and keeps it in accID, which
                // becomes GeneralRef below; because the save is awaited, accID is set before the
                // TblOutRange row is built.
                await accGeneralRepository.SaveGeneralAsync(accUserGeneral, res => { accID = res; });
                
                // Ghi chep du lieu vao TblOutRange
                TblOutRange tblOutR = new TblOutRange();
                // The cast to int keeps only the integer part of PlayTai.
                tblOutR.PlayTAI = (int)ptaidata.PlayTai;
                tblOutR.PlayXIU = 0;
                tblOutR.CreatedDate = DateTimeOffset.Now;
                // FinalStatus 2 is the value every bet action in this file writes when it creates
                // the row.
                tblOutR.FinalStatus = 2; // Exist
                tblOutR.GeneralRef = accID;
                tblOutR.PlayMap = ptaidata.PlayMap;
                tblOutR.MissClub = 0;
                // The TblOutRange save is neither awaited nor given a callback, and the success
                // reply follows straight after it.
                accGeneralRepository.SaveTblOutRange(tblOutR);

                return new ObjectResult(new { Suc = "Đặt Tài Thành Công"});
            }
            else
            {
                return new ObjectResult(new {Err = "Dữ liệu Client không hợp lệ"});
            }
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ProcessingPlayXiuGold(PlayXiuData pxiudata)
        {
            // Mirror of the Tai action with the sides swapped: PlayXiu must be at most 20 and
            // PlayTai must be 0.
            if(ModelState.IsValid && pxiudata.PlayXiu <= 20 && pxiudata.PlayTai == 0)
            {
                AppUser cUser = CurrentUserOnly();
                // As on the Tai side, the stake is compared with Cash.
                if(pxiudata.PlayXiu > cUser.Cash)
                {
                    return new ObjectResult(new {Err = "Bạn không đủ Gold trong tài khoản để chơi."});
                }
                
                // Create Transaction for Account
                TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                accUserGeneral.UserID = cUser.Id;
                accUserGeneral.GeneralAmount = pxiudata.PlayXiu;
                accUserGeneral.GeneralType = "PLY_TAI_XIU";
                accUserGeneral.CreatedDate = DateTime.Now;
                accUserGeneral.GeneralStatus = 1; // Thông qua sẽ hiển thị
                accUserGeneral.UserComment = pxiudata.PlayMap.Filtering('S');
                accUserGeneral.AdminComment = "BoPhieu";
                
                int accID = 0;
                // The generated id again arrives through the callback and is stored as GeneralRef
                // on the TblOutRange row.
                await accGeneralRepository.SaveGeneralAsync(accUserGeneral, res => { accID = res;});

                // Ghi chep du lieu vao TblOutRange
                TblOutRange tblOutR = new TblOutRange();
                tblOutR.PlayTAI = 0;
                tblOutR.PlayXIU = (int)pxiudata.PlayXiu;
                // This side stamps CreatedDate with DateTime.Now, while the Tai action uses
                // DateTimeOffset.Now.
                tblOutR.CreatedDate = DateTime.Now;
                tblOutR.FinalStatus = 2; // Exist
                tblOutR.GeneralRef = accID;
                tblOutR.PlayMap = pxiudata.PlayMap;
                tblOutR.MissClub = 0;
                accGeneralRepository.SaveTblOutRange(tblOutR);

                return new ObjectResult(new { Suc = "Đặt Xỉu Thành Công"});
            }
            else
            {
                return new ObjectResult(new {Err = "Dữ liệu Client không hợp lệ"});
            }
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ProcessingPlayTaiGoldV2(PlayTaiData ptaidata)
        {
            // V2 applies the same validation and Cash check as ProcessingPlayTaiGold; it differs
            // only in how the two rows are linked.
            if(ModelState.IsValid && ptaidata.PlayTai <= 20 && ptaidata.PlayXiu == 0)
            {
                AppUser cUser = CurrentUserOnly();
                if(ptaidata.PlayTai > cUser.Cash)
                {
                    return new ObjectResult(new {Err = "Bạn không đủ Gold trong tài khoản để chơi."});
                }
                
                // Create Transaction for Account
                TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                accUserGeneral.UserID = cUser.Id;
                accUserGeneral.GeneralAmount = ptaidata.PlayTai;
                accUserGeneral.GeneralType = "PLY_TAI_XIU";
                accUserGeneral.CreatedDate = DateTime.Now;
                accUserGeneral.GeneralStatus = 1; // Thông qua sẽ hiển thị
                accUserGeneral.UserComment = ptaidata.PlayMap.Filtering('S');
                accUserGeneral.AdminComment = "BoPhieu";

                // No callback is passed here, so the id of the saved row is not captured.
                await accGeneralRepository.SaveGeneralAsync(accUserGeneral);
                
                // Ghi chep du lieu vao TblOutRange
                TblOutRange tblOutR = new TblOutRange();
                tblOutR.PlayTAI = (int)ptaidata.PlayTai;
                tblOutR.PlayXIU = 0;
                tblOutR.CreatedDate = DateTimeOffset.Now;
                tblOutR.FinalStatus = 2; // Exist
                // With no captured id, GeneralRef is set to 0 rather than to the TblAccountGeneral
                // row saved above.
                tblOutR.GeneralRef = 0;
                tblOutR.PlayMap = ptaidata.PlayMap;
                tblOutR.MissClub = 0;
                accGeneralRepository.SaveTblOutRange(tblOutR);

                return new ObjectResult(new { Suc = "Đặt Tài Thành Công"});
            }
            else
            {
                return new ObjectResult(new {Err = "Dữ liệu Client không hợp lệ"});
            }
        }

        [HttpPost]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ProcessingPlayXiuGoldV2(PlayXiuData pxiudata)
        {
            // V2 Xiu uses the same rules as ProcessingPlayXiuGold: a stake of at most 20, PlayTai
            // equal to 0 and a stake no larger than Cash.
            if(ModelState.IsValid && pxiudata.PlayXiu <= 20 && pxiudata.PlayTai == 0)
            {
                AppUser cUser = CurrentUserOnly();
                if(pxiudata.PlayXiu > cUser.Cash)
                {
                    return new ObjectResult(new {Err = "Bạn không đủ Gold trong tài khoản để chơi."});
                }
                
                // Create Transaction for Account
                TblAccountGeneral accUserGeneral = new TblAccountGeneral();
                accUserGeneral.UserID = cUser.Id;
                accUserGeneral.GeneralAmount = pxiudata.PlayXiu;
                accUserGeneral.GeneralType = "PLY_TAI_XIU";
                accUserGeneral.CreatedDate = DateTime.Now;
                accUserGeneral.GeneralStatus = 1; // Thông qua sẽ hiển thị
                accUserGeneral.UserComment = pxiudata.PlayMap.Filtering('S');
                accUserGeneral.AdminComment = "BoPhieu";
                
                await accGeneralRepository.SaveGeneralAsync(accUserGeneral);

                // Ghi chep du lieu vao TblOutRange
                TblOutRange tblOutR = new TblOutRange();
                tblOutR.PlayTAI = 0;
                tblOutR.PlayXIU = (int)pxiudata.PlayXiu;
                tblOutR.CreatedDate = DateTime.Now;
                tblOutR.FinalStatus = 2; // Exist
                // As in the Tai V2 action, GeneralRef is 0 because the save above returned no id
                // to this code.
                tblOutR.GeneralRef = 0;
                tblOutR.PlayMap = pxiudata.PlayMap;
                tblOutR.MissClub = 0;
                accGeneralRepository.SaveTblOutRange(tblOutR);

                return new ObjectResult(new { Suc = "Đặt Xỉu Thành Công"});
            }
            else
            {
                return new ObjectResult(new {Err = "Dữ liệu Client không hợp lệ"});
            }
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserHistoryImportGold()
        {
            // Get C_USER
            AppUser cUser = CurrentUserOnly();

            // The query is handed to the view unexecuted, so it runs when the view enumerates it;
            // only NAP_GOLD rows of the current user are included, in store order.
            IQueryable<TblAccountGeneral> genNap = accGeneralRepository.Generals.Where(a => a.UserID == cUser.Id && a.GeneralType.Equals("NAP_GOLD"));

            return View(genNap);
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserHistoryExportGold()
        {
            // Get C_USER
            AppUser cUser = CurrentUserOnly();
            
            // Lists the current user's RUT_GOLD rows, which both withdrawal actions create, with
            // no explicit ordering.
            IQueryable<TblAccountGeneral> genRut = accGeneralRepository.Generals.Where(a => a.UserID == cUser.Id && a.GeneralType.Equals("RUT_GOLD"));

            return View(genRut);
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserHistoryPlayGold()
        {
            // Get C_USER
            AppUser cUser = CurrentUserOnly();

            // Play history reads gold transactions rather than account rows and sorts them newest
            // first by CreatedDate.
            IQueryable<TblGoldTransaction> transactionCUser = tranRepository.Transactions.Where(t => t.UserID == cUser.Id).OrderByDescending(t => t.CreatedDate);

            return View(transactionCUser);
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult UserHistoryWinGold()
        {
            // Get C_USER
            AppUser cUser = CurrentUserOnly();

            // Same source and order as the play history, limited to transactions with IsWIN set.
            IQueryable<TblGoldTransaction> transactionCUser = tranRepository.Transactions.Where(t => t.UserID == cUser.Id && t.IsWIN == true).OrderByDescending(t => t.CreatedDate);

            return View(transactionCUser);
        }

        [HttpGet]
        [Authorize]
        [AutoValidateAntiforgeryToken]
        public IActionResult InitReqNotify() {
            // The counts are not filtered by user, so they cover every status-1 request of each
            // type across all accounts; each Count runs as its own query.
            int importPending = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("NAP_GOLD")).Count();
            int exportPending = accGeneralRepository.Generals.Where(g => g.GeneralStatus == 1 && g.GeneralType.Equals("RUT_GOLD")).Count();

            return Json(new {ImportCount = importPending, ExportCount = exportPending});
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult ResetVipAccounts()
        {
            // Shows one RoleUsersCollection per non-admin role, with its image, member count and
            // member names, so an admin can see what the POST reset will clear.
            ResetVipViewModel model = new ResetVipViewModel();
            model.Collections = new System.Collections.Generic.List<RoleUsersCollection>();

            // Lay tat ca cac role tru Admins, Moderators, SuperAdmins
            var allRoles = roleExtendRepository.RoleExtends.OrderBy(r => r.Orders).ToList();
            RoleUsersCollection col;
            System.Collections.Generic.List<AppUser> tempUsers;
            foreach(AspNetRolesExtend rExt in allRoles)
            {
                // The names are compared with ordinal, case-sensitive Equals, so a role is skipped
                // only when its name matches exactly.
                if(!rExt.RoleName.Equals("SuperAdmins") && !rExt.RoleName.Equals("Admins") && !rExt.RoleName.Equals("Moderators"))
                {
                    col = new RoleUsersCollection();
                    col.RoleName = rExt.RoleName;
                    col.RoleAvatar = rExt.RoleImg;
                    // Calling Result blocks on the async user lookup inside this synchronous
                    // action.
                    tempUsers = userManager.GetUsersInRoleAsync(rExt.RoleName).Result.ToList();
                    col.RoleMemberCount = tempUsers.Count;
                    col.RoleMemeberList = string.Empty;

                    // Each InGame name is appended with a trailing ", ": members "A" and "B" give
                    // "A, B, ", which the trim below turns into "A, B".
                    foreach(AppUser u in tempUsers)
                    {
                        col.RoleMemeberList += u.InGame + ", ";
                    }

                    // The trim runs only for a non-empty list, since Substring with length -2 on
                    // an empty string would throw.
                    if(!col.RoleMemeberList.Equals(""))
                    {
                        col.RoleMemeberList = col.RoleMemeberList.Substring(0, col.RoleMemeberList.Length - 2);
                    }

                    // Add to Collection
                    model.Collections.Add(col);
                }
            }

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ResetVipAccounts(int id)
        {
            // Get C_User
            AppUser cUser = CurrentUserOnly();

            IQueryable<AspNetRolesExtend> allRoles = roleExtendRepository.RoleExtends.OrderBy(r => r.Orders);
            // Each role's member list is copied with ToList before the inner loop, so removing
            // members from the role does not change the list being walked.
            foreach(AspNetRolesExtend rExt in allRoles.ToList())
            {
                if(!rExt.RoleName.Equals("SuperAdmins") && !rExt.RoleName.Equals("Admins") && !rExt.RoleName.Equals("Moderators"))
                {
                    var tempUsers = userManager.GetUsersInRoleAsync(rExt.RoleName).Result.ToList();
                    foreach(AppUser u in tempUsers)
                    {
                        // The user leaves the role first, and then all four Sporting fields are
                        // zeroed and saved with UpdateAsync; the results of RemoveFromRoleAsync
                        // and UpdateAsync are not checked.
                        await userManager.RemoveFromRoleAsync(u, rExt.RoleName);

                        u.SportingTai = 0;
                        u.SportingXiu = 0;
                        u.SportingVIPWeek = 0;
                        u.SportingVIPWeekKeep = 0;
                        await userManager.UpdateAsync(u);
                    }
                }
            }

            TempData["type"] = "OK";
            TempData["message"] = "Reset các vị trí thành công !!!";

            return this.RedirectToAction("ResetVipAccounts", "AdminLTE");
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SyncVipAccounts()
        {
            // Builds the same per-role member overview as the reset page, so the admin can see
            // which members the sync will recompute.
            SyncVipViewModel model = new SyncVipViewModel();
            model.Collections = new System.Collections.Generic.List<RoleUsersCollection>();

            // Lay tat ca cac role tru Admins, Moderators, SuperAdmins
            var allRoles = roleExtendRepository.RoleExtends.OrderBy(r => r.Orders).ToList();
            RoleUsersCollection col;
            System.Collections.Generic.List<AppUser> tempUsers;
            foreach(AspNetRolesExtend rExt in allRoles)
            {
                if(!rExt.RoleName.Equals("SuperAdmins") && !rExt.RoleName.Equals("Admins") && !rExt.RoleName.Equals("Moderators"))
                {
                    col = new RoleUsersCollection();
                    col.RoleName = rExt.RoleName;
                    col.RoleAvatar = rExt.RoleImg;
                    tempUsers = userManager.GetUsersInRoleAsync(rExt.RoleName).Result.ToList();
                    col.RoleMemberCount = tempUsers.Count;
                    col.RoleMemeberList = string.Empty;

                    foreach(AppUser u in tempUsers)
                    {
                        col.RoleMemeberList += u.InGame + ", ";
                    }

                    // As on the reset page, the trailing ", " is cut only when at least one name
                    // was added.
                    if(!col.RoleMemeberList.Equals(""))
                    {
                        col.RoleMemeberList = col.RoleMemeberList.Substring(0, col.RoleMemeberList.Length - 2);
                    }

                    // Add to Collection
                    model.Collections.Add(col);
                }
            }

            return View(model);
        }
        
        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins, Moderators")]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> SyncVipAccounts(int id)
        {
            // The recalculation is awaited in full before the success message is set and the
            // redirect is sent.
            await this.ReCalculateVIP_Ver2();

            TempData["type"] = "OK";
            TempData["message"] = "Reset các vị trí thành công !!!";

            return this.RedirectToAction("SyncVipAccounts", "AdminLTE");
        }

        private async Task<bool> ReCalculateVIP()
        {
            var allRoles = roleExtendRepository.RoleExtends.OrderBy(r => r.Orders).ToList();

            foreach(AspNetRolesExtend rExt in allRoles)
            {
                if(!rExt.RoleName.Equals("SuperAdmins") && !rExt.RoleName.Equals("Admins") && !rExt.RoleName.Equals("Moderators"))
                {
                    var tempUsers = userManager.GetUsersInRoleAsync(rExt.RoleName).Result.ToList();
                    foreach(AppUser u in tempUsers)
                    { 
                        u.SportingTai = rExt.RatioTai;
                        u.SportingXiu = rExt.RatioXiu;
                        await userManager.UpdateAsync(u);
                    } // END FE TempUser
                } // END IF
            } // END FE AllRoles

            return true;
        }

        /// <summary>
        /// Gives each member of a non-admin role Tai and Xiu values derived from the role's
        /// RatioTai and RatioXiu, and sets both weekly VIP counters. It always returns true.
        /// </summary>
        private async Task<bool> ReCalculateVIP_Ver2()
        {
            var allRoles = roleExtendRepository.RoleExtends.OrderBy(r => r.Orders).ToList();

            int tmpPointTaiVIP = 0;
            int tmpPointXiuVIP = 0;
            foreach(AspNetRolesExtend rExt in allRoles)
            {
                if(!rExt.RoleName.Equals("SuperAdmins") && !rExt.RoleName.Equals("Admins") && !rExt.RoleName.Equals("Moderators"))
                {
                    var tempUsers = userManager.GetUsersInRoleAsync(rExt.RoleName).Result.ToList();
                    foreach(AppUser u in tempUsers)
                    {
                        // Integer division truncates. If the divisor were 10, a RatioTai of 35
                        // would give 3, and a RatioTai of 7 would give 0.
                        tmpPointTaiVIP = rExt.RatioTai / GlobalEnvironment.GLOBAL_RATIO_MONEY_TIEN;
                        
                        // A quotient of 0 falls back to the raw ratio, so in the example above a
                        // RatioTai of 7 would store 7 and a RatioTai of 35 would store 3.
                        u.SportingTai = tmpPointTaiVIP == 0 ? rExt.RatioTai : tmpPointTaiVIP;

                        tmpPointXiuVIP = rExt.RatioXiu / GlobalEnvironment.GLOBAL_RATIO_MONEY_TIEN;
                        
                        u.SportingXiu = tmpPointXiuVIP == 0 ? rExt.RatioXiu : tmpPointXiuVIP;
                        
                        // The weekly value is the larger quotient plus one, using the quotients
                        // rather than the fallback values stored above. For example, quotients 3
                        // and 5 give 6, and two zero quotients give 1.
                        u.SportingVIPWeek = tmpPointTaiVIP > tmpPointXiuVIP ? (tmpPointTaiVIP + 1) : (tmpPointXiuVIP + 1);
                        // SportingVIPWeekKeep gets the same value as SportingVIPWeek.
                        u.SportingVIPWeekKeep = tmpPointTaiVIP > tmpPointXiuVIP ? (tmpPointTaiVIP + 1) : (tmpPointXiuVIP + 1);
                        await userManager.UpdateAsync(u);
                    } // END FE TempUser
                } // END IF
            } // END FE AllRoles

            return true;
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SetStreamURL()
        {
            // The view receives null when no LIVE_STREAM row exists.
            TblSettings streamUrl = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("LIVE_STREAM"));
            return View(streamUrl);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult SetStreamURL(TblSettings setting)
        {
            TblSettings originSetting = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("LIVE_STREAM"));

            if(originSetting != null)
            {
                // A null submission is stored as an empty string, and surrounding whitespace is
                // removed before saving.
                originSetting.SettingContent = (setting.SettingContent ?? "").Trim();
                settingRepository.SaveSetting(originSetting);

                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu Stream URL thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Có lỗi xảy ra trong quá trình lưu. Liên lạc quản trị viên.";
            }
            // The view is rendered from the posted object, not from the saved row, so it shows the
            // untrimmed input.
            return View(setting);
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult ImExGuide()
        {
            // Both guides are loaded for one page; either may be null when its row is missing.
            TblSettings importGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("IMPORT_GUIDE"));
            TblSettings exportGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("EXPORT_GUIDE"));

            ImExGuideViewModel model = new ImExGuideViewModel() { 
                ImportGuide = importGuide, 
                ExportGuide = exportGuide
            };

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult ImportGuide(string guideContent)
        {
            TblSettings importGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("IMPORT_GUIDE"));

            if(importGuide != null)
            {
                // The content is stored exactly as posted, with no trimming, and may be null.
                importGuide.SettingContent = guideContent;
                settingRepository.SaveSetting(importGuide);
                
                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu hướng dẫn Nạp Gold thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Thiết lập không tồn tại. Liên lạc quản trị viên.";
            }

            // Redirecting after the post sends the browser back to the combined guide page, so a
            // refresh does not resubmit the form.
            return this.RedirectToAction("ImExGuide", "AdminLTE");
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult ExportGuide(string guideContent)
        {
            TblSettings exportGuide = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("EXPORT_GUIDE"));

            if(exportGuide != null)
            {
                // Same handling as ImportGuide, but for the EXPORT_GUIDE row that the withdrawal
                // form displays.
                exportGuide.SettingContent = guideContent;
                settingRepository.SaveSetting(exportGuide);
                
                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu hướng dẫn Rút Gold thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Thiết lập không tồn tại. Liên lạc quản trị viên.";
            }

            return this.RedirectToAction("ImExGuide", "AdminLTE");
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult WebNofitication()
        {
            // The view relies on position: index 0 holds NOTIFICATION and index 1 holds
            // ROLLING_DETAIL_NOTE, and either entry is null when its row is missing.
            var model = new System.Collections.Generic.List<TblSettings>();
            TblSettings notification = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("NOTIFICATION"));
            TblSettings notificationRD = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ROLLING_DETAIL_NOTE"));
            model.Add(notification);
            model.Add(notificationRD);

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult WebNofitication(string notification)
        {
            TblSettings notifi = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("NOTIFICATION"));

            if(notifi != null)
            {
                // Only the NOTIFICATION row is changed here; the rolling-detail note has its own
                // action below.
                notifi.SettingContent = notification;
                settingRepository.SaveSetting(notifi);
                
                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu thông báo thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Thiết lập không tồn tại. Liên lạc quản trị viên.";
            }

            return this.RedirectToAction("WebNofitication", "AdminLTE");
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult WebNofiticationRD(string notificationRD)
        {
            TblSettings notifiRD = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ROLLING_DETAIL_NOTE"));

            if(notifiRD != null)
            {
                // Updates ROLLING_DETAIL_NOTE and then returns to the same notification page that
                // lists both settings.
                notifiRD.SettingContent = notificationRD;
                settingRepository.SaveSetting(notifiRD);
                
                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu thông báo thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Thiết lập không tồn tại. Liên lạc quản trị viên.";
            }

            return this.RedirectToAction("WebNofitication", "AdminLTE");
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult WebNote()
        {
            TblSettings adnote = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ADMIN_NOTE"));

            return View(adnote);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmins, Admins")]
        [AutoValidateAntiforgeryToken]
        public IActionResult WebNote(string ckeditorcontent)
        {
            TblSettings adnote = settingRepository.Settings.FirstOrDefault(s => s.SettingCode.Equals("ADMIN_NOTE"));

            if(adnote != null)
            {
                // The posted editor HTML is stored as-is.
                adnote.SettingContent = ckeditorcontent;
                settingRepository.SaveSetting(adnote);
                
                TempData["type"] = "OK";
                TempData["message"] = "Đã lưu chú ý thành công.";
            }
            else
            {
                TempData["type"] = "NG";
                TempData["message"] = "Thiết lập không tồn tại. Liên lạc quản trị viên.";
            }

            // Unlike the other settings actions this one renders the view directly, so in the NG
            // branch the model is null.
            return View(adnote);
        }
    }
}
