using System.Collections.Generic;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Compares two TimeStampValuePairs, on the basis of time
    /// </summary>
    class TimeStampValuePairComparer : IEqualityComparer<TimestampValuePairWithOffset>
    {
        /// <summary>
        /// Equality looks only at the timestamp, down to the millisecond. Value, raw value and
        /// Offset are ignored, and so are ticks below one millisecond: 12:00:00.0004 and
        /// 12:00:00.0009 count as equal.
        /// </summary>
        public bool Equals(TimestampValuePairWithOffset x, TimestampValuePairWithOffset y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (ReferenceEquals(x,null) || ReferenceEquals(y, null))
            {
                return false;
            }

            //Check whether the main group properties are equal.
            return (x.Timestamp.Date == y.Timestamp.Date) 
                &&  (x.Timestamp.Hour == y.Timestamp.Hour) 
                &&  (x.Timestamp.Minute == y.Timestamp.Minute) 
                &&  (x.Timestamp.Second == y.Timestamp.Second) 
                &&  (x.Timestamp.Millisecond == y.Timestamp.Millisecond);
        }

        /// <summary>
        /// Built from the same timestamp parts as Equals, so pairs that are equal hash alike. A
        /// null pair hashes to 0.
        /// </summary>
        public int GetHashCode(TimestampValuePairWithOffset pair)
        {
            //Check whether the object is null.
            if (ReferenceEquals(pair, null))
            {
                return 0;
            }
            return pair.Timestamp.Date.GetHashCode()
                ^ pair.Timestamp.Hour.GetHashCode()
                ^ pair.Timestamp.Minute.GetHashCode()
                ^ pair.Timestamp.Second.GetHashCode()
                ^ pair.Timestamp.Millisecond.GetHashCode();
        }
    }
}
