/*
 * Turns a multiple-measurements argument into a two-column table of identifiers and names.
 * DeserializeViewArgument stores the deserialized id list. GetData resolves that list through
 * DataAccess into identity mappings and writes one row per mapping. Rows follow the order in which
 * the mapping collection yields them.
 */
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class MeasurementListDescriptionViewProvider : ViewProviderBase
    {
        #region Variables

        private readonly MeasurementListDescriptionSchema m_TableSchema = new MeasurementListDescriptionSchema();
        /// <summary>
        /// Filled by DeserializeViewArgument and passed unchanged to the mapping lookup; a null
        /// envelope leaves it unset.
        /// </summary>
        private MeasurementIdListArgument m_MeasurementIdListArgument;

        #endregion

        #region properties

        public override string Name
        {
            get
            {
                return "ReportView_MeasurementListArgumentDescription";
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

        #region functions


        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
                DeserializeMeasurementIdsArgument(argument);
        }

        protected override System.Data.DataTable GetData()
        {
            System.Data.DataTable rawData = GetRawData();
            return rawData;
        }

        public override string[] GetArgumentNames()
        {
            var result = new[]
            {
                "MultipleMeasurements"
            };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }


        #region Data Handling

        private void DeserializeMeasurementIdsArgument(ArgumentEnvelope argument)
        {
            // A failed deserialization throws ArgumentDeserializationException for
            // "MultipleMeasurements".
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_MeasurementIdListArgument))
                throw new ArgumentDeserializationException("MultipleMeasurements", typeof(MeasurementIdListArgument));
        }

        private System.Data.DataTable GetRawData()
        {
            // An empty mapping collection yields a table with its columns and no rows.
            IdentityMappingCollection mappings = DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementIdListArgument);

            System.Data.DataTable result = GetSampleDataTable();
            foreach (IIdentityMapping mapping in mappings)
            {
                // The values are positional: ControlId fills the ID column and Name fills the Name
                // column.
                result.Rows.Add(new object[]
                {
                    mapping.ControlId,
                    mapping.Name
                });
            }

            return result;
        }

        #endregion

        #endregion
    }
}
