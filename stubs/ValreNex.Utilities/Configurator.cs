// Stand-in for the maker's ValreNex.Utilities library: typed reads of the program's app.config.
using System;
using System.Configuration;
using System.Globalization;

namespace ValreNex.Utilities
{
    public static class Configurator
    {
        public static int GetInt32(string key, int defaultValue)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }

        public static string GetConnectionString(string name)
        {
            var setting = ConfigurationManager.ConnectionStrings[name];
            return setting == null ? null : setting.ConnectionString;
        }
    }
}
