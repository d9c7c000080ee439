/*
 * Declares query, save and delete-by-ID operations for TblNews records.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface INewsRepository
    {
        IQueryable<TblNews> News { get; }
        bool SaveNews(TblNews news);
        TblNews DeleteNews(int newsID);
    }
}
