namespace Framework.Common.ServiceModel
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    using Framework.Interfaces.Faults;

    /// <summary>
    /// This class is a message inspector that can prevent Windows guests from accessing a service.
    /// </summary>
    public class WindowsGuestMessageInspector : IDispatchMessageInspector
    {
        #region Fields

        /// <summary>
        /// Null until the first request reads the setting; the value is then cached for the life of
        /// this inspector, and each endpoint gets its own inspector.
        /// </summary>
        private bool? _allowGuest;

        private readonly string _serviceIdentity;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsGuestMessageInspector"/> class.
        /// </summary>
        /// <param name="serviceIdentity">A description of the service.</param>
        public WindowsGuestMessageInspector(string serviceIdentity)
        {
            // Whitespace is rejected as well as null, though both raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(serviceIdentity))
            {
                throw new ArgumentNullException("serviceIdentity");
            }

            _serviceIdentity = serviceIdentity;
        }

        #endregion

        #region Properties

        private bool AllowGuest
        {
            get
            {
                if (!_allowGuest.HasValue)
                {
                    bool allowGuest;
                    // Guests are allowed only when the setting parses as true, as with "true" or
                    // "True"; a missing setting, "false", or text such as "yes" all give false.
                    _allowGuest = (bool.TryParse(ConfigurationManager.AppSettings["AllowGuest"], out allowGuest) && allowGuest);
                }

                return _allowGuest.Value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Raises a <see cref="FaultException"/> with a reason text rejecting the client connection if the client identity is a guest, and the AllowGuest configuration setting is false.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="instanceContext">
        /// The instance context.
        /// </param>
        /// <returns>
        /// The correlation state.
        /// </returns>
        /// <exception cref="FaultException">Thrown if the client identity is a guest, and the AllowGuest configuration setting is false.</exception>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // When AllowGuest is true, no identity check is made at all.
            if (!AllowGuest)
            {
                // A call with no security context or no Windows identity yields null, which is
                // rejected the same way as a guest.
                var windowsIdentity = ServiceSecurityContext.Current?.WindowsIdentity;
                if (windowsIdentity == null || windowsIdentity.IsGuest)
                {
                    // The name part is empty when there is no Windows identity.
                    var message = $"Unauthorized access to service {_serviceIdentity} by {windowsIdentity?.Name}.";
                    throw BusinessFault.CreateRequestNotAuthorizedException(message);
                }
            }

            return null;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="reply">The reply.</param>
        /// <param name="correlationState">The correlation state.</param>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        #endregion
    }
}
