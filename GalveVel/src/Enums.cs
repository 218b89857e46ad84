/*
 * Enums for the values that cross between managed code and the native SDK; each has int as its
 * underlying type, so each crosses as a 32-bit integer in callbacks and structs.
 */
namespace GalveVel
{
    /// <summary>
    /// The values the SDK passes through its callbacks and structs. Values not named here pass
    /// through as numbers.
    /// </summary>
    public enum HidInputDef
    {
        /// <summary>
        /// Numbering starts at 1, so 0, the default of an unset HidInputDef, has no name.
        /// </summary>
        BTN_CS_OFF_HOOK = 1,
        BTN_CS_MUTE = 2,
        BTN_CS_HOLD = 3,
        BTN_CS_REDIAL = 4,
        BTN_CS_NumberUp = 5,
    }

    public enum ErrorStatusDef
    {
        /// <summary>
        /// NoError is 0, so a new Device reports no error until ErrorStatus is set.
        /// </summary>
        NoError = 0,
        Error = 1,
    }

    public enum DeviceConnectionType
    {
        Usb = 0,
        Bluetooth = 1,
    }

    public enum UsbBusylight
    {
        Off = 0,
        On = 1,
    }

    public enum LogEventTypeDef
    {
        Log = 0,
    }

    public enum FirmwareEventTypeDef
    {
        Download = 0,
        Update = 1,
    }

    public enum FirmwareEventStatusDef
    {
        InProgress = 0,
        Done = 1,
        Failed = 2,
    }

    public enum RemoteMmiType
    {
        Button = 0,
    }

    public enum RemoteMmiInput
    {
        Released = 0,
        Pressed = 1,
    }

    public enum CameraSmartTrackingOpt
    {
        Off = 0,
        On = 1,
    }

    public enum PairingListSearchStatus
    {
        /// <summary>
        /// Idle is 0, the default of an unset PairingListSearchStatus.
        /// </summary>
        Idle = 0,
        Searching = 1,
        Done = 2,
    }
}
