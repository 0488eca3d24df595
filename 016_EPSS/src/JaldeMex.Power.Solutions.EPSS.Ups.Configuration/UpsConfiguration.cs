// The EPSS UPS configuration: groups of UPS devices (each a physical source), read from the store's spEPSS_GetUpsGroups
// rows (UpsGroupID, UpsGroupName, DeviceID, DeviceName, SourceID; one row per device).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.Ups.Configuration.Business.Data;
using JaldeMex.Power.Solutions.EPSS.Ups.Configuration.DataAccess;

namespace JaldeMex.Power.Solutions.EPSS.Ups.Configuration.Business.Data
{
    public class UpsDevice
    {
        public int DeviceId { get; set; }

        public string DeviceName { get; set; }

        public int SourceId { get; set; }
    }

    public class UpsGroup
    {
        public int UpsGroupId { get; set; }

        public string UpsGroupName { get; set; }

        public List<UpsDevice> UpsDevices { get; } = new List<UpsDevice>();
    }
}

namespace JaldeMex.Power.Solutions.EPSS.Ups.Configuration.DataAccess
{
    public class UpsConfigurationDataAccess
    {
        public DataTable GetUpsGroups() => EPSSConfigurationDataAccess.Read("spEPSS_GetUpsGroups", "UpsGroupID:int UpsGroupName DeviceID:int DeviceName SourceID:int");
    }
}

namespace JaldeMex.Power.Solutions.EPSS.Ups.Configuration.Business
{
    public static class DisplayBusinessLogic
    {
        /// <summary>The UPS groups of the ids (in the store's order), with their devices.</summary>
        public static UpsGroup[] GetUpsGroupData(IEnumerable<int> upsGroupIds, UpsConfigurationDataAccess dataAccess)
        {
            // Rows are kept when their UpsGroupID is among the ids, so an id the store lacks
            // yields no group, and a repeated id still yields one group. GroupBy orders groups by
            // each key's first row, not by the order of the ids. For example, rows for groups 2,
            // 1, 2 and ids {1, 2} give group 2 with two devices, then group 1. The ids are
            // enumerated again for each row.
            return dataAccess.GetUpsGroups().AsEnumerable().Where(r => upsGroupIds.Contains(r.Field<int>("UpsGroupID")))
                .GroupBy(r => r.Field<int>("UpsGroupID"))
                .Select(rows =>
                {
                    // The group's name comes from its first row; a differing name in a later row
                    // is ignored.
                    var group = new UpsGroup { UpsGroupId = rows.Key, UpsGroupName = rows.First().Field<string>("UpsGroupName") };
                    // Each row becomes one device, in the rows' order, including a device listed
                    // twice.
                    group.UpsDevices.AddRange(rows.Select(r => new UpsDevice { DeviceId = r.Field<int>("DeviceID"), DeviceName = r.Field<string>("DeviceName"), SourceId = r.Field<int>("SourceID") }));
                    return group;
                }).ToArray();
        }
    }
}
