/*
 * Holds an old password and new password fields for a password change form.
 */
namespace CalviVel.Models.ViewModels
{
    public class ChangePassViewModel
    {
        public string OldPass { get; set; }
        public string NewPass { get; set; }
        public string NewPassword1 { get; set; }
        public string NewPassword2 { get; set; }
    }
}
