/*
 * Tracks the processing of one data message. It holds the message id and its DataMessage body,
 * records how processing ended, and reports its age. The first call to Completed, Failed or Retry
 * fixes State; later calls leave State unchanged, though Failed and Retry still overwrite the
 * reason and exception fields. TryCreate checks the body type before constructing, so it returns
 * false instead of throwing.
 */
using System;
using System.Messaging;

namespace ValreNex.Messaging
{
    public class ProcessingContext : IProcessingContext
    {
        private readonly DateTime _createTime;
        private bool _finishedWithMessage;

        public ProcessingContext(Message message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            _createTime = DateTime.UtcNow;
            MessageId = message.Id;
            // The as cast yields null for any other body type, which the next check turns into an
            // ArgumentException.
            Data = message.Body as DataMessage;
            if (Data == null)
                throw new ArgumentException("Message does not have a compatible body type.", nameof(message));
        }

        public ProcessingContext(IProcessingContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // Subtracting the source's age keeps Age continuous: a context 5 seconds old copied
            // now reports about 5 seconds, not zero. State, reason and exception are not copied.
            _createTime = DateTime.UtcNow - context.Age;
            Data = context.Data;
            MessageId = context.MessageId;
        }

        public string MessageId { get; }

        public DataMessage Data { get; }

        public ProcessingState State { get; private set; }

        public void Completed()
        {
            FinishedProcessing(ProcessingState.Complete);
        }

        public void Failed(string reason, Exception exception)
        {
            FailureReason = reason;
            ContextException = exception;
            FinishedProcessing(ProcessingState.Failed);
        }

        public void Retry()
        {
            Retry(null);
        }

        public void Retry(Exception exception)
        {
            ContextException = exception;
            FinishedProcessing(ProcessingState.Retry);
        }

        public Exception ContextException { get; private set; }

        public string FailureReason { get; private set; }

        private void FinishedProcessing(ProcessingState state)
        {
            // Guards the first-outcome-wins rule: for example, Completed followed by Failed leaves
            // State at Complete.
            if (_finishedWithMessage)
                return;

            _finishedWithMessage = true;
            State = state;
        }

        public TimeSpan Age => DateTime.UtcNow - _createTime;

        public static bool TryCreate(Message message, out IProcessingContext context)
        {
            context = null;
            if (message?.Body is DataMessage)
            {
                context = new ProcessingContext(message);
                return true;
            }
            return false;
        }
    }
}
