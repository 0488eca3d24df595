using System;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>
    /// Provides arguments for worker exceptions.
    /// </summary>
    public class WorkerExceptionEventArgs<T> : EventArgs where T : class
    {
        /// <summary>
        /// Creates new <see cref="WorkerExceptionEventArgs{T}"/>.
        /// </summary>
        /// <param name="exception">The captured exception.</param>
        /// <param name="item">The item being processed when the exception occurred.</param>
        public WorkerExceptionEventArgs(Exception exception, T item)
        {
            // Only the exception is required; the item may be null.
            if (exception == null)
                throw new ArgumentNullException("exception");

            Item = item;
            // Continue is not set here, so it stays false unless a handler changes it.
            Exception = exception;
        }

        /// <summary>
        /// Gets the item being processed when the exception occurred.
        /// </summary>
        public T Item { get; }

        /// <summary>
        /// Gets the exception that had occurred.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Gets or sets a value indicating whether worker processes should proceed processing
        /// messages.
        /// </summary>
        public bool Continue { get; set; }
    }
}
