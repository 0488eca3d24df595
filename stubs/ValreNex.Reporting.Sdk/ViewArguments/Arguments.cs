// Stand-in for the reporting platform's view arguments (ValreNex.Reporting.View.ViewArguments): the objects a report
// passes to its views, serialized in argument envelopes, and the names of the common arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValreNex.Reporting.View.ViewArguments
{
    public static class ViewArgumentConstants
    {
        public const string SourceIdListArgumentName = "MultipleSources";
        public const string MeasurementIdListArgumentName = "MultipleMeasurements";
        public const string DateRangeArgumentName = "DateRange";
    }

    /// <summary>Sources by control id.</summary>
    public class SourceIdListArgument
    {
        public List<string> SourceIdList { get; set; } = new List<string>();

        public void AddSourceId(int sourceId) => SourceIdList.Add(sourceId.ToString());

        public void AddSourceIdRange(IEnumerable<string> sourceIds) => SourceIdList.AddRange(sourceIds);

        public void ClearSourceIdList() => SourceIdList.Clear();
    }

    /// <summary>Measurements by control id, and whether their engineering names are shown.</summary>
    public class MeasurementIdListArgument
    {
        public List<int> MeasurementIdList { get; set; } = new List<int>();

        public bool UseEngineeringNames { get; set; }

        public void AddMeasurementIdRange(IEnumerable<int> measurementIds) => MeasurementIdList.AddRange(measurementIds);

        public void AddMeasurementId(int measurementId) => MeasurementIdList.Add(measurementId);

        public void ClearMeasurementIdList() => MeasurementIdList.Clear();
    }

    /// <summary>A range of alarm priorities (both bounds included).</summary>
    public class PriorityRange
    {
        public PriorityRange()
        {
        }

        public PriorityRange(int lowerBound, int upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public int LowerBound { get; set; }

        public int UpperBound { get; set; }

        public static int[] LowerBoundArray(IEnumerable<PriorityRange> ranges) => ranges.Select(r => r.LowerBound).ToArray();

        public static int[] UpperBoundArray(IEnumerable<PriorityRange> ranges) => ranges.Select(r => r.UpperBound).ToArray();
    }

    /// <summary>Periods compared with the current one: the comparison period, how earlier periods are chosen and how many.</summary>
    public class PeriodOverPeriodArgument
    {
        public enum ComparisonPeriodTypes
        {
            Daily,
            Weekly,
            Monthly,
            Yearly
        }

        public enum ComparisonIntervals
        {
            Custom,
            PreviousDay,
            SameDayPreviousWeek,
            SameDayPreviousMonth,
            PreviousWeek,
            FourWeeksPrior,
            SameWeekPreviousYear,
            PreviousMonth,
            SameMonthPreviousYear,
            PreviousYear
        }

        public ComparisonPeriodTypes ComparisonPeriod { get; set; }

        public ComparisonIntervals ComparisonInterval { get; set; }

        public int NumberOfComparisons { get; set; }

        /// <summary>The interval the data is rolled up to (e.g. "Hourly").</summary>
        public string RollupPeriod { get; set; }

        public DateRangeArgument.TimeZoneType SelectedTimeZone { get; set; }

        public string TimeZoneId { get; set; }

        public long CustomStartDate1Ticks { get; set; }

        public long CustomStartDate2Ticks { get; set; }

        public DateTime GetCustomStartDate1() => new DateTime(CustomStartDate1Ticks);

        public DateTime GetCustomStartDate2() => new DateTime(CustomStartDate2Ticks);
    }

    /// <summary>Energy cost rates: per energy and demand measurement (and time-of-use period), per wages source and measurement.</summary>
    public class EnergyCostArgument
    {
        public bool IsCoincidentDemand { get; set; }

        public int MainMeterId { get; set; }

        public string MainMeterHierarchyId { get; set; }

        public bool UseTouRates { get; set; }

        public int TouScheduleId { get; set; }

        public List<EnergyCostMeasurementRateArgument> EnergyMeasurementRates { get; set; } = new List<EnergyCostMeasurementRateArgument>();

        public List<EnergyCostMeasurementRateArgument> DemandMeasurementRates { get; set; } = new List<EnergyCostMeasurementRateArgument>();

        public List<EnergyCostWagesRateArgument> WagesRates { get; set; } = new List<EnergyCostWagesRateArgument>();

        public string AdditionalFeeName { get; set; }

        public double AdditionalFee { get; set; }

        public IEnumerable<EnergyCostMeasurementRateArgument> GetEnergyMeasurementRates() => EnergyMeasurementRates;

        public EnergyCostMeasurementRateArgument GetDemandMeasurementRate(string measurementName) => GetMeasurementRate(DemandMeasurementRates, measurementName);

        public EnergyCostMeasurementRateArgument GetMeasurementRate(List<EnergyCostMeasurementRateArgument> rates, string measurementName)
        {
            return rates?.Find(r => r.MeasurementName == measurementName);
        }

        public EnergyCostMeasurementRateArgument GetMeasurementRate(List<EnergyCostMeasurementRateArgument> rates, string measurementName, string touPeriodName)
        {
            return rates?.Find(r => r.MeasurementName == measurementName && r.TouPeriodName == touPeriodName);
        }
    }

    public class EnergyCostMeasurementRateArgument
    {
        /// <summary>The logical measurement (e.g. "kWh", "kW").</summary>
        public string MeasurementName { get; set; }

        public string TouPeriodName { get; set; }

        public double RateValue { get; set; }
    }

    public class EnergyCostWagesRateArgument
    {
        public int SourceId { get; set; }

        public int MeasurementId { get; set; }

        public string SourceHierarchyId { get; set; }

        public string MeasurementHierarchyId { get; set; }

        public string UserDefinedMeasurementName { get; set; }

        public double RateValue { get; set; }
    }

    public class ShiftListArgument
    {
        public List<Shift> Shifts { get; set; } = new List<Shift>();

        /// <summary>The shift that ends on the day after it starts; null when none does.</summary>
        public Shift GetShiftThatCrossesMidnight() => Shifts.Find(s => s.CrossesMidnight);
    }

    /// <summary>A work shift of each day, from StartMinute to EndMinute (minutes after midnight; an end not after the start is on the next day).</summary>
    public class Shift
    {
        public string Name { get; set; }

        public int StartMinute { get; set; }

        public int EndMinute { get; set; }

        public bool CrossesMidnight => EndMinute <= StartMinute;

        public bool IsTimeInShift(DateTime time)
        {
            double minute = time.TimeOfDay.TotalMinutes;
            return CrossesMidnight ? minute >= StartMinute || minute < EndMinute : minute >= StartMinute && minute < EndMinute;
        }

        /// <summary>The shift's start as a time of day (on the first day of the calendar).</summary>
        public DateTime GetStartTime() => DateTime.MinValue.AddMinutes(StartMinute);

        /// <summary>The shift's start and end as times of day (the end on the next day when the shift crosses midnight).</summary>
        public DateRangeArgument GetTimeRange()
        {
            return new DateRangeArgument
            {
                StartDateTicks = GetStartTime().Ticks,
                EndDateTicks = DateTime.MinValue.AddMinutes(EndMinute + (CrossesMidnight ? 24 * 60 : 0)).Ticks
            };
        }
    }
}
