using System;
using System.Collections.Generic;

namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Command interface
    /// </summary>
    public interface IDataUtilityCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="argumentList"></param>
        /// <returns></returns>
        DataUtilityResult Execute(IList<string> argumentList);


        /// <summary>
        /// Event raised to indicate a command message
        /// </summary>
        event EventHandler<CommandMessageEventArgs> CommandMessage;
    }
}
