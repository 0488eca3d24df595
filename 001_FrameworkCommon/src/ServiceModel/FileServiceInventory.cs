namespace Framework.Common.ServiceModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Web.Script.Serialization;
    using System.Xml.Linq;

    using Framework.Common.Exceptions;
    using Framework.Interfaces.Inventory;

    /// <summary>
    /// This is a file based implementation of the <see cref="IServiceInventory"/> interface.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class FileServiceInventory : IServiceInventory
    {
        #region Fields

        private readonly string _configurationFile;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileServiceInventory"/> class.
        /// </summary>
        /// <param name="configurationFile">
        /// The configuration file.
        /// </param>
        public FileServiceInventory(string configurationFile)
        {
            // The path is not checked here. A missing or unreadable file surfaces only when
            // GetServicesInSystem is called.
            _configurationFile = configurationFile;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Not currently supported for file based implementation.
        /// </summary>
        /// <param name="hostName">Not currently supported.</param>
        /// <param name="serverName">Not currently supported.</param>
        /// <param name="roles">Not currently supported.</param>
        /// <returns>Not currently supported.</returns>
        public int RegisterHost(string hostName, string serverName, string[] roles)
        {
            // Always returns 1 whatever the arguments, since the file inventory keeps no host
            // registry.
            return 1;
        }

        /// <summary>
        /// Gets all services from the file.
        /// </summary>
        /// <returns>
        /// A list of all services.
        /// </returns>
        public HostedService[] GetServicesInSystem()
        {
            try
            {
                var services = GetHostedServiceElements();
                // Each HostedService element's text is a JSON-serialized HostedService. Null
                // results are dropped, and any load or parse error is wrapped in a
                // ModuleException.
                return services?.Select(xe => Deserialize(xe.Value)).Where(h => h != null).ToArray();
            }
            catch (Exception ex)
            {
                var message = $"File-based service inventory could not load services: {ex.Message}";
                throw new ModuleException(message, ex);
            }
        }

        private IEnumerable<XElement> GetHostedServiceElements()
        {
            // The file is re-read on every call, so edits are picked up. Elements match at any
            // depth, in document order.
            return XDocument.Load(_configurationFile).Descendants("HostedService").ToArray();
        }

        /// <summary>
        /// Deserializes the specified value into a <see cref="HostedService"/>.
        /// </summary>
        /// <param name="serializedValue">The value to deserialize.</param>
        /// <returns>The HostedService.</returns>
        public static HostedService Deserialize(string serializedValue)
        {
            // Null maps to null in both directions, which lets the caller filter instead of
            // catching exceptions.
            if (serializedValue != null)
            {
                var serializer = new JavaScriptSerializer();
                return serializer.Deserialize(serializedValue, typeof(HostedService)) as HostedService;
            }

            return null;
        }

        /// <summary>
        /// Serializes the specified value.
        /// </summary>
        /// <param name="valueToSerialize">The value to serialize.</param>
        /// <returns>The serialized content</returns>
        public static string Serialize(HostedService valueToSerialize)
        {
            if (valueToSerialize != null)
            {
                var serializer = new JavaScriptSerializer();
                return serializer.Serialize(valueToSerialize);
            }

            return null;
        }

        #endregion
    }
}
