using System;
using System.Threading;
using System.Threading.Tasks;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Manages close/open connection messages in a manner as to no spam connection attempts.
    /// </summary>
    /// <remarks>
    /// The manager allows for a number of consecutive reconnects before entering into a cool down period. Each
    /// reconnect occurs after a configurable delay to allow for any pending notifications to complete. The entire
    /// process is done asynchronously to prevent message queue starvation.
    /// </remarks>
    /// <seealso cref="ReconnectDelay"/>
    /// <seealso cref="ReconnectCoolDownDuration"/>
    public class ConnectionRecoveryManager
    {
        private const string LOG_TARGET = "Cloud Connection Recovery";

        /// <summary>
        /// The default reconnect delay: 250 milliseconds.
        /// </summary>
        private const int DEFAULT_RECONNECT_DELAY_MS = 250;

        /// <summary>
        /// Represents the default amount of time to cool down before attempting to reconnect: 10 minutes.
        /// </summary>
        private const int DEFAULT_COOLDOWN_MINUTES = 10;

        /// <summary>
        /// Holds the start date of the cool down period.
        /// </summary>
        private DateTime _cooldownStartUtc;

        private readonly Action _openConnection;

        private readonly Action _closeConnection;

        /// <summary>
        /// Used to track pending opens and closes to prevent overlap.
        /// </summary>
        private bool _reconnectInProgress;

        /// <summary>
        /// Tracks whether a disabled message has been written to the log.
        /// </summary>
        private bool _disabledMessageLogged;

        /// <summary>
        /// Gets the number of reconnects in the current sequence of reconnects.
        /// </summary>
        /// <remarks>
        /// The current reconnect count is reset when a cool down is applied and whenever the connection is reopened
        /// using <see cref="RecoverConnection"/>.
        /// </remarks>
        /// <seealso cref="TotalReconnectCount"/>
        public int CurrentReconnectCount { get; private set; }

        /// <summary>
        /// Gets the total count of reconnects since the manager was created.
        /// </summary>
        public int TotalReconnectCount { get; private set; }

        /// <summary>
        /// Gets the count of recovery requests.
        /// </summary>
        public long ReconnectRequestCount { get; private set; }

        /// <summary>
        /// Gets the UTC time when the connection was last reconnected.
        /// </summary>
        public DateTime LastReconnectTimeUtc { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a cool down period is in effect because too many reconnects have been 
        /// attempted.
        /// </summary>
        public bool IsCoolingDown => DateTime.UtcNow - _cooldownStartUtc < ReconnectCoolDownDuration;

        /// <summary>
        /// Gets a value indicating whether a reconnect is in progress.
        /// </summary>
        public bool IsReconnectInProgress => _reconnectInProgress;

        /// <summary>
        /// Locking object for synchronizing access to connection state.
        /// </summary>
        private readonly object _connectionStateLock = new object();

        /// <summary>
        /// Gets or sets the maximum number of consecutive reconnects before entering a cool down.
        /// </summary>
        /// <value>
        /// Defaults to 3.
        /// </value>
        /// <remarks>
        /// Changes to the limit will be applied on the next cool down request. If the limit is reduced the cool down
        /// could occur on the next request.
        /// </remarks>
        public int ConsecutiveReconnectLimit { get; set; } = 3;

        /// <summary>
        /// Gets or sets the amount of time to wait between closing and opening the connection.
        /// </summary>
        /// <value>
        /// Defaults to 250 milliseconds.
        /// </value>
        public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromMilliseconds(DEFAULT_RECONNECT_DELAY_MS);

        /// <summary>
        /// Gets or sets the amount of time to wait during a reconnect cool down.
        /// </summary>
        /// <value>
        /// Defaults to 10 minutes.
        /// </value>
        /// <remarks>
        /// Although this duration can be changed while a cool down is in effect, only the start time is checked at the
        /// time of execution. In other words, any increase to the cool down will not be applied during a current
        /// cool down. Reducing the value will mean the application will exit the current cool down when that period
        /// elapses (this can mean immediately if the duration is set to zero before the next reconnect).
        /// </remarks>
        public TimeSpan ReconnectCoolDownDuration { get; set; } = TimeSpan.FromMinutes(DEFAULT_COOLDOWN_MINUTES);

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConnectionRecoveryManager"/> is enabled on 
        /// <see cref="RecoverConnection"/> requests.
        /// </summary>
        /// <value>
        /// The default value is <c>true</c>.
        /// </value>
        /// <remarks>
        /// Setting the value to <c>false</c> will cause the manager to ignore all recover requests. This 
        /// does not apply on a status check, just the response (e.g. the cooldown may expire). This value can be 
        /// changed without any effect on the internal state of the connection manager.
        /// </remarks>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Creates a new instance of the <see cref="ConnectionRecoveryManager"/> class.
        /// </summary>
        /// <param name="openConnection">Action to open the connection.</param>
        /// <param name="closeConnection">Action to close the connection.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="openConnection"/> parameter is <c>null</c>.
        /// -OR-
        /// The <paramref name="closeConnection"/> parameter is <c>null</c>.
        /// </exception>
        public ConnectionRecoveryManager(Action openConnection, Action closeConnection)
        {
            if (openConnection == null) throw new ArgumentNullException(nameof(openConnection));
            if (closeConnection == null) throw new ArgumentNullException(nameof(closeConnection));

            _openConnection = openConnection;
            _closeConnection = closeConnection;

            CurrentReconnectCount = 0;
            TotalReconnectCount = 0;
            // MinValue puts the cool-down start far in the past, so IsCoolingDown is false until
            // the limit is first exceeded.
            _cooldownStartUtc = DateTime.MinValue;
            LastReconnectTimeUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Closes the existing connection and creates a new connection.
        /// </summary>
        /// <returns>
        /// Task to await to for reconnect sequence to complete.
        /// </returns>
        /// <remarks>
        /// Reconnects are limited to a set number per cooldown duration. A reconnect will be broken into close and 
        /// open. The timing between the two is controlled by <see cref="ReconnectDelay"/>. The implementers of the
        /// connection close and open should use `null` for this value to ensure proper handling of receive callbacks.
        /// </remarks>
        public Task RecoverConnection()
        {
            // Disabled requests return before ReconnectRequestCount is incremented, so they are
            // not counted. Nothing in this class clears the flag, so the message is logged at most
            // once per instance.
            if (Enabled == false)
            {
                if (_disabledMessageLogged == false)
                {
                    CloudLog.WriteInformation(LOG_TARGET, "Connection recovery requested while inactive.");
                    _disabledMessageLogged = true;
                }
                return Task.CompletedTask;
            }

            // Counted before the in-progress and cool-down checks, so this includes requests that
            // are rejected below.
            ReconnectRequestCount++;

            // Unlocked fast path. Two callers can both pass this check, which is why it is
            // repeated inside the lock.
            if (_reconnectInProgress)
            {
                CloudLog.WriteVerbose(LOG_TARGET, "Recovery already in progress.");
                return Task.CompletedTask;
            }

            // Copied before the lock because it may be replaced by the cool-down duration below.
            // The first delay in the chain still uses ReconnectDelay.
            var connectionDelay = ReconnectDelay;
            
            lock (_connectionStateLock)
            {
                // perform the test for reconnect progress once again in the thread safe context
                if (_reconnectInProgress)
                {
                    CloudLog.WriteVerbose(LOG_TARGET, "Recovery already in progress.");
                    return Task.CompletedTask;
                }

                // check that we are not with the parameters of the cool down
                if (IsCoolingDown)
                {
                    CloudLog.WriteVerbose(LOG_TARGET, "Recovery cool down period is in effect.");
                    return Task.CompletedTask;
                }

                // Incremented before the comparison. With the default limit of 3, requests one to
                // three reconnect after ReconnectDelay. The fourth starts the cool down.
                CurrentReconnectCount++;

                // check that we have not reached our limit and need to start a cool down
                if (CurrentReconnectCount > ConsecutiveReconnectLimit)
                {
                    // The request that starts the cool down still reconnects, but it waits
                    // ReconnectCoolDownDuration between close and open. For example, with the
                    // defaults it closes, waits 10 minutes, then opens. IsCoolingDown rejects
                    // every request during that time.
                    _cooldownStartUtc = DateTime.UtcNow;
                    CurrentReconnectCount = 0;
                    connectionDelay = ReconnectCoolDownDuration;
                    CloudLog.WriteVerbose(LOG_TARGET, "Recovery cool down period started.");
                }

                // Includes the reconnect that starts a cool down.
                TotalReconnectCount++;
                // Set under the lock and cleared only by the last continuation. ContinueWith runs
                // whatever the outcome of the previous task, and close and open catch their own
                // exceptions, so the flag is cleared even when a step fails. The sleep between
                // close and open holds a thread-pool thread for connectionDelay, which can be the
                // full cool-down duration.
                _reconnectInProgress = true;
            }

            // a little bit of synchronized madness to ensure this works:
            return Task.Delay(ReconnectDelay)
                .ContinueWith((delayTask) => CloseConnection())
                .ContinueWith((closeTask) => Thread.Sleep(connectionDelay))
                .ContinueWith(delay => OpenConnection())
                .ContinueWith(openTask => _reconnectInProgress = false);
        }

        /// <summary>
        /// Handles the core of closing the connection and capturing exceptions.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CloseConnection()
        {
            // Exceptions are logged and not rethrown, so a failed close does not fault the
            // returned task and the open still runs.
            try
            {
                CloudLog.WriteInformation(LOG_TARGET, "Closing connection.");
                _closeConnection();
                CloudLog.WriteVerbose(LOG_TARGET, "Connection closed.");
            }
            catch (Exception closeEx)
            {
                CloudLog.WriteError(LOG_TARGET, $"Could not close connection: {closeEx.Message}", closeEx);
            }
        }

        /// <summary>
        /// Handles the core of opening the connection and capturing exceptions.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OpenConnection()
        {
            try
            {
                CloudLog.WriteInformation(LOG_TARGET, "Opening connection.");
                // Set before the open call, so it records the attempt even when the open throws.
                LastReconnectTimeUtc = DateTime.UtcNow;
                _openConnection();
                CloudLog.WriteVerbose(LOG_TARGET, "Connection opened.");
            }
            catch (Exception openEx)
            {
                CloudLog.WriteError(LOG_TARGET, $"Could not open connection: {openEx.Message}", openEx);
            }
        }
    }
}
