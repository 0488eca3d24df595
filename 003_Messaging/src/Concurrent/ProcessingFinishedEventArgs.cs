using System;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>Provides arguments for completed processing events.</summary>
    public class ProcessingFinishedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of <see cref="ProcessingFinishedEventArgs"/>.</summary>
        /// <param name="context">The message context.</param>
        public ProcessingFinishedEventArgs(IProcessingContext context)
        {
            // Rejects a null context here, so handlers can read Context without checking it for
            // null.
            if (context == null)
                throw new ArgumentNullException("context");

            Context = context;
        }

        /// <summary>Gets the completed message processing context.</summary>
        public IProcessingContext Context { get; }
    }
}
