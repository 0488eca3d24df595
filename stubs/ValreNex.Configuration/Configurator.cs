// Stand-in for the maker's ValreNex.Configuration library: the product configurator's instance API; connection
// strings come from the program's connectionStrings, as ConnectionStringProvider reads them.
namespace ValreNex.Configuration
{
    public sealed class Configurator
    {
        private static readonly Configurator s_Instance = new Configurator();

        private readonly IONEnterprise.ConnectionStringProvider m_Connections = new IONEnterprise.ConnectionStringProvider();

        private Configurator()
        {
        }

        public static Configurator Instance => s_Instance;

        /// <summary>The connection string named by the storage identifier (e.g. "ION_Database"); throws ConfigurationProviderException when none is configured.</summary>
        public string GetConnectionString(string storageIdentifier)
        {
            return m_Connections.GetConnectionString(storageIdentifier);
        }
    }
}
