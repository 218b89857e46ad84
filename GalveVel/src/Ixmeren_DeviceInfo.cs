/*
 * Describes one device as a field-by-field record passed between managed and native code by
 * interop marshaling, so field order and sizes set its native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace GalveVel
{
    internal struct Ixmeren_DeviceInfo
    {
        public UInt16 DeviceId;
        public UInt16 ProductId;
        public UInt16 VendorId;

        /// <summary>
        /// These are raw native addresses, not managed values.
        /// </summary>
        public IntPtr DeviceName;
        public IntPtr UsbDevicePath;
        public IntPtr ParentInstanceId;
        public ErrorStatusDef ErrorStatus;

        /// <summary>
        /// I1 marshals the bool as one byte instead of the default four bytes, keeping later
        /// offsets matched to the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool IsDongleDevice;
        public IntPtr DongleName;
        public IntPtr VariantType;
        public IntPtr SerialNumber;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsInFirmwareUpdateMode;
        public DeviceConnectionType DeviceConnectionType;

        public UInt32 ConnectionId;
        public UInt16 ParentDeviceId;
    };
}
