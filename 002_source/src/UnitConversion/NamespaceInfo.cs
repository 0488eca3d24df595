/*
 * Holds the UnitConversion XML namespace: the shared base URI followed by LocalName.
 */
namespace Framework.Interfaces.UnitConversion
{
    public static class NamespaceInfo
    {
        public const string LocalName = "UnitConversion";

        public const string NamespaceV1 = "http://services.example/power/services/2012/01/" + LocalName;
    }
}
