using System;
using System.Security;
using System.Threading.Tasks;

namespace DraveDex.Cloud.Core.Registration
{
    /// <summary>
    /// Interface for a cloud registration client. 
    /// 
    /// After registration is performed, the ConnectionString values can be used as input
    /// to cloud data collection module.
    /// 
    /// Registration is explicit, perform this step outside of cloud data transmitted
    /// so there is no performance penalty during data collection.
    /// </summary>
    public interface IRegistrationClient
    {
        /// <summary>
        /// Gets or sets the registration service address.
        /// </summary>
        Uri RegistrationAddress { get; set; }
        /// <summary>
        /// Gets the registration response.
        /// </summary>
        RegistrationResponse Response { get; }
        /// <summary>
        /// Gets the SecureString containing the raw connection string for the device.
        /// This level of security is used because you SHOULD NOT pass values of this
        /// type as strings.
        /// </summary>
        SecureString ConnectionString { get; }
        /// <summary>
        /// Gets the result of the last registration attempt.
        /// </summary>
        RegistrationResult Result { get; }
        /// <summary>
        /// Sends a device registration request and returns the status using an
        /// asynchronous operation.
        /// </summary>
        /// <param name="registrationPayload">Registration payload of metadata.</param>
        /// <returns>The result of the registration attempt.</returns>
        Task<RegistrationResult> RegisterAsync(RegistrationPayload registrationPayload);
    }

    /// <summary>
    /// Interface for constructed site ID value container.
    /// </summary>
    public interface ISiteIdentifier
    {
        string UniqueKey { get; }
        string Value { get; }
        string ProductClass { get; }
        string OrgUnit { get; }
        bool IsValid { get; }
    }

    /// <summary>
    /// Values indicating what happened with a cloud registration attempt.
    /// </summary>
    public enum RegistrationResult
    {
        /// <summary>
        /// Zero is the default of a RegistrationResult, so a result that was never assigned reads
        /// as Unknown and must be treated as a failure, like any unrecognised value.
        /// </summary>
        Unknown = 0,

        // Missing some required property.
        Incomplete, 
        // Registration was successful.
        Success, 
        // Potential exceptions
        ServiceUnavailable,
        /// <summary>
        /// Members after Unknown are numbered implicitly: Incomplete 1, Success 2,
        /// ServiceUnavailable 3, BadRequest 4. Inserting a member earlier shifts every later
        /// number.
        /// </summary>
        BadRequest

        // Clients MUST interpret the Unknown value as a failure, due to
        // the possibility of a new value being recieved in the future whose
        // value is not Success and allowing it to appear to be an unsuccessful
        // registration.
    }
}
