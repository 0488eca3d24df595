/*
 * Pairs an action with a name; PmeAgentService builds these and hands them to its
 * ScheduledActivityManager.
 */
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System;

  /// <summary>
  /// Defines a position method to be executed at intervals.
  /// </summary>
  public class ScheduledActivity
  {
    public string Name { get; }

    public Action Activity { get; }

    public ScheduledActivity(Action activity)
    {
      if (activity == null)
      {
        throw new ArgumentNullException(nameof(activity));
      }

      // The name comes from the delegate's method, so new
      // ScheduledActivity(CheckCloudRegistration) is named "CheckCloudRegistration".
      Name = activity.Method.Name;
      Activity = activity;
    }

    public ScheduledActivity(string name, Action activity)
    {
      // A null or empty name throws ArgumentNullException, just as a null action does.
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException(nameof(name));
      }

      if (activity == null)
      {
        throw new ArgumentNullException(nameof(activity));
      }

      Name = name;
      Activity = activity;
    }
  }
}
