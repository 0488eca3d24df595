using System;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Time helper extensions.
    /// </summary>
    public static class NodeTime
    {
        /// <summary>
        /// Gets the device config time interval.
        /// </summary>
        /// <param name="startTime">The start date.</param>
        /// <param name="endTime">The end date.</param>
        /// <returns>Time interval</returns>
        public static TimeInterval GetInterval(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            // Every interval built by this class goes through here with the same two flags, so
            // they all share one convention for their end points.
            return new TimeInterval(startTime, endTime, true, false);
        }

        /// <summary>
        /// Gets the interval of all time.
        /// </summary>
        public static TimeInterval AllTime
        {
            get
            {
                // A new instance is built on each read, so callers never share one AllTime object.
                return GetInterval(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            }
        }

        /// <summary>
        /// Gets an interval of time starting from the instant specified going to the end of time.
        /// </summary>
        /// <param name="instant">The start instant for the interval.</param>
        /// <returns>An interval starting from the instant specified going to the end of time.</returns>
        public static TimeInterval ToEndOfTime(this DateTimeOffset instant)
        {
            // DateTimeOffset.MaxValue serves as the open end of the interval.
            return GetInterval(instant, DateTimeOffset.MaxValue);
        }

        /// <summary>
        /// Gets an interval representing a single instant in time.
        /// </summary>
        /// <param name="instant">The instant for the interval.</param>
        /// <returns>An interval starting and ending on the given instant.</returns>
        public static TimeInterval GetInstant(this DateTimeOffset instant)
        {
            // Start and end are the same instant, giving a zero-length interval.
            return GetInterval(instant, instant);
        }

        /// <summary>
        /// Gets a new DateTimeOffset equal to the minimum value of the left or right parameter.
        /// </summary>
        /// <param name="left">One instant in time.</param>
        /// <param name="right">Another instant in time.</param>
        /// <returns>A new instant equalling the minimum of the values.</returns>
        public static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right)
        {
            // DateTimeOffset compares by UTC instant. On a tie the left value is returned with its
            // own offset, even if the right value has a different offset.
            return left <= right ? left : right;
        }

        /// <summary>
        /// Gets a new DateTimeOffset equal to the maximum value of the left or right parameter.
        /// </summary>
        /// <param name="left">One instant in time.</param>
        /// <param name="right">Another instant in time.</param>
        /// <returns>A new instant equalling the maximum of the values.</returns>
        public static DateTimeOffset Max(DateTimeOffset left, DateTimeOffset right)
        {
            // As with Min, a tie returns the left value with its offset.
            return left >= right ? left : right;
        }

        /// <summary>
        /// Gets a <see cref="DateTimeOffset" /> that represents 1 second before the specified instant in time.
        /// </summary>
        /// <param name="endTime">The instant in time.</param>
        /// <returns>A <see cref="DateTimeOffset" /> 1 second before the specified instant in time.</returns>
        public static DateTimeOffset JustBefore(this DateTimeOffset endTime)
        {
            // For example, 10:00:00 gives 09:59:59. Values within one second of
            // DateTimeOffset.MinValue throw ArgumentOutOfRangeException.
            return (endTime - TimeSpan.FromSeconds(1));
        }
    }
}
