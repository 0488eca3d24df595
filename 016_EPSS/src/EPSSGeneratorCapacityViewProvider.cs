/*
 * Builds the generator capacity report table for one logical group, combining load rows taken at
 * each aggregation period's coincident peak with stepped capacity rows derived from generator
 * nameplate ratings. DeserializeViewArgument fills the shared fields (_dateRangeArg,
 * _logicalGroupArg, _groupingType), and GetData must run after them because it reads those fields
 * without null checks. GetData chooses the timestamp column, then GetGeneratorCapacityData loads
 * the group, finds the peaks with GetCoIncidentPeaks, and adds load rows and then threshold rows
 * to one table. Finally, aggregation period information is added to the whole table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// EPSS Generator Capacity Provider
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class EPSSGeneratorCapacityViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        private LogicalGroupArgument _logicalGroupArg;
        private DateRangeArgument _dateRangeArg;
        /// <summary>
        /// Changes only when the aggregation argument exactly matches the Monthly or Weekly name;
        /// otherwise it keeps its current value, which starts as the enum's default.
        /// </summary>
        private GroupingType _groupingType;
        /// <summary>
        /// Column read from historical data for grouping, peak matching and row timestamps; GetData
        /// may switch it to the local column before any of those reads.
        /// </summary>
        private string _timestampColumn = "TimestampUtc";

        /// <summary>
        /// Initializes a new instance of the <see cref="EPSSGeneratorCapacityViewProvider"/> class.
        /// </summary>
        public EPSSGeneratorCapacityViewProvider()
        {
            m_NoDataMessageCode = "NoData_RunResult";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_RunResult;
        }

        /// <summary>
        /// Gets the name of this provider. This is used when searching for a view
        /// provider instance. The view provider will return a value that matches
        /// the name that the view definition returns for its name.
        /// </summary>
        public override string Name
        {
            get 
            {
                return EPSSGeneratorCapacityViewDefinition.Name;
            }
        }

        /// <summary>
        /// When implemented in a derived view, converts specific arguments into view update arguments.
        /// </summary>
        /// <param name="argument">Serialized view argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Argument names not matched by any case are ignored.
            switch (argument.ArgumentName)
            {
                case EPSSGeneratorCapacityViewDefinition.DateRange:
                    _dateRangeArg = Serializer.Deserialize<DateRangeArgument>(argument.ArgumentData);
                    break;
                case EPSSGeneratorCapacityViewDefinition.LogicalGroupId:
                    _logicalGroupArg = Serializer.Deserialize<LogicalGroupArgument>(argument.ArgumentData);
                    break;

                case AggregationPeriodColumn:

                    // Uses an exact, case-sensitive comparison with the enum names, so a value
                    // such as "monthly" leaves the grouping unchanged.
                    if (argument.ArgumentData == GroupingType.Monthly.ToString())
                    {
                        _groupingType = GroupingType.Monthly;
                    }
                    else if (argument.ArgumentData == GroupingType.Weekly.ToString())
                    {
                        _groupingType = GroupingType.Weekly;
                    }

                    break;
            }                       
        }

        /// <summary>
        /// Retrieves the name of the arguments.
        /// </summary>
        /// <returns>Array of the arguments.</returns>
        public override string[] GetArgumentNames()
        {
            return EPSSGeneratorCapacityViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// When implemented in a derived view, gets the retrieved data.
        /// </summary>
        /// <returns>Retrieved data.</returns>
        protected override DataTable GetData()
        {
            // Must run before GetGeneratorCapacityData, because GetCoIncidentPeaks and
            // AddLoadSourceMetaData both read _timestampColumn.
            if (_dateRangeArg.IsServerLocal || _dateRangeArg.IsCustomTimeZone)
            {
                this._timestampColumn = TimestampLocalColumn;
            }


            DataTable dataTable = GetGeneratorCapacityData();
            AddDateTimeGroupInformation(dataTable, EPSSGeneratorCapacityViewSchema.TimestampColumn, _groupingType, false);

            return dataTable;
        }

        /// <summary>
        /// When implemented in a derived view, returns a new instance of PlatformDataAccess.
        /// </summary>
        /// <returns>A new instance of PlatformDataAccess.</returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// When implemented in a derived view, the schema of the data table to be rendered. May be null.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get { return new EPSSGeneratorCapacityViewSchema(); }
        }

        /// <summary>
        /// Gets the required load source capacity data.
        /// </summary>
        /// <returns>Load source capacity data.</returns>
        private DataTable GetGeneratorCapacityData()
        {
            // Starts as an empty table with the view schema; it is returned empty, apart from the
            // posted warning, when the group is missing or has no load sources.
            DataTable requiredPortConfigTable = GetSampleDataTable();

            Group logicalGroup = new ReportBusinessLogic(new EPSSConfigurationDataAccess()).GetGroup(_logicalGroupArg.LogicalGroupId);

            if (logicalGroup != null)
            {
                IList<GroupLoadSource> loadSources = logicalGroup.GroupLoadSources;

                // Capacity thresholds are added only when at least one load source exists, and
                // this check also guarantees GetCoIncidentPeaks a non-empty list.
                if (loadSources.Count > 0)
                {
                    DataTable historicalData = GetCoIncidentPeaks(loadSources, _groupingType);

                    AddLoadSourceMetaData(loadSources, requiredPortConfigTable, historicalData, logicalGroup.GroupName);

                    AddCapacityThresholds(logicalGroup, requiredPortConfigTable);
                }
                else
                {
                    PostMessage(new ViewMessageHandlerArgs(
                                    string.Format(EPSSViewProviderResources.EPSSGroupNoLoadSource, logicalGroup.GroupName),
                                    EPSSViewProviderResources.NoLoadSourcesFound,
                                    "Warning"));
                }
            }
            else
            {
                PostMessage(new ViewMessageHandlerArgs(
                                string.Format(EPSSViewProviderResources.GroupDoesNotExist, _logicalGroupArg.LogicalGroupId),
                                EPSSViewProviderResources.WaveformWarning,
                                "Warning"));
            }

            return requiredPortConfigTable;
        }

        /// <summary>
        /// Orders two generators by ascending nameplate rating, using the sign returned by
        /// int.CompareTo.
        /// </summary>
        private int CompareGeneratorNameplates(Generator gen1, Generator gen2)
        {
            return gen1.NamePlateRating.CompareTo(gen2.NamePlateRating);
        }

        /// <summary>
        /// For each load source, maps its source and measurement ids to data store ids, selects
        /// that source's rows from the peak data, and copies each one as a Load row carrying its
        /// priority level id, name, transfer time and colour.
        /// </summary>
        private void AddLoadSourceMetaData(IList<GroupLoadSource> loadSources, DataTable dt, DataTable loggedData, string groupName)
        {
            SourceIdListArgument singleSourceIdArgument = new SourceIdListArgument();
            MeasurementIdListArgument singeMeasurementIdArgument = new MeasurementIdListArgument();

            foreach (var loadSource in loadSources)
            {
                // The two argument objects are reused, so they are cleared on every pass to make
                // each lookup carry exactly one id.
                singleSourceIdArgument.ClearSourceIdList();
                singeMeasurementIdArgument.ClearMeasurementIdList();
                singleSourceIdArgument.AddSourceId(loadSource.SourceId);
                singeMeasurementIdArgument.AddMeasurementId(loadSource.MeasurementId);

                IdentityMappingCollection idCollection = DataAccess.GetSourceIdentityMappingCollection(singleSourceIdArgument);
                IdentityMappingCollection measIdCollection = DataAccess.GetMeasurementIdentityMappingCollection(singeMeasurementIdArgument);
                CheckMeasurementDataStoreIds(measIdCollection);

                // A load source with no source or measurement mapping adds no rows, and only the
                // first mapping of each collection is used.
                if (idCollection.Count > 0 && measIdCollection.Count > 0)
                {
                    // Builds a filter such as SourceId='12' AND MeasurementId='7' against the
                    // merged peak data.
                    DataRow[] requiredRows = loggedData.Select(string.Format("{0}='{1}' AND {2}='{3}'",
                        "SourceId", idCollection[0].DataStoreId,
                        "MeasurementId", measIdCollection[0].DataStoreId));
                    foreach (var dRow in requiredRows)
                    {

                        DataRow newRow = dt.NewRow();
                        newRow[EPSSGeneratorCapacityViewSchema.ValueColumn] = dRow[EPSSGeneratorCapacityViewSchema.ValueColumn];
                        newRow[EPSSGeneratorCapacityViewSchema.TimestampColumn] = dRow[_timestampColumn];
                        newRow[EPSSGeneratorCapacityViewSchema.IdColumn] = loadSource.PriorityLevel.PriorityLevelID;
                        newRow[EPSSGeneratorCapacityViewSchema.NameColumn] = loadSource.PriorityLevel.PriorityLevelName;
                        // The ordinal is the required transfer time in ticks, so a 10 second
                        // transfer time gives 100000000.
                        newRow[EPSSGeneratorCapacityViewSchema.OrdinalColumn] = (double)loadSource.PriorityLevel.RequiredTransferTime.Ticks;
                        newRow[EPSSGeneratorCapacityViewSchema.ReportGroupColumn] = groupName;
                        newRow[EPSSGeneratorCapacityViewSchema.TypeColumn] = EPSSGeneratorCapacityViewSchema.LoadType;
                        newRow[EPSSGeneratorCapacityViewSchema.PriorityColor] = EPSSGeneratorCapacityViewProvider.GetRgbColor(loadSource.PriorityLevel.PriorityColor);
                        dt.Rows.Add(newRow);
                    }
                }
            }
        }

        /// <summary>
        /// Color.FromArgb(int) yields an unnamed colour, whose Name is the lowercase hex of the
        /// ARGB value without leading zeros. An alpha byte of 0x10 or more gives 8 characters, and
        /// the alpha pair is then dropped: 0xFF4FA600 gives "ff4fa600" and then "#4fa600". A
        /// smaller alpha gives a shorter name and falls back to the default green.
        /// </summary>
        private static String GetRgbColor(int priorityColor)
        {
            Color colorRGB = Color.FromArgb(priorityColor);
            String defaultColor = colorRGB.Name;
            if (string.IsNullOrWhiteSpace(defaultColor) || defaultColor == null || defaultColor.Length != 8)
            {
               defaultColor = "#4FA600"; //default color
            }
            else
            {
                defaultColor = '#' + defaultColor.Substring(2);
            }

            return defaultColor;
        }

        /// <summary>
        /// Merges every load source's historical data, sums the values across sources at each
        /// timestamp, and picks, per aggregation period, the timestamp with the largest sum. For
        /// example, if one period holds 01:00 with sums 30+20=50 and 02:00 with 25+40=65, only the
        /// rows at 02:00 are returned.
        /// </summary>
        private DataTable GetCoIncidentPeaks(IList<GroupLoadSource> loadSources, GroupingType type)
        {
            DataTable coincidentPeaks = null;
            foreach (GroupLoadSource loadSource in loadSources)
            {
                DataTable historicalData = GetHistoricalData(loadSource.SourceId,
                                                             loadSource.MeasurementId,
                                                             this._dateRangeArg);
                // The first source's table becomes the accumulator, and later tables are merged
                // into it.
                if (coincidentPeaks == null)
                {
                    coincidentPeaks = historicalData;
                }
                else
                {
                    coincidentPeaks.Merge(historicalData);
                }
            }

            // The list is non-empty at the only call site, so coincidentPeaks is not null here.
            AddLocalTimestamp(coincidentPeaks, _dateRangeArg.GetTimeZoneInfo());
            AddDateTimeGroupInformation(coincidentPeaks, _timestampColumn, type, true);

            // All rows sharing a timestamp fall in the same period, so taking the period from the
            // group's first row is enough.
            var maxValForTimestamps = from r in coincidentPeaks.AsEnumerable()
                                      group r by r[_timestampColumn]
                                          into group1
                                          select
                                              new
                                              {
                                                  GroupCriteria = group1.Key,
                                                  Value = group1.Sum(s => s.Field<double>(EPSSGeneratorCapacityViewSchema.ValueColumn)),
                                                  Time = group1.First().Field<DateTime>(AggregationPeriodColumn)
                                              };

            List<DateTime> peakTimes = new List<DateTime>();

            // OrderBy is stable, so when two timestamps in a period have equal sums, the one
            // grouped first wins.
            foreach (var grp in from s in maxValForTimestamps group s by s.Time)
            {
                var orderedResult = from s in grp orderby s.Value descending select s;

                peakTimes.Add((DateTime)orderedResult.First().GroupCriteria);
            }

            // Clone copies only the schema, so the result holds just the rows imported at peak
            // timestamps.
            DataTable requiredDataTable = coincidentPeaks.Clone();

            foreach (DateTime peakTime in peakTimes)
            {
                // Formats with the invariant culture so the #date# literal is in the
                // month/day/year form that the DataTable expression parser reads.
                DataRow[] rows = coincidentPeaks.Select(string.Format(CultureInfo.InvariantCulture, "{0}=#{1}#", _timestampColumn, peakTime));

                foreach (var row in rows)
                {
                    requiredDataTable.ImportRow(row);
                }
            }

            return requiredDataTable;
        }

        /// <summary>
        /// Sums the nameplate ratings of the generators that are not excluded, then emits one
        /// stepped level per generator, removing the largest remaining unit each time. With ratings
        /// 500, 300 and 200, the levels are 1000 (total, id 0), 500 (N-1) and 200 (N-2); the
        /// smallest unit is never subtracted, so no zero level appears.
        /// </summary>
        private void AddCapacityThresholds(Group group, DataTable dt)
        {
            List<int> namePlateRatings = new List<int>();

            int groupNameOrder = 0;
            foreach (Generator generator in group.Generators)
            {
                if (!_logicalGroupArg.IsGeneratorExcluded(generator.LogicalSourceID))
                {
                    namePlateRatings.Add(generator.NamePlateRating);
                    groupNameOrder += generator.NamePlateRating;
                }
 
            }
            // Sorts in descending order so that each N-minus step removes the largest unit still
            // counted.
            namePlateRatings.Sort((x, y) => y.CompareTo(x));

            int nMinus = 0;
            int i = 0;

            foreach (int plateRating in namePlateRatings)
            {
                // nMinus is 0 on the first pass, so the first level is the full total.
                groupNameOrder = groupNameOrder - nMinus;

                DataTable tempTable = GetSampleDataTable();

                // Adds one row per calendar day with both ends included; a range from the 1st to
                // the 3rd gives three rows.
                for (DateTime date = _dateRangeArg.StartDate.Date; date <= _dateRangeArg.EndDate.Date; date = date.AddDays(1))
                {
                    DataRow newRow = tempTable.NewRow();
                    newRow[EPSSGeneratorCapacityViewSchema.ValueColumn] = groupNameOrder;
                    newRow[EPSSGeneratorCapacityViewSchema.TimestampColumn] = date.Date;
                    newRow[EPSSGeneratorCapacityViewSchema.IdColumn] = i;

                    string capacityName = EPSSViewProviderResources.TotalCapacity;
                    string capacityType = EPSSGeneratorCapacityViewSchema.GroupCapacityType;

                    // Id 0 is the group's total capacity; higher ids become N-minus levels named
                    // with the formatted count.
                    if (i != 0)
                    {
                        capacityName = String.Format(EPSSViewProviderResources.NMinus, i.ToString());
                        capacityType = EPSSGeneratorCapacityViewSchema.CapacityType;
                    }
                    newRow[EPSSGeneratorCapacityViewSchema.NameColumn] = capacityName;
                    newRow[EPSSGeneratorCapacityViewSchema.OrdinalColumn] = groupNameOrder;
                    newRow[EPSSGeneratorCapacityViewSchema.ReportGroupColumn] = group.GroupName;

                    newRow[EPSSGeneratorCapacityViewSchema.TypeColumn] = capacityType;

                    tempTable.Rows.Add(newRow);
                }

                AddDateTimeGroupInformation(tempTable, EPSSGeneratorCapacityViewSchema.TimestampColumn, _groupingType, false);

                // Keeps only the first day row of each aggregation period, so each level adds one
                // row per period.
                var result = from r in tempTable.AsEnumerable()
                    group r by r[AggregationPeriodColumn]
                    into group1
                    select group1.First();

                foreach (DataRow row in result)
                {
                    dt.ImportRow(row); 
                }

                // Remembers this rating so the next level subtracts it.
                nMinus = plateRating;
                i++;
            }
        }

        /// <summary>
        /// Get ID of licensable feature
        /// </summary>
        public string FeatureId
        {
            get
            {
                // Identifies this report to licensing through the ILicensableFeature contract.
                return EPSSLicensingConstants.GeneratorCapacityFeatureId;
            }
        }


    }
}
