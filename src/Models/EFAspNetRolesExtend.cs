/*
 * Stores role extension records through the identity database context. RoleExtends exposes them as
 * a query. SaveRoleExtend upserts one record keyed by RoleId: it copies the editable fields onto
 * the stored row when one matches, and otherwise adds the given object. Failures during the save
 * are reported as false rather than thrown.
 */
using System.Linq;

namespace CalviVel.Models
{
    public class EFAspNetRolesExtend : IAspNetRolesExtend
    {
        private CalviVelIdentityDbContext context;
        public EFAspNetRolesExtend(CalviVelIdentityDbContext ctx)
        {
            context = ctx;
        }
        /// <summary>
        /// The query is returned without being run, so filters that callers add run in the
        /// database.
        /// </summary>
        public IQueryable<AspNetRolesExtend> RoleExtends => context.RoleExtends;
        public bool SaveRoleExtend(AspNetRolesExtend role)
        {
            // This lookup sits outside the try block, so a failing query throws to the caller
            // instead of returning false.
            var roleExtend = context.RoleExtends
               .FirstOrDefault(r => r.RoleId == role.RoleId);
            try
            {
                // Rows match by RoleId only: with a stored row for the same RoleId, its fields are
                // overwritten in place and the passed object is never tracked.
                if (roleExtend != null)
                {
                    roleExtend.RoleName = role.RoleName;
                    roleExtend.RoleImg = role.RoleImg;
                    roleExtend.RoleImgSmall = role.RoleImgSmall;
                    roleExtend.PercentReturn = role.PercentReturn;
                    roleExtend.LimitForReset = role.LimitForReset;
                    roleExtend.LimitMembers = role.LimitMembers;
                    roleExtend.Orders = role.Orders;
                    roleExtend.TotalUsers = role.TotalUsers;
                    roleExtend.IsUsed = role.IsUsed;
                    roleExtend.Remark = role.Remark;

                    context.SaveChanges();
                    return true;
                }
                else
                {
                    var entity = context.RoleExtends.Add(role).Entity;

                    if (entity != null)
                    {
                        context.SaveChanges();
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                // Catches exceptions from SaveChanges or Add in either branch, such as a
                // constraint violation, and turns them into false.
                return false;
            }
        }
    }
}
