/*
 * Stores news categories and keeps CategoryName unique. SaveCategory inserts when ID is 0 if the
 * name is free. For any other ID it updates that category, provided no other category already uses
 * the new name. DeleteCategory removes a category by ID and returns it, or returns null when none
 * matches. Each write commits at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CalviVel.Models
{
    public class EFNewsCagoryRepository : INewsCategoryRepository
    {
        private CalviVelDbContext context;
        public EFNewsCagoryRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        public IQueryable<TblNewsCategory> NewsCates => context.NewsCates;
        public TblNewsCategory DeleteCategory(int cateID)
        {
            // Removing a category does not touch news rows that refer to it.
            TblNewsCategory dbEntry = context.NewsCates.FirstOrDefault(c => c.ID == cateID);
            if (dbEntry != null)
            {
                context.NewsCates.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveCategory(TblNewsCategory cate)
        {
            // ID 0 marks an insert; any other ID must match a stored category, or false is
            // returned.
            if (cate.ID == 0)
            {
                //Insert - Save
                TblNewsCategory Find = context.NewsCates.Where(p => p.CategoryName == cate.CategoryName).FirstOrDefault();
                // An existing CategoryName rejects the insert with false.
                if (Find == null)
                {
                    var entity = context.NewsCates.Add(cate).Entity;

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
                List<TblNewsCategory> ExceptRole = context.NewsCates.Where(p => p.ID != cate.ID).ToList();

                // ExceptRole, loaded just above, holds every other category in memory, and the
                // next line searches it for the new name.
                TblNewsCategory Find = context.NewsCates.Where(p => p.ID == cate.ID).FirstOrDefault();
                // The edited category is excluded, so saving it with its unchanged name is
                // allowed.
                TblNewsCategory Exist = ExceptRole.FirstOrDefault(p => p.CategoryName == cate.CategoryName);
                //Check - Edit
                if (Find != null)
                {
                    // Example: renaming category 2 to the name of category 6 returns false and
                    // leaves category 2 unchanged.
                    if (Exist != null)
                        return false;
                    else
                    {
                        // ParentID is copied as given; no check here stops a category from naming
                        // itself or a missing row as its parent.
                        Find.ParentID = cate.ParentID;
                        Find.CategoryName = cate.CategoryName;
                        Find.CategoryNameEN = cate.CategoryNameEN;
                        Find.CategoryNameJP = cate.CategoryNameJP;
                        Find.CategoryLink = cate.CategoryLink;
                        Find.ImageSrc = cate.ImageSrc;
                        Find.Order = cate.Order;
                        // The update fields come from the caller, so updated-by and date are
                        // stored only as the caller sets them.
                        Find.UpdatedByUser = cate.UpdatedByUser;
                        Find.UpdatedDate = cate.UpdatedDate;
                        Find.Remark = cate.Remark;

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
