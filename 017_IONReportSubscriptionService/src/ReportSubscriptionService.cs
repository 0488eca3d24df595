/*
 * Runs as a Windows service that polls a SQL Server queue of subscription events and, for each
 * usable event, launches a separate renderer process on its own worker thread. OnStart builds the
 * database connection, sets up scheduling either through a SQL Server Agent heartbeat or an
 * in-process ScheduleOperator, and starts a monitor thread. That thread wakes on a timer, reads
 * the oldest event, deletes the matching queue rows and hands the subscription to a worker.
 * Workers register a completion event and their thread in two lists that share one lock. OnStop
 * uses those lists to wait for workers within one stop timeout and aborts them once it runs out.
 * Logging goes through the static Logger, with information messages forced past the configured
 * threshold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using ValreNex.Scheduling;
using ValreNex.Subscriptions;
using ValreNex.Utilities;
using ValreNex.SystemLog;

namespace ValreNex.Apps.Services
{
    /// <summary>
    /// Holds all runtime state for one service instance. The refresh period must be set before
    /// OnStart, because the monitor loop reads it only once when it begins. The worker cap is read
    /// again on every cycle.
    /// </summary>
    public class ReportSubscriptionService : ServiceBase
    {
        /// <summary>
        /// Lower bound that the monitor loop applies to the refresh period, so a zero or negative
        /// setting still polls once per second.
        /// </summary>
        private const int c_MinRefreshSeconds = 1;

        private SqlConnection m_Connection;

        private LogPriority m_LoggerThreshold;

        /// <summary>
        /// Polling period in seconds; Program overwrites this default with values from app.config
        /// and the command line.
        /// </summary>
        private int m_RefreshSeconds = 60;

        /// <summary>
        /// Cap on registered worker threads, checked by TooBusy before each poll; at the cap the
        /// poll is skipped rather than queued.
        /// </summary>
        private int m_MaxNumberOfRunningReports = 5;

        /// <summary>
        /// One budget shared by the monitor join and the wait for workers during stop, not a
        /// separate timeout for each step.
        /// </summary>
        private TimeSpan m_StopTimeout = TimeSpan.FromSeconds(30);

        private int m_NumberOfRunningReports;

        /// <summary>
        /// ProcessSubscription adds and removes entries in these two lists together under
        /// m_CompletionSignalsLock, so each completion event is paired with its worker thread.
        /// </summary>
        private List<ManualResetEvent> m_CompletionSignals = new List<ManualResetEvent>();
        private List<Thread> m_WorkerThreads = new List<Thread>();
        private object m_CompletionSignalsLock = new object();

        /// <summary>
        /// StopSubscriptionMonitor sets this signal. When the monitor loop exits it closes the
        /// handle and nulls the field, which is how a second stop is detected.
        /// </summary>
        private ManualResetEvent m_StopSignal = new ManualResetEvent(false);
        /// <summary>
        /// Second handle the monitor loop waits on; signalling it starts a poll without waiting for
        /// the timer.
        /// </summary>
        private AutoResetEvent m_RefreshSignal = new AutoResetEvent(false);
        private Thread m_MonitorThread;

        private ScheduleOperator m_ScheduleOperator;

        /// <summary>
        /// Shared counter used only to number worker thread names.
        /// </summary>
        private static long s_ThreadCount;

        private IContainer components;

        // report subscription service to monitor subscriptions and generate each report when appropriate.
        public ReportSubscriptionService()
        {
            InitializeComponent();
        }

        public int RefreshSeconds
        {
            get => m_RefreshSeconds;
            set => m_RefreshSeconds = value;
        }

        /// <summary>
        /// Stored as a TimeSpan; the getter converts back to seconds and truncates any fraction.
        /// </summary>
        public int StopTimeoutSeconds
        {
            get => (int) m_StopTimeout.TotalSeconds;
            set => m_StopTimeout = TimeSpan.FromSeconds(value);
        }

        public int MaxNumberOfRunningReports
        {
            get => m_MaxNumberOfRunningReports;
            set => m_MaxNumberOfRunningReports = value;
        }

        /// <summary>
        /// Public wrappers so console mode can run the protected ServiceBase callbacks directly.
        /// </summary>
        public void StartService(string[] args)
        {
            OnStart(args);
        }

        public void StopService()
        {
            OnStop();
        }

        /// <summary>
        /// Saves the threshold so WriteInformation can restore it after lowering it for a moment,
        /// then resets the static Logger before setting it up for this application.
        /// </summary>
        public void SetupLogger(string applicationName, Logger.LoggingMode mode, LogPriority threshold)
        {
            m_LoggerThreshold = threshold;

            Logger.Reset();
            Logger.Initialize(applicationName, "Service", mode);
            Logger.SetThreshold(threshold);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Setup DB Connection
                SetupDbConnection();

                // With the SQL Server Agent scheduler only a heartbeat job is created here;
                // otherwise an in-process ScheduleOperator handles schedules. The subscription
                // monitor starts in both cases.
                if (UsingSqlServerAgent())
                {
                    SetupSqlAgentHeartbeat();
                }
                else
                {
                    StartReportScheduler();
                }

                StartSubscriptionMonitor();

                WriteInformation(ResourceStrings.ReportSubscriptionServiceStarted);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown so the service fails to start. Heartbeat
                // failures reach this catch, but SetupDbConnection failures do not, because that
                // method logs and swallows them.
                string msg = string.Format(ResourceStrings.ErrorStartingService_1, ex.Message);
                WriteError(ResourceStrings.OnStart, msg, ex);
                throw new Exception(msg, ex);
            }
        }

        protected override void OnStop()
        {
            // Disposes the in-process scheduler, if one was created, before stopping the monitor
            // and its workers.
            StopReportScheduler();

            StopSubscriptionMonitor();

            WriteInformation(ResourceStrings.ReportSubscriptionServiceStopped);
        }

        private static bool UsingSqlServerAgent()
        {
            bool result = SubscriptionsFactory.UsingSqlServerAgentScheduler;
            return result;
        }

        private void StartReportScheduler()
        {
            m_ScheduleOperator = new ScheduleOperator();
        }

        private void StopReportScheduler()
        {
            if (m_ScheduleOperator != null)
            {
                m_ScheduleOperator.Dispose();
                m_ScheduleOperator = null;
            }
        }

        private void SetupDbConnection()
        {
            try
            {
                var connString = Configurator.GetConnectionString("EEM_Database");

                if (string.IsNullOrEmpty(connString))
                    throw new Exception(ResourceStrings.FailedToRetrieveTheEEM_DatabaseConnectionString);

                // Only builds the connection; the data adapter and DeleteSubscriptionEvents open
                // and close it on each use.
                m_Connection = new SqlConnection(connString);
            }
            catch (Exception ex)
            {
                // The error is logged, not thrown, and m_Connection is left unassigned.
                WriteError(ResourceStrings.SetupDBConnection, ResourceStrings.ExceptionConnectingToDatabase, ex);
            }
        }

        private void SubscriptionMonitorMasterLoop()
        {
            // Example: RefreshSeconds 0 gives 1 second, while 60 stays 60. This value is read
            // once, so a later change to RefreshSeconds has no effect until the loop is started
            // again.
            int refreshSeconds = (m_RefreshSeconds > c_MinRefreshSeconds) ? m_RefreshSeconds : c_MinRefreshSeconds;

            TimeSpan refreshTimeSpan = TimeSpan.FromSeconds(refreshSeconds);

            while (true)
            {
                // Index 0 means stop. Index 1 (the refresh signal) and WaitHandle.WaitTimeout both
                // fall through to a poll.
                int result = WaitHandle.WaitAny(new WaitHandle[] {m_StopSignal, m_RefreshSignal}, refreshTimeSpan, true);

                // Detect Stop
                if (result == 0)
                {
                    // Nulling the field lets StopSubscriptionMonitor and Dispose tell that the
                    // handle is already closed.
                    m_StopSignal.Close();
                    m_StopSignal = null;

                    return;
                }

                // At the worker cap this cycle is skipped, and the oldest event stays queued for
                // the next wake-up.
                if (TooBusy())
                    continue;

                TimerTick();
            }
        }

        /// <summary>
        /// Counts registered worker threads, not m_NumberOfRunningReports. With a cap of 1, one
        /// running renderer blocks all polling until it exits.
        /// </summary>
        private bool TooBusy()
        {
            return m_WorkerThreads.Count >= m_MaxNumberOfRunningReports;
        }

        private void StartSubscriptionMonitor()
        {
            // A foreground thread, since IsBackground is not set, so it keeps the process alive
            // until the loop returns or the thread is aborted.
            m_MonitorThread = new Thread(SubscriptionMonitorMasterLoop);
            m_MonitorThread.Name = ResourceStrings.SubscriptionMonitorMainLoop;
            m_MonitorThread.Start();
        }

        private void StopSubscriptionMonitor()
        {
            try
            {
                // A second call is logged through the catch below rather than thrown to the
                // caller.
                if (m_StopSignal == null)
                    throw new InvalidOperationException("Stop has already been called.");

                m_StopSignal.Set();

                // Record the time we started waiting for the service thread to exit
                DateTime now = DateTime.UtcNow;

                // If the worker loop hasn't terminated, force the thread down...
                if (!m_MonitorThread.Join(m_StopTimeout))
                    m_MonitorThread.Abort();

                // Calculate how much time is left in our timeout
                TimeSpan timeRemaining = m_StopTimeout - (DateTime.UtcNow - now);

                // If we have exceeded the timeout period, give up on terminating the threads gracefully.
                if (timeRemaining <= TimeSpan.Zero)
                {
                    // Example with a 30 second timeout: if the monitor joins after 12 seconds,
                    // workers get the remaining 18. If the join used all 30, or the monitor was
                    // aborted, workers are aborted without any wait.
                    AbortAllWorkers();
                }
                else
                {
                    // Gather up all the current completion signals so they can be waited on together.
                    WaitHandle[] waitOnSignals;

                    // The signals are copied under the lock because workers remove theirs as they
                    // finish. The wait runs outside the lock, so finishing workers are not blocked
                    // by it.
                    lock (m_CompletionSignalsLock)
                    {
                        int count = m_CompletionSignals.Count;
                        waitOnSignals = new WaitHandle[count];
                        for (int i = 0; i < count; i++)
                            waitOnSignals[i] = m_CompletionSignals[i];
                    }

                    // If no jobs are running, or the jobs finish within in the timeout, no further action is required. 
                    if (waitOnSignals.Length != 0 && !WaitHandle.WaitAll(waitOnSignals, timeRemaining, true))
                        AbortAllWorkers();
                }
            }
            catch (Exception ex)
            {
                WriteError(ResourceStrings.StopSubscriptionMonitor,
                            ResourceStrings.ExceptionWhileStoppingSubscriptionMonitor, ex);
            }
        }

        /// <summary>
        /// Aborts every registered worker thread under the lock that guards registration. The
        /// renderer processes they wait on are not ended by this, since DeliverSubscription only
        /// waits for them.
        /// </summary>
        private void AbortAllWorkers()
        {
            try
            {
                lock (m_CompletionSignalsLock)
                {
                    foreach (Thread t in m_WorkerThreads)
                        t.Abort();
                }
            }
            catch (Exception ex)
            {
                WriteError(ResourceStrings.AbortAllWorkers, ResourceStrings.ExceptionWhileTerminatingSubscriptionProcessing, ex);
            }

            // This error entry is written even if aborting threw, and it reports the timeout in
            // seconds.
            string msg = string.Format(ResourceStrings.AtLeastOneSubscriptionHasBeenTerminated_1, m_StopTimeout.TotalSeconds);
            WriteError(ResourceStrings.AbortAllWorkers, msg);
        }

        private void TimerTick()
        {
            try
            {
                // Each tick handles at most one queue event.
                int eventId = 0;
                Guid scheduleId = Guid.Empty;
                int subscriptionId = RetriveOldestSubscriptionEvent(ref eventId, ref scheduleId);

                // Zero means the queue was empty or the query failed before a row was read.
                if (subscriptionId == 0)
                    return;

                // An empty schedule ID marks an unusable event; only that one row is deleted, by
                // its event ID.
                if (scheduleId != Guid.Empty)
                {
                    // Deletes every queued event for this subscription, so triggers that piled up
                    // while the service was busy produce a single run. For example, three queued
                    // rows return 3 and the count is logged.
                    int deletedEvents = DeleteSubscriptionEvents(subscriptionId, true);

                    if (deletedEvents > 1)
                        ReportMultipleEventsDeleted(subscriptionId, deletedEvents);

                    // The events are already deleted when the worker starts, so a failed render
                    // does not leave them queued for a retry.
                    TriggerProcessing(subscriptionId, scheduleId);
                }
                else
                {
                    // this subscription event is no longer valid
                    DeleteSubscriptionEvents(eventId, false);
                }
            }
            catch (Exception ex)
            {
                WriteError(ResourceStrings.TimerTick, ResourceStrings.ExceptionWhileCheckingSubscriptionEvents, ex);
            }
        }

        private void ReportMultipleEventsDeleted(int subscriptionId, int numberOfEventsDeleted)
        {
            string msg = string.Format(ResourceStrings.MoreThanOneTiggersForSubscriptionRemoved_2, numberOfEventsDeleted, subscriptionId);
            WriteInformation(msg);
        }

        private void TriggerProcessing(int subscriptionId, Guid scheduleId)
        {
            // Count this in
            Interlocked.Increment(ref m_NumberOfRunningReports);

            // The post-increment is not synchronized, but only the monitor thread reaches it, so
            // names run 0, 1, 2 in launch order.
            Thread theThread = new Thread(ProcessSubscription)
            {
                Name = $@"Subscription Processor {s_ThreadCount++}"
            };
            // The subscription ID and schedule ID reach ProcessSubscription together as one
            // immutable SubscriptionTarget, passed as the thread's start object.
            theThread.Start(new SubscriptionTarget(subscriptionId, scheduleId));
        }

        ///<summary>Retrieves the oldest pending subscription event and returns its subscription ID, or 0 if there is none.</summary>
        private int RetriveOldestSubscriptionEvent(ref int eventId, ref Guid scheduleId)
        {
            int retVal = 0;

            try
            {
                string query = "dbo.spRPT_SubscriptionEvent_SelectOldest";

                using (DataTable tblWorkQueue = new DataTable("Subscriptions"))
                {
                    tblWorkQueue.Locale = System.Globalization.CultureInfo.InvariantCulture;

                    using (SqlDataAdapter adap = new SqlDataAdapter(query, m_Connection))
                    {
                        adap.SelectCommand.CommandType = CommandType.StoredProcedure;
                        // Fill opens m_Connection if it is closed and closes it again afterwards,
                        // so no explicit Open is needed here.
                        adap.Fill(tblWorkQueue);
                    }

                    if (tblWorkQueue.Rows.Count > 0)
                    {
                        // Only the first returned row is used.
                        DataRow row = tblWorkQueue.Rows[0];
                        eventId = Convert.ToInt32(row["EventID"]);
                        retVal = Convert.ToInt32(row["SubscriptionID"]);
                        // If ScheduleID does not parse as a Guid, the throw comes after eventId
                        // and retVal are set. The caller then gets a nonzero ID with scheduleId
                        // still Empty and deletes just that event.
                        scheduleId = new Guid(row["ScheduleID"].ToString());
                        string msg = string.Format(ResourceStrings.EventForSubscriptionDetected_2, eventId, retVal);
                        WriteInformation(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged without the exception object. The return value is whatever was assigned
                // before the failure, or 0 if the query itself failed.
                string msg = string.Format(ResourceStrings.FailedToRetrieveSubscription_1, ex.Message);
                WriteError(@"RetriveOldestSubscriptionEvent", msg);
            }
            return retVal;
        }

        private void ProcessSubscription(object target)
        {
            using (ManualResetEvent completed = new ManualResetEvent(false))
            {
                Thread currentThread = Thread.CurrentThread;

                // Registers this thread and its completion event so that stop can wait on it or
                // abort it.
                lock (m_CompletionSignalsLock)
                {
                    m_CompletionSignals.Add(completed);
                    m_WorkerThreads.Add(currentThread);
                }

                var subscriptionTarget = target as SubscriptionTarget;
                try
                {
                    if (subscriptionTarget == null)
                        throw new ArgumentException(@"Is not a valid subscription specifier.", nameof(target));

                    DeliverSubscription(subscriptionTarget);

                }
                catch(Exception ex)
                {
                    string msg = ResourceStrings.ErrorOccurredWhileProcessingSubscription;
                    
                    if (subscriptionTarget != null)
                        msg += string.Format(ResourceStrings.IdAndScheduleId_2, subscriptionTarget.SubscriptionId, subscriptionTarget.ScheduleId);

                    WriteError(@"ProcessSubscription", msg, ex);
                }
                finally
                {
                    // Signalling before removal lets a stop that is already waiting on this handle
                    // see completion. The removal then limits the lists to live workers.
                    Interlocked.Decrement(ref m_NumberOfRunningReports);

                    completed.Set();

                    lock (m_CompletionSignalsLock)
                    {
                        m_CompletionSignals.Remove(completed);
                        m_WorkerThreads.Remove(currentThread);
                    }
                }
            }
        }

        private static void DeliverSubscription(SubscriptionTarget subscriptionTarget)
        {
            // Runs the renderer as a separate process, with the subscription ID and the schedule
            // Guid as its two space-separated arguments. With UseShellExecute set to true, the
            // shell starts the program. The worker thread blocks until the process exits.
            ProcessStartInfo startInfo = new ProcessStartInfo("SubscriptionRenderer.exe");
            startInfo.Arguments = $"{subscriptionTarget.SubscriptionId} {subscriptionTarget.ScheduleId}";
            startInfo.UseShellExecute = true;

            // Process.Start can return null when no new process is started, hence the
            // null-conditional wait.
            using (Process proc = Process.Start(startInfo)) { proc?.WaitForExit(); }
        }

        private int DeleteSubscriptionEvents(int id, bool allBySubscription)
        {
            int noOfEventsDeleted = 0;
            try
            {
                // Opens and closes the shared connection on each call; both this method and the
                // retrieval run on the monitor thread.
                m_Connection.Open();
                SqlCommand cmd = m_Connection.CreateCommand();
                // true deletes all events of a subscription by subscription ID; false deletes one
                // event by event ID, and id is read to match.
                cmd.CommandText = allBySubscription
                                    ? "dbo.spRPT_SubscriptionEvent_DeleteBySubscription"
                                    : "dbo.spRPT_SubscriptionEvent_Delete";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter(allBySubscription ? "@subscriptionID" : "@eventID", id));

                // TimerTick uses this row count for its multiple-trigger message; it stays 0 if
                // the command fails.
                noOfEventsDeleted = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string msg = string.Format(allBySubscription
                                                ? ResourceStrings.ErrorDeletingSubscriptionEventsBySubscriptionId_1
                                                : ResourceStrings.ErrorDeletingSubscriptionEvent_1, id);
                WriteError(@"DeleteSubscriptionEvent", msg, ex);
            }
            finally
            {
                if (m_Connection.State == ConnectionState.Open)
                {
                    try
                    {
                        m_Connection.Close();
                    }
                    catch
                    {
                        //just eat the exception
                    }
                }
            }

            return noOfEventsDeleted;
        }

        private static void SetupSqlAgentHeartbeat()
        {
            try
            {
                SqlAgentScheduler scheduler = new SqlAgentScheduler();
                scheduler.CreateSqlAgentHeartbeat();
            }
            catch (Exception ex)
            {
                // Wrapped and thrown so the failure leaves OnStart and the service does not start.
                throw new ApplicationException(@"Error creating SQL Agent heartbeat.", ex);
            }
        }

        private static void WriteError(string target, string message)
        {
            // An empty Exception is passed so that both overloads go through the same Logger.Write
            // call.
            Exception ex = new Exception();
            WriteError(target, message, ex);
        }

        private static void WriteError(string target, string message, Exception exception)
        {
            // Logging failures are swallowed so that error reporting never throws into its
            // callers.
            try
            {
                LogPriority p = LogPriority.Error;
                LogCategory cat = LogCategory.EEMFormattedReport;
                Logger.Write(p, target, cat, message, exception);
            }
            catch
            {
            }
        }

        private void WriteInformation(string message)
        {
            // Force the event to be logged....
            Logger.SetThreshold(LogPriority.InformationSuccess);
            Logger.WriteInformation(message);
            // Restores the threshold saved by SetupLogger. While lowered, the threshold applies to
            // the whole static Logger.
            Logger.SetThreshold(m_LoggerThreshold);
        }

        private void WriteDiagnostic(string message)
        {
            // Force the event to be logged....
            Logger.SetThreshold(LogPriority.DiagnosticSuccess);
            Logger.WriteInformation(message);
            Logger.SetThreshold(m_LoggerThreshold);
        }

        private void subscriptionDelivery_SubscriptionDeliveryFailure(object sender, AsyncCompletedEventArgs e)
        {
            string msg = ResourceStrings.ErrorDeliveringSubscription;
            WriteError("subscriptionDelivery_SubscriptionDeliveryFailure", msg, e.Error);
        }

        private void subscriptionDelivery_SubscriptionDelivered(object sender, AsyncCompletedEventArgs e)
        {
            WriteInformation(ResourceStrings.SubscriptionDelivered);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the wait handles and the scheduler; m_StopSignal is skipped if the monitor
            // loop has already closed and nulled it.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (m_RefreshSignal != null)
                    m_RefreshSignal.Dispose();

                if (m_ScheduleOperator != null)
                    m_ScheduleOperator.Dispose();

                if (m_StopSignal != null)
                    m_StopSignal.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ServiceName = @"IONReportSubscriptionService";
        }

        #endregion

        /// <summary>
        /// Immutable pair handed to a worker thread as its start argument.
        /// </summary>
        private class SubscriptionTarget
        {
            public int SubscriptionId { get; }
            public Guid ScheduleId { get; }

            public SubscriptionTarget(int subscriptionId, Guid scheduleId)
            {
                SubscriptionId = subscriptionId;
                ScheduleId = scheduleId;
            }
        }
    }
}
