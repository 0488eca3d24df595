/*
 * Runs received cloud commands on two background tasks: one for bulk-data commands and one for
 * everything else, each draining its own BlockingCollection. Enqueue routes each command by type
 * and refuses it when the queue is stopped or the bulk queue is at its limit, leaving the reason
 * in EnqueueFailedReason. Each loop takes one item at a time with a one-second wait and hands it
 * to CommandAction, which the owner must assign before anything is processed. Dispose sets the
 * shared stop flag, waits for both loops, reports what was left unprocessed, then releases the
 * queues. The bulk limit is read at construction and again whenever that setting changes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Configuration;

namespace DraveDex.Cloud.Core
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public sealed class CloudCommandDispatchQueue : CloudAgentSettingsConsumer, ICloudCommandDispatchQueue, IDisposable
    {
        /// <summary>
        /// Settings key for the bulk-queue limit; the default is 500 and the allowed bounds are 100
        /// to 5000.
        /// </summary>
        private const string BULK_DATA_QUEUE_LIMIT_KEY = "BulkDataRequestQueueLimit";
        private const int DEFAULT_BULK_DATA_QUEUE_LIMIT = 500;
        private const int MINIMUM_BULK_DATA_QUEUE_LIMIT = 100;
        private const int MAXIMUM_BULK_DATA_QUEUE_LIMIT = 5000;

        private readonly Task _generalProcessingTask;
        private readonly Task _bulkDataProcessingTask;

        /// <summary>
        /// Only bulk-data commands are counted against this limit; the general queue takes any
        /// number of commands.
        /// </summary>
        public int BulkDataQueueLimit { get; set; }

        /// <summary>
        /// Pairs a command with the name of the source it arrived from, so that the processing log
        /// can say where it came from.
        /// </summary>
        private class QueuedCommand
        {
            public QueuedCommand(CloudCommand command, string source)
            {
                if (null == command)
                    throw new ArgumentNullException("command");

                this.Command = command;

                this.Source = source;
            }

            public string CommandName { get { return Command.Name; } }
            public string Trigger { get { return Command.TriggerAction; } }

            public CloudCommand Command { get; private set; }
            public string Source { get; private set; }
        }
        
        /// <summary>
        /// Receives each dequeued command on the processing thread; ProcessCommand throws if it is
        /// still null when a command arrives.
        /// </summary>
        public Action<CloudCommand> CommandAction { get; set; }
        private readonly BlockingCollection<QueuedCommand> _generalCommandQueue = new BlockingCollection<QueuedCommand>();
        private readonly BlockingCollection<QueuedCommand> _bulkDataCommandQueue = new BlockingCollection<QueuedCommand>();

        /// <summary>
        /// TryTake waits at most this long, so each loop sees the stop flag within about one second
        /// even when no commands arrive.
        /// </summary>
        private const int QUEUE_WAIT_MILLISECONDS = 1000;
        /// <summary>
        /// Dispose waits up to this long for each loop, so shutdown can take up to 30 seconds in
        /// total.
        /// </summary>
        private const int SHUTDOWN_WAIT_MILLISECONDS = 15000;
        private const string LOG_TARGET = "Cloud Agent";
        /// <summary>
        /// Set only by Dispose; both loops and Enqueue read it.
        /// </summary>
        private bool _stop;
        private readonly PeriodicMessageLogger _periodicLogger;

        public CloudCommandDispatchQueue()
        {
            // The limit is set before the loops start, so Enqueue never compares against an unset
            // value of zero.
            ConfigureBulkDataQueueLimit();

            _generalProcessingTask = Task.Factory.StartNew(CommandProcessingLoop);
            _bulkDataProcessingTask = Task.Factory.StartNew(BulkDataProcessingLoop);

            _periodicLogger = new PeriodicMessageLogger(LOG_TARGET, TimeSpan.FromHours(1));
        }

        public bool Enqueue(CloudCommand command, string source)
        {
            // After Dispose nothing more is accepted, and the caller is given a reason instead of
            // an exception.
            if (_stop)
            {
                EnqueueFailedReason = "The command dispatch queue is stopped.";
                return false;
            }

            // Clears any earlier failure so that the reason always describes the most recent call.
            EnqueueFailedReason = null;

            var commandTask = new QueuedCommand(command, source);

            if (command.IsCommandType("BulkData"))
            {
                // The check uses the current queue count. For example, with a limit of 500 and 500
                // bulk commands waiting, the 501st is refused, and the message reports the count
                // of 500.
                if (_bulkDataCommandQueue.Count >= this.BulkDataQueueLimit)
                {
                    EnqueueFailedReason = $"The bulk data queue is full ({_bulkDataCommandQueue.Count}). No requests may be submitted " +
                        "at this time.";
                    return false;
                }

                _bulkDataCommandQueue.Add(commandTask);
            }
            else
            {
                _generalCommandQueue.Add(commandTask);
            }

            return true;
        }

        public string EnqueueFailedReason { get; private set; }

        /// <summary>
        /// Body of the general task. It repeats ProcessCommandFromQueue until that call reports
        /// that the queue has stopped.
        /// </summary>
        private void CommandProcessingLoop()
        {
            Thread.CurrentThread.Name = "Command Dispatch - General";

            CloudLog.WriteVerbose(LOG_TARGET, $"Starting processing loop: {Thread.CurrentThread.Name}");

            while (ProcessCommandFromQueue(_generalCommandQueue, false));

            CloudLog.WriteVerbose(LOG_TARGET, $"Exiting processing loop: {Thread.CurrentThread.Name}");
        }

        private void BulkDataProcessingLoop()
        {
            Thread.CurrentThread.Name = "Command Dispatch - Bulk Data";

            CloudLog.WriteVerbose(LOG_TARGET, $"Starting processing loop: {Thread.CurrentThread.Name}");

            while (ProcessCommandFromQueue(_bulkDataCommandQueue, true));

            CloudLog.WriteVerbose(LOG_TARGET, $"Exiting processing loop: {Thread.CurrentThread.Name}");
        }

        /// <summary>
        /// Handles at most one command per call and returns false once the stop flag is set. A
        /// timeout with an empty queue returns true, so the loop simply polls again.
        /// </summary>
        private bool ProcessCommandFromQueue(BlockingCollection<QueuedCommand> queue, bool isBulkDataRequest)
        {
            QueuedCommand command;

            if (!_stop && queue.TryTake(out command, QUEUE_WAIT_MILLISECONDS))
            {
                // An exception that escapes here also leaves the loop and ends that processing
                // task.
                ProcessQueuedCommand(command, isBulkDataRequest);
            }

            return !_stop;
        }

        private void ProcessQueuedCommand(QueuedCommand command, bool isBulkDataRequest)
        {
            if (null == command)
                return;

            string message = $"Processing command {command.CommandName} from {command.Source} triggered by {command.Trigger}.";

            // Bulk-data messages go to the PeriodicMessageLogger that was created with a one-hour
            // span; general messages go straight to CloudLog at Information level.
            if (isBulkDataRequest) _periodicLogger.WriteInformation(message, null); else CloudLog.WriteInformation(LOG_TARGET, message);

            ProcessCommand(command.Command);
        }

        private void ProcessCommand(CloudCommand command)
        {
            if (null == this.CommandAction)
                throw new InvalidOperationException("Command action must be set.");

            this.CommandAction(command);
        }

        /// <summary>
        /// Re-reads the limit only when the bulk-queue key is among the changed settings. The base
        /// handler is called afterwards in every case.
        /// </summary>
        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            if (null == args)
                throw new ArgumentNullException("args");

            if (args.AnySettingChanged(BULK_DATA_QUEUE_LIMIT_KEY))
                ConfigureBulkDataQueueLimit();

            base.OnCloudAgentSettingsChanged(args);
        }

        private void ConfigureBulkDataQueueLimit()
        {
            this.BulkDataQueueLimit = CloudAgentSettings.GetValue(BULK_DATA_QUEUE_LIMIT_KEY, DEFAULT_BULK_DATA_QUEUE_LIMIT, MINIMUM_BULK_DATA_QUEUE_LIMIT, MAXIMUM_BULK_DATA_QUEUE_LIMIT);
        }

        /// <summary>
        /// Commands still queued when the loops exit are not run. They are only counted and logged.
        /// </summary>
        public void Dispose()
        {
            _stop = true;

            _periodicLogger.Dispose();

            // A task is disposed only if it finished within the wait. A loop that is still inside
            // a long CommandAction is left running.
            if (_generalProcessingTask.Wait(SHUTDOWN_WAIT_MILLISECONDS))
                _generalProcessingTask.Dispose();

            if (_bulkDataProcessingTask.Wait(SHUTDOWN_WAIT_MILLISECONDS))
                _bulkDataProcessingTask.Dispose();

            if (_generalCommandQueue.Count > 0 || _bulkDataCommandQueue.Count > 0)
            {
                // For example, 3 general and 2 bulk commands left over are logged as "5 (3/2)".
                int totalNotProcessedCount = _generalCommandQueue.Count + _bulkDataCommandQueue.Count;

                CloudLog.WriteInformation(LOG_TARGET,
                    $"Shutting down command processing with {totalNotProcessedCount} ({_generalCommandQueue.Count}/{_bulkDataCommandQueue.Count}) not processed.");
            }

            _generalCommandQueue.Dispose();
            _bulkDataCommandQueue.Dispose();
        }
    }
}
