/*
 * Holds the Time area's XML namespace: the shared base URI followed by LocalName.
 */
namespace Framework.Interfaces.Time
{
    public static class NamespaceInfo
    {
        public const string LocalName = "Time";

        public const string NamespaceV1 = "http://services.example/power/services/2012/01/" + LocalName;
    }
}
