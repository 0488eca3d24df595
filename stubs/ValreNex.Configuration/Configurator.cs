// Stand-in for the maker's ValreNex.Configuration library: the product configurator's instance API; connection
// strings come from the program's connectionStrings, as ConnectionStringProvider reads them; configuration items from its
// appSettings ("section.item").
namespace ValreNex.Configuration
{
    public sealed class Configurator
    {
        private static readonly Configurator s_Instance = new Configurator();

        private readonly IONEnterprise.ConnectionStringProvider m_Connections = new IONEnterprise.ConnectionStringProvider();

        public Configurator()
        {
        }

        public static Configurator Instance => s_Instance;

        /// <summary>The connection string named by the storage identifier (e.g. "ION_Database"); throws ConfigurationProviderException when none is configured.</summary>
        public string GetConnectionString(string storageIdentifier)
        {
            return m_Connections.GetConnectionString(storageIdentifier);
        }

        /// <summary>The command timeout of the storage identifier: appSetting "&lt;identifier&gt;.CommandTimeoutSeconds"; throws ConfigurationProviderException when none is configured.</summary>
        public int GetTimeoutSeconds(string storageIdentifier)
        {
            return m_Connections.GetTimeoutSeconds(storageIdentifier);
        }

        /// <summary>The whole number of the item in the section: appSetting "section.item"; throws ConfigurationProviderException when none is configured.</summary>
        public int GetInt32(string section, string item)
        {
            int value;
            string key = section + "." + item;
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings[key], System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                throw new ConfigurationProviderException("No whole number is configured for '" + key + "'.");
            }
            return value;
        }
    }
}
