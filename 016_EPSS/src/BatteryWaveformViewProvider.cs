/*
 * Produces the battery waveform report table, with one row per waveform sample for the generators
 * of the group named in the deserialized GeneratorStartArgument. DeserializeViewArgument must run
 * before GetData, because validation reads that argument. GetWaveformData validates the group,
 * posting warnings through PostMessage, stores it in Group, loads waveforms for the filtered
 * generators, offset-adjusts them and records LowestPointOffsetPair. Subclasses such as the
 * comparison provider reuse that method. TransformToDataTable then flattens the waveforms into
 * rows, skipping samples whose timestamp doesn't advance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Validation;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class BatteryWaveformViewProvider : EPSSViewProviderBase
    {
        /// <summary>
        /// Set only by DeserializeViewArgument. It is protected so subclasses can read the group id
        /// from it.
        /// </summary>
        protected GeneratorStartArgument   _generatorStartArgument;
        private readonly EPSSConfigurationDataAccess _dataAccess;
        private readonly ReportBusinessLogic _rbl;

        /// <summary>
        /// The no-data code and description go into inherited fields. The data access and business
        /// logic objects created here are shared by validation and by source name lookups.
        /// </summary>
        public BatteryWaveformViewProvider()
        {
            m_NoDataMessageCode = "NoData_RunResult";
            m_NoDataMessageDescription = JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.NoData_RunResult;
            _dataAccess = new EPSSConfigurationDataAccess();
            _rbl = new ReportBusinessLogic(_dataAccess);
        }

        public override string Name
        {
            get { return "ReportView_EPSS_BatteryWaveform"; }
        }

        /// <summary>
        /// Only the argument named GeneratorStartArgument is read. Any other name is ignored and
        /// leaves the field unchanged.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string key = argument.ArgumentName;
            if (key == "GeneratorStartArgument")
            {
                _generatorStartArgument = Serializer.Deserialize<GeneratorStartArgument>(argument.ArgumentData);
            }
        }

        public override string[] GetArgumentNames() {
            return BatteryWaveformViewDefinition.GetArgumentNames();
        }

        protected override DataTable GetData()
        {
            var waveforms = GetWaveformData();
            return TransformToDataTable(waveforms);
        }

        //Validate input from UI
        private bool ValidInput()
        {
            // The order matters: existence is checked first because GroupContainsGenerators reads
            // group.Generators. Each failing check posts a warning and returns false. Generators
            // without battery health support only produce warnings and don't stop the report.
            var group = _rbl.GetGroup(_generatorStartArgument.GroupArgument.LogicalGroupId);

            if (!GroupDoesExist(group) || !GroupContainsGenerators(group))
            {
                return false;
            }
            
            ValidateGeneratorNotConfiguredForHealth(group);
            
            // Group is set only after validation passes, and generator filtering, row building and
            // the comparison subclass all read it afterwards.
            Group = group;

            return true;
        }

        /// <summary>
        /// A true result from DataPresenceValidator means data is present. The comparison subclass
        /// posts its no-data warning when this returns false.
        /// </summary>
        protected override bool CheckForNoData(DataTable dataTable)
        {
            var validator = new DataPresenceValidator();
            return validator.ValidateTable(dataTable);
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Returns a table schema that describes the fields output in the report view result.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get { return new BatteryWaveformViewSchema(); }
        }

        /// <summary>
        /// Gets a collection of waveforms from the datasource for the given generators at the run result timestamp.
        /// </summary>
        protected IEnumerable<Waveform> GetWaveformData()
        {
            // Starts as an empty list, so failed validation returns no waveforms rather than null.
            IEnumerable<Waveform> waveforms = new List<Waveform>();

            //don't continue exception if it fails input validation
            if (ValidInput())
            {
                IEnumerable<Generator> generators = FilterGenerators();

                //create/fill waveforms from data source
                var genWaveformProvider = new GeneratorWaveform(_generatorStartArgument);
                waveforms = genWaveformProvider.GetWaveforms(generators.ToList());

                //adjust waveform offsets for easier comparison in reports
                var waveformOffsetAdjuster = new WaveformOffsetAdjuster(waveforms);

                // The adjuster's result is kept for the comparison subclass, which computes no
                // differences for offsets below this pair's offset.
                LowestPointOffsetPair = waveformOffsetAdjuster.Adjust();

                PostWarningIfNoWaveformsFound(waveforms);
            }

            return waveforms;
        }

        /// <summary>
        /// Virtual and null by default, which means no filtering. A value limits processing to
        /// generators with that logical source id.
        /// </summary>
        protected virtual int? LogicalSourceIdFilter { get; set; }

        protected TimestampValuePairWithOffset LowestPointOffsetPair { get; set; }

        /// <summary>
        /// Searches all configured generators, not only the group's, on every call. An unknown id
        /// gives an empty string.
        /// </summary>
        protected string GetSourceName(int sourceId)
        {
            var generator = _rbl.GetAllGenerators().Where(g => g.LogicalSourceID == sourceId).FirstOrDefault();

            if (generator == null)
            {
                return String.Empty;
            }

            return generator.LogicalSourceName;
        }

        protected Group Group { get; private set; }

        // A generator waveform filter strategy. Allows sub-classes to change the waveforms to process if necessary. I.e, the waveform comparison view.
        private IEnumerable<Generator> FilterGenerators()
        {
            if (!LogicalSourceIdFilter.HasValue)
            {
                return Group.Generators;
            }
            else
            {
                return Group.Generators.Where(g => g.LogicalSourceID == LogicalSourceIdFilter);
            }
        }

        /// <summary>
        /// Rows are added between BeginLoadData and EndLoadData. Timestamps are converted with
        /// ToLocalTime, so they appear in the server's local zone, unlike the comparison report,
        /// which uses the group's zone.
        /// </summary>
        private DataTable TransformToDataTable(IEnumerable<Waveform> waveforms)
        {
            // Process the waveforms into the datatable that will be used to generate the report.
            DataTable dataTable = GetSampleDataTable();
            dataTable.BeginLoadData();


            foreach (Waveform waveform in waveforms)
            {
                // Populate the datatable columns after we have all the waveform metadata
                // Doing this in case we need to share this method across other reports

                var sourceName = GetSourceName(waveform.SourceIdentifier);
                // Reset for each waveform, so the first pair of every waveform is kept whenever
                // its timestamp is later than DateTime.MinValue.
                DateTime? previousTimestamp = DateTime.MinValue;
                foreach(var pair in waveform.Pairs)
                {
                    // We will sometimes get duplicate timestamps with the same offset. They tend to slip in when the day turns over.
                    // This code will strip out any duplicates.
                    if (pair.Timestamp - previousTimestamp > ZeroMillisecondDifference )
                    {
                        // A row is written only when the timestamp is strictly later than the
                        // previous pair's, so equal and earlier timestamps are dropped. Example:
                        // 10:00:00, 10:00:00 and 10:00:01 yield two rows.
                        var row = dataTable.NewRow();
                        row.BeginEdit();
                        row["ReportGroup"] = Group.GroupName;
                        row["WaveformId"] = waveform.WaveformId;
                        row["LogicalSourceId"] = waveform.SourceIdentifier;
                        row["LogicalSourceName"] = sourceName;
                        row["TimeStamp"] = pair.Timestamp.ToLocalTime();
                        row["Value"] = pair.Value;
                        row["Offset"] = pair.Offset;
                        row["IsReference"] = waveform.IsReferenceWaveform;
                        row.EndEdit();
                        dataTable.Rows.Add(row);
                    }
                    // Updated even for skipped pairs, so each pair is compared with the one
                    // directly before it.
                    previousTimestamp = pair.Timestamp;
                }
            }
            dataTable.EndLoadData();

            return dataTable;
        }

        /// <summary>
        /// Equal to TimeSpan.Zero, with a new instance built on each read.
        /// </summary>
        private TimeSpan ZeroMillisecondDifference
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        /// <summary>
        /// When the lookup found nothing, posts a warning that includes the requested group id.
        /// </summary>
        private bool GroupDoesExist(Group group)
        {
            if (group == null)
            {
                var message = String.Format(JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.GroupDoesNotExist, _generatorStartArgument.GroupArgument.LogicalGroupId);
                PostMessage(new ViewMessageHandlerArgs(message, JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.WaveformWarning, "Warning"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called only after GroupDoesExist, so the group is not null here. An empty generator list
        /// posts a warning with the group name.
        /// </summary>
        private bool GroupContainsGenerators(Group group)
        {
            if (group.Generators.Count == 0)
            {
                var message = String.Format(JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.GroupDoesNotContainGenerators, group.GroupName);
                PostMessage(new ViewMessageHandlerArgs(message, JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.WaveformWarning, "Warning"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts a warning when no waveforms were loaded. Count() enumerates the whole sequence,
        /// and the method returns whether any waveform was found.
        /// </summary>
        private bool PostWarningIfNoWaveformsFound(IEnumerable<Waveform> waveforms)
        {
            if (waveforms.Count() == 0)
            {
                PostMessage(new ViewMessageHandlerArgs(String.Format(JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.NoWaveformsFound),
                    JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.WaveformWarning, "Warning"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generators excluded in the argument are skipped. Each remaining generator without
        /// battery health support posts its own warning naming it, and validation still succeeds.
        /// </summary>
        private void ValidateGeneratorNotConfiguredForHealth(Group group)
        {
            foreach (var gen in group.Generators)
            {
                if (!_generatorStartArgument.GroupArgument.IsGeneratorExcluded(gen.LogicalSourceID) && !gen.SupportBatteryHealth)
                {
                    var message = string.Format(JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.GenNotConfiguredForBatteryHealth, gen.LogicalSourceName);

                    PostMessage(new ViewMessageHandlerArgs(message, JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources.WaveformWarning, "Warning"));
                }
            }

        }

    }
}
