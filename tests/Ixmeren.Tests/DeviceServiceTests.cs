/*
 * Drives the device service from ServiceFactory through its public events and methods, with
 * devices simulated by StubDevices input lines. Each test calls Start, which creates the service
 * and routes every event into one Received store. The store is keyed by the runtime type of the
 * event args, so a test can take what it expects by type, and events of different kinds may arrive
 * in any order. Dispose uninitializes the service and detaches the devices, because StubDevices
 * state lasts for the whole process while xUnit makes a fresh instance for each test.
 */
using System;
using System.Linq;
using GalveVel;
using Xunit;

namespace Ixmeren.Tests
{
    /// <summary>
    /// GalveVel's jobs, through ServiceFactory and the public interfaces, with devices played by
    /// the SDK stand-in.
    /// </summary>
    public class DeviceServiceTests : IDisposable
    {
        readonly Received _received = new Received();
        IDeviceService _service;

        /// <summary>
        /// A null appId is passed straight to SetAppId; the second test expects no event to reach
        /// the handlers then. All handlers are attached before any StubDevices input, so the first
        /// lines' events are not lost.
        /// </summary>
        void Start(string appId)
        {
            var factory = new ServiceFactory();
            factory.SetAppId(appId);
            factory.SetConfigurationParameters(new ConfigurationParams { CloudConfig = new CloudConfig { BlockAllNetworkAccess = true, Proxy = "localhost:3128" } });
            _service = factory.CreateDeviceService();
            _service.FirstScanDone += (s, e) => _received.Add(e);
            _service.DeviceAdded += (s, e) => _received.Add(e);
            _service.DeviceRemoved += (s, e) => _received.Add(e);
            _service.TranslatedButtonInput += (s, e) => _received.Add(e);
            _service.RawButtonInput += (s, e) => _received.Add(e);
            _service.BluetoothPairingList += (s, e) => _received.Add(e);
            _service.LoggingInput += (s, e) => _received.Add(e);
            _service.FirmwareUpdateProgressInput += (s, e) => _received.Add(e);
            _service.RemoteMmiInput += (s, e) => _received.Add(e);
            _service.BatteryStatusUpdateInput += (s, e) => _received.Add(e);
            _service.BusylightUpdateInput += (s, e) => _received.Add(e);
            _service.SoftPhoneFocusChangeInput += (s, e) => _received.Add(e);
            _service.CameraReadyInput += (s, e) => _received.Add(e);
            _service.CameraSmartTrackingEventInput += (s, e) => _received.Add(e);
        }

        public void Dispose()
        {
            // The null check skips tests that never call Start, such as the integration test.
            _service?.Uninitialize();
            StubDevices.DetachAll();
        }

        [Fact]
        public void StartsAndReportsAttachedAndRemovedDevices()
        {
            Start("test app");
            StubDevices.Input("attach 1 Ixmeren Headset", "scan");

            var added = _received.Next<DeviceAddedEventArgs>().Device;
            Assert.Equal("1 Ixmeren Headset SN00001", $"{added.DeviceId} {added.Name} {added.SerialNumber}");
            // The first-scan notification is plain EventArgs, and Received keys by exact runtime
            // type, so Next<EventArgs> takes only that notification and none of the derived args.
            _received.Next<EventArgs>();

            // After the first scan an attached device is reported at once.
            StubDevices.Input("attach 2 Ixmeren Speaker");
            Assert.Equal("Ixmeren Speaker", _received.Next<DeviceAddedEventArgs>().Device.Name);
            // Every handler of an event gets it, not only the first.
            _service.DeviceRemoved += (s, e) => _received.Add(e);
            StubDevices.Input("detach 1");
            // Both handlers add their args to the same DeviceRemovedEventArgs queue, so two takes
            // are needed; a third would fail after the timeout.
            Assert.Equal(1, _received.Next<DeviceRemovedEventArgs>().DeviceId);
            Assert.Equal(1, _received.Next<DeviceRemovedEventArgs>().DeviceId);
        }

        [Fact]
        public void WithoutAppIdTheStartFailsAndNoEventArrives()
        {
            // Dispose still calls Uninitialize on the service returned here, since _service is set
            // even though the start fails.
            Start(null);
            // Each line must still be accepted by StubDevices, because Input asserts on it, even
            // though no handler should run.
            StubDevices.Input("attach 1 Ixmeren Headset", "scan", "raw 1 11 32 1", "busylight 1 1", "focus 1");

            // NoMore waits 300 ms and then requires every queue to be empty; here none was even
            // created, so any event at all would fail it.
            _received.NoMore();
        }

        [Fact]
        public void RawButtonsAlwaysAndTranslatedOnlyWhileStandardHidEventsAreOn()
        {
            Start("test app");
            _service.SetStdHIDEventsFromIxmerenDevices(true);
            Assert.True(_service.IsStdHIDEventsFromIxmerenDevicesEnabled);
            // No device is attached: button lines for id 1 arrive without an attach or scan. press
            // 1 2 1 is device 1, button 2, value 1; raw 1 11 47 1 is device 1, usage page 11,
            // usage 47, value 1.
            StubDevices.Input("press 1 2 1", "raw 1 11 47 1");

            var translated = _received.Next<TranslatedButtonInputEventArgs>();
            // Button 2 comes back as BTN_CS_MUTE, and value 1 comes back as true.
            Assert.Equal((1, HidInputDef.BTN_CS_MUTE, true), (translated.DeviceId, translated.ButtonId, translated.Value));
            var raw = _received.Next<RawButtonInputEventArgs>();
            Assert.Equal((1, 11, 47, true), (raw.DeviceId, raw.UsagePage, raw.Usage, raw.Value));

            _service.SetStdHIDEventsFromIxmerenDevices(false);
            Assert.False(_service.IsStdHIDEventsFromIxmerenDevicesEnabled);
            // The earlier queues were emptied by Next, so NoMore passes only if this press adds
            // nothing new.
            StubDevices.Input("press 1 2 0");
            _received.NoMore();
        }

        [Fact]
        public void PairingListGivesEveryDeviceAndTheSearchStatus()
        {
            Start("test app");
            // After the device id the line holds a number, then name, Bluetooth address and
            // connected flag for each entry; flags 1 and 0 become True and False.
            StubDevices.Input("pairing 1 2 Phone 00:11:22:33:44:55 1 Laptop 66:77:88:99:AA:BB 0");

            var pairing = _received.Next<BluetoothPairingListEventArgs>();
            Assert.Equal(PairingListSearchStatus.Done, pairing.SearchStatus);
            Assert.Equal(new[] { "Phone 00:11:22:33:44:55 True", "Laptop 66:77:88:99:AA:BB False" },
                pairing.AvailableDevices.Select(d => $"{d.Name} {d.BluetoothAddress} {d.IsConnected}"));
        }

        [Fact]
        public void DeviceEventsReachTheirEventsWithTheirValues()
        {
            Start("test app");
            // Each line raises a different args type, so the takes below work in any arrival
            // order. battery 1 80 1 0 reads as level 80, charging 1, low 0.
            StubDevices.Input("busylight 1 1", "log 1 0 1", "firmware 1 1 0 42", "mmi 1 0 1", "battery 1 80 1 0",
                "focus 1", "camera 3", "tracking 3 1");

            Assert.Equal(UsbBusylight.On, _received.Next<BusylightEventArgs>().Status);
            Assert.True(_received.Next<LoggingEventArgs>().Success);
            var firmware = _received.Next<FirmwareUpdateProgressEventArgs>();
            // The last field of the firmware line, 42, becomes Percentage.
            Assert.Equal((FirmwareEventTypeDef.Update, FirmwareEventStatusDef.InProgress, 42), (firmware.Type, firmware.Status, firmware.Percentage));
            Assert.Equal(RemoteMmiInput.Pressed, _received.Next<RemoteMmiEventArgs>().Action);
            var battery = _received.Next<BatteryStatusUpdateEventArgs>();
            Assert.Equal((80, true, false), (battery.LevelInPercent, battery.Charging, battery.BatteryLow));
            Assert.True(_received.Next<SoftPhoneFocusChangeEventArgs>().FocusChange);
            // The camera and tracking lines use device id 3, which no attach precedes.
            Assert.Equal(3, _received.Next<CameraReadyEventArgs>().DeviceId);
            Assert.Equal(CameraSmartTrackingOpt.On, _received.Next<CameraSmartTrackingEventArgs>().Type);
        }

        [Fact]
        public void ListsTheAttachedDevicesTheirCountAndTheSdkVersion()
        {
            Start("test app");
            // Before any attach the list is empty, not null.
            Assert.Empty(_service.GetAllAvailableDevices());

            // attach 2 has no name, which yields an empty Name; the test expects the list to be
            // filled without a scan line.
            StubDevices.Input("attach 1 Ixmeren Headset", "attach 2");

            // The empty name leaves two spaces in the second string, and the X4 format writes
            // VendorId and ProductId as four hex digits.
            Assert.Equal(new[] { "1 Ixmeren Headset SN00001 6993 0101", "2  SN00002 6993 0102" },
                _service.GetAllAvailableDevices().Select(d => $"{d.DeviceId} {d.Name} {d.SerialNumber} {d.VendorId:X4} {d.ProductId:X4}"));
            Assert.Equal(2, _service.GetAttachedIxmerenDeviceNumber());
            Assert.Equal("ixmeren-stub 1.0.0", _service.SdkVersion);
        }

        [Fact]
        public void LampSettersReachTheDevice()
        {
            Start("test app");
            StubDevices.Input("attach 1 Ixmeren Headset");
            // Single also asserts that exactly one device is listed.
            var device = _service.GetAllAvailableDevices().Single();

            device.SetRing(true);
            device.SetHold(true);
            device.SetOffHook(true);
            device.SetMute(true);
            // Lamps is a bit mask: Ring 1, Hold 2, OffHook 4 and Mute 8, as in PluginTests. With
            // all four on the mask is 15, and clearing ring gives 14.
            Assert.Equal(15, StubDevices.StubDevice_Lamps(1));
            device.SetRing(false);
            Assert.Equal(14, StubDevices.StubDevice_Lamps(1));
        }

        [Fact]
        public void LinksTheSoftphoneToTheConnecter()
        {
            // The integration service is used without Start, so _service stays null and Dispose
            // skips Uninitialize.
            var integration = new ServiceFactory().CreateIntegrationService();

            // An empty id is refused, the first non-empty id is accepted, and a second connect
            // while already connected is refused.
            Assert.False(integration.ConnectToIxmerenConnecter("", "3CX"));
            Assert.True(integration.ConnectToIxmerenConnecter("4f9c", "3CX"));
            Assert.False(integration.ConnectToIxmerenConnecter("4f9c", "3CX"));
            // Focus is read right after each focus line, with no wait.
            integration.SetSoftphoneReady(true);
            StubDevices.Input("focus 1");
            Assert.True(integration.IsSoftphoneInFocus());
            StubDevices.Input("focus 0");
            Assert.False(integration.IsSoftphoneInFocus());

            integration.DisconnectFromIxmerenConnecter();
            // After a disconnect the same id can connect again.
            Assert.True(integration.ConnectToIxmerenConnecter("4f9c", "3CX"));
            integration.DisconnectFromIxmerenConnecter();
        }
    }
}
