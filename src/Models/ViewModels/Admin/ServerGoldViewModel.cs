/*
 * Pairs one game server with its import, export and held gold totals.
 */
using CalviVel.Models;

namespace CalviVel.Models.ViewModels.Admin
{
    public class ServerGoldViewModel
    {
        public TblGameServer GameServers { get; set; }
        public long Total_Import { get; set; }
        public long Total_Export { get; set; }
        public long Total_Hold { get; set; }
    }
}
