using System;
using System.Collections.Generic;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Base class for Data Utility Commands
    /// </summary>
    public abstract class DataUtilityCommand : IDataUtilityCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="argumentList"></param>
        /// <returns></returns>
        public DataUtilityResult Execute(IList<string> argumentList)
        {
            // A null list is treated as empty, so ExecuteCommand still runs and sees no arguments
            // and no options.
            ProcessArguments(argumentList ?? new List<string>());
            // Arguments and Options must be filled before this call, because the subclasses read
            // them inside ExecuteCommand.
            return ExecuteCommand();
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        protected abstract DataUtilityResult ExecuteCommand();

        /// <summary>
        /// Parses the argument list and separates out the arguments and the options
        /// </summary>
        /// <param name="argumentList"></param>
        private void ProcessArguments(IEnumerable<string> argumentList)
        {
            foreach (var item in argumentList)
            {
                // Any item starting with "-" counts as an option, including a lone "-" or "-5".
                // Every other item becomes a positional argument, kept in the order given.
                if (item.StartsWith("-", StringComparison.Ordinal))
                    Options.Add(item);
                else
                    Arguments.Add(item);
            }
        }

        /// <summary>
        /// Command arguments
        /// </summary>
        protected IList<string> Arguments { get; } = new List<string>();

        /// <summary>
        /// Command options
        /// </summary>
        protected HashSet<string> Options { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Event raised to indicate a command message
        /// </summary>
        public event EventHandler<CommandMessageEventArgs> CommandMessage;

        /// <summary>
        /// Get the value of the argument at the specified index
        /// </summary>
        /// <param name="index">Position of the argument</param>
        /// <returns></returns>
        protected string GetArgument(int index)
        {
            // An index past the end gives null instead of throwing, so callers check for null to
            // spot a missing argument.
            if (Arguments.Count <= index)
                return null;

            return Arguments[index];
        }

        /// <summary>
        /// Determine is the specific option was specified
        /// </summary>
        /// <param name="option">Name of the option</param>
        /// <returns>True if the option was present, false otherwise</returns>
        protected bool IsOptionPresent(string option)
        {
            // The name must include its leading dash, e.g. "-v", and matching ignores case.
            // Repeated options are stored once.
            return Options.Contains(option);
        }

        /// <summary>
        /// Display help for the command.
        /// </summary>
        /// <param name="usageHelp">Usage help to display</param>
        protected void SendUsageHelp(string usageHelp)
        {
            // With no subscriber the help text is dropped silently. ShowHelp lets the handler tell
            // usage text apart from log messages.
            CommandMessage?.Invoke(this, new CommandMessageEventArgs { Message = usageHelp, ShowHelp = true });
        }

        /// <summary>
        /// Log an error
        /// </summary>
        /// <param name="text">Text message</param>
        protected void LogError(string text)
        {
            LogError(text, null);
        }


        /// <summary>
        /// Log an error
        /// </summary>
        /// <param name="text">Text message</param>
        /// <param name="exception">Exception</param>
        protected void LogError(string text, Exception exception)
        {
            Log(ValreNex.SystemLog.LogPriority.Error, text, exception);
        }

        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="text">Text message</param>
        protected void Log(string text)
        {
            Log(ValreNex.SystemLog.LogPriority.Routine, text, null);
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="priority">Priority</param>
        /// <param name="text">Text message</param>
        /// <param name="exception">Exception</param>
        protected void Log(ValreNex.SystemLog.LogPriority priority, string text, Exception exception)
        {
            // Logging goes only through this event, so with no subscriber nothing is recorded.
            CommandMessage?.Invoke(this, new CommandMessageEventArgs { Message = text, Exception = exception, Priority = priority });
        }
    }
}
