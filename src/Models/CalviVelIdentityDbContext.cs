/*
 * Identity context with the default user-role row, unlike ApplicationDbContext's AppUserRoles,
 * plus the role extension rows.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class CalviVelIdentityDbContext : IdentityDbContext<AppUser>
    {
        public CalviVelIdentityDbContext(DbContextOptions<CalviVelIdentityDbContext> options) : base(options) { }
        public DbSet<AspNetRolesExtend> RoleExtends { get; set; }
    }
}
