/*
 * Declares data access for TblChatMessage: a queryable set, separate add and update operations,
 * and delete by ID.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IChatMessage
    {
        IQueryable<TblChatMessage> Messages { get; }
        bool AddMessage(TblChatMessage msg);
        bool UpdateMessage(TblChatMessage msg);
        TblChatMessage DeleteMessage(int msgID);
    }
}
