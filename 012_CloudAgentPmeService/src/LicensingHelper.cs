/*
 * Checks the product license and stores the result as agent registration data, choosing the method
 * by process bitness. A 64-bit process runs the data utility executable with the "check" argument
 * and turns its exit code into a log message. A 32-bit process reads the license directly and
 * hands its info, or null when unavailable, to the agent configuration. In-process errors and a
 * missing or unstartable utility are logged rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DraveDex.Cloud.Agent.Pme.DataUtility;
using ValreNex.SystemLog;

namespace DraveDex.Cloud.Agent.Pme.Service
{
	public static class LicensingHelper
	{
		private const string LOG_TARGET = "Cloud Agent Service";

		public static void PerformLicenseCheck()
		{
			// When running on x64, we perform the license check in an external process.
			if (Environment.Is64BitProcess)
				PerformOutOfProcessLicenseCheck();
			else
				PerformInProcessLicenseCheck();
		}

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static void PerformInProcessLicenseCheck()
		{
			try
			{
				Logger.WriteDiagnostic( LOG_TARGET, "Running in-process license check." );
				var license = new PmeLicense();
				var config = new AgentConfiguration();
				// The configuration is still called when the license is unavailable, with null as
				// the data.
				config.SetRegistrationData( license.IsAvailable ? license.LicenseInfo : null );
			}
			catch ( Exception ex )
			{
				Logger.WriteInformation( ex, LOG_TARGET, "Could not perform license check: {0}", ex );
			}
		}

		public static void PerformOutOfProcessLicenseCheck()
		{
			try
			{
				ProcessStartInfo psi = GetProcessStartInfo( "check" );
				Logger.WriteDiagnostic( $"Running out of process license check: {psi.FileName} {psi.Arguments}" );
				using ( Process process = Process.Start( psi ) )
				{
					// Start can return null when no process resource is started, and then nothing
					// is logged.
					if ( process != null )
					{
						// Reading all output before WaitForExit avoids a deadlock where the child
						// blocks on a full stdout pipe while this process waits for it to exit.
						string output = process.StandardOutput.ReadToEnd();
						process.WaitForExit();

						// Example: output "  bad arg\n" becomes ": bad arg", appended straight
						// after the message text, while blank output gives null, which
						// interpolates as nothing.
						string output2 = !string.IsNullOrWhiteSpace( output ) ? $": {output.Trim()}" : null;

						// Success logs nothing, and any code outside the three named values falls
						// to default.
						switch ( (DataUtilityResult) process.ExitCode )
						{
							case DataUtilityResult.Success:
								break;

							case DataUtilityResult.Usage:
								Logger.WriteInformation( LOG_TARGET, $"License check command is incorrect{output2}. The system log may contain additional details." );
								break;

							case DataUtilityResult.Fail:
								Logger.WriteInformation( LOG_TARGET, $"License check command encountered an error{output2}. The system log may contain additional details." );
								break;

							default:
								// Here the raw, untrimmed output follows the code instead of the
								// colon-prefixed form.
								Logger.WriteInformation( LOG_TARGET, $"License check command returned an unexpected code: {process.ExitCode}. {output}" );
								break;
						}
					}
				}
			}
			catch ( FileNotFoundException ex )
			{
				Logger.WriteInformation( ex, LOG_TARGET, "Cloud Agent Data Utility could not be found: {0}", ex.FileName );
			}
			catch ( Win32Exception ex )
			{
				Logger.WriteInformation( ex, LOG_TARGET, "Cloud Agent Data Utility could not be executed: {0}", ex.Message );
			}
		}

		private static ProcessStartInfo GetProcessStartInfo( string command )
		{
			// The executable has no path, so the operating system's normal lookup finds it, and
			// redirecting stdout requires UseShellExecute to be false.
			var processInfo = new ProcessStartInfo( "Cloud.Agent.Pme.DataUtility.exe" )
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				Arguments = command
			};

			return processInfo;
		}
	}
}
