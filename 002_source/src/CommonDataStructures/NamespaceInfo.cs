/*
 * Forms the version-1 contract namespace by appending LocalName to the version-1 URI.
 */
namespace Framework.Interfaces.CommonDataStructures
{
	public static class NamespaceInfo
    {
        public const string LocalName = "CommonDataStructures";

		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;
    }
}
