/*
 * Builds the data table for the UPS battery waveform report view. Arguments arrive one envelope at
 * a time and are stored in fields by name. GetData loads the source's waveforms through
 * UpsWaveform and runs UpsWaveformOffsetAdjuster over them with the three drop settings. It then
 * flattens every waveform's pairs into rows of the schema table, with timestamps converted into
 * the requested time zone. Warnings go out through PostMessage when nothing is found. The source
 * waveform info argument has to be deserialized before GetData runs, because both loading and
 * table conversion read its members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Validation;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Processor;
using EPSS_Business = JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using EPSS_DataAccess = JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using ViewResources = JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
   [Export(typeof(IViewProvider))]
   public class UpsBatteryWaveformViewProvider : EPSSViewProviderBase
   {
      #region Private fields
      /// <summary>
      /// Set only by DeserializeViewArgument. It supplies the source id, the selected start and
      /// reference lists, the count of last starts, the time zone id and the group argument read by
      /// the warning helpers.
      /// </summary>
      protected SourceWaveformInfoArgument _sourceWaveformInfoArgument;
      /// <summary>
      /// These drop settings are handed unchanged to the offset adjuster. Any that never arrive
      /// stay at 0, and a percentage of 0 or a sample size below 2 makes the adjuster report no
      /// drop.
      /// </summary>
      protected double _waveformDropPercentageArgument;
      protected int _waveformDropSampleSizeArgument;
      protected double _waveformDropRecoveryValueMultiplierArgument;

      private readonly EPSS_DataAccess.EPSSConfigurationDataAccess _dataAccess;
      private readonly EPSS_Business.ReportBusinessLogic _rbl;
      #endregion

      #region Constructor
      public UpsBatteryWaveformViewProvider()
      {
         m_NoDataMessageCode = "NoData_RunResult";
         m_NoDataMessageDescription = ViewResources.NoData_RunResult;

         _dataAccess = new EPSS_DataAccess.EPSSConfigurationDataAccess();
         // The business logic shares the data access object created just above. GetSourceName uses
         // it to look up generator names.
         _rbl = new EPSS_Business.ReportBusinessLogic(_dataAccess);
      }
      #endregion

      #region IViewProvider interface methods/properties

      public override string Name { get { return "ReportView_EPSS_UpsBatteryWaveform"; } }

      /// <summary>
      /// Each envelope holds one argument, stored by its name. Unknown names fall through the
      /// switch silently, so a misspelled name leaves the matching field at its previous or default
      /// value.
      /// </summary>
      protected override void DeserializeViewArgument(ArgumentEnvelope argument)
      {
         switch (argument.ArgumentName)
         {
            case "SourceWaveformInfoArgument":
               _sourceWaveformInfoArgument = base.Serializer.Deserialize<SourceWaveformInfoArgument>(argument.ArgumentData);
               break;
            case "WaveformDropPercentageArgument":
               _waveformDropPercentageArgument = base.Serializer.Deserialize<double>(argument.ArgumentData);
               break;
            case "WaveformDropSampleSizeArgument":
               _waveformDropSampleSizeArgument = base.Serializer.Deserialize<int>(argument.ArgumentData);
               break;
            case "WaveformDropRecoveryValueMultiplierArgument":
               _waveformDropRecoveryValueMultiplierArgument = base.Serializer.Deserialize<double>(argument.ArgumentData);
               break;
         }
      }

      public override string[] GetArgumentNames()
      {
         return UpsBatteryWaveformViewDefinition.GetArgumentNames();
      }

      /// <summary>
      /// Loading and adjusting happen first; the conversion then reads the waveforms that come
      /// back.
      /// </summary>
      protected override DataTable GetData()
      {
         IEnumerable<Waveform> waveformList = GetWaveformData();

         return TransformToDataTable(waveformList);
      }

      private bool ValidInput()
      {
         return true;
      }

      protected override bool CheckForNoData(DataTable dataTable)
      {
         DataPresenceValidator dataPresenceValidator = new DataPresenceValidator();

         return dataPresenceValidator.ValidateTable(dataTable);
      }

      protected override PlatformDataAccess GetPlatformDataAccessInstance()
      {
         return PlatformDataAccessFactory.GetInstance();
      }

      protected override ITableSchema TableSchema { get { return new UpsBatteryWaveformViewSchema(); } }

      /// <summary>
      /// The adjuster is given the loaded list, and Adjust's result is kept in
      /// LowestPointOffsetPair for subclasses to read.
      /// </summary>
      protected IEnumerable<Waveform> GetWaveformData()
      {
         IEnumerable<Waveform> allWaveforms = new List<Waveform>();

         if (ValidInput())
         {
            var upsWaveform = new UpsWaveform();
            allWaveforms = upsWaveform.GetWaveforms(_sourceWaveformInfoArgument.SourceId,
                                                           _sourceWaveformInfoArgument.SelectedStartWaveforms,
                                                           _sourceWaveformInfoArgument.SelectedReferenceWaveforms,
                                                           _sourceWaveformInfoArgument.UseSelectedStarts,
                                                           _sourceWaveformInfoArgument.NumberOfStarts);

            // The drop settings are set through property initializers, so they are in place before
            // Adjust is called on the next statement.
            var waveformOffsetAdjuster = new UpsWaveformOffsetAdjuster(allWaveforms)
            {
               WaveformDropPercentage = _waveformDropPercentageArgument,
               WaveformDropSampleSize = _waveformDropSampleSizeArgument,
               RecoveryValueMultiplier = _waveformDropRecoveryValueMultiplierArgument
            };

            LowestPointOffsetPair = waveformOffsetAdjuster.Adjust();

            // An empty list still gets returned after the warning, so the table ends up with no
            // rows rather than failing.
            PostWarningIfNoWaveformsFound(allWaveforms);
         }

         return allWaveforms;
      }

      /// <summary>
      /// When null, FilterGenerators returns every generator of Group; otherwise it returns only
      /// the generator whose LogicalSourceID equals this value.
      /// </summary>
      protected virtual int? LogicalSourceIdFilter { get; set; }

      protected TimestampValuePairWithOffset LowestPointOffsetPair { get; set; }

      protected double WaveformDropPercentageArgument { get { return _waveformDropPercentageArgument; } }
      protected int WaveformDropSampleSizeArgument { get { return _waveformDropSampleSizeArgument; } }
      protected double WaveformDropRecoveryValueMultiplierArgument { get { return _waveformDropRecoveryValueMultiplierArgument; } }

      /// <summary>
      /// Fetches the full generator list on every call and takes the first one with a matching
      /// LogicalSourceID. It returns an empty string when none matches. TransformToDataTable calls
      /// it once per waveform.
      /// </summary>
      protected string GetSourceName(int sourceId)
      {
         var generator = _rbl.GetAllGenerators().Where(g => g.LogicalSourceID == sourceId).FirstOrDefault();

         if (generator == null) { return string.Empty; }

         return generator.LogicalSourceName;
      }

      protected EPSS_Business.Group Group { get; private set; }

      private IEnumerable<EPSS_Business.Generator> FilterGenerators()
      {
         if (LogicalSourceIdFilter == null)
         {
            return Group.Generators;
         }

         return Group.Generators.Where(g => g.LogicalSourceID == LogicalSourceIdFilter);
      }

      /// <summary>
      /// Uses the time zone named in the argument, falling back to the local zone when GetTimezone
      /// gives null. Every kept pair becomes one row that carries its waveform's id, source and
      /// reference flag.
      /// </summary>
      private DataTable TransformToDataTable(IEnumerable<Waveform> waveforms)
      {
         DataTable tableToReturn = GetSampleDataTable();

         TimeZoneInfo timeZoneInfo = GetTimezone(_sourceWaveformInfoArgument.TimeZoneId) ?? TimeZoneInfo.Local;

         // BeginLoadData suspends notifications, index maintenance and constraints while rows are
         // added. EndLoadData below turns them back on.
         tableToReturn.BeginLoadData();

         foreach (var waveform in waveforms)
         {
            string sourceName = GetSourceName(waveform.SourceIdentifier);

            // Starting from DateTime.MinValue lets the first pair of each waveform through. After
            // that a pair is kept only if it is strictly later than the pair before it. For
            // example, timestamps 10:00:00.000, 10:00:00.000 and 10:00:00.001 produce two rows.
            var previousTimestampWithOffset = (DateTime?)DateTime.MinValue;
            foreach (var timestampValuePair in waveform.Pairs)
            {
               if ((timestampValuePair.Timestamp - previousTimestampWithOffset.Value) > ZeroMillisecondDifference)
               {
                  DataRow dataRow = tableToReturn.NewRow();

                  dataRow.BeginEdit();
                  dataRow["ReportGroup"] = string.Empty;
                  dataRow["WaveformId"] = waveform.WaveformId;
                  dataRow["LogicalSourceId"] = waveform.SourceIdentifier;
                  dataRow["LogicalSourceName"] = sourceName;
                  dataRow["TimeStamp"] = TimeZoneInfo.ConvertTime(timestampValuePair.Timestamp, timeZoneInfo);
                  dataRow["Value"] = timestampValuePair.Value;
                  // Offset is held in ticks and is converted to whole milliseconds by truncation.
                  // For example, 25,000 ticks is 2.5 ms and is stored as 2.
                  dataRow["Offset"] = (int)new TimeSpan(timestampValuePair.Offset).TotalMilliseconds;
                  dataRow["IsReference"] = waveform.IsReferenceWaveform;
                  dataRow.EndEdit();

                  tableToReturn.Rows.Add(dataRow);
               }

               previousTimestampWithOffset = timestampValuePair.Timestamp;
            }
         }

         tableToReturn.EndLoadData();

         return tableToReturn;
      }

      /// <summary>
      /// A zero span, so the comparison above demands a positive gap between consecutive
      /// timestamps.
      /// </summary>
      private TimeSpan ZeroMillisecondDifference
      {
         get { return new TimeSpan(0, 0, 0, 0, 0); }
      }

      /// <summary>
      /// On a null group, posts a warning naming the logical group id taken from the argument and
      /// returns false.
      /// </summary>
      private bool GroupDoesExist(EPSS_Business.Group group)
      {
         if (group == null)
         {
            string message = string.Format(ViewResources.GroupDoesNotExist, _sourceWaveformInfoArgument.GroupArgument.LogicalGroupId);
            PostMessage(new ViewMessageHandlerArgs(message, ViewResources.WaveformWarning, "Warning"));

            return false;
         }

         return true;
      }

      /// <summary>
      /// Expects a non-null group. When it holds no generators, posts a warning naming the group
      /// and returns false.
      /// </summary>
      private bool GroupContainsGenerators(EPSS_Business.Group group)
      {
         if (group.Generators.Count == 0)
         {
            string message = string.Format(ViewResources.GroupDoesNotContainGenerators, group.GroupName);
            PostMessage(new ViewMessageHandlerArgs(message, ViewResources.WaveformWarning, "Warning"));

            return false;
         }

         return true;
      }

      /// <summary>
      /// Count() walks the whole sequence. The return value reports whether any waveform exists.
      /// </summary>
      private bool PostWarningIfNoWaveformsFound(IEnumerable<Waveform> waveforms)
      {
         if (waveforms.Count() == 0)
         {
            PostMessage(new ViewMessageHandlerArgs(string.Format(ViewResources.NoWaveformsFound), ViewResources.WaveformWarning, "Warning"));
            return false;
         }

         return true;
      }

      /// <summary>
      /// Posts one warning per generator that the group argument excludes or that does not support
      /// battery health. A generator that matches both conditions still gets only one warning, and
      /// nothing is returned.
      /// </summary>
      private void ValidateGeneratorNotConfiguredForHealth(EPSS_Business.Group group)
      {
         foreach (EPSS_Business.Generator generator in group.Generators)
         {
            if (_sourceWaveformInfoArgument.GroupArgument.IsGeneratorExcluded(generator.LogicalSourceID) ||
                !generator.SupportBatteryHealth)
            {
               string message = string.Format(ViewResources.GenNotConfiguredForBatteryHealth, generator.LogicalSourceName);
               PostMessage(new ViewMessageHandlerArgs(message, ViewResources.WaveformWarning, "Warning"));
            }
         }
      }
      #endregion
   }
}
