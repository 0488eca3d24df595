using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Runs a processing action on a context and records its outcome: an exception fails the context, or marks it
    /// for a retry when it is a <see cref="MessageBodyProcessingException"/> that asks for one.
    /// </summary>
    public class ProcessingContextWrapper
    {
        private readonly Action<IProcessingContext> _contextAction;

        public ProcessingContextWrapper(Action<IProcessingContext> contextAction)
        {
            if (contextAction == null)
                throw new ArgumentNullException(nameof(contextAction));

            _contextAction = contextAction;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Process(IProcessingContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            try
            {
                _contextAction(context);
            }
            catch (MessageBodyProcessingException ex) when (ex.Retry)
            {
                context.Retry(ex);
            }
            catch (Exception ex)
            {
                context.Failed($"Processing of message {context.MessageId} failed: {ex.Message}", ex);
            }
        }
    }
}
