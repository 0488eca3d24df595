/*
 * Stores a logical measurement name and an optional default measurement name, and gives instances
 * value equality. Equals and the == and != operators treat two instances as equal when their
 * logical names match, whatever their default names are.
 */
using System;
namespace ValreNex.Reporting.View.Provider
{
    public class LogicalMeasurement
    {
        #region Private Member Variables
        protected string m_DefaultMeasurementName;
        protected string m_LogicalMeasurementName;
        #endregion

        #region Constructors

        public LogicalMeasurement(string logicalMeasurementName, string defaultMeasurementName)
        {
            m_LogicalMeasurementName = logicalMeasurementName;
            m_DefaultMeasurementName = defaultMeasurementName;
        }

        /// <summary>
        /// Leaves the default measurement name null.
        /// </summary>
        public LogicalMeasurement(string logicalMeasurementName)
            : this(logicalMeasurementName, null)
        {
        }

        #endregion

        #region Properties

        public string DefaultMeasurementName
        {
            get
            {
                return m_DefaultMeasurementName;
            }
            set
            {
                m_DefaultMeasurementName = value;
            }
        }

        public string LogicalMeasurementName
        {
            get
            {
                return m_LogicalMeasurementName;
            }
            set
            {
                m_LogicalMeasurementName = value;
            }
        }
        #endregion

        #region Object Overrides
        public override bool Equals(object o)
        {
            try
            {
                if (o == null)
                {
                    return false;
                }

                // This cast throws for any argument that is not a LogicalMeasurement, and the
                // catch below turns that into false.
                LogicalMeasurement other = (LogicalMeasurement)o;

                // Only the logical name is compared. For example, ("kW", "A") equals ("kW", "B").
                return other.LogicalMeasurementName == LogicalMeasurementName;
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return
                LogicalMeasurementName.GetHashCode()
                ^
                GetType().Name.GetHashCode();
        }

        public static bool operator ==(LogicalMeasurement m1, LogicalMeasurement m2)
        {
            try
            {
                // The casts to object avoid calling this operator again. Two nulls compare equal,
                // and null against non-null gives false.
                if (((object)m1) == null) 
                {
                    return ((object)m2) == null;
                }

                return m1.Equals(m2);

            }catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the negation of ==, so it keeps the same null rules.
        /// </summary>
        public static bool operator !=(LogicalMeasurement m1, LogicalMeasurement m2)
        {
            return !(m1 == m2);
        }
        #endregion
    }
}
