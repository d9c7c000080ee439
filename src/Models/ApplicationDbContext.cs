/*
 * Identity database context that uses AppUserRoles as its user-role row, so those rows can load
 * their User and Role, with the application's own tables added beside Identity's.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using CalviVel.Models.ViewModels;

namespace CalviVel.Models
{
    // The model that holds every table of the one database: the schema is made from it at start.
    public class ApplicationDbContext : IdentityDbContext<AppUser, IdentityRole, string, IdentityUserClaim<string>,
        AppUserRoles, IdentityUserLogin<string>, IdentityRoleClaim<string>, IdentityUserToken<string>>
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }
        /// <summary>
        /// Not a separate table: CasinoAppUsers returns Identity's Users set, so queries on either
        /// read the same rows.
        /// </summary>
        public DbSet<AppUser> CasinoAppUsers => Users;
        public DbSet<AspNetRolesExtend> CasinoRoleExtends { get; set; }
        public DbSet<TblAccountGeneral> TblAccountGenerals { get; set; }
        public DbSet<TblAccountProfit> AccountProfits { get; set; }
        public DbSet<TblChatMessage> ChatMessages { get; set; }
        public DbSet<TblClock> Clocks { get; set; }
        public DbSet<TblCompanyInfo> ComInfos { get; set; }
        public DbSet<TblEventLog> EventLogs { get; set; }
        public DbSet<TblGameServer> GameServers { get; set; }
        public DbSet<TblGoldTransaction> TblGoldTransactions { get; set; }
        public DbSet<TblImExNotInReq> ImExNotInReqs { get; set; }
        public DbSet<TblLogTransactions> LogTransactions { get; set; }
        public DbSet<TblNews> News { get; set; }
        public DbSet<TblNewsCategory> NewsCates { get; set; }
        public DbSet<TblOrders> Orders { get; set; }
        public DbSet<TblProducts> Products { get; set; }
        public DbSet<TblRoll> Rolls { get; set; }
        public DbSet<TblSettings> Settings { get; set; }
        public DbSet<TblOutRange> OutRanges { get; set; }
        public DbSet<PlayDonateData> PlayDonateData { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // The base call must run first, because it sets up Identity's keys and tables, which
            // the two relationships below build on.
            base.OnModelCreating(builder);
            // These tie the User and Role navigations to the UserId and RoleId keys the row
            // already holds; one user or role can have many such rows.
            builder.Entity<AppUserRoles>().HasOne(r => r.User).WithMany().HasForeignKey(r => r.UserId);
            builder.Entity<AppUserRoles>().HasOne(r => r.Role).WithMany().HasForeignKey(r => r.RoleId);
        }
    }
}
