/*
 * An EF entity for the ComInfos table: rows of text content, each with a Code and a Remark.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("ComInfos")]
    public class TblCompanyInfo
    {
        [Key]
        public int ID { get; set; }
        public string Code { get; set; }
        public string Contents { get; set; }
        public string Remark { get; set; }
    }
}
