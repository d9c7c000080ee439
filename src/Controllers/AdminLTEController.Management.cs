/*
 * Three admin pages, open to the SuperAdmins and Admins roles, each show the account general rows
 * of one GeneralType, newest CreatedDate first, through the shared GeneralsOfType query.
 */
using System.Linq;
using CalviVel.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers
{
    // The request queues that ApproveImportGold, DenyExportGold and CancelDonate return to.
    public partial class AdminLTEController : Controller
    {
        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        public IActionResult ImportGoldManagement() => View(GeneralsOfType("NAP_GOLD"));

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        public IActionResult ExportGoldManagement() => View(GeneralsOfType("RUT_GOLD"));

        [HttpGet]
        [Authorize(Roles = "SuperAdmins, Admins")]
        public IActionResult DonateManagement() => View(GeneralsOfType("DONATE"));

        /// <summary>
        /// The query is returned unexecuted, so the filter and sort run only when the view
        /// enumerates its model.
        /// </summary>
        private IQueryable<TblAccountGeneral> GeneralsOfType(string type) =>
            accGeneralRepository.Generals.Where(g => g.GeneralType.Equals(type)).OrderByDescending(g => g.CreatedDate);
    }
}
