/*
 * An EF entity for the Clocks table, keyed by a text code. SeedData creates the "CLC" row with
 * TIME_SET 5 and CLOCK_DELAY 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Clocks")]
    public class TblClock
    {
        /// <summary>
        /// The database does not generate this key, so every new row must have its code set, such
        /// as "CLC".
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CLOCK_CODE { get; set; }
        public int CLOCK_DELAY { get; set; }
        public int CURRENT_ROLL_ID { get; set; }
        public DateTime CURRENT_TIME { get; set; }
        public bool HAVE_REPLAY { get; set; }
        public bool IS_RUNNING { get; set; }
        public int TIME_SET { get; set; }
    }
}
