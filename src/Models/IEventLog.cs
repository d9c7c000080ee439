/*
 * Declares query, add and delete-by-ID operations for TblEventLog entries, with no update
 * operation.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IEventLog
    {
        IQueryable<TblEventLog> EventLogs { get; }
        bool AddEventLog(TblEventLog log);
        TblEventLog DeleteEventLog(int logID);
    }
}
