/*
 * An EF entity for the Products table. Price is a decimal, and TblCarts multiplies it by each
 * line's quantity to get the cart total.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Products")]
    public class TblProducts
    {
        [Key]
        public int ProductID { get; set; }
        [Required]
        public string Category { get; set; }
        [Required]
        public string Description { get; set; }
        [Required]
        public string Name { get; set; }
        public string PresentImage { get; set; }
        public decimal Price { get; set; }
    }
}
