using CalviVel.Models;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PaulMiami.AspNetCore.Mvc.Recaptcha;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.SignalR;
using System.Linq.Expressions;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;

namespace CalviVel.Controllers
{
    public partial class AdminLTEController : Controller
    {
        /// <summary>
        /// Reassigns Vip tiers by GoldLost. The highest earners fill Vip5 up to its LimitMembers,
        /// as long as they reach LimitForReset, then the rest fill Vip4 the same way, down to Vip1.
        /// Everyone left goes to Vip0. It returns false if any step throws.
        /// </summary>
        private async Task<bool> RemoveMemberInRole()
        {


            try
            {
                List<AppUserRoles> lstRoleExtends = new List<AppUserRoles>();
                List<string> tempRName = null;
                // Only users holding at least one Vip role are regraded. Other roles and the
                // "boss" account are never touched.
                foreach (var item in userManager.Users)
                {
                    // Kiểm tra tường hợp user chưa có nhóm nào.
                    tempRName = userManager.GetRolesAsync(item).Result.ToList();
                    if (tempRName.Count > 0 && !item.UserName.Equals("boss"))
                    {
                        if (tempRName.Contains("Vip5") ||
                        tempRName.Contains("Vip4") ||
                        tempRName.Contains("Vip3") ||
                        tempRName.Contains("Vip2") ||
                        tempRName.Contains("Vip1") ||
                        tempRName.Contains("Vip0"))
                        {
                            lstRoleExtends.Add(new AppUserRoles
                            {
                                User = item,
                                RoleExtend = this.roleExtendRepository.RoleExtends.FirstOrDefault(e => e.RoleName == tempRName[0])
                            });
                        }
                    }
                }

                // Sort theo mức Win giảm dần.
                lstRoleExtends = lstRoleExtends.OrderByDescending(x => x.User.GoldLost).ToList();
                // Lấy Group theo RoleTemplate trích xuất dữ liệu theo thuật toán rời từng nhóm.
                AspNetRolesExtend rolesExtendVip5 = this.roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip5"));
                AspNetRolesExtend rolesExtendVip4 = this.roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip4"));
                AspNetRolesExtend rolesExtendVip3 = this.roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip3"));
                AspNetRolesExtend rolesExtendVip2 = this.roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip2"));
                AspNetRolesExtend rolesExtendVip1 = this.roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip1"));
                // Per-tier counts of users placed so far, compared against each tier's
                // LimitMembers.
                int tempCountRoleVip5 = 0;
                int tempCountRoleVip4 = 0;
                int tempCountRoleVip3 = 0;
                int tempCountRoleVip2 = 0;
                int tempCountRoleVip1 = 0;
                bool tempCheckGetListMightLostRoleVip5 = true;
                bool tempCheckGetListMightLostRoleVip4 = true;
                bool tempCheckGetListMightLostRoleVip3 = true;
                bool tempCheckGetListMightLostRoleVip2 = true;
                bool tempCheckGetListMightLostRoleVip1 = true;
                string[] lstRoleTemplateSortByLower = new string[] { "Vip0", "Vip1", "Vip2", "Vip3", "Vip4", "Vip5" };

                // Iterates a copy because placed users are removed from lstRoleExtends inside the
                // loop.
                foreach (var item in lstRoleExtends.ToList())
                {
                    // nếu win nhỏ hơn mục đích DB lưu hoặc giới hạn rời đã đạt đến số lượng thì break foreach
                    if (!(item.User.GoldLost >= rolesExtendVip5.LimitForReset && tempCountRoleVip5 < rolesExtendVip5.LimitMembers))
                    {
                        // The list is sorted by GoldLost descending, so the first user below
                        // LimitForReset ends the tier. Everyone after earns no more. Example:
                        // LimitMembers 3 and LimitForReset 1000 with GoldLost 5000, 3000, 1500,
                        // 800 puts the first three in Vip5, and 800 is tested against Vip4. A
                        // LimitMembers of 0 places nobody in that tier.
                        tempCheckGetListMightLostRoleVip5 = false;
                        break;
                    }
                    // Remove all Group cho member.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    // Clears every Vip role so the user ends with exactly one. Errors on roles the
                    // user lacks are ignored so the add still runs.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    // Add Role Lower - Remove Role Upper tương đương với add row mới có Role mới Lower.
                    await userManager.AddToRoleAsync(item.User, "Vip5");
                    // Each UserManager call saves on its own. If a later step throws, changes
                    // already made stay, and the method returns false.
                    tempCountRoleVip5++;
                    // Removing the user keeps them out of lower tiers.
                    lstRoleExtends.Remove(item);
                    // Điều kiện để continue next loop hoặc break điều này đỡ tốn lượt quét vòng lặp.
                    if (tempCountRoleVip5 == rolesExtendVip5.LimitMembers || !tempCheckGetListMightLostRoleVip5)
                    {
                        break;
                    }
                }
                // Same pass for Vip4 over the users Vip5 did not take. The tiers below repeat it.
                foreach (var item in lstRoleExtends.ToList())
                {
                    // nếu win nhỏ hơn mục đích DB lưu hoặc giới hạn rời đã đạt đến số lượng thì break foreach
                    if (!(item.User.GoldLost >= rolesExtendVip4.LimitForReset && tempCountRoleVip4 < rolesExtendVip4.LimitMembers))
                    {
                        tempCheckGetListMightLostRoleVip4 = false;
                        break;
                    }
                    // Remove all Group cho member.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    // Add Role Lower - Remove Role Upper tương đương với add row mới có Role mới Lower.
                    await userManager.AddToRoleAsync(item.User, "Vip4");
                    tempCountRoleVip4++;
                    lstRoleExtends.Remove(item);
                    // Điều kiện để continue next loop hoặc break điều này đỡ tốn lượt quét vòng lặp.
                    if (tempCountRoleVip4 == rolesExtendVip4.LimitMembers || !tempCheckGetListMightLostRoleVip4)
                    {
                        break;
                    }
                }
                foreach (var item in lstRoleExtends.ToList())
                {
                    // nếu win nhỏ hơn mục đích DB lưu hoặc giới hạn rời đã đạt đến số lượng thì break foreach
                    if (!(item.User.GoldLost >= rolesExtendVip3.LimitForReset && tempCountRoleVip3 < rolesExtendVip3.LimitMembers))
                    {
                        tempCheckGetListMightLostRoleVip3 = false;
                        break;
                    }
                    // Remove all Group cho member.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    // Add Role Lower - Remove Role Upper tương đương với add row mới có Role mới Lower.
                    await userManager.AddToRoleAsync(item.User, "Vip3");
                    tempCountRoleVip3++;
                    lstRoleExtends.Remove(item);
                    // Điều kiện để continue next loop hoặc break điều này đỡ tốn lượt quét vòng lặp.
                    if (tempCountRoleVip3 == rolesExtendVip3.LimitMembers || !tempCheckGetListMightLostRoleVip3)
                    {
                        break;
                    }
                }
                foreach (var item in lstRoleExtends.ToList())
                {
                    // nếu win nhỏ hơn mục đích DB lưu hoặc giới hạn rời đã đạt đến số lượng thì break foreach
                    if (!(item.User.GoldLost >= rolesExtendVip2.LimitForReset && tempCountRoleVip2 < rolesExtendVip2.LimitMembers))
                    {
                        tempCheckGetListMightLostRoleVip2 = false;
                        break;
                    }
                    // Remove all Group cho member.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    // Add Role Lower - Remove Role Upper tương đương với add row mới có Role mới Lower.
                    await userManager.AddToRoleAsync(item.User, "Vip2");
                    tempCountRoleVip2++;
                    lstRoleExtends.Remove(item);
                    // Điều kiện để continue next loop hoặc break điều này đỡ tốn lượt quét vòng lặp.
                    if (tempCountRoleVip2 == rolesExtendVip2.LimitMembers || !tempCheckGetListMightLostRoleVip2)
                    {
                        break;
                    }
                }
                foreach (var item in lstRoleExtends.ToList())
                {
                    // nếu win nhỏ hơn mục đích DB lưu hoặc giới hạn rời đã đạt đến số lượng thì break foreach
                    if (!(item.User.GoldLost >= rolesExtendVip1.LimitForReset && tempCountRoleVip1 < rolesExtendVip1.LimitMembers))
                    {
                        tempCheckGetListMightLostRoleVip1 = false;
                        break;
                    }
                    // Remove all Group cho member.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    // Add Role Lower - Remove Role Upper tương đương với add row mới có Role mới Lower.
                    await userManager.AddToRoleAsync(item.User, "Vip1");
                    tempCountRoleVip1++;
                    lstRoleExtends.Remove(item);
                    // Điều kiện để continue next loop hoặc break điều này đỡ tốn lượt quét vòng lặp.
                    if (tempCountRoleVip1 == rolesExtendVip1.LimitMembers || !tempCheckGetListMightLostRoleVip1)
                    {
                        break;
                    }
                }
                // dành cho Vip0.
                foreach (var item in lstRoleExtends)
                {
                    // Users not placed in Vip1 to Vip5 all end up in Vip0, with no threshold or
                    // limit.
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip5"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip4"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip3"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip2"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip1"); } catch { }
                    try { await userManager.RemoveFromRoleAsync(item.User, "Vip0"); } catch { }
                    await userManager.AddToRoleAsync(item.User, "Vip0");
                }
            }
            catch
            {
                // This is also the result when a Vip1 to Vip5 settings row is missing, since
                // reading its limits then throws.
                return false;
            }
            return true;
        }
    }
}
