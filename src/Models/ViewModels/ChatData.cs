/*
 * Carries one chat message with the sender's user, role and network details, matching the columns
 * of TblChatMessage.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class ChatData
    {
        public string Message { get; set; }
        public string Chatuserid { get; set; }
        public string Chatingame { get; set; }
        public string Chatusername { get; set; }
        public string Chatavatar { get; set; }
        public string Chattitlecolor { get; set; }
        /// <summary>
        /// During MVC binding, an empty Rname stays an empty string instead of becoming null.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Rname { get; set; }
        public string Ravatar { get; set; }
        public string RavatarSmall { get; set; }
        public string Publicip { get; set; }
        public string Macaddress { get; set; }
    }
}
