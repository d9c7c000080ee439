/*
 * Declares query, save and delete-by-ID operations for TblGoldTransaction records, with delete
 * returning a TblGoldTransaction.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IGoldTransactionRepository
    {
        IQueryable<TblGoldTransaction> Transactions { get; }
        bool SaveTransaction(TblGoldTransaction transaction);
        TblGoldTransaction DeleteTransaction(int transactionID);
    }
}
