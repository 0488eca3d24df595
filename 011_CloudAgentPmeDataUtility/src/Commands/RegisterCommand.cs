using ValreNex.SystemLog;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Checks whether the agent is registered
    /// </summary>
    public class RegisterCommand : DataUtilityCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            // Check if the agent is registered
            var regManager = new PmeRegistrationManager();
            // The outcome is written through Logger rather than CommandMessage, so event
            // subscribers do not see it.
            var registered = regManager.CanAgentExecute();

            Logger.WriteInformation("Cloud Agent Data Utility", $"Agent registered: {registered}");

            // An unregistered agent maps to Fail, not Usage, so no help is shown.
            if (!registered)
                return DataUtilityResult.Fail;

            return DataUtilityResult.Success;
        }
    }
}
