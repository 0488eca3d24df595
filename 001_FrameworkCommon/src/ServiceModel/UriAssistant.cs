#region Using Directives

using System;
using System.Linq;
using System.ServiceModel;

using Framework.Common.Exceptions;
using Framework.Interfaces.Inventory;

#endregion Using Directives

namespace Framework.Common.ServiceModel
{
    public class UriAssistant
    {
        #region Fields

        private const string STANDARD_ENDPOINT_PATH_FORMAT = @"{0}/{1}";
        private const string URI_DELIMETER = @"/";
        /// <summary>
        /// Path must split into exactly ServiceHost, Category and Contract.
        /// </summary>
        private const int EXPECTED_URI_PATH_FRAGMENTS = 3;
        
        private readonly Uri _Uri;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="UriAssistant"/> class.
        /// </summary>
        public UriAssistant(Uri uri)
        {
            ValidateUri(uri);
            _Uri = uri;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="UriAssistant"/> class.
        /// </summary>
        public UriAssistant(HostedService service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(@"service");
            }

            // Worker services have no endpoint URI.
            if (service.HostingType == @"WorkerService")
            {
                throw new ArgumentException(@"Cannot generate Uri for Worker Service");
            }
           
            // A binding name that does not parse gives an empty scheme.
            var scheme = BindingNameToScheme(service.Binding);
            // EndpointName already holds "Category/Contract", so "Host" plus
            // "Orders/IOrderService" yields "Host/Orders/IOrderService".
            var path = GetServiceUriPath(service);
            // Port -1 tells UriBuilder to omit the port; net.pipe addresses carry none.
            var port = scheme == Uri.UriSchemeNetPipe
                ? -1
                : service.Port;
            
            var serverNameBuilder = new UriBuilder(scheme, service.ServerName, port, path);
            var serviceUri = serverNameBuilder.Uri;
            // The built URI is checked too, so an EndpointName without a Category/Contract pair
            // throws ModuleException here.
            ValidateUri(serviceUri);

            _Uri = serviceUri;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <value>
        /// The server.
        /// </value>
        public string Server
        {
            get
            {
                return _Uri.Host;
            }
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port
        {
            get
            {
                return _Uri.Port;
            }
        }

        /// <summary>
        /// Gets the scheme.
        /// </summary>
        /// <value>
        /// The scheme.
        /// </value>
        public string Scheme
        {
            get
            {
                return _Uri.Scheme;
            }
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public string Category
        {
            get
            {
                // Indexes follow the ServiceHost/Category/Contract layout enforced by ValidateUri.
                var indexOfCategory = 1;
                var parts = UriToPathFragments(_Uri);
                return parts[indexOfCategory];
            }
        }

        /// <summary>
        /// Gets the contract.
        /// </summary>
        /// <value>
        /// The contract.
        /// </value>
        public string Contract
        {
            get
            {
                var indexOfContract = 2;
                var parts = UriToPathFragments(_Uri);
                return parts[indexOfContract];
            }
        }

        /// <summary>
        /// Gets the name of the endpoint.
        /// </summary>
        /// <value>
        /// The name of the endpoint.
        /// </value>
        public string EndpointName
        {
            get
            {
                return string.Join(URI_DELIMETER, Category, Contract);
            }
        }

        /// <summary>
        /// Gets the service host.
        /// </summary>
        /// <value>
        /// The service host.
        /// </value>
        public string ServiceHost
        {
            get
            {
                var indexOfServiceHost = 0;
                var parts = UriToPathFragments(_Uri);
                return parts[indexOfServiceHost];
            }
        }

        /// <summary>
        /// Gets the type of the binding.
        /// </summary>
        /// <value>
        /// The type of the binding.
        /// </value>
        public BindingType BindingType
        {
            get
            {
                return SchemeToBindingType(Scheme);
            }
        }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri
        {
            get
            {
                return _Uri;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts this instance to a <see cref="HostedService" />.
        /// </summary>
        public HostedService ToHostedService()
        {
            // WebHttp URIs come back as BasicHttpBinding because both use http; a URI without a
            // port, such as net.pipe, gets Port 0.
            return new HostedService
            {
                ServerName = Server,
                ServiceHostName = ServiceHost,
                EndpointName = EndpointName,
                Binding = SchemeToBindingName(Scheme),
                Port = ConvertPortToUInt16(Port)  
            };
        }

        /// <summary>
        /// Validates the URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <exception cref="ModuleException"></exception>
        public static bool ValidateUri(Uri uri)
        {
            var fragments = UriToPathFragments(uri);

            // Exactly three segments: "/Host/Orders" and "/Host/Orders/IOrderService/x" both throw
            // ModuleException.
            if (fragments.Length != EXPECTED_URI_PATH_FRAGMENTS || fragments.Count(string.IsNullOrEmpty) > 0)
            {
                throw new ModuleException(string.Format(ServiceModelResources.UriAssistant_UriDidNotMatchExpectedFormat_1, uri));
            }

            return true;
        }

        /// <summary>
        /// Converts a binding name into a scheme.
        /// </summary>
        /// <param name="binding">The binding.</param>
        public static string BindingNameToScheme(string binding)
        {
            BindingType bindingType;
            // Matching is case-insensitive, so "basichttpbinding" is accepted.
            if (!Enum.TryParse(binding, true, out bindingType))
            {
                return string.Empty;
            }

            switch (bindingType)
            {
                case BindingType.BasicHttpBinding:
                case BindingType.WebHttpBinding:
                    return Uri.UriSchemeHttp;
                case BindingType.NetNamedPipeBinding:
                    return Uri.UriSchemeNetPipe;
            }

            // Any other parsed value, such as None, has no scheme.
            return string.Empty;
        }        

        /// <summary>
        /// Converts a scheme into a binding name
        /// </summary>
        public static string SchemeToBindingName(string scheme)
        {
            return SchemeToBindingType(scheme).ToString();
        }


        /// <summary>
        /// Converts a scheme into a binding type
        /// </summary>
        public static BindingType SchemeToBindingType(string scheme)
        {
            var bindingType = BindingType.None;
            // Uri.Scheme is always lowercase, so the ordinal comparison matches; https and other
            // schemes map to None.
            if (scheme == Uri.UriSchemeHttp)
            {
                bindingType = BindingType.BasicHttpBinding;
            }
            else if (scheme == Uri.UriSchemeNetPipe)
            {
                bindingType = BindingType.NetNamedPipeBinding;
            }
            return bindingType;
        }

        /// <summary>
        /// Converts the port value from Uri to UInt16.
        /// </summary>
        public static ushort ConvertPortToUInt16(int port)
        {
            try
            {
                // The port defaults to -1 if it is not provided
                if (port == -1)
                {
                    return 0;
                }
                
                return Convert.ToUInt16(port);
            }
            catch (OverflowException o)
            {
                var message = string.Format(ServiceModelResources.UriAssistant_InvalidPort_1, port);
                throw new OverflowException(message, o);
            }
        }

        /// <summary>
        /// Converts a HostedService into a Path string
        /// </summary>
        /// <param name="service">HostedService to convert</param>
        /// <returns>Path string</returns>
        private static string GetServiceUriPath(HostedService service)
        {
            return string.Format(STANDARD_ENDPOINT_PATH_FORMAT, service.ServiceHostName, service.EndpointName);
        }

        /// <summary>
        /// Converts a Uri into an array of path strings
        /// </summary>
        /// <param name="uri">The Uri to convert</param>
        /// <returns>The path strings from the Uri</returns>
        private static string[] UriToPathFragments(Uri uri)
        {
            // Empty entries are dropped, so "/Host//Orders/IOrderService/" still gives three
            // segments. A query string stays on the last segment, e.g. "IOrderService?wsdl".
            return uri.PathAndQuery.Split(new[] { URI_DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion Methods
    }
}
