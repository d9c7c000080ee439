using System.Linq;

namespace CalviVel.Models
{
    public interface IAccountProfit
    {
        IQueryable<TblAccountProfit> Profits { get; }
        bool SaveProfit(TblAccountProfit accProfit);
        TblAccountProfit DeleteProfit(int profitID);
    }
}
