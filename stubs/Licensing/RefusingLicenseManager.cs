// Stand-in for the maker's Licensing library: the licence server's answer where no licence is installed. Every
// feature is refused: IsFeatureActivated is false and GetFeatureInfo gives no information (null). There is no key,
// setting or switch that changes this.
using System;
using System.Collections.ObjectModel;

namespace Licensing
{
    internal sealed class RefusingLicenseManager : ILicenseManager
    {
        public bool IsFeatureActivated(string featureName)
        {
            CheckFeatureName(featureName);
            return false;
        }

        public ReadOnlyDictionary<string, string> GetFeatureInfo(string featureName)
        {
            CheckFeatureName(featureName);
            return null;
        }

        private static void CheckFeatureName(string featureName)
        {
            if (string.IsNullOrWhiteSpace(featureName))
                throw new ArgumentException("A feature name is required.", nameof(featureName));
        }
    }
}
