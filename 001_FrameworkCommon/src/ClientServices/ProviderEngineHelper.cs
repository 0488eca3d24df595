/*
 * Submits a request message through a ProviderEngineHelperAsync, then polls it on the calling
 * thread until a response is ready, the response timeout passes, or status requests fail too
 * often. GetData starts the clock, submits, waits, and returns the results or null;
 * WaitForResponse drives the sleep, update and check loop and throws ModuleException when it gives
 * up. Whatever happens, the finally block copies the async helper's report into Status, so callers
 * can read the latest ticket state after GetData returns or throws.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.ProviderEngine;
using Framework.Common.Exceptions;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Collects ticket status reports and waits for a response message containing the status. 
    /// </summary>
    public class ProviderEngineHelper
    {
        /// <summary>
        /// Set only through ResponseTimeout, which replaces zero or negative values with the
        /// 5-minute default.
        /// </summary>
        private TimeSpan _responseTimeout;
        private const int DEFAULT_RESPONSE_TIMEOUT_MIN = 5;

        private const int DEFAULT_STATUSCHECK_INTERVAL_MS = 200;
        private const int MINIMUM_STATUSCHECK_INTERVAL_MS = 100;
        /// <summary>
        /// Normal polling delay; the StatusCheckInterval setter keeps it at 100 ms or more.
        /// </summary>
        private TimeSpan _statusCheckInterval = TimeSpan.FromMilliseconds(DEFAULT_STATUSCHECK_INTERVAL_MS);
        /// <summary>
        /// Longer delay used instead of the normal one while the async helper reports any failed
        /// status requests.
        /// </summary>
        private readonly TimeSpan _statusFailCheckInterval = TimeSpan.FromSeconds(FAILED_STATUSCHECK_INTERVAL_SEC);
        private const int FAILED_STATUSCHECK_INTERVAL_SEC = 10;

        /// <summary>
        /// Reset on every GetData call and compared with DateTime.Now to decide the timeout.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Waiting stops once the fail count exceeds this value, so on the sixth failure, not the
        /// fifth.
        /// </summary>
        private const int STATUS_REQUEST_FAIL_LIMIT = 5;

        /// <summary>
        /// Timeout value used to call provider endpoints.
        /// </summary>
        public TimeSpan ResponseTimeout {
            get { return _responseTimeout;}
            // For example, TimeSpan.Zero or -1 second becomes 5 minutes, while 30 seconds is kept
            // as is.
            set { _responseTimeout = value > TimeSpan.Zero ? value : TimeSpan.FromMinutes(DEFAULT_RESPONSE_TIMEOUT_MIN); }
        }

        /// <summary>
        /// The wait time between polling for provider ticket status.
        /// </summary>
        public TimeSpan StatusCheckInterval
        {
            get { return _statusCheckInterval; }
            set {
                // For example, 150 ms is kept, while 100 ms or 50 ms is stored as the 100 ms
                // minimum.
                if (value.TotalMilliseconds > MINIMUM_STATUSCHECK_INTERVAL_MS) {
                    _statusCheckInterval = value;
                }
                else {
                    _statusCheckInterval = TimeSpan.FromMilliseconds(MINIMUM_STATUSCHECK_INTERVAL_MS);
                }
            }
        }

        /// <summary>Last status response from provider.</summary>
        public TicketStatusReport Status { get; private set; }

        /// <summary>
        /// Constructor sets defaults.
        /// </summary>
        public ProviderEngineHelper()
        {
            // Goes through the property setter, so the same default rule applies.
            ResponseTimeout = TimeSpan.FromMinutes(DEFAULT_RESPONSE_TIMEOUT_MIN);
            Status = new TicketStatusReport();
        }

        /// <summary>
        /// Polls the provider service without a logger until response available or timeout.
        /// </summary>
        protected Message GetData(Message requestMessage) {
            return GetData(requestMessage, null);
        }

        /// <summary>
        /// Polls the provider service until response available or timeout.
        /// </summary>
        /// <param name="requestMessage">Request message.</param>
        /// <param name="logger">Client logger.</param>
        /// <returns>Service data.</returns>
        protected Message GetData(Message requestMessage, ILogger logger)
        {
            using(var asyncHelper = new ProviderEngineHelperAsync(logger))
            {
                try { 
                    // The clock starts before submission, so time spent submitting counts toward
                    // ResponseTimeout.
                    _startTime = DateTime.Now;
                    asyncHelper.SubmitRequest(requestMessage);
                    WaitForResponse(asyncHelper);
                    if (asyncHelper.IsResultAvailable()) {
                        return asyncHelper.RetrieveResults();
                    }
                }
                finally {
                    // Provide latest status regardless of result.
                    Status = asyncHelper.Status;
                }
             }
            // Reached when the loop ended on a ready response but the helper reports no result
            // available.
            return null;
        }

        /// <summary>
        /// Wait for response message or terminate waiting if polled too many times.
        /// </summary>
        private void WaitForResponse(ProviderEngineHelperAsync asyncHelper) {
            asyncHelper.Log("Waiting for response.");
            bool timeout = false;
            bool waitLimit = false;
            do { 
                // The sleep comes before the first status update, so even an instant response
                // waits one interval.
                SleepUntilNextStatusCheck(asyncHelper);
                asyncHelper.UpdateRequestStatus();
                if (asyncHelper.IsResponseReady()) {
                    break;
                }
                // Timeout and fail limit are checked only after a not-ready response, so a ready
                // response ends the loop even past the deadline.
                timeout = IsRequestTimedOut();
                waitLimit = IsRequestErrorLimitExceeded(asyncHelper.StatusRequestFailCount);
            } while (!timeout && !waitLimit);

            if (timeout) {
                SetTimeoutStatus(asyncHelper);
                asyncHelper.Log("Response: {0}", Status.ReasonForLastRetryOrFailure);
                throw new ModuleException(Status.ReasonForLastRetryOrFailure);
            }
            if (waitLimit) {
                SetErrorLimitExceededStatus(asyncHelper);
                asyncHelper.Log("Response: {0}", Status.ReasonForLastRetryOrFailure);
                throw new ModuleException(Status.ReasonForLastRetryOrFailure);
            }
            asyncHelper.Log("Response: {0}", asyncHelper.GetFormattedTicketStatus());
        }

        private void SetTimeoutStatus(ProviderEngineHelperAsync asyncHelper) {
            // Builds a new report that keeps the helper's attempt count and current state
            // alongside the timeout reason.
            Status = new TicketStatusReport
                        {
                            ReasonForLastRetryOrFailure = string.Format("Provider request timed out after {0} seconds.", ResponseTimeout.TotalSeconds),
                            CurrentAttemptNumber = asyncHelper.StatusRequestCount,
                            CurrentState = asyncHelper.Status.CurrentState
                        };
        }   

        private void SetErrorLimitExceededStatus(ProviderEngineHelperAsync asyncHelper) {
            // Puts the failure count in front of the reason already held in Status, which is kept
            // as the last error.
            Status.ReasonForLastRetryOrFailure = string.Format("No response to provider status request after {0} attempts. ", asyncHelper.StatusRequestFailCount) +
                 string.Format("Last error: {0}", Status.ReasonForLastRetryOrFailure);
        }   

        private void SleepUntilNextStatusCheck(ProviderEngineHelperAsync asyncHelper) {
            // For example, with no failures the loop sleeps 200 ms by default; after one failure
            // it sleeps 10 seconds per check.
            Thread.Sleep((asyncHelper.StatusRequestFailCount > 0) ? _statusFailCheckInterval : _statusCheckInterval);
        }
    
        private bool ContinueWaiting(int statusRequestFailCount) {
               bool timeout = DateTime.Now - _startTime > ResponseTimeout;
               bool waitLimit = statusRequestFailCount > STATUS_REQUEST_FAIL_LIMIT;
               return timeout | waitLimit;
        }

        private bool IsRequestTimedOut() {
               return DateTime.Now - _startTime > ResponseTimeout;
        }

        private static bool IsRequestErrorLimitExceeded(int statusRequestFailCount) {
            return statusRequestFailCount > STATUS_REQUEST_FAIL_LIMIT;
        }

    }
}
