/*
 * Loads stored waveform records through a database procedure and turns them into Waveform objects
 * holding timestamp/value pairs. Start IDs arrive as strings that hold one or more comma-separated
 * waveform IDs. Each ID is fetched on its own, relabelled with the first ID of its string and
 * merged into one table, so that rows sharing an ID fold into a single waveform. The last-N-starts
 * overloads only work out which start IDs to load and then reuse the selected-starts path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Serialization;
using ValreNex.Waveforms;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	public static class WaveformDataHelper
	{
		private const string WAVEFORM_ID_COLUMN = "ID";
		private const string SOURCE_ID = "SourceID";
		private const string TIME_STAMP_UTC_COLUMN = "TimeStampUTC";
		private const string QUANTITY_ID_COLUMN = "QuantityID";
		private const string TIME_OF_TRIGGER_UTC_COLUMN = "TimeOfTriggerUTC";
		private const string TIME_OF_FIRST_POINT_UTC_COLUMN = "TimeOfFirstPointUTC";
		private const string SAMPLING_FREQUENCY_COLUMN = "SamplingFrequency";
		private const string SCALE_COLUMN = "Scale";
		private const string OFFSET_COLUMN = "Offset";
		private const string DATA_POINT_TYPE_COLUMN = "DataPointType";
		private const string SAMPLES_COLUMN = "Samples";
		private const string IS_REFERENCE_WAVEFORM_COLUMN = "IsReference";
		private const char START_ID_DELIMITER = ',';
		private const string WAVEFORM_ID_PARAMETER = "@WaveformId";

		public static List<Waveform> GetWaveformsForLastNStarts(Generator generator, int numberOfStarts)
		{
			// Uses the battery health map entry at 0 to find the source and measurement whose
			// recent starts are looked up. Only the keys of the returned pairs, which are start ID
			// strings, are passed on.
			LogicalMeasurement batteryHealthMeasurement = generator.BatteryHealthMeasurementMap[0];
			return
				GetWaveformsForSelectedStarts(
				                              EpssConfigurationDataAccess.GetTopNStartWaveformInfo(
				                                                                                   batteryHealthMeasurement.SourceID,
				                                                                                   (int)batteryHealthMeasurement.MeasurementID,
				                                                                                   numberOfStarts).
				                              	ConvertAll(pair => pair.Key), false);
		}

		public static List<Waveform> GetWaveformsForLastNStarts(int sourceId, int numberOfStarts)
		{
			var csvList = new List<string>();
			// A source ID or count of zero or less skips the view query and leaves the list empty,
			// so an empty waveform list comes back.
			if (sourceId > 0 && numberOfStarts > 0)
			{
				var viewProxy = new ControllerProxy();

				IStringSerializer ser = ViewSerializerFactory.GetStringSerializer();
				var argSourceId = new ArgumentEnvelope("SourceIdArgument", ser.Serialize(sourceId));
				var argNumStarts = new ArgumentEnvelope("OptionalNumberOfRecentWaveformsArgument", ser.Serialize(numberOfStarts));
				var argEnvlp = new ArgumentEnvelopeCollection {argSourceId, argNumStarts};

				string reqId = Guid.NewGuid().ToString();

				DataTable result = viewProxy.GetViewData(reqId, "ReportView_EPSS_WaveformInfo", argEnvlp);

				if (result.Rows.Count > 0)
				{
					IEnumerable<string> waveformids = from DataRow dataRow in result.Rows
					                                  select dataRow["WaveformID"].ToString();
					// Skips waveform IDs already added, so a repeated row from the view is loaded
					// once. Each ID becomes its own start string.
					foreach (string waveformid in waveformids.Where(waveformId => !csvList.Contains(waveformId)))
					{
						csvList.Add(waveformid);
					}
				}
			}
			return GetWaveformsForSelectedStarts(csvList, false);
		}

		public static List<Waveform> GetWaveformsForSelectedStarts(List<string> startIds, bool isReferenceWaveforms)
		{
			DataTable allWaveforms = null;
			foreach (string startId in startIds)
			{
				// For a start string "12,13" both IDs are fetched, and each single-row result is
				// given ID 12, so they later merge into one waveform with ID 12. Tokens that fail
				// to parse are skipped and never take the first-ID slot.
				string[] ids = startId.Split(START_ID_DELIMITER);
				int actualId = -1;
				foreach (string id in ids)
				{
					int waveformId;
					if (int.TryParse(id, out waveformId))
					{
						if (actualId == -1)
						{
							actualId = waveformId;
						}
						DataTable waveformRows = GetWaveformById(waveformId, isReferenceWaveforms);
						// Only single-row results are kept; an ID that returns zero or several
						// rows is dropped silently.
						if (waveformRows.Rows.Count == 1)
						{
							waveformRows.Rows[0][WAVEFORM_ID_COLUMN] = actualId;
							if (allWaveforms == null)
							{
								allWaveforms = waveformRows;
							}
							else
							{
								// Later tables are merged into the first one fetched, which
								// becomes the combined table.
								allWaveforms.Merge(waveformRows);
							}
						}
					}
				}
			}
			// When nothing was loaded the table stays null, and the conversion then returns an
			// empty list.
			return CreateWaveformContainerCollection(allWaveforms);
		}

		private static DataTable GetWaveformById(int waveformId, bool isReferenceWaveform)
		{
			var inputParameters = new ParameterCollection();
			inputParameters.AddInputParameter(WAVEFORM_ID_PARAMETER, waveformId);

			DataTable dataTable = PlatformDataAccess.ExecuteTableProcedure("ReportData", "dbo.spEPSS_GetWaveformByID", inputParameters);
			// Appends an IsReference column and sets it on every row from the caller's flag,
			// because CreateNewWaveform later reads it.
			var referenceWaveformColumn = new DataColumn(IS_REFERENCE_WAVEFORM_COLUMN, typeof (bool));

			dataTable.Columns.Add(referenceWaveformColumn);

			foreach (DataRow row in dataTable.Rows)
			{
				row[IS_REFERENCE_WAVEFORM_COLUMN] = isReferenceWaveform;
			}

			return dataTable;
		}

		private static PlatformDataAccess PlatformDataAccess
		{
			get { return PlatformDataAccessFactory.GetInstance(); }
		}

		/// <summary>
		/// A new data access object is created on each access.
		/// </summary>
		private static EPSSConfigurationDataAccess EpssConfigurationDataAccess
		{
			get { return new EPSSConfigurationDataAccess(); }
		}

		private static List<Waveform> CreateWaveformContainerCollection(DataTable dt)
		{
			var waveformCollection = new List<Waveform>();
			if (dt == null)
			{
				return waveformCollection;
			}
			foreach (DataRow row in dt.Rows)
			{
				var waveformId = (int) row[WAVEFORM_ID_COLUMN];

				WaveformDataTable wfdt = ParseWaveform(row);

				// Rows that share a waveform ID, such as the relabelled parts of one start, are
				// folded into the first Waveform built for that ID instead of creating another.
				if (waveformCollection.Exists(w => w.WaveformId == waveformId))
				{
					MergeWaveformDataPoints(waveformCollection.FirstOrDefault(wc => wc.WaveformId == waveformId),
					                        ParsePairsFromWaveformDataTable(wfdt));
				}
				else
				{
					Waveform waveform = CreateNewWaveform(row, wfdt);
					waveformCollection.Add(waveform);
				}
			}

			return waveformCollection;
		}

		private static Waveform CreateNewWaveform(DataRow dataRow, WaveformDataTable wfdt)
		{
			// Keeps the ticks of the stored first-point time but marks the DateTime as UTC.
			return new Waveform
			       	{
			       		NumberOfSamples = wfdt.NumberOfSamples,
			       		TimeOfFirstPointUtc =
				       		new DateTime(((DateTime) dataRow[TIME_OF_FIRST_POINT_UTC_COLUMN]).Ticks, DateTimeKind.Utc),
			       		SamplingPeriodTimeSpan = wfdt.SamplingPeriodTimeSpan,
						Pairs = ParsePairsFromWaveformDataTable(wfdt),
			       		WaveformId = (int)dataRow[WAVEFORM_ID_COLUMN],
						IsReferenceWaveform = (bool)dataRow[IS_REFERENCE_WAVEFORM_COLUMN]
			       	};
		}

		private static List<TimestampValuePairWithOffset> ParsePairsFromWaveformDataTable(WaveformDataTable wfdt)
		{
			return
				wfdt.DataPoints.Values.Select(
					pair => new TimestampValuePairWithOffset(pair.Timestamp, pair.Value, pair.RawSampleValueAsDouble))
					.ToList();
		}

		private static void MergeWaveformDataPoints(Waveform waveform, IEnumerable<TimestampValuePairWithOffset> pairs)
		{
			// Union keeps the existing pairs first and then adds only the pairs that
			// TimeStampValuePairComparer deems new, so overlapping points are not duplicated.
			IEnumerable<TimestampValuePairWithOffset> union = waveform.Pairs.Union(pairs, new TimeStampValuePairComparer());
			waveform.Pairs = union.ToList();
		}

		private static WaveformDataTable ParseWaveform(DataRow row)
		{
			var waveformId = (int) row[WAVEFORM_ID_COLUMN];
			var sourceId = (int) row[SOURCE_ID];
			var timestampUtc = (DateTime) row[TIME_STAMP_UTC_COLUMN];
			// QuantityID is parsed from its text form to short, whatever numeric type the column
			// holds.
			var quantityId = short.Parse(row[QUANTITY_ID_COLUMN].ToString());
			var timeOfTriggerUtc = (DateTime) row[TIME_OF_TRIGGER_UTC_COLUMN];
			var timeOfFirstPointUtc = (DateTime) row[TIME_OF_FIRST_POINT_UTC_COLUMN];
			var samplingFrequency = (double) row[SAMPLING_FREQUENCY_COLUMN];
			var scale = (double) row[SCALE_COLUMN];
			var offset = (int) row[OFFSET_COLUMN];
			var dataPointType = (string) row[DATA_POINT_TYPE_COLUMN];
			var samples = (byte[]) row[SAMPLES_COLUMN];

			var ionEnterpriseWaveform = new IONEnterpriseWaveform(waveformId, sourceId,
			                                                      timestampUtc, quantityId, timeOfTriggerUtc, timeOfFirstPointUtc,
			                                                      samplingFrequency, scale, offset, dataPointType, samples, string.Empty,
			                                                      string.Empty);
			// The decoded data is cast with as, so a result of another type comes back as null.
			return ionEnterpriseWaveform.WaveformData as WaveformDataTable;
		}
	}
}
