using System;
using System.Globalization;
using System.Text;

namespace Cloud.Agent.Pme.Manager
{
    /// <summary>
    /// Formats data values and column names for display in the manager's list views.
    /// </summary>
    public static class ListViewFormatting
    {
        /// <summary>
        /// Formats a field value for a list view cell: <c>null</c> and <see cref="DBNull"/> give an empty string,
        /// dates give the general date and time of the current culture, numbers are shown in the current culture
        /// (floating point values with at most three decimals), anything else by its string form.
        /// </summary>
        /// <param name="value">The field value.</param>
        /// <param name="toLocalTime"><c>true</c> to show a date (or a text holding one) as local time: a date of
        /// kind <see cref="DateTimeKind.Unspecified"/> is taken to be UTC, as the system log stores it.</param>
        public static string FormatField(this object value, bool toLocalTime)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }

            // A text is parsed as a date only when toLocalTime is set, so a date kept as text is
            // converted too; without the flag text is shown as stored.
            if (toLocalTime && value is string text
                && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed))
            {
                value = parsed;
            }

            switch (value)
            {
                case DateTime time:
                    if (toLocalTime && time.Kind != DateTimeKind.Local)
                    {
                        // SpecifyKind relabels without shifting the clock value, so an Unspecified
                        // time is read as UTC before ToLocalTime shifts it.
                        time = DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
                    }
                    return time.ToString("G", CultureInfo.CurrentCulture);
                case DateTimeOffset offset:
                    return (toLocalTime ? offset.ToLocalTime() : offset).ToString("G", CultureInfo.CurrentCulture);
                // These three must come before the IFormattable case: "#,0.###" rounds to three
                // decimals, so 1234.56789 gives "1,234.568" under an English culture. Integers
                // fall through to the general format, which has no group separators.
                case float _:
                case double _:
                case decimal _:
                    return ((IFormattable)value).ToString("#,0.###", CultureInfo.CurrentCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Splits a camel-case (or Pascal-case) name into words: "TimeStampUTC" gives "Time Stamp UTC",
        /// "CamelCase" gives "Camel Case"; runs of capitals stay together, underscores become spaces.
        /// </summary>
        public static string FormatCamelCase(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name ?? string.Empty;
            }

            var result = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; ++i)
            {
                char c = name[i];
                if (c == '_')
                {
                    // A leading underscore or a run of underscores adds at most one space, so
                    // "__a__b" gives "a b".
                    if (result.Length > 0 && result[result.Length - 1] != ' ')
                    {
                        result.Append(' ');
                    }
                    continue;
                }

                // There is no word check on the first character or right after a space, so no
                // double spaces appear.
                if (i > 0 && result.Length > 0 && result[result.Length - 1] != ' ')
                {
                    char previous = name[i - 1];
                    bool nextIsLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    // Three word starts: lower or digit then upper ("camelCase"); the last capital
                    // of a run when a lower follows ("UTCTime" gives "UTC Time"); letter then
                    // digit ("Item2" gives "Item 2").
                    bool wordStart =
                        (char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous)))
                        || (char.IsUpper(c) && char.IsUpper(previous) && nextIsLower)
                        || (char.IsDigit(c) && char.IsLetter(previous));
                    if (wordStart)
                    {
                        result.Append(' ');
                    }
                }
                result.Append(c);
            }
            // Trim drops the trailing space that a final underscore leaves.
            return result.ToString().Trim();
        }
    }
}
