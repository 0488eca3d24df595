using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Framework.Interfaces.CommonDataStructures;

// ReSharper disable once CheckNamespace
namespace Framework.Interfaces.CommonDataStructures
{
	[Serializable]
	[DataContract(Namespace = "http://application-modules.com/power/services/2012/01/CommonDataStructures", Name = "TransportDataObject")]
	public class TransportDataObject
	{
		private const long COUNT_RECALCULATION_REQUIRED = -1;

		public static double InvalidValue { get { return double.NaN; } }

		/// <summary>
		/// Logical device Id to UTC-based timestamp to Standard Topic Id to value.
		/// </summary>
		[DataMember(Name = "Devices", Order = 0)]
		public DeviceCollection Devices { get; set; }

		public TransportDataObject()
		{
			Initialize();
			Devices = new DeviceCollection();
		}

		[OnDeserialized]
		private void Initialize(StreamingContext context)
		{
			Initialize();
		}

		private void Initialize()
		{
			_addDeviceSyncLock = new object();
			_sampleCount = COUNT_RECALCULATION_REQUIRED;
		}

		private long _sampleCount = COUNT_RECALCULATION_REQUIRED;
		private object _addDeviceSyncLock;

		/// <summary>
		/// All devices combined sample counts.
		/// </summary>
		public long SampleCount
		{
			get
			{
				if (_sampleCount == COUNT_RECALCULATION_REQUIRED)
				{
					var sampleCounts = Devices.Select(device => device.Count);
					_sampleCount = sampleCounts.Sum();
				}

				return _sampleCount;
			}
		}

		/// <summary>
		/// Get the minimum timestamp across all devices, topics, and timestamps.
		/// </summary>
		public Timestamp MinTimestamp()
		{
			if (SampleCount == 0)
			{
				return Timestamp.MaxValue; // will make 'if' checks fail when comparing pair.Timestamp >= minTimestamp... blah
			}

			return Devices.AsParallel().SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }).SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).Select(x => x.TimestampUtc).Min();
		}

		/// <summary>
		/// Get the minimum timestamp across the given logical device's topics and timestamps.
		/// </summary>
		public Timestamp MinTimestamp(long logicalDeviceId)
		{
			if (SampleCount == 0)
			{
				return Timestamp.MaxValue; // will make 'if' checks fail when comparing pair.Timestamp >= minTimestamp... blah
			}

			return Devices.AsParallel().Where(device => device.LogicalDeviceId == logicalDeviceId).   //filter logical device Id
					  SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }).  //get all topics
					  SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).              //get time/value pair
					  Select(x => x.TimestampUtc).DefaultIfEmpty(Timestamp.MaxValue).Min(); // get minimum timestamp
		}

		/// <summary>
		/// Get the minimum timestamp across the given logical device's topic's timestamps.
		/// </summary>
		public Timestamp MinTimestamp(long logicalDeviceId, long standardTopicId)
		{
			if (SampleCount == 0)
			{
				return Timestamp.MaxValue; // will make 'if' checks fail when comparing pair.Timestamp >= minTimestamp... blah
			}

			return Devices.AsParallel().Where(device => device.LogicalDeviceId == logicalDeviceId).  //filter logical device Id
						  SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }).  //get all topics
						  Where(a => a.topic.TopicId == standardTopicId).                        //filter topic
						  SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).              //get time/value pair
						  Select(x => x.TimestampUtc).DefaultIfEmpty(Timestamp.MaxValue).Min(); // get minimum timestamp
		}

		/// <summary>
		/// Get the maximum timestamp across all devices, topics, and timestamps.
		/// </summary>
		public Timestamp MaxTimestamp()
		{
			if (SampleCount == 0)
			{
				return Timestamp.MinValue; // will make 'if' checks fail w/ pair.Timestamp <= maxTimestamp... blah
			}
			return
				Devices.AsParallel().
					SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }).
					SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).
					Select(x => x.TimestampUtc).
					Max();
		}

		/// <summary>
		/// Get the maximum timestamp across the given logical device's topics and timestamps.
		/// </summary>
		public Timestamp MaxTimestamp(long logicalDeviceId)
		{
			if (SampleCount == 0)
			{
				return Timestamp.MinValue; // will make 'if' checks fail w/ pair.Timestamp <= maxTimestamp... blah
			}

			return Devices.AsParallel().Where(device => device.LogicalDeviceId == logicalDeviceId). //filter logical device Id
									  SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }). //get all topics
									  SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).     //get time/value pair
									  Select(x => x.TimestampUtc).DefaultIfEmpty(Timestamp.MinValue).Max();                            //get latest timestamp (push method)
		}

		/// <summary>
		/// Get the maximum timestamp across the given logical device's topic's timestamps.
		/// </summary>
		public Timestamp MaxTimestamp(long logicalDeviceId, long standardTopicId)
		{
			if (SampleCount == 0)
			{
				return Timestamp.MinValue; // will make 'if' checks fail w/ pair.Timestamp <= maxTimestamp... blah
			}

			return Devices.AsParallel().Where(device => device.LogicalDeviceId == logicalDeviceId).   //filter logical device Id
						  SelectMany(device => device.AsParallel(), (device, topic) => new { device, topic }).  //get all topics
						  Where(a => a.topic.TopicId == standardTopicId).                        //filter topic
						  SelectMany(a => a.topic.AsParallel(), (a, pair) => pair).              //get time/value pair
						  Select(x => x.TimestampUtc).DefaultIfEmpty(Timestamp.MinValue).Max();                                    //get latest timestamp (push method)
		}

		/// <summary>
		/// Add a row of data.
		/// </summary>
		/// <param name="logicalId"></param>
		/// <param name="timeZoneId">Time zone Id associated with timestamp column, see .NET System.TimeZoneInfo.Id.</param>
		/// <param name="topicId"></param>
		/// <param name="timestampUtc"></param>
		/// <param name="value"></param>
		/// <param name="quality"></param>
		/// <param name="errorCode"></param>
		public void AddRow(long logicalId, string timeZoneId, long topicId, Timestamp timestampUtc, double value, DataQuality quality, int errorCode)
		{
			var data = new TimeValuePair(timestampUtc, value, quality)
						   {
							   ErrorCode = errorCode
						   };

			this.AddRow(logicalId, timeZoneId, topicId, data);
		}

		/// <summary>
		/// Add a row of data.
		/// </summary>
		/// <param name="logicalId"></param>
		/// <param name="timeZoneId">Time zone Id associated with timestamp column, see .NET System.TimeZoneInfo.Id.</param>
		/// <param name="topicId"></param>
		/// <param name="timestampUtc"></param>
		/// <param name="value"></param>
		/// <param name="quality"></param>
		public void AddRow(long logicalId, string timeZoneId, long topicId, Timestamp timestampUtc, double value, DataQuality quality)
		{
			var data = new TimeValuePair(timestampUtc, value, quality);

			this.AddRow(logicalId, timeZoneId, topicId, data);
		}

		private void AddRow(long logicalId, string timeZoneId, long topicId, TimeValuePair timeValuePair)
		{
			DeviceDataCollection deviceData;
			if (!Devices.TryGet(logicalId, out deviceData))
			{
				lock (_addDeviceSyncLock)
				{
					if (!Devices.TryGet(logicalId, out deviceData))
					{
						deviceData = new DeviceDataCollection(logicalId);
						Devices.Add(deviceData);
					}
				}
			}

			deviceData.Add(topicId, timeValuePair);

			deviceData.TimeZoneId = timeZoneId ?? deviceData.TimeZoneId;

			this._sampleCount = COUNT_RECALCULATION_REQUIRED;
		}

		/// <summary>
		///     Gets the minimum value, across all of the timestamps, for a Logical Id and topic
		/// </summary>
		/// <param name="logicalId">Logical Id of the device</param>
		/// <param name="topicId">Topic Id</param>
		/// <param name="minimumTimestamp">Timestamp to begin calculating the minimum from</param>
		/// <param name="maximumTimestamp">Timestamp to conclude calculating the minimum through</param>
		/// <returns>Min value</returns>
		public double MinValue(long logicalId, long topicId, Timestamp minimumTimestamp, Timestamp maximumTimestamp)
		{
			var valueCollection =
			   this.Devices[logicalId][topicId]
			   .AsParallel()
				   .Where(val => val.TimestampUtc >= minimumTimestamp && val.TimestampUtc <= maximumTimestamp)
				   .Select(val => val.Value);

			var valueCollectionCount = valueCollection.Count();
			return valueCollectionCount <= 0 ? 0 : valueCollection.Min();
		}

		/// <summary>
		///     Gets the maximum value, across all of the timestamps, for a Logical Id and topic
		/// </summary>
		/// <param name="logicalId">Logical Id of the device</param>
		/// <param name="topicId">Topic Id</param>
		/// <param name="minimumTimestamp">Timestamp to begin calculating the maximum from</param>
		/// <param name="maximumTimestamp">Timestamp to conclude calculating the maximum through</param>
		/// <returns>Max value</returns>
		public double MaxValue(long logicalId, long topicId, Timestamp minimumTimestamp, Timestamp maximumTimestamp)
		{
			var valueCollection =
			   this.Devices[logicalId][topicId]
			   .AsParallel()
				   .Where(val => val.TimestampUtc >= minimumTimestamp && val.TimestampUtc <= maximumTimestamp)
				   .Select(val => val.Value);

			var valueCollectionCount = valueCollection.Count();


			return valueCollectionCount <= 0 ? 0 : valueCollection.Max();
		}

		public TransportDataRow GetAtIndex(long logicalId, long topicId, int valueIndex)
		{
			TransportDataRow dataRow = new TransportDataRow();

			TopicDataCollection topicDataCollection;
			if (Devices.TryGet(logicalId, topicId, out topicDataCollection))
			{
				if (topicDataCollection.Count > valueIndex)
				{
					DeviceDataCollection deviceData = Devices[logicalId];
					if (deviceData != null)
					{
						var pair = topicDataCollection[valueIndex];
						dataRow =
							new TransportDataRow(logicalId, deviceData.TimeZoneId, topicId, pair.TimestampUtc, pair.Value, pair.Quality);
					}
				}
			}

			return dataRow;
		}

		public ReadOnlyCollection<TransportDataRow> GetAtIndex(long logicalId, long topicId)
		{
			var dataRows = new List<TransportDataRow>();

			TopicDataCollection topicDataCollection;
			if (Devices.TryGet(logicalId, topicId, out topicDataCollection))
			{
				DeviceDataCollection device = Devices[logicalId];
				if (device != null)
				{
					dataRows.AddRange(topicDataCollection.Select(pair => new TransportDataRow(logicalId, device.TimeZoneId, topicId, pair.TimestampUtc, pair.Value, pair.Quality)).AsParallel());
				}
			}

			return dataRows.AsReadOnly();
		}

		/// <summary>
		/// Merge data from the given instance into this instance.
		/// </summary>
		/// <param name="mergeData"></param>
		public void Merge(TransportDataObject mergeData)
		{
			CreateDevicesAndTopics(mergeData);

			VisitAllPairs(mergeData, AddRow);
		}

		/// <summary>
		/// Visit all devices/topics/pairs.
		/// </summary>
		/// <param name="data">Device/topic/pair data to visit.</param>
		/// <param name="visitor">Action to perform on a visit, passing in device Id, time zone Id, topic Id and value.</param>
		public static void VisitAllPairs(TransportDataObject data, Action<long, string, long, TimeValuePair> visitor)
		{
			if (data == null)
			{
				return;
			}

			if (visitor == null)
			{
				return;
			}

			foreach (DeviceDataCollection device in data.Devices)
			{
				foreach (TopicDataCollection topic in device)
				{
					foreach (TimeValuePair pair in topic)
					{
						visitor(device.LogicalDeviceId, device.TimeZoneId, topic.TopicId, pair);
					}
				}
			}
		}

		/// <summary>
		/// 	Creates a data table in the same 'shape' as the binary data.
		/// </summary>
		/// <returns> </returns>
		public DataTable ToTable()
		{
			var binaryDataTable = new DataTable
									  {
										  Locale = new System.Globalization.CultureInfo("en-us"),
										  TableName = "JoinedTable"
									  };

			binaryDataTable.Columns.Add("Logical_ID", typeof(long));
			binaryDataTable.Columns.Add("Topic_ID", typeof(long));

			//Add a UTC date column; note that .NET's System.DateTime is precise to 100-nanosecond ticks
			DataColumn utcDate = binaryDataTable.Columns.Add("DateTime", typeof(DateTime));
			utcDate.DateTimeMode = DataSetDateTime.Utc;

			binaryDataTable.Columns.Add("Value", typeof(double));
			binaryDataTable.Columns.Add("Quality", typeof(int));
			binaryDataTable.Columns.Add("Time_Zone_ID", typeof(string));

			VisitAllPairs(this, (deviceId, timeZoneId, topicId, pair) =>
				binaryDataTable.Rows.Add(deviceId, (long)topicId, pair.TimestampUtc.ToDateTime(), pair.Value, (int)pair.Quality, timeZoneId));

			return binaryDataTable;
		}

		/// <summary>
		/// Create any necessary devices and topics that may be present in mergeData but not 'this'.
		/// </summary>
		/// <param name="mergeData"></param>
		private void CreateDevicesAndTopics(TransportDataObject mergeData)
		{
			foreach (DeviceDataCollection device in mergeData.Devices)
			{
				DeviceDataCollection localDevice;
				if (!Devices.TryGet(device.LogicalDeviceId, out localDevice))
				{
					lock (_addDeviceSyncLock)
					{
						if (!Devices.TryGet(device.LogicalDeviceId, out localDevice))
						{
							localDevice = new DeviceDataCollection(device.LogicalDeviceId)
											  {
												  TimeZoneId = device.TimeZoneId
											  };

							Devices.Add(localDevice);
						}
					}
				}

				// ReSharper disable once PossibleInvalidOperationException
				foreach (KeyValuePair<long, TopicDataCollection> topicData in device.TopicDataDictionary)
				{
					// ensure topic is there, in case it is empty no Add will follow.
					// ReSharper disable once ReturnValueOfPureMethodIsNotUsed
					localDevice.Add(topicData.Key);
				}
			}
		}
	}
}
