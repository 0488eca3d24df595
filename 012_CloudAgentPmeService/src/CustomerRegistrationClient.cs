/*
 * Client for customer registration mode: it stays disconnected and connects only for each
 * registration message the scheduler hands to SendRegistration, disconnecting again right after;
 * forwarded messages and command sets are ignored.
 */
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System.Diagnostics.CodeAnalysis;
  using Core;
  using Core.Models;

  /// <summary>
  /// Sends customer registration data for electrical data stored offline.
  /// </summary>
  public sealed class CustomerRegistrationClient : CloudAgentClientBase
  {
    private readonly PmeCustomerRegistrationScheduler _registrationScheduler;

    /// <inheritdoc/>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public CustomerRegistrationClient()
        : base("Customer Registration")
    {
      _registrationScheduler = new PmeCustomerRegistrationScheduler(SendRegistration);
      _registrationScheduler.Start();
    }

    private void SendRegistration(CloudAgentMessage message)
    {
      try
      {
        Connect();
        Client.Send(message);
      }
      finally
      {
        // Runs even when Connect or Send throws, so the connection never stays open; if Connect
        // failed, Disconnect returns at once because IsConnected is false.
        Disconnect(DataQualityReason.Diversion);
      }
    }

    public override void SendMessage(CloudAgentMessage message)
    {
    }

    public override void DispatchCommands(CommandSet commandSet)
    {
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _registrationScheduler.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
