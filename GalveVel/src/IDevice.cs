/*
 * Read-only view of a device: every property has only a getter, so callers can read but not change
 * what Device stores, and the four lamp methods are its only actions.
 */
namespace GalveVel
{
    /// <summary>
    /// One attached Ixmeren device, with the lamps a softphone drives.
    /// </summary>
    public interface IDevice
    {
        ushort DeviceId { get; }
        ushort ProductId { get; }
        ushort VendorId { get; }
        string Name { get; }
        string ParentInstanceId { get; }
        string UsbDevicePath { get; }
        ErrorStatusDef ErrorStatus { get; }
        bool IsDongleDevice { get; }
        string DongleName { get; }
        string VariantType { get; }
        string SerialNumber { get; }
        bool IsInFirmwareUpdateMode { get; }
        DeviceConnectionType DeviceConnectionType { get; }

        void SetMute(bool on);

        void SetRing(bool on);

        void SetHold(bool on);

        void SetOffHook(bool on);
    }
}
