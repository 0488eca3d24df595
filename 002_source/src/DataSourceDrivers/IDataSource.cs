using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
	/// <summary>
	///	Defines the contract for communication between Data Source Drivers (DSD's) and
	///	the monitoring station.  Data Source Drivers are composite services
	///	made up of multiple WCF (typically REST-based) services combined into a single
	///	Data Source Driver host.
	/// </summary>
	[ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "DataSource")]
	public interface IDataSource
	{
		/// <summary>
		/// Used to get the signature for a given data source.  Signatures are generally the connection
		/// string or a unique device identity such as a serial number or MAC address.  Drivers generally
		/// specify an identifying string to the data source signature member of the <see cref="DataSourceInformation"/>
		/// class so that some other the system can discern if this Data Source already exists.
		/// </summary>
		/// <returns>The data source signature reference.</returns>
		[OperationContract]
		[FaultContract(typeof(SystemFault))]
		string GetDataSourceSignature();
	}
}
