/*
 * Delegates for the native SDK's callbacks, marked Cdecl so the function pointers handed to the
 * SDK use the C calling convention. Every bool parameter carries MarshalAs I1 to cross as one
 * byte, and enum parameters cross as 32-bit ints.
 */
using System;
using System.Runtime.InteropServices;

namespace GalveVel.Interop
{
    /// <summary>
    /// The callbacks the SDK calls, with the signatures of the handlers in DeviceService.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FirstScanForDevicesDoneFunc();

    /// <summary>
    /// Ixmeren_DeviceInfo arrives by value; SdkNative offers Ixmeren_FreeDeviceInfo for the same
    /// struct type.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceAttachedFunc(Ixmeren_DeviceInfo deviceInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceRemovedFunc(ushort deviceId);

    /// <summary>
    /// Without I1 the marshaler would read each bool as a 4-byte Win32 BOOL and take in three bytes
    /// the native side does not set.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ButtonInDataRawHidFunc(ushort deviceId, ushort usagePage, ushort usage, [MarshalAs(UnmanagedType.I1)] bool buttonInData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ButtonInDataTranslatedFunc(ushort deviceId, HidInputDef buttonId, [MarshalAs(UnmanagedType.I1)] bool buttonInData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void BusylightFunc(ushort deviceId, UsbBusylight status);

    /// <summary>
    /// The handler must read this pointer itself as an IxmerenPairingList, whose entries follow in
    /// a row; SdkNative has Ixmeren_FreePairingList for it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PairingListFunc(ushort deviceId, IntPtr pairingList);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LogProgressFunc(ushort deviceId, LogEventTypeDef type, [MarshalAs(UnmanagedType.I1)] bool success);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RegisterFirmwareUpdateProgressFunc(ushort deviceId, FirmwareEventTypeDef type, FirmwareEventStatusDef status, ushort percentage);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RemoteMmiFunc(ushort deviceId, RemoteMmiType type, RemoteMmiInput action);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void BatteryStatusFunc(ushort deviceId, int levelInPercent, [MarshalAs(UnmanagedType.I1)] bool charging, [MarshalAs(UnmanagedType.I1)] bool batteryLow);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SoftPhoneFocusChangeFunc([MarshalAs(UnmanagedType.I1)] bool inFocus);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void CameraReadyFunc(ushort deviceId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void CameraSmartTrackingOptFunc(ushort deviceId, CameraSmartTrackingOpt option);
}
