/*
 * Keeps clock rows keyed by their string CLOCK_CODE. Clocks queries them; UpdateClock overwrites
 * the timing and running state of an existing clock; AddClock inserts; DeleteClock removes a clock
 * and returns it. Each write commits at once with SaveChanges.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFClock : IClock
    {
        private CalviVelDbContext context;
        public EFClock(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        public IQueryable<TblClock> Clocks => context.Clocks;

        public bool UpdateClock(TblClock clock)
        {
            // An unknown code returns false and saves nothing.
            TblClock dbClock = context.Clocks
               .FirstOrDefault(c => c.CLOCK_CODE == clock.CLOCK_CODE);
            if (dbClock != null)
            {
                // CLOCK_CODE itself is never assigned, so a clock can't be renamed through this
                // method. All other listed fields take the passed values, including defaults.
                dbClock.TIME_SET = clock.TIME_SET;
                dbClock.CLOCK_DELAY = clock.CLOCK_DELAY;
                dbClock.HAVE_REPLAY = clock.HAVE_REPLAY;
                dbClock.CURRENT_TIME = clock.CURRENT_TIME;
                dbClock.CURRENT_ROLL_ID = clock.CURRENT_ROLL_ID;
                dbClock.IS_RUNNING = clock.IS_RUNNING;

                context.SaveChanges();
                return true;
            }
            return false;
        }

        public bool AddClock(TblClock clock)
        {
            // No check for an existing CLOCK_CODE runs before the insert.
            var entity = context.Clocks.Add(clock).Entity;

            if (entity != null)
            {
                context.SaveChanges();
                return true;
            }
            else
                return false;
        }

        public TblClock DeleteClock(string clockCODE)
        {
            // Returns the removed clock, or null when no clock carries clockCODE.
            TblClock dbClock = context.Clocks.FirstOrDefault(c => c.CLOCK_CODE == clockCODE);
            if (dbClock != null)
            {
                context.Clocks.Remove(dbClock);
                context.SaveChanges();
                return dbClock;
            }
            
            return null;
        }
    }
}
