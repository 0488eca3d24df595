namespace ValreNex.Messaging
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceProcess;

    /// <summary>
    /// The basic behavior of a messaging service.
    /// </summary>
    /// <remarks>
    /// Derived classes should override the OnStart and OnStop methods. 
    /// They must call the MessagingMain method to start and stop the service,
    /// and it must be called after any other initialization that is desired.
    /// </remarks>
    public abstract class MessageServiceBase : ServiceBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageServiceBase"/> class.
        /// </summary>
        /// <exception cref="ArgumentException">The value of the <see paramref="queueComponentName"/> parameter is not a valid name.</exception>
        protected MessageServiceBase(string queueComponentName, ServiceSetup setup)
        {
            // Checked before anything is stored, so an invalid name leaves no partly built
            // service.
            if (!MessageHelper.IsValidName(queueComponentName))
            {
                throw new ArgumentException("Message component name may only contain letters and numbers ([a-zA-Z_0-9])", nameof(queueComponentName));
            }

            QueueComponentName = queueComponentName;
            Setup = setup;
        }

        /// <summary>
        /// Gets the name of a queue component.
        /// </summary>
        /// <value>
        /// The name of the queue component.
        /// </value>
        protected string QueueComponentName { get; }

        /// <summary>
        /// Gets the service setup data.
        /// </summary>
        public ServiceSetup Setup { get; protected set; }

        /// <summary>
        /// Gets or sets the queue listener.
        /// </summary>
        /// <value>
        /// The queue listener.
        /// </value>
        protected QueueListener Listener { get; set; }

        /// <summary>
        /// Gets or sets the router monitor.
        /// </summary>
        /// <value>
        /// The router monitor.
        /// </value>
        protected QueueKeepAlive RouterMonitor { get; set; }

        /// <summary>Gets or sets a value indicating whether [show console activity].</summary>
        /// <value><c>true</c> if [show console activity]; otherwise, <c>false</c>.</value>
        protected static bool EnableConsoleActivity
        {
            get
            {
                return MessageHelper.ShowConsoleActivity;
            }

            set
            {
                MessageHelper.ShowConsoleActivity = value;
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object)")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        protected override void OnStart(string[] args)
        {
            Logger.WriteDiagnostic(ServiceName, "Starting messaging service.");

            try
            {
                // Runs before Setup is read for the identities, so a derived class may still
                // replace Setup here.
                PreQueueSetup();

                // Hook up the messaging end points.
                var queueIdentity = new QueueIdentity(QueueComponentName, Setup.QueueHost);
                var routerIdentity = new QueueIdentity(Setup.RouterIdentity, Setup.QueueHost);

                // Registration on listen is on unless NoRegisterOnStart is set.
                Listener = new QueueListener(queueIdentity, routerIdentity) { RegisterOnListen = !Setup.NoRegisterOnStart, UnregisterOnShutdown = Setup.UnregisterOnStop };

                RouterMonitor = new QueueKeepAlive(queueIdentity);

                if (Setup.ConsoleMode)
                {
                    Console.WriteLine("--- Service Identity ---");
                    Console.WriteLine(queueIdentity.GetDisplayText());
                    Console.WriteLine("--- Router  Identity ---");
                    Console.WriteLine(routerIdentity.GetDisplayText());
                    Console.WriteLine("------------------------");
                    Console.WriteLine("{0} Service Application started successfully.", QueueComponentName);
                    Console.WriteLine("Press Return to exit.");
                }

                // Listener and RouterMonitor exist at this point but nothing is being listened to
                // yet.
                PreListen();

                var dataProcessor = new DataMessageProcessor(ProcessDataMessage);
                var controlProcessor = new ClientControlMessageProcessor(queueIdentity, routerIdentity, ProcessControlMessage);

                // BuildQueueFilter returns null unless overridden.
                Listener.Initialize(dataProcessor, controlProcessor, RouterMonitor)
                    .SetFilter(BuildQueueFilter())
                    .Listen();

                // Start monitoring the router.
                RouterMonitor.AddQueue(routerIdentity);

                PostQueueSetup();

                // In console mode OnStart does not return until Return is pressed; it then stops
                // the service itself.
                if (Setup.ConsoleMode)
                {
                    Console.ReadLine();
                    OnStop();
                    Console.WriteLine("Service Application terminated by user.");
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including one from the console-mode OnStop, is logged and
                // thrown again wrapped in MessagingInitializationException.
                Logger.WriteError(ServiceName, "Error starting message service.", ex);

                MessagingInitializationException be = new MessagingInitializationException("Error starting message service.", ex) { Source = ServiceName };
                throw be;
            }
        }

        protected override void OnStop()
        {
            Logger.WriteDiagnostic(ServiceName, "Stopping messaging service.");
            try
            {
                // Listener is cleared after shutdown, so a second OnStop only writes a diagnostic.
                if (Listener != null)
                {
                    Listener.Shutdown();
                    Listener = null;
                }
                else
                {
                    Logger.WriteDiagnostic(ServiceName, "Invalid listener reference on shutdown.");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ServiceName, "Error stopping message service.", ex);

                MessagingInitializationException be = new MessagingInitializationException("Error stopping message service.", ex) { Source = ServiceName };
                throw be;
            }
        }

        /// <summary>
        /// ServiceBase.Stop leads to OnStop, so a system shutdown takes the same path as a normal
        /// stop.
        /// </summary>
        protected override void OnShutdown()
        {
            Stop();
        }

        protected virtual void ProcessDataMessage(DataMessage message)
        {
            // Default behavior is to do nothing
        }

        protected virtual void ProcessControlMessage(ControlMessage message)
        {
            // Default behavior is to do nothing
        }

        protected virtual IDataMessageFilter BuildQueueFilter()
        {
            return null;
        }

        protected virtual void PreQueueSetup()
        {
            // Do nothing
        }

        protected virtual void PreListen()
        {
            // Do nothing
        }

        protected virtual void PostQueueSetup()
        {
            // Do nothing
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        public static void MessageServiceStart(MessageServiceBase service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // Console mode calls OnStart directly on the calling thread with no arguments;
            // otherwise ServiceBase.Run hands the service to the service control manager and
            // blocks.
            if (service.Setup.ConsoleMode)
            {
                Console.WriteLine("Service Starting in Application Mode");
                // With Help set, only the help text is shown and the service is not started.
                if (service.Setup.Help)
                {
                    MessageHelper.DisplayCommandLineHelp("ServiceComponent");
                }
                else
                {
                    // Run the service
                    service.OnStart(new string[0]);
                }
            }
            else
            {
                // Run the service normally
                ServiceBase.Run(service);
            }
        }
    }
}
