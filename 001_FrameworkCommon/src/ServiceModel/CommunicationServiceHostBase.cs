namespace Framework.Common.ServiceModel
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Abstract base class for communication service host implementations.
    /// </summary>
    public abstract class CommunicationServiceHostBase : IDisposable
    {
        #region Events

        /// <summary>
        /// Occurs when the communication state of the service host changes.
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        /// Raises the <see cref="E:StateChanged"/> event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        protected void OnWcfServiceHostStateChanged(object sender, EventArgs e)
        {
            if (StateChanged != null)
            {
                // Subscribers always receive this host as sender, whatever object is passed in as
                // the sender argument.
                StateChanged(this, e);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying state of the communication-oriented object.
        /// </summary>
        public abstract System.ServiceModel.CommunicationState CommunicationState { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the service.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stops the service.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Stop")]
        public abstract void Stop();

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes the service host and all resources it's using.
        /// </summary>
        public void Dispose()
        {
            // Passing true tells the override that the call comes from Dispose rather than a
            // finalizer, so managed resources may be released.
            Dispose(true);

            // No finalizer defined - this call may no longer be required.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the service host and all resources it's using.
        /// </summary>
        /// <param name="disposing">
        /// <c>True</c> if service host is being disposed; <c>False</c> if service host is being finalized.
        /// </param>
        protected abstract void Dispose(bool disposing);
        #endregion

        #region endpoints and href

        /// <summary>
        /// Gets the service address.
        /// </summary>
        public string ServiceAddress { get; protected set; }

        /// <summary>
        /// Gets the metadata address.
        /// </summary>
        public string MetadataAddress { get; protected set; }
        #endregion
    }
}
