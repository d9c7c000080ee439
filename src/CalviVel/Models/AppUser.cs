using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace CalviVel.Models
{
    public class AppUser : IdentityUser
    {
        public string Avatar { get; set; }
        public string FullName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public DateTime JoinedDate { get; set; }
        public DateTime LastAccessTime { get; set; }
        public int GameServerID { get; set; }
        public string GameServerName { get; set; }
        public string InGame { get; set; }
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
    }
}
