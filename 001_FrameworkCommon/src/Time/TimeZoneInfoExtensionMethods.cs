using System;
using System.Linq;

namespace Framework.Common.Time
{
  /// <summary>
  /// Implements extension methods to TimeZoneInfo.
  /// </summary>
  public static class TimeZoneInfoExtensionMethods
  {
    #region Private Members

    /// <summary>
    /// Unix times are seconds from this instant. AddSeconds keeps the Utc kind, so converted values
    /// are UTC.
    /// </summary>
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    
    #endregion

    #region Time Zone Name

    /// <summary>
    /// Gets the generic time zone name (without daylight or standard label)
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="languageCode"></param>
    /// <returns>The generic time zone name.</returns>
    public static string GetGenericTimeZoneName(this TimeZoneInfo timeZoneInfo, string languageCode)
    {
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      if (languageCode == null)
      {
        throw new ArgumentNullException("languageCode");
      }

      var windowsTimeZones = new WindowsTimeZones();
      return windowsTimeZones.GetNames(timeZoneInfo.Id, languageCode).GenericName;
    }

    /// <summary>
    /// Gets the appropriate time zone display name (with daylight or standard label) that corresponds to a specific instant of time.
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="dateTime">The time for which the time zone name is desired.</param>
    /// <param name="languageCode"></param>
    /// <returns>The appropriate time zone display name.</returns>
    /// <remarks>Because adding or subtracting a <see cref="TimeSpan" /> from a DateTime just changes it by the specified number of absolute seconds we don't have to worry about converting.</remarks>
    public static string GetDstAwareTimeZoneName(this TimeZoneInfo timeZoneInfo, DateTime dateTime, string languageCode)
    {
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      if (languageCode == null)
      {
        throw new ArgumentNullException("languageCode");
      }

      var windowsTimeZones = new WindowsTimeZones();

      // If this time zone doesn't support daylight saving time then we just use the standard name
      if (timeZoneInfo.SupportsDaylightSavingTime == false)
      {
        // A zone without DST has only its standard name, whatever the date.
        return windowsTimeZones.GetNames(timeZoneInfo.Id, languageCode).StandardName;
      }

      // If this is an ambiguous local time, use the utc range it may stand for
      if( dateTime.Kind == DateTimeKind.Local && (TimeZoneInfo.Local.IsAmbiguousTime(dateTime)) )
      {
        // Ambiguity is tested against the machine's local zone because the value's Kind is Local.
        // Subtracting the larger offset gives the earlier UTC instant. With offsets -4h and -5h,
        // local 01:30 spans 05:30 to 06:30 UTC.
        var ambiguousOffsets = TimeZoneInfo.Local.GetAmbiguousTimeOffsets(dateTime);
        var utcStartDateTime = dateTime - (ambiguousOffsets[0] > ambiguousOffsets[1] ? ambiguousOffsets[0] : ambiguousOffsets[1]);
        var utcEndDateTime = dateTime - (ambiguousOffsets[0] > ambiguousOffsets[1] ? ambiguousOffsets[1] : ambiguousOffsets[0]);
        // Marking both as Utc sends the range overload down its UTC-only path.
        utcStartDateTime = DateTime.SpecifyKind(utcStartDateTime, DateTimeKind.Utc);
        utcEndDateTime = DateTime.SpecifyKind(utcEndDateTime, DateTimeKind.Utc);

        return GetDstAwareTimeZoneName(timeZoneInfo, utcStartDateTime, utcEndDateTime, languageCode);
      }

      if (dateTime.Kind == DateTimeKind.Local)
      {
        // Local values become a UTC instant before the zone checks below.
        dateTime = dateTime.ToUniversalTime();
      }
      
      // If we're still unspecified, there's an ambiguous time that we can't separate so we just refer to it as the "generic" name
      if( (dateTime.Kind == DateTimeKind.Unspecified) && (timeZoneInfo.IsAmbiguousTime(dateTime)) )
      {
        return windowsTimeZones.GetNames(timeZoneInfo.Id, languageCode).GenericName;
      }
      
      // Utc values are converted into the zone, and Unspecified values are read as the zone's
      // wall-clock time.
      if (timeZoneInfo.IsDaylightSavingTime(dateTime) == false)
      {
        return windowsTimeZones.GetNames(timeZoneInfo.Id, languageCode)?.StandardName;
      }

      return windowsTimeZones.GetNames(timeZoneInfo.Id, languageCode)?.DaylightName;
    }

    /// <summary>
    /// Gets the appropriate time zone display name (with daylight or standard label) that corresponds to a specific instant of time.
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="unixTime">The Unix timestamp representing the time for which the time zone name is desired.</param>
    /// <param name="languageCode"></param>
    /// <returns>The appropriate time zone display name.</returns>
    public static string GetDstAwareTimeZoneName(this TimeZoneInfo timeZoneInfo, double unixTime, string languageCode)
    {
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      if (languageCode == null)
      {
        throw new ArgumentNullException("languageCode");
      }

      // The result has Utc kind, so the DateTime overload skips its Local branches.
      var dateTime = UnixEpoch.AddSeconds(unixTime);

      return timeZoneInfo.GetDstAwareTimeZoneName(dateTime, languageCode);
    }

    /// <summary>
    /// Gets the appropriate time zone display name for a specified range of time (with daylight or standard label, or generic name if data spans a time zone boundary).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="unixStartTime">The start time as a Unix timestamp.</param>
    /// <param name="unixEndTime">The end time as a Unix timestamp.</param>
    /// <param name="languageCode"></param>
    /// <returns>The appropriate time zone display name for a specified range of time, or generic name if the data spans a time zone boundary..</returns>
    public static string GetDstAwareTimeZoneName(this TimeZoneInfo timeZoneInfo, double unixStartTime, double unixEndTime, string languageCode)
    {
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      if (languageCode == null)
      {
        throw new ArgumentNullException("languageCode");
      }

      // Both ends are UTC, so the range check takes its UTC-only path and the inclusivity flags do
      // not apply.
      var startDate = UnixEpoch.AddSeconds(unixStartTime);
      var endDate = UnixEpoch.AddSeconds(unixEndTime);
      
      return timeZoneInfo.GetDstAwareTimeZoneName(startDate, endDate, languageCode);
    }

    /// <summary>
    /// Gets the appropriate time zone display name for a specified range of time (with daylight or standard label, or generic name if data spans a time zone boundary).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="startDate">The start.</param>
    /// <param name="endDate">The end.</param>
    /// <param name="languageCode"></param>
    /// <returns>The appropriate time zone display name for a specified range of time, or generic name if the data spans a time zone boundary..</returns>
    public static string GetDstAwareTimeZoneName(this TimeZoneInfo timeZoneInfo, DateTime startDate, DateTime endDate, string languageCode)
    {
      // Uses start inclusive and end exclusive. If no boundary is crossed, one offset covers the
      // whole range and the start's name stands for it. Otherwise the generic name is returned.
      if(!timeZoneInfo.DoesLocalDateRangeCrossDstBoundary(startDate, endDate))
      {
        return timeZoneInfo.GetDstAwareTimeZoneName(startDate, languageCode);
      }

      return timeZoneInfo.GetGenericTimeZoneName(languageCode);
    }

    #endregion

    #region Conversions
    /// <summary>
    /// Converts a Coordinated Universal Time (UTC) time to the time in a specific time zone.
    /// </summary>
    /// <param name="timeZoneInfo">The time zone to convert to.</param>
    /// <param name="dateTime">The UTC time to convert</param>
    /// <returns>
    /// A DateTime value that corresponds to the time in the target time zone. The Kind property of this date is Unspecified.
    /// </returns>
    public static DateTime ConvertFromUtc(this TimeZoneInfo timeZoneInfo, DateTime dateTime)
    {
      // ConvertTimeFromUtc throws for a Local kind. The result is Unspecified unless the target
      // zone is UTC.
      return TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZoneInfo);
    }

    /// <summary>
    /// Converts the time in a specific time zone to Coordinated Universal Time (UTC).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone of the dateTime parameter to perform the conversion from.</param>
    /// <param name="dateTime">The date and time to convert to UTC</param>
    /// <returns>
    /// A DateTime value that corresponds to dateTime converted to Coordinated Universal Time (UTC). 
    /// </returns>
    public static DateTime ConvertToUtc(this TimeZoneInfo timeZoneInfo, DateTime dateTime)
    {
      // Utc values are returned unshifted. ConvertTimeToUtc would throw for a Utc kind paired with
      // a non-UTC source zone.
      if (dateTime.Kind == DateTimeKind.Utc)
      {
        return dateTime;
      }

      return TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZoneInfo);
    }
    #endregion

    #region DST-Boundary Calculations

    /// <summary>
    /// Determines whether the specified local date range crosses a Daylight Saving Time boundary (start or end).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="endDate">The end date.</param>
    /// <returns>
    /// 	<c>true</c> if the specified start date crosses the DST boundary; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>If either date doesn't have its Kind set to utc, the values will be assumed to be local.</remarks>
    public static bool DoesLocalDateRangeCrossDstBoundary(this TimeZoneInfo timeZoneInfo, DateTime startDate, DateTime endDate)
    {
      // Defaults to start inclusive and end exclusive.
      return timeZoneInfo.DoesLocalDateRangeCrossDstBoundary(startDate, endDate, true, false);
    }

    /// <summary>
    /// Determines whether the specified local date range crosses a Daylight Saving Time time boundary (start or end).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone to use.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="endDate">The end date.</param>
    /// <param name="startPointIsInclusive">Indicates whether the start of the date range should be considered inclusive or exclusive when comparing to determine if it spans a DST boundary.</param>
    /// <param name="endPointIsInclusive">Indicates whether the end of the date range should be considered inclusive or exclusive when comparing to determine if it spans a DST boundary.</param>
    /// <returns>
    /// 	<c>true</c> if the specified start date crosses a DST boundary; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>For example, a range of (YYYY-01-01 to YYYY-12-31) and one of (YYYY-01-01 02:00:00.000 to YYYY-12-31 12:59:59.99799) would only
    /// cross a DST boundary if the end date is inclusive.  Likewise, a range of (YYYY-03-13(DST change date) to YYYY-12-31) and one of
    /// (YYYY-03-11 to YYYY-03-13(DST change date) 01:59:59.999) would only cross a DST boundary if the start date is inclusive. However all cases
    /// spanning an ambiguous, invalid, or utc change date (except for utc/unspecified change dates, which are covered by the first two points)
    /// will be considered to have cross a DST boundary (i.e. a change in the current utc offset).
    /// Note that the utc-change time for the (false,false) case will be considered to cross a DST boundary when DST start + 1 tick for UTC < Local,
    /// but not in the reverse and when in the opposite order of time zones.
    /// </remarks>
    public static bool DoesLocalDateRangeCrossDstBoundary(this TimeZoneInfo timeZoneInfo, DateTime startDate, DateTime endDate, bool startPointIsInclusive, bool endPointIsInclusive)
    {
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      DateTime utcTimeToUseForStart;
      DateTime utcTimeToUseForEnd;

      // When both ends are UTC they are used as they are, and the inclusivity flags are not
      // applied.
      if (startDate.Kind == DateTimeKind.Utc && endDate.Kind == DateTimeKind.Utc)
      {
        utcTimeToUseForStart = startDate;
        utcTimeToUseForEnd = endDate;
      }
      else
      {
        // Local or Utc ends are moved to the zone's wall clock, so a mixed pair is compared on one
        // clock.
        if (startDate.Kind != DateTimeKind.Unspecified)
        {
          startDate = timeZoneInfo.ConvertFromUtc(startDate.ToUniversalTime());
        }
        if (endDate.Kind != DateTimeKind.Unspecified)
        {
          endDate = timeZoneInfo.ConvertFromUtc(endDate.ToUniversalTime());
        }

        // Exclusive endpoints are approximated by moving one tick inward.
        if (!startPointIsInclusive)
        {
          startDate = startDate.AddTicks(1);
        }

        if (!endPointIsInclusive)
        {
          endDate = endDate.AddTicks(-1);
        }

        // If the time zone is amibiguous (such as time changing from 02:00:00 to 01:59:59 where the same times happen twice) or
        // invalid (such as having times skipped (02:00:00 to 02:59:59 are skipped))
        if (timeZoneInfo.IsAmbiguousTime(startDate) || timeZoneInfo.IsAmbiguousTime(endDate) ||
            timeZoneInfo.IsInvalidTime(startDate) || timeZoneInfo.IsInvalidTime(endDate))
        {
          // Any endpoint inside a gap or an overlap counts as crossing, before a UTC conversion is
          // attempted.
          return true;
        }

        // The endpoints here are valid and unambiguous, so each maps to exactly one UTC instant.
        utcTimeToUseForStart = timeZoneInfo.ConvertToUtc(startDate);
        utcTimeToUseForEnd = timeZoneInfo.ConvertToUtc(endDate);
      }

      // Both ends are passed as inclusive because the tick shifts above already applied
      // exclusivity.
      return timeZoneInfo.DoesUtcDateRangeCrossDstBoundary(utcTimeToUseForStart, utcTimeToUseForEnd, true, true);
    }

    /// <summary>
    /// Determines whether the specified UTC date range crosses a Daylight Saving Time boundary (start or end).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="startDateUtc">The start date in UTC (kind must be set to UTC).</param>
    /// <param name="endDateUtc">The end date in UTC (kind must be set to UTC).</param>
    /// <returns>
    /// 	<c>true</c> if the specified start date crosses the DST boundary; otherwise, <c>false</c>.
    /// </returns>
    public static bool DoesUtcDateRangeCrossDstBoundary(this TimeZoneInfo timeZoneInfo, DateTime startDateUtc, DateTime endDateUtc)
    {
      return timeZoneInfo.DoesUtcDateRangeCrossDstBoundary(startDateUtc, endDateUtc, true, false);
    }

    /// <summary>
    /// Determines whether the specified UTC date range crosses a Daylight Saving Time boundary (start or end).
    /// </summary>
    /// <param name="timeZoneInfo">The time zone.</param>
    /// <param name="startDateUtc">The start date in UTC (Kind must be set to UTC).</param>
    /// <param name="endDateUtc">The end date in UTC (Kind must be set to UTC).</param>
    /// <param name="startPointIsInclusive">If set to <c>true</c> [start point is inclusive].</param>
    /// <param name="endPointIsInclusive">If set to <c>true</c> [end point is inclusive].</param>
    /// <returns>
    /// 	<c>true</c> if the specified start date crosses the DST boundary; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>Caution should be taken when deciding how to handle the inclusivity (or not) of the endpoints of the time
    /// period being examined.  For example, if the current DST rule start and end times of 3:00:00 at time t and t + 1 hour,
    /// it is entirely equivalent if we match a query interval of 3:00:00 to 5:00:00 as not having a DST transition (inclusive of
    /// both endpoints) as we would a range of 3:00:00.001 to 5:00:00 (exclusive of both endpoints) from a user's perspective
    /// but not from the query perspective, where including the 3:00:00 start will not be captured if querying data before that
    /// time such as for 2:00:00 to 5:00:00.
    ///
    /// Upper bounds checking for a range down to millisecond only gets rid of cases of a DST change at exactly the midnight range,
    /// and an awareness of data sets with less granularity is the only way to remove that bug.
    ///
    /// The function will return a false positive in the case of a time zone change rule starting or ending at the start or end bound
    /// of the data.  This will cause a case where data that did span the change will be analyzed as generic but should not be.</remarks>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "startPointIsInclusive", Justification="Left in for consistency of the interface.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "endPointIsInclusive", Justification="Left in for consistency of the interface.")]
    public static bool DoesUtcDateRangeCrossDstBoundary(this TimeZoneInfo timeZoneInfo, DateTime startDateUtc, DateTime endDateUtc, bool startPointIsInclusive, bool endPointIsInclusive)
    {
      // The inclusivity flags are not read, and the transition test below always treats both ends
      // as inclusive.
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }

      var timeZoneAdjustmentRules = timeZoneInfo.GetAdjustmentRules();

      DateTime rangeStartTime;
      DateTime rangeEndTime;
      if (startDateUtc.Kind != DateTimeKind.Utc)
      {
        throw new ArgumentException("The date did not have a Kind of UTC.", "startDateUtc");
      }

      if (endDateUtc.Kind != DateTimeKind.Utc)
      {
        throw new ArgumentException("The date did not have a Kind of UTC.", "endDateUtc");
      }

      // A reversed range is swapped rather than rejected.
      if (startDateUtc > endDateUtc)
      {
        var swap = startDateUtc;
        startDateUtc = endDateUtc;
        endDateUtc = swap;
      }

      rangeStartTime = timeZoneInfo.ConvertFromUtc(startDateUtc);
      rangeEndTime = timeZoneInfo.ConvertFromUtc(endDateUtc);
      // If local time runs backwards across the range, the offset changed inside it. With offsets
      // -4h then -5h, 05:50 UTC is local 01:50 and 06:10 UTC is local 01:10.
      if (rangeStartTime > rangeEndTime)
      {
        return true;
      }

      // A zone without adjustment rules has a fixed offset and cannot cross a boundary.
      if (timeZoneAdjustmentRules.Any() == false)
      {
        return false;
      }

      foreach (var rule in timeZoneInfo.GetAdjustmentRules())
      {
        // A rule is only considered when its date span overlaps the local range.
        if (rule.DateStart <= rangeEndTime == false || rule.DateEnd >= rangeStartTime == false)
        {
          // This adjustment rule is outside of our range.
          continue;
        }

        //Generate a list of all starts/stops in case we cross a year boundary and need to know more than one dst change time
        var transitions = new System.Collections.Generic.List<DateTime>();
        // Transitions are computed for every calendar year the local range touches. December to
        // the following February yields four transition times.
        for (var year = rangeStartTime.Year; year <= rangeEndTime.Year; year++)
        {
          transitions.Add(GetDaylightTransitionStartForYear(rule, year));
          transitions.Add(GetDaylightTransitionEndForYear(rule, year));
        }

        // The range crosses a DST boundary if any transition time falls within it.
        foreach (var transitionDateTime in transitions)
        {
          // Both comparisons are inclusive, so a range starting or ending exactly on a transition
          // counts as crossing.
          if (rangeStartTime <= transitionDateTime && rangeEndTime >= transitionDateTime)
          {
            return true;
          }
        }
      }

      //No transitions occurred that spanned the beginning and ending of our range.
      return false;
    }
    #endregion

    #region GetAdjustmentRuleForYear, et. al

    /// <summary>
    /// Retrieves the TimeZoneInfo.AdjustmentRule value applicable to the specified year.
    /// </summary>
    /// <param name="timeZoneInfo">The TimeZoneInfo that the AdjustmentRule applies to.</param>
    /// <param name="year">The year to retrieve the AdjustmentRule for.</param>
    /// <returns>The TimeZoneInfo.AdjustmentRule value that applies to the specified year, or null if there is no rule that is applicable.</returns>
    public static TimeZoneInfo.AdjustmentRule GetAdjustmentRuleForYear(this TimeZoneInfo timeZoneInfo, int year)
    {
      // Returns the first rule, in GetAdjustmentRules order, whose start and end years include
      // year. Returns null when none matches.
      if (timeZoneInfo == null)
      {
        throw new ArgumentNullException("timeZoneInfo");
      }
      
      var rules = timeZoneInfo.GetAdjustmentRules();
      foreach (var rule in rules)
      {
        if (rule.DateStart.Year <= year)
        {
          if (rule.DateEnd.Year >= year)
          {
            return rule;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Gets the daylight transition start for year.
    /// </summary>
    /// <param name="adjustmentRule">The adjustment rule.</param>
    /// <param name="year">The year.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">adjustmentRule</exception>
    public static DateTime GetDaylightTransitionStartForYear(this TimeZoneInfo.AdjustmentRule adjustmentRule, int year)
    {
      if (adjustmentRule == null)
      {
        throw new ArgumentNullException("adjustmentRule");
      }

      // The result is the wall-clock transition time in that year, with Unspecified kind.
      return adjustmentRule.DaylightTransitionStart.GetDateForYear(year);
    }

    /// <summary>
    /// Gets the daylight transition end for year.
    /// </summary>
    /// <param name="adjustmentRule">The adjustment rule.</param>
    /// <param name="year">The year.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">adjustmentRule</exception>
    public static DateTime GetDaylightTransitionEndForYear(this TimeZoneInfo.AdjustmentRule adjustmentRule, int year)
    {
      if (adjustmentRule == null)
      {
        throw new ArgumentNullException("adjustmentRule");
      }

      return adjustmentRule.DaylightTransitionEnd.GetDateForYear(year);
    }

    /// <summary>
    /// Gets the date and time on which the transition time specified by timeTransition falls.
    /// </summary>
    /// <param name="transitionTime">The transition time to determine a date for.</param>
    /// <param name="year">The year to retrieve a daylight savings transition for.</param>
    /// <returns>The date and time on which the specified transition time falls.</returns>  
    public static DateTime GetDateForYear(this TimeZoneInfo.TransitionTime transitionTime, int year)
    {
      // Fixed rules name a month and day. Floating rules name the Nth weekday of a month, where
      // week 5 means the last one.
      return (transitionTime.IsFixedDateRule)
        ? GetFixedDateRuleDate(transitionTime, year)
        : GetFloatingDateRuleDate(transitionTime, year);
    }

    private static DateTime GetFixedDateRuleDate(TimeZoneInfo.TransitionTime transitionTime, int year)
    {
      // Only hour, minute and second of TimeOfDay are used, so milliseconds are dropped. A day
      // that does not exist in that year throws ArgumentOutOfRangeException.
      return new DateTime
      (
        year,
        transitionTime.Month,
        transitionTime.Day,
        transitionTime.TimeOfDay.Hour,
        transitionTime.TimeOfDay.Minute,
        transitionTime.TimeOfDay.Second,
        DateTimeKind.Unspecified
      );
    }

    private static DateTime GetFloatingDateRuleDate(TimeZoneInfo.TransitionTime transitionTime, int year)
    {
      var calendar = System.Globalization.CultureInfo.InvariantCulture.Calendar;

      int daysInMonth = calendar.GetDaysInMonth(year, transitionTime.Month);
      var day0OfWeekInMonth = calendar.GetDayOfWeek(new DateTime(year, transitionTime.Month, 1));

      // This is the first day of the month that lies in week N: 1, 8, 15, 22 or 29 for weeks 1 to
      // 5.
      int week0DayCount = transitionTime.Week * 7 - 6;

      int targetDayOfWeekOfMonth;

      // Moves forward from that day to the target weekday. Month starting Wednesday (3), second
      // Sunday (0): 8 + (7 - 3 + 0) = 12.
      if ((int) day0OfWeekInMonth <= (int) transitionTime.DayOfWeek)
      {
        targetDayOfWeekOfMonth = week0DayCount + ((int) transitionTime.DayOfWeek - (int) day0OfWeekInMonth);
      }
      else
      {
        targetDayOfWeekOfMonth = week0DayCount + (7 - (int) day0OfWeekInMonth + (int) transitionTime.DayOfWeek);
      }

      // Step back a week if the computed day runs past the end of the month.
      if (targetDayOfWeekOfMonth > daysInMonth)
      {
        // Week 5 becomes the last occurrence. In a 30-day month starting Wednesday, the fifth
        // Sunday gives 29 + 4 = 33, stepped back to 26.
        targetDayOfWeekOfMonth -= 7;
      }

      return new DateTime
        (
        year,
        transitionTime.Month,
        targetDayOfWeekOfMonth,
        transitionTime.TimeOfDay.Hour,
        transitionTime.TimeOfDay.Minute,
        transitionTime.TimeOfDay.Second,
        DateTimeKind.Unspecified
        );
    }
    #endregion
  }
}
