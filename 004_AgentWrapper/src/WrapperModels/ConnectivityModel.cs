/*
 * Connectivity data passed to the GetConnectivity callback, holding one Rssi byte.
 */
namespace AgentWrapper.WrapperModels
{
	public class ConnectivityModel
	{
		public byte Rssi { get; set; }
	};
}
