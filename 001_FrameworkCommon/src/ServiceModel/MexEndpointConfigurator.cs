/*
 * Configures the metadata-exchange endpoint for a hosted service. The constructor maps the
 * service's Binding name to a MexServiceBinding and refuses bindings that cannot carry metadata.
 * GetAddress derives the endpoint URI from the service definition plus a /MEX suffix.
 * AddServiceBehaviors makes sure a ServiceMetadataBehavior exists and, for HTTP bindings, enables
 * GET retrieval at that same address.
 */
#region Using Directives

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using Framework.Common.ServiceModel.Bindings;
using Framework.Interfaces.Inventory;

#endregion

namespace Framework.Common.ServiceModel
{
    public class MexEndpointConfigurator : EndpointConfiguratorBase
    {
        #region Constants

        private const string MEX_SUFFIX = @"/MEX";
        
        #endregion Constants

        #region Fields

        private readonly HostedService _hostedService;

        private readonly MexServiceBinding _binding;

        #endregion Fields
        
        #region Constructors

        public MexEndpointConfigurator(HostedService hostedService)
        {
            if (hostedService == null)
            {
                throw new ArgumentNullException("hostedService");
            }

            _hostedService = hostedService;
            _binding = GetServiceBinding();

            if (_binding == null)
            {
                // Reached for None and WebHttpBinding, which have no MEX binding here.
                throw new InvalidOperationException(ServiceModelResources.EndpointConfiguration_MexNotCompatibleWithWebHttp);
            }
        }

        #endregion Constructors

        #region Methods

        public override string GetAddress()
        {
            // A new UriAssistant is built on each call. It throws for services whose HostingType
            // is WorkerService or whose path does not have exactly three segments.
            var uriAssistant = new UriAssistant(_hostedService);
            return uriAssistant.Uri + MEX_SUFFIX;
        }

        public override Binding GetBinding()
        {
            return _binding.GetBinding();
        }

        private MexServiceBinding GetServiceBinding()
        {
            // Enum.Parse is case-sensitive and throws for null or unknown names. A numeric string
            // such as "42" parses to an undefined value and lands in the default branch.
            var bindingType = (BindingType)Enum.Parse(typeof(BindingType), _hostedService.Binding);
            switch (bindingType)
            {
                case BindingType.None:
                    return null;
                case BindingType.BasicHttpBinding:
                    return new BasicHttpMexServiceBinding();                
                case BindingType.NetNamedPipeBinding:
                    return new NetNamedPipeMexServiceBinding();                
                case BindingType.WebHttpBinding:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(@"Unknown or invalid binding type: {0}", _hostedService.Binding));
            }
        }

        protected override void AddServiceBehaviors(ServiceHost serviceHost)
        {
            if (serviceHost == null)
            {
                throw new ArgumentNullException("serviceHost");
            }
            
            // An existing behavior is reused because a description's behavior collection holds
            // only one instance of each type.
            var behavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (behavior == null)
            {
                behavior = new ServiceMetadataBehavior();
                serviceHost.Description.Behaviors.Add(behavior);
            }
            
            if (_binding.IsHttp)
            {
                // Gotta use a Uri to validate the URL
                var address = new Uri(GetAddress());
                // Any other scheme leaves GET publishing disabled.
                if (address.Scheme == Uri.UriSchemeHttp)
                {
                    behavior.HttpGetEnabled = true;
                    behavior.HttpGetUrl = address;
                }
                else if (address.Scheme == Uri.UriSchemeHttps)
                {
                    behavior.HttpsGetEnabled = true;
                    behavior.HttpsGetUrl = address;
                }
            }
        }

        protected override void AddServiceEndpointBehaviors(ServiceEndpoint serviceEndpoint)
        {
        }

        #endregion Methods
    }
}
