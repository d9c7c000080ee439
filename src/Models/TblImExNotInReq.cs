/*
 * An EF entity for the ImExNotInReqs table. Each row records a gold amount, a type and a note for
 * one user, plus the user who created the row and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("ImExNotInReqs")]
    public class TblImExNotInReq
    {
        [Key]
        public int ID { get; set; }
        public int ActionGolds { get; set; }
        public string ActionNote { get; set; }
        public string ActionType { get; set; }
        public string ActionUserID { get; set; }
        public string ActionUserInGame { get; set; }
        public string ActionUserName { get; set; }
        public string CreatedByInGame { get; set; }
        public string CreatedByUserId { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
