/*
 * Manages gold transaction rows in the main database context. SaveTransaction inserts when
 * TransactionID is 0. Otherwise it overwrites the stored row field by field, with no uniqueness
 * check in either case. DeleteTransaction removes a row by its ID and returns it, or returns null
 * when none matches. Every write commits at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFGoldTransactionRepository : IGoldTransactionRepository
    {
        private CalviVelDbContext context;
        public EFGoldTransactionRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        public IQueryable<TblGoldTransaction> Transactions => context.Transactions;

        public TblGoldTransaction DeleteTransaction(int transactionID)
        {
            // Returns null without saving when transactionID matches nothing.
            TblGoldTransaction dbEntry = context.Transactions.FirstOrDefault(t => t.TransactionID == transactionID);
            if (dbEntry != null)
            {
                context.Transactions.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveTransaction(TblGoldTransaction transaction)
        {
            // TransactionID 0 means a new transaction; any other value must match a stored row, or
            // false is returned.
            if (transaction.TransactionID == 0)
            {
                //Insert - Save
                var entity = context.Transactions.Add(transaction).Entity;

                if (entity != null)
                {
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                //Update
                TblGoldTransaction Find = context.Transactions.FirstOrDefault(t => t.TransactionID == transaction.TransactionID);
                // A missing row returns false; the passed transaction is never added in this
                // branch.
                if (Find != null)
                {
                    // Every field but TransactionID is copied, including IsWIN, IsFinished and the
                    // creation fields. A caller must pass the current values for anything it does
                    // not mean to change. For example, leaving CreatedDate at its default
                    // overwrites the stored date.
                    Find.TransactionType = transaction.TransactionType;
                    Find.UserID = transaction.UserID;
                    Find.UserName = transaction.UserName;
                    Find.UserEmail = transaction.UserEmail;
                    Find.UserInGame = transaction.UserInGame;
                    Find.TransactionGold = transaction.TransactionGold;
                    Find.TransactionStatus = transaction.TransactionStatus;
                    Find.TransactionStatusName = transaction.TransactionStatusName;
                    Find.IsWIN = transaction.IsWIN;
                    Find.IsFinished = transaction.IsFinished;
                    Find.RollID = transaction.RollID;
                    Find.CreatedDate = transaction.CreatedDate;
                    Find.CreatedUser = transaction.CreatedUser;
                    Find.UpdatedDate = transaction.UpdatedDate;
                    Find.UpdatedUser = transaction.UpdatedUser;
                    Find.ApprovedDate = transaction.ApprovedDate;
                    Find.ApprovedUser = transaction.ApprovedUser;
                    Find.Remark = transaction.Remark;

                    // SaveChanges commits only this row's changes, because nothing else is tracked
                    // by the time it runs here.
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
