/*
 * Data for a user's export page. It holds the current user, the export guide setting, the amount
 * and reason fields, and the bank details.
 */
using System.ComponentModel.DataAnnotations;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class ExportGoldViewModel
    {
        public AppUser C_USER { get; set; }
        public TblSettings ExportGuide { get; set; }
        public int UserExportGold_NumberOfGold { get; set; }
        /// <summary>
        /// During binding, an empty reason stays an empty string instead of becoming null.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string UserExportGold_ReasonForExport { get; set; }
        public int ExportGold { get; set; }
        public string ExportBank { get; set; }
        public string ExportNumber { get; set; }
        public string ExportMotor { get; set; }
    }
}
