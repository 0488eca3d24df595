// Stand-in for SE.IONServices.DataProcessor.Data.ProcessingConfiguration: base of the configurations an interpreter makes from a rule.
using System.Collections.Generic;
using System.Linq;
using SE.IONServices.DataProcessor.Interfaces;
using ValreNex.IONServices;

namespace SE.IONServices.DataProcessor.Data
{
    public abstract class ProcessingConfiguration : IProcessingConfiguration
    {
        private readonly object _stateSync = new object();
        private DataState _dataState;
        private string _scheduleId;

        public virtual string RuleId { get; set; }

        /// <summary>The rule the configuration came from; the host sets it.</summary>
        public ProcessingRule Rule { get; set; }

        /// <summary>The schedule that gates processing; defaults to the rule's schedule.</summary>
        public string ScheduleId
        {
            get { return _scheduleId ?? Rule?.ScheduleId; }
            set { _scheduleId = value; }
        }

        /// <summary>False while the host keeps the configuration dormant.</summary>
        public bool IsConfigurationActive { get; set; } = true;

        /// <summary>True when the configuration must also be processed while its source is offline.</summary>
        public virtual bool RequiresOfflineProcessing
        {
            get { return false; }
        }

        /// <summary>Update interval in seconds.</summary>
        public int UpdateInterval { get; set; }

        public DataInputMode UpdateDataInputMode { get; set; }

        public DataInputRollupInterval UpdateDataRollupInterval { get; set; }

        public IList<SourceMeasurement> InputSourceMeasurements { get; } = new List<SourceMeasurement>();

        public SourceMeasurement ResultSourceMeasurement { get; set; }

        public abstract string KeyPrefix { get; }

        /// <summary>Unique key of the configuration: prefix, rule id and first input.</summary>
        public virtual string Key
        {
            get
            {
                var input = InputSourceMeasurements.FirstOrDefault();
                return input == null
                    ? string.Format("{0}-{1}", KeyPrefix, RuleId)
                    : string.Format("{0}-{1}/{2}/{3}", KeyPrefix, RuleId, input.Source?.Name, input.Measurement);
            }
        }

        /// <summary>The configuration's state; created once by CreateDataStateInternal.</summary>
        public DataState GetDataState()
        {
            lock (_stateSync)
            {
                if (_dataState == null)
                    _dataState = CreateDataStateInternal();
                return _dataState;
            }
        }

        protected abstract DataState CreateDataStateInternal();

        public override string ToString()
        {
            return Key;
        }
    }
}
