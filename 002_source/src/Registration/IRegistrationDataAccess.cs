namespace Framework.Interfaces.Registration
{
    /// <summary>
    /// This interface is used to retrieve and update registration information.
    /// </summary>
    public interface IRegistrationDataAccess
    {
        /// <summary>
        /// This method retrieves the registration information from the database.
        /// </summary>
        /// <returns>The registration information.</returns>
        RegistrationInformation GetRegistrationInformation();

        /// <summary>
        /// This method updates the registration information.
        /// </summary>
        /// <param name="registrationInformation">The registration information to save.</param>
        /// <returns>A result from the store procedures (0 for success; 1 for failure).</returns>
        int SaveRegistrationInformation(RegistrationInformation registrationInformation);
    }
}
