namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Perform a cloud agent license check.
    /// </summary>
    public class CheckLicenseCommand : DataUtilityCommand
    {
        /// <summary>
        /// Command implementation method.
        /// </summary>
        protected override DataUtilityResult ExecuteCommand()
        {
            var license = new PmeLicense();
            // if not checked out, clear out any stored registration data.
            new AgentConfiguration().SetRegistrationData(license.IsAvailable ? license.LicenseInfo : null);
            // Success is returned whether or not the license is available; only the stored
            // registration data differs.
            return DataUtilityResult.Success;
        }
    }
}
