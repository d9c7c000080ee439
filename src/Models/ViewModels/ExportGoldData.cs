/*
 * Carries export request data: two amounts, a reason, a balance and the bank details.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class ExportGoldData
    {
        public int Numgold { get; set; }
        /// <summary>
        /// During binding, an empty reason stays an empty string instead of becoming null.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Reasonex { get; set; }
        public int ExportAmount { get; set; }
        public long MotorBalance { get; set; }
        public string ExportNumber { get; set; }
        public string ExportName { get; set; }
        public string ExportBank { get; set; }
    }
}
