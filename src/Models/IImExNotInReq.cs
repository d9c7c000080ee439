/*
 * Declares query, save and delete-by-ID operations for TblImExNotInReq records, exposed as
 * Actions.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IImExNotInReq
    {
        IQueryable<TblImExNotInReq> Actions { get; }
        bool SaveAction(TblImExNotInReq action);
        TblImExNotInReq DeleteAction(int actionID);
    }
}
