/*
 * User-role join row that also carries its User and Role; RoleExtend is not stored and stays null
 * unless code sets it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace CalviVel.Models
{
    public class AppUserRoles : IdentityUserRole<string>
    {
        public virtual AppUser User { get; set; }
        public virtual IdentityRole Role { get; set; }
        [NotMapped]
        public AspNetRolesExtend RoleExtend { get; set; }
    }
}
