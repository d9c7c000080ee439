/*
 * An EF entity for the News table. Each article has base, EN and JP versions of its title, subject
 * and content, plus a category, image, tags, SEO text, status, home-page flag, view and vote
 * counts, and creation and update details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("News")]
    public class TblNews
    {
        [Key]
        public int ID { get; set; }
        public string Address { get; set; }
        public string AttacheFiles { get; set; }
        /// <summary>
        /// Holds the ID of a TblNewsCategory row; no foreign key is declared in this class.
        /// </summary>
        public int CategoryID { get; set; }
        public int CreatedByUser { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ImageSrc { get; set; }
        public bool IsHomePage { get; set; }
        public string NewsContent { get; set; }
        public string NewsContentEN { get; set; }
        public string NewsContentJP { get; set; }
        public string NewsLink { get; set; }
        public string Remark { get; set; }
        public string SEO { get; set; }
        public int Status { get; set; }
        public string Subject { get; set; }
        public string SubjectEN { get; set; }
        public string SubjectJP { get; set; }
        public string Tags { get; set; }
        public string Title { get; set; }
        public string TitleEN { get; set; }
        public string TitleJP { get; set; }
        public int UpdatedByUser { get; set; }
        public DateTime UpdatedDate { get; set; }
        public int ViewsCount { get; set; }
        public int VoteCount { get; set; }
    }
}
