/*
 * An EF entity for the OutRanges table. Each row has play counts for TAI and XIU, a status, a
 * reference number, a map string and a miss count.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("OutRanges")]
    public class TblOutRange
    {
        [Key]
        public int ID { get; set; }
        public int PlayTAI { get; set; }
        public int PlayXIU { get; set; }
        /// <summary>
        /// Unlike the other models, this date keeps its UTC offset.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; }
        public int FinalStatus { get; set; }
        public int GeneralRef { get; set; }
        public string PlayMap { get; set; }
        public int MissClub { get; set; }
    }
}
