/*
 * An EF entity for the AccountGenerals table. Each row records a gold amount with its type,
 * status, reason and comments, plus two sets of user fields: one for the account the row belongs
 * to and one for the user who last updated it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("AccountGenerals")]
    public class TblAccountGeneral
    {
        /// <summary>
        /// By EF convention, an int key is generated by the database when a row is added.
        /// </summary>
        [Key]
        public int GeneralID { get; set; }
        public string CancelReason { get; set; }
        public DateTime CreatedDate { get; set; }
        public long GeneralGold { get; set; }
        public string GeneralReason { get; set; }
        public int GeneralStatus { get; set; }
        public string GeneralType { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedUserID { get; set; }
        public string UpdatedUserInGame { get; set; }
        public string UpdatedUserName { get; set; }
        public string UserEmail { get; set; }
        public string UserID { get; set; }
        public string UserInGame { get; set; }
        public string UserName { get; set; }
        public string UserComment { get; set; }
        public string UserCommentSource { get; set; }
        public string AdminComment { get; set; }
        /// <summary>
        /// This is an alias with no column: reading or writing GeneralAmount reads or writes
        /// GeneralGold.
        /// </summary>
        [NotMapped]
        public long GeneralAmount { get => GeneralGold; set => GeneralGold = value; }
    }
}
