using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalviVel.Models;
using Microsoft.AspNetCore.Mvc;

namespace CalviVel.Controllers
{
  public partial class AdminLTEController : Controller
  {
   
      /// <summary>
      /// Reassigns the Vip5 to Vip0 roles. Users who already hold any Vip role are ranked by
      /// GoldLost, highest first, and each tier takes the next LimitMembers users. Example: with
      /// limits of 1, 2, 3, 4 and 5 and 20 users, index 0 gets Vip5, 1–2 get Vip4, 3–5 get Vip3,
      /// 6–9 get Vip2, 10–14 get Vip1 and 15–19 get Vip0. The method returns false on any
      /// exception, and role changes already made stay in place.
      /// </summary>
      public async Task<bool> UpdateRoleVIPMember()
      {
      try
      {
      List<AppUser> closs = new List<AppUser>();
      foreach (var user in userManager.Users.ToList())
      {
        List<String> troLe = userManager.GetRolesAsync(user).Result.ToList();
        // The user named "boss" is never re-ranked. Users without a Vip role are never promoted by
        // this method.
        if (troLe.Count > 0 && !user.UserName.Equals("boss"))
          if (troLe.Contains("Vip5") || troLe.Contains("Vip4") || troLe.Contains("Vip3") || troLe.Contains("Vip2") || troLe.Contains("Vip1") || troLe.Contains("Vip0"))
              closs.Add(user);

      }

      // The list is sorted in memory, so the sort is stable. Users with equal GoldLost keep the
      // order in which userManager.Users returned them.
      List<AppUser> khachhangDivip = closs.OrderByDescending(x => x.GoldLost).ToList();

      
      // No Vip0 row is read, because the last tier has no limit. A missing Vip5 to Vip1 row makes
      // the LimitMembers access throw, which returns false.
      var vip5 = roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip5"));
      var vip4 = roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip4"));
      var vip3 = roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip3"));
      var vip2 = roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip2"));
      var vip1 = roleExtendRepository.RoleExtends.FirstOrDefault(r => r.RoleName.Equals("Vip1"));

      int district_vip5 = 0;
      int district_vip4 = 0;
      int district_vip3 = 0;
      int district_vip2 = 0;
      int district_vip1 = 0;
      int i;
      // add vip5
      for ( i = 0; i < vip5.LimitMembers && i < khachhangDivip.Count; i++)
      {
        // All six Vip roles are removed before the tier role is added, so each ranked user ends
        // with exactly one Vip role. An exception from any single removal is ignored so the later
        // removals still run.
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
          }
          catch
          {
          }
          //add
          await userManager.AddToRoleAsync(khachhangDivip[i], "Vip5");
        district_vip5++;
        
      }
      // The district_* counters act as a running cursor into the ranked list, so each tier starts
      // where the previous one ended.
      district_vip4 = district_vip5;
   
      for ( i = district_vip5; i < district_vip5 + vip4.LimitMembers && i < khachhangDivip.Count; i++)
      {
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
          }
          catch
          {
          }
          try
          {
            await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
          }
          catch
          {
          }
          await userManager.AddToRoleAsync(khachhangDivip[i], "Vip4");
        district_vip4++;
      }
      district_vip3 = district_vip4;
      for ( i = district_vip4; i < district_vip4 + vip3.LimitMembers && i < khachhangDivip.Count; i++)
      {
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
        }
        catch
        {
        }
        await userManager.AddToRoleAsync(khachhangDivip[i], "Vip3");
        district_vip3++;
      }
      district_vip2 = district_vip3;
      for ( i = district_vip3; i < district_vip3 + vip2.LimitMembers && i < khachhangDivip.Count; i++)
      {
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
        }
        catch
        {
        }
        await userManager.AddToRoleAsync(khachhangDivip[i], "Vip2");
        district_vip2++;
      }
      district_vip1 = district_vip2;
      for ( i = district_vip2; i < district_vip2 + vip1.LimitMembers && i < khachhangDivip.Count; i++)
      {
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
        }
        catch
        {
        }
        await userManager.AddToRoleAsync(khachhangDivip[i], "Vip1");
        district_vip1++;
      }
      // Everyone left after the limited tiers falls to Vip0, however many users that is.
      for (i = district_vip1; i < khachhangDivip.Count; i++)
      {
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip5");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip4");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip3");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip2");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip1");
        }
        catch
        {
        }
        try
        {
          await userManager.RemoveFromRoleAsync(khachhangDivip[i], "Vip0");
        }
        catch
        {
        }
        await userManager.AddToRoleAsync(khachhangDivip[i], "Vip0");
      }
      return true;
      }
      catch
      {
        return false;
      }
      }

      }
    }
