/*
 * Role edit page: the Identity role, plus the users inside it and the users outside it.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class RoleEditModel
    {
        public IdentityRole Role { get; set; }
        public IEnumerable<AppUser> Members { get; set; }
        public IEnumerable<AppUser> NonMembers { get; set; }
    }
}
