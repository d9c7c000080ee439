/*
 * Declares query, save and delete-by-ID operations for TblCompanyInfo records.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface ICompanyInfoRepository
    {
        IQueryable<TblCompanyInfo> CompanyInfos { get; }
        bool SaveInfo(TblCompanyInfo info);
        TblCompanyInfo DeleteInfo(int infoID);
    }
}
