/*
 * Forwards enumeration of a message queue to a System.Messaging MessageEnumerator behind the
 * IMessageEnumerator interface, so that its virtual members can be overridden in tests. The
 * enumerator is obtained once, in the constructor, from GetMessageEnumerator2. Dispose releases it
 * along with any queue that the wrapper opened itself.
 */
#define CODE_ANALYSIS

using System;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Wrap a message enumerator so that we can fake it during testing
    /// </summary>
    public class MessageEnumeratorWrapper : IMessageEnumerator, IDisposable
    {
        private readonly MessageQueue _queue;
        private readonly MessageEnumerator _enumerator;

        /// <summary>
        /// Leaves both fields null; Dispose copes with that through its null-conditional calls.
        /// </summary>
        protected MessageEnumeratorWrapper()
        { }

        public MessageEnumeratorWrapper(String queuePath)
        {
            // The wrapper opens this queue itself through MessageHelper.CreateLocalQueue, so it
            // owns the queue and disposes it later.
            _queue = MessageHelper.CreateLocalQueue(queuePath);
            _enumerator = _queue.GetMessageEnumerator2();
        }

        public MessageEnumeratorWrapper(MessageQueue queue)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }
            // The caller's queue is not kept, so Dispose leaves it open and the caller still owns
            // it.
            _queue = null;
            _enumerator = queue.GetMessageEnumerator2();
        }

        public Message Current
        {
            get { return GetCurrentMessage(); }
        }

        public virtual bool MoveNext(TimeSpan timeout)
        {
            return _enumerator.MoveNext(timeout);
        }

        public virtual Message RemoveCurrent(TimeSpan timeout)
        {
            return _enumerator.RemoveCurrent(timeout);
        }

        public virtual void Reset()
        {
            _enumerator.Reset();
        }

        protected virtual Message GetCurrentMessage()
        {
            return _enumerator.Current;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _enumerator?.Dispose();
                _queue?.Dispose();
            }
        }
    }
}
