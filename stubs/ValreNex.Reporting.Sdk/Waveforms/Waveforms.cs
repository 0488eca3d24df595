// Stand-in for the maker's waveform library (ValreNex.Waveforms): a waveform record of the product database decoded into
// timed values. The product's binary sample format is unknown; this stand-in reads the plainest one:
// - Samples holds the raw samples one after another, little-endian, each of the type DataPointType names: "Int16" (the
//   default, also for an empty or unknown name), "Int32", "Single" or "Double";
// - a sample's value is raw * Scale + Offset;
// - sample i is taken at TimeOfFirstPointUtc + i / SamplingFrequency seconds (SamplingFrequency in samples per second).
using System;
using System.Collections.Generic;

namespace ValreNex.Waveforms
{
    /// <summary>One sample of a waveform: its time (UTC), its scaled value and its raw value.</summary>
    public class TimestampValuePair
    {
        public TimestampValuePair(DateTime timestamp, double value, double rawSampleValueAsDouble)
        {
            Timestamp = timestamp;
            Value = value;
            RawSampleValueAsDouble = rawSampleValueAsDouble;
        }

        public DateTime Timestamp { get; }

        public double Value { get; }

        public double RawSampleValueAsDouble { get; }
    }

    /// <summary>The samples of a waveform by their index, with their count and the time between two samples.</summary>
    public class WaveformDataTable
    {
        public SortedList<int, TimestampValuePair> DataPoints { get; } = new SortedList<int, TimestampValuePair>();

        public int NumberOfSamples => DataPoints.Count;

        public TimeSpan SamplingPeriodTimeSpan { get; set; }
    }

    /// <summary>A waveform record of the product database (its columns as the database gives them), decoded as the file's head says; the ids, names and trigger time only identify it.</summary>
    public class IONEnterpriseWaveform
    {
        public IONEnterpriseWaveform(int waveformId, int sourceId, DateTime timestampUtc, short quantityId, DateTime timeOfTriggerUtc,
            DateTime timeOfFirstPointUtc, double samplingFrequency, double scale, int offset, string dataPointType, byte[] samples,
            string sourceName, string quantityName)
        {
            var data = new WaveformDataTable { SamplingPeriodTimeSpan = TimeSpan.FromTicks((long)Math.Round(TimeSpan.TicksPerSecond / samplingFrequency)) };
            int size = SampleSize(dataPointType);
            for (int i = 0; (i + 1) * size <= (samples?.Length ?? 0); i++)
            {
                double raw = Read(dataPointType, samples, i * size);
                data.DataPoints.Add(i, new TimestampValuePair(timeOfFirstPointUtc.AddTicks((long)Math.Round(i * TimeSpan.TicksPerSecond / samplingFrequency)), raw * scale + offset, raw));
            }
            WaveformData = data;
        }

        /// <summary>The decoded samples (a WaveformDataTable).</summary>
        public object WaveformData { get; }

        private static int SampleSize(string type) => type == "Int32" || type == "Single" ? 4 : type == "Double" ? 8 : 2;

        private static double Read(string type, byte[] bytes, int index)
        {
            var part = new byte[SampleSize(type)];
            Array.Copy(bytes, index, part, 0, part.Length);
            if (!BitConverter.IsLittleEndian) Array.Reverse(part);
            switch (type)
            {
                case "Int32": return BitConverter.ToInt32(part, 0);
                case "Single": return BitConverter.ToSingle(part, 0);
                case "Double": return BitConverter.ToDouble(part, 0);
                default: return BitConverter.ToInt16(part, 0);
            }
        }
    }
}
