/*
 * Event argument classes whose properties mirror the parameters of the native callback delegates,
 * e.g. TranslatedButtonInputEventArgs carries DeviceId, ButtonId and Value as
 * ButtonInDataTranslatedFunc passes them. Every property has a public setter, so any code can fill
 * or change them. Most carry a DeviceId that ties the event to an IDevice received earlier through
 * DeviceAdded.
 */
using System;
using System.Collections.Generic;

namespace GalveVel
{
    /// <summary>
    /// The arguments of the DeviceService events, one class per SDK callback.
    /// </summary>
    public class DeviceAddedEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the id remains, so a handler finds the removed device by matching it against the
        /// DeviceId of devices it got earlier.
        /// </summary>
        public ushort DeviceId { get; set; }
    }

    public class RawButtonInputEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        /// <summary>
        /// UsagePage and Usage are the raw pair as ButtonInDataRawHidFunc passes them, with no
        /// translation into HidInputDef.
        /// </summary>
        public ushort UsagePage { get; set; }
        public ushort Usage { get; set; }
        public bool Value { get; set; }
    }

    public class TranslatedButtonInputEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public HidInputDef ButtonId { get; set; }
        public bool Value { get; set; }
    }

    public class BluetoothPairingListEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        /// <summary>
        /// PairingListFunc passes a raw pointer, while handlers get this list of IBluetoothDevice,
        /// which exposes only getters.
        /// </summary>
        public IList<IBluetoothDevice> AvailableDevices { get; set; }
        public PairingListSearchStatus SearchStatus { get; set; }
    }

    public class LoggingEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public LogEventTypeDef LogType { get; set; }
        public bool Success { get; set; }
    }

    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public FirmwareEventTypeDef Type { get; set; }
        public FirmwareEventStatusDef Status { get; set; }
        /// <summary>
        /// Being a ushort, Percentage cannot be negative, but nothing here limits it to 100.
        /// </summary>
        public ushort Percentage { get; set; }
    }

    public class RemoteMmiEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public RemoteMmiType Type { get; set; }
        public RemoteMmiInput Action { get; set; }
    }

    public class BatteryStatusUpdateEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        /// <summary>
        /// An int as BatteryStatusFunc passes it; nothing here bounds it to 0 through 100.
        /// </summary>
        public int LevelInPercent { get; set; }
        public bool Charging { get; set; }
        public bool BatteryLow { get; set; }
    }

    public class BusylightEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public UsbBusylight Status { get; set; }
    }

    /// <summary>
    /// Has no DeviceId, like SoftPhoneFocusChangeFunc, which passes only the focus flag.
    /// </summary>
    public class SoftPhoneFocusChangeEventArgs : EventArgs
    {
        public bool FocusChange { get; set; }
    }

    public class CameraReadyEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
    }

    public class CameraSmartTrackingEventArgs : EventArgs
    {
        public ushort DeviceId { get; set; }
        public CameraSmartTrackingOpt Type { get; set; }
    }
}
