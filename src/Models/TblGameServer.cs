/*
 * An EF entity for the GameServers table. SeedData adds one server when the table is empty and
 * gives its ID and name to the admin user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("GameServers")]
    public class TblGameServer
    {
        [Key]
        public int ID { get; set; }
        public int Order { get; set; }
        public string Remark { get; set; }
        public string ServerImg { get; set; }
        public string ServerName { get; set; }
        public string ServerType { get; set; }
    }
}
