using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>
    /// Defines a pool of worker threads that process submitted items.
    /// </summary>
    /// <typeparam name="T">The type of item that is processed.</typeparam>
    public interface IThreadPool<T> where T : class
    {
        /// <summary>
        /// Gets an error that occurred in a worker thread, or <c>null</c> if unset.
        /// </summary>
        Exception WorkerError { get; }

        /// <summary>
        /// Indicates whether the thread pool has been stopped.
        /// </summary>
        bool Finished { get; }

        /// <summary>
        /// An action to perform with each submitted item.
        /// </summary>
        Action<T> ItemAction { get; set; }

        /// <summary>
        /// Requests that the specified item be processed.
        /// </summary>
        /// <returns>A value indicating whether the item was accepted for processing.</returns>
        bool Submit(T item);

        /// <summary>
        /// Instructs all worker threads to stop.
        /// </summary>
        /// <param name="workerExitDelay">The amount of time to wait for workers to exit.</param>
        void Halt(TimeSpan workerExitDelay);

        /// <summary>
        /// Signals any worker threads that have exceeded the specified <paramref name="age"/> to stop.
        /// </summary>
        int Retire(TimeSpan age);

        /// <summary>Occurs when an exception occurs while processing an item.</summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        EventHandler<WorkerExceptionEventArgs<T>> WorkerException { get; set; }

        /// <summary>
        /// Gets or sets a diagnostics counter that is updated as work is processed through the thread pool.
        /// </summary>
        Diagnostics.ThreadPoolCounter Diagnostics { get; set; }
    }
}
