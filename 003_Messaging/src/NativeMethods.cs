/*
 * Declares the native MQMgmtGetInfo call from mqrt.dll, with the constants and structures needed
 * to read one queue management property. A caller builds MQMGMTPROPS with a property id, passes it
 * by ref to MQMgmtGetInfo, then reads the result with GetInt32Value or GetUint32Value. Building
 * the struct allocates three unmanaged buffers: the id, a value slot and a status word. Dispose
 * must follow to free them.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable InconsistentNaming
namespace ValreNex.Messaging
{
    internal static class NativeMethods
    {
        // Property Identifier constants
        public const int PROPID_MGMT_QUEUE_BYTES_IN_QUEUE = 8;
        public const int PROPID_MGMT_QUEUE_MESSAGE_COUNT = 7;

        // MSMQ status codes.
        public const int MQ_OK = 0;
        public const int MQ_INFORMATION_UNSUPPORTED_PROPERTY = unchecked((int) 0x400E0004);

        // MSMQ error codes.
        public const int MQ_ERROR = unchecked((int) 0xC00E0001);
        public const int MQ_ERROR_ACCESS_DENIED = unchecked((int) 0xC00E0025);
        public const int MQ_ERROR_ILLEGAL_FORMATNAME = unchecked((int) 0xC00E001E);
        public const int MQ_ERROR_ILLEGAL_PROPERTY_VT = unchecked((int) 0xC00E0019);
        public const int MQ_ERROR_QUEUE_NOT_ACTIVE = unchecked((int) 0xC00E0004);
        public const int MQ_ERROR_SERVICE_NOT_AVAILABLE = unchecked((int) 0xC00E000B);

        // Type constants
        public const byte VT_NULL = 1;
        public const byte VT_UI4 = 19;

        //   Declare the MQMgmtGetInfo API from MQRT library
        [DllImport("mqrt.dll", EntryPoint = "MQMgmtGetInfo")]
        internal static extern int MQMgmtGetInfo(
            [MarshalAs(UnmanagedType.BStr)] string computerName,
            [MarshalAs(UnmanagedType.BStr)] string objectName,
            ref MQMGMTPROPS mgmtProps);

        // MQMGMTPROPS structure defined according to MSMQ specification
        internal struct MQMGMTPROPS : IDisposable
        {
            /// <summary>
            /// Set to 1 because the constructor fills exactly one property id and one value slot.
            /// </summary>
            public uint cProp;
            [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
            public IntPtr aPropID;
            [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
            public IntPtr aPropVar;
            [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
            public IntPtr status;

            public MQMGMTPROPS(int propertyId)
            {
                cProp = 1;
                // Four bytes hold the single 32-bit property id written on the next line.
                aPropID = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(aPropID, propertyId);
                // The value slot is sized to MQPROPVariant and starts with vt set to VT_NULL. The
                // getters treat any type other than VT_UI4 as no value.
                aPropVar = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (MQPROPVariant)));
                Marshal.StructureToPtr(
                    new MQPROPVariant { vt = VT_NULL},
                    aPropVar,
                    false);
                // A four-byte status word, preset to MQ_OK.
                status = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(status, MQ_OK);
            }

            public int GetInt32Value()
            {
                MQPROPVariant val = (MQPROPVariant) Marshal.PtrToStructure(aPropVar, typeof (MQPROPVariant));
                // A missing or non-VT_UI4 value yields 0, so a caller cannot tell it from a real
                // zero.
                if (val.vt != VT_UI4)
                    return 0;

                // Convert.ToInt32 throws OverflowException when ulVal exceeds int.MaxValue;
                // GetUint32Value returns the raw value instead.
                return Convert.ToInt32(val.ulVal);
            }

            public uint GetUint32Value()
            {
                MQPROPVariant val = (MQPROPVariant) Marshal.PtrToStructure(aPropVar, typeof (MQPROPVariant));
                if (val.vt != VT_UI4)
                    return 0;

                return val.ulVal;
            }

            /// <summary>
            /// Frees all three buffers. Call it on one copy only, since copies of this struct hold
            /// the same pointers.
            /// </summary>
            public void Dispose()
            {
                Marshal.FreeHGlobal(aPropID);
                Marshal.FreeHGlobal(aPropVar);
                Marshal.FreeHGlobal(status);
            }
        }

        // MQPROPVariant structure defined in "mq.h" header file
        // Since we only handle 32-bit integer type here, other fields of the union are skipped.
        internal struct MQPROPVariant
        {
            /// <summary>
            /// The byte, byte, short and int fields take 1 + 1 + 2 + 4 bytes, which places ulVal at
            /// offset 8.
            /// </summary>
            public byte vt;
            public byte spacer;
            public short spacer2;
            public int spacer3;
            public uint ulVal;
            public int spacer4;
        }
    }
}
// ReSharper restore InconsistentNaming
