/*
 * Repository for account-general and out-range rows. Writes go through CalviVelDbContext, while
 * AccountGeneralDbContext hands callers the ApplicationDbContext for work on users. Each write
 * method saves at once, so callers need no separate commit step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFAccountGeneral : IAccountGeneral
    {
        private CalviVelDbContext context;
        private ApplicationDbContext appContext;
        public EFAccountGeneral(CalviVelDbContext ctx, ApplicationDbContext appCtx)
        {
            context = ctx;
            appContext = appCtx;
        }

        public ApplicationDbContext AccountGeneralDbContext => appContext;

        /// <summary>
        /// The callback runs after the save, so any key the database assigns is already in
        /// GeneralID when it is handed over.
        /// </summary>
        public async Task SaveGeneralAsync(TblAccountGeneral accGeneral, Action<int> idCallback = null)
        {
            context.AccountGenerals.Add(accGeneral);
            await context.SaveChangesAsync();
            idCallback?.Invoke(accGeneral.GeneralID);
        }

        /// <summary>
        /// Returns true whenever it returns; a failed save throws instead.
        /// </summary>
        public bool SaveTblOutRange(TblOutRange outRange)
        {
            context.OutRanges.Add(outRange);
            context.SaveChanges();
            return true;
        }

        public IQueryable<TblAccountGeneral> Generals => context.AccountGenerals;

        /// <summary>
        /// Returns the removed row, or null when no row has that id.
        /// </summary>
        public TblAccountGeneral DeleteGeneral(int genID)
        {
            TblAccountGeneral dbEntry = context.AccountGenerals.FirstOrDefault(g => g.GeneralID == genID);
            if (dbEntry != null)
            {
                context.AccountGenerals.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool DeleteGeneralByUserID(string userID)
        {
            // RemoveRange loads every matching row and deletes them in one save; the result is
            // true even when the user has none.
            var dbEntries = context.AccountGenerals.Where(g => g.UserID == userID);
            context.AccountGenerals.RemoveRange(dbEntries);
            context.SaveChanges();
            return true;
        }

        public bool SaveGeneral(TblAccountGeneral accGeneral)
        {
            // GeneralID 0 marks a new row, which is inserted as given.
            if (accGeneral.GeneralID == 0)
            {
                //Insert - Save
                context.AccountGenerals.Add(accGeneral);
                context.SaveChanges();
                return true;
            }
            else
            {
                //Update
                TblAccountGeneral Find = context.AccountGenerals.FirstOrDefault(g => g.GeneralID == accGeneral.GeneralID);
                // Only the listed fields are copied onto the stored row, so others such as UserID
                // keep their stored values; false when no row has the id.
                if (Find != null)
                {
                    Find.GeneralType = accGeneral.GeneralType;
                    Find.GeneralGold = accGeneral.GeneralGold;
                    Find.GeneralReason = accGeneral.GeneralReason;
                    Find.GeneralStatus = accGeneral.GeneralStatus;
                    Find.CancelReason = accGeneral.CancelReason;
                    Find.UpdatedDate = accGeneral.UpdatedDate;
                    Find.UpdatedUserID = accGeneral.UpdatedUserID;
                    Find.UpdatedUserName = accGeneral.UpdatedUserName;
                    Find.UpdatedUserInGame = accGeneral.UpdatedUserInGame;
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
