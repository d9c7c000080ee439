/*
 * An EF entity for the Transactions table. It records a gold amount for a user and a roll, with
 * its type, status and the users and dates of creation, approval and update.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Transactions")]
    public class TblGoldTransaction
    {
        [Key]
        public int TransactionID { get; set; }
        public DateTime ApprovedDate { get; set; }
        public string ApprovedUser { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedUser { get; set; }
        public bool IsFinished { get; set; }
        public bool IsWIN { get; set; }
        public string Remark { get; set; }
        public int RollID { get; set; }
        public int TransactionGold { get; set; }
        public string TransactionName { get; set; }
        public int TransactionStatus { get; set; }
        public string TransactionStatusName { get; set; }
        public string TransactionType { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedUser { get; set; }
        public string UserEmail { get; set; }
        public string UserID { get; set; }
        public string UserInGame { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The two properties below are not mapped, so they exist only on the object in memory and
        /// are lost on reload.
        /// </summary>
        [NotMapped]
        public bool IsPartialDeposited { get; set; }
        [NotMapped]
        public int DepositedMoney { get; set; }
    }
}
