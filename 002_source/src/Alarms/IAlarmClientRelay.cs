using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// Represents a service relay to facilitate a communication interface between an alarm requester client
    /// and a third-party driver.  Third-party drivers should 'listen' for incoming client messages
    /// by subscribing to the <see cref="IAlarmClientRelay.AlarmDefinitionDataRequested"/> event.
    /// The driver should use the <see cref="IAlarmClientRelay.AddAlarms"/> method to initiate
    /// client communication and load data to be sent to the client, returning both historical data
    /// and any currently known and registered active alarm data.  Separately, the driver can utilize
    /// <see cref="IAlarmClientRelay.AddClient"/> whenever it receieves a new connection request whether
    /// or not it plans to send alarm data at that time.  Drivers can use the
    /// <see cref="IAlarmClientRelay.GetClientData"/> object to retrieve the data structure for a
    /// given client token from within the <see cref="IAlarmClientRelay.AlarmDefinitionDataRequested"/> event.
    /// </summary>
    public interface IAlarmClientRelay
    {
        /// <summary>
        /// Loads the alarms into the internal cache, and sends those alarms to any waiting clients ONLY if
        /// the internal cache has no other alarms.  The Fault Alarm System driver acts as a service that
        /// passes on driver alarms to clients which are waiting for alarm data.  Since the transport framework
        /// can support a polling model where the service sends no data until a configurable change period is
        /// has elapsed, it is imperative that any driver implmenting the <see cref="IAlarmPlatformClient"/>
        /// interface use this method to supply the <see cref="IAlarmClientRelay"/> provider with its alarm data.
        /// If the internal cache already has data in it, any driver supplied alarms will be cached as long as their
        /// timestamp is more recent than the oldest alarm in the cache.  This ensures that alarm data is
        /// sent to waiting clients in timestamp sequence.  If the internal cache is empty before a call to
        /// AddAlarms, the data supplied will be added to the cache AND sent immediately to any clients
        /// waiting for data.  It is implied that the alarm timestamp will be the DateTime.Now timestamp in UTC.
        /// </summary>
        /// <param name="alarms">Alarms to send to clients.</param>
        void AddAlarms(IEnumerable<AlarmEvent> alarms);

        /// <summary>
        /// Event that occurs when a client requests alarm definition information.  To receive alarm information from
        /// the client, listeners can attach to this <see cref="System.EventHandler"/>, check the
        /// <see cref="AlarmDefinitionEventArgs.EventType"/> value and call one of of the <see cref="AlarmClientRelay"/>
        /// methods to initiate client communication.
        /// </summary>
        event EventHandler<AlarmDefinitionEventArgs> AlarmDefinitionDataRequested;

        /// <summary>
        /// Gets or sets the relay service connection <see cref="AlarmServiceStatus"/>.
        /// </summary>
        AlarmServiceStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the driver is receiving alarm-related data from a primary alarm server or not.
        /// The value defaults to 'false' unless a <see cref="IAlarmPlatformClient"/> driver sets otherwise.
        /// </summary>
        bool IsPrimaryAlarmServer { get; set; }

        /// <summary>
        /// Event that occurs when a alarm proxy service driver receives a call from an alarm requester client.
        /// </summary>
        event EventHandler AlarmReceived;

        /// <summary>
        /// Immediately creates a new client registration for the supplied client token.
        /// </summary>
        /// <param name="clientToken">Alarm client registration token.</param>
        void AddClient(string clientToken);

        /// <summary>
        /// Removes a reference to a registered client via its token.
        /// </summary>
        /// <param name="clientToken">Alarm client registration token.</param>
        void RemoveClient(string clientToken);

        /// <summary>
        /// Returns a value indicating if a client is registered or not.
        /// </summary>
        /// <param name="clientToken">Alarm client registration token.</param>
        /// <returns>True if the client is registered, otherwise false.</returns>
        bool ContainsClient(string clientToken);

        /// <summary>
        /// Returns the total number of clients registered to receive alarm notifications.
        /// </summary>
        int ClientCount { get; }

        /// <summary>
        /// Gets the alarm client data.
        /// </summary>
        /// <param name="clientToken">The token.</param>
        /// <returns>The alarm events held for the client.</returns>
        Collection<AlarmEvent> GetClientData(string clientToken);

        /// <summary>
        /// Gets the data required for an alarm client to assign categories and conditions to alarm events.
        /// </summary>
        /// <returns>Data specifying which conditions and alarms categories that the server support.</returns>
        AlarmDefinitionData GetAlarmDefinitions();
    }
}
