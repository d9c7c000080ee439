/*
 * Records rows of the ImExNotInReq table in the main database context. SaveAction inserts when ID
 * is 0 and otherwise overwrites the stored row's fields. DeleteAction removes a row by ID and
 * returns it, or returns null when none matches. No uniqueness rule is checked, and every write
 * commits at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFImExNotInReq : IImExNotInReq
    {
        private CalviVelDbContext context;
        public EFImExNotInReq(CalviVelDbContext ctx)
        {
            context = ctx;
        }

        public IQueryable<TblImExNotInReq> Actions => context.ImExNotInReqs;

        public TblImExNotInReq DeleteAction(int actionID)
        {
            // Returns null without saving when actionID matches no row.
            TblImExNotInReq dbEntry = context.ImExNotInReqs.FirstOrDefault(g => g.ID == actionID);
            if (dbEntry != null)
            {
                var remove = context.ImExNotInReqs.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveAction(TblImExNotInReq action)
        {
            // ID 0 means a new action; any other ID must already exist, or false is returned.
            if (action.ID == 0)
            {
                // Inserted as given, without checking for an equal action already stored.
                var entity = context.ImExNotInReqs.Add(action).Entity;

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
                // Only an action already stored can be edited; the passed object itself is never
                // attached.
                TblImExNotInReq Find = context.ImExNotInReqs.FirstOrDefault(p => p.ID == action.ID);
                if (Find != null)
                {
                    // All fields except ID are replaced, including the created-by fields, so
                    // callers must pass the stored values for fields they do not mean to change.
                    Find.ActionType = action.ActionType;
                    Find.ActionGolds = action.ActionGolds;
                    Find.ActionNote = action.ActionNote;
                    Find.ActionUserID = action.ActionUserID;
                    Find.ActionUserName = action.ActionUserName;
                    Find.ActionUserInGame = action.ActionUserInGame;
                    Find.CreatedDate = action.CreatedDate;
                    Find.CreatedByUserId = action.CreatedByUserId;
                    Find.CreatedByUserName = action.CreatedByUserName;
                    Find.CreatedByInGame = action.CreatedByInGame;
                    // Commits the copied fields, after which the method reports success.
                    context.SaveChanges();
                    //SaveChange
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
