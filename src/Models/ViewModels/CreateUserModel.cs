/*
 * Form model for creating a user. Name, email and password are required. The in-game name, full
 * name, affiliate, access rule, server and role are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class CreateUserModel
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        public string InGame { get; set; }
        public string FullName { get; set; }
        public string AffiliateID { get; set; }
        public string AccessRuleID { get; set; }
        public int GameServerID { get; set; }
        public string RoleID { get; set; }
    }
}
