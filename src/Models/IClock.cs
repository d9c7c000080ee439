/*
 * Declares data access for TblClock records, which are deleted by a string code instead of an int
 * ID.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IClock
    {
        IQueryable<TblClock> Clocks { get; }
        bool UpdateClock(TblClock clock);
        bool AddClock(TblClock clock);
        TblClock DeleteClock(string clockCODE);
    }
}
