/*
 * Declares the managed copies of the native agent structures and the cdecl callback delegates that
 * native code calls across the P/Invoke boundary. The structs use the default sequential layout,
 * so each field order must match its native declaration: moving or inserting a field shifts every
 * later offset. String fields marshal as null-terminated ANSI pointers. IntPtr fields are raw
 * native memory that must be read through Marshal methods. AgentConfiguration gathers the callback
 * delegates into one struct passed to the native side, with a DeviceCallbacks block nested inside
 * it.
 */
namespace AgentWrapper.AgentStructs
{
    using System;
    using System.Security;
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;

    using Utilities;

    /// <summary>
    /// Delegate fields marshal as native function pointers. Each delegate object must stay
    /// referenced for as long as native code may call it, or the garbage collector can reclaim it.
    /// </summary>
    public struct AgentConfiguration
    {
        public AgentSendConfirmationCbk sendConfirmationCbk;
        public AgentMessageReceivedCbk messageReceivedCbk;
        /// <summary>
        /// Embedded by value, so its fields sit inline inside this struct's native layout.
        /// </summary>
        public Callbacks.DeviceCallbacks deviceCbks;
        public OnStateChangedCbk onStateChangedCbk;
        public FileUploadCbk fileUploadedCbk;
        public ExecuteConnectionStatus executeConnectionStatusCbk;
        public ReportedStateCbk reportedStateCbk;
    }

    /// <summary>
    /// The body lives in unmanaged memory, so reading it means copying size bytes starting at
    /// payload, for example with Marshal.Copy.
    /// </summary>
    public struct AgentMessage
    {
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible")]
        public IntPtr payload;                      //Object encoded in Bytes
        public UInt32 size;                         //size of the payload struct
        public AgentMessageId id;                   //Content-Type of the message
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible")]        
        public IntPtr properties;                   //Used to generate a string to send to the IoT Hub
    }

    public struct AgentMessageId
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string Id;
    }

    public struct AgentMessagePropertyNode
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string property;
        [MarshalAs(UnmanagedType.LPStr)]
        public string value;
        /// <summary>
        /// This is a raw pointer to the following node, so walking the list means marshalling one
        /// node per pointer with Marshal.PtrToStructure.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible")]
        public IntPtr next;                      //next item in the linked list          
    }

    public struct ProxyConfiguration
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string host_address;
        public int port;
        [MarshalAs(UnmanagedType.LPStr)]
        public string username;
        [MarshalAs(UnmanagedType.LPStr)]
        public string password;
    }

    public struct BootstrapPSKServiceCredentials
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string bootstrapServiceURL;
        [MarshalAs(UnmanagedType.LPStr)]
        public string deviceEndpointId;
        [MarshalAs(UnmanagedType.LPStr)]
        public string bootstrapKey;
    }

    public struct BootstrapCertServiceCredentials
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string bootstrapServiceURL;
        [MarshalAs(UnmanagedType.LPStr)]
        public string deviceEndpointId;
        /// <summary>
        /// Marshalled as a function pointer that native code calls to get certificate material
        /// through GetCertificateCallback.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public GetCertificateCallback getCertCbk;
    }

    public struct DeviceInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.LPStr)]
        public string modelNumber;
        [MarshalAs(UnmanagedType.LPStr)]
        public string serialNumber;
        [MarshalAs(UnmanagedType.LPStr)]
        public string firmwareVersion;
        [MarshalAs(UnmanagedType.LPStr)]
        public string hardwareVersion;
        [MarshalAs(UnmanagedType.LPStr)]
        public string softwareVersion;
        /// <summary>
        /// Enum fields marshal as their underlying int value, so NetworkBearer's explicit numbers
        /// from 0 to 13 are what native code sees.
        /// </summary>
        public NetworkBearer networkBearer;
        [MarshalAs(UnmanagedType.LPStr)]
        public string APN;
        [MarshalAs(UnmanagedType.LPStr)]
        public string IMSI;
        /// <summary>
        /// Nested by value, so its two string pointers are laid out inline here.
        /// </summary>
        public DeviceTimeZone timeZone;
    }

    public struct DeviceTimeZone
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string countryCode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string zoneName;
    }

    public struct Connectivity
    {
        /// <summary>
        /// Stored as one unsigned byte on the native side, so rssi can only hold 0 to 255.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte rssi;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnStateChangedCbk(IotHubAgentState pstate);

    /// <summary>
    /// Receives the message id by value, which is a struct holding a single string pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AgentSendConfirmationCbk(AgentMessageId pMessageId, IotHubAgentError pErr);

    /// <summary>
    /// With [In] ref, native passes a pointer to its message, which is copied into managed form.
    /// Changes the handler makes are not copied back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError AgentMessageReceivedCbk([In] ref AgentMessage pMessage);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FileUploadCbk([In, MarshalAs(UnmanagedType.LPStr)] string pRemoteName, IotHubAgentError pErr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ExecuteConnectionStatus(IotHubAgentConnectionState status, IotHubAgentConnectionReason reason);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReportedStateCbk(int status_code);

    public struct UploadFileContext
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string filename;
        public UInt32 blockTotal;
        public UInt32 blockSize;
        public UInt32 uploadedBlock;
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible")]
        public IntPtr previousPtr;
        public IotHubAgentError lastResult;
    }

    public struct CertificateConfiguration
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string certificate;
        [MarshalAs(UnmanagedType.LPStr)]
        public string key;
        [MarshalAs(UnmanagedType.LPStr)]
        public string trusted;
        /// <summary>
        /// Forces the enum into a 4-byte unsigned native field.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public IotHubAgentCertType certificateType;
    }

    /// <summary>
    /// A ref parameter without [In] marshals both ways, so fields the handler sets in conf, such as
    /// the certificate and key strings, are copied back to the native structure when it returns.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IotHubAgentError GetCertificateCallback(ref CertificateConfiguration conf);
}
