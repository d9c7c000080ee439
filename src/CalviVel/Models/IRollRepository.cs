using System.Linq;

namespace CalviVel.Models
{
    public interface IRollRepository
    {
        IQueryable<TblRoll> Rolls { get; }
        bool SaveRoll(TblRoll roll);
        TblRoll DeleteRoll(int rollID);
        int CreateRoll(TblRoll roll);
    }
}
