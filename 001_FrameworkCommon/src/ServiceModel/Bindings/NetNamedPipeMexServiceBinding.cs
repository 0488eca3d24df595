/*
 * Supplies the named-pipe metadata-exchange binding. IsHttp stays false, so
 * MexEndpointConfigurator adds no HTTP GET metadata, and the base class caches the binding and
 * applies timeouts.
 */
#region Using Directives

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

#endregion Using Directives

namespace Framework.Common.ServiceModel.Bindings
{
    public class NetNamedPipeMexServiceBinding : MexServiceBinding
    {
        #region Implementation of ISpecificBinding

        protected override Binding GetSpecificBinding()
        {
            return MetadataExchangeBindings.CreateMexNamedPipeBinding();
        }

        #endregion Implementation of ISpecificBinding
    }
}
