namespace GalveVel
{
    /// <summary>
    /// A Bluetooth device in a device's pairing list.
    /// </summary>
    public interface IBluetoothDevice
    {
        string BluetoothAddress { get; }
        string Name { get; }
        bool IsConnected { get; }
    }
}
