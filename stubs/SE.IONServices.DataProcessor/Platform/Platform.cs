// Stand-in for SE.IONServices.DataProcessor.Platform: the host's device/topic lookup cache and its schedule manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Common.ClientServices;
using Framework.Interfaces.DataSourceBus;

namespace SE.IONServices.DataProcessor.Platform
{
    /// <summary>
    /// Looks devices up by source name and topics by measurement name. The host fills it from the
    /// Data Source Bus; here the caller registers them with AddDevice / AddTopic.
    /// </summary>
    public sealed class DeviceTopicCache
    {
        private static readonly DeviceTopicCache _instance = new DeviceTopicCache();

        private readonly object _sync = new object();
        private readonly Dictionary<string, DsbDevice> _devices = new Dictionary<string, DsbDevice>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TopicInformation> _topics = new Dictionary<string, TopicInformation>(StringComparer.OrdinalIgnoreCase);

        public static DeviceTopicCache Instance
        {
            get { return _instance; }
        }

        public void AddDevice(string sourceName, DsbDevice device)
        {
            if (sourceName == null) throw new ArgumentNullException(nameof(sourceName));
            if (device == null) throw new ArgumentNullException(nameof(device));
            lock (_sync) _devices[sourceName] = device;
        }

        public void AddTopic(string measurementName, TopicInformation topic)
        {
            if (measurementName == null) throw new ArgumentNullException(nameof(measurementName));
            if (topic == null) throw new ArgumentNullException(nameof(topic));
            lock (_sync) _topics[measurementName] = topic;
        }

        /// <summary>The device for a source name, or null when unknown.</summary>
        public DsbDevice GetDevice(string sourceName)
        {
            if (sourceName == null) return null;
            lock (_sync) return _devices.TryGetValue(sourceName, out var device) ? device : null;
        }

        /// <summary>The topic for a measurement name, or null when unknown.</summary>
        public TopicInformation GetTopic(string measurementName)
        {
            if (measurementName == null) return null;
            lock (_sync) return _topics.TryGetValue(measurementName, out var topic) ? topic : null;
        }
    }

    /// <summary>
    /// Answers whether a local time falls inside a schedule's active periods. A schedule is a set of
    /// weekly periods (days of week, start and end time of day); a schedule id nobody defined is always active.
    /// </summary>
    public sealed class DataProcessorHostScheduleManager
    {
        private static readonly DataProcessorHostScheduleManager _instance = new DataProcessorHostScheduleManager();

        private readonly object _sync = new object();
        private readonly Dictionary<string, List<Period>> _schedules = new Dictionary<string, List<Period>>(StringComparer.OrdinalIgnoreCase);

        private sealed class Period
        {
            public DayOfWeek[] Days;
            public TimeSpan Start;
            public TimeSpan End;
        }

        public static DataProcessorHostScheduleManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Adds an active period [start, end) on the given days (all days when none given) to a schedule.</summary>
        public void AddActivePeriod(string scheduleId, TimeSpan startTimeOfDay, TimeSpan endTimeOfDay, params DayOfWeek[] days)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            lock (_sync)
            {
                if (!_schedules.TryGetValue(scheduleId, out var periods))
                    _schedules[scheduleId] = periods = new List<Period>();

                periods.Add(new Period
                {
                    Days = days == null || days.Length == 0 ? (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek)) : days,
                    Start = startTimeOfDay,
                    End = endTimeOfDay
                });
            }
        }

        public void RemoveSchedule(string scheduleId)
        {
            lock (_sync) _schedules.Remove(scheduleId);
        }

        public bool IsTimeInActiveSchedule(string scheduleId, DateTime localTime)
        {
            if (string.IsNullOrEmpty(scheduleId))
                return true;

            lock (_sync)
            {
                if (!_schedules.TryGetValue(scheduleId, out var periods))
                    return true;

                var timeOfDay = localTime.TimeOfDay;
                return periods.Any(p => p.Days.Contains(localTime.DayOfWeek) && timeOfDay >= p.Start && timeOfDay < p.End);
            }
        }
    }
}
