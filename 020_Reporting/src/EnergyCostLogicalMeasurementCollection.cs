namespace ValreNex.Reporting.View.Provider
{
    using System;
    using System.Collections.Generic;
    using ValreNex.Data;

    /// <summary>
    /// Lists all the measurements that can be configured in the rate wizard for 
    /// energy cost report.
    /// </summary>
    public class EnergyCostLogicalMeasurementCollection : LogicalMeasurementCollection
    {
        #region Constructors
        ///
        ///<param name="configurationItemkeyPrefix">Unique prefix assigned for configurable elements.
        ///Multiple "views" may use the same configuration item.  In this case,
        ///a unique prefix is required to make each view configuration item unique.</param>
        ///
        public EnergyCostLogicalMeasurementCollection(string configurationItemkeyPrefix) : base(configurationItemkeyPrefix)
        {
        }
        #endregion

        #region Add with different arguments
        /// <summary>
        /// Adds a measurement without configured rates and without value or
        /// measurement id column names.
        /// </summary>
        /// <param name="logicalMeasurementName"></param>
        public void AddEnergyCostLogicalMeasurement(string logicalMeasurementName)
        {
            // Stored with the rates flag false.
            Add(new EnergyCostLogicalMeasurement(logicalMeasurementName));
        }

        /// <summary>
        /// Adding with column names marks the rates as configured.
        /// </summary>
        public void AddEnergyCostLogicalMeasurement(string logicalMeasurementName, string valueColumnName, string measurementIdColumnName)
        {
            Add(new EnergyCostLogicalMeasurement(logicalMeasurementName, true, valueColumnName, measurementIdColumnName));
        }

        /// <summary>
        /// Specifically used while adding a logical measurement with a default measurement name.
        /// </summary>
        /// <param name="logicalMeasurementName"></param>
        /// <param name="valueColumnName"></param>
        /// <param name="measurementIdColumnName"></param>
        /// <param name="defaultMeasurementName"> This is the name of the corresponding measurement as a default data</param>
        public void AddEnergyCostLogicalMeasurement(string logicalMeasurementName, string valueColumnName, string measurementIdColumnName, string defaultMeasurementName)
        {
            Add(new EnergyCostLogicalMeasurement(logicalMeasurementName, true, valueColumnName, measurementIdColumnName, defaultMeasurementName));
        }
        #endregion

        /// <summary>
        /// Given the name of the measurement, functions return the name of the column containing measurement id.
        /// </summary>
        /// <returns></returns>
        public string GetMeasurementIdColumnNameForMeasurement(string logicalMeasurementName)
        {
            // Returns null when no measurement has that name.
            EnergyCostLogicalMeasurement m = GetEnergyCostLogicalMeasurement(logicalMeasurementName);
            if (m != null)
            {
                return m.MeasurementIdColumnName;
            }
            return null;
        }

        /// <summary>
        /// Given the name of the measurement, functions return the name of the column containing the value.
        /// </summary>
        /// <returns></returns>
        public string GetValueColumnNameForMeasurement(string logicalMeasurementName)
        {
            EnergyCostLogicalMeasurement m = GetEnergyCostLogicalMeasurement(logicalMeasurementName);

            if(m != null)
            {
                return m.ValueColumnName;
            }
            return null;
        }

        public EnergyCostLogicalMeasurement GetEnergyCostLogicalMeasurement(string logicalMeasurementName)
        {
            // A null result passes through the cast as null. An item of another LogicalMeasurement
            // type throws InvalidCastException.
            EnergyCostLogicalMeasurement m = (EnergyCostLogicalMeasurement)GetLogicalMeasurement(logicalMeasurementName);
            return m;
        }

        /// <summary>
        /// Lists the logical names of all the measurements that have a configured rate.
        /// </summary>
        public List<String> LogicalNamesWhereRatesAreConfigured
        {
            get
            {
                // Null entries are skipped. Every other entry must be an
                // EnergyCostLogicalMeasurement, or the cast below throws.
                List<LogicalMeasurement> measurements = FindAll(delegate(LogicalMeasurement i) { return i != null; });
                List<string> results = new List<string>();

                foreach (LogicalMeasurement logicalMeasurement in measurements)
                {
                    EnergyCostLogicalMeasurement energyMeasurement = (EnergyCostLogicalMeasurement) logicalMeasurement;
                    // Entries with a null name are left out even when their rates are configured.
                    if (energyMeasurement.AreRatesConfigured && logicalMeasurement.LogicalMeasurementName != null)
                    {
                        results.Add(logicalMeasurement.LogicalMeasurementName);
                    }
                }
                // A new list is built on every get, so changing it does not affect the collection.
                return results;
            }
        }
    }
}
