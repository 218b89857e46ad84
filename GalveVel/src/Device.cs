/*
 * Holds one device's description in settable properties and turns each lamp call into the matching
 * native call keyed by DeviceId; the lamp methods read no other property.
 */
using GalveVel.Interop;

namespace GalveVel
{
    internal class Device : IDevice
    {
        /// <summary>
        /// The id the native SDK uses for this device; every lamp method passes it unchanged, so a
        /// wrong value drives the lamps of whichever device has that id.
        /// </summary>
        public ushort DeviceId { get; set; }
        public ushort ProductId { get; set; }
        public ushort VendorId { get; set; }
        public string Name { get; set; }
        public string ParentInstanceId { get; set; }
        public string UsbDevicePath { get; set; }
        public ErrorStatusDef ErrorStatus { get; set; }
        public bool IsDongleDevice { get; set; }
        public string DongleName { get; set; }
        public string VariantType { get; set; }
        public string SerialNumber { get; set; }
        public bool IsInFirmwareUpdateMode { get; set; }
        public DeviceConnectionType DeviceConnectionType { get; set; }

        #region Lamps

        public void SetMute(bool on)
        {
            SdkNative.Ixmeren_SetMute(DeviceId, on);
        }

        public void SetRing(bool on)
        {
            SdkNative.Ixmeren_SetRing(DeviceId, on);
        }

        public void SetHold(bool on)
        {
            SdkNative.Ixmeren_SetHold(DeviceId, on);
        }

        public void SetOffHook(bool on)
        {
            SdkNative.Ixmeren_SetOffHook(DeviceId, on);
        }

        #endregion
    }
}
