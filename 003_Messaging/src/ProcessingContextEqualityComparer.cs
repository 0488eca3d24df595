/*
 * Treats two processing contexts as equal when their message ids match, so copies of one message
 * collapse in hashed collections; two nulls are equal, and null hashes to 0.
 */
using System.Collections.Generic;

namespace ValreNex.Messaging
{
    public class ProcessingContextEqualityComparer : IEqualityComparer<IProcessingContext>
    {
        public bool Equals(IProcessingContext x, IProcessingContext y)
        {
            if (x == null && y == null) 
                return true;

            if (x == null || y == null) 
                return false;

            return x.MessageId == y.MessageId;
        }

        public int GetHashCode(IProcessingContext obj)
        {
            if (obj == null)
                return 0;

            return obj.MessageId.GetHashCode();
        }
    }
}
