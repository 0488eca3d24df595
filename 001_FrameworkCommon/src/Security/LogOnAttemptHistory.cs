/*
 * Tracks failed log-on attempts and turns their count into a growing wait. Each Failed call raises
 * the count, and GetLogOnDelay first clears the count when the last failure is over five minutes
 * old.
 */
using System;

namespace Framework.Common.Security
{
    public class LogOnAttemptHistory
    {
        private DateTime _timeOfLastFailedLogin = DateTime.Now;
        private int _loginFailureCount;
        private const int MAX_LOGIN_WAIT_SECONDS = 10;
        private const int DELAY_TIMEOUT_IN_MINUTES = 5;

        public void Failed()
        {
            _loginFailureCount++;
            _timeOfLastFailedLogin = DateTime.Now;
        }

        public TimeSpan GetLogOnDelay()
        {
            ResetExpiredFailureCount();
            return CalculateLoginDelay();
        }

        private TimeSpan CalculateLoginDelay()
        {
            // Two to the power of the count, capped at ten seconds: 1 failure gives 2 s, 3
            // failures give 8 s, and 4 or more give 10 s.
            var delayInSeconds = Math.Pow(2, _loginFailureCount);
            delayInSeconds = Math.Min(MAX_LOGIN_WAIT_SECONDS, delayInSeconds);

            return TimeSpan.FromSeconds(delayInSeconds);
        }

        private void ResetExpiredFailureCount()
        {
            if ((DateTime.Now - _timeOfLastFailedLogin).TotalMinutes > DELAY_TIMEOUT_IN_MINUTES)
            {
                _loginFailureCount = 0;
            }
        }
    }
}
