/*
 * Lazily created shared access point for the time dimension set and the date range parser, plus
 * helpers that turn a date range into display text. The constructor resolves both services from
 * ObjectFactory. For any service whose resolution fails with ResolutionFailedException, it falls
 * back to the built-in implementation. The string overload of GetDisplayText parses through the
 * resolved parser and then reaches the DateTime overload, which chooses formats by the length of
 * the range.
 */
using System;
using Framework.Common.Factory;
using Framework.Interfaces.Time;
using Modules.Time;

namespace Framework.Common.Time
{
    public sealed class TimeServices
    {

        /// <summary>
        /// Written only while holding _instanceLockObject; the field is volatile and is read again
        /// after the lock is released.
        /// </summary>
        private static volatile TimeServices _instance;
        private static readonly object _instanceLockObject = new object();
        private readonly IIntervalTimeDimensionSet _allTimeDimensions;
        private readonly IDateRangeSimpleParser _dateRangeSimpleParser;

        /// <summary>
        /// Returns the single shared instance that provides the available time dimensions and the date range parser.
        /// </summary>
        public static TimeServices Instance
        {
            get
            {
                // Every access takes the lock, so only one instance is ever stored even when first
                // calls are concurrent.
                lock(_instanceLockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new TimeServices();
                    }
                }
                return _instance;
            }
        }

        private TimeServices()
        {
            // The two resolutions are independent, so one service can come from the factory while
            // the other falls back; any other exception type propagates out of Instance.
            try
            {
                _allTimeDimensions = ObjectFactory.Resolve<IIntervalTimeDimensionSet>();
            }
            catch (ResolutionFailedException)
            {
                _allTimeDimensions = new IntervalTimeDimensionSet();
            }
            try
            {
                _dateRangeSimpleParser = ObjectFactory.Resolve<IDateRangeSimpleParser>();
            }
            catch (ResolutionFailedException)
            {
                _dateRangeSimpleParser = new DateRangeSimpleParser();
            }
        }

        public IIntervalTimeDimensionSet AllTimeDimensions
        {
            get
            {
                return _allTimeDimensions;
            }
        }

        public IDateRangeSimpleParser DateRangeSimpleParser
        {
            get
            {
                return _dateRangeSimpleParser;
            }
        }

        public DateRangeDisplay GetDisplayText( string dateRangeExpression, IFormatProvider formatProvider)
        {
            return GetDisplayText(DateRangeSimpleParser.InterpretDateRange(dateRangeExpression), formatProvider);
        }

        /// <summary>
        /// Uses the local-time values of Start and End.
        /// </summary>
        public static DateRangeDisplay GetDisplayText(TimeInterval interval, IFormatProvider formatProvider)
        {
            if(interval == null)
            {
                throw new ArgumentNullException("interval");
            }

            return GetDisplayText(interval.Start.LocalDateTime, interval.End.LocalDateTime, formatProvider);
        }

        public static DateRangeDisplay GetDisplayText(DateTime startDate, DateTime endDate, IFormatProvider formatProvider)
        {
            var displayText = new DateRangeDisplay();
            // Under 24 hours the time of day matters; a negative span also lands in this branch.
            if (endDate - startDate < ONE_DAY) //if difference is less than one day
            {
                // "g" gives short date plus short time on both ends when the range crosses
                // midnight, e.g. 22:00 to 02:00 the next day.
                if (endDate.Date != startDate.Date) //time exists on both
                {
                    displayText.StartDateText = startDate.ToString("g", formatProvider);
                    displayText.EndDateText = endDate.ToString("g", formatProvider);
                }
                else //only time exists on end date
                {
                    displayText.StartDateText = startDate.ToString("g", formatProvider);
                    // Within one calendar day the end shows only its time; e.g. 09:00 to 17:00
                    // renders the start with date and time and the end as a short time.
                    displayText.EndDateText = endDate.ToString("t", formatProvider);
                }
            }
            else
            {
                displayText.StartDateText = startDate.ToString("d", formatProvider);
                // Ranges of a day or more show dates only; the end is pulled back 1 ms so an end
                // at midnight shows the previous day, the last day the range covers.
                displayText.EndDateText = endDate.AddMilliseconds(-1).ToString("d", formatProvider);
            }
            return displayText;
        }

        /// <summary>
        /// The 24-hour threshold: a range of exactly 24 hours falls in the date-only branch. Static
        /// field initialization runs before the first read, so the field's position after the
        /// methods does not matter.
        /// </summary>
        private static TimeSpan ONE_DAY = new TimeSpan(24, 0 ,0);
    }

}
