/*
 * Groups timestamps by day of the month: the constructor asks for numeric bins 1 to 31, and each
 * value maps to its Day.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
  public class DayOfMonthBins : GroupingBinsBase
  {
    public DayOfMonthBins(CultureInfo cultureInfo, IntervalType intervalType)
      : base(cultureInfo, intervalType)
    {
      CreateNumericBins(1, 31);
    }

    protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
    {
      return dateTimeOffset.Day.ToString(CultureInfo);
    }
  }
}
