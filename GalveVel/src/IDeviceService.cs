/*
 * The contract callers use: fourteen events, one for each callback delegate in GalveVel.Interop,
 * plus members to list and count devices, read the SDK version, switch standard HID events and
 * stop the SDK.
 */
using System;
using System.Collections.ObjectModel;

namespace GalveVel
{
    /// <summary>
    /// The started SDK: its callbacks as events, the attached devices and the SDK's settings.
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// The only event with plain EventArgs, as FirstScanForDevicesDoneFunc passes no values.
        /// </summary>
        event EventHandler<EventArgs> FirstScanDone;
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
        event EventHandler<RawButtonInputEventArgs> RawButtonInput;
        event EventHandler<BluetoothPairingListEventArgs> BluetoothPairingList;
        event EventHandler<LoggingEventArgs> LoggingInput;
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressInput;
        event EventHandler<RemoteMmiEventArgs> RemoteMmiInput;
        event EventHandler<BatteryStatusUpdateEventArgs> BatteryStatusUpdateInput;
        event EventHandler<BusylightEventArgs> BusylightUpdateInput;
        event EventHandler<SoftPhoneFocusChangeEventArgs> SoftPhoneFocusChangeInput;
        event EventHandler<CameraReadyEventArgs> CameraReadyInput;
        event EventHandler<CameraSmartTrackingEventArgs> CameraSmartTrackingEventInput;

        void Uninitialize();

        bool IsStdHIDEventsFromIxmerenDevicesEnabled { get; }

        void SetStdHIDEventsFromIxmerenDevices(bool hidEvents);

        /// <summary>
        /// The collection is read-only, so callers cannot add or remove devices through it.
        /// </summary>
        ReadOnlyCollection<IDevice> GetAllAvailableDevices();

        string SdkVersion { get; }

        int GetAttachedIxmerenDeviceNumber();
    }
}
