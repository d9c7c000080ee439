/*
 * Declares data access for TblLogTransactions records and four async updates, each driven by a
 * TblRoll.
 */
using System.Linq;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public interface ILogTransactions
    {
        IQueryable<TblLogTransactions> TranLogs { get; }
        bool SaveLog(TblLogTransactions log);
        TblLogTransactions DeleteLog(int logID);
        Task UpdateRollResulWinTai(TblRoll roll);
        Task UpdateRollResulWinXiu(TblRoll roll);
        /// <summary>
        /// These two variants take a win value and further winType integers along with the roll:
        /// five for this one and three for the next.
        /// </summary>
        Task UpdateRollResulWinTaiKhi_ThuLinh(TblRoll roll, int win, int winType1, int winType2, int winType3, int winType4, int winType5);
        Task UpdateRollResulWinXiu_LamNgoc_Nhen(TblRoll roll, int win, int winType1, int winType2, int winType3);
    }
}
