/*
 * Stores company info entries and keeps Code unique among them. SaveInfo treats ID 0 as a new
 * entry and refuses it when the Code is already taken. For any other ID it edits that entry, but
 * only if no other entry holds the new Code. DeleteInfo removes an entry by ID and returns the
 * removed row.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CalviVel.Models
{
    public class EFCompanyInfoRepository : ICompanyInfoRepository
    {
        private CalviVelDbContext context;
        public EFCompanyInfoRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        public IQueryable<TblCompanyInfo> CompanyInfos => context.ComInfos;
        public TblCompanyInfo DeleteInfo(int infoID)
        {
            // Returns null without saving when no entry has infoID.
            TblCompanyInfo dbEntry = context.ComInfos.FirstOrDefault(c => c.ID == infoID);
            if (dbEntry != null)
            {
                context.ComInfos.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }
        public bool SaveInfo(TblCompanyInfo info)
        {
            // ID 0 marks an insert; any other value is treated as an update of the row with that
            // ID.
            if (info.ID == 0)
            {
                //Insert - Save
                TblCompanyInfo Find = context.ComInfos.Where(p => p.Code == info.Code).FirstOrDefault();
                // A Code that is already stored rejects the insert with false.
                if (Find == null)
                {
                    var entity = context.ComInfos.Add(info).Entity;

                    if (entity != null)
                    {
                        context.SaveChanges();
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
            {
                //Update
                List<TblCompanyInfo> ExceptRole = context.ComInfos.Where(p => p.ID != info.ID).ToList();

                // Every other row is loaded into memory just above, so the Code clash test in the
                // next line runs in memory over the whole table.
                TblCompanyInfo Find = context.ComInfos.Where(p => p.ID == info.ID).FirstOrDefault();
                // Keeping an entry's own Code is allowed, since that row is excluded from
                // ExceptRole.
                TblCompanyInfo Exist = ExceptRole.FirstOrDefault(p => p.Code == info.Code);
                //Check - Edit
                if (Find != null)
                {
                    // Example: editing entry 5 to a Code held by entry 7 returns false and leaves
                    // entry 5 unchanged.
                    if (Exist != null)
                        return false;
                    else
                    {
                        // Only Code, Contents and Remark can be changed by an update.
                        Find.Code = info.Code;
                        Find.Contents = info.Contents;
                        Find.Remark = info.Remark;

                        context.SaveChanges();
                        return true;
                    }
                }
                else
                    return false;
            }
        }
    }
}
