/*
 * Lists the identity mappings of the requested sources and measurements in a single table, one row
 * per mapping with its type, name, control id and data store id. Arguments go through the shared
 * Common deserializers into two fields. GetData then resolves each list through the data access
 * layer and appends all source rows before any measurement rows.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Configuration;
using ValreNex.Data;
using ValreNex.Reporting.View.Factory;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class IdentityMappingViewProvider : ViewProviderBase
    {
        public const string ViewProviderName = "ReportView_IdentityMapping";
        public const string MappingTypeColumn = "MappingType";
        public const string NameColumn = "Name";
        public const string ControlIdColumn = "ControlID";
        public const string ReportIdColumn = "ReportID";

        public const string MappingTypeSource = "Source";
        public const string MappintTypeMeasurement = "Measurement";
        
        private MeasurementIdListArgument m_MeasurementList;
        private SourceIdListArgument m_SourceList;

        #region Overrides of ViewProviderBase
        /// <summary>
        /// The envelope must not be null, since its name is read without a check. Unknown names are
        /// ignored, and a repeated name replaces the list stored earlier.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case ViewArgumentConstants.SourceIdListArgumentName:
                    m_SourceList = Common.DeserializeSourceIdsArgument(argument);
                    break;

                case ViewArgumentConstants.MeasurementIdListArgumentName:
                    m_MeasurementList = Common.DeserializeMeasurementIdsArgument(argument);
                    break;
            }
        }

        /// <summary>
        /// If an argument never arrived, its field is still null, and that null is what gets passed
        /// to the mapping lookup.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable result = GetSampleDataTable();
            IdentityMappingCollection sources = DataAccess.GetSourceIdentityMappingCollection(m_SourceList);
            AddIdentityMappings(MappingTypeSource, result, sources);

            IdentityMappingCollection measurements = DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementList);
            AddIdentityMappings(MappintTypeMeasurement, result, measurements);

            return result;
        }

        /// <summary>
        /// Values are added by position, so their order must match the schema: type, name, control
        /// id, then the data store id in the ReportID column.
        /// </summary>
        private static void AddIdentityMappings(string mappingType, DataTable table, IdentityMappingCollection identities)
        {
            foreach (IIdentityMapping map in identities)
            {
                table.Rows.Add(mappingType, map.Name, map.ControlId, map.DataStoreId); 
            }
        }


        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        public override string[] GetArgumentNames()
        {
            return new string[] {ViewArgumentConstants.SourceIdListArgumentName,
                                 ViewArgumentConstants.MeasurementIdListArgumentName};
        }
        #endregion

        /// <summary>
        /// A new schema instance is built on every access instead of being cached.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get { return new IdentityMappingTableSchema();  }
        }

        /// <summary>
        /// The nested schema uses the provider's column constants and its table name is the same as
        /// the provider Name. All four columns come from StringColumnGenerator, so ids are held as
        /// text.
        /// </summary>
        public class IdentityMappingTableSchema : TableSchemaBase
        {
            protected override ColumnGenerator[] GetColumnList()
            {
                return new ColumnGenerator[]
                           {
                               new StringColumnGenerator(MappingTypeColumn),
                               new StringColumnGenerator(NameColumn),
                               new StringColumnGenerator(ControlIdColumn),
                               new StringColumnGenerator(ReportIdColumn)
                           };
            }

            public override String TableName
            {
                get
                {
                    return ViewProviderName;
                }
            }
        }

        public override string Name
        {
            get { return ViewProviderName; }
        }
    }
}
