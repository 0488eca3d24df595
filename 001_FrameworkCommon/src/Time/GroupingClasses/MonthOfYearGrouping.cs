/*
 * Groups readings by calendar month, pre-creating twelve bins named with the culture's month names
 * and sorted 1 to 12; DetermineBinName returns the same name for a timestamp's month, so each
 * reading finds an existing bin.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
    public class MonthOfYearBins : GroupingBinsBase
    {
        public MonthOfYearBins(CultureInfo cultureInfo, IntervalType intervalType) : base(cultureInfo, intervalType)
        {
            CreateBins();
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            int month = dateTimeOffset.Month;
            return CultureInfo.DateTimeFormat.GetMonthName(month);
        }

        private void CreateBins()
        {
            for (int i = 1; i < 13; i++)
            {
                string name = CultureInfo.DateTimeFormat.GetMonthName(i);
                AddBin(name, name, i);
            }
        }
    }
}
