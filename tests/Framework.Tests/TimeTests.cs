namespace Framework.Tests
{
    using System;
    using System.Linq;
    using Framework.Common.Factory;
    using Framework.Interfaces.Time;
    using Xunit;

    public class TimeTests
    {
        [Fact]
        public void Probe()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Local=" + TimeZoneInfo.Local.Id);
            var tz = TimeZoneConverter.TZConvert.GetTimeZoneInfo("Eastern Standard Time");
            sb.AppendLine("EST id=" + tz.Id + " rules=" + tz.GetAdjustmentRules().Length);
            foreach (var r in tz.GetAdjustmentRules().Where(r => r.DateEnd.Year >= 2019 && r.DateStart.Year <= 2022))
                sb.AppendLine(string.Format("{0:o} {1:o} fixed={2} {3}/{4}/{5} w{6} {7} {8:o} | end fixed={9} {10}/{11} w{12} {13} {14:o} delta={15}", r.DateStart, r.DateEnd, r.DaylightTransitionStart.IsFixedDateRule, r.DaylightTransitionStart.Month, r.DaylightTransitionStart.Day, r.DaylightTransitionStart.DayOfWeek, r.DaylightTransitionStart.Week, "", r.DaylightTransitionStart.TimeOfDay, r.DaylightTransitionEnd.IsFixedDateRule, r.DaylightTransitionEnd.Month, r.DaylightTransitionEnd.Day, r.DaylightTransitionEnd.Week, r.DaylightTransitionEnd.DayOfWeek, r.DaylightTransitionEnd.TimeOfDay, r.DaylightDelta));
            try { var c = ObjectFactory.Resolve<IGroupingCalculator>(); sb.AppendLine("calc=" + c); } catch (Exception e) { sb.AppendLine("calc fail: " + e.GetType() + " " + e.Message); }
            try { var c = ObjectFactory.Resolve<IDateRangeSimpleParser>(); sb.AppendLine("parser=" + c); } catch (Exception e) { sb.AppendLine("parser fail: " + e.GetType() + " " + e.Message); }
            System.IO.File.WriteAllText("/tmp/probe/out.txt", sb.ToString());
        }
    }
}
