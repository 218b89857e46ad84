/*
 * Settable implementation of IBluetoothDevice, whose interface exposes only getters.
 */
namespace GalveVel
{
    internal class BluetoothDevice : IBluetoothDevice
    {
        public string BluetoothAddress { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
    }
}
