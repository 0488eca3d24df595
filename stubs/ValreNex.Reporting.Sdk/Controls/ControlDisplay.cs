// Stand-in for the maker's report controls library (ValreNex.Controls.Business) as the view providers call it: the columns
// of a drop-down list table and the display texts of the controls. Only the English texts are here; a text with none
// displays its key.
using System.Collections.Generic;
using System.Globalization;

namespace ValreNex.Controls.Business
{
    public static class ViewDrivenDropDownListTableColumns
    {
        public const string TextColumn = "Text";
        public const string ValueColumn = "Value";
    }

    public static class ControlDisplay
    {
        private static readonly Dictionary<string, string> s_English = new Dictionary<string, string>
        {
            { "NoGrouping", "No Grouping" },
            { "AllMeasurementHierarchyFormat", "{0} (All Measurements)" },
            { "LoggedMeasurementHierarchyFormat", "{0} (Logged Measurements)" },
            { "MeasurementEquivalencyHierarchyFormat", "Simple Measurements" }
        };

        public static string GetString(string key, CultureInfo culture) => s_English.TryGetValue(key, out var text) ? text : key;

        public static string GetDisplayString(string key, CultureInfo culture) => GetString(key, culture);

        public static string GetAllMeasurementHierarchyFormatString(CultureInfo culture) => GetString("AllMeasurementHierarchyFormat", culture);

        public static string GetLoggedMeasurementHierarchyFormatString(CultureInfo culture) => GetString("LoggedMeasurementHierarchyFormat", culture);

        public static string GetMeasurementEquivalencyHierarchyFormatString(CultureInfo culture) => GetString("MeasurementEquivalencyHierarchyFormat", culture);
    }
}
