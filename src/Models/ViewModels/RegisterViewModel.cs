/*
 * Registration form: user name, password and in-game name are required, and GameServerID stays 0
 * when not posted.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class RegisterViewModel
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        [UIHint("password")]
        public string Password { get; set; }
        [Required]
        public string NameInGame { get; set; }
        public int GameServerID { get; set; }
    }
}
