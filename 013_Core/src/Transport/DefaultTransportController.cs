using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// A default transport controller for non-specific message types.  This just
    /// performs basic transport without any collection.
    /// </summary>
    /// <remarks>
    /// Controllers are not thread safe, the transport controller manager global
    /// lock should be held when calling controller methods.
    /// </remarks>
    public sealed class DefaultTransportController : TransportControllerBase<CloudAgentMessage>
    {
        /// <summary>
        /// Initializes a new `DefaultTransportController` instance targeting the specified
        /// transporter.
        /// </summary>
        /// <param name="transporter">The message transporter.</param>
        public DefaultTransportController(IMessageTransport transporter)
            : base(transporter) { }

        /// <summary>
        /// This instance is never registered by its "*" content type. The manager holds it
        /// separately and uses it for any content type that has no registered controller.
        /// </summary>
        public override string ContentType => "*";
        protected override bool IsCollectionSupported => false;
        /// <summary>
        /// Without collection there is never anything pending, so Flush has nothing held back to
        /// send here.
        /// </summary>
        public override bool IsCollectionPending => false;
        public override int CollectionSize => 0;
    }
}
