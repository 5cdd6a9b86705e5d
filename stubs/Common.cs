// Stand-in for the maker's settings: read from the running program's App.config.
using System.Configuration;

namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        public static string ApplicationName { get; set; } = ConfigurationManager.AppSettings["ApplicationName"];
        public static string SystemUserCode { get; set; } = ConfigurationManager.AppSettings["SystemUserCode"];
        public static string SystemCompanyCode { get; set; } = ConfigurationManager.AppSettings["SystemCompanyCode"];
        public static string ConnectionString { get; set; } = ConfigurationManager.ConnectionStrings["Store"]?.ConnectionString;
    }
}
