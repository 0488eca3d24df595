/*
 * Represents one logical measurement for energy cost setup. It extends LogicalMeasurement with a
 * flag for whether rates are configured and the names of the value and measurement id columns
 * holding its data. The shorter constructors chain to the full one and leave the column names and
 * default measurement name null; the one-argument form also sets rates to unconfigured. Equality
 * is decided by the logical measurement name alone.
 */
using System;

namespace ValreNex.Reporting.View.Provider
{
    public class EnergyCostLogicalMeasurement : LogicalMeasurement
    {
        #region private variables
        private bool m_AreRatesConfigured;
        private string m_MeasurementIdColumnName;
        private string m_ValueColumnName;
        #endregion

        #region constructors
        public EnergyCostLogicalMeasurement(string logicalMeasurementName, bool areRatesConfigured, string valueColumnName, string measurementIdColumnName, string defaultMeasurementName)
            : base(logicalMeasurementName, defaultMeasurementName)
        {
            m_AreRatesConfigured = areRatesConfigured;
            m_ValueColumnName = valueColumnName;
            m_MeasurementIdColumnName = measurementIdColumnName;
        }
        /// <summary>
        /// Describes whether the measurement has any default rates configured against it.
        /// </summary>
        /// <param name="logicalMeasurementName"></param>
        /// <param name="areRatesConfigured"></param>
        public EnergyCostLogicalMeasurement(string logicalMeasurementName, bool areRatesConfigured, string valueColumnName, string measurementIdColumnName) : this(logicalMeasurementName, areRatesConfigured, valueColumnName, measurementIdColumnName, null)
        {

        }

        public EnergyCostLogicalMeasurement(string logicalMeasurementName, bool areRatesConfigured)
            : this(logicalMeasurementName, areRatesConfigured, null, null, null)
        {
        }

        public EnergyCostLogicalMeasurement(string logicalMeasurementName)
            : this(logicalMeasurementName, false, null, null, null)
        {
        }
        #endregion
        #region properties
        /// <summary>
        /// returns default = false value is yet to be set.
        /// </summary>
        public bool AreRatesConfigured
        {
            get { return m_AreRatesConfigured; }
            set { m_AreRatesConfigured = value; }
        }

        public string MeasurementIdColumnName
        {
            get { return m_MeasurementIdColumnName; }
            set { m_MeasurementIdColumnName = value; }
        }

        public string ValueColumnName
        {
            get
            {
                return m_ValueColumnName;
            }
            set
            {
                m_ValueColumnName = value;
            }
        }
        #endregion

        #region standard overrides function
        /// <summary>
        /// Any object that casts to LogicalMeasurement and has the same name is equal, whatever its
        /// subclass. An object of another type fails the cast, and the catch turns that into false.
        /// </summary>
        public override bool Equals(object o)
        {
            try
            {
                if (o == null)
                    return false;

                LogicalMeasurement other = (LogicalMeasurement)o;

                return other.LogicalMeasurementName == LogicalMeasurementName;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Combines the logical name's hash with the runtime type name's hash by XOR, so two
        /// instances of this class with the same name hash alike, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            return LogicalMeasurementName.GetHashCode() ^ this.GetType().Name.GetHashCode();
        }

        /// <summary>
        /// The casts to object make the null checks compare references and keep this operator from
        /// calling itself. Two nulls are equal, null against non-null is not, and otherwise Equals
        /// decides.
        /// </summary>
        public static bool operator ==(EnergyCostLogicalMeasurement m1, EnergyCostLogicalMeasurement m2)
        {
            try
            {
                if ((object)m1 == null)
                    return (object)m2 == null;

                return m1.Equals(m2);
            }
            catch
            {
                return false;
            }
        }

        public static bool operator !=(EnergyCostLogicalMeasurement m1, EnergyCostLogicalMeasurement m2)
        {
            return (!(m1 == m2));
        }
        #endregion
    }
}
