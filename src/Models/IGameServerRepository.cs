/*
 * Declares query, save and delete-by-ID operations for TblGameServer records, with save reporting
 * success as a bool.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IGameServerRepository
    {
        IQueryable<TblGameServer> GameServers { get; }
        bool SaveServer(TblGameServer server);
        TblGameServer DeleteServer(int serverID);
    }
}
