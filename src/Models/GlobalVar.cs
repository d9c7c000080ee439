/*
 * One static user slot, shared by every request and thread.
 */
namespace CalviVel.Models
{
    public static class GlobalVar
    {
        public static AppUser CURRENT_APP_USER;
    }
}
