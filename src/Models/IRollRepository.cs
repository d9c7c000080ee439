/*
 * Declares data access for TblRoll: a bool-returning save, an int-returning create, an async
 * update, and delete by ID.
 */
using System.Linq;
using System.Threading.Tasks;

namespace CalviVel.Models
{
    public interface IRollRepository
    {
        IQueryable<TblRoll> Rolls { get; }
        bool SaveRoll(TblRoll roll);
        TblRoll DeleteRoll(int rollID);
        int CreateRoll(TblRoll roll);
        Task UpdateRoll(TblRoll roll);
    }
}
