/*
 * An EF entity for the EventLogs table. Each row has an action name, a type, content and dates. It
 * has two sets of user fields, LogBy_ and LogFor_, so a single entry can name two users.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("EventLogs")]
    public class TblEventLog
    {
        /// <summary>
        /// By EF convention, this int key is generated by the database.
        /// </summary>
        [Key]
        public int LogID { get; set; }
        public string ActionName { get; set; }
        public DateTime CreatedDate { get; set; }
        public string LogBy_UserEmail { get; set; }
        public string LogBy_UserID { get; set; }
        public string LogBy_UserInGame { get; set; }
        public string LogBy_UserName { get; set; }
        public string LogContent { get; set; }
        public string LogFor_UserEmail { get; set; }
        public string LogFor_UserID { get; set; }
        public string LogFor_UserInGame { get; set; }
        public string LogFor_UserName { get; set; }
        public string LogType { get; set; }
        public string Remark { get; set; }
        public DateTime UpdateDate { get; set; }
    }
}
