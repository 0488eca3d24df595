/*
 * Builds the BasicHttpBinding for a service's main endpoint. ServiceBinding.GetBinding calls
 * GetSpecificBinding once and applies timeouts and message quotas. It then calls
 * ApplyBindingSpecificSettings and then ApplyAuthenticationSettings. AddBehaviors is called
 * separately with the endpoint. UseAuthentication decides both the transport credential type and
 * whether an extra endpoint behavior is attached.
 */
#region Using Directives

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

#endregion Using Directives

namespace Framework.Common.ServiceModel.Bindings
{
    public class BasicHttpServiceBinding : ServiceBinding<BasicHttpBinding>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="BasicHttpServiceBinding"/> class.
        /// </summary>
        /// <param name="useAuthentication">if set to <c>true</c> [use authentication].</param>
        public BasicHttpServiceBinding(bool useAuthentication)
             : base(useAuthentication)
        {
        }

        #endregion Constructors

        #region Implementation of ISpecificBinding

        protected override BasicHttpBinding GetSpecificBinding()
        {
            // TransportCredentialOnly authenticates the client at the HTTP transport level without
            // requiring HTTPS, so the credential type set in ApplyAuthenticationSettings decides
            // what is checked.
            return new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly);
        }

        protected override void ApplyBindingSpecificSettings(BasicHttpBinding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            // Requests stay buffered; only responses are streamed.
            binding.TransferMode = TransferMode.StreamedResponse;
        }

        #endregion Implementation of ISpecificBinding

        #region Overrides of AuthenticationBinding

        protected override void ApplyAuthenticationSettings(BasicHttpBinding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
            
            // When UseAuthentication is false, the transport asks for no client credentials at
            // all.
            binding.Security.Transport.ClientCredentialType = UseAuthentication ?
                HttpClientCredentialType.Windows : HttpClientCredentialType.None;
        }

        #endregion Overrides of AuthenticationBinding

        #region Implementation in IBinding

        public override void AddBehaviors(ServiceEndpoint serviceEndpoint)
        {
            if (serviceEndpoint == null)
            {
                // A null endpoint is ignored rather than rejected.
                return;
            }

            if (UseAuthentication)
            {
                serviceEndpoint.Behaviors.Add(new WindowsGuestEndpointBehavior());
            }
        }

        #endregion Implementation in IBinding
    }
}
