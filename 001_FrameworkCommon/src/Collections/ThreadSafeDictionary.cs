/*
 * Wraps a Dictionary so that every member takes a ReaderWriterLockSlim. Reads go through Read
 * under the shared read lock, so several can run together. Add and Remove go through Write under
 * the exclusive write lock. Each lock is released in a finally block, even when the dictionary
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Framework.Common.Collections
{
    /// <summary>
    /// A dictionary whose members may be called from several threads at once.
    /// </summary>
    public sealed class ThreadSafeDictionary<TKey, TValue> : IDisposable
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public int Count => Read(() => _items.Count);

        /// <summary>
        /// Gets a copy of the keys.
        /// </summary>
        public ICollection<TKey> Keys => Read(() => new List<TKey>(_items.Keys));

        public TValue this[TKey key] => Read(() => _items[key]);

        public bool ContainsKey(TKey key) => Read(() => _items.ContainsKey(key));

        /// <summary>
        /// Cannot go through Read, because an out parameter cannot be used inside a lambda, so it
        /// takes the read lock itself.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            _lock.EnterReadLock();
            try
            {
                return _items.TryGetValue(key, out value);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public void Add(TKey key, TValue value) => Write(() => _items.Add(key, value));

        public bool Remove(TKey key) => Write(() => _items.Remove(key));

        /// <summary>
        /// Once the lock is disposed, every member that enters it throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _lock.Dispose();
        }

        private T Read<T>(Func<T> read)
        {
            _lock.EnterReadLock();
            try
            {
                return read();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Turns an action into a function that returns true, so the locking lives in the single
        /// generic Write.
        /// </summary>
        private void Write(Action write) => Write(() => { write(); return true; });

        private T Write<T>(Func<T> write)
        {
            _lock.EnterWriteLock();
            try
            {
                return write();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
