/*
 * Declares query, save and delete-by-ID operations for TblNewsCategory records, exposed as
 * NewsCates.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface INewsCategoryRepository
    {
        IQueryable<TblNewsCategory> NewsCates { get; }
        bool SaveCategory(TblNewsCategory cate);
        TblNewsCategory DeleteCategory(int cateID);
    }
}
