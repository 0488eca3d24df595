/*
 * Processes one data message per call. The message first passes an optional filter. If it passes,
 * it goes through a ProcessingContextWrapper to a caller-supplied action. If it does not pass, the
 * context is marked completed without running the action. A context left in the Failed state is
 * logged as an error.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    public class DataMessageProcessor : IDataMessageProcessor
    {
        private readonly ProcessingContextWrapper _processingContextWrapper;
        private readonly Action<DataMessage> _dataMessageAction;

        private string LogTarget => GetType().Name;

        public IDataMessageFilter Filter { get; set; }

        public DataMessageProcessor(Action<IProcessingContext> contextAction)
        {
            if (contextAction == null)
                throw new ArgumentNullException(nameof(contextAction));

            _processingContextWrapper = new ProcessingContextWrapper(contextAction);
        }

        public DataMessageProcessor(Action<DataMessage> dataMessageAction)
        {
            if (dataMessageAction == null)
                throw new ArgumentNullException(nameof(dataMessageAction));

            _dataMessageAction = dataMessageAction;
            // Adapts the message-only action to a context action: the wrapper is given
            // ContextActionForDataMessages, which runs the action and then marks the context
            // completed.
            _processingContextWrapper = new ProcessingContextWrapper(ContextActionForDataMessages);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Process(IProcessingContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            DataMessage message = context.Data;

            MessageHelper.QueueDebug(message.Indicator);

            bool filter = CheckFilter(message);
            if (filter)
            {
                _processingContextWrapper.Process(context);
            }
            else
            {
                context.Completed();
            }

            // Checked after either branch, so only a context whose state is Failed at this point
            // is logged.
            if (context.State == ProcessingState.Failed)
                Logger.WriteError(LogTarget, context.FailureReason, context.ContextException);
        }

        private void ContextActionForDataMessages(IProcessingContext context)
        {
            _dataMessageAction.Invoke(context.Data);
            context.Completed();
        }

        /// <summary>
        /// Returns true when the message should be processed. A null message and one already
        /// flagged Filtered skip the filter and return true.
        /// </summary>
        protected bool CheckFilter(DataMessage message)
        {
            // Apply the filter only if the message is not already flagged as filtered.
            if (message == null || message.Filtered)
                return true;

            // With no Filter set, every message is processed; otherwise Match decides, and false
            // leads Process to complete the context unhandled.
            bool filtered = Filter?.Match(message) ?? true;
            return filtered;
        }
    }
}
