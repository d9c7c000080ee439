/*
 * Stores rolls through CalviVelDbContext with three write paths: CreateRoll inserts, UpdateRoll
 * writes every column of the given object, and SaveRoll either inserts or copies chosen fields
 * onto the stored row.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFRollRepository : IRollRepository
    {
        private CalviVelDbContext context;
        public EFRollRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        /// <summary>
        /// Callers also run ExecuteUpdate on this query; such statements go straight to the
        /// database and leave a roll this context already tracks holding its old values.
        /// </summary>
        public IQueryable<TblRoll> Rolls => context.Rolls;

        public TblRoll DeleteRoll(int rollID)
        {
            TblRoll dbEntry = context.Rolls.FirstOrDefault(r => r.RollID == rollID);
            if (dbEntry != null)
            {
                context.Rolls.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        /// <summary>
        /// The id is read after SaveChanges, so any key the database assigns is already in place.
        /// </summary>
        public int CreateRoll(TblRoll roll)
        {
            context.Rolls.Add(roll);
            context.SaveChanges();
            return roll.RollID;
        }

        public async Task UpdateRoll(TblRoll roll)
        {
            // Update marks every property modified, so all columns are overwritten with this
            // object's values; the context must not already track another roll with the same
            // RollID.
            context.Rolls.Update(roll);
            await context.SaveChangesAsync();
        }

        public bool SaveRoll(TblRoll roll)
        {
            // RollID 0 inserts, and the result is true when CreateRoll gives back a positive id.
            if (roll.RollID == 0)
            {
                //Insert - Save
                return CreateRoll(roll) > 0;
            }
            else
            {
                //Update
                TblRoll Find = context.Rolls.FirstOrDefault(r => r.RollID == roll.RollID);
                // False when no row has the id; otherwise only the listed fields change.
                if (Find != null)
                {
                    Find.Started_Time = roll.Started_Time;
                    Find.Finished_Time = roll.Finished_Time;
                    Find.Duration_Time = roll.Duration_Time;
                    Find.GoRolling = roll.GoRolling;
                    Find.TAI_XIU = roll.TAI_XIU;
                    Find.RS_IMG = roll.RS_IMG;
                    Find.RollStatus = roll.RollStatus;
                    Find.Total_TAI = roll.Total_TAI;
                    Find.Total_XIU = roll.Total_XIU;
                    Find.Total_Nguoi_Dat_TAI = roll.Total_Nguoi_Dat_TAI;
                    Find.Total_Nguoi_Dat_XIU = roll.Total_Nguoi_Dat_XIU;
                    Find.ChotKeoDate = roll.ChotKeoDate;
                    Find.ChotKeoUser = roll.ChotKeoUser;
                    Find.ChotKeoUserName = roll.ChotKeoUserName;
                    Find.UpdatedDate = roll.UpdatedDate;
                    Find.UpdatedUser = roll.UpdatedUser;
                    Find.UpdatedUserName = roll.UpdatedUserName;
                    context.SaveChanges();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
