using ValreNex.SystemLog;
using DraveDex.Cloud.Core.Registration;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Manages information related to customer cloud connectivity.
    /// </summary>
    public class PmeRegistrationManager : RegistrationManagerBase
    {
        /// <summary>
        /// Manual operation indicator string for logging.
        /// </summary>
        const string MANUAL_OPERATION = "Registration Manager";

        /// <summary>
        /// Site configuration settings.
        /// </summary>
        private readonly AgentConfiguration _configuration;

        /// <summary>
        /// Gets a value indicating whether the connection is permitted.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the connection should be established; otherwise <see langword="false"/>.
        /// </value>
        public override bool AllowConnection
        {
            // Either flag alone permits a connection. Site registration and licensing are not
            // consulted here, so a connection can be allowed before the site is registered or
            // licensed.
            get
            {
                // Check service configuration for purposes of connection - this supercedes registration requirements
                return _configuration.IsCloudServicesEnabled || _configuration.IsCustomerRegistrationEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the site is properly registered for cloud services.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the site registration is valid; otherwise <see langword="false" />.
        /// </value>
        public override bool IsSiteRegistered
        {
            // NOTE: site identifier is always present, as it is automatically assigned lazily

            get { return _configuration.IsSiteRegistered; }
        }

        /// <summary>
        /// Gets a value indicating whether the site has permission to connect to cloud services.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the site is properly licensed; otherwise <see langword="false"/>.
        /// </value>
        public override bool IsLicensed
        {
            // Licensed means only that registration data is present; its content is not checked
            // here.
            get { return _configuration.RegistrationData != null; }
        }

        /// <summary>
        /// Gets the registration endpoint URL.
        /// </summary>
        /// <value>The registration endpoint URL.</value>
        protected override string RegistrationAddress
        {
            get { return _configuration.RegistrationAddress; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeRegistrationManager"/> class.
        /// </summary>
        public PmeRegistrationManager()
        {
            _configuration = new AgentConfiguration();
        }

        /// <summary>
        /// Saves the connection string for subsequent use.
        /// </summary>
        /// <param name="connectionString">The connection string to save.</param>
        protected override void SaveConnectionString(SecureString connectionString)
        {
            _configuration.SetConnection(connectionString);
        }

        /// <summary>
        /// Creates the registration payload for the current site.
        /// </summary>
        /// <param name="identifier">Site identifier for which to sign registration.</param>
        /// <returns>The <seealso cref="RegistrationPayload"/>.</returns>
        protected override RegistrationPayload GetRegistrationPayload(SiteIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            // The payload carries RegistrationData exactly as stored, so Payload is null whenever
            // IsLicensed is false.
            return new RegistrationPayload
            {
                SiteId = identifier.Value,
                DeviceType = _configuration.AgentName,
                Payload = _configuration.RegistrationData
            };
        }

        /// <summary>
        /// Gets the site identifier for the current site, initializing it if necessary.
        /// </summary>
        /// <returns>Site identifier.</returns>
        protected override SiteIdentifier InitializeSiteIdentifier()
        {
            // Automatically assign site ID if not present; otherwise this doesn't do anything.
            var siteIdentifier = _configuration.SiteIdentifier;
            // Only the first call on a site without an identifier assigns one. Later calls return
            // the stored value, so the generated GUID stays the same from call to call.
            if (siteIdentifier == null)
            {
                siteIdentifier = new PmeSiteIdentifier(Guid.NewGuid());
                _configuration.SetSiteIdentifier(siteIdentifier);
                // Returning the value read back, rather than the one just built, keeps the result
                // identical to what later reads of the configuration will give.
                siteIdentifier = _configuration.SiteIdentifier; // Do this in case we didn't get back what we just wrote
            }

            return siteIdentifier;
        }

        /// <summary>
        /// Clears the registration information and disables cloud services.
        /// </summary>
        /// <remarks>Call this method when an error has occurred in order to disable cloud services. The
        /// <seealso cref="AllowConnection"/> property will be false, and <seealso cref="IsSiteRegistered"/> and
        /// <seealso cref="IsLicensed"/> will both be false until configuration information has changed (either manually
        /// or by calling <seealso cref="ManualRegistration"/>).</remarks>
        public static void ClearRegistration()
        {
            Logger.WriteInformation(MANUAL_OPERATION, "Clearing site registration. This will disable the connection to cloud services.");
            // This is a static method, so it acts on a fresh configuration instance and not on any
            // manager's field.
            var configuration = new AgentConfiguration();
            configuration.SetPmeDataUploadEnabled(false);
            // Only upload and the connection are reset; the site identifier is left as it was.
            configuration.SetConnection(null);
        }

        /// <summary>
        /// Performs manual setup of cloud connection information.
        /// </summary>
        /// <param name="connectionString">Connection string to site or <see langword="null"/>.</param>
        /// <param name="siteUrn">Site URL identifier to assign, or <see langword="null" />.</param>
        /// <remarks>Specify the listed values to assign them, otherwise pass <see langword="null"/>
        /// to indicate that the value should not be changed.</remarks>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")] // Diagnostic only
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "1#")]
        // This is our established design, to allow this, and we validate any string throws immediately.
        public static void ManualRegistration(string connectionString, string siteUrn)
        {
            // The log records only whether a connection string was given, never its text. The site
            // URN, by contrast, is logged in full.
            Logger.WriteInformation(MANUAL_OPERATION,
                "Performing manual site registration. Connection string: {0}; Site identifier: {1}",
                string.IsNullOrWhiteSpace(connectionString) ? "no" : "yes",
                string.IsNullOrWhiteSpace(siteUrn) ? "none" : siteUrn
            );

            // Update Registry
            System.Console.WriteLine("Updating status registry keys");
            var configuration = new AgentConfiguration();
            // Unlike ClearRegistration, this path calls Initialize before any write.
            configuration.Initialize();
            // Upload is enabled even when both arguments are null or whitespace, in which case the
            // identifier and the connection stay unchanged.
            configuration.SetPmeDataUploadEnabled(true);

            // Make sure we have a valid urn
            if (!string.IsNullOrWhiteSpace(siteUrn))
            {
                // Get the existing site identifier for debug purposes
                var existingId = configuration.SiteIdentifier;
                if (existingId != null)
                {
                    Logger.Write(LogPriority.Error, MANUAL_OPERATION, string.Format("Updating existing site identifier: {0}", existingId));
                }

                // Any existing identifier is replaced; the previous one survives only in the log
                // entry above.
                var identifier = new PmeSiteIdentifier(siteUrn);
                Logger.WriteInformation(MANUAL_OPERATION, "Setting site identity to: {0}", identifier);
                configuration.SetSiteIdentifier(identifier);
            }

            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                Logger.WriteInformation(MANUAL_OPERATION, "Updating connection string.");
                // The SecureString is disposed when this block ends, so SetConnection must finish
                // using it before it returns.
                using (var secureString = new SecureString())
                {
                    // The text is copied one character at a time; the plain string argument still
                    // holds the same text afterwards.
                    foreach (char character in connectionString)
                    {
                        secureString.AppendChar(character);
                    }

                    configuration.SetConnection(secureString);
                }
            }
        }
    }
}
