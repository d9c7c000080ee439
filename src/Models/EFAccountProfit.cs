/*
 * Reads and writes account-profit rows through CalviVelDbContext and builds two gold totals as
 * dictionaries; the server totals read game servers and users through ApplicationDbContext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFAccountProfit : IAccountProfit
    {
        private CalviVelDbContext context;
        private ApplicationDbContext appContext;
        public EFAccountProfit(CalviVelDbContext ctx, ApplicationDbContext appCtx)
        {
            context = ctx;
            appContext = appCtx;
        }

        public IQueryable<TblAccountProfit> Profits => context.AccountProfits;

        public async Task<Dictionary<string, long>> GetTotalGrandPlayers()
        {
            // Sums ProfitGold for each UserInGame in one grouped query; rows without an in-game
            // name are summed under the empty-string key.
            return await context.AccountProfits
                .GroupBy(p => p.UserInGame)
                .Select(g => new { g.Key, Total = g.Sum(p => p.ProfitGold) })
                .ToDictionaryAsync(x => x.Key ?? "", x => x.Total);
        }

        // The gold the users of each game server hold.
        public async Task<Dictionary<string, long>> GetTotalServerGolds()
        {
            // One query: for each server, a subquery sums MyGolds of the users whose GameServerID
            // equals its ID; a server without a name is keyed by the empty string.
            return await appContext.GameServers
                .Select(s => new { s.ServerName, Total = appContext.Users.Where(u => u.GameServerID == s.ID).Sum(u => u.MyGolds) })
                .ToDictionaryAsync(x => x.ServerName ?? "", x => x.Total);
        }

        public TblAccountProfit DeleteProfit(int profitID)
        {
            // Returns the removed row, or null when no row has that id.
            TblAccountProfit dbEntry = context.AccountProfits.FirstOrDefault(p => p.ProfitID == profitID);
            if (dbEntry != null)
            {
                context.AccountProfits.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveProfit(TblAccountProfit accProfit)
        {
            // ProfitID 0 inserts; any other id updates only ProfitGold, ProfitType, RollID and
            // UpdatedDate, and returns false when no row has it.
            if (accProfit.ProfitID == 0)
            {
                //Insert - Save
                context.AccountProfits.Add(accProfit);
                context.SaveChanges();
                return true;
            }
            else
            {
                //Update
                TblAccountProfit Find = context.AccountProfits.FirstOrDefault(p => p.ProfitID == accProfit.ProfitID);
                if (Find != null)
                {
                    Find.ProfitGold = accProfit.ProfitGold;
                    Find.ProfitType = accProfit.ProfitType;
                    Find.RollID = accProfit.RollID;
                    Find.UpdatedDate = accProfit.UpdatedDate;
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
