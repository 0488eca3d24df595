using System;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides a utility class for proxy addresses parsing and normalization.
    /// </summary>
    public class ProxyAddressParser
    {
        /// <summary>
        /// Default message to use for <see cref="UriFormatException"/> instances.
        /// </summary>
        private const string EXCEPTION_MESSAGE =
            "The proxy address does not have the correct format. Must be one of 'scheme://host:port' or 'host:port'.";

        /// <summary>
        /// Max port number - not sure why there is No API for this.
        /// </summary>
        private const int MAX_PORT_VALUE = 65535;

        /// <summary>
        /// Gets the proxy host this instance describes.
        /// </summary>
        public string Host { get; private set; }
        
        /// <summary>
        /// Gets the host posrt
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Provides the host:post value for this instance.
        /// </summary>
        public string Address => $"{Host}:{Port}";

        /// <summary>
        /// Creates a new instance of this <see cref="ProxyAddressParser"/> class using the specified <paramref name="host"/>
        /// and <paramref name="port"/>.
        /// </summary>
        /// <param name="host">
        /// Name proxy host to store.
        /// </param>
        /// <param name="port">
        /// Proxy <paramref name="port"/> value.
        /// </param>
        public ProxyAddressParser(string host, int port)
        {
            // Uri.CheckHostName returns Unknown for null or empty input, so those are rejected
            // here as well.
            if (Uri.CheckHostName(host) == UriHostNameType.Unknown) throw new UriFormatException(EXCEPTION_MESSAGE);
            // The valid range is 1 to 65535. Port 0 is rejected.
            if (port <= 0 || port > MAX_PORT_VALUE) throw new UriFormatException(EXCEPTION_MESSAGE);

            Host = host;
            Port = port;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ProxyAddressParser"/> class using the specified string
        /// <paramref name="address"/>.
        /// </summary>
        /// <param name="address">
        /// Full or partial string of the address to store (in the format 'http://host:port' or 'host:port').
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings")]
        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads")]
        public ProxyAddressParser(string address)
        {
            // A 'host:port' string can parse with the host taken as the scheme and the port as the
            // path. Parse handles that shape. An address without a port gets the scheme's default
            // port.
            var builder = new UriBuilder(address);
            Parse(builder.Uri);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ProxyAddressParser"/> class using the specified address
        /// <paramref name="address"/>.
        /// </summary>
        /// <param name="address">
        /// URI of the address to store.
        /// </param>
        public ProxyAddressParser(Uri address)
        {
            Parse(address);
        }

        /// <summary>
        /// Parses and validates the specified URI <paramref name="proxyUri"/> and stores correctly formatted components.
        /// </summary>
        /// <param name="proxyUri">
        /// URI to process.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="proxyUri"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="UriFormatException">
        /// The <paramref name="proxyUri"/> has only a local path and does not resolve to a valid port and/or host combination.
        /// -OR-
        /// The <paramref name="proxyUri"/> does not resolve to a valid host and/or port.
        /// </exception>
        private void Parse(Uri proxyUri)
        {
            if (proxyUri == null) throw new ArgumentNullException(nameof(proxyUri));

            // Uri.Port is -1 when the scheme has no known default and no port was given. For
            // example, "proxy:8080" has Scheme "proxy", LocalPath "8080", an empty Host and Port
            // -1. It becomes Host "proxy", Port 8080, lowercased because Uri.Scheme is lowercase.
            if (string.IsNullOrWhiteSpace(proxyUri.Host) && proxyUri.Port <= 0)
            {
                // url has no host and no port, maybe the scheme has the host and the path has the port?
                if (int.TryParse(proxyUri.LocalPath, out int port) == false)
                {
                    throw new UriFormatException(EXCEPTION_MESSAGE);
                }

                Host = proxyUri.Scheme;
                Port = port;
            }
            else
            {
                Host = proxyUri.Host;
                Port = proxyUri.Port;
            }

            // Shared check for both branches. It also rejects ports outside 1 to 65535 from the
            // fallback parse.
            if (string.IsNullOrWhiteSpace(Host) == true || Port <= 0 || Port > MAX_PORT_VALUE)
            {
                throw new UriFormatException(EXCEPTION_MESSAGE);
            }
        }
    }
}
