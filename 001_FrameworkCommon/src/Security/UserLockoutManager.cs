using System;
using System.Collections.Generic;

namespace Framework.Common.Security
{
    /// <summary>
    /// Delays successive logons to slow down automated attempts to guess passwords
    /// </summary>
    public class UserLockoutManager
    {
        // Used to track the last time a log on attempt was made
        private readonly Dictionary<string, LogOnAttemptHistory> _logOnAttemptHistory = new Dictionary<string, LogOnAttemptHistory>();

        /// <summary>
        /// Gets the delay that is required for the user
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public TimeSpan GetLogOnDelay(string userName)
        {
            // Dictionary is not thread-safe, so every read and write of the map takes this same
            // lock.
            lock (_logOnAttemptHistory)
            {
                LogOnAttemptHistory history;
                if (!_logOnAttemptHistory.TryGetValue(userName, out history))
                {
                    // A name with no recorded failures, whether it never failed or was reset, gets
                    // no delay.
                    return TimeSpan.Zero;
                }

                return history.GetLogOnDelay();
            }
        }

        /// <summary>
        /// Resets the tracking of the specified user
        /// </summary>
        /// <param name="userName"></param>
        public void ResetUserLogOn(string userName)
        {
            lock (_logOnAttemptHistory)
            {
                // Removing a name that isn't tracked does nothing. A null name throws
                // ArgumentNullException.
                _logOnAttemptHistory.Remove(userName);
            }
        }

        /// <summary>
        /// Marks the specified user name as having a failed logon attempt
        /// </summary>
        /// <param name="userName"></param>
        public void LogOnFailed(string userName)
        {
            lock (_logOnAttemptHistory)
            {
                LogOnAttemptHistory history;
                // The lookup and the Add share one lock, so two concurrent first failures can't
                // both add the same name, which would throw.
                if (!_logOnAttemptHistory.TryGetValue(userName, out history))
                {
                    history = new LogOnAttemptHistory();
                    _logOnAttemptHistory.Add(userName, history);
                }

                history.Failed();
            }
        }
    }
}
