/*
 * Declares data access for TblAccountProfit records and two async totals, each returned as a
 * dictionary from string keys to long values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public interface IAccountProfit
    {
        IQueryable<TblAccountProfit> Profits { get; }
        bool SaveProfit(TblAccountProfit accProfit);
        TblAccountProfit DeleteProfit(int profitID);
        Task<Dictionary<string, long>> GetTotalGrandPlayers();
        Task<Dictionary<string, long>> GetTotalServerGolds();
    }
}
