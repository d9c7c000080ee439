using System.Linq;

namespace CalviVel.Models
{
    public interface ILogTransactions
    {
        IQueryable<TblLogTransactions> TranLogs { get; }
        bool SaveLog(TblLogTransactions log);
        TblLogTransactions DeleteLog(int logID);
    }
}
