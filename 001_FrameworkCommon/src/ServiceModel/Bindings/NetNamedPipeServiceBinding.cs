/*
 * Builds the NetNamedPipeBinding for a service's main endpoint through the ServiceBinding steps:
 * create it, apply timeouts, apply streaming, then run an empty authentication step. The binding
 * is not an HttpBindingBase, so the inherited size limits and reader quotas are not copied onto
 * it. AddBehaviors is not overridden, so no endpoint behavior is added.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Framework.Common.ServiceModel.Bindings
{
    public class NetNamedPipeServiceBinding : ServiceBinding<NetNamedPipeBinding>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="NetNamedPipeServiceBinding"/> class.
        /// </summary>
        /// <param name="useAuthentication">if set to <c>true</c> [use authentication].</param>
        public NetNamedPipeServiceBinding(bool useAuthentication) 
            : base(useAuthentication)
        {
        }

        #endregion Constructors

        #region Implementation of ISpecificBinding

        protected override NetNamedPipeBinding GetSpecificBinding()
        {
            // Transport security is always on for the pipe, whatever UseAuthentication says.
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
        }

        protected override void ApplyBindingSpecificSettings(NetNamedPipeBinding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
        
            binding.TransferMode = TransferMode.StreamedResponse;
        }

        #endregion Implementation of ISpecificBinding

        #region Implementation of AuthenticationBinding

        /// <summary>
        /// Nothing is adjusted here, so UseAuthentication has no effect on this binding.
        /// </summary>
        protected override void ApplyAuthenticationSettings(NetNamedPipeBinding binding)
        {
        }

        #endregion Implementation of AuthenticationBinding
    }
}
