/*
 * Prepares the store at startup so a new install can run. EnsurePopulated creates the schema and
 * runs Procedures.sql. It then adds any missing settings, the "CLC" clock, a first game server,
 * each role with its extension row, and finally the administrator account. The order matters: the
 * game server is saved before the admin block reads it with First(), and each role exists before
 * AddToRoleAsync is called. Roles and Ranks are parallel arrays read with the same index. Every
 * async Identity call is blocked on with Result or Wait, so the method runs synchronously.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CalviVel.Models
{
    // Makes the schema of the one database, its stored procedures and the rows the code reads with First(...).
    public static class SeedData
    {
        /// <summary>
        /// Index i here and index i of Ranks describe the same role, and i + 1 becomes its Orders
        /// value. For example, index 0, SuperAdmins, gets Orders 1 and rank 19.
        /// </summary>
        public static readonly string[] Roles = { "SuperAdmins", "Admins", "Moderators", "Roller",
            "Vip5", "Vip4", "Vip3", "Vip2", "Vip1", "Vip0", "Promotion", "Test", "Developers", "CSKH" };
        // RoleRank of each role's extension (UserDonate matches it with AppUser.UserRank): staff above 15,
        // Vip0 (DEFAULT_GROUP) 0, the rank every registered player has.
        public static readonly int[] Ranks = { 19, 18, 17, 16, 15, 14, 13, 12, 11, 0, 1, 2, 3, 4 };

        /// <summary>
        /// Every insert except the SQL script is guarded by an existence check, so a second run
        /// adds only rows that are still missing and changes no existing row.
        /// </summary>
        public static void EnsurePopulated(IApplicationBuilder app)
        {
            // The DbContext and the Identity managers are scoped services, so they are resolved
            // from this scope and disposed with it.
            using (IServiceScope scope = app.ApplicationServices.CreateScope())
            {
                IServiceProvider services = scope.ServiceProvider;
                ApplicationDbContext db = services.GetRequiredService<ApplicationDbContext>();
                // EnsureCreated builds the schema from the model only when the database does not
                // exist yet; it applies no migrations to an existing database.
                db.Database.EnsureCreated();
                // The script is read from the application's output directory, and a missing file
                // stops startup with a file-not-found error. It runs on every call, not only when
                // the database was just created.
                db.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Procedures.sql")));

                // Each entry is a code–content pair; s[0] is matched against SettingCode and s[1]
                // becomes SettingContent.
                string[][] settings = {
                    new[] { "NOTIFICATION", "Chào mừng đến với CalviVel." },
                    new[] { "ADMIN_NOTE", "" },
                    new[] { "LIVE_STREAM", "" },
                    new[] { "FIRST_BALANCE", "0" },
                    new[] { "ROLLING_DETAIL_NOTE", "" },
                    new[] { "REPLAY", "no" },
                    new[] { "DEFAULT_GROUP", "Vip0" },
                    new[] { "ALLOW_REGISTER", "allow" },
                    new[] { "NOT_REGISTER", "admin,boss" },
                    new[] { "TEST_MODE", "no" },
                    new[] { "IMPORT_GUIDE", "" },
                    new[] { "EXPORT_GUIDE", "" },
                    new[] { "CURRENT_ROLL", "0" } };
                // Only codes without a stored row are added, so content an admin has already
                // edited is never reset to these defaults.
                foreach (string[] s in settings.Where(s => !db.Settings.Any(x => x.SettingCode == s[0])))
                {
                    db.Settings.Add(new TblSettings { SettingCode = s[0], SettingContent = s[1], SettingRemark = "" });
                }
                if (!db.Clocks.Any(c => c.CLOCK_CODE == "CLC"))
                {
                    db.Clocks.Add(new TblClock { CLOCK_CODE = "CLC", TIME_SET = 5, CLOCK_DELAY = 0, CURRENT_TIME = DateTime.Now });
                }
                // A server is added only when the table is empty, so the admin created below
                // always has a server to point at.
                if (!db.GameServers.Any())
                {
                    db.GameServers.Add(new TblGameServer { ServerName = "Đại Mạc", Order = 1, Remark = "", ServerImg = "" });
                }
                // Saving here gives the new game server its ID before the admin block reads it
                // with First().
                db.SaveChanges();

                RoleManager<IdentityRole> roleManager = services.GetRequiredService<RoleManager<IdentityRole>>();
                for (int i = 0; i < Roles.Length; i++)
                {
                    IdentityRole role = roleManager.FindByNameAsync(Roles[i]).Result;
                    if (role == null)
                    {
                        role = new IdentityRole(Roles[i]);
                        roleManager.CreateAsync(role).Wait();
                    }
                    // This check runs even when the role already existed, so a role that lacks its
                    // extension row still gets one. For example, i = 0 gives RoleImg
                    // "/User/roles/superadmins.png" and RoleRank 19.
                    if (!db.CasinoRoleExtends.Any(e => e.RoleId == role.Id))
                    {
                        db.CasinoRoleExtends.Add(new AspNetRolesExtend
                        {
                            RoleId = role.Id,
                            RoleName = role.Name,
                            RoleImg = "/User/roles/" + role.Name.ToLower() + ".png",
                            RoleImgSmall = "/User/roles/" + role.Name.ToLower() + ".png",
                            PercentReturn = 5,
                            LimitForReset = 0,
                            LimitMembers = 10,
                            Orders = i + 1,
                            TotalUsers = 0,
                            IsUsed = true,
                            Remark = "",
                            RoleNameFake = role.Name,
                            RoleRank = Ranks[i]
                        });
                    }
                }
                db.SaveChanges();

                IConfiguration config = services.GetRequiredService<IConfiguration>();
                UserManager<AppUser> userManager = services.GetRequiredService<UserManager<AppUser>>();
                // With no configured name, the admin is called "boss", which is also one of the
                // names in the NOT_REGISTER setting seeded above.
                string adminName = config["Data:AdminUser:Name"] ?? "boss";
                // The admin is created only when no user with that name exists; an existing admin
                // is left as it is.
                if (userManager.FindByNameAsync(adminName).Result == null)
                {
                    AppUser admin = new AppUser
                    {
                        UserName = adminName,
                        Email = config["Data:AdminUser:Email"] ?? adminName + "@gmail.com",
                        Avatar = @"\User\profile\noavatar.png",
                        FullName = "Boss",
                        DateOfBirth = new DateTime(1999, 1, 1),
                        JoinedDate = DateTime.Now,
                        LastAccessTime = DateTime.Now,
                        GameServerID = db.GameServers.First().ID,
                        GameServerName = db.GameServers.First().ServerName,
                        InGame = adminName,
                        TitleColor = "#000000",
                        EXP_Title = "",
                        UserRank = Ranks[0]
                    };
                    // The password comes only from configuration, and Identity's password rules
                    // apply to it.
                    IdentityResult result = userManager.CreateAsync(admin, config["Data:AdminUser:Password"]).Result;
                    if (result.Succeeded)
                    {
                        userManager.AddToRoleAsync(admin, "SuperAdmins").Wait();
                    }
                    else
                    {
                        // A failed creation stops startup, and the message lists each Identity
                        // error description, joined by spaces.
                        throw new InvalidOperationException("The administrator " + adminName + " cannot be created: " + string.Join(" ", result.Errors.Select(e => e.Description)));
                    }
                }
            }
        }
    }
}
