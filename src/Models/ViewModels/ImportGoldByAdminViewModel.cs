/*
 * Admin gold import form: validation fails with the Vietnamese message when the username is empty,
 * while amount and reason have no rules.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class ImportGoldByAdminViewModel
    {
        [Required(ErrorMessage = "Hãy nhập tài khoản người chơi.")]
        public string AdminImport_Username { get; set; }
        public int AdminImport_NumberOfGold { get; set; }
        public string AdminImport_ReasonForImport { get; set; }
    }
}
