using System;
using System.Diagnostics.CodeAnalysis;
using System.Messaging;
using System.Threading;
using System.Threading.Tasks;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Coordinates a <see cref="QueueClient"/> with its <see cref="Router"/>.
    /// </summary>
    public sealed class ClientQueueRegister : IClientRegister, IDisposable
    {
        private readonly QueueIdentity _router;
        private readonly QueueIdentity _client;
        private readonly IMessageWriter _writer;

        /// <summary>
        /// Counts failed deferred attempts only; it is never reset, so the logging period keeps
        /// running across retries.
        /// </summary>
        private int _registrationFailures;
        /// <summary>
        /// True while a retry loop runs. Clearing it makes the loop exit at its next once-a-second
        /// check.
        /// </summary>
        private bool _deferredRegistrationInProgress;


        private string _lastFailureMessage = string.Empty;
        /// <summary>
        /// MinValue makes the first deferred attempt fire about one second after the loop starts.
        /// </summary>
        private DateTime _lastRegistrationTime = DateTime.MinValue;

        /// <summary>
        /// Attempt to register again if the first attempt fails.
        /// </summary>
        /// <value><c>True</c> if a deferred registration should be performed if the initial registration fails; otherwise, <c>false</c>.</value>
        public bool RetryFailedRegistration { get; set; } = true;

        /// <summary>
        /// Minutes between registration retries after an initial registration failure.
        /// </summary>
        /// <value>Interval to retry registration.</value>
        public int RetryIntervalMinutes { get; set; } = 1;

        /// <summary>
        /// Number of failures detected before logging the <see cref="_lastFailureMessage"/> again.
        /// </summary>
        /// <value>Number of failed attempts to log a failure message.</value>
        public int LogFailureCount { get; set; } = 100;

        /// <summary>
        /// Create a new instance of the <see cref="ClientQueueRegister"/> class.
        /// </summary>
        /// <param name="router">The router <see cref="QueueIdentity"/>.</param>
        /// <param name="client">The client <see cref="QueueIdentity"/>.</param>
        /// <param name="messageWriter">An optional <see cref="IMessageWriter"/>. If not specified, a new <see cref="QueueWriter"/> will be used.</param>
        public ClientQueueRegister(QueueIdentity router, QueueIdentity client, IMessageWriter messageWriter)
        {
            if (router == null)
                throw new ArgumentNullException(nameof(router));

            if (client == null)
                throw new ArgumentNullException(nameof(client));

            _router = router;
            _client = client;
            _writer = messageWriter;
            // A writer passed in is pointed at the router's control queue, which replaces any path
            // it had before.
            if (_writer != null)
            {
                _writer.QueuePath = _router.GetPath(QueueType.Control);
            }
            else
            {
                _writer = new QueueWriter(_router.GetPath(QueueType.Control));
            }
        }

        /// <summary>
        /// Create a new instance of the <see cref="ClientQueueRegister"/> class.
        /// </summary>
        /// <param name="router">The router <see cref="QueueIdentity"/>.</param>
        /// <param name="client">The client <see cref="QueueIdentity"/>.</param>
        public ClientQueueRegister(QueueIdentity router, QueueIdentity client)
            : this(router, client, null)
        {
        }

        /// <summary>
        /// Gets or sets flag that determines whether the client has been registered with its router.
        /// </summary>
        /// <value><c>True</c> if the client has been registered with the router; <c>false</c> otherwise.</value>
        public bool Registered { get; private set; }

        private static string LogTarget => "Registration";

        /// <summary>
        /// Registers the client queue with the router message queue.
        /// </summary>
        public void Register()
        {
            AttemptRegistration();

            // Registered only means the register message was sent without throwing; no reply from
            // the router is awaited.
            if (!Registered)
            {
                string message = $"Could not register client queue with Router [{_lastFailureMessage}]";

                Logger.WriteError(LogTarget, message);

                if (RetryFailedRegistration)
                {
                    StartDeferredRegistration();
                    Logger.WriteDiagnostic(LogTarget, "Starting Deferred Registration");
                }
                else
                {
                    Logger.WriteError(LogTarget, "Deferred Registration is disabled - client may never receive data.");
                }
            }
            else
            {
                Logger.WriteDiagnostic(LogTarget, "Registered client queue.");
            }
        }

        /// <summary>
        /// Unregisters the client queue with the router message queue.
        /// </summary>
        public void Unregister()
        {
            // Without a registration there is nothing to unregister, so only a running retry loop
            // is stopped.
            if (Registered)
            {
                try
                {
                    ControlMessage unregister = new ControlMessage(_client, _router, ControlAction.Unregister);
                    _writer.SendMessage(unregister);
                    Logger.WriteDiagnostic(LogTarget, "Unregistered client queue.");
                }
                catch (MessageQueueException ex)
                {
                    // target no longer exists - so this can be ignored
                    if (ex.MessageQueueErrorCode == MessageQueueErrorCode.QueueNotFound)
                    {
                        Logger.WriteDiagnostic(LogTarget, "Router queue does not exist.");
                    }
                    else
                    {
                        // Any other queue error propagates and leaves Registered true.
                        throw;
                    }
                }

                // Cleared even when the router queue was missing, so a later Register sends a
                // fresh register message.
                Registered = false;
            }
            else
            {
                StopDeferredRegistration();
            }
        }

        private void StartDeferredRegistration()
        {
            // At most one retry loop runs. Calling Register again while it runs starts no second
            // loop.
            if (_deferredRegistrationInProgress)
                return;

            _deferredRegistrationInProgress = true;
            // LongRunning asks for a dedicated thread, because the loop sleeps for most of its
            // life.
            Task.Factory.StartNew(DeferredRegistrationLoop, TaskCreationOptions.LongRunning);
        }

        private void StopDeferredRegistration()
        {
            _deferredRegistrationInProgress = false;
        }

        private void DeferredRegistrationLoop()
        {
            Thread.CurrentThread.Name = $"{GetType().Name} Deferred Registration";

            while (!Registered)
            {
                // Sleeping before the checks lets a stop request end the loop within about a
                // second.
                Thread.Sleep(TimeSpan.FromSeconds(1));
                if (!_deferredRegistrationInProgress)
                    break;

                // The check runs about once a second and needs strictly more than the interval to
                // have passed. With RetryIntervalMinutes = 1, attempts come roughly every 61
                // seconds.
                if (DateTime.Now - _lastRegistrationTime > TimeSpan.FromMinutes(RetryIntervalMinutes))
                {
                    _lastRegistrationTime = DateTime.Now;
                    PerformDeferredRegistration();
                }
            }
        }

        private void PerformDeferredRegistration()
        {
            AttemptRegistration();

            if (Registered)
            {
                StopDeferredRegistration();
                Logger.WriteDiagnostic(LogTarget, "Deferred Registration Succeeded.");
            }
            else
            {
                _registrationFailures++;
                // LogFailureCount must be positive, because zero makes the modulo throw. With 100,
                // errors are logged at failures 100, 200, 300 and so on.
                if (_registrationFailures % LogFailureCount == 0)
                {
                    string message = $"Deferred Registration Failed {_registrationFailures} times. Last error was [{_lastFailureMessage}]";
                    Logger.WriteError(LogTarget, message);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AttemptRegistration()
        {
            // Every exception is turned into a failure message, so Registered stays false and the
            // retry loop keeps going.
            try
            {
                if (!Registered)
                {
                    Logger.WriteDiagnostic(LogTarget, "Attempting to register client.");
                    ControlMessage register = new ControlMessage(_client, _router, ControlAction.Register);
                    _writer.SendMessage(register);
                    Registered = true;
                }
                else
                {
                    Logger.WriteDiagnostic(LogTarget, "Client already registered.");
                }
            }
            catch (MessageQueueException ex)
            {
                _lastFailureMessage = $"Messaging Exception: {ex.MessageQueueErrorCode}";
            }
            catch (Exception ex)
            {
                _lastFailureMessage = $"General Exception: {ex.Message}";
            }
        }


        /// <summary>
        /// The writer is disposed even when the caller supplied it, so a passed writer cannot be
        /// used after Dispose.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_writer")]
        public void Dispose()
        {
            _writer?.Dispose();
        }
    }
}
