/*
 * An EF entity for the LogTransactions table. Each row records one user's play on a roll: the
 * amount played and the amount received, the balance after each step, and the times of play,
 * receipt and the roll's start and finish.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("LogTransactions")]
    public class TblLogTransactions
    {
        [Key]
        public int ID { get; set; }
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// The balances after play and after receipt are long values, while the amounts played and
        /// received are int values.
        /// </summary>
        public long GoldAfterGet { get; set; }
        public long GoldAfterPlay { get; set; }
        public int GoldGet { get; set; }
        public int GoldPlay { get; set; }
        public DateTime GotTime { get; set; }
        public string PlayType { get; set; }
        public DateTime PlayedTime { get; set; }
        public string Remark { get; set; }
        public string ResultType { get; set; }
        public DateTime RollFinishedTime { get; set; }
        public int RollID { get; set; }
        public DateTime RollStartedTime { get; set; }
        public string UserEmail { get; set; }
        public string UserID { get; set; }
        public string UserInGame { get; set; }
        public string UserName { get; set; }
    }
}
