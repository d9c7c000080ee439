using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class RenvoLioIdentityDbContext : IdentityDbContext<AppUser>
    {
        public RenvoLioIdentityDbContext(DbContextOptions<RenvoLioIdentityDbContext> options) : base(options) { }
        public DbSet<AspNetRolesExtend> RoleExtends { get; set; }
    }
}
