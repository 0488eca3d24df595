/*
 * Turns a multiple-sources argument into a table of source ids and display names.
 * DeserializeViewArgument stores the id list. GetData resolves that list into identity mappings
 * and looks up display names for all of them in one call. It then writes one row per mapping. A
 * mapping whose ControlId has no display name falls back to the mapping's own Name.
 */
using System.ComponentModel.Composition;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class SourceListDescriptionViewProvider : ViewProviderBase
    {
        #region Variables

        private readonly SourceListDescriptionSchema m_TableSchema = new SourceListDescriptionSchema();
        /// <summary>
        /// Set by DeserializeViewArgument and handed to the mapping lookup in GetRawData.
        /// </summary>
        private SourceIdListArgument m_SourceIds;

        #endregion

        #region properties

        public override string Name
        {
            get
            {
                return "ReportView_SourceListArgumentDescription";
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
                DeserializeSourceIdsArgument(argument);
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
                "MultipleSources"
            };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }


        #region Data Handling

        private void DeserializeSourceIdsArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_SourceIds))
                throw new ArgumentDeserializationException("MultipleSources", typeof(SourceIdListArgument));
        }

        private System.Data.DataTable GetRawData()
        {
            IdentityMappingCollection mappingCollection = DataAccess.GetSourceIdentityMappingCollection(m_SourceIds);

            System.Data.DataTable result = GetSampleDataTable();
            // A null or empty mapping collection gives a table with its columns and no rows, and
            // the display name lookup is skipped.
            if (mappingCollection != null && mappingCollection.Count > 0)
            {

                // Every ControlId goes into a single lookup call, and the returned dictionary is
                // keyed by ControlId.
                var idNameDict = DataAccess.GetDisplayNameList(mappingCollection.Select((item) => { return item.ControlId; }).ToArray());
                foreach (IIdentityMapping mapping in mappingCollection)
                {
                    // The id column receives DataStoreId, while the name lookup uses ControlId. A
                    // mapping whose ControlId is in the dictionary shows that entry; any other
                    // mapping shows its Name.
                    result.Rows.Add(new object[]
                    {
                        mapping.DataStoreId,
                        idNameDict.ContainsKey(mapping.ControlId) ? idNameDict[mapping.ControlId] : mapping.Name
                    });
                }
            }

            return result;
        }

        #endregion

        #endregion
    }
}
