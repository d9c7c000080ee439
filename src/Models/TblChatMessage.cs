/*
 * An EF entity for the ChatMessages table. Each row is one message, carrying the sender's user,
 * role and avatar details as they were when sent, the sender's public IP and MAC address, and the
 * optional Paired user fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalviVel.Models
{
    [Table("ChatMessages")]
    public class TblChatMessage
    {
        /// <summary>
        /// A long key allows more rows than an int key would.
        /// </summary>
        [Key]
        public long MsgID { get; set; }
        public string ChatCate { get; set; }
        public string MacAddress { get; set; }
        public string Message { get; set; }
        public string PairedUserID { get; set; }
        public string PairedUserInGame { get; set; }
        public string PairedUserName { get; set; }
        public string PublicIP { get; set; }
        public string RoleAvatar { get; set; }
        public string RoleAvatarSmall { get; set; }
        public string RoleName { get; set; }
        public string RoleNameFake { get; set; }
        public DateTime SendDate { get; set; }
        public string UserAvatar { get; set; }
        public string UserID { get; set; }
        public string UserInGame { get; set; }
        public string UserName { get; set; }
        public string UserTitleColor { get; set; }
        /// <summary>
        /// This property is not stored, so its value does not survive a save and reload.
        /// </summary>
        [NotMapped]
        public string MessageFromAns { get; set; }
    }
}
