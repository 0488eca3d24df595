// Stand-in for the maker's IonDataApi library: a waveform a device recorded (one measurement's samples at a
// sampling frequency from the first point's time).
using System;
using System.Collections.Generic;

namespace IonDataApi.Core.Waveforms
{
    public class BasicWaveform
    {
        /// <summary>Name of the source (device), e.g. "Site.Meter".</summary>
        public string Source { get; set; }

        /// <summary>Name of the measurement, e.g. "V1 Waveform".</summary>
        public string Measurement { get; set; }

        public DateTime TriggerTimeUtc { get; set; }

        public DateTime TimeOfFirstPointUtc { get; set; }

        /// <summary>Samples per second.</summary>
        public double SamplingFrequency { get; set; }

        public IList<double> Samples { get; set; } = new List<double>();
    }
}
