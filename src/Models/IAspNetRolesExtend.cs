/*
 * Declares read access to AspNetRolesExtend records and a save that reports success as a bool.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IAspNetRolesExtend
    {
        IQueryable<AspNetRolesExtend> RoleExtends { get; }
        bool SaveRoleExtend(AspNetRolesExtend role);
    }
}
