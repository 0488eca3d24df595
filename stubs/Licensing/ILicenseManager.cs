// Stand-in for the maker's Licensing library: the licence manager's questions about a licensed feature.
using System.Collections.ObjectModel;

namespace Licensing
{
    public interface ILicenseManager
    {
        /// <summary>Whether the licence activates the named feature.</summary>
        bool IsFeatureActivated(string featureName);

        /// <summary>The licence's information for the named feature (name/value pairs), or null when the licence has none.</summary>
        ReadOnlyDictionary<string, string> GetFeatureInfo(string featureName);
    }
}
