using System;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// Provides information about native agent log event.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the source where log originated.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public IotAgentLogSource Source { get; }

        /// <summary>
        /// Gets the Level of the log entry.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public LoggerLevelEnum Level { get; }

        /// <summary>
        /// Gets the name of the file where log was generated. Note - the name of the file, not fully qualified name.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public String FileName { get; }

        /// <summary>
        /// Gets the line where log event was generated.
        /// </summary>
        /// <value>
        /// The line.
        /// </value>
        public Int32 Line { get; }

        /// <summary>
        /// Gets the file information (name and line).
        /// </summary>
        /// <value>
        /// The file information.
        /// </value>
        public String FileInfo { get; }

        /// <summary>
        /// Gets the log message.
        /// </summary>
        /// <value>
        /// The log message.
        /// </value>
        public String Message { get; }

        /// <summary>
        /// Gets the agent state at the time log was recorded.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public AgentState State { get; private set; }

        /// <summary>
        /// Gets or sets optional error information, null if none.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public Exception Error { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventArgs"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="level">The logging level.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="line">The line.</param>
        /// <param name="log">The log.</param>
        /// <param name="state">The state.</param>
        public LogEventArgs(IotAgentLogSource source, LoggerLevelEnum level, String fileName,
            Int32 line,
            String log, AgentState state)
        {
            Source = source;
            Level = level;
            FileName = fileName ?? String.Empty;
            Line = line;
            FileInfo = String.Format("{0}({1})", fileName, line);
            // The log text is stored as given and may be null.
            Message = log;
            State = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventArgs"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="level">The level.</param>
        /// <param name="log">The log entry</param>
        /// <param name="state">The state.</param>
        public LogEventArgs(IotAgentLogSource source, LoggerLevelEnum level, String log, AgentState state)
        {
            Source = source;
            Level = level;
            FileName = String.Empty;
            // -1 marks that no source line is known. FileInfo stays empty rather than "(-1)" so
            // consumers can tell no location was supplied.
            Line = -1;
            FileInfo = String.Empty;
            Message = log;
            State = state;
        }
    }
}
