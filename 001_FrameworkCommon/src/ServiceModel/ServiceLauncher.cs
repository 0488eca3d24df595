/*
 * Abstract base for objects that start and stop one hosted service and can be used across
 * AppDomains through remoting. The constructor captures the current AppDomain, reads the
 * ServiceHostEnvironment registered there and builds a LogLocation from it. Start and Halt call
 * the subclass's StartLauncher or HaltLauncher and then register or unregister a sponsor that
 * keeps the caller's notification event alive. Subclasses must set NotificationEvent inside
 * StartLauncher, or the sponsor has nothing to register.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Threading;

using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;
using Framework.Interfaces.ServiceModel;

namespace Framework.Common.ServiceModel
{
    public abstract class ServiceLauncher : MarshalByRefObject
    {
        #region Fields

        #endregion Fields

        #region Primary Methods

        protected abstract void HaltLauncher();
        protected abstract void StartLauncher(HostedService service, AutoResetEvent notificationEvent);

        #endregion Primary Methods

        #region Properties

        protected HostedService Definition { get; set; }
        protected AutoResetEvent NotificationEvent { get; set; }
        protected LogLocation LogLocation { get; set; }
        protected ServiceHostEnvironment HostEnvironment { get; private set; }

        public AppDomain ServiceAppDomain { get; private set; }
        public DateTime? LastStatusUpdateTime { get; protected set; }
        public abstract ServiceStatus Status { get; }

        private ClientSponsor NotificationEventSponsor { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="ServiceLauncher"/> class.
        /// </summary>
        protected ServiceLauncher()
        {
            Definition = null;
            NotificationEvent = null; 
            // The sponsor renews each lease it is registered for by 5 minutes whenever that lease
            // asks.
            NotificationEventSponsor = new ClientSponsor(TimeSpan.FromMinutes(5));
            ServiceAppDomain = AppDomain.CurrentDomain;

            // The environment must be read first because InitializeLogger builds the log location
            // from it.
            InitializeHostEnvironment();
            InitializeLogger();
        }

        public override object InitializeLifetimeService()
        {
            var lease = (ILease)base.InitializeLifetimeService();
            if (lease != null)
            {
                // Lease times can only be changed while the lease is still Initial. For example,
                // an idle launcher lives 5 minutes, each call extends that to at least 1 minute,
                // and sponsors get 2 minutes to answer.
                if (lease.CurrentState == LeaseState.Initial)
                {
                    lease.InitialLeaseTime = TimeSpan.FromMinutes(5);
                    lease.SponsorshipTimeout = TimeSpan.FromMinutes(2);
                    lease.RenewOnCallTime = TimeSpan.FromMinutes(1);
                }
            }
            return lease;
        }

        #endregion Constructors

        #region Methods

        public void Start(HostedService service, AutoResetEvent notificationEvent)
        {
            StartLauncher(service, notificationEvent);
            // Registered after StartLauncher because that is where NotificationEvent is assigned;
            // if StartLauncher throws, no sponsor is registered.
            RegisterNotificationEventSponsor();
        }

        public void Halt()
        {
            HaltLauncher();
            UnregisterNotificationEventSponsor();
        }

        protected bool RegisterNotificationEventSponsor()
        {
            if (NotificationEvent == null)
            {
                return false;
            }

            return NotificationEventSponsor.Register(NotificationEvent);
        }

        protected void UnregisterNotificationEventSponsor()
        {
            if (NotificationEvent != null)
            {
                NotificationEventSponsor.Unregister(NotificationEvent);
            }
        }

        private void InitializeHostEnvironment()
        {
            // GetInstance throws ModuleException when the current AppDomain has no registered
            // environment, so construction fails in that case.
            HostEnvironment = ServiceHostEnvironment.GetInstance();
            if (HostEnvironment == null)
            {
                HostEnvironment = new ServiceHostEnvironment();
            }
        }

        private void InitializeLogger()
        {
            LogLocation = HostEnvironment.CreateLogLocation();
        }

        #endregion Methods
    }
}
