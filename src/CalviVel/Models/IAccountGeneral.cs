using System.Linq;

namespace CalviVel.Models
{
    public interface IAccountGeneral
    {
        IQueryable<TblAccountGeneral> Generals { get; }
        bool SaveGeneral(TblAccountGeneral accGeneral);
        bool DeleteGeneralByUserID(string userID);
        TblAccountGeneral DeleteGeneral(int genID);
    }
}
