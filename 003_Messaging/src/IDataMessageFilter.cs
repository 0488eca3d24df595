using System;
using System.Runtime.Serialization;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines a method that can be used to examine <see cref="DataMessage"/>s to determine
    /// whether they meet some sort of predefined criteria.
    /// </summary>
    public interface IDataMessageFilter : ISerializable, IEquatable<IDataMessageFilter>
    {
        /// <summary>
        /// Determines whether the specified <paramref name="message"/> matches criteria defined
        /// by this filter.
        /// </summary>
        /// <param name="message">The <see cref="DataMessage"/> to be examined.</param>
        /// <returns>A value indicating whether the message matches the filter in some way.</returns>
        bool Match(DataMessage message);
    }
}
