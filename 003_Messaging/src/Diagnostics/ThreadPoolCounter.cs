/*
 * Tracks the latest and highest item counts and submit wait times for named pools.
 * ThreadPoolDiagnostics is a process-wide singleton that hands out one shared counter per key, so
 * callers with the same key update the same object. Item counts are updated without locks through
 * Interlocked; wait times are updated under a lock. Reset clears only the item counts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValreNex.Messaging.Diagnostics
{
    public class ThreadPoolCounter
    {
        public String Name { get; set; }
        private Int32 _itemCount;

        public Int32 ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }

        private Int32 _itemCountMax;

        public Int32 ItemCountMax
        {
            get { return _itemCountMax; }
            set { _itemCountMax = value; }
        }

        public TimeSpan SubmitWaitTime { get; set; }
        public TimeSpan SubmitWaitTimeMax { get; set; }

        private readonly Object _timeSpanLock = new Object();

        public ThreadPoolCounter(String name)
        {
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            SubmitWaitTime = TimeSpan.Zero;
            SubmitWaitTimeMax = TimeSpan.Zero;
        }

        /// <summary>
        /// The lock keeps the latest and maximum wait times consistent when updates run at the same
        /// time.
        /// </summary>
        public void Update(TimeSpan waitTime)
        {
            lock (_timeSpanLock)
            {
                SubmitWaitTime = waitTime;
                if (waitTime > SubmitWaitTimeMax)
                {
                    SubmitWaitTimeMax = waitTime;
                }
            }
        }

        public void Update(Int32 workerCount)
        {
            UpdateCounter(workerCount, ref _itemCount, ref _itemCountMax);
        }

        /// <summary>
        /// Plain writes that leave the wait times as they are.
        /// </summary>
        public void Reset()
        {
            ItemCount = 0;
            ItemCountMax = 0;
        }

        /// <summary>
        /// Swaps in the new value, then raises the maximum with compare-and-swap until the stored
        /// maximum equals the computed one. With max 5 and new 8, the first pass stores 8, and the
        /// second pass reads 8 and exits. With max 5 and new 3, one pass exits at once.
        /// </summary>
        private static void UpdateCounter(int newValue, ref int existingValue, ref int maxValue)
        {
            Interlocked.Exchange(ref existingValue, newValue);
            Int32 newMaxValue;
            Int32 currentMaxValue;
            do
            {
                currentMaxValue = maxValue;
                newMaxValue = Math.Max(maxValue, newValue);
            } while (!Object.Equals(newMaxValue, Interlocked.CompareExchange(ref maxValue, newMaxValue, currentMaxValue)));
        }
    }

    public class ThreadPoolDiagnostics
    {

        private readonly ConcurrentDictionary<String, ThreadPoolCounter> _counters = new ConcurrentDictionary<String, ThreadPoolCounter>();

        public ThreadPoolCounter Register(QueueIdentity identity, Object poolInstance)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            String poolName = String.Empty;
            if (poolInstance != null)
            {
                // A generic type name such as List`1 is cut at the backtick to List. The key then
                // becomes "identity (List)"; a null pool gives just the identity.
                poolName = poolInstance.GetType().Name;
                Int32 index = poolName.IndexOf('`');
                if (index > 0)
                {
                    poolName = poolName.Substring(0, index);
                }
                poolName = $" ({poolName.Trim()})";
            }
            String key = $"{identity.Identity}{poolName}";

            // The update delegate keeps the existing counter, so a repeated key returns the same
            // instance. The factory gets the key, so the counter's Name is that key.
            ThreadPoolCounter counter = _counters.AddOrUpdate(key, n => new ThreadPoolCounter(n), (name, existing) => existing);
            return counter;
        }

        public IEnumerable<ThreadPoolCounter> GetCounters()
        {
            return _counters.Values;
        }

        /// <summary>
        /// Created eagerly when the type is first used.
        /// </summary>
        private static volatile ThreadPoolDiagnostics _instance = new ThreadPoolDiagnostics();

        public static ThreadPoolDiagnostics Instance
        {
            get { return _instance; }
        }
    }
}
