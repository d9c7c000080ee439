/*
 * Stores game servers and keeps ServerName unique. SaveServer inserts when ID is 0, provided no
 * server has that name. For any other ID it updates the matching server, provided no other server
 * already uses the new name. DeleteServer removes a server by ID and returns the removed row.
 * Every write commits with SaveChanges.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CalviVel.Models
{
    public class EFGameServerRepository : IGameServerRepository
    {
        private CalviVelDbContext context;
        public EFGameServerRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        public IQueryable<TblGameServer> GameServers => context.GameServers;
        public TblGameServer DeleteServer(int serverID)
        {
            // An unknown serverID returns null and nothing is saved.
            TblGameServer dbEntry = context.GameServers.FirstOrDefault(n => n.ID == serverID);
            if (dbEntry != null)
            {
                context.GameServers.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        public bool SaveServer(TblGameServer server)
        {
            // ID 0 means a new server; any other value must match a stored row, or the method
            // returns false.
            if (server.ID == 0)
            {
                //Insert - Save
                TblGameServer Find = context.GameServers.Where(n => n.ServerName == server.ServerName).FirstOrDefault();
                // A name that already exists rejects the insert with false instead of storing a
                // duplicate.
                if (Find == null)
                {
                    var entity = context.GameServers.Add(server).Entity;

                    if (entity != null)
                    {
                        context.SaveChanges();
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
            {
                //Update
                List<TblGameServer> ExceptRole = context.GameServers.Where(n => n.ID != server.ID).ToList();

                // ExceptRole, loaded just above, holds every other server in memory; the name test
                // in the next line runs over that list.
                TblGameServer Find = context.GameServers.Where(n => n.ID == server.ID).FirstOrDefault();
                // The server being edited is excluded, so saving it with its current name passes.
                TblGameServer Exist = ExceptRole.FirstOrDefault(n => n.ServerName == server.ServerName);
                //Check - Edit
                if (Find != null)
                {
                    // Example: renaming server 3 to the name of server 8 returns false and leaves
                    // server 3 unchanged.
                    if (Exist != null)
                        return false;
                    else
                    {
                        // Only ServerName, ServerImg, Order and Remark are updated; other fields
                        // of the passed server are ignored.
                        Find.ServerName = server.ServerName;
                        Find.ServerImg = server.ServerImg;
                        Find.Order = server.Order;
                        Find.Remark = server.Remark;
                        context.SaveChanges();
                        return true;
                    }
                }
                else
                    return false;
            }
        }
    }
}
