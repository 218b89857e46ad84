namespace GalveVel
{
    /// <summary>
    /// How the SDK may reach the network for device capabilities and firmware.
    /// </summary>
    public class CloudConfig
    {
        public bool BlockAllNetworkAccess { get; set; }

        public string BaseUrlCapabilities { get; set; }

        public string BaseUrlFirmware { get; set; }

        public string Proxy { get; set; }
    }
}
