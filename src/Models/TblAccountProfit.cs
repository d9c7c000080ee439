/*
 * An EF entity for the AccountProfits table: one profit amount, linked to a roll by RollID and to
 * a user by the UserID, name, email and in-game fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("AccountProfits")]
    public class TblAccountProfit
    {
        /// <summary>
        /// By EF convention, this int key is generated by the database.
        /// </summary>
        [Key]
        public int ProfitID { get; set; }
        public DateTime CreatedDate { get; set; }
        public long ProfitGold { get; set; }
        public string ProfitType { get; set; }
        public int RollID { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UserEmail { get; set; }
        public string UserID { get; set; }
        public string UserInGame { get; set; }
        public string UserName { get; set; }
    }
}
