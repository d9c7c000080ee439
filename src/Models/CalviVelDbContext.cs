/*
 * Plain EF context over the same entity types as ApplicationDbContext, minus Identity and
 * PlayDonateData; the repositories write through it. It has its own change tracker, so an entity
 * loaded through one context does not see changes saved through the other until it is read again.
 */
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class CalviVelDbContext : DbContext
    {
        public CalviVelDbContext(DbContextOptions<CalviVelDbContext> options) : base(options) { }
        public DbSet<TblAccountGeneral> AccountGenerals { get; set; }
        public DbSet<TblAccountProfit> AccountProfits { get; set; }
        public DbSet<TblChatMessage> ChatMessages { get; set; }
        public DbSet<TblClock> Clocks { get; set; }
        public DbSet<TblCompanyInfo> ComInfos { get; set; }
        public DbSet<TblEventLog> EventLogs { get; set; }
        public DbSet<TblGameServer> GameServers { get; set; }
        /// <summary>
        /// The gold transactions are named Transactions here but TblGoldTransactions in
        /// ApplicationDbContext.
        /// </summary>
        public DbSet<TblGoldTransaction> Transactions { get; set; }
        public DbSet<TblImExNotInReq> ImExNotInReqs { get; set; }
        public DbSet<TblLogTransactions> LogTransactions { get; set; }
        public DbSet<TblNews> News { get; set; }
        public DbSet<TblNewsCategory> NewsCates { get; set; }
        public DbSet<TblOrders> Orders { get; set; }
        public DbSet<TblProducts> Products { get; set; }
        public DbSet<TblRoll> Rolls { get; set; }
        public DbSet<TblSettings> Settings { get; set; }
        public DbSet<TblOutRange> OutRanges { get; set; }
    }
}
