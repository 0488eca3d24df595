namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System;
  using DraveDex.Cloud.Core.Models;
  using DraveDex.Cloud.Core.Transport;

  /// <summary>
  /// Wraps the class that allows interaction with the PME cloud communications library to prevent direct coupling. The class
  /// can be mocked or replaced through inheritance.
  /// </summary>
  public class CloudDataSenderWrapper : ICloudDataSender
  {
    /// <summary>
    /// Set once at construction and never null, so every member forwards without checks.
    /// </summary>
    private readonly ICloudDataSender _sender;

    /// <summary/>
    public CloudDataSenderWrapper(ICloudDataSender sender)
    {
      if (sender == null)
      {
        throw new ArgumentNullException(nameof(sender));
      }

      _sender = sender;
    }

    /// <summary>
    /// Each member forwards unchanged, and the counters and timestamps are read live from the
    /// wrapped sender.
    /// </summary>
    public void Send(CloudAgentMessage message)
    {
      _sender.Send(message);
    }

    public void Upload(CloudAgentMessage message)
    {
      _sender.Upload(message);
    }

    public void Upload(string fileName, string content)
    {
      _sender.Upload(fileName, content);
    }

    public DateTime LastSendTime => _sender.LastSendTime;

    public DateTime LastConfirmTime => _sender.LastConfirmTime;

    public long MessagesSent => _sender.MessagesSent;

    public long MessagesConfirmed => _sender.MessagesConfirmed;
  }
}
