/*
 * Holds the XML namespace for this area's WCF contracts: a shared base URI followed by LocalName.
 */
namespace Framework.Interfaces.ProviderEngine
{
    public static class NamespaceInfo
    {
        public const string LocalName = "ProviderEngine";

        public const string NamespaceV1 = "http://services.example/power/services/2012/01/" + LocalName;
    }
}
