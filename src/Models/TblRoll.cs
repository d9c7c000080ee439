/*
 * An EF entity for the Rolls table. It records a roll's lifecycle: who created it and when, its
 * start time, finish time and duration, its status, and its TAI_XIU result and image. It also
 * keeps the totals and player counts on each side, the ChotKeo user and date, and three CHOTKEO
 * text fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Rolls")]
    public class TblRoll
    {
        [Key]
        public int RollID { get; set; }
        public DateTime ChotKeoDate { get; set; }
        public string ChotKeoUser { get; set; }
        public string ChotKeoUserName { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedUser { get; set; }
        public string CreatedUserName { get; set; }
        public int Duration_Time { get; set; }
        public DateTime Finished_Time { get; set; }
        public string GoRolling { get; set; }
        public string RS_IMG { get; set; }
        public int RollStatus { get; set; }
        public DateTime Started_Time { get; set; }
        public string TAI_XIU { get; set; }
        /// <summary>
        /// The player counts are int values, while the side totals below are long values.
        /// </summary>
        public int Total_Nguoi_Dat_TAI { get; set; }
        public int Total_Nguoi_Dat_XIU { get; set; }
        public long Total_TAI { get; set; }
        public long Total_XIU { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedUser { get; set; }
        public string UpdatedUserName { get; set; }
        public string CHOTKEO_1 { get; set; }
        public string CHOTKEO_2 { get; set; }
        public string CHOTKEO_3 { get; set; }
    }
}
