namespace Framework.Common.ServiceModel
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    using Framework.Interfaces.Faults;

    /// <summary>
    /// Adds local-only filters, inspectors and error-handlers to the dispatch run-time to restrict access to client requests from the local machine.
    /// </summary>
    public class LocalAccessEndpointBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        #region Fields

        /// <summary>
        /// Null until a behavior callback sees an endpoint with a ListenUri; it is used only in the
        /// rejection message.
        /// </summary>
        private string _serviceIdentity;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Called after a request has been accepted by WCF but before it's passed to the service.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="instanceContext">The instance context.</param>
        /// <returns>
        /// an inspector state (object)
        /// </returns>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // A null message or a client address that cannot be parsed counts as non-local, so
            // such requests are rejected.
            if (!LocalAddressFilter.IsLocalRequest(request))
            {
                var addressDetails = LocalAddressFilter.GetMessageAddressDetails(request);
                var message = $"Unauthorized access to service {_serviceIdentity} ({addressDetails}).";
                // The fault goes back to the client as a faulted message; the
                // UnauthorizedAccessErrorHandler added in ApplyDispatchBehavior logs it.
                throw BusinessFault.CreateRequestNotAuthorizedException(message);
            }

            // No correlation state is needed because BeforeSendReply does nothing.
            return null;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="reply">The reply.</param>
        /// <param name="correlationState">The inspector state.</param>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>
        /// Records the service identity from the endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint to inspect.</param>
        public void Validate(ServiceEndpoint endpoint)
        {
            // Every callback records the identity, because whichever one runs first sets it.
            UpdateServiceIdentity(endpoint);
        }

        /// <summary>
        /// Records the service identity from the endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="bindingParameters">The binding parameters</param>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            UpdateServiceIdentity(endpoint);
        }

        /// <summary>
        /// Adds inspectors and error handlers to the endpoint dispatcher.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="endpointDispatcher">The endpoint dispatcher</param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Recorded before the null check so the identity is captured even when no dispatcher
            // is supplied.
            UpdateServiceIdentity(endpoint);

            if (endpointDispatcher == null)
            {
                return;
            }

            // Add the inspector to throw an RequestNotAuthorizedFault exception for unauthorized requests, which 
            //  gets returned to the client as a faulted message.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);

            // Add an error handler to catch the RequestNotAuthorizedFault exception just thrown by the inspector, and Log it.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new UnauthorizedAccessErrorHandler());
        }

        /// <summary>
        /// Records the service identity from the endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="clientRuntime">The client run-time</param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            UpdateServiceIdentity(endpoint);
        }

        private void UpdateServiceIdentity(ServiceEndpoint endpoint)
        {
            // The first non-null value wins; later endpoints never overwrite it.
            if (_serviceIdentity != null)
            {
                return;
            }

            // Stays null when the endpoint or its ListenUri is null, which lets a later callback
            // set it.
            _serviceIdentity = endpoint?.ListenUri?.ToString();
        }

        #endregion
    }
}
