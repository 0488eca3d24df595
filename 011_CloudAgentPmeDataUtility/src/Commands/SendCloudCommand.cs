namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Sends a cloud command to the service
    /// </summary>
    public class SendCloudCommand : DataUtilityCommand
    {
        /// <summary>
        /// Cloud command
        /// </summary>
        public string Command { get; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="command">Cloud command</param>
        public SendCloudCommand(string command)
        {
            Command = command;
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            // The first argument is null when none was given. It is passed on as is, and the
            // sender decides the result.
            var result = CloudCommandSender.Send(Command, GetArgument(0));

            if (result == DataUtilityResult.Usage)
            {
                // Help is sent only for Usage. Success and Fail are returned unchanged with no
                // message.
                SendUsageHelp("The command was not recognized or was incorrect.");
            }

            return result;
        }
    }
}
