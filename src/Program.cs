using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace CalviVel
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            // The code writes DateTime.Now into timestamp columns, as it did on SQL Server.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            return WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();
        }
    }
}
