namespace Framework.Common.ServiceModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.ServiceModel.Channels;

    /// <summary>
    /// This class provides a filter for determining whether a client request originates on the local machine.
    /// </summary>
    public static class LocalAddressFilter
    {
        /// <summary>
        /// Tests whether the <paramref name="message"/> is from the local machine.
        /// </summary>
        /// <param name="message">The message to test</param>
        /// <returns><c>True</c> if the message is from the local machine<br /><c>False</c> otherwise</returns>
        public static bool IsLocalRequest(Message message)
        {
            // A null message is treated as not local.
            if (message == null)
            {
                return false;
            }

            var clientAddress = GetClientAddress(message);
            return IsLocalAddress(clientAddress);
        }

        /// <summary>
        /// Tests whether the <paramref name="clientAddress"/> is from the local machine.
        /// </summary>
        /// <param name="clientAddress">The client address</param>
        /// <returns><c>True</c>If the <paramref name="clientAddress"/> is the local address.<br /><c>False</c>Otherwise.</returns>
        public static bool IsLocalAddress(IPAddress clientAddress)
        {
            if (clientAddress == null)
            {
                return false;
            }

            // Read on every call, so address changes on the machine are seen, at the cost of
            // enumerating the interfaces for each request.
            var local = ReadLocalAddresses();
            // Exact IPAddress equality (same family and bytes); there is no subnet or range
            // matching.
            return local.Any(clientAddress.Equals);
        }

        private static IList<IPAddress> ReadLocalAddresses()
        {
            // Takes the unicast addresses of every interface, whatever its operational status.
            return NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address).ToList();
        }

        /// <summary>
        /// Gets the IP address from the <paramref name="message"/>.
        /// </summary>
        /// <param name="message">The <paramref name="message"/> whose IP <see cref="IPAddress"/> is required.</param>
        /// <returns>
        /// The IP address from the <paramref name="message"/>; <c>null</c> if the <paramref name="message"/> was not from the client.
        /// </returns>
        public static IPAddress GetClientAddress(Message message)
        {
            // Null when the message is null, has no remote endpoint property, or its address does
            // not parse.
            IPAddress clientAddress = null;
            if (message != null)
            {
                var remoteEndpointMessageProperty = message.Properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                if (remoteEndpointMessageProperty != null && !IPAddress.TryParse(remoteEndpointMessageProperty.Address, out clientAddress))
                {
                    clientAddress = null;
                }
            }

            return clientAddress;
        }

        /// <summary>
        /// Gets address information about a message in a formatted string. Intended for debugging.
        /// </summary>
        /// <param name="message">The message to interrogate</param>
        /// <returns>A formatted string containing the address information</returns>
        public static string GetMessageAddressDetails(Message message)
        {
            // Returns one of three fixed texts or "Address: " followed by the raw address string,
            // so it never returns null.
            var msgAddrInfo = "Message is null.";
            if (message != null)
            {
                var remoteEndpointMessageProperty = message.Properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                if (remoteEndpointMessageProperty == null)
                {
                    return "Message has no endpoint information.";
                }

                var clientAddress = remoteEndpointMessageProperty.Address;
                // A whitespace-only address is reported the same way as a missing one.
                msgAddrInfo = string.IsNullOrWhiteSpace(clientAddress) ? "Endpoint has no address information." : $"Address: {clientAddress}";
            }

            return msgAddrInfo;
        }
    }
}
