// Stand-in for the maker's IonDataApi library: which waveforms the alarm viewer asks for (WaveformFactory.GetWaveformBundles):
// devices, measurements, trigger time range, how many triggers at most. Bound by MVC from the viewer's JSON post.
using System;
using System.Collections.Generic;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Waveforms.Data
{
    public class WaveformFilter
    {
        /// <summary>Devices; null for every device.</summary>
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Names of the measurements (without case), e.g. "V1 Waveform"; empty for every measurement.</summary>
        public List<string> Measurements { get; set; } = new List<string>();

        /// <summary>Earliest trigger time (inclusive); null for no bound.</summary>
        public DateTime? StartDateUtc { get; set; }

        /// <summary>Latest trigger time (inclusive); null for no bound.</summary>
        public DateTime? EndDateUtc { get; set; }

        /// <summary>Most bundles returned (the earliest); 0 or less for no limit.</summary>
        public int MaxBundles { get; set; }
    }
}
