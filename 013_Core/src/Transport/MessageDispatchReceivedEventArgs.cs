/*
 * Event data describing a dispatched message by content type, generation time and size, raised by
 * MessageDispatcher before the matching handler runs.
 */
using System;

namespace DraveDex.Cloud.Core.Transport
{
    public class MessageDispatchReceivedEventArgs : EventArgs
    {
        public string ContentType { get; }

        public DateTime GenerateAt { get; }

        public int Size { get; }

        /// <summary>
        /// Defaults give content type "Unknown", the current UTC time and -1 as a size meaning none
        /// is known.
        /// </summary>
        public MessageDispatchReceivedEventArgs() : this(null, DateTime.UtcNow, -1)
        { }

        public MessageDispatchReceivedEventArgs(string contentType, DateTime generatedAt, int size)
        {
            ContentType = string.IsNullOrWhiteSpace(contentType) ? "Unknown" : contentType;
            GenerateAt = generatedAt;
            Size = size;
        }

        internal MessageDispatchReceivedEventArgs(DispatchData dispatchData)
        {
            if (dispatchData == null)
                throw new ArgumentNullException(nameof(dispatchData));

            ContentType = dispatchData.ContentType;
            GenerateAt = dispatchData.GeneratedAt;
            // Size is the payload's length in characters, not in encoded bytes.
            Size = dispatchData.Payload.Length;
        }
    }
}
