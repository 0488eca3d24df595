using System.Collections.Concurrent;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Utility class to help log only unique messages and how many times that message was seen.
    /// </summary>
    public class LogMessageTracker
    {
        /// <summary>
        /// Maps each message to the number of times it was seen. It is concurrent so IsNewMessage
        /// can be called from several threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _messageDictionary;

        /// <summary>
        /// Instantiate a new log message tracker.
        /// </summary>
        public LogMessageTracker()
        {
            _messageDictionary = new ConcurrentDictionary<string, int>();
        }

        /// <summary>
        /// Clear messages and counts.
        /// </summary>
        public void Reset()
        {
            _messageDictionary.Clear();
        }

        /// <summary>
        /// Clear message and count.
        /// </summary>
        /// <param name="message">Message to clear.</param>
        /// <returns></returns>
        public bool Reset(string message)
        {
            int removedValue;
            // Returns false when the message was not tracked. After removal, the next IsNewMessage
            // for it returns true again.
            return _messageDictionary.TryRemove(message, out removedValue);
        }

        /// <summary>
        /// Marks the message as seen and lets the caller know if it's the first time.
        /// </summary>
        /// <param name="message">Message to register.</param>
        /// <returns>True if it's the first time the message has been seen.</returns>
        public bool IsNewMessage(string message)
        {
            // Blank messages are never counted and never reported as new.
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            // AddOrUpdate returns the stored value. Only the call that adds the key sees 1, so
            // exactly one caller per message gets true until Reset.
            return _messageDictionary.AddOrUpdate(message, 1, (key, previous) => previous + 1) == 1;
        }

        /// <summary>
        /// Get the count of messages that have been seen.
        /// </summary>
        /// <param name="message">Message to query.</param>
        /// <returns>Number of times this message has been seen.</returns>
        public int MessageCount(string message)
        {
            if (!_messageDictionary.ContainsKey(message))
            {
                return 0;
            }
            return _messageDictionary[message];
        }

        /// <summary>
        /// The number of unique messages seen.
        /// </summary>
        public int Count { get => _messageDictionary.Count; }

    }
}
