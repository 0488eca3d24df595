// Stand-in for the maker's measurement translation library (ValreNex.Culture.MeasurementTranslation): display names of
// measurements (the store's "Measurements" rows: ID, Name, EngineeringName), units and names. No translations are here,
// so names display as the product stores them.
using System;
using System.Globalization;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Culture.MeasurementTranslation
{
    public static class MeasurementDisplay
    {
        /// <summary>The measurement's name (its engineering name when asked for and known); null when the store has no such measurement.</summary>
        public static string GetDisplayString(int measurementId, CultureInfo culture, bool useEngineeringNames)
        {
            var metaData = PlatformDataAccessFactory.GetInstance().GetMeasurementMetaData(measurementId.ToString());
            return useEngineeringNames && metaData?.EngineeringName != null ? metaData.EngineeringName : metaData?.Name;
        }
    }

    public static class MeasurementGroupDisplay
    {
        public static string GetDisplayString(string groupName, CultureInfo culture) => groupName;
    }

    public static class IonNames
    {
        public static string GetDisplayString(string name, CultureInfo culture) => name;
    }

    public static class MeasurementLocalizer
    {
        /// <summary>The unit's short name with its prefix (e.g. "k" and "W": "kW"); the keys may be URL-escaped.</summary>
        public static string LocalizeUnitShortName(string unitKey, string prefixKey)
        {
            return unitKey == null ? null : Uri.UnescapeDataString(prefixKey ?? string.Empty) + Uri.UnescapeDataString(unitKey);
        }
    }
}
