/*
 * Holds a list of RoleUsersCollection role summaries, like the reset model.
 */
using System.Collections.Generic;
using CalviVel.Models.ViewModels;

namespace CalviVel.Models.ViewModels.GLive
{
    public class SyncVipViewModel
    {
        public List<RoleUsersCollection> Collections { get; set; }
    }
}
