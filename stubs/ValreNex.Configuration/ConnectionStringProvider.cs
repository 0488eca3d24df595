// Stand-in for the maker's ValreNex.Configuration library: the product's database connections, named by
// storage identifier, taken from the program's connectionStrings; command timeouts from the appSettings
// key "<identifier>.CommandTimeoutSeconds".
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;

namespace ValreNex.Configuration.IONEnterprise
{
    public class ConnectionStringProvider
    {
        public bool ConnectionStringExists(string storageIdentifier)
        {
            return ConfigurationManager.ConnectionStrings[storageIdentifier] != null;
        }

        public string GetConnectionString(string storageIdentifier)
        {
            var setting = ConfigurationManager.ConnectionStrings[storageIdentifier];
            if (setting == null)
            {
                throw new ConfigurationProviderException(string.Format(CultureInfo.InvariantCulture,
                    "No connection string is configured for '{0}'.", storageIdentifier));
            }
            return setting.ConnectionString;
        }

        public SqlConnection GetConnection(string storageIdentifier)
        {
            return new SqlConnection(GetConnectionString(storageIdentifier));
        }

        public int GetTimeoutSeconds(string storageIdentifier)
        {
            int seconds;
            string text = ConfigurationManager.AppSettings[storageIdentifier + ".CommandTimeoutSeconds"];
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                throw new ConfigurationProviderException(string.Format(CultureInfo.InvariantCulture,
                    "No command timeout is configured for '{0}'.", storageIdentifier));
            }
            return seconds;
        }
    }
}

namespace ValreNex.Configuration
{
    [Serializable]
    public class ConfigurationProviderException : Exception
    {
        public ConfigurationProviderException(string message)
            : base(message)
        {
        }
    }
}
