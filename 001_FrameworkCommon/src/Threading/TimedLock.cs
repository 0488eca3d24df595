using System;
using System.Threading;
using Framework.Common.Exceptions;

namespace Framework.Common.Threading
{
    /// <summary>
    /// This Timed Lock class allows the ability to free up a thread after the specified timeout time runs out.
    /// 
    /// Note that this Locking object won't protect you if the objects aren't thread safe properties, because
    /// a timed lock still must contend for the resource.  However, this may be useful for cleaning up threads
    /// that are stuck because the thread safety mechanism are preventing thread exit.
    /// </summary>
    public sealed class TimedLock : IDisposable
    {
        /// <summary>
        /// The instance whose monitor is held; Dispose must exit the same one.
        /// </summary>
        private readonly object _sync;
        /// <summary>
        /// True only when TryEnter succeeded, so Dispose exits only a monitor this instance holds.
        /// </summary>
        private bool _acquired;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedLock"/> class.
        /// This Timed Lock class allows the ability to free up a thread after the specified timeout time runs out.
        /// Initializes a timed lock.  This may throw an exception, so it is important that you 
        /// clean up the TimedLock object afterwards.
        /// </summary>
        /// <param name="sync">The Locking object.  Do not use ThreadSafeWrapper.</param>
        /// <param name="timeoutMilliseconds">The timeout milliseconds.</param>
        /// <example>
        /// <code>
        /// class MyAwesomeClass
        /// {
        ///     private readonly object _syncObject = new object();
        /// 
        ///     public void WaitLong()
        ///     {
        ///         using (TimedLock tl = new TimedLock(_syncObject, 100))
        ///         {
        ///             try
        ///             {
        ///                 // This won't work because the while true will block other threads.
        ///                 while(true){}
        ///             } catch(Exception)
        ///             {
        ///                 // this is bad form - a timed lock may leave in a partial state.
        ///             }
        ///         }
        ///     }
        /// 
        ///     public void CountSync(int count)
        ///     {
        ///         // when called from multiple threads...
        ///         using (TimedLock tl = new TimedLock(_syncObject, 600))
        ///         {
        ///             for (int i = 0; i &lt; count; i++)
        ///             {
        ///                 // 
        ///                // like this - we can have blocking counters in different threads, but the sync policy will allow each counter
        ///                // to be independently incremented
        ///             }
        /// 
        ///         }
        ///     }
        /// }
        /// 
        /// </code></example>
        public TimedLock(object sync, int timeoutMilliseconds)
        {
            // Checked before the wait, because Monitor.TryEnter cannot lock on null.
            if (sync == null)
            {
                throw new ArgumentNullException("sync");
            }
            _sync = sync;
            // On timeout the constructor throws and no instance is returned. A using block then
            // never starts, Dispose is never called, and nothing is held.
            if (!Acquire(timeoutMilliseconds))
            {
                throw new ModuleException("Could not acquire lock within the specified time.");
            }
        }


        /// <summary>
        /// Dispose - release the lock
        /// </summary>
        public void Dispose()
        {
            // _acquired is never reset, so Dispose must run once and on the thread that took the
            // lock. Monitor.Exit from another thread throws SynchronizationLockException.
            if (_acquired)
                Monitor.Exit(_sync);
        }

        private bool Acquire(int timeouMilliseconds)
        {
            // The timeout follows Monitor.TryEnter: 0 tries once, Timeout.Infinite (-1) waits
            // without limit, and other negative values throw. Re-entry on the owning thread
            // succeeds at once.
            _acquired = Monitor.TryEnter(_sync, timeouMilliseconds);
            return _acquired;
        }

    }
}
