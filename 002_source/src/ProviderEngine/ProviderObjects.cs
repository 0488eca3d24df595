using System;
using System.ServiceModel;

namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Event arguments raised when a provider fails.
    /// </summary>
    public class ProviderFailureEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Event arguments raised when a provider reports progress.
    /// </summary>
    public class ProviderProgressEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Represents the status of a request (ticket).
    /// </summary>
    [MessageContract]
    public class TicketStatusReport
    {
        /// <summary>
        /// An enumerated value representing the state of the provider.
        /// </summary>
        [MessageBodyMember]
        public RequestState CurrentState { get; set; }

        /// <summary>
        /// An integer value representing the percent complete that the provider has
        /// estimated to complete.  A value of 100 should indicate that the provider
        /// has completed the request.
        /// </summary>
        [MessageBodyMember]
        public int PercentComplete { get; set; }

        /// <summary>
        /// A TimeSpan representing the amount of time that has elapsed since the time that the
        /// request was initiated.
        /// </summary>
        [MessageBodyMember]
        public TimeSpan TimeElapsed { get; set; }

        /// <summary>
        /// A TimeSpan indicating the estimated amount of time remaining in the execution of the
        /// request.  What algorithms are used to calculate this value are up to the individual providers.
        /// </summary>
        [MessageBodyMember]
        public TimeSpan EstimatedTimeRemaining { get; set; }

        /// <summary>
        /// An integer representing the attempt number for the request.
        /// </summary>
        [MessageBodyMember]
        public int CurrentAttemptNumber { get; set; }

        /// <summary>
        /// Text giving the reason for the most recent retry or failure, or null if the provider
        /// has not retried or failed.
        /// </summary>
        [MessageBodyMember]
        public string ReasonForLastRetryOrFailure { get; set; }

        /// <summary>
        /// General information text provided by the service. May be null.
        /// </summary>
        [MessageBodyMember]
        public string Information { get; set; }

        /// <summary>
        /// The date and time this request last changed state, in UTC format.
        /// </summary>
        [MessageBodyMember]
        public DateTime LastStateChangeUtc { get; set; }

        /// <summary>
        /// The immedaite result, if it exists
        /// </summary>
        [MessageBodyMember]
        public String ImmediateResult { get; set; }

        /// <summary>
        /// Constructor initializes object
        /// </summary>
        public TicketStatusReport()
        {
            // A new report describes a request that has not started: Initial state, zero progress,
            // zero elapsed and remaining time, and attempt 0.
            CurrentState = RequestState.Initial;
            PercentComplete = 0;
            TimeElapsed = new TimeSpan(0);
            EstimatedTimeRemaining = new TimeSpan(0);
            CurrentAttemptNumber = 0;
            // These start as empty strings, not null. Information has no default and stays null.
            ReasonForLastRetryOrFailure = string.Empty;
            // The state change time is taken when the report is built, so a fresh report carries
            // its own creation time.
            LastStateChangeUtc = DateTime.UtcNow;
            ImmediateResult = String.Empty;
        }
    }
}
