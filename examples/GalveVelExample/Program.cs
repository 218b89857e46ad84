// GalveVel's example: starts the SDK with the app id and cloud settings given as arguments
// (<app id> [<block network 0|1>] [<proxy>]), prints every event with its values, and runs the
// commands it reads; every other line goes to the Ixmeren device stand-in.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GalveVel;

namespace GalveVelExample
{
    static class Program
    {
        /// <summary>
        /// Imported from the same native library as the SDK; the line crosses as ANSI, and a false
        /// result marks a line the library did not take.
        /// </summary>
        [DllImport("libixmeren", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StubDevice_Input(string line);

        static void Main(string[] args)
        {
            var factory = new ServiceFactory();
            // ElementAtOrDefault yields null for a missing argument, so running without arguments
            // sets a null app id and a null proxy.
            factory.SetAppId(args.ElementAtOrDefault(0));
            // BlockAllNetworkAccess is true only for the exact argument 1; 0, true or a missing
            // value all give false.
            factory.SetConfigurationParameters(new ConfigurationParams
            {
                CloudConfig = new CloudConfig { BlockAllNetworkAccess = args.ElementAtOrDefault(1) == "1", Proxy = args.ElementAtOrDefault(2) }
            });
            // Both setters ran above, which matters because the factory hands the stored id and
            // configuration to the service only here.
            var service = factory.CreateDeviceService();
            var integration = factory.CreateIntegrationService();

            // Every handler goes through Print; FirstScanDone's EventArgs has no public
            // properties, so it prints as FirstScanDone {}.
            service.FirstScanDone += (s, e) => Print("FirstScanDone", e);
            service.DeviceAdded += (s, e) => Print("DeviceAdded", e);
            service.DeviceRemoved += (s, e) => Print("DeviceRemoved", e);
            service.TranslatedButtonInput += (s, e) => Print("TranslatedButtonInput", e);
            service.RawButtonInput += (s, e) => Print("RawButtonInput", e);
            service.BluetoothPairingList += (s, e) => Print("BluetoothPairingList", e);
            service.LoggingInput += (s, e) => Print("LoggingInput", e);
            service.FirmwareUpdateProgressInput += (s, e) => Print("FirmwareUpdateProgressInput", e);
            service.RemoteMmiInput += (s, e) => Print("RemoteMmiInput", e);
            service.BatteryStatusUpdateInput += (s, e) => Print("BatteryStatusUpdateInput", e);
            service.BusylightUpdateInput += (s, e) => Print("BusylightUpdateInput", e);
            service.SoftPhoneFocusChangeInput += (s, e) => Print("SoftPhoneFocusChangeInput", e);
            service.CameraReadyInput += (s, e) => Print("CameraReadyInput", e);
            service.CameraSmartTrackingEventInput += (s, e) => Print("CameraSmartTrackingEventInput", e);

            string line;
            // Reading stops at end of input without Uninitialize; only quit stops the SDK.
            while ((line = Console.ReadLine()) != null)
            {
                // Split(' ') keeps empty entries: an empty line gives words[0] == "" and falls to
                // the default case, and "hid  1" with two spaces reads words[1] as "" and turns
                // standard HID events off.
                var words = line.Trim().Split(' ');
                switch (words[0])
                {
                    case "devices":
                        // ToList copies the read-only collection so that List.ForEach can print
                        // each device with Describe.
                        service.GetAllAvailableDevices().ToList().ForEach(device => Console.WriteLine(Describe(device)));
                        break;
                    case "count":
                        Console.WriteLine("count " + service.GetAttachedIxmerenDeviceNumber());
                        break;
                    case "version":
                        Console.WriteLine("version " + service.SdkVersion);
                        break;
                    case "hid":
                        service.SetStdHIDEventsFromIxmerenDevices(words.ElementAtOrDefault(1) == "1");
                        // Prints the state read back from the service, not the value requested.
                        Console.WriteLine("standard HID events " + service.IsStdHIDEventsFromIxmerenDevicesEnabled);
                        break;
                    case "connect":
                        // A missing guid or softphone name is passed on as null.
                        Console.WriteLine("connected " + integration.ConnectToIxmerenConnecter(words.ElementAtOrDefault(1), words.ElementAtOrDefault(2)));
                        break;
                    case "ready":
                        integration.SetSoftphoneReady(words.ElementAtOrDefault(1) == "1");
                        break;
                    case "infocus":
                        Console.WriteLine("in focus " + integration.IsSoftphoneInFocus());
                        break;
                    case "disconnect":
                        integration.DisconnectFromIxmerenConnecter();
                        break;
                    case "quit":
                        service.Uninitialize();
                        return;
                    default:
                        // The untrimmed line goes to the library, unlike the trimmed words above.
                        if (!StubDevice_Input(line))
                        {
                            Console.WriteLine("unknown line: " + line);
                        }
                        // The events arrive on the thread pool: let them print before the next line.
                        Thread.Sleep(200);
                        break;
                }
            }
        }

        /// <summary>
        /// Puts the event name before Describe's text, e.g. DeviceRemoved {DeviceId=3}.
        /// </summary>
        static void Print(string name, EventArgs args)
        {
            Console.WriteLine(name + " " + Describe(args));
        }

        /// <summary>
        /// An object's public properties with their values, lists and nested objects included.
        /// </summary>
        static string Describe(object value)
        {
            // string is tested before IEnumerable below because a string is an IEnumerable of
            // chars and would otherwise print as a list of its characters; null prints as null.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value?.ToString() ?? "null";
            }
            // Lists such as AvailableDevices or a device collection print as [a, b], with each
            // element described by the same rules.
            if (value is IEnumerable items)
            {
                return "[" + string.Join(", ", items.Cast<object>().Select(Describe)) + "]";
            }
            // Any other object prints each public property as Name=value, recursing into nested
            // values in the order reflection returns them; e.g. a BusylightEventArgs prints
            // {DeviceId=2 Status=On}, and bools print as True or False.
            return "{" + string.Join(" ", value.GetType().GetProperties().Select(p => p.Name + "=" + Describe(p.GetValue(value)))) + "}";
        }
    }
}
