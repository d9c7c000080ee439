using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalviVel.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using PaulMiami.AspNetCore.Mvc.Recaptcha;

namespace CalviVel.Controllers
{
    // Helpers that the actions of AdminLTEController share.
    public partial class AdminLTEController : Controller
    {
        private ApplicationDbContext _db => accGeneralRepository.AccountGeneralDbContext;

        private IQueryable<AspNetRolesExtend> rolesNameExtend => roleExtendRepository.RoleExtends.Include(e => e.Role);

        private void Errors(IdentityResult result) => AddErrorsFromResult(result);

        // Moves the roll on from the status it was read with in one statement, so that of two requests
        // (a double click) only one closes or settles it; false when the other one moved it first.
        private bool ClaimRoll(TblRoll roll, int newStatus) =>
            rollRepository.Rolls.Where(r => r.RollID == roll.RollID && r.RollStatus == roll.RollStatus)
                .ExecuteUpdate(s => s.SetProperty(r => r.RollStatus, newStatus)) == 1;

        // Gives a claimed roll back its status: some winners are still unpaid, and finishing it again pays them.
        private void ReleaseRoll(TblRoll roll) =>
            rollRepository.Rolls.Where(r => r.RollID == roll.RollID)
                .ExecuteUpdate(s => s.SetProperty(r => r.RollStatus, roll.RollStatus));

        // The "I'm not a robot" box of the form posts g-recaptcha-response; the reCAPTCHA stand-in checks it.
        private Task<bool> CheckRecaptcha(HttpRequest request, string connectionString)
        {
            return new RecaptchaValidationService().ValidateResponseAsync(request.Form["g-recaptcha-response"],
                request.HttpContext.Connection.RemoteIpAddress?.ToString());
        }

        // The role order that RolesManager lists, highest first.
        private bool IsRoleHightThanUser(string roleOfCurrent, string roleOfUser)
        {
            // A lower index ranks higher.
            List<string> order = new List<string> { "SuperAdmins", "Admins", "Moderators", "Roller",
                "Vip5", "Vip4", "Vip3", "Vip2", "Vip1", "Vip0", "Promotion", "Test" };
            int current = order.IndexOf(roleOfCurrent);
            int user = order.IndexOf(roleOfUser);
            // An unlisted current role outranks nobody. An unlisted user role is outranked by any
            // listed role. Equal roles give false. For example, Admins (1) over Vip3 (7) is true,
            // and the reverse is false.
            return current >= 0 && (user < 0 || current < user);
        }

        // Stores the file in folder (under AppSettings.WebApiRootFolder); answers its URL.
        private async Task<string> FileManager(string folder, IFormFile file)
        {
            Directory.CreateDirectory(folder);
            // The prefix is exact to the second. The same file name uploaded twice within one
            // second overwrites the first, because of FileMode.Create. GetFileName drops any
            // directory part sent by the client.
            string name = DateTime.Now.ToString("yyyyMMddHHmmss_") + Path.GetFileName(file.FileName);
            using (Stream stream = new FileStream(Path.Combine(folder, name), FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            // folder has to start with WebApiRootFolder and end with a separator. Otherwise the
            // returned path runs folder and name together.
            return folder.Substring(AppSettings.WebApiRootFolder.Length) + name;
        }

        // One row for each user whose every role ranks below one of the current user's roles.
        private IEnumerable<AppUserRoles> GetListUserInRoles(AppUser currentUser, List<AppUserRoles> userRoles)
        {
            List<string> mine = userRoles.Where(r => r.UserId == currentUser.Id).Select(r => r.Role.Name).ToList();
            // A user with no rows in userRoles never appears. Every role of a listed user must be
            // outranked by some role of the current user. Only the first row of each user is
            // returned.
            return userRoles.GroupBy(r => r.UserId)
                .Where(g => g.Key != currentUser.Id && g.All(r => mine.Any(m => IsRoleHightThanUser(m, r.Role.Name))))
                .Select(g => g.First()).ToList();
        }
    }
}
