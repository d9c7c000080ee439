/*
 * Cart row stored in the CartLine table; ProductID is nullable, so a line may point at no product,
 * and Product is its navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("CartLine")]
    public class CartLine
    {
        [Key]
        public int CartLineID { get; set; }
        public int? ProductID { get; set; }
        public TblProducts Product { get; set; }
        public int Quality { get; set; }
    }
}
