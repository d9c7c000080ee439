/*
 * Data for an admin page. It carries the current user, the role extensions, all settings, and
 * three individual setting rows. It also holds a run-state string and int counters for the TAI and
 * XIU totals, current amounts and player counts of the roll in progress, plus a roll statistics
 * object.
 */
using System.Collections.Generic;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class BigAdminViewModel
    {
        public AppUser CurrentUser { get; set; }
        public IEnumerable<AspNetRolesExtend> ExtendRoles { get; set; }
        public IEnumerable<TblSettings> Settings { get; set; }
        public TblSettings Notification { get; set; }
        public TblSettings WebNote { get; set; }
        public TblSettings WebStream { get; set; }
        public string RollStatus_RunOrNo { get; set; }
        public int TotalTai_Rolling { get; set; }
        public int TotalXiu_Rolling { get; set; }
        public int CurrentTai_Rolling { get; set; }
        public int CurrentXiu_Rolling { get; set; }
        public int PeopleTai_Rolling { get; set; }
        public int PeopleXiu_Rolling { get; set; }
        public RollStatisticViewModel RollStatistic { get; set; }
    }
}
