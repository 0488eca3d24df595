using ValreNex.SystemLog;
using System;

namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Event arguments for a command message event.
    /// </summary>
    public class CommandMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets an exception.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets a priority.
        /// </summary>
        public LogPriority Priority { get; set; }

        /// <summary>
        /// Gets or sets a flag saying to show help for the the specific command.
        /// </summary>
        public bool ShowHelp { get; set; }
    }
}
