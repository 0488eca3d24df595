using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// A component of a DSD which provides user authentication and information
    /// about users.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "AuthenticationProvider")]
    public interface IAuthenticationProvider : IDataSource
	{
		/// <summary>
		/// Returns a value indicating if a user exists based on a supplied user name.
		/// </summary>
		/// <param name="userName">String containing the user's name.</param>
		/// <returns>True if the user is found, otherwise false.</returns>
		[OperationContract]
		[FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
		bool DataSourceUserExists(string userName);

        /// <summary>
        /// Returns a string containing a data source-supplied signature indicating a user was found and confirmed.
        /// Note: If the password byte array is null or empty we don't care, because we want perpetual
        /// login to occur if there is only a single matching user name in the data source.
        /// </summary>
        /// <param name="userName">User name of the user.</param>
        /// <param name="password">Encrypted string containing the user's password.</param>
		[OperationContract]
		[FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string ValidateDataSourceCredentials(string userName, byte[] password);

        /// <summary>
        /// Returns a <see cref="DataSourceUser"/> from the Identity Mapping System.
        /// </summary>
        /// <param name="pmeIdentityId">The <see cref="DataSourceUser"/> to return.</param>
        /// <returns>A DataSourceUser.</returns>
		[OperationContract]
		[FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DataSourceUser GetUser(string pmeIdentityId);

        /// <summary>
        /// Returns all users from the Identity Mapping System for a driver.
        /// </summary>
        /// <returns>Array of <see cref="DataSourceUser"/> objects cached by the Identity Mapping System.</returns>
		[OperationContract]
		[FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DataSourceUser[] GetUsers();
    }
}
