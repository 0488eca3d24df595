/*
 * Supplies the metadata-exchange binding for HTTP-hosted services. The base class creates it once
 * from MetadataExchangeBindings and applies the inherited timeouts.
 */
#region Using Directives

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

#endregion Using Directives

namespace Framework.Common.ServiceModel.Bindings
{
    public class BasicHttpMexServiceBinding : MexServiceBinding
    {
        #region Constructors

        public BasicHttpMexServiceBinding()
        {
            // MexEndpointConfigurator reads this to enable HTTP GET metadata publishing.
            IsHttp = true;
        }

        #endregion Constructors

        #region Implementation of ISpecificBinding

        protected override Binding GetSpecificBinding()
        {
            return MetadataExchangeBindings.CreateMexHttpBinding();
        }

        #endregion Implementation of ISpecificBinding
    }
}
