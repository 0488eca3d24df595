using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// Clients match on this contract name and namespace, so renaming either breaks compatibility.
    /// </summary>
    [DataContract(Name="AlarmEvent", Namespace = "AlarmEvent.V1")]
    public class AlarmEvent
    {

        /// <summary>
        /// The serializer does not run constructors, so these defaults apply only to events built
        /// in code. A deserialized event missing these members gets false for IsPrimary and
        /// DateTime.MinValue for the times.
        /// </summary>
        public AlarmEvent()
        {
            // DateTime.Now gives local time, not UTC, so the value depends on the clock and time
            // zone of the creating machine.
            this.Time =DateTime.Now;
            // MinValue is the initial value until a source assigns a real activation time.
            ActiveTime = DateTime.MinValue;
            IsPrimary = true;
        }
        // Note: These fields follow the ENM standard alarm fields

        // Determines if the alarm needs to be ACKed or can just be cleared 
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", 
            MessageId="Ack", Justification="Spelling required to match an existing ENM API")]
        [DataMember]
        public bool AckRequired { get; set; }

        [DataMember]
        public DateTime ActiveTime { get; set; }

        // Typically used with security events to identify who changed the user object
        [DataMember]
        public string ActorId { get; set; }

        [DataMember]
        public int ChangeMask { get; set; }

        // used with conditional type alarms... an alarm could come from a low battery device;
        // with a condition name of 'battery' and a Subcondition of low.  With these fields clients
        // can effectively take actions on particular condition names/sub-types
        [DataMember]
        public string ConditionName { get; set; }

        // A unique identifier associated with this event
        [DataMember]
        public int Cookie { get; set; }

        // Other columns used by an alarm event source to describe the event.  
        // These get converted to:  K:V pairs as Attr1, Attr2, Attr3, etc.
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification="Serializer needs to be able to write this collection.")]
        [DataMember]
        public Collection<string> EventAttributes { get; set; }

        // Event categories are defined per event source using the AlarmDefinitions() SOE call
        [DataMember]
        public int EventCategory { get; set; }

        // Event types are defined per event source using the AlarmDefinitions() SOE call
        [DataMember]
        public int EventType { get; set; }

        // Message is dependant upon the event source
        [DataMember]
        public string Message { get; set; }

        // Conditional type events have a NewState and OldState field that clients can use
        // to see what the previous state was.  After the client sees / the event is cleared 
        // the client can't see this old state
        [DataMember]
        public int NewState { get; set; }

        // NumEventAttrs tells the client how many attrbutes should be copied from the *right* to the *left*.
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", 
            MessageId="Attrs")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", 
            MessageId="Num", Justification="Spelling required to match an existing ENM API")]
        [DataMember]
        public int NumEventAttrs { get; set; }

        [DataMember]
        public int Quality { get; set; }

        // Standard alarm severities - 0-1000
        [DataMember]
        public int Severity { get; set; }

        // The alarm source is similar to categories and events, they're defined with the 
        // AlarmDefinitions() SOE call.  It's usually, but not always, a component
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// True for events created in code because the constructor sets it. It is false when the
        /// member is missing from a deserialized payload.
        /// </summary>
        [DataMember]
        public bool IsPrimary { get; set; }

        // Usually confitioned alarms will have a sub-condition which clients can use to
        // get the condition's sub-type.  This is used instead of OldState / NewState
        // A classic example is an alarm named: 'battery', as a subcondition you would
        // get: 'good', 'poor', 'low', 'dead'
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", 
            MessageId="Subcondition", Justification="Spelling required to match an existing ENM API")]
        [DataMember]
        public string SubconditionName { get; set; }

        [DataMember]
        public DateTime Time { get; set; }
    }
}
