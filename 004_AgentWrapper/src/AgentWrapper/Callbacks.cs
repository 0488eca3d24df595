namespace AgentWrapper.Callbacks
{
    using System;
    using System.Security;    
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;

    using Utilities;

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

    public delegate void LogReceived(LoggerLevelEnum lvl, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, Int32 line, [In, MarshalAs(UnmanagedType.LPStr)] string logString);

    public delegate IotHubAgentError ExecuteRebootCbk();

    public delegate IotHubAgentError ExecuteSetTimeCbk(ref AgentWrapper.AgentStructs.Time p_newTime);

    public delegate IotHubAgentError ExecuteGetConnectivityCbk(ref AgentWrapper.AgentStructs.Connectivity pConnectivity);

    public delegate IotHubAgentError ExecuteFirmwareUpdateCheck([MarshalAs(UnmanagedType.LPStr)] string pFwVersion);

    public delegate IotHubAgentError ExecuteFirmwareUpdateDownload([MarshalAs(UnmanagedType.LPStr)] string pFwUrl);

    public delegate IotHubAgentError ExecuteFirmwareUpdateInstall();
 }
