using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// Represents the new WCF data structure used to store events that are read from a driver
    /// and sent to an alarm receiving client plugin.
    /// </summary>
    [DataContract(Name = "AlarmEventData", Namespace = "AlarmEventData.V1")]
    public class AlarmEventData
	{
        private Collection<AlarmEvent> _events;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlarmEventData"/> class.
		/// </summary>
		public AlarmEventData()
		{
			// Stamped in UTC at construction. DataContractSerializer does not run constructors, so
			// a deserialized instance keeps the sender's value instead.
			this.CreateTimeUtc = System.DateTime.UtcNow;
		}

		/// <summary>
		/// Get or sets the value indicating if the client is receiving data from a primary alarm server or not.
		/// </summary>
		[DataMember]
		public bool IsPrimaryAlarmServer { get; set; }

        /// <summary>
        /// Gets a collection of <see cref="AlarmEvent"/> items that are sent to the alarm receiving client plugin.
        /// </summary>
        [DataMember]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<AlarmEvent> Events
        {
            get
            {
                // Never returns null. A null set through the setter, or a member missing after
                // deserialization, becomes a new empty collection on the next read.
                return this._events ?? (this._events = new Collection<AlarmEvent>());

            }

            set
            {
                // Stores the caller's collection as is, so later changes to it show up here.
                this._events = value;
            }
        }

 		/// <summary>
		/// Gets or sets the receiving client token.
		/// </summary>
		[DataMember]
		public string Token { get; set; }
        
        /// <summary>
        /// Gets or sets the <see cref="System.DateTime"/> that marks when this class was created on the UTC time scale.
        /// </summary>
		[DataMember]
		public System.DateTime CreateTimeUtc { get; set; }

		/// <summary>
		/// Gets or sets the number of seconds to wait until the next poll interval.
		/// </summary>
		[DataMember]
		public int WaitSeconds { get; set; }

        /// <summary>
        /// Gets or sets the value indicating that this is an error response.
        /// </summary>
        [DataMember]
        public bool IsError { get; set; }

        /// <summary>
        /// Gets or sets the error response text, if any.
        /// </summary>
        [DataMember]
        public string ResponseText { get; set; }
    }
}
