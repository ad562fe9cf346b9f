using System.Configuration;

namespace Core.Util
{
    /// <summary>
    /// Reads the settings file that is built next to this assembly (App.config, as Backend.dll.config).
    /// </summary>
    public static class ConfigurationManager
    {
        private static readonly Configuration Settings =
            System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(ConfigurationManager).Assembly.Location);

        public static string GetAppSetting(string key)
        {
            var setting = Settings.AppSettings.Settings[key];
            return setting != null ? setting.Value : null;
        }

        public static string GetConnectionString(string name)
        {
            return Settings.ConnectionStrings.ConnectionStrings[name].ConnectionString;
        }
    }
}
