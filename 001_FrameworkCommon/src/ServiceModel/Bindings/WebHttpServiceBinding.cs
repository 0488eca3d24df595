/*
 * Supplies a web HTTP variant of the ServiceBinding base: the binding uses TransportCredentialOnly
 * security, and each endpoint gets WebHttpBehavior, plus a LocalAccessEndpointBehavior when
 * authentication is in use and the LocalAccessOnly host setting holds.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using Framework.Common.Configuration;

namespace Framework.Common.ServiceModel.Bindings
{
    public class WebHttpServiceBinding: ServiceBinding<WebHttpBinding>
    {

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WebHttpServiceBinding"/> class.
        /// </summary>
        /// <param name="useAuthentication">if set to <c>true</c> [use authentication].</param>
        public WebHttpServiceBinding(bool useAuthentication)
            :base(useAuthentication)
        {
        }

        #endregion
        #region Public Methods

        protected override WebHttpBinding GetSpecificBinding()
        {
            // TransportCredentialOnly sends credentials at the HTTP transport level without
            // requiring HTTPS.
            return new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
        }

        protected override void ApplyAuthenticationSettings(WebHttpBinding binding)
        {
        }

        public override void AddBehaviors(ServiceEndpoint serviceEndpoint)
        {
            if (serviceEndpoint == null)
            {
                throw new ArgumentNullException("serviceEndpoint");
            }

            serviceEndpoint.Behaviors.Add(new WebHttpBehavior());

            // The host setting is read only when UseAuthentication is true, and true is passed as
            // its fallback value, so an authenticated endpoint gets the local access behavior
            // unless LocalAccessOnly is set to false.
            if (UseAuthentication && LocalAccessOnly())
            {
                serviceEndpoint.Behaviors.Add(new LocalAccessEndpointBehavior());
            }
        }

        #endregion

        #region Private Methods
        private bool LocalAccessOnly()
        {
            return GetHostSetting("LocalAccessOnly", true);
        }
        #endregion
    }
}
