/*
 * An EF entity for the Settings table: key-value rows looked up by SettingCode. SeedData inserts
 * the default codes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Settings")]
    public class TblSettings
    {
        [Key]
        public int ID { get; set; }
        /// <summary>
        /// The mapping does not make this column unique; SeedData avoids duplicates by checking for
        /// an existing code before each insert.
        /// </summary>
        [Required]
        public string SettingCode { get; set; }
        public string SettingContent { get; set; }
        public string SettingRemark { get; set; }
    }
}
