using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Framework.Interfaces.Alarms
{
	/// <summary>
	/// Defines the interface to the alarm transport service for power actors.
	/// </summary>
	[ServiceContract(Namespace = "AlarmProxyService.V1", Name = "IAlarmProxyService")]
	public interface IAlarmProxyService
	{
		#region Methods

		/// <summary>
		/// Used to retrieve the <see cref="AlarmEventData"/> data structure. The caller is expected to call this method periodically.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <returns>Value of type <see cref="AlarmEventData"/>.</returns>
		/// <remarks>
		/// This method should be called once mid-second to initiate the communication with the target alarm server.
		/// Any subsequent calls must also occur mid-second.  This alignment serves three purposes:
		/// <para>
		///	the first call serves as a polling mechanism to notify a third party driver that the client is ready
		/// to receive alarm data.
		/// </para>
		/// <para>
		/// the receive interval is aligned with the sender which halts sending and waiting for data
		/// when a timeout has elapsed after one second.
		/// </para>
		/// <para>
		/// synchronizing the first request to occur mid-second (for example, I/O at 9:15:30:500)
		/// forces the proxy service data to align its requests to occur on or around 1.5 second intervals so if the
		/// server delays one second between sending data from the message queue, it will be two seconds before the
		/// client polls its data again for the first time.
		/// </para>
		/// </remarks>
		[OperationContract]
        [WebGet(UriTemplate = "/GetAlarms/{token}")]
		AlarmEventData GetAlarmData(string token);

        /// <summary>
        /// Gets alarm data in JavaScript Object Notation (JSON) format.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>AlarmEventData object.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAlarms/{token}?format=json", ResponseFormat = WebMessageFormat.Json)]
        AlarmEventData GetAlarmDataJson(string token);

        /// <summary>
        /// Gets the <see cref="AlarmDefinitionData" /> from the server.
        /// </summary>
		/// <returns>Value of type <see cref="AlarmDefinitionData" />.</returns>
        /// <remarks>
        /// This method should be called once and only once to populate the <see cref="AlarmEventData"/> structures
        /// with condition and category mapping information.
		/// </remarks>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAlarmDefinitions")]
        AlarmDefinitionData GetAlarmDefinitions();

        /// <summary>
        /// Gets the <see cref="AlarmDefinitionData" /> from the server.
        /// </summary>
        /// <returns>Value of type <see cref="AlarmDefinitionData" />.</returns>
        /// <remarks>
        /// This method should be called once and only once to populate the <see cref="AlarmEventData"/> structures
        /// with condition and category mapping information.
        /// </remarks>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAlarmDefinitions?format=json", ResponseFormat = WebMessageFormat.Json)]
        AlarmDefinitionData GetAlarmDefinitionsJson();
		
		/// <summary>
		/// Gets the status information about the current alarm service.
		/// </summary>
		/// <returns>Value of type <see cref="AlarmServiceStatus"/>.</returns>
		[OperationContract]
		[WebGet(UriTemplate="/Status", ResponseFormat = WebMessageFormat.Json)]
		AlarmServiceStatus GetStatus();
		#endregion
    }
}
