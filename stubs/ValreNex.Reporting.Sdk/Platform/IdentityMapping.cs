// Stand-in for the reporting platform's identity mappings (ValreNex.Reporting.View.Platform): a source or measurement as a
// report control names it (control id), as the data store names it (data store id, null when it has none) and its name.
using System.Collections.Generic;

namespace ValreNex.Reporting.View.Platform
{
    public interface IIdentityMapping
    {
        string ControlId { get; }

        string DataStoreId { get; }

        string Name { get; }
    }

    public abstract class IdentityMapping : IIdentityMapping
    {
        protected IdentityMapping(string name, string controlId, string dataStoreId)
        {
            Name = name;
            ControlId = controlId;
            DataStoreId = dataStoreId;
        }

        public string ControlId { get; set; }

        public string DataStoreId { get; set; }

        public string Name { get; set; }

        public override string ToString() => $"{Name} (control id {ControlId}, data store id {DataStoreId})";
    }

    public class SourceIdentityMapping : IdentityMapping
    {
        public SourceIdentityMapping(string name, string controlId, string dataStoreId) : base(name, controlId, dataStoreId) { }
    }

    public class MeasurementIdentityMapping : IdentityMapping
    {
        public MeasurementIdentityMapping(string name, string controlId, string dataStoreId) : base(name, controlId, dataStoreId) { }
    }

    public class IdentityMappingCollection : List<IIdentityMapping>
    {
        public IIdentityMapping FindIdentityForControlId(string controlId) => Find(i => i != null && i.ControlId == controlId);
    }

    /// <summary>What the platform knows of a measurement: names, units and, for a cumulative one, its cumulative tag.</summary>
    public class MeasurementMetaData
    {
        public string Name { get; set; }

        public string EngineeringName { get; set; }

        public string UnitName { get; set; }

        public string UnitShortName { get; set; }

        /// <summary>Not empty for a cumulative measurement (an energy register, whose interval values are differences).</summary>
        public string MeasurementCumulative { get; set; }
    }

    /// <summary>
    /// The measurement that plays a logical role (a configuration item such as "LoadProfileDemand_Active") for a source:
    /// the store's "LogicalMeasurements" rows (ConfigurationItemKey, SourceID, MeasurementID).
    /// </summary>
    public class LogicalMeasurementMapping
    {
        private readonly string m_ConfigurationItemKey;
        private readonly PlatformDataAccess m_DataAccess;

        public LogicalMeasurementMapping(string configurationItemKey, PlatformDataAccess dataAccess)
        {
            m_ConfigurationItemKey = configurationItemKey;
            m_DataAccess = dataAccess;
        }

        /// <summary>The measurement configured for the source (by data store id); null when none is.</summary>
        public MeasurementIdentityMapping GetMeasurementIdentityMappingForSource(string sourceId)
        {
            var row = Store.Rows("LogicalMeasurements").Find(r => Store.Text(Store.Get(r, "ConfigurationItemKey")) == m_ConfigurationItemKey
                && Store.Text(Store.Get(r, "SourceID")) == sourceId);
            if (row == null) return null;
            var measurement = new MeasurementIdentityMapping(null, Store.Text(Store.Get(row, "MeasurementID")), null);
            m_DataAccess.UpdateIdentityMapping(measurement);
            m_DataAccess.GetDataStoreIds(new IdentityMappingCollection { measurement });
            return measurement;
        }
    }
}
