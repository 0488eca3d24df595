// Stand-in for the maker's IonDataApi library: which devices a query covers. A device matches when its name is in
// DeviceDataRepresentations (without case) or its id is among SelectedDevices; with neither given every device
// matches, and none does when NoValidTeamDevices is set.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.IonSources.Data.Filters
{
    public class DeviceFilter
    {
        /// <summary>Names of the devices (their SystemName).</summary>
        public List<string> DeviceDataRepresentations { get; set; } = new List<string>();

        /// <summary>Ids of the devices.</summary>
        public List<SelectedDevice> SelectedDevices { get; set; } = new List<SelectedDevice>();

        /// <summary>Set when the user's teams give no device: nothing matches.</summary>
        public bool NoValidTeamDevices { get; set; }

        internal bool Matches(IonSource source)
        {
            if (NoValidTeamDevices)
                return false;

            bool byName = DeviceDataRepresentations != null && DeviceDataRepresentations.Count > 0;
            bool byId = SelectedDevices != null && SelectedDevices.Count > 0;
            if (!byName && !byId)
                return true;
            if (source == null)
                return false;

            return (byName && DeviceDataRepresentations.Any(name => string.Equals(name, source.SystemName, StringComparison.OrdinalIgnoreCase)))
                || (byId && SelectedDevices.Any(device => device != null && device.Id == source.SourceId));
        }
    }
}
