// Stand-in for the maker's PowerMonitoring.LogSubsystem.Pipeline library: the log records a device's logs yield
// (recorder readings, a waveform, an event, a burst), each for one source at one time.
using System;
using System.Collections.Generic;

namespace PowerMonitoring.LogSubsystem.Pipeline
{
    public enum LogType
    {
        Recorder,
        Waveform,
        Event,
        Burst
    }

    public interface ILogData
    {
        LogType LogTypeIdentifier { get; }
    }

    public abstract class LogData : ILogData
    {
        protected LogData(LogType logType, string sourceName, DateTime timestampUtc)
        {
            LogTypeIdentifier = logType;
            SourceName = sourceName;
            TimestampUtc = timestampUtc;
        }

        public LogType LogTypeIdentifier { get; }

        /// <summary>The source's (device's) name, e.g. "Site.Meter1".</summary>
        public string SourceName { get; }

        public DateTime TimestampUtc { get; }
    }

    /// <summary>The readings a recorder logged at one time.</summary>
    public class RecorderLogData : LogData
    {
        public RecorderLogData(string sourceName, DateTime timestampUtc, IList<RecorderValue> values)
            : base(LogType.Recorder, sourceName, timestampUtc)
        {
            Values = values;
        }

        public IList<RecorderValue> Values { get; }
    }

    public class RecorderValue
    {
        public RecorderValue(string measurement, double value)
        {
            Measurement = measurement;
            Value = value;
        }

        public string Measurement { get; }

        public double Value { get; }
    }

    public class WaveformLogData : LogData
    {
        public WaveformLogData(string sourceName, DateTime timestampUtc, WaveformValue value)
            : base(LogType.Waveform, sourceName, timestampUtc)
        {
            Value = value;
        }

        public WaveformValue Value { get; }
    }

    public class WaveformValue
    {
        public WaveformValue(string measurement, DateTime triggerTimeUtc, DateTime firstPointTimeUtc, double samplingFrequency, IList<float> samples)
        {
            Measurement = measurement;
            TriggerTimeUtc = triggerTimeUtc;
            FirstPointTimeUtc = firstPointTimeUtc;
            SamplingFrequency = samplingFrequency;
            Samples = samples;
        }

        public string Measurement { get; }

        public DateTime TriggerTimeUtc { get; }

        public DateTime FirstPointTimeUtc { get; }

        /// <summary>Samples per second.</summary>
        public double SamplingFrequency { get; }

        public IList<float> Samples { get; }
    }

    public class EventLogData : LogData
    {
        public EventLogData(string sourceName, DateTime timestampUtc, EventValue value)
            : base(LogType.Event, sourceName, timestampUtc)
        {
            Value = value;
        }

        public EventValue Value { get; }

        /// <summary>The id of the event's record in the product database's event log.</summary>
        public string DataId { get; set; }
    }

    /// <summary>One event of a device's event log: what caused it and what it effected, with their values.</summary>
    public class EventValue
    {
        public EventValue(int priority, int eventType, string causeIon, string causeValue, string effectIon, string effectValue)
        {
            Priority = priority;
            EventType = eventType;
            CauseIon = causeIon;
            CauseValue = causeValue;
            EffectIon = effectIon;
            EffectValue = effectValue;
        }

        public int Priority { get; }

        public int EventType { get; }

        public string CauseIon { get; }

        public string CauseValue { get; }

        public string EffectIon { get; }

        public string EffectValue { get; }
    }

    /// <summary>The RMS readings of a burst, triggered at the record's time.</summary>
    public class BurstData : LogData
    {
        public BurstData(string sourceName, DateTime triggerTimeUtc, IList<BurstValue> values)
            : base(LogType.Burst, sourceName, triggerTimeUtc)
        {
            Values = values;
        }

        public IList<BurstValue> Values { get; }
    }

    public class BurstValue
    {
        public BurstValue(string measurement, DateTime timestampUtc, double value)
        {
            Measurement = measurement;
            TimestampUtc = timestampUtc;
            Value = value;
        }

        public string Measurement { get; }

        public DateTime TimestampUtc { get; }

        public double Value { get; }
    }
}
