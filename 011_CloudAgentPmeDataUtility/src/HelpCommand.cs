namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Show the cloud agent utility usage help.
    /// </summary>
    public class HelpCommand : Commands.DataUtilityCommand
    {
        /// <summary>
        /// Command implementation method.
        /// </summary>
        protected override DataUtilityResult ExecuteCommand()
        {
            // Help always reports the Usage result, the same result other commands return for bad
            // arguments.
            SendUsageHelp(string.Empty);
            return DataUtilityResult.Usage;
        }
    }
}
