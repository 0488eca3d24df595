/*
 * Defines the device-management callback table embedded in AgentConfiguration, and the cdecl
 * delegate types that native code calls for reboot, time setting, connectivity queries, firmware
 * update steps and log output.
 */
namespace AgentWrapper.Callbacks
{
    using System;
    using System.Security;    
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;

    using Utilities;

    /// <summary>
    /// Sequential layout means the field order must match the native callback table, and
    /// timeServiceURL marshals as an ANSI string pointer placed ahead of the function pointers.
    /// </summary>
    public struct DeviceCallbacks
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string timeServiceURL;
        public ExecuteRebootCbk executeRebootCbk;
        public ExecuteSetTimeCbk executeSetTime;
        public ExecuteGetConnectivityCbk executeGetConnectivity;
        public ExecuteFirmwareUpdateCheck executeFirmwareUpdateCheck;
        public ExecuteFirmwareUpdateDownload executeFirmwareUpdateDownload;
        public ExecuteFirmwareUpdateInstall executeFirmwareUpdateInstall;
    }

    /// <summary>
    /// The native file name and message pointers are converted to managed strings before the
    /// handler runs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogReceived(LoggerLevelEnum lvl, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, Int32 line, [In, MarshalAs(UnmanagedType.LPStr)] string logString);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteRebootCbk();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteSetTimeCbk(ref AgentWrapper.AgentStructs.Time p_newTime);

    /// <summary>
    /// ref lets the handler write into the caller's Connectivity, so the rssi it sets is visible to
    /// native code after return.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteGetConnectivityCbk(ref AgentWrapper.AgentStructs.Connectivity pConnectivity);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteFirmwareUpdateCheck([MarshalAs(UnmanagedType.LPStr)] string pFwVersion);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteFirmwareUpdateDownload([MarshalAs(UnmanagedType.LPStr)] string pFwUrl);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError ExecuteFirmwareUpdateInstall();
 }
