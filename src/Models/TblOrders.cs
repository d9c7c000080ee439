/*
 * An EF entity for the Orders table. It holds the customer's name and address, the payment method,
 * shipping status and the order amounts, together with a collection of cart lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("Orders")]
    public class TblOrders
    {
        /// <summary>
        /// Starts as an empty list, so a new order never has null Lines.
        /// </summary>
        public ICollection<CartLine> Lines { get; set; } = new List<CartLine>();
        [Key]
        public int OrderID { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// Each [Required] property fails model validation when empty or missing, and EF maps it as
        /// a non-nullable column.
        /// </summary>
        [Required]
        public string City { get; set; }
        [Required]
        public string Country { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Email { get; set; }
        [Required]
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        [Required]
        public string Name { get; set; }
        public DateTime PaymentDate { get; set; }
        [Required]
        public string PaymentMethod { get; set; }
        [Required]
        public string PhoneNumber { get; set; }
        public bool Shipped { get; set; }
        public double ShippingFee { get; set; }
        [Required]
        public string State { get; set; }
        public double SubTotal { get; set; }
        public double Tax { get; set; }
        public double Total { get; set; }
        public string Zip { get; set; }
    }
}
