/*
 * Appends and removes event log rows in the main database context and exposes them as a query.
 * Each write commits immediately.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFEventLog : IEventLog
    {
        private CalviVelDbContext context;
        public EFEventLog(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        public IQueryable<TblEventLog> EventLogs => context.EventLogs;
        
        public TblEventLog DeleteEventLog(int logID)
        {
            // Returns the removed row, or null without saving when no log has logID.
            TblEventLog dbEvent = context.EventLogs.FirstOrDefault(l => l.LogID == logID);
            if (dbEvent != null)
            {
                var removeEntity = context.EventLogs.Remove(dbEvent);

                context.SaveChanges();
                return dbEvent;
            }
            return null;
        }

        public bool AddEventLog(TblEventLog log)
        {
            // Logs are only added or deleted here; there is no update path.
            var entity = context.EventLogs.Add(log).Entity;

            if (entity != null)
            {
                context.SaveChanges();
                return true;
            }
            else
                return false;
        }
    }
}
