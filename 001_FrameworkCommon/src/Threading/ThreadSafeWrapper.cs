using System;


namespace Framework.Common.Threading
{
    /// <summary>
    /// This class wraps an object in a thread safe manner.  You do not need to know how to use locks or handle nulls.
    /// This doesn't save you if you are using an object that has a Not Thread Safe Property on it. [hint... check that
    /// msdn page first, and if the property you wish is threadsafe, then it may make more sense to break it out. 
    /// (Note.  you will need extreme caution if the values do not exist together.)
    /// </summary>
    /// <typeparam name="T">Reference Type (not enforced because not all network classes have a common interface, so we can't do this)</typeparam>
    /// <remarks>
    /// Usage:
    ///    var tswSite = new ThreadSafeWrapper&lt;NetworkClient&gt;();
    ///    tswSite.Access(client =>
    ///                       {
    ///                           if (client != null)
    ///                           {
    ///                               // here, we can access the value safely in a manner similiar to ConcurrentDictionary.
    ///                           }
    ///                       });
    ///    tswSite.Set((new NetworkClient()));
    /// </remarks>
    public class ThreadSafeWrapper<T>
    {
        /// <summary>
        /// Read and replaced only while _syncObject is held, except in the constructor, which runs
        /// before the instance can be shared.
        /// </summary>
        private T _item;
        /// <summary>
        /// Private lock object, so outside code cannot take this lock and hold up Access or Set.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadSafeWrapper&lt;T&gt;"/> class.
        /// </summary>
        public ThreadSafeWrapper()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadSafeWrapper&lt;T&gt;"/> class.
        /// Creates a new instance of class with initial value of the wrapped object
        /// </summary>
        /// <param name="item"></param>
        public ThreadSafeWrapper(T item)
        {
            _item = item;
        }

        /// <summary>
        /// Do an action on the wrapped item in a thread safe manner
        /// </summary>
        /// <param name="callback">Callback action - called in the Sync Context of the inner object</param>
        public void Access(Action<T> callback)
        {
            // Checked before taking the lock, so a null callback never holds the lock.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            // The callback runs while the lock is held, so Set waits until it returns. Monitor is
            // re-entrant, so Set from inside the callback on the same thread does not block. The
            // item can be null or default. A reference kept after the callback returns is no
            // longer guarded.
            lock (_syncObject)
            {
                callback(_item);
            }
        }

        /// <summary>
        /// Set the wrapped item in a thread safe manner
        /// </summary>
        /// <param name="newItem">new object to wrap</param>
        public void Set(T newItem)
        {
            // Waits for any running Access callback to finish before replacing the item.
            lock (_syncObject)
            {
                _item = newItem;
            }
        }
    }
}
