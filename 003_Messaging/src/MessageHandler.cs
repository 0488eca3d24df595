namespace ValreNex.Messaging
{
    /// <summary>
    /// Sets up a monitor for one of the queues associated with a specified <see cref="MessageHandler"/>
    /// </summary>
    public class MessageHandler : MessageHandlerBase
    {
        /// <summary>
        /// Created once in the constructor and owned by this handler.
        /// </summary>
        private readonly MessageQueuePeekReader _dataQueueReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHandler"/> class.
        /// </summary>
        /// <param name="identity">Specifies the <see cref="QueueIdentity"/> used to generate a queue display name display the data queue reader properties.</param>
        public MessageHandler(QueueIdentity identity) : base(identity)
        {
            // Setup the reader for the data queue
            _dataQueueReader = new MessageQueuePeekReader(identity, QueueType.Data, HandleDataQueueMessage) { ReadingNextMessage = ApplyListenThrottle };
        }

        protected override void StartDataQueue()
        {
            _dataQueueReader.Start();
        }

        protected override void StopDataQueue()
        {
            _dataQueueReader.Stop();
        }

        protected override void RetryMessage(System.Messaging.Message message)
        {
            // A retried message takes the same path as one read from the data queue, so parsing,
            // processing and outcome handling stay identical.
            HandleDataQueueMessage(message);
        }

        /// <summary>
        /// This handler is called when an item is placed in the data queue. Calls the associated data processor to
        /// perform and needed operations.
        /// </summary>
        /// <param name="message">An MSMQ message.</param>
        protected void HandleDataQueueMessage(System.Messaging.Message message)
        {
            // A message that yields no processing context is only logged; it is neither processed
            // nor passed to UpdateFinishedProcessingContext.
            if (ProcessingContext.TryCreate(message, out IProcessingContext context))
            {
                // Process message: message processing failures are managed by the queue listener.
                DataProcessor.Process(context);

                // Manage outcome: message is removed, or updated to be retried later, by the queue listener.
                UpdateFinishedProcessingContext(context);
            }
            else
            {
                Logger.WriteInformation(LogTarget, "Received an unexpected message type. The message will not be processed.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reader is disposed only on an explicit Dispose call, before the base class
                // disposes its own resources.
                _dataQueueReader.Dispose();
            }

            base.Dispose(disposing);
        }

    } // MessageHandler
}
