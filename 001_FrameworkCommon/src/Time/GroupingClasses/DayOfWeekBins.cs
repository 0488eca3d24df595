/*
 * Groups timestamps by the culture's day name. Bins are added in the culture's weekday order, with
 * their position passed as the third argument. DetermineBinName reads the day name through the
 * same DateTimeFormat, so its result matches a bin key made here.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
  public class DayOfWeekBins : GroupingBinsBase
  {
    public DayOfWeekBins(CultureInfo cultureInfo, IntervalType intervalType)
      : base(cultureInfo, intervalType)
    {
      CreateInitialBins(cultureInfo);
    }

    protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
    {
      var binName = CultureInfo.DateTimeFormat.GetDayName(dateTimeOffset.DayOfWeek);
      return binName;
    }

    //Creates one bin per day name, starting with the culture's first day of the week.
    private void CreateInitialBins(CultureInfo cultureInfo)
    {
      var currentDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;

      for (var i = 0; i < 7; i++)
      {
        var dayName = cultureInfo.DateTimeFormat.GetDayName(currentDay);
        AddBin(dayName, dayName, i);

        currentDay = (DayOfWeek)(((int)currentDay) + 1);

        // DayOfWeek runs from Sunday (0) to Saturday (6). For example, with Monday first, step i =
        // 6 gets Sunday after Saturday wraps here.
        if ((int)currentDay > 6)
        {
          currentDay = DayOfWeek.Sunday;
        }
      }
    }
  }
}
