using System;

namespace DraveDex.Cloud.Core.Diagnostics
{
    /// <summary>
    /// Tracks the event count and provides access to max, min, total size and Last timestamp.
    /// </summary>
    public class StatusTracker : SizeTracker
    {
        public StatusTracker(MessageDirection direction)
            : base(direction)
        {
        }

        public override SizeTracker Add(int size)
        {
            return Add(size, 1);
        }

        /// <summary>
        /// Replaces instead of accumulating: Count and CumulativeSize take the latest call's
        /// values, and only Min and Max keep history. Add(100, 5) then Add(40, 2) leaves Count 2
        /// and CumulativeSize 40.
        /// </summary>
        public StatusTracker Add(int size, int count)
        {
            Count = count;
            Last = size;
            Min = Math.Min(Last, Min);
            Max = Math.Max(Last, Max);
            CumulativeSize = Last;
            return this;
        }
    }
}
