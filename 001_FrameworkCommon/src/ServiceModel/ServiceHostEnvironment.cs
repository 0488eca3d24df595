/*
 * Carries per-host settings (console mode, host id, host name and a name/value configuration) and
 * shares them through an AppDomain data slot. A host calls SetInstance on a target domain, and
 * code running there calls TryGetInstance or GetInstance to read the instance back.
 * ServiceBinding.GetHostSetting and ServiceLauncher both depend on this lookup. The class also
 * builds loggers and log locations stamped with HostName.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

using Framework.Common.Exceptions;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.ServiceModel
{
    /// <summary>
    /// Serializable so that SetData can store an instance on an AppDomain other than the caller's.
    /// </summary>
    [Serializable]
    public class ServiceHostEnvironment
    {
        #region Fields

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "This should be reviewed during the next dev phase.")]
        public static readonly IEnumerable<string> Categories = new[] { @"Initialization" };

        private const string SERVICE_HOST_ENVIRONMENT_DATA_KEY = @"ServiceHostEnvironment";

        private NameValueCollection _hostConfiguration;

        #endregion Fields

        #region Constructors

        public ServiceHostEnvironment()
        {
        }

        #endregion Constructors

        #region Properties

        public bool ConsoleMode { get; set; }
        public int HostId { get; set; }
        public string HostName { get; set; }

        [SuppressMessage(@"Microsoft.Usage", @"CA2227:CollectionPropertiesShouldBeReadOnly")]
        public NameValueCollection HostConfiguration
        {
            // Never returns null: if the setter stores null, the next read replaces it with a new
            // empty collection.
            get { return _hostConfiguration ?? (_hostConfiguration = new NameValueCollection()); }
            set { _hostConfiguration = value; }
        }

        #endregion Properties

        #region Methods

        public ILogger CreateLogger()
        {
            // ConsoleMode is copied when the logger is created, so later changes to it do not
            // reach that logger.
            return new ServiceHostLogger { ConsoleMode = ConsoleMode };
        }

        public LogLocation CreateLogLocation()
        {
            var logger = CreateLogger();
            return CreateLogLocation(logger);
        }

        public LogLocation CreateLogLocation(ILogger logger)
        {
            return new LogLocation(logger, Categories) { Location = HostName };
        }

        public static ServiceHostEnvironment GetInstance()
        {
            ServiceHostEnvironment serviceHostEnvironment;
            if (!TryGetInstance(out serviceHostEnvironment))
            {
                // Thrown when the current AppDomain has no instance under the data key.
                throw new ModuleException(string.Format(ServiceModelResources.ServiceHost_CouldNotRetrieveEnvironmentInformation_1, SERVICE_HOST_ENVIRONMENT_DATA_KEY));
            }
            return serviceHostEnvironment;
        }

        public static bool TryGetInstance(out ServiceHostEnvironment serviceHostEnvironment)
        {
            var currentDomain = AppDomain.CurrentDomain;
            // The as-cast treats any non-ServiceHostEnvironment value stored under the key the
            // same as no value.
            serviceHostEnvironment = currentDomain.GetData(SERVICE_HOST_ENVIRONMENT_DATA_KEY) as ServiceHostEnvironment;
            return serviceHostEnvironment != null;
        }

        public static bool Exists()
        {
            ServiceHostEnvironment instance;
            return TryGetInstance(out instance);
        }

        public static void SetInstance(AppDomain targetDomain, ServiceHostEnvironment serviceHostEnvironment)
        {
            if (targetDomain == null)
            {
                throw new ArgumentNullException("targetDomain");
            }

            if (serviceHostEnvironment == null)
            {
                throw new ArgumentNullException("serviceHostEnvironment");
            }

            targetDomain.SetData(SERVICE_HOST_ENVIRONMENT_DATA_KEY, serviceHostEnvironment);
        }

        #endregion Methods
    }
}
