/*
 * Wraps a list of role summaries, each a RoleUsersCollection.
 */
using System.Collections.Generic;
using CalviVel.Models.ViewModels;

namespace CalviVel.Models.ViewModels.GLive
{
    public class ResetVipViewModel
    {
        public List<RoleUsersCollection> Collections { get; set; }
    }
}
