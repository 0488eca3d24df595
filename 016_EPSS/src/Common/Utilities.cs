namespace JaldeMex.Power.Solutions.EPSS.View.Provider.Common
{
    #region Using Statements

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using ValreNex.Reporting.View.ViewArguments;
    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.View.Argument;

    #endregion Using Statements

    static public class Utilities
    {
        static public string CreateListOfItems(List<string> Items)
        {
            if (Items == null || Items.Count <= 0)
                return string.Empty;

            // The culture's list separator plus a space, e.g. "a, b" where the separator is a
            // comma. A null or empty list gives an empty string.
            return string.Join(GetListSeparator(), Items.ToArray());
        }

        private static string GetListSeparator()
        {
            return CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
        }

        /// <summary>
        /// If the given selectedTimeZone for RunInformationArgument is "Group Local" time zone, then set its Start and End to new date in UTC time with its time. This tells the call that caller is interested to get the data in "Group Local" time zone. If the execution execution engines are made to know this hint, we will not need this method and let the engines run "as is".
        /// </summary>
        /// <param name="selectedTimeZone"></param>
        static public void AdjustRunInformationForGroupTimeZone(TimeZoneInfo timeZoneInfo, RunInformationArgument runInformation)
        {
            // Other time zone selections leave Start and End untouched.
            if (runInformation.SelectedTimeZone == DateRangeArgument.TimeZoneType.GroupLocal)
            {
                // The local wall-clock ticks are re-read as a time in the group zone. Example:
                // 08:00 in a UTC+2 group zone becomes 06:00 UTC. The Unspecified kind is required
                // because ConvertTime throws for a Local kind with a non-local source zone.
                DateTimeOffset startGroupLocalDateTime = TimeZoneInfo.ConvertTime(new DateTime(runInformation.Start.LocalDateTime.Ticks, DateTimeKind.Unspecified), timeZoneInfo, TimeZoneInfo.Utc);
                DateTimeOffset endGroupLocalDateTime = TimeZoneInfo.ConvertTime(new DateTime(runInformation.End.LocalDateTime.Ticks, DateTimeKind.Unspecified), timeZoneInfo, TimeZoneInfo.Utc);
                // The converted values are UTC, so the stored offsets are zero.
                runInformation.Start = startGroupLocalDateTime;
                runInformation.End = endGroupLocalDateTime;
            }
        }

        /// <summary>
        /// Refreshes the local time zone value based on the given UTC time zone value in the specified data table. Assumes the column containing UTC times to have name "TimestampUtc" and the column containing local times to have name "Timestamp". Also, assumes the table contains either the data directly for this column or has a reference to the table which contains the data.
        /// </summary>
        /// <param name="timeZoneInfo">The time zone info.</param>
        /// <param name="table">The table.</param>
        static public void UpdateLocalTimestampForTimeZone(TimeZoneInfo timeZoneInfo, DataTable table)
        {
            UpdateLocalTimesForTimeZone(timeZoneInfo, "TimestampUtc", "Timestamp", table);
        }

        /// <summary>
        /// Refreshes the local time zone value based on the given UTC time zone value in the specified data table. The local and utc column names are configurable.
        /// </summary>
        /// <param name="timeZoneInfo"></param>
        /// <param name="utcTimeColumnName"></param>
        /// <param name="localTimeColumnName"></param>
        /// <param name="table"></param>
        static public void UpdateLocalTimesForTimeZone(TimeZoneInfo timeZoneInfo, string utcTimeColumnName, string localTimeColumnName, DataTable table)
        {
            foreach (DataRow dr in table.Rows)
            {
                // A row that fails conversion keeps its previous local value, and the remaining
                // rows are still processed.
                try
                {
                    // Rows with no UTC value are left unchanged.
                    if (dr[utcTimeColumnName] != DBNull.Value)
                    {
                        DateTime utcDateTime = (DateTime)dr[utcTimeColumnName];
                        // Unspecified or Local values are relabelled as UTC without shifting
                        // ticks. Otherwise ConvertTime would treat them as machine-local time.
                        if (utcDateTime.Kind != DateTimeKind.Utc)
                        {
                            utcDateTime = new DateTime(utcDateTime.Ticks, DateTimeKind.Utc);
                        }
                        DateTime groupLocalTime = TimeZoneInfo.ConvertTime(utcDateTime, timeZoneInfo);
                        dr[localTimeColumnName] = groupLocalTime;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
