namespace Framework.Common.ServiceModel
{
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// This class determines whether a windows guest is blocked from a service connection.
    /// </summary>
    public class WindowsGuestEndpointBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="endpoint">The endpoint to inspect.</param>
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="bindingParameters">The binding parameters</param>
        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adds inspectors and error handlers to the endpoint dispatcher.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="endpointDispatcher">The endpoint dispatcher</param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Without a dispatcher there is nothing to attach to, so no guest check is installed.
            if (endpointDispatcher == null)
            {
                return;
            }

            // A null endpoint gives a null identity, which the inspector constructor rejects with
            // ArgumentNullException.
            var serviceIdentity = endpoint?.ListenUri.ToString();

            // Add the inspector to throw an RequestNotAuthorizedFault exception for blocked Windows guests, which gets returned to the client as a faulted message.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new WindowsGuestMessageInspector(serviceIdentity));

            // Add an error handler to catch the RequestNotAuthorizedFault exception just thrown by the inspector, and Log it.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new UnauthorizedAccessErrorHandler());
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="clientRuntime">The client run-time</param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }
    }
}
