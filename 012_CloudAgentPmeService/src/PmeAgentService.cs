/*
 * Runs the cloud agent inside the Windows service. StartService sets up the diagnostic server, the
 * diagnostic file writer and the CloudDataForwarder, whose data and local commands go to whichever
 * client is current and are dropped when there is none, then schedules a registration check on a
 * 60-second ScheduledActivityManager. Once the license and registration allow it and a client
 * starts, the schedule switches to a runtime status check plus the diagnostic file update.
 * SelectCloudAgentService picks a ConnectedServicesClient or a CustomerRegistrationClient from the
 * RegistrationMonitor state, and when neither mode is active it tears the client down and puts the
 * registration check back on the schedule.
 */
#pragma warning disable CA1031 // do not catch general exception types
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using Agent.Pme.Diagnostics;
  using Core;
  using Core.Models;
  using ValreNex.SystemLog;
  using ValreNex.Utilities;

  /// <summary>
  /// Service that runs and monitors cloud data sources and messaging connections.
  /// </summary>
  public class PmeAgentService : PmServiceBase
  {
    /// <summary>
    /// Static flags stop repeated failures on each interval from filling the log; the initialize
    /// flag is cleared again after a successful start.
    /// </summary>
    private static bool _loggedInitializeErrorMessage;
    private static bool _loggedNoLicenseMessage;

    private const string LOG_TARGET = "Cloud Agent Service";
    private const int SERVICE_INTERVAL_SECONDS = 60;

    private ICloudAgentClient _cloudAgentClient;
    private CloudDataForwarder _forwarder;
    private CloudAgentDiagnosticServer _diagnosticServer;
    private readonly RegistrationMonitor _registrationMonitor;
    private readonly ScheduledActivityManager _scheduledActivity;
    private DiagnosticFileWriter _diagnosticFileWriter;
    private readonly PmeRegistrationManager _registrationManager;

    /// <summary>
    /// Passed to the scheduler's Start; CloudAgentServiceProgram sets it false when the
    /// DelayedStart setting is active.
    /// </summary>
    public bool ConnectImmediately { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="PmeAgentService"/> class.
    /// </summary>
    public PmeAgentService()
    {
      PmeBridge.ConnectSystemLog();
      PmeBridge.InitializeAgentSettings();
      PmeBridge.InitializeMessaging();

      _scheduledActivity = new ScheduledActivityManager(TimeSpan.FromSeconds(SERVICE_INTERVAL_SECONDS));
      _scheduledActivity.ActivityError += ScheduledActivityErrorHandler;
      _registrationMonitor = new RegistrationMonitor(TimeSpan.Zero);
      _registrationManager = new PmeRegistrationManager();
    }

    private static void ScheduledActivityErrorHandler(object sender, ScheduledActivityErrorEventArgs e)
    {
      Logger.Write(LogPriority.Alert, LOG_TARGET, $"Error in scheduled activity '{e.ActivityName}': {e.Error.Message}", e.Error);
    }

    /// <inheritdoc />
    public override void StartService(string[] args)
    {
      Logger.WriteInformation(LOG_TARGET, "Starting service.");
      
      // Verbose logging sets the log threshold to Info.
      if (new AgentConfiguration().IsVerboseLogging)
      {
        Logger.SetThreshold(LogPriority.Info);
      }

      _diagnosticServer = new CloudAgentDiagnosticServer();
      // The writer pulls its data from the diagnostic server each time the scheduled update runs.
      _diagnosticFileWriter = new DiagnosticFileWriter(_diagnosticServer.GetServerDiagnostics);
      Logger.WriteDiagnostic(LOG_TARGET, "Diagnostic service endpoints started.");

      _forwarder = new CloudDataForwarder();
      _forwarder.DataReady += ForwardData;
      _forwarder.LocalCommandReceived += LocalCommandReceived;

      // Until a client is running, this registration check is the only scheduled activity.
      ScheduleRegistrationCheck();
      Logger.WriteDiagnostic(LOG_TARGET, "Service started.");
    }

    public override void StopService()
    {
      Logger.WriteInformation(LOG_TARGET, "Stopping service.");

      // The scheduler stops first so no activity runs while the forwarder and client are being
      // torn down.
      _scheduledActivity.Stop();

      _forwarder?.Dispose();
      _forwarder = null;

      _cloudAgentClient?.Disconnect(DataQualityReason.Diversion);
      _cloudAgentClient?.Dispose();
      _cloudAgentClient = null;

      Logger.WriteDiagnostic(LOG_TARGET, "Service stopped.");
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private void ScheduleRegistrationCheck()
    {
      try
      {
        Logger.WriteDiagnostic(LOG_TARGET, "Starting periodic registration status check.");
        _scheduledActivity.SetActivities(
            new ScheduledActivity(CheckCloudRegistration));
        // If scheduling throws, the error is logged at diagnostic level and the scheduler is
        // stopped, leaving the service running with no activities.
        _scheduledActivity.Start(ConnectImmediately);
      }
      catch (Exception e)
      {
        Logger.WriteDiagnostic(e, LOG_TARGET, "Registration check could not be scheduled: {0}", e.Message);
        _scheduledActivity.Stop();
      }
    }

    private void CheckCloudRegistration()
    {
      Logger.WriteDiagnostic(LOG_TARGET, "Checking registration status.");
      // When the agent cannot execute, the forwarder still starts and the registration check stays
      // scheduled, so it is tried again at the next interval.
      if (!CanAgentExecute())
      {
        Logger.WriteDiagnostic(LOG_TARGET, "Agent cannot execute.");
        _forwarder.Start();
        return;
      }

      // Activities are replaced only on success; on failure the registration check stays in place
      // and retries.
      if (InitializeCloudServices())
      {
        _scheduledActivity.SetActivities(
            new ScheduledActivity(CheckAgentRuntimeStatus),
            new ScheduledActivity(_diagnosticFileWriter.UpdateDiagnostics));
        Logger.WriteInformation(LOG_TARGET, "Service ready.");
      }
    }

    private bool CanAgentExecute()
    {
      LicensingHelper.PerformLicenseCheck();

      _registrationMonitor.Refresh();

      // The license is checked first and the registration manager is asked only when licensed; the
      // no-license message is logged once per process.
      if (!_registrationMonitor.IsLicensed)
      {
        if (!_loggedNoLicenseMessage)
        {
          Logger.WriteInformation(LOG_TARGET, "Cloud agent license is not available.");
          _loggedNoLicenseMessage = true;
        }

        return false;
      }

      return _registrationManager.CanAgentExecute();
    }

    private void CheckAgentRuntimeStatus()
    {
      LicensingHelper.PerformLicenseCheck();

      _registrationMonitor.Refresh();

      SelectCloudAgentService();
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private bool InitializeCloudServices()
    {
      // An existing client means initialization already succeeded, so nothing is rebuilt.
      if (_cloudAgentClient != null)
      {
        return true;
      }

      try
      {
        Logger.WriteDiagnostic(LOG_TARGET, "Initializing cloud services.");
        // If neither mode is active, this terminates services and reschedules the registration
        // check, so the client stays null and the method returns false even though the forwarder
        // is started.
        SelectCloudAgentService();
        _forwarder.Start();
        _loggedInitializeErrorMessage = false;
      }
      catch (Exception e)
      {
        // Logged once until a later initialization succeeds; any partly created client is
        // disconnected with Failure, disposed and cleared so the next check starts over.
        if (!_loggedInitializeErrorMessage)
        {
          Logger.Write(LogPriority.Critical, LOG_TARGET, $"Could not initialize cloud agent components: {e.Message}", e);
          _loggedInitializeErrorMessage = true;
        }

        _cloudAgentClient?.Disconnect(DataQualityReason.Failure);
        _cloudAgentClient?.Dispose();
        _cloudAgentClient = null;
      }

      return _cloudAgentClient != null;
    }

    /// <summary>
    /// Evaluates current agent state and initializes the appropriate agent processing.
    /// </summary>
    private void SelectCloudAgentService()
    {
      // Cloud Services is checked first, so when both modes are active the Connected Services
      // client is chosen.
      if (_registrationMonitor.IsCloudServicesActive)
      {
        // The type check keeps the current client across intervals while the mode is unchanged; a
        // new one is built only on a switch, for example from customer registration to cloud
        // services.
        if (!(_cloudAgentClient is ConnectedServicesClient))
        {
          // The old client is stopped with Diversion here, but with Error when switching to
          // customer registration below.
          ShutDownExistingAgentService(DataQualityReason.Diversion);
          Logger.WriteInformation(LOG_TARGET, "Cloud Services active: initializing cloud services client.");
          _cloudAgentClient = new ConnectedServicesClient();
        }
      }
      else if (_registrationMonitor.IsCustomerRegistrationActive)
      {
        if (!(_cloudAgentClient is CustomerRegistrationClient))
        {
          ShutDownExistingAgentService(DataQualityReason.Error);
          Logger.WriteInformation(LOG_TARGET, "Customer Registration active: initializing customer registration client.");
          _cloudAgentClient = new CustomerRegistrationClient();
        }
      }
      else
      {
        Logger.WriteInformation(LOG_TARGET, $"Shutting down cloud connection after status change: {_registrationMonitor.DescribeActiveState()}");
        TerminateCloudServices();
        // Terminating stops the scheduler, so the registration check is set up and started again
        // to notice when the agent becomes active.
        ScheduleRegistrationCheck();
      }
    }

    private void ShutDownExistingAgentService(DataQualityReason reason)
    {
      if (_cloudAgentClient == null)
      {
        return;
      }

      Logger.WriteInformation(LOG_TARGET, "Shutting down existing client.");
      Logger.WriteDiagnostic(LOG_TARGET, $"Agent status: {_registrationMonitor.DescribeActiveState()}");
      _cloudAgentClient.Disconnect(reason);
      _cloudAgentClient.Dispose();
    }

    private void TerminateCloudServices()
    {
      if (_cloudAgentClient != null)
      {
        _cloudAgentClient.Disconnect(DataQualityReason.Error);
        _cloudAgentClient.Dispose();
        _cloudAgentClient = null;
      }

      _scheduledActivity.Stop();
    }

    private void LocalCommandReceived(object sender, LocalCommandEventArgs e)
    {
      // Local requests carry no unknown commands, so an empty list is supplied.
      var commandSet = new CommandSet("Local Request", e.Commands, new List<Core.Commands.UnknownCommand>());
      _cloudAgentClient?.DispatchCommands(commandSet);
    }

    private void ForwardData(object sender, CloudAgentMessageEventArgs e)
    {
      // Data is dropped while no client exists.
      _cloudAgentClient?.SendMessage(e.Data);
    }

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_cloudAgentClient")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_diagnosticServer")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_dspClient")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_siteInformationScheduler")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_forwarder")]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _scheduledActivity.Dispose();
        _forwarder?.Dispose();
        _cloudAgentClient?.Dispose();
        _diagnosticServer?.Dispose();
        _registrationMonitor.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
