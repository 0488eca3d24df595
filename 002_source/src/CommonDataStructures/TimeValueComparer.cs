/*
 * Treats two TimeValuePair values as equal when their TimestampUtc matches, ignoring every other
 * field, so LINQ set operations keep one pair per timestamp.
 */
using System.Collections.Generic;

namespace Framework.Interfaces.CommonDataStructures {
    public class TimeValueComparer : IEqualityComparer<TimeValuePair> {
        public bool Equals( TimeValuePair x, TimeValuePair y ) {
            return x.TimestampUtc == y.TimestampUtc;
        }

        public int GetHashCode( TimeValuePair obj ) {
            return obj.TimestampUtc.GetHashCode();
        }
    }
}
