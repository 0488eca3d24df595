using System;
using System.Configuration;

namespace DraveDex.Cloud.Core.Configuration
{
	/// <summary>
	/// a base class for objects that need to get new settings when they become available.
	/// </summary>
	public abstract class CloudAgentSettingsConsumer
	{
		/// <summary>
		/// Subscribes to a static event, so the event keeps every consumer alive and receiving
		/// updates.
		/// </summary>
		protected CloudAgentSettingsConsumer()
		{
			try
			{
				// Throws InvalidOperationException when settings are not loaded yet. That instance
				// is then never notified.
				CloudAgentSettings.Changed += CloudAgentSettingsChanged;
			}
			catch( InvalidOperationException )
			{
				//CloudAgentSettings aren't loaded.
			}
		}

		private void CloudAgentSettingsChanged( object sender, CloudSettingsChangedEventArgs e )
		{
			// Overrides never receive null; a null argument becomes an empty event argument.
			OnCloudAgentSettingsChanged( e ?? new CloudSettingsChangedEventArgs( null, null, null ) );
		}

		protected virtual void OnCloudAgentSettingsChanged( CloudSettingsChangedEventArgs args )
		{
		}
	}
}
