/*
 * Sets up the web application. ConfigureServices registers three Entity Framework contexts on one
 * PostgreSQL connection string, ASP.NET Core Identity with loose password rules, the repositories,
 * and the MVC and session services that controllers receive by injection. Configure then copies
 * settings into the static AppSettings, builds the request pipeline, and seeds the database after
 * the pipeline is set up.
 */
using System.Text.Encodings.Web;
using System.Text.Unicode;
using CalviVel.Models;
using CalviVel.Stubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.WebEncoders;

namespace CalviVel
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // One configuration key feeds all three contexts and, in Configure,
            // AppSettings.SQLAdoNetConnectionString, so changing that key moves them all.
            string connection = Configuration["Data:TorvaFenIdentity:ConnectionString"];
            services.AddDbContext<CalviVelDbContext>(options => options.UseNpgsql(connection));
            services.AddDbContext<CalviVelIdentityDbContext>(options => options.UseNpgsql(connection));
            services.AddDbContext<ApplicationDbContext>(options => options.UseNpgsql(connection));

            // Only length is checked: any six characters pass, so secret1 is accepted and abc is
            // refused.
            services.AddIdentity<AppUser, IdentityRole>(opts =>
            {
                opts.Password.RequiredLength = 6;
                opts.Password.RequireNonAlphanumeric = false;
                opts.Password.RequireLowercase = false;
                opts.Password.RequireUppercase = false;
                opts.Password.RequireDigit = false;
            })
                .AddEntityFrameworkStores<CalviVelIdentityDbContext>()
                .AddDefaultTokenProviders();
            // Anonymous requests to protected pages redirect to LoginPath; signed-in users who
            // lack permission go to AccessDeniedPath.
            services.ConfigureApplicationCookie(opts =>
            {
                opts.LoginPath = "/Account/Login";
                opts.AccessDeniedPath = "/Account/AccessDenied";
            });
            services.AddAuthentication().AddExternalSignInStandIn("Google", "Facebook", "Twitter", "Microsoft");

            // Transient registration: each injection gets a new repository instance.
            services.AddTransient<IAccountGeneral, EFAccountGeneral>();
            services.AddTransient<IAccountProfit, EFAccountProfit>();
            services.AddTransient<IAspNetRolesExtend, EFAspNetRolesExtend>();
            services.AddTransient<IChatMessage, EFChatMessage>();
            services.AddTransient<IClock, EFClock>();
            services.AddTransient<ICompanyInfoRepository, EFCompanyInfoRepository>();
            services.AddTransient<IEventLog, EFEventLog>();
            services.AddTransient<IGameServerRepository, EFGameServerRepository>();
            services.AddTransient<IGoldTransactionRepository, EFGoldTransactionRepository>();
            services.AddTransient<IImExNotInReq, EFImExNotInReq>();
            services.AddTransient<ILogTransactions, EFLogTransactions>();
            services.AddTransient<INewsCategoryRepository, EFNewsCagoryRepository>();
            services.AddTransient<INewsRepository, EFNewsRepository>();
            services.AddTransient<IOrderRepository, EFOrderRepository>();
            services.AddTransient<IProductsRepository, EFProductsRepository>();
            services.AddTransient<IRollRepository, EFRollRepository>();
            services.AddTransient<ISettingsRepository, EFSettingsRepository>();
            // One cart per request scope, built by TblCarts.GetCart from the service provider.
            services.AddScoped<TblCarts>(sp => TblCarts.GetCart(sp));
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();

            // With every Unicode range allowed, Razor's encoder leaves Vietnamese letters as they
            // are instead of turning them into numeric references; the MVC JSON options do the
            // same for JSON.
            services.Configure<WebEncoderOptions>(opts => opts.TextEncoderSettings = new TextEncoderSettings(UnicodeRanges.All));
            services.AddMemoryCache();
            services.AddSession();
            services.AddMvc().AddJsonOptions(opts => opts.JsonSerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All));
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // AppSettings is static, so these values are shared by the whole process and exist
            // only after Configure has run; the tests read WebApiRootFolder to find uploaded
            // files.
            AppSettings.SQLAdoNetConnectionString = Configuration["Data:TorvaFenIdentity:ConnectionString"];
            AppSettings.WebApiRootFolder = env.WebRootPath;
            AppSettings.WebApiBannerFolder = "/User/banner/";
            AppSettings.WebApiRoleImgFolder = "/User/roles/";
            if (env.EnvironmentName == "Development")
            {
                app.UseDeveloperExceptionPage();
            }
            // Responses with an error status and no body, such as 404, are re-executed against
            // /StatusCode/{code}, so unknown GET and POST paths both render the site's error page.
            app.UseStatusCodePagesWithReExecute("/StatusCode/{0}");
            app.UseStaticFiles();
            app.UseSession();
            // The order must stay routing, authentication, authorization, endpoints: authorization
            // needs both the selected endpoint and the signed-in user.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(routes =>
            {
                routes.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=Home}/{action=Index}/{id?}");
            });
            // Runs once, after the pipeline is built and before any request is served.
            SeedData.EnsurePopulated(app);
        }
    }
}
