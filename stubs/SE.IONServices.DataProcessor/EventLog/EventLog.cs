// Stand-in for SE.IONServices.DataProcessor.EventLog: the event entries processors hand to the host's event log writer.
using System;
using System.Globalization;

namespace SE.IONServices.DataProcessor.EventLog
{
    /// <summary>The ION event classification of an event log entry.</summary>
    public enum EventTypeClassification
    {
        Unknown = 0,
        StatusChange,
        AlarmExtreme,
        SetpointPickup_ExceedsHighLimit,
        SetpointPickup_ExceedsLowLimit,
        SetpointDropout_ExceedsHighLimit,
        SetpointDropout_ExceedsLowLimit,
        SetpointPickup_Digital,
        SetpointDropout_Digital,
        SetpointPickup_Status,
        SetpointDropout_Status
    }

    /// <summary>One event for the ION event log.</summary>
    public class EventLogEntry
    {
        public string SourceName { get; set; }

        public EventTypeClassification EventType { get; set; }

        public DateTime TimestampUTC { get; set; }

        public int Priority { get; set; }

        public string Cause { get; set; }

        public string CauseValue { get; set; }

        public string Effect { get; set; }

        public string EffectValue { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff}Z {1} [{2}] priority {3}: cause {4} = {5}; effect {6} = {7}",
                TimestampUTC, SourceName, EventType, Priority, Cause, CauseValue, Effect, EffectValue);
        }
    }

    /// <summary>Writes the events a processor produces (supplied by the host).</summary>
    public interface IEventLogWriter
    {
        /// <summary>True while queued events are still being written.</summary>
        bool IsBusy { get; }

        void AddEventToWrite(EventLogEntry entry);

        /// <summary>Writes what is queued and stops accepting events.</summary>
        void Stop();
    }
}
