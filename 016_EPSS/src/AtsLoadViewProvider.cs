/*
 * Produces the ATS and equipment load view. It reads a date range, a logical group and a
 * daily-rollup flag from the arguments. It then walks the group's transfer switches and equipment
 * and adds load rows for each included source, using the helpers in LogicalSourceLoadViewProvider.
 * Transfer switches are added only when a licence feature is activated, while equipment is added
 * without that check. The class also exposes a FeatureId through ILicensableFeature.
 */
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// ATS and equipment load view provider
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class AtsLoadViewProvider : LogicalSourceLoadViewProvider, ILicensableFeature
    {

        #region Constructor

        public AtsLoadViewProvider()
        {
            // The initial no-data code. GetLoadData replaces it with a formatted message once the
            // group is found.
            m_NoDataMessageCode = "NoData_RunResult";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_RunResult;
        }

        #endregion

        #region Public Properties

        public override string Name
        {
            // Same string as LogicalSourceLoadViewSchema.TableName.
            get { return "ReportView_EPSS_AtsLoad"; }
        }

        /// <summary>
        /// Returns an array of the argument names that are associate with this view.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            return LoadLogicalSourceViewDefinition.GetArgumentNames();
        }

        #endregion

        #region LogicalSourceLoadComponentReportViewProvider Overrides

        /// <summary>
        /// The base class formats this string with the logical source name as {0} whenever a source
        /// has no usable data.
        /// </summary>
        protected override string GetNoDataForSourceFormatString()
        {
            return EPSSViewProviderResources.NoDataForEquipment;
        }
        #endregion

        #region EPSSViewProviderBase Overrides

        /// <summary>
        /// Fills the base-class fields that GetLoadData and the row builders read. Unknown argument
        /// names are ignored.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;
            switch (argumentName)
            {
                case "DateRangeArgument":
                    this._dateRange = Serializer.Deserialize<ValreNex.Reporting.View.ViewArguments.DateRangeArgument>(argument.ArgumentData);
                    break;
                case "LogicalGroupArgument":
                   this._logicalGroup = Serializer.Deserialize<LogicalGroupArgument>(argument.ArgumentData);
                    break;
                case "DailyRollupMode":
                    // If parsing fails, TryParse sets the flag to false, so any text other than a
                    // boolean literal selects summary mode.
                    bool.TryParse(argument.ArgumentData, out _dailyRollupMode);
                    break;
            }
        }

        /// <summary>
        /// Gets the load data.
        /// </summary>
        protected override DataTable GetData()
        {
            return GetLoadData();
        }
        #endregion

        #region Private Methods

        private DataTable GetLoadData()
        {
            // Get a table using the base table schema.
            var loadDataTable = GetSampleDataTable();

            // When the range uses the server's local zone or a custom zone, rows read the local
            // timestamp column that the base adds. Otherwise they keep the UTC column. There is no
            // else branch, so once switched the field stays switched for later calls on the same
            // instance.
            if (_dateRange.IsServerLocal || this._dateRange.IsCustomTimeZone)
            {
                _timestampColumn = TimestampLocalColumn;
            }
          
            var EpssConfigurationDataAccess = new EPSSConfigurationDataAccess();
            // Initialize the business logic layer
            _rbl = new ReportBusinessLogic(EpssConfigurationDataAccess);
        
            // _logicalGroup must have been deserialized before this point. If GetGroup returns
            // null, no rows are added and the table comes back empty.
            _reportGroup = _rbl.GetGroup(_logicalGroup.LogicalGroupId);

            if (_reportGroup != null)
            {
                // Replaces the no-data code with a message that names the group. This happens
                // before any rows are built.
                m_NoDataMessageCode = string.Format(EPSSViewProviderResources.NoATSConfigured, _reportGroup.GroupName);
                // Transfer-switch rows depend on this activated feature. The equipment loop below
                // does not check it.
                if (Licensing.LicenseManagerFactory.Instance.IsFeatureActivated("IE7_EPSS"))
                {
                    foreach (LogicalSource logicalSource in _reportGroup.TransferSwitches)
                    {
                        LoadLogicalSource loadSource = logicalSource as LoadLogicalSource;
                        // A switch is included only if it supports load data and the group
                        // argument does not exclude it by ID.
                        if (loadSource.SupportsLoadData && !_logicalGroup.IsTransferSwitchExcluded(logicalSource.LogicalSourceID))
                        {
                            GetLoadDataForLogicalSource(loadDataTable, loadSource);
                        }
                    }
                }
                // Equipment is filtered only by the group's exclusion list, with no licence or
                // SupportsLoadData check.
                foreach (var logicalSource in _reportGroup.Equipment)
                {
                    if (!_logicalGroup.IsEquipmentExcluded(logicalSource.LogicalSourceID))
                    {
                        GetLoadDataForLogicalSource(loadDataTable, logicalSource);
                    }
                }
            }

            // Marks every added row as unchanged, so the returned table carries no pending edits.
            loadDataTable.AcceptChanges();
            return loadDataTable;
        }

        /// <summary>
        /// The licensing identifier for this provider. It is a different string from the feature
        /// checked before adding transfer switches.
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_Equipment_Capacity"; }
        }
        #endregion        
    }
}
