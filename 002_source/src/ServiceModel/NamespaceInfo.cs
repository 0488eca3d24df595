/*
 * Holds the ServiceModel XML namespace used by contracts in this area: the shared base URI
 * followed by LocalName.
 */
namespace Framework.Interfaces.ServiceModel
{
    public static class NamespaceInfo
    {
        public const string LocalName = "ServiceModel";

        public const string NamespaceV1 = "http://services.example/power/services/2012/01/" + LocalName;
    }
}
