namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Enumeration describing the classes of access that a user has
    /// to a data source.
    /// </summary>
    public enum DataSourceUserPrivilege
	{
		/// <summary>
		/// No user privilege.
		/// </summary>
		None,

		/// <summary>
		/// The user is an observer on the data source.  This is the least privileged level.
		/// </summary>
		Observer,

		/// <summary>
		/// The user can make changes but revert to the system user if the application requires a service
		/// account or higher level of privilege to make changes that the current user is not privileged
        /// to make themselves.
		/// </summary>
		User,

		/// <summary>
		/// The user is very highly privileged but may not be as high of a privilege as an Administrator.
		/// </summary>
		PowerUser,

		/// <summary>
		/// This user may connect and make any changes possible via the driver.
		/// </summary>
		Administrator,

		/// <summary>
		/// These members take implicit values counting on from Administrator (4), so View is 5 and
		/// All is 11. Inserting or reordering a member shifts every later value.
		/// </summary>
		View,

		Control,

		Component,

		CreateEditEvents,

		Technician,

		SuperUser,

		All
    }
}
