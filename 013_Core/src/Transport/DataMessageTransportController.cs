using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// A base implementation for data message transport controllers - each of which can
    /// share the current instance's "sequence group" assignment as all data content
    /// from an instance is related to the same sender.
    /// </summary>
    /// <typeparam name="T">The type of the supported message.</typeparam>
    public abstract class DataMessageTransportController<T>: TransportControllerBase<T>
        where T: CloudDataMessageBase
    {
        /// <summary>
        /// One sequence set per controller instance, generated once at construction.
        /// </summary>
        private readonly string _sequenceGroup;
        private int _lastSequenceValue;

        /// <summary>
        /// Initializes a new `DataMessageTransportController` instance targeting the specified
        /// transporter.
        /// </summary>
        /// <param name="transporter">The message transporter.</param>
        protected DataMessageTransportController(IMessageTransport transporter)
            : base(transporter)
        {
            _sequenceGroup = TransportSettings.GenerateDataMessageSequenceSet();
            _lastSequenceValue = 0;
        }

        /// <summary>
        /// Sends the supplied message using the transport after assigning any
        /// generated sequence information.
        /// </summary>
        /// <param name="message">The message to send.</param>
        protected override void SendMessage(T message)
        {
            message.SequenceSet = _sequenceGroup;
            // Pre-increment, so messages are numbered 1, 2, 3 within the set. Subclasses that call
            // base.SendMessage get a number for each message they actually pass on.
            message.Sequence = ++_lastSequenceValue;

            base.SendMessage(message);
        }

        /// <summary>
        /// Indicates if data messages are not collected.
        /// </summary>
        public override bool IsCollectionPending => false;

        /// <summary>
        /// Indicates the collection size as zero as telemetry is never collected.
        /// </summary>
        public override int CollectionSize => 0;
    }
}
