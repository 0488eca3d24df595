using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Framework.Common.Factory;
using ValreNex.SystemLog;
using PowerMonitoring.LogSubsystem.Pipeline;
using DraveDex.Cloud.Core.Models;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CloudAgent.Tests")]

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Represents a cloud data processor for DataLog data.
    /// </summary>
    [FactoryProductionTarget(typeof(ILogDataProcessor))]
    public sealed class CloudAgentDataProcessor
        : ILogDataProcessor, IManagedDataProcessor, IDisposable
    {
        #region [ Members ]

        private const string LOG_TARGET = "Cloud Agent";

        // Wait time between checks for new data in the queue
        private const int WAIT_FOR_DATA_MS = 500;

        // Fields
        private IValueSender _sender;
        /// <summary>
        /// Unbounded queue. Producer calls return at once, and the single processing task drains
        /// the queue in arrival order.
        /// </summary>
        private readonly BlockingCollection<ILogData> _dataLogRecordsToBeProcessed;
        private readonly Task _processingTask;
        private bool _disposed;
        private bool _halt;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Creates a new instance of the <see cref="CloudAgentDataProcessor"/> class.
        /// </summary>
        public CloudAgentDataProcessor()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new instance that sends to the given sender (null: a <see cref="CloudDataValueSender"/> over the extraction profile).
        /// </summary>
        internal CloudAgentDataProcessor(IValueSender sender)
        {
            _sender = sender;
            _dataLogRecordsToBeProcessed = new BlockingCollection<ILogData>();
            
            PmeBridge.ConnectSystemLog();

            PmeBridge.InitializeAgentSettings();
            
            // LongRunning gives this loop its own thread, since it runs for the processor's whole
            // lifetime. It is started last, so the queue and bridge setup are already complete
            // when it runs.
            _processingTask = Task.Factory.StartNew(ProcessorActionThread, TaskCreationOptions.LongRunning);
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Gets an indicator that code can run.
        /// </summary>
        public bool IsEnabled => true;

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Initializes the data processor with a <paramref name="cancellationToken"/>.
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token.</param>
        public void Initialize(CancellationToken cancellationToken)
        {
        }

        /// <summary>
        /// Halts the data processor.
        /// </summary>
        public void Halt()
        {
            // Repeat calls return at once, so Dispose can call this after an earlier Halt.
            if (_halt)
                return;

            _halt = true;
            // Blocks until the loop sees the flag. That can take up to WAIT_FOR_DATA_MS plus the
            // time to send the current record. Records still queued are not sent.
            _processingTask.Wait();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void InitializeRecorderSender()
        {
            // A sender passed to the constructor is used as is. Only null builds the default
            // sender over a change-detecting, logging extraction profile.
            if (_sender is null)
            {
                PmeExtractionProfile extractionProfile = new PmeExtractionProfile();
                extractionProfile.Initialize(true, true);
                _sender = new CloudDataValueSender(extractionProfile);
                Trace.WriteLine($"Using cloud value sender: {_sender.GetType().Name}", LOG_TARGET);
            }
            
            // The active state is logged once now and again on every change reported by the
            // sender.
            _sender.ActiveStateChanged += SenderOnActiveStateChanged;
            LogActiveState();
        }
        private void SenderOnActiveStateChanged(object sender, EventArgs e)
        {
            LogActiveState();
        }

        private void LogActiveState()
        {
            string message = _sender.Active
                ? "Cloud Services are enabled: agent is ready to send data."
                : "Cloud Services are not enabled: agent will not send data.";
            LogCloudAgentMessage(LogPriority.Info, message);
        }
        
        /// <summary>
        /// Processes the data logger recorder data.
        /// </summary>
        /// <param name="recorderData">The data to be processed.</param>
        public void ProcessRecorderData(RecorderLogData recorderData)
        {
            QueueForProcessing(recorderData);
        }

        /// <summary>
        /// Processes the data waveform data.
        /// </summary>
        /// <param name="waveformData">The data to be processed.</param>
        public void ProcessWaveformData(WaveformLogData waveformData)
        {
            QueueForProcessing(waveformData);
        }

        /// <summary>
        /// Processes data logger event data.
        /// </summary>
        /// <param name="eventData">The data to be processed.</param>
        public void ProcessEventData(EventLogData eventData)
        {
            QueueForProcessing(eventData);
        }

        /// <summary>
        /// Processes data logger burst data.
        /// </summary>
        /// <param name="burstData">The data to be processed.</param>
        public void ProcessBurstData(BurstData burstData)
        {
            QueueForProcessing(burstData);
        }
        
        /// <summary>
        /// Thread to handle the processing of messages that enter the processor.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ProcessorActionThread()
        {

            Thread.CurrentThread.Name = $"{LOG_TARGET} Message Processor";
            // The sender is built on the processing thread, so the constructor returns before the
            // extraction profile is initialized. Records queued meanwhile wait here.
            InitializeRecorderSender();

            while (ContinueProcessing())
            {
                try
                {
                    ProcessNextMessage();
                }
                catch (Exception ex)
                {
                    // Halt on any exception encountered
                    Logger.Write(LogPriority.Critical, LOG_TARGET, "Stopping the Processing loop.", ex);
                    // Any exception ends the loop for good. QueueForProcessing then drops new
                    // records, and records already queued stay unsent.
                    _halt = true;
                }
            }
        }

        /// <summary>
        /// Adds the udpated log data to the processing queue.
        /// </summary>
        /// <param name="logData">The Log Data to be queued for processing.</param>
        private void QueueForProcessing(ILogData logData)
        {
            // If the thread has stopped don't leave anything in the processing queue
            if (_halt)
                return;

            _dataLogRecordsToBeProcessed.Add(logData);
        }

        /// <summary>
        /// Processes the next data record if one is available.
        /// </summary>
        private void ProcessNextMessage()
        {
            // Waits at most 500 ms, so the halt flag is re-checked at least that often even when
            // the queue is empty.
            if (!_dataLogRecordsToBeProcessed.TryTake(out ILogData logData, WAIT_FOR_DATA_MS))
                return;

            // Records with any other type are taken off the queue and dropped. The as-casts yield
            // null when the object does not match its identifier. Recorder data is then skipped,
            // and the other types throw, which stops the loop.
            switch (logData.LogTypeIdentifier)
            {
                case LogType.Recorder:
                    SendRecorderLogData(logData as RecorderLogData);
                    break;
                case LogType.Waveform:
                    SendWaveformData(logData as WaveformLogData);
                    break;
                case LogType.Event:
                    SendEventData(logData as EventLogData);
                    break;
                case LogType.Burst:
                    SendBurstData(logData as BurstData);
                    break;
            }
        }

        /// <summary>
        /// Determines if the thread should continue processing.
        /// </summary>
        /// <returns>true if the thread should continue processing; false if it should stop.</returns>
        private bool ContinueProcessing()
        {
            return !_halt;
        }

        private void SendRecorderLogData(RecorderLogData recorderData)
        {
            if (recorderData is null)
                return;

            _sender.Send(recorderData.SourceName, recorderData.TimestampUtc, recorderData.Values);
        }
        
        private void SendWaveformData(WaveformLogData waveformData)
        {
            if (waveformData is null)
                throw new ArgumentNullException(nameof(waveformData));

            WaveformValue value = waveformData.Value;
            PmeExtractTag tag = new PmeExtractTag(waveformData.SourceName, value.Measurement);
            
            CloudWaveformMessage message = new CloudWaveformMessage(
                tag.Key,
                value.TriggerTimeUtc,
                value.FirstPointTimeUtc,
                value.SamplingFrequency,
                value.Samples
            );
            
            _sender?.Send(tag, value.TriggerTimeUtc, message);
        }

        private void SendEventData(EventLogData eventLogData)
        {
            if (eventLogData is null)
                throw new ArgumentNullException(nameof(eventLogData));

            PmeExtractTag tag = PmeEventFactory.GetEventTag(eventLogData.SourceName);
            EventPayload eventPayload = PmeEventFactory.Create(eventLogData);

            CloudEventMessage message = new CloudEventMessage
            {
                Payload = { eventPayload }
            };

            _sender?.Send(tag, eventLogData.TimestampUtc, message);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private void SendBurstData(BurstData burstData)
        {
            if (burstData is null)
                throw new ArgumentNullException(nameof(burstData));

            CloudBurstRmsMessage message = new CloudBurstRmsMessage();
            Dictionary<string, BurstRmsPayload> groupedBursts = new Dictionary<string, BurstRmsPayload>();

            foreach (BurstValue value in burstData.Values)
            {
                PmeExtractTag tag = new PmeExtractTag(burstData.SourceName, value.Measurement);
                
                // Values that share a measurement tag go into one payload. For example, six values
                // over two measurements give two payloads of three readings each, in the order
                // each tag first appears.
                if (!groupedBursts.TryGetValue(tag.Key, out BurstRmsPayload payload))
                {
                    // Every payload gets the burst's own timestamp as trigger time, not the
                    // timestamp of its first reading.
                    payload = new BurstRmsPayload()
                    {
                        Tag = tag.Key,
                        TriggerTime = burstData.TimestampUtc.FormatTimestamp()
                    };

                    groupedBursts[tag.Key] = payload;
                    message.Payload.Add(payload);
                }
                
                payload.Readings.Add(new TimeSeriesReading(value.TimestampUtc, value.Value));
            }

            // The whole burst goes out as one message under one source-level tag rather than one
            // message per measurement.
            PmeExtractTag burstTag = new PmeExtractTag(burstData.SourceName, "Burst RMS Data");
            _sender?.Send(burstTag, burstData.TimestampUtc, message);
        }

        /// <summary>
        /// Releases the resources used by the <see cref="CloudAgentDataProcessor"/> object.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Halting first ensures the processing task is no longer taking from the queue when
            // the queue is disposed.
            Halt();
            _dataLogRecordsToBeProcessed.Dispose();
            // This also disposes a sender supplied by the caller.
            _sender.DisposeIfDisposable();
        }

        private static void LogCloudAgentMessage(LogPriority priority, string msg)
        {
            Logger.Write(priority, LOG_TARGET, LogCategory.Supporting, msg);
        }

        #endregion
    }
}
