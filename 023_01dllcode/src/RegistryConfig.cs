/*
 * Reads application settings from the machine registry and writes optional event-log entries.
 * BuildMessage composes key paths, and TryReadRegistryValue reads them. A 32-bit view in a 64-bit
 * process goes through QueryRegistryValue and the Advapi32 imports, while every other case uses
 * Microsoft.Win32.RegistryKey. When a value is missing, the getters fall back to defaults: a
 * temp-folder or assembly-folder path, LCID 1, or an empty language code. WriteEventLogEntry
 * writes only when a setting can be read and the event source exists, and it reports each failure
 * as false.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal class RegistryConfig
{
	#region Constant
	/// <summary>
	/// Root handle passed to RegOpenKeyEx in QueryRegistryValue; the managed branch uses
	/// Registry.LocalMachine instead.
	/// </summary>
	internal static UIntPtr LocalMachineKey = new UIntPtr(0x80000002);
	#endregion

	#region RegistryInfo
	/// <summary>
	/// ORed into the access mask in QueryRegistryValue to pick the registry view; the managed
	/// branch of TryReadRegistryValue does not use it.
	/// </summary>
	internal enum RegistryViewFlags
	{
		WOW64_32Key = 0x00000200,
		WOW64_64Key = 0x00000100,
	}
	#endregion

	#region Constructor
	public RegistryConfig()
	{
	}
	#endregion

	#region Method
	internal static bool TryReadRegistryString(
		String swRegKeyName,
		String swValueName,
		out String pswValue,
		RegistryViewFlags view)
	{
		String swValue = string.Empty;
		bool bStatus = TryReadRegistryValue(swRegKeyName, swValueName, out swValue, Registry.LocalMachine, view);

		pswValue = swValue;

		return bStatus;
	}

	internal static bool TryReadRegistryValue(
		String swRegKeyName,
		String swValueName,
		out String pswValue,
		RegistryKey baseKey,
		RegistryViewFlags view)
	{
		bool bStatus = false;
		pswValue = string.Empty;

		// The native path is taken only for a 64-bit process (pointer size 8) reading LocalMachine
		// in the 32-bit view; every other combination, including WOW64_64Key, uses OpenSubKey in
		// the process's own view.
		if (System.IntPtr.Size == 8 && baseKey == Registry.LocalMachine && view == RegistryViewFlags.WOW64_32Key)
		{
			pswValue = ReadMachineRegistryString(swRegKeyName, swValueName);

			// The native reader returns null on any open or query failure, so a miss leaves
			// pswValue null rather than empty.
			if (pswValue != null)
			{
				bStatus = true;
			}
		}
		else
		{
			RegistryKey key = baseKey.OpenSubKey(swRegKeyName, false);

			if (key != null)
			{
				object oValue = key.GetValue(swValueName);

				if (oValue != null)
				{
					// Any value kind is turned into text, so a DWORD 5 comes back as "5".
					pswValue = oValue.ToString();
					bStatus = true;
				}
			}
		}

		return bStatus;
	}

	internal static UInt32 ReadRegistryUInt(
		String swRegKeyName,
		String swValueName,
		UInt32 currentValue,
		RegistryKey baseKey)
	{
		// currentValue is returned when the key or value is absent or the cast fails; a stored
		// "42" converts to 42.
		UInt32 dwValue = currentValue;

		RegistryKey key = baseKey.OpenSubKey(swRegKeyName, false);
		object oValue = (key == null ? null : key.GetValue(swValueName));

		if (oValue != null)
		{
			try
			{
				dwValue = Convert.ToUInt32(oValue, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (InvalidCastException)
			{
				dwValue = currentValue;
			}
		}

		return dwValue;
	}

	internal static string BuildMessage(String swRegRoot, String appName, String swRegLoc)
	{
		// For root "R", app "A" and location "L" this gives the implementation ID followed by
		// \R\A\L.
		string path = string.Format(
			System.Globalization.CultureInfo.InvariantCulture,
			@"{0}\{1}\{2}\{3}",
			CommonImplFile.g_swDEImplementationID,
			swRegRoot,
			appName,
			swRegLoc);

		return path;
	}

	internal static String GetDataDirectory(String swRegRoot, String appName)
	{
		String swRemoteHelp = string.Empty;

		// Because the 64-bit view is requested, this read always goes through the managed
		// RegistryKey branch.
		if (!TryReadRegistryString(BuildMessage(swRegRoot, appName, CommonImplFile.g_swRemoteHelpLocationID), CommonImplFile.g_swRemoteHelpLocationName,
			out swRemoteHelp, RegistryViewFlags.WOW64_64Key))
		{
			swRemoteHelp = Path.Combine(Path.GetTempPath(), CommonImplFile.g_swRemoteHelpLocation_Default);
		}

		return swRemoteHelp;
	}

	internal static uint ReadMachineUInt(String swRegRoot, String appName)
	{
		// Falls back to 1 when the key or value is missing.
		UInt32 tempLCID = ReadRegistryUInt(BuildMessage(swRegRoot, appName, CommonImplFile.g_swRemoteHelpLocationID),
			CommonImplFile.g_swDefaultLanguageLCIDName, 1, Registry.LocalMachine);

		return tempLCID;
	}

	internal static String GetInstallDirectory(String swRegRoot, String appName)
	{
		String swInstallPath = string.Empty;

		if (!TryReadRegistryString(BuildMessage(swRegRoot, appName, CommonImplFile.g_swRemoteHelpLocationID),
			CommonImplFile.g_swLocalInstallLocationName, out swInstallPath, RegistryViewFlags.WOW64_64Key))
		{
			// Removing the helper DLL's name from the executing assembly's path leaves its folder,
			// to which the default location name is appended.
			swInstallPath = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(
				CommonImplFile.g_swHelpHelperDllName, string.Empty), CommonImplFile.g_swRemoteHelpLocation_Default);
		}
		return swInstallPath;
	}

	internal static String GetTwoLetterLanguageCode(UInt32 LCID)
	{
		string TWOLetterISOLanguageName_result = string.Empty;

		try
		{
			// An LCID with no matching culture throws ArgumentException, which maps to an empty
			// string; 1033, for example, gives "en".
			TWOLetterISOLanguageName_result = System.Globalization.CultureInfo.GetCultureInfo((int)LCID).TwoLetterISOLanguageName;
		}
		catch (System.ArgumentException)
		{
			TWOLetterISOLanguageName_result = System.String.Empty;
		}

		return TWOLetterISOLanguageName_result;
	}

	internal static bool LogInformation(String sMessage)
	{
		return WriteEventLogEntry(sMessage, System.Diagnostics.EventLogEntryType.Information);
	}

	internal static bool WriteEventLogEntry(String sMessage, System.Diagnostics.EventLogEntryType type)
	{
		bool bStatus = false;

		String swValue = string.Empty;

		System.Diagnostics.EventLog objEventLog = null;

		// Logging depends only on whether this setting can be read, using the 32-bit view; its
		// content is not examined.
		if (TryReadRegistryString(CommonImplFile.g_swHelpSettingRoot, CommonImplFile.g_swEnableHelpEventLogName, out swValue, RegistryViewFlags.WOW64_32Key))
		{
			try
			{
				// If the source is not registered, nothing is written and the method returns
				// false.
				if (System.Diagnostics.EventLog.SourceExists(CommonImplFile.g_swEnableHelpEventLogSource))
				{
					objEventLog = new System.Diagnostics.EventLog();

					objEventLog.Source = CommonImplFile.STDAPI_LOG_SOURCE_LABEL;
					objEventLog.WriteEntry(sMessage, type);
					objEventLog.Dispose();

					bStatus = true;
				}
			}
			catch (System.Security.SecurityException)
			{
				bStatus = false;
			}
			catch (System.ArgumentException)
			{
				bStatus = false;
			}
			catch (InvalidOperationException)
			{
				bStatus = false;
			}
			catch (Win32Exception)
			{
				bStatus = false;
			}
			finally
			{
				if (objEventLog != null)
				{
					objEventLog.Dispose();
				}
			}
		}
		else
		{
			bStatus = false;
		}

		return bStatus;
	}

	internal static String ReadMachineRegistryString(String swRegKeyName, String swValueName)
	{
		return QueryRegistryValue(swRegKeyName, RegistryViewFlags.WOW64_32Key, swValueName);
	}

	internal static String QueryRegistryValue(
		String swRegKeyName,
		RegistryViewFlags view,
		String swValueName)
	{
		String swValue;
		int Result = 0;

		IntPtr hKey = IntPtr.Zero;

		try
		{
			// Access mask 1, ORed with the view flag, opens the key for query in the chosen view;
			// any nonzero status returns null.
			Result = NativeRegistry.RegOpenKeyEx(LocalMachineKey, swRegKeyName, 0,
				1 | (int)view, out hKey);

			if (Result != 0)
			{
				return null;
			}

			UInt32 lpType = 0;

			// The size is given as 1024 bytes, while the StringBuilder holds 1024 characters; a
			// value larger than the byte count makes the query fail, and null is returned.
			uint lpcbData = 1024;

			StringBuilder lpData = new StringBuilder(1024);

			Result = NativeRegistry.RegQueryValueEx(hKey, swValueName, 0, ref lpType, lpData, ref lpcbData);

			if (Result != 0)
			{
				return null;
			}

			swValue = lpData.ToString();
		}
		finally
		{
			// This runs on every path after a successful open, including the early null return
			// after a failed query, so the key is always closed.
			if (hKey != IntPtr.Zero)
			{
				Result = NativeRegistry.RegCloseKey(hKey);
			}
		}

		return swValue;
	}

	#endregion

	internal static class NativeRegistry
	{
		[DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
		internal static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint ulOptions,
			int sam, out IntPtr hkResult);

		[DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Unicode)]
		internal static extern int RegCloseKey(IntPtr hKey);

		[DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
		internal static extern int RegQueryValueEx(IntPtr hKey, string lpValueName,
			int lpReserved, ref UInt32 lpType, System.Text.StringBuilder lpData,
			ref UInt32 lpcbData);
	}
}
