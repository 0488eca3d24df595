// Stand-in for the reporting platform's common types (ValreNex.Reporting.Common): the licensable feature a view belongs to
// (the host checks its licence) and the display region and language of the user interface.
using System.Globalization;

namespace ValreNex.Reporting.Common
{
    public interface ILicensableFeature
    {
        /// <summary>The licensed feature the view belongs to (e.g. "IE7_Tabular").</summary>
        string FeatureId { get; }
    }

    public static class Localization
    {
        /// <summary>The culture name of the display region (the current culture's, e.g. "en-US").</summary>
        public static string GetDisplayRegionSpecifier() => CultureInfo.CurrentCulture.Name;

        /// <summary>The language code of the display language (the current UI culture's, e.g. "en").</summary>
        public static string GetDisplayLanguageSpecifier() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
