using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Provides the ability to close out an inbound <see cref="DataMessage"/> so that queueing can continue on.
    /// </summary>
    public interface IProcessingContext
    {
        /// <summary>
        /// Gets the amount of time elapsed since the message was received, with no indication
        /// as to whether it was received for the first time, or whether this is a re-processing
        /// attempt.
        /// </summary>
        TimeSpan Age { get; }

        /// <summary>
        /// Gets the identifier for the message that relates back to the sender's ticket.
        /// </summary>
        string MessageId { get; }

        /// <summary>
        /// Gets the data to be processed.
        /// </summary>
        DataMessage Data { get; }

        /// <summary>
        /// Gets the current state of the message being processed.
        /// </summary>
        ProcessingState State { get; }

        /// <summary>
        /// Indicates that processing has been completed, and that the message
        /// in question should be removed from the queue.
        /// </summary>
        void Completed();

        /// <summary>
        /// Indicates that processing has failed, and that the message should be
        /// dequeued and placed in our local site's failed message queue.
        /// </summary>
        /// <param name="reason">The textual reason for the failure.</param>
        /// <param name="exception">The exception that occurred that caused the failure.</param>
        void Failed(string reason, Exception exception);

        /// <summary>
        /// Indicates that processing should be retried, likely because the provided details were invalid
        /// in some way that the client should be able to detect and request a retry automatically. Messages
        /// requested to be retried will be revisited after a time-out period has been reached, in anticipation
        /// of some other process sending a correction and thus making the message valid.
        /// </summary>
        void Retry();

        /// <summary>
        /// Indicates that processing should be retried because an unexpected exception occurred, and no
        /// additional detail is available.
        /// </summary>
        /// <param name="exception">The exception that was thrown during processing.</param>
        void Retry(Exception exception);

        /// <summary>
        /// Gets a value indicating the last exception thrown for an unexpected processing error, if any.
        /// </summary>
        Exception ContextException { get; }

        /// <summary>
        /// Gets the failure reason given when the message processing failed, if any.
        /// </summary>
        string FailureReason { get; }
    }
}
