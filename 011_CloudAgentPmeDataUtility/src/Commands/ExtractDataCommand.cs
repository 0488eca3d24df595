using System.Linq;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Extracts data from PAL and sends it
    /// </summary>
    public class ExtractDataCommand : DataUtilityCommand
    {
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            // Extract minutes
            var minutesValue = GetArgument(0);
            // A missing value and a non-numeric value give the same message and the same Usage
            // result.
            if (minutesValue == null)
            {
                SendUsageHelp("Please enter a numeric value for <minutes>");
                return DataUtilityResult.Usage;
            }

            // Try and parse the number of minutes
            int durationInMinutes;
            // A value such as "-5" never reaches this point, because it was taken as an option.
            // "0" parses and is passed on unchanged.
            if (!int.TryParse(minutesValue, out durationInMinutes))
            {
                SendUsageHelp("Please enter a numeric value for <minutes>");
                return DataUtilityResult.Usage;
            }

            // Execute the extract
            PalDataExtract.Extract(durationInMinutes);

            // Success only means Extract returned without throwing.
            return DataUtilityResult.Success;
        }
    }
}
