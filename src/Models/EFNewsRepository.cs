/*
 * Stores news articles and keeps the pair of Title and CategoryID unique. The same title may
 * appear in different categories. SaveNews inserts when ID is 0 if the pair is free. Otherwise it
 * updates that article, provided no other article has the same pair. DeleteNews removes an article
 * by ID and returns it, or returns null when none matches. Every write commits at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CalviVel.Models
{
    public class EFNewsRepository : INewsRepository
    {
        private CalviVelDbContext context;
        public EFNewsRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        public IQueryable<TblNews> News => context.News;
        public TblNews DeleteNews(int newsID)
        {
            // Returns null without saving when newsID matches no article.
            TblNews dbEntry = context.News.FirstOrDefault(n => n.ID == newsID);
            if (dbEntry != null)
            {
                context.News.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveNews(TblNews news)
        {
            // ID 0 marks a new article; any other ID must match a stored one, or false is
            // returned.
            if (news.ID == 0)
            {
                //Insert - Save
                TblNews Find = context.News.Where(n => n.Title == news.Title && n.CategoryID == news.CategoryID).FirstOrDefault();
                // A stored article with the same title in the same category rejects the insert;
                // the same title under another CategoryID is accepted.
                if (Find == null)
                {
                    var entity = context.News.Add(news).Entity;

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
                List<TblNews> ExceptRole = context.News.Where(n => n.ID != news.ID).ToList();

                // ExceptRole, loaded just above, holds every other article, including full
                // content, in memory for the clash test in the next line.
                TblNews Find = context.News.Where(n => n.ID == news.ID).FirstOrDefault();
                // The article being edited is excluded, so keeping its own title and category
                // passes.
                TblNews Exist = ExceptRole.FirstOrDefault(n => n.Title == news.Title && n.CategoryID == news.CategoryID);
                //Check - Edit
                if (Find != null)
                {
                    // Example: moving article 4 into category 9, where article 12 already has the
                    // same title, returns false and changes nothing.
                    if (Exist != null)
                        return false;
                    else
                    {
                        // Nearly every field is replaced with the passed value, so the caller must
                        // supply the full article, including its language variants.
                        Find.Address = news.Address;
                        Find.Title = news.Title;
                        Find.TitleEN = news.TitleEN;
                        Find.TitleJP = news.TitleJP;
                        Find.ImageSrc = news.ImageSrc;
                        Find.Subject = news.Subject;
                        Find.SubjectEN = news.SubjectEN;
                        Find.SubjectJP = news.SubjectJP;
                        Find.NewsContent = news.NewsContent;
                        Find.NewsContentEN = news.NewsContentEN;
                        Find.NewsContentJP = news.NewsContentJP;
                        Find.NewsLink = news.NewsLink;
                        // Changing CategoryID moves the article, and the pair test above already
                        // ran against the new category.
                        Find.CategoryID = news.CategoryID;
                        Find.Status = news.Status;
                        Find.IsHomePage = news.IsHomePage;
                        Find.UpdatedByUser = news.UpdatedByUser;
                        Find.UpdatedDate = news.UpdatedDate;
                        // ViewsCount and VoteCount are also taken from the caller, so any views or
                        // votes counted since the caller read the article are overwritten.
                        Find.ViewsCount = news.ViewsCount;
                        Find.VoteCount = news.VoteCount;
                        Find.SEO = news.SEO;
                        Find.Tags = news.Tags;
                        Find.AttacheFiles = news.AttacheFiles;
                        Find.Remark = news.Remark;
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
