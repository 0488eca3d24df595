namespace Framework.Interfaces.DataSourceDrivers
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// A serializable unit of data containing the data source type's ID, name, and version.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/DataSourceDrivers", Name = "DsdDataSourceType")]
	public class DsdDataSourceType
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DsdDataSourceType"/> class.
		/// </summary>
		/// <param name="dataSourceTypeId">The data source type identifier.</param>
		/// <param name="name">The name.</param>
		/// <param name="version">The version.</param>
		public DsdDataSourceType(int dataSourceTypeId, string name, string version)
		{
			// As with the other contracts in this namespace, nothing is validated. Version is kept
			// as text, so two versions compare as strings unless a caller parses them.
			DataSourceTypeId = dataSourceTypeId;
			Name = name;
			Version = version;
		}

		/// <summary>
		/// Gets or sets the unique identifier for the data source type.
		/// </summary>
		/// <value>The data source type identifier.</value>
		[DataMember(Name="DataSourceTypeId", Order = 0)]
		public int DataSourceTypeId { get; set; }

		/// <summary>
		/// Gets or sets the name of the data source type.
		/// </summary>
		/// <value>The name.</value>
		[DataMember(Name="Name", Order = 0)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the version of the data source type.
		/// </summary>
		/// <value>The version.</value>
		[DataMember(Name="Version", Order = 0)]
		public string Version { get; set; }
	}
}
