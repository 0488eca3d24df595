// Stand-in for SE.IONServices.DataProcessor.Data.DataState: run-time state of one configuration (inputs, result, timing).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValreNex.IONServices;

namespace SE.IONServices.DataProcessor.Data
{
    /// <summary>Names shown in diagnostics for a state's input and result.</summary>
    public class DataStateDisplayNames
    {
        public string InputSource { get; set; }
        public string InputMeasurement { get; set; }
        public string ResultSource { get; set; }
        public string ResultMeasurement { get; set; }
    }

    public abstract class DataState
    {
        private readonly object _sync = new object();
        private readonly Dictionary<SourceMeasurement, Reading> _lastReadings = new Dictionary<SourceMeasurement, Reading>();
        private DateTime? _lastReadingTimeUtc;
        private double _intervalSecondsTotal;
        private int _intervalCount;

        protected DataState(ProcessingConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public ProcessingConfiguration Configuration { get; }

        public virtual string RuleId
        {
            get { return Configuration.RuleId; }
        }

        public string Key
        {
            get { return Configuration.Key; }
        }

        public IList<SourceMeasurement> InputSourceMeasurements
        {
            get { return Configuration.InputSourceMeasurements; }
        }

        /// <summary>Latest input reading per input.</summary>
        public ConcurrentDictionary<SourceMeasurement, Reading> InputValues { get; } = new ConcurrentDictionary<SourceMeasurement, Reading>();

        public object ResultValue { get; private set; }

        public DateTime ResultTimestampUtc { get; private set; }

        /// <summary>Configured update interval in seconds.</summary>
        public double UpdateInterval
        {
            get { return Configuration.UpdateInterval; }
        }

        /// <summary>Time between the last two readings received (by their status timestamps).</summary>
        public TimeSpan LastActualUpdateInterval { get; private set; }

        public double AverageUpdateIntervalSeconds
        {
            get { return _intervalCount == 0 ? 0 : _intervalSecondsTotal / _intervalCount; }
        }

        /// <summary>True once the host has closed the configuration.</summary>
        public bool IsClosing { get; private set; }

        public DataStateDisplayNames DisplayNames
        {
            get
            {
                var input = InputSourceMeasurements.FirstOrDefault();
                var result = Configuration.ResultSourceMeasurement;
                return new DataStateDisplayNames
                {
                    InputSource = input?.Source?.Name ?? string.Empty,
                    InputMeasurement = input?.Measurement ?? string.Empty,
                    ResultSource = result?.Source?.Name ?? string.Empty,
                    ResultMeasurement = result?.Measurement ?? string.Empty
                };
            }
        }

        /// <summary>
        /// Hands a new input reading to the state: OnNewData gets the previous reading of the same input
        /// and says whether the processor needs to process it.
        /// </summary>
        public bool NewData(Reading newReading)
        {
            if (newReading == null)
                return OnNewData(null, null);

            Reading lastReading;
            lock (_sync)
            {
                _lastReadings.TryGetValue(newReading.ID, out lastReading);
                _lastReadings[newReading.ID] = newReading;

                var time = newReading.StatusTimeUTC;
                if (_lastReadingTimeUtc.HasValue && time > _lastReadingTimeUtc.Value)
                {
                    LastActualUpdateInterval = time - _lastReadingTimeUtc.Value;
                    _intervalSecondsTotal += LastActualUpdateInterval.TotalSeconds;
                    _intervalCount++;
                }
                if (!_lastReadingTimeUtc.HasValue || time > _lastReadingTimeUtc.Value)
                    _lastReadingTimeUtc = time;
            }

            return OnNewData(lastReading, newReading);
        }

        protected abstract bool OnNewData(Reading lastReading, Reading newReading);

        protected void UpdateResult(object value)
        {
            ResultValue = value;
            ResultTimestampUtc = DateTime.UtcNow;
        }

        /// <summary>Marks the state as closing; the processor then runs it once more to finish it.</summary>
        public void Close()
        {
            IsClosing = true;
        }

        public virtual void Reset()
        {
            lock (_sync)
            {
                IsClosing = false;
                InputValues.Clear();
                _lastReadings.Clear();
                _lastReadingTimeUtc = null;
                _intervalSecondsTotal = 0;
                _intervalCount = 0;
                LastActualUpdateInterval = TimeSpan.Zero;
                ResultValue = null;
                ResultTimestampUtc = DateTime.MinValue;
            }
        }

        public string ValueText()
        {
            var value = ResultValue;
            if (value == null)
                return "N/A";
            if (value is double d)
                return d.ToString("N3", CultureInfo.InvariantCulture);
            if (value is IFormattable f)
                return f.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }
    }
}
