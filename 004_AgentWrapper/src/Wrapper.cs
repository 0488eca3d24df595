/*
 * Loads the native iothubAgent library the first time the class is touched and binds each exported
 * agent function to a public static delegate field, so callers reach the agent only through those
 * fields. The static constructor chooses a Linux or Windows loader, builds the library path from
 * the assembly folder and process bitness, loads the library, then resolves every export by name
 * through LoadFunction. A missing file, a failed load or any missing export throws from the static
 * constructor, which the runtime surfaces as a TypeInitializationException, and the class stays
 * unusable for the rest of the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using AgentWrapper.AgentStructs;
using AgentWrapper.Callbacks;

namespace AgentWrapper
{
    public static class Wrapper
    {
        #region Delegate declarations

        /// <summary>
        /// Every delegate type here declares the cdecl calling convention, meaning the caller
        /// cleans the stack; a mismatch with how the native function is built corrupts the stack on
        /// each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AgentLoggerCallbackType(Callbacks.LogReceived pLogEventCbk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AgentSetLoggerLevelType(LoggerLevelEnum level);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetDeviceInfoType(ref DeviceInfo pDeviceInfo);

        /// <summary>
        /// The version comes back as a raw native pointer, not a string, so the caller must convert
        /// it, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr AgentGetVersionType();

        /// <summary>
        /// The remote name is marshaled as a null-terminated ANSI string; the blob array carries no
        /// length on the native side, so its size travels separately in pBlobSize.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError UploadFileType([In][MarshalAs(UnmanagedType.LPStr)] string pRemoteName, Byte[] pBlob, UInt32 pBlobSize);

        /// <summary>
        /// A delegate passed to native code is only kept alive by the garbage collector while
        /// managed code still references it, so any callback handed to these setters must be held
        /// by the caller for as long as the library may invoke it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetBlobUploadedCbkType(FileUploadCbk pFileUploadCbk);

        /// <summary>
        /// The resulting connection string is returned through a ref IntPtr that the caller turns
        /// into text; the credentials struct is passed by reference.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentBootstrapCertType(ref BootstrapCertServiceCredentials pCredentials, ref IntPtr pConnectionString);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentBootstrapPSKType(ref BootstrapPSKServiceCredentials pCredentials, ref IntPtr pConnectionString);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetOnChangedCbkType(OnStateChangedCbk pOnStateChangedCbk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentInitType();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentStartType([In][MarshalAs(UnmanagedType.LPStr)] string pConnectionString);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentStopType();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentShutdownType();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentState AgentGetStateType();

        /// <summary>
        /// Like the version call, the state name comes back as a native pointer the caller must
        /// convert.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr AgentGetStateNameType(IotHubAgentState pState);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetConnectionStatusCbkType(ExecuteConnectionStatus pExecuteConnectionStatus);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetRebootCbkType(ExecuteRebootCbk pExecuteRebootCbk);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IotHubAgentError SetSetTimeCbkType(ExecuteSetTimeCbk pExecuteSetTimeCbk, String timeServiceURL);
		
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetGetConnectivityCbkType(ExecuteGetConnectivityCbk pExecuteGetConnectivityCbk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetReportedStateCbkType(ReportedStateCbk pReportedStateCbk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetFirmwareUpdateCbksType(ExecuteFirmwareUpdateCheck pExecuteFirmwareUpdateCheck, ExecuteFirmwareUpdateDownload pExecuteFirmwareUpdateDownload, ExecuteFirmwareUpdateInstall pExecuteFirmwareUpdateInstall);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetSendConfirmationCbkType(AgentSendConfirmationCbk pAgentSendConfirmationCbk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError SetMessageReceivedCbkType(AgentMessageReceivedCbk pAgentMessageReceivedCbk);

        /// <summary>
        /// The data callback is marshaled explicitly as a function pointer, and firmwareContext is
        /// passed as an untyped pointer alongside it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError UploadMultipleBlocksToBlobAsyncType([MarshalAs(UnmanagedType.LPStr)] string pRemoteName, [MarshalAs(UnmanagedType.FunctionPtr)] GetDataCallback getDatas, IntPtr firmwareContext);

        /// <summary>
        /// Invoked from native code with a result code, a data pointer, a size carried as a
        /// pointer-sized value and the context pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetDataCallback(IotHubAgentError result, IntPtr datas, IntPtr size, IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentSendMessageType(ref AgentMessage pMessage);

        /// <summary>
        /// pIsFinalMessage is marshaled as a one-byte boolean (I1) rather than the default
        /// four-byte Win32 BOOL, so the native side reads a single byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentSendMessageFragmentType(ref AgentMessage pMessage, UInt32 pFragmentNumber, [MarshalAs(UnmanagedType.I1)] Boolean pIsFinalMessage);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IotHubAgentError AgentSetProxyType(ref ProxyConfiguration proxyConfiguration);

        #endregion

        #region Delegate instances

        // Logging
        public static AgentLoggerCallbackType AgentLoggerCallback;
        /// <summary>
        /// Each delegate field below is assigned once by the static constructor from the export
        /// named there, and stays null only if that constructor fails.
        /// </summary>
        public static AgentSetLoggerLevelType AgentSetLoggerLevel;

        // Setup Agent
        public static SetDeviceInfoType SetDeviceInfo;
        public static AgentGetVersionType AgentGetVersion;
        public static UploadFileType UploadFile;
        public static UploadMultipleBlocksToBlobAsyncType UploadMultipleBlocksToBlobAsync;
        public static SetBlobUploadedCbkType SetBlobUploadedCbk;
        public static AgentBootstrapCertType AgentBootstrapCert;
        public static AgentBootstrapPSKType AgentBootstrapPSK;
        public static SetOnChangedCbkType SetOnStateChangedCbk;

        // Interact with Agent
        public static AgentInitType AgentInit;
        public static AgentStartType AgentStart;
        public static AgentStopType AgentStop;
        public static AgentShutdownType AgentShutdown;

        public static AgentGetStateType AgentGetState;
        public static AgentGetStateNameType AgentGetStateName;

        public static SetConnectionStatusCbkType SetConnectionStatusCbk;
        public static SetRebootCbkType SetRebootCbk;
        public static SetSetTimeCbkType SetSetTimeCbk;
        public static SetGetConnectivityCbkType SetGetConnectivityCbk;
        public static SetReportedStateCbkType SetReportedStateCbk;
        public static SetFirmwareUpdateCbksType SetFirmwareUpdateCbks;
        public static SetSendConfirmationCbkType SetSendConfirmationCbk;
        public static SetMessageReceivedCbkType SetMessageReceivedCbk;

        public static AgentSendMessageType AgentSendMessage;
        public static AgentSendMessageFragmentType AgentSendMessageFragment;

        public static AgentSetProxyType AgentSetProxy;
        #endregion

        #region Private fields

        /// <summary>
        /// Chosen by OS platform in the static constructor and reused by LoadFunction for every
        /// export lookup.
        /// </summary>
        private static readonly IDllLoadUtils DllLoadUtils;
        /// <summary>
        /// Library handle that LoadFunction needs, so the library must be loaded before any
        /// delegate is bound, which the constructor's order guarantees.
        /// </summary>
        private static readonly IntPtr DllHandle;

        #endregion

        static Wrapper()
        {
            // Only PlatformID.Unix selects the Linux loader; Win32NT and every other platform
            // value get the Windows loader.
            DllLoadUtils = Environment.OSVersion.Platform == PlatformID.Unix ? (IDllLoadUtils)new DllLoadUtilsLinux() : new DllLoadUtilsWindows();

            var libraryName = GetLibraryName();
            // Checking for the file first yields a FileNotFoundException that names the path,
            // instead of a loader-specific failure.
            if (!File.Exists(libraryName))
            {
                Trace.WriteLine($"File {libraryName} not found");
                throw new FileNotFoundException($"File {libraryName} not found", libraryName);
            }

            // Loader exceptions are logged through Trace and rethrown wrapped with the library
            // path.
            try
            {
                DllHandle = DllLoadUtils.LoadLibrary(libraryName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new Exception($"Error while loading library \n{libraryName}\n. Check the file is present and not corrupt.", ex);
            }

            // A loader can signal failure by returning IntPtr.Zero without throwing, so that case
            // gets its own exception.
            if (DllHandle == IntPtr.Zero)
            {
                throw new Exception($"Could not load library \"{libraryName}\". Check the file is present and not corrupt.");
            }

            // Logging 
            AgentLoggerCallback = (AgentLoggerCallbackType)LoadFunction<AgentLoggerCallbackType>("_iothubAgent_logger_setLogEventCallBack");
            // Each export is looked up by its exact name as written; if the library lacks any
            // single one, LoadFunction throws and the whole constructor fails.
            AgentSetLoggerLevel = (AgentSetLoggerLevelType)LoadFunction<AgentSetLoggerLevelType>("iothubAgent_setLoggerLevel");

            // Setup Agent
            AgentInit = (AgentInitType)LoadFunction<AgentInitType>("iothubAgent_init");
            AgentBootstrapCert = (AgentBootstrapCertType)LoadFunction<AgentBootstrapCertType>("iothubAgent_bootstrap_cert");
            AgentBootstrapPSK = (AgentBootstrapPSKType)LoadFunction<AgentBootstrapPSKType>("iothubAgent_bootstrap_psk");

            // Interact with Agent
            AgentStart = (AgentStartType)LoadFunction<AgentStartType>("iothubAgent_start");
            AgentSendMessage = (AgentSendMessageType)LoadFunction<AgentSendMessageType>("iothubAgent_sendMessage");
            AgentSendMessageFragment = (AgentSendMessageFragmentType)LoadFunction<AgentSendMessageFragmentType>("iothubAgent_sendMessageFragment");
            AgentStop = (AgentStopType)LoadFunction<AgentStopType>("iothubAgent_stop");
            AgentShutdown = (AgentShutdownType)LoadFunction<AgentShutdownType>("iothubAgent_shutdown");
            AgentGetState = (AgentGetStateType)LoadFunction<AgentGetStateType>("iothubAgent_getState");
            AgentGetStateName = (AgentGetStateNameType)LoadFunction<AgentGetStateNameType>("iothubAgent_getStateName");
            AgentGetVersion = (AgentGetVersionType)LoadFunction<AgentGetVersionType>("iothubAgent_getVersion");
            AgentSetProxy = (AgentSetProxyType)LoadFunction<AgentSetProxyType>("iothubAgent_setProxy");

            // Both blob upload entry points are bound here; their callbacks are registered
            // separately through SetBlobUploadedCbk or per call through GetDataCallback.
            UploadFile = (UploadFileType)LoadFunction<UploadFileType>("iothubAgent_uploadBlob");
            UploadMultipleBlocksToBlobAsync = (UploadMultipleBlocksToBlobAsyncType)LoadFunction<UploadMultipleBlocksToBlobAsyncType>("iothubAgent_uploadMultipleBlocksToBlobAsync");

            SetDeviceInfo = (SetDeviceInfoType)LoadFunction<SetDeviceInfoType>("iothubAgent_setDeviceInfo");
            
            // Each callback setter export is bound under the setter name it is given here; none of
            // the callbacks are registered during construction.
            SetOnStateChangedCbk = (SetOnChangedCbkType)LoadFunction<SetOnChangedCbkType>("iothubAgent_setOnStateChangedCbk");
            SetConnectionStatusCbk = (SetConnectionStatusCbkType)LoadFunction<SetConnectionStatusCbkType>("iothubAgent_setConnectionStatusCbk");
            SetRebootCbk = (SetRebootCbkType)LoadFunction<SetRebootCbkType>("iothubAgent_setRebootCbk");
            SetSetTimeCbk = (SetSetTimeCbkType)LoadFunction<SetSetTimeCbkType>("iothubAgent_setSetTimeCbk");
            SetGetConnectivityCbk = (SetGetConnectivityCbkType)LoadFunction<SetGetConnectivityCbkType>("iothubAgent_setGetConnectivityCbk");
            SetReportedStateCbk = (SetReportedStateCbkType)LoadFunction<SetReportedStateCbkType>("iothubAgent_setReportedStateCbk");
            SetFirmwareUpdateCbks = (SetFirmwareUpdateCbksType)LoadFunction<SetFirmwareUpdateCbksType>("iothubAgent_setFirmwareUpdateCbks");
            SetSendConfirmationCbk = (SetSendConfirmationCbkType)LoadFunction<SetSendConfirmationCbkType>("iothubAgent_setSendConfirmationCbk");
            SetMessageReceivedCbk = (SetMessageReceivedCbkType)LoadFunction<SetMessageReceivedCbkType>("iothubAgent_setMessageReceivedCbk");

            SetBlobUploadedCbk = (SetBlobUploadedCbkType)LoadFunction<SetBlobUploadedCbkType>("iothubAgent_setBlobUploadedCbk");
        }

        /// <summary>
        /// Builds the path from the assembly folder, a lib subfolder and the process bitness; for
        /// example, a 64-bit process with the assembly in C:\app\bin yields
        /// C:\app\bin\lib\x64\iothubAgent.dll, and the same .dll name is used on Linux.
        /// </summary>
        private static string GetLibraryName()
        {
            // CodeBase is a URI, so it goes through Uri.LocalPath to get a file path;
            // GetDirectoryName returns null for a root path, and the empty-string fallback then
            // makes the result relative to the current directory.
            var directory = Path.GetDirectoryName(new Uri(typeof(Wrapper).Assembly.CodeBase).LocalPath);
            if (directory == null)
                directory = string.Empty;
            // Process bitness decides the folder, so a 32-bit process on a 64-bit OS still loads
            // the x86 build.
            var arch = Environment.Is64BitProcess ? "x64" : "x86";

            return Path.Combine(directory, "lib", arch, "iothubAgent.dll");
        }

        /// <summary>
        /// Resolves one export and wraps it in a delegate of type T; the return type is Delegate,
        /// so callers cast it back to T, and because T is unconstrained a non-delegate type fails
        /// only at runtime.
        /// </summary>
        private static Delegate LoadFunction<T>(String funcName)
        {
            IntPtr dllAddress;

            try
            {
                // Loader exceptions during lookup are logged and rethrown with the function name.
                dllAddress = DllLoadUtils.GetProcAddress(DllHandle, funcName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new Exception($"Error while loading function \"{funcName}\n.", ex);
            }

            // A missing export comes back as IntPtr.Zero rather than an exception.
            if (dllAddress == IntPtr.Zero)
            {
                throw new Exception($"Could not load the function \"{funcName}\".");
            }

            // The resulting delegate calls straight into native code, using the calling convention
            // declared on T.
            return Marshal.GetDelegateForFunctionPointer(dllAddress, typeof(T));
        }
    }
}
