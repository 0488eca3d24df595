// Stand-in for the reporting platform's date range argument (ValreNex.Reporting.View.ViewArguments): start and end as
// ticks of the local time of the selected time zone; their local dates and UTC times. Windows time-zone ids (as the
// product stores them) are read with TimeZoneConverter, which also takes IANA ids.
using System;
using TimeZoneConverter;

namespace ValreNex.Reporting.View.ViewArguments
{
    public class DateRangeArgument
    {
        /// <summary>
        /// Local, ServerLocalTime: the server's time zone; UTC; ReportTimeZone, Custom: the time zone the id names; Device,
        /// UserLocal, GroupLocal: the zone of the device, user or group, which the id names (the server's when none is given).
        /// </summary>
        public enum TimeZoneType
        {
            Local,
            ReportTimeZone,
            Custom,
            Device,
            UserLocal,
            GroupLocal,
            UTC,
            ServerLocalTime
        }

        public DateRangeArgument()
        {
        }

        public DateRangeArgument(DateRangeArgument other)
        {
            StartDateTicks = other.StartDateTicks;
            EndDateTicks = other.EndDateTicks;
            SelectedTimeZone = other.SelectedTimeZone;
            CustomTimeZoneName = other.CustomTimeZoneName;
        }

        public long StartDateTicks { get; set; }

        public long EndDateTicks { get; set; }

        public TimeZoneType SelectedTimeZone { get; set; }

        /// <summary>The time zone's id for ReportTimeZone and Custom (e.g. "Eastern Standard Time").</summary>
        public string CustomTimeZoneName { get; set; }

        public DateTime StartDate => new DateTime(StartDateTicks);

        public DateTime EndDate => new DateTime(EndDateTicks);

        public DateTime StartDateUtc => TimeZoneInfo.ConvertTimeToUtc(StartDate, GetTimeZoneInfo());

        public DateTime EndDateUtc => TimeZoneInfo.ConvertTimeToUtc(EndDate, GetTimeZoneInfo());

        public bool IsServerLocal => SelectedTimeZone == TimeZoneType.Local || SelectedTimeZone == TimeZoneType.ServerLocalTime;

        public bool IsCustomTimeZone => SelectedTimeZone == TimeZoneType.Custom;

        public bool IsUtc => SelectedTimeZone == TimeZoneType.UTC;

        public TimeZoneInfo GetTimeZoneInfo() => GetTimeZoneInfo(SelectedTimeZone, CustomTimeZoneName);

        public static TimeZoneInfo GetTimeZoneInfo(TimeZoneType timeZoneType, string timeZoneId)
        {
            if (timeZoneType == TimeZoneType.UTC) return TimeZoneInfo.Utc;
            return timeZoneType == TimeZoneType.Local || timeZoneType == TimeZoneType.ServerLocalTime || string.IsNullOrEmpty(timeZoneId)
                ? TimeZoneInfo.Local : TZConvert.GetTimeZoneInfo(timeZoneId);
        }
    }
}
