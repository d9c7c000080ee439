/*
 * Identity user with profile, game server, rank and gold fields; ApplicationDbContext stores it in
 * its Users set, which CasinoAppUsers also returns.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace CalviVel.Models
{
    public class AppUser : IdentityUser
    {
        public string Avatar { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// These DateTime fields are not nullable, so an unset one holds DateTime.MinValue.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public DateTime JoinedDate { get; set; }
        public DateTime LastAccessTime { get; set; }
        public int GameServerID { get; set; }
        public string GameServerName { get; set; }
        public string InGame { get; set; }
        /// <summary>
        /// The one stored balance; Gold and Cash below read and write it.
        /// </summary>
        public long MyGolds { get; set; }
        public string TitleColor { get; set; }
        public long GoldLost { get; set; }
        public int EXP_Per { get; set; }
        public string EXP_Title { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string JobTitle { get; set; }
        public string Qualifications { get; set; }
        public string Education { get; set; }
        public string Skills { get; set; }
        public string Experience { get; set; }
        public string Notes { get; set; }
        public bool IsLocked { get; set; }
        public string AffiliateID { get; set; }
        public string AccessRuleID { get; set; }
        public string ChatTitleColor { get; set; }
        public string DefaultHall { get; set; }
        public int UserRank { get; set; }
        public int SportingTai { get; set; }
        public int SportingXiu { get; set; }
        public int SportingVIPWeek { get; set; }
        public int SportingVIPWeekKeep { get; set; }
        /// <summary>
        /// NotMapped, so neither alias gets a column: setting Gold to 100 sets MyGolds, and so
        /// Cash, to 100.
        /// </summary>
        [NotMapped]
        public long Gold { get => MyGolds; set => MyGolds = value; }
        [NotMapped]
        public long Cash { get => MyGolds; set => MyGolds = value; }
    }
}
