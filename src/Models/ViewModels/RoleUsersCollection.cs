/*
 * Role summary: name, avatar path, member count and member list as one string.
 */
namespace CalviVel.Models.ViewModels
{
    public class RoleUsersCollection
    {
        public string RoleName { get; set; }
        public string RoleAvatar { get; set; }
        public int RoleMemberCount { get; set; }
        public string RoleMemeberList { get; set; }
    }
}
