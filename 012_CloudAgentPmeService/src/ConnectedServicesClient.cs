/*
 * Client for full Connected Services mode: it connects during construction and keeps the
 * connection open, sending each forwarded message straight through Client. Commands from the cloud
 * arrive through Client.CommandReceived and local command sets through DispatchCommands, and both
 * go to one CloudCommandDispatcher holding a fixed set of handlers. Two schedulers, for site
 * information and customer registration, are started on the same Client once it is connected.
 */
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System.Diagnostics.CodeAnalysis;
  using Commands;
  using Core;
  using Core.Configuration;
  using Core.Diagnostics;
  using Core.Models;
  using Core.Transport;
  using ValreNex.SystemLog;

  /// <summary>
  /// Handles interaction with PME Connected Services Agent.
  /// </summary>
  public sealed class ConnectedServicesClient : CloudAgentClientBase
  {
    private CloudCommandDispatcher _commandDispatcher;
    private readonly PmeCustomerRegistrationScheduler _registrationScheduler;
    private readonly ConnectedServicesSiteInformationScheduler _siteInformationScheduler;

    /// <inheritdoc/>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public ConnectedServicesClient()
        : base("Cloud Agent")
    {
      // The handlers and the CommandReceived subscription are in place before Connect, so commands
      // raised once the connection starts already have a dispatcher.
      EnableCommandHandlers();

      Connect();

      // The schedulers are created only after Connect, so they start with a connected Client.
      _siteInformationScheduler = new ConnectedServicesSiteInformationScheduler(Client)
      {
        TriggerSource = "Cloud Agent"
      };
      _siteInformationScheduler.Start();

      _registrationScheduler = new PmeCustomerRegistrationScheduler(Client);
      _registrationScheduler.Start();
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private void EnableCommandHandlers()
    {
      var commandParser = new CloudCommandParser();
      _commandDispatcher = new CloudCommandDispatcher(Client, commandParser);
      _commandDispatcher.AddHandlers(new SystemDiscoveryCommandHandler(),
          new UpdateTagListCommandHandler(),
          new BulkDataCommandHandler(),
          new ImmediateDataCommandHandler(),
          new PingCommandHandler(),
          new DiagnosticRequestCommandHandler(),
          new DiagnosticResetCommandHandler(),
          new UpdateAgentConfigurationCommandHandler(),
          new ReadAgentConfigurationCommandHandler());

      Client.CommandReceived += CommandReceived;
    }

    public override void SendMessage(CloudAgentMessage message)
    {
      Client.Send(message);
    }

    public override void DispatchCommands(CommandSet commandSet)
    {
      _commandDispatcher.Dispatch(commandSet);
    }

    private void CommandReceived(object sender, Core.Commands.CloudCommandEventArgs cloudCommandEventArgs)
    {
      // Cloud commands are labeled "Cloud Services" and keep the unrecognized entries alongside
      // the parsed ones.
      var commandSet = new CommandSet("Cloud Services", cloudCommandEventArgs.Commands, cloudCommandEventArgs.Unknown);
      _commandDispatcher.Dispatch(commandSet);
    }

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_commandDispatcher")]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Own resources are released before base.Dispose disconnects and disposes the DSP client.
        _siteInformationScheduler.Dispose();
        _registrationScheduler.Dispose();
        _commandDispatcher?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
