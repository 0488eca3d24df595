namespace ValreNex.Messaging
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Messaging;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base class for objects passed as message bodies in the ValreNex Message Bus.
    /// </summary>
    /// <remarks>
    /// <p>
    /// The body of a message processed by the ValreNex Message Bus can be any serializable 
    /// .NET object. However, when such messages are processed by the common queue-handling classes
    /// provided in this library, the body must be a class that derives from <see cref="MessageBody"/>.
    /// </p>
    /// <p>
    /// Methods that directly process messages and have exposed body types that are declared as <see cref="System.Object"/>,
    /// and the body type must be a <see cref="MessageBody"/> instance.
    /// </p>
    /// <p>
    /// Payload and Extension are properties that are defined in this class rather instead of in derived classes so that
    /// the queue-handling machinery can work generically while still allowing application classes to define substantially
    /// different message bodies.
    /// </p>
    /// </remarks>
    [Serializable]
    public abstract class MessageBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBody"/> class.
        /// </summary>
        protected MessageBody()
        {
            // Set once, in UTC, by the constructor; formatter deserialization restores the stored
            // value rather than running this constructor.
            CreationTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBody"/> class.
        /// </summary>
        /// <param name="sender">Specifies the message sender.</param>
        protected MessageBody(QueueIdentity sender) : this()
        {
            Sender = sender;
        }

        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        public QueueIdentity Sender { get; }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        public DateTime CreationTime { get; }

        /// <summary>
        /// Gets or sets the application-specific identifier of a message.
        /// </summary>
        /// <value>
        /// The application specific identifier.
        /// </value>
        public int AppSpecificId { get; set; } = -1;

        /// <summary>
        /// Gets or sets the payload. The payload specifies coherent information that is needed by the message receiver.
        /// </summary>
        /// <value>
        /// The payload.
        /// </value>
        public object Payload { get; set; }

        /// <summary>
        /// Gets or sets the extension. An extension specifies optional or additional objects that are related to the
        /// Payload that may be needed by the message receiver.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public object Extension { get; set; }

        /// <summary>
        /// Gets or sets the MSMQ message priority to use when enqueueing a message with this body.
        /// </summary>
        /// <value>
        /// The MSMQ message priority.
        /// </value>
        public Priority Priority { get; set; } = Priority.Normal;

        public abstract string MessageLabel { get; }

        protected abstract string GetIndicator();

        /// <summary>
        /// Internal access to the indicator that each derived body supplies.
        /// </summary>
        internal string Indicator => GetIndicator();
    } // MessageBody

    /// <summary>
    /// A message that includes data operation requests in the ValreNex message bus.
    /// </summary>
    /// <seealso cref="MessageBody" />
    [Serializable]
    public class DataMessage : MessageBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataMessage"/> class.
        /// </summary>
        public DataMessage() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataMessage"/> class.
        /// </summary>
        /// <param name="sender">Specifies the message sender.</param>
        /// <param name="operation">The operation being performed with data.</param>
        public DataMessage(QueueIdentity sender, OperationType operation) : base(sender)
        {
            Operation = operation;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this message is allowed to pass through a message filter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if filtered; otherwise, <c>false</c>.
        /// </value>
        public bool Filtered { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the database operation represented by this message.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public OperationType Operation { get; set; }

        protected string GetToStringBase()
        {
            var text = String.Format(CultureInfo.CurrentCulture, "Filtered [{0}] Retry [{1}]", Filtered, RetryCount);
            return text;
        }

        public override string MessageLabel
        {
            get
            {
                // The first three letters of the operation name in upper case, e.g. an operation
                // named Update gives "UPD". The name must be at least three characters long, or
                // Substring throws.
                string name = Operation.ToString().Substring(0, 3).ToUpper(CultureInfo.InvariantCulture);
                string s = $"{name}";
                return s;
            }
        }

        protected override string GetIndicator()
        {
            // The first letter of the operation name, e.g. "U" for an operation named Update.
            string ind = Operation.ToString().Substring(0, 1).ToUpper(CultureInfo.InvariantCulture);
            return ind;
        }

        public override string ToString()
        {
            string bulk = GetToStringBase();
            string text = string.Format(CultureInfo.CurrentCulture, "DataMessage: Operation [{0}]; {1}", Operation, bulk);
            return text;
        }

    } // DataMessage

    /// <summary>
    /// A message that request the processing of the ValreNex message bus. 
    /// </summary>
    /// <seealso cref="MessageBody" />
    [Serializable]
    public class ControlMessage : MessageBody
    {
        public ControlMessage() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlMessage"/> class.
        /// </summary>
        /// <param name="sender">The sending process.</param>
        /// <param name="recipient">The receiving process, if applicable.</param>
        /// <param name="action">The control action being requested.</param>
        public ControlMessage(QueueIdentity sender, QueueIdentity recipient, ControlAction action) : base(sender)
        {
            Recipient = recipient;
            Action = action;
        }

        /// <summary>
        /// Gets or sets the recipient. If not null or empty indicates a process-targeted message and
        /// the message should only be processed by the recipient identified by the value of this property.
        /// </summary>
        /// <value>
        /// The recipient. If null or empty, indicates the message is sent from one process to all interested parties.
        /// </value>
        public QueueIdentity Recipient { get; set; }

        /// <summary>
        /// Gets or sets the action being requested by a sender.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public ControlAction Action { get; set; }

        public ControlMessage GetResponse()
        {
            // Sender and recipient are swapped and the action kept. Payload, Extension, Priority
            // and AppSpecificId are not copied, and CreationTime is the time of the response.
            var response = new ControlMessage(Recipient, Sender, Action);
            return response;
        }

        public override string MessageLabel
        {
            get
            {
                // Falls back to "<unknown>" when the body has no sender.
                string requestor = Sender != null ? Sender.Identity : "<unknown>";
                string s = $"{Action} from {requestor}";

                return s;
            }
        }

        protected override string GetIndicator()
        {
            return "C";
        }

        public override string ToString()
        {
            string extType = Extension?.GetType().ToString() ?? "<none>";
            string sender = Sender?.Identity ?? "<none>";
            string recipient = Recipient?.Identity ?? "<none>";
            var text = string.Format(CultureInfo.CurrentCulture, "ControlMessage: Action [{0}]; Sender [{1}]; Recipient [{2}]; Ext/Data: [{3}]",
                Action.ToString(), sender, recipient, extType);
            return text;
        }

    } // ControlMessage

    /// <summary>
    /// Tells the router's clients that a messenger's throttle turned on or off.
    /// </summary>
    [Serializable]
    public class ThrottleControlMessage : ControlMessage
    {
        /// <summary>
        /// The router is both sender and recipient, with no control action.
        /// </summary>
        public ThrottleControlMessage(QueueIdentity router, bool throttleActive) : base(router, router, ControlAction.None)
        {
            ThrottleActive = throttleActive;
        }

        public bool ThrottleActive { get; }

        public override string ToString()
        {
            return base.ToString() + $"; Throttle active [{ThrottleActive}]";
        }
    }

    /// <summary>
    /// Exception representing a failure to write to a message queue.
    /// </summary>
    [Serializable]
    public class MessageWriteException : PmMessagingException
    {
        public MessageWriteException() { }
        public MessageWriteException(string message) : base(message) { }

        public MessageWriteException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Used only when the argument is typed MessageQueueException at compile time; through the
        /// Exception overload ErrorCode stays null and both flags stay false.
        /// </summary>
        public MessageWriteException(string message, MessageQueueException inner) : base(message, inner)
        {
            // With no inner exception ErrorCode stays null and both flags stay false.
            if (inner == null)
            {
                return;
            }

            ErrorCode = inner.MessageQueueErrorCode.ToString();
            // Deleted, unavailable and missing queues all count as the queue not being available;
            // other codes set neither flag.
            switch (inner.MessageQueueErrorCode)
            {
                case MessageQueueErrorCode.QueueDeleted:
                case MessageQueueErrorCode.QueueNotAvailable:
                case MessageQueueErrorCode.QueueNotFound:
                    this.QueueNotAvailable = true;
                    break;

                case MessageQueueErrorCode.InsufficientResources:
                    this.InsufficientResources = true;
                    break;

                default:
                    break;
            }
        }

        protected MessageWriteException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                return;
            }

            // Reads the entries written by GetObjectData; the names must match on both sides.
            ErrorCode = info.GetString(nameof(ErrorCode));
            QueueNotAvailable = info.GetBoolean(nameof(QueueNotAvailable));
            InsufficientResources = info.GetBoolean(nameof(InsufficientResources));
        }

        public string ErrorCode { get; }

        public bool QueueNotAvailable { get; set; }

        public bool InsufficientResources { get; set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue(nameof(ErrorCode), ErrorCode);
                info.AddValue(nameof(QueueNotAvailable), QueueNotAvailable);
                info.AddValue(nameof(InsufficientResources), InsufficientResources);
            }

            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Exception representing a failure to process a MessageBody.
    /// </summary>
    [Serializable]
    public class MessageBodyProcessingException : PmMessagingException
    {
        public MessageBodyProcessingException() { }

        public MessageBodyProcessingException(string message) : base(message) { }

        public MessageBodyProcessingException(string message, Exception inner) : base(message, inner) { }

        protected MessageBodyProcessingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Retry = info.GetBoolean(nameof(Retry));
        }

        /// <summary>
        /// Indicates a transient error condition based on analysis of the underlying exception;
        /// true indicates the same data operation may succeed if tried again after a short period.
        /// </summary>
        public bool Retry { get; set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue(nameof(Retry), Retry);
            }

            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Exception representing a failure to initialize a processing component.
    /// </summary>
    [Serializable]
    public class MessagingInitializationException : PmMessagingException
    {
        public MessagingInitializationException() { }
        public MessagingInitializationException(string message) : base(message) { }

        public MessagingInitializationException(string message, Exception inner) : base(message, inner) { }

        protected MessagingInitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    } // MessagingInitializationException

    /// <summary>
    /// Exception base class for ValreNex messaging.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Pm")]
    public class PmMessagingException : Exception
    {
        public PmMessagingException() { }

        public PmMessagingException(string message) : base(message) { }

        public PmMessagingException(string message, Exception inner) : base(message, inner) { }

        protected PmMessagingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // MessageBody is serialized along with the exception, so a Payload or Extension that
            // cannot be serialized makes serializing the exception fail.
            this.MessageBody = (MessageBody)info.GetValue(nameof(MessageBody), typeof(MessageBody));
        }

        public override string Message
        {
            get
            {
                // The error code is added only when the inner exception is an MSMQ one, e.g.
                // "Write failed; ErrorCode: [QueueNotFound]; Body: DataMessage: ...".
                string code = MessageQueueException == null ? string.Empty : $"; ErrorCode: [{ErrorCodeDescription}]";
                string body = MessageBody == null ? string.Empty : $"; Body: {MessageBody}";

                return $"{base.Message}{code}{body}";
            }
        }

        public MessageQueueErrorCode MessageQueueErrorCode
        {
            get
            {
                // Generic is also what a non-MSMQ inner exception reports, so this value alone
                // cannot tell the two apart.
                MessageQueueErrorCode result = MessageQueueErrorCode.Generic;
                if (this.MessageQueueException != null)
                {
                    result = this.MessageQueueException.MessageQueueErrorCode;
                }

                return result;
            }
        }

        protected string ErrorCodeDescription
        {
            get
            {
                string description = "Non-MSMQ";
                if (this.MessageQueueException != null)
                {
                    description = this.MessageQueueErrorCode.ToString();
                }

                return description;
            }
        }

        /// <summary>
        /// Only the direct inner exception is looked at; an MSMQ exception nested deeper is not
        /// found.
        /// </summary>
        protected MessageQueueException MessageQueueException => InnerException as MessageQueueException;

        public MessageBody MessageBody { get; protected set; }

        public void SetMessageBody(object messageBody)
        {
            // A value that is not a MessageBody becomes null and is ignored.
            SetMessageBody(messageBody as MessageBody);
        }

        public void SetMessageBody(MessageBody messageBody)
        {
            // The first body set wins; later calls and null bodies are ignored.
            if (this.MessageBody != null || messageBody == null)
            {
                return;
            }

            this.MessageBody = messageBody;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue(nameof(MessageBody), this.MessageBody);
            }

            base.GetObjectData(info, context);
        }
    }
}
