/*
 * Configures the Windows service host for the cloud agent: it names the service, sets up agent
 * settings, system logging and messaging on construction, and creates a PmeAgentService whose
 * immediate connection is turned off by the DelayedStart setting. In console mode two extra
 * options, -cloudreg and -cloudunreg, register or clear the agent's cloud registration and then
 * stop the host from going on to start the service. OnServiceRegistered initializes the message
 * queues and the agent configuration.
 */
#pragma warning disable CA1031 // Do not catch general exception types
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.ServiceProcess;
  using Core;
  using Core.Configuration;
  using ValreNex.SystemLog;
  using ValreNex.Utilities;

  /// <summary>
  /// Defines top-level program behavior. Handles interaction with the Windows environment.
  /// </summary>
  public class CloudAgentServiceProgram : ServiceProgram
  {
    /// <summary>
    /// Positions after the option word at index 0: for "-cloudreg conn site", args[1] is the
    /// connection string and args[2] the site identifier.
    /// </summary>
    private const int CONNECTION_STRING_ARG = 1;
    private const int SITE_ID_ARG = 2;

    protected override LogCategory SystemLogCategory { get; } = LogCategory.PmeHsp;

    /// <summary>
    /// Prepares the program.
    /// </summary>
    /// <remarks>
    /// Initialization is here to handle additional options when the program is started with arguments.
    /// </remarks>
    public CloudAgentServiceProgram()
    {
      PmeBridge.InitializeAgentSettings();
      PmeBridge.ConnectSystemLog();
      PmeBridge.InitializeMessaging();
    }

    /// <summary>
    /// Creates a PME Connected Services agent service instance.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    protected override PmServiceBase CreateService()
    {
      // With DelayedStart active, ConnectImmediately becomes false, and PmeAgentService passes it
      // to its scheduler when the service starts.
      return new PmeAgentService
      {
        ConnectImmediately = !CoreExtensions.IsSettingActive("DelayedStart")
      };
    }

    /// <inheritdoc />
    protected override string ServiceName => "PowerCloudAgentService";

    /// <inheritdoc />
    protected override string ServiceDisplayName => "Cloud Agent Service";

    /// <inheritdoc />
    protected override string ServiceDescription => "Manages interaction with cloud services.";

    /// <summary>
    /// Parses the command line arguments.
    /// </summary>
    /// <param name="args">Command line arguments.</param>
    /// <returns>Returns a value indicating if the service should continue to start.</returns>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.Write(System.String)")]
    protected override bool OnConsoleModeStart(string[] args)
    {
      // With no arguments there is nothing to parse, so the service starts normally.
      if (args == null)
      {
        return true;
      }

      if (IsFirstArgument("-cloudreg", args))
      {
        // A missing argument becomes null instead of throwing, and surrounding whitespace is
        // trimmed; for args of length 2 only the connection string is set and siteUrn stays null.
        var connectionString = args.Length > CONNECTION_STRING_ARG ? args[CONNECTION_STRING_ARG]?.Trim() : null;
        var siteUrn = args.Length > SITE_ID_ARG ? args[SITE_ID_ARG]?.Trim() : null;
        // Register catches its own failures, so the message queues are still initialized when
        // registration did not complete.
        Register(connectionString, siteUrn);
        Console.Write("Initializing message queues.");
        CloudDataForwarder.InitializeMessageQueue();
        // False tells the host not to go on starting the service after a registration command.
        return false;
      }

      if (IsFirstArgument("-cloudunreg", args))
      {
        Unregister();
        return false;
      }

      // Any other first argument is left to the host and the service continues to start.
      return true;
    }

    /// <inheritdoc />
    protected override IDictionary<string, string> GetAdditionalArguments()
    {
      return new Dictionary<string, string>()
      {
        {"-cloudreg <cloud-connection-string> <site-identifier>", "Register the agent using the information provided. This step is normally performed automatically. Excercising this option may render cloud services inoperable."},
        {"-cloudunreg", "Remove registration information from the software. Excercising this option will render cloud services inoperable."},
      };
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void Unregister()
    {
      // Failures are printed and logged rather than thrown, so the command always ends normally.
      try
      {
        PmeRegistrationManager.ClearRegistration();
      }
      catch (Exception e)
      {
        Console.WriteLine($"Un-registration did not complete successfully: {e.Message}");
        Logger.WriteInformation(e, ServiceDisplayName, "Un-registration did not complete: {0}", e.Message);
      }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void Register(string connectionString, string siteUrn)
    {
      try
      {
        // Null connection string or site values are passed through as given; any exception goes to
        // the console and the log at information level.
        PmeRegistrationManager.ManualRegistration(connectionString, siteUrn);
      }
      catch (Exception e)
      {
        Console.WriteLine($"Manual registration did not complete successfully: {e.Message}");
        Logger.WriteInformation(e, ServiceDisplayName, "Manual registration did not complete: {0}", e.Message);
      }
    }

    /// <inheritdoc />
    protected override void OnServiceRegistered()
    {
      CloudDataForwarder.InitializeMessageQueue();
      var configuration = new AgentConfiguration();
      configuration.Initialize();
    }

    /// <summary>
    /// Only args[0] is compared, case-insensitively with the invariant culture, so "-CloudReg"
    /// matches "-cloudreg" but the same option in a later position does not.
    /// </summary>
    private static bool IsFirstArgument(string option, string[] args)
    {
      return args != null
          && args.Length > 0
          && string.Equals(args[0], option, StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
