/*
 * Declares the native SDK's entry points for P/Invoke, all Cdecl and all from one library name.
 * Strings go out as ANSI char pointers, and callbacks go out as function pointers made from the
 * delegates of GalveVel.Interop. Five callbacks are handed over in Ixmeren_Initialize; each of the
 * other nine has its own Register entry point.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalveVel.Interop
{
    /// <summary>
    /// The entry points of the native Ixmeren SDK. Every bool crosses as one byte.
    /// </summary>
    internal static class SdkNative
    {
        /// <summary>
        /// On .NET Core and later the runtime tries platform variations of this name while probing,
        /// such as adding the lib prefix or the .dll or .so extension.
        /// </summary>
        private const string Dll = "libixmeren";

        #region Start and stop

        /// <summary>
        /// The string crosses as a null-terminated ANSI copy, so characters outside the ANSI code
        /// page may be replaced on the way.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void Ixmeren_SetAppID(string appId);

        /// <summary>
        /// The delegates become function pointers the SDK may call later, and a marshaled pointer
        /// does not keep its delegate alive, so each must stay referenced from managed code for as
        /// long as the SDK may call it. configParams points to a ConfigParams in unmanaged memory.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Ixmeren_Initialize(
            FirstScanForDevicesDoneFunc firstScanDone,
            DeviceAttachedFunc deviceAttached,
            DeviceRemovedFunc deviceRemoved,
            ButtonInDataRawHidFunc buttonInDataRawHid,
            ButtonInDataTranslatedFunc buttonInDataTranslated,
            IntPtr configParams);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_Uninitialize();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void Ixmeren_PrintSDKLog(string log);

        #endregion
        #region Callbacks

        /// <summary>
        /// The same lifetime rule as for Ixmeren_Initialize holds: the delegate must stay
        /// referenced while the SDK may call it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterBusylightEvent(BusylightFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterPairingListCallback(PairingListFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterLogProgressCallBack(LogProgressFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterFirmwareProgressCallBack(RegisterFirmwareUpdateProgressFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterRemoteMmiCallback(RemoteMmiFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterBatteryStatusUpdateCallback(BatteryStatusFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterFocusChangeCallback(SoftPhoneFocusChangeFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterCameraReadyCallBack(CameraReadyFunc callback);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_RegisterCameraSmartTrackingOptCallBack(CameraSmartTrackingOptFunc callback);

        #endregion
        #region Devices

        /// <summary>
        /// arraySize goes by reference, so the native side can read the caller's value and write a
        /// new one back; deviceInfo is a raw buffer the caller supplies.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_GetAttachedIxmerenDevices(ref int arraySize, IntPtr deviceInfo);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Ixmeren_GetAttachedIxmerenDeviceNumber();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_FreeDeviceInfo(Ixmeren_DeviceInfo deviceInfo);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_FreePairingList(IntPtr pairingList);

        /// <summary>
        /// The StringBuilder crosses as a writable ANSI buffer that is copied back after the call;
        /// its capacity sets the buffer length, so size should not exceed it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void Ixmeren_GetVersion(StringBuilder version, int size);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetStdHidEventsFromIxmerenDevices([MarshalAs(UnmanagedType.I1)] bool hidEvents);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Ixmeren_IsStdHidEventsFromIxmerenDevicesEnabled();

        /// <summary>
        /// Each lamp entry point takes a device id, as Device passes its DeviceId, plus a one-byte
        /// flag.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetMute(ushort deviceId, [MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetRing(ushort deviceId, [MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetHold(ushort deviceId, [MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetOffHook(ushort deviceId, [MarshalAs(UnmanagedType.I1)] bool on);

        #endregion
        #region Ixmeren Connecter

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Ixmeren_ConnectToIxmerenConnecter(string guid, string softphoneName);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_DisconnectFromIxmerenConnecter();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Ixmeren_SetSoftphoneReady([MarshalAs(UnmanagedType.I1)] bool isReady);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Ixmeren_IsSoftphoneInFocus();

        #endregion
    }
}
