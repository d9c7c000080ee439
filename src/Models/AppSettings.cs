/*
 * Process-wide settings in static properties, so every request and thread shares one value of
 * each.
 */
namespace CalviVel.Models
{
    public static class AppSettings
    {
        public static string SQLAdoNetConnectionString { get; set; }
        public static string WebApiRootFolder { get; set; }
        public static string WebApiBannerFolder { get; set; }
        public static string WebApiRoleImgFolder { get; set; }
    }
}
