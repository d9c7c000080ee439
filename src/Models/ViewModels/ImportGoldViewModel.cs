/*
 * Player gold import page: the current user, the import guide setting, an amount, and a reason
 * that binds empty rather than null.
 */
using System.ComponentModel.DataAnnotations;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class ImportGoldViewModel
    {
        public AppUser C_USER { get; set; }
        public TblSettings ImportGuide { get; set; }
        public int UserImportGold_NumberOfGold { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string UserImportGold_ReasonForImport { get; set; }
    }
}
