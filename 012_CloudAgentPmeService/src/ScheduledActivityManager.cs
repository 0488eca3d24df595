/*
 * Runs a list of activities repeatedly on a one-shot timer that is rearmed after each pass
 * finishes. Start arms the timer at once or after one interval. Each pass disarms the timer, runs
 * a snapshot of the activities in order and reports exceptions through ActivityError. It rearms
 * only while Running is true, and Stop clears Running and disarms the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using ValreNex.SystemLog;

namespace DraveDex.Cloud.Agent.Pme.Service
{
	public sealed class ScheduledActivityManager : IDisposable
	{
		private const string LOG_TARGET = "Scheduled Activity";

		private readonly Timer _taskTimer;
		private readonly List<ScheduledActivity> _activities = new List<ScheduledActivity>();
		private TimeSpan _interval;

		public event EventHandler<ScheduledActivityErrorEventArgs> ActivityError;

		public ScheduledActivityManager( TimeSpan interval )
		{
			Interval = interval;
			// The timer is created disarmed, so nothing runs until Start.
			_taskTimer = new Timer( DoTasks, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );
		}

		public bool Running { get; private set; }

		public void SetActivities( params ScheduledActivity[] activities )
		{
			_activities.Clear();
			if ( activities == null ) return;
			_activities.AddRange( activities );
		}

		public TimeSpan Interval
		{
			get { return _interval; }
			set
			{
				// Zero or negative values become infinite, so rearming schedules nothing. For
				// example, Interval = TimeSpan.Zero then Start(true) runs one pass, while
				// Start(false) never fires.
				_interval = (value <= TimeSpan.Zero)
					? Timeout.InfiniteTimeSpan
					: value;
			}
		}

		public void Start( bool executeImmediately )
		{
			WriteDiagnostic( "Starting periodic tasks." );
			TimeSpan initialWait = executeImmediately ? TimeSpan.Zero : Interval;
			Running = true;
			_taskTimer.Change( initialWait, Timeout.InfiniteTimeSpan );
		}

		public void Stop()
		{
			WriteDiagnostic( "Stopping periodic tasks." );
			Running = false;
			_taskTimer.Change( -1, -1 );
		}

		private void DoTasks( object data )
		{
			_taskTimer.Change( -1, -1 );

			// The copy lets SetActivities replace the list during a pass without breaking this
			// enumeration.
			foreach ( var activity in new List<ScheduledActivity>( _activities ) )
				ExecuteScheduledActivity( activity );

			// Checking Running here keeps a Stop made during the pass from being undone by
			// rearming.
			if ( Running ) _taskTimer.Change( Interval, Timeout.InfiniteTimeSpan );
		}

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		private void ExecuteScheduledActivity( ScheduledActivity activity )
		{
			try
			{
				WriteDiagnostic( "Running scheduled activity: {0}", activity.Name );
				activity.Activity();
			}
			catch ( Exception ex )
			{
				// The exception is not rethrown, even with no handler, so one failing activity
				// does not stop the rest of the pass.
				ActivityError?.Invoke( this, new ScheduledActivityErrorEventArgs( activity.Name, ex ) );
			}
		}

		public void Dispose()
		{
			_taskTimer.Dispose();
		}

		private static void WriteDiagnostic( string format, params object[] args )
		{
			if ( "EnableSchedulerDiagnostics".IsToggleActive() )
				Logger.WriteDiagnostic( LOG_TARGET, format, args );
		}
	}
}
