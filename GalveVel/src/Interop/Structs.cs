using System;
using System.Runtime.InteropServices;

namespace GalveVel.Interop
{
    /// <summary>
    /// The configuration handed to Ixmeren_Initialize; both fields point to unmanaged memory.
    /// </summary>
    internal struct ConfigParams
    {
        public IntPtr CloudConfigParams;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ConfigParamsCloud
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool BlockAllNetworkAccess;
        public string BaseUrlCapabilities;
        public string BaseUrlFw;
        public string Proxy;
    }

    /// <summary>
    /// A device's pairing list; PairedDeviceInfo points to PairedDeviceCount entries in a row.
    /// </summary>
    internal struct IxmerenPairingList
    {
        public int PairedDeviceCount;
        public PairingListSearchStatus SearchStatus;
        public IntPtr PairedDeviceInfo;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct IxmerenPairedDevice
    {
        public string DeviceName;
        public string DeviceBTAddr;
        [MarshalAs(UnmanagedType.I1)]
        public bool IsConnected;
    }
}
