/*
 * Declares data access for TblAccountGeneral records, plus a save for TblOutRange and access to
 * the underlying ApplicationDbContext.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public interface IAccountGeneral
    {
        IQueryable<TblAccountGeneral> Generals { get; }
        bool SaveGeneral(TblAccountGeneral accGeneral);
        bool DeleteGeneralByUserID(string userID);
        TblAccountGeneral DeleteGeneral(int genID);
        ApplicationDbContext AccountGeneralDbContext { get; }
        /// <summary>
        /// The optional idCallback takes an int and may be left null.
        /// </summary>
        Task SaveGeneralAsync(TblAccountGeneral accGeneral, Action<int> idCallback = null);
        bool SaveTblOutRange(TblOutRange outRange);
    }
}
