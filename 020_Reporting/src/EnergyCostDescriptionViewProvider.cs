/*
 * Turns an energy cost argument into a description table. DeserializeViewArgument stores the
 * deserialized argument in a field. GetData later expands it into one row per energy rate, one per
 * demand rate and one per wages rate, plus a fee row when a fee name is set. Each row is a
 * positional array in EnergyCostDescriptionSchema's column order, and columns belonging to other
 * row kinds get empty strings or zeros. No query is made; every value comes from the argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class EnergyCostDescriptionViewProvider : ViewProviderBase
    {
        #region Members

        /// <summary>
        /// Set only by DeserializeViewArgument. GetData reads it without a null check, so an
        /// argument must be deserialized first.
        /// </summary>
        private EnergyCostArgument m_EnergyCost;

        private readonly EnergyCostDescriptionSchema m_TableSchema = new EnergyCostDescriptionSchema();

        #endregion

        #region Constructors

        public EnergyCostDescriptionViewProvider()
        {
        }

        #endregion

        #region Properties


        public override string Name
        {
            get
            {
                return "ReportView_EnergyCostArgumentDescription";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return m_TableSchema;
            }
        }

        #endregion

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // A null envelope is ignored and leaves m_EnergyCost as it was.
            if (argument != null)
                DeserializeEnergyCostArgument(argument);
        }

        protected override DataTable GetData()
        {
            DataTable rawData = GetRawData();
            return rawData;
        }

        public override string[] GetArgumentNames()
        {
            // This single name is the same one reported when deserialization fails.
            var result = new[]
            {
                "EnergyCost"
            };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #region Data Handling
        private void DeserializeEnergyCostArgument(ArgumentEnvelope argument)
        {
            // A payload that fails to deserialize raises ArgumentDeserializationException, naming
            // the argument and its expected type.
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_EnergyCost))
                throw new ArgumentDeserializationException("EnergyCost", typeof(EnergyCostArgument));
        }

        private DataTable GetRawData()
        {
            DataTable result = GetSampleDataTable();


            // Copying the three rate collections into lists requires each one to be non-null. The
            // energy and demand list counts are then written into every row.
            List<EnergyCostMeasurementRateArgument> energyMeasurements
                 = new List<EnergyCostMeasurementRateArgument>(m_EnergyCost.EnergyMeasurementRates);
            List<EnergyCostMeasurementRateArgument> demandMeasurements
                = new List<EnergyCostMeasurementRateArgument>(m_EnergyCost.DemandMeasurementRates);

            List<EnergyCostWagesRateArgument> wagesRates
              = new List<EnergyCostWagesRateArgument>(m_EnergyCost.WagesRates);

            //Add rows for the energy section
            foreach (EnergyCostMeasurementRateArgument energyMeasurement in energyMeasurements)
            {
                // An energy row holds the five shared values, then the rate's period name, rate
                // value and measurement name. Blanks follow for the demand group, the wages group
                // and the fee, then the two counts, for 21 values in all.
                result.Rows.Add(new object[]
                {
                    m_EnergyCost.IsCoincidentDemand,
                    m_EnergyCost.MainMeterId,
                    m_EnergyCost.MainMeterHierarchyId,
                    m_EnergyCost.UseTouRates,
                    m_EnergyCost.TouScheduleId,

                    energyMeasurement.TouPeriodName,
                    energyMeasurement.RateValue,
                    energyMeasurement.MeasurementName,

                    string.Empty,
                    0,
                    string.Empty,

                    0,
                    0,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    0,

                    string.Empty,
                    0,
                    energyMeasurements.Count,
                    demandMeasurements.Count
                });
            }

            foreach (EnergyCostMeasurementRateArgument demandMeasurement in demandMeasurements)
            {
                // Demand rows follow all the energy rows and fill the demand group in place of the
                // energy group.
                result.Rows.Add(new object[]
                {
                    m_EnergyCost.IsCoincidentDemand,
                    m_EnergyCost.MainMeterId,
                    m_EnergyCost.MainMeterHierarchyId,
                    m_EnergyCost.UseTouRates,
                    m_EnergyCost.TouScheduleId,

                    string.Empty,
                    0,
                    string.Empty,
                    demandMeasurement.TouPeriodName,
                    demandMeasurement.RateValue,
                    demandMeasurement.MeasurementName,

                    0,
                    0,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    0,

                    string.Empty,
                    0,
                    energyMeasurements.Count,
                    demandMeasurements.Count
                });
            }

            foreach (EnergyCostWagesRateArgument wagesRate in wagesRates)
            {
                // Wages rows come after the demand rows. Each one puts its source and measurement
                // ids, hierarchy ids, user-defined name and rate value into the wages group.
                result.Rows.Add(new object[]
                {
                    m_EnergyCost.IsCoincidentDemand,
                    m_EnergyCost.MainMeterId,
                    m_EnergyCost.MainMeterHierarchyId,
                    m_EnergyCost.UseTouRates,
                    m_EnergyCost.TouScheduleId,

                    string.Empty,
                    0,
                    string.Empty,
                    string.Empty,
                    0,
                    string.Empty,

                    wagesRate.SourceId,
                    wagesRate.MeasurementId,
                    wagesRate.SourceHierarchyId,
                    wagesRate.MeasurementHierarchyId,
                    wagesRate.UserDefinedMeasurementName,
                    wagesRate.RateValue,

                    string.Empty,
                    0,
                    energyMeasurements.Count,
                    demandMeasurements.Count
                });
            }

            // For example, two energy rates, one demand rate, three wages rates and a fee name
            // give 2 + 1 + 3 + 1 = 7 rows. Each row has EnergyMeasurementCount 2 and
            // DemandMeasurementCount 1. With a null or empty fee name the table has 6 rows.
            if (!string.IsNullOrEmpty(m_EnergyCost.AdditionalFeeName))
            {
                // The fee row writes false, zero and empty strings into the shared settings
                // instead of the argument's values. Only the fee name, the fee amount and the two
                // counts carry data.
                result.Rows.Add(new object[]
                {
                    false,
                    0,
                    string.Empty,
                    false,
                    0,
                    string.Empty,

                    0,
                    string.Empty,
                    string.Empty,
                    0,
                    string.Empty,

                    0,
                    0,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    0,

                    m_EnergyCost.AdditionalFeeName,
                    m_EnergyCost.AdditionalFee,
                    energyMeasurements.Count,
                    demandMeasurements.Count
                });
            }

            // Rows are returned without AcceptChanges, so they keep their Added state.
            return result;
        }


       
        #endregion
    }
}
