/*
 * An EF entity for the NewsCates table. Categories have base, EN and JP names, a link, an image
 * and an Order. ParentID holds another category's ID, so categories can nest.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("NewsCates")]
    public class TblNewsCategory
    {
        [Key]
        public int ID { get; set; }
        public string CategoryLink { get; set; }
        public string CategoryName { get; set; }
        public string CategoryNameEN { get; set; }
        public string CategoryNameJP { get; set; }
        public int CreatedByUser { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ImageSrc { get; set; }
        public int Order { get; set; }
        public int ParentID { get; set; }
        public string Remark { get; set; }
        public int UpdatedByUser { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
