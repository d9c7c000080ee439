/*
 * Form model for an admin gold export: a username, an amount and a reason.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class ExportGoldByAdminViewModel
    {
        /// <summary>
        /// An empty username fails validation and shows this message.
        /// </summary>
        [Required(ErrorMessage = "Hãy nhập tài khoản người chơi.")]
        public string AdminExport_Username { get; set; }
        public int AdminExport_NumberOfGold { get; set; }
        public string AdminExport_ReasonForExport { get; set; }
    }
}
