/*
 * Extra data for each Identity role, kept in its own AspNetRolesExtend table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace CalviVel.Models
{
    [Table("AspNetRolesExtend")]
    public class AspNetRolesExtend
    {
        /// <summary>
        /// RoleId is both the key and the foreign key to the role, so a role has at most one such
        /// row.
        /// </summary>
        [Key]
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        [ForeignKey("RoleId")]
        public IdentityRole Role { get; set; }
        public string RoleImg { get; set; }
        public string RoleImgSmall { get; set; }
        public double PercentReturn { get; set; }
        public int LimitForReset { get; set; }
        public int LimitMembers { get; set; }
        public int Orders { get; set; }
        public int TotalUsers { get; set; }
        public bool IsUsed { get; set; }
        public string Remark { get; set; }
        public int RatioTai { get; set; }
        public int RatioXiu { get; set; }
        public string RoleNameFake { get; set; }
        /// <summary>
        /// A new object starts with RoleRank -1 unless it is set.
        /// </summary>
        public int RoleRank { get; set; } = -1;
    }
}
