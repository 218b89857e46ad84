/*
 * Exercises the call-control plugin as its client would run it. The constructor loads the plugin
 * with a RecordingClient, Call feeds it call states through OnCallStatusChanged, and StubDevices
 * press lines act as headset buttons. Each request the plugin makes of the client is recorded as a
 * string in one Received queue, which Expect takes in order and NoMore checks is empty. Lamp
 * states are read back from StubDevices by device id, and Dispose unloads the plugin and detaches
 * the devices.
 */
using System;
using System.Threading;
using GalveVel;
using Ixmeren3CXPlugin;
using MyPhonePlugins;
using Xunit;

namespace Ixmeren.Tests
{
    /// <summary>
    /// The plugin's jobs, loaded as the client loads it, with a client that records each request.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// These are the lamp bits as StubDevice_Lamps reports them; combined states are ORed, so
        /// off-hook with mute reads 12.
        /// </summary>
        const int Ring = 1, Hold = 2, OffHook = 4, Mute = 8;

        /// <summary>
        /// Plays the softphone client: call states go to the plugin through the event, and requests
        /// from the plugin come back as strings.
        /// </summary>
        class RecordingClient : IMyPhoneCallHandler
        {
            /// <summary>
            /// Every request is a string, so Received keeps all of them in one queue, in the order
            /// they were made.
            /// </summary>
            public readonly Received Requests = new Received();

            public event EventHandler<CallStatus> OnCallStatusChanged;
            /// <summary>
            /// Subscriptions to the phone status event are ignored, so the plugin never receives
            /// one.
            /// </summary>
            public event EventHandler<MyPhoneStatus> OnMyPhoneStatusChanged { add { } remove { } }

            /// <summary>
            /// Leaving hold and muted at false reports an unheld, unmuted call.
            /// </summary>
            public void Call(string callId, CallState state, bool hold = false, bool muted = false, string number = null)
            {
                OnCallStatusChanged(this, new CallStatus { CallID = callId, State = state, IsHold = hold, IsMuted = muted, OtherPartyNumber = number });
            }

            public void Activate(string callId) => Requests.Add("Activate " + callId);
            public void DropCall(string callId) => Requests.Add("DropCall " + callId);
            public void Hold(string callId, bool holdOn) => Requests.Add($"Hold {callId} {holdOn}");
            public void Mute(string callId) => Requests.Add("Mute " + callId);
            public void Show(Views view, ShowOptions options) => Requests.Add($"Show {view}");

            public CallStatus MakeCall(string destination)
            {
                Requests.Add("MakeCall " + destination);
                return new CallStatus { CallID = "out", State = CallState.Dialing, OtherPartyNumber = destination };
            }
        }

        readonly RecordingClient _client = new RecordingClient();

        public PluginTests()
        {
            // xUnit makes a new instance for each test, so the plugin is loaded once per test and
            // unloaded in Dispose.
            Ixmeren3CXPluginLoader.Loader(_client);
        }

        public void Dispose()
        {
            Ixmeren3CXPluginLoader.Unloader();
            StubDevices.DetachAll();
        }

        void Press(HidInputDef button, int value = 1)
        {
            // Every press goes to device 1, which need not be attached; value 1 is a press and 0 a
            // release.
            StubDevices.Input($"press 1 {(int)button} {value}");
        }

        void Expect(string request)
        {
            // Waits up to StubDevices.Timeout for the next request before comparing.
            Assert.Equal(request, _client.Requests.Next<string>());
        }

        void AssertLamps(int lamps, params int[] deviceIds)
        {
            foreach (var id in deviceIds)
            {
                Assert.Equal(lamps, StubDevices.StubDevice_Lamps(id));
            }
        }

        [Fact]
        public void LampsFollowTheCallsOnEveryNamedDevice()
        {
            StubDevices.Input("attach 1 Ixmeren Headset", "attach 2 Ixmeren Speaker", "scan");
            _client.Call("c1", CallState.Ringing);
            // WaitFor polls every 10 ms until both devices show Ring, since the first update
            // follows the attach and scan; the later changes are asserted at once.
            StubDevices.WaitFor(() => StubDevices.StubDevice_Lamps(1) == Ring && StubDevices.StubDevice_Lamps(2) == Ring);

            _client.Call("c1", CallState.Connected);
            AssertLamps(OffHook, 1, 2);
            _client.Call("c1", CallState.Connected, hold: true);
            // A held call lights Hold alone, without OffHook.
            AssertLamps(Hold, 1, 2);
            _client.Call("c1", CallState.Connected, muted: true);
            // A muted connected call lights 4 | 8 = 12.
            AssertLamps(OffHook | Mute, 1, 2);
            _client.Call("c1", CallState.Ended);
            AssertLamps(0, 1, 2);
        }

        [Fact]
        public void DeviceAttachedDuringACallGetsTheLampsUnlessNamelessOrDetached()
        {
            _client.Call("c1", CallState.Connected);
            // Device 2 has no name, and the test expects it to stay unlit.
            StubDevices.Input("attach 1 Ixmeren Headset", "attach 2", "scan");
            StubDevices.WaitFor(() => StubDevices.StubDevice_Lamps(1) == OffHook);
            // The pause gives any lamp update for device 2 time to arrive before checking that it
            // stays 0.
            Thread.Sleep(300);
            AssertLamps(0, 2);

            // Plugged in again after a detach, the device is taken anew.
            StubDevices.Input("detach 1");
            // The pause lets the detach take effect before the device is attached again.
            Thread.Sleep(300);
            StubDevices.Input("attach 1 Ixmeren Headset");
            StubDevices.WaitFor(() => StubDevices.StubDevice_Lamps(1) == OffHook);
        }

        [Fact]
        public void MuteButtonMutesTheActiveCallOnly()
        {
            _client.Call("c1", CallState.Ringing);
            // A press while the call only rings sends nothing.
            Press(HidInputDef.BTN_CS_MUTE);
            _client.Requests.NoMore();

            _client.Call("c1", CallState.Connected);
            Press(HidInputDef.BTN_CS_MUTE);
            Expect("Mute c1");
            // The release does not toggle it back.
            Press(HidInputDef.BTN_CS_MUTE, 0);
            _client.Requests.NoMore();
        }

        [Fact]
        public void OffHookAnswersTheOldestRingingCallOrShowsRecentCallsAndReleaseDrops()
        {
            // With no call at all, off-hook opens the recent calls view.
            Press(HidInputDef.BTN_CS_OFF_HOOK);
            Expect("Show CallRecentList");

            // c2 rings before c1, so c2 is the call that gets answered.
            _client.Call("c2", CallState.Ringing);
            _client.Call("c1", CallState.Ringing);
            Press(HidInputDef.BTN_CS_OFF_HOOK);
            Expect("Activate c2");

            _client.Call("c2", CallState.Connected);
            // A release while c1 still rings drops nothing.
            Press(HidInputDef.BTN_CS_OFF_HOOK, 0);
            _client.Requests.NoMore();

            // Once c1 is connected on hold and nothing rings, the release drops the unheld call
            // c2.
            _client.Call("c1", CallState.Connected, hold: true);
            Press(HidInputDef.BTN_CS_OFF_HOOK, 0);
            Expect("DropCall c2");
        }

        [Fact]
        public void CancelRejectsTheRingingCallElseEndsTheOffHookCall()
        {
            _client.Call("c1", CallState.Connected);
            _client.Call("c2", CallState.Ringing);
            // BTN_CS_NumberUp acts as cancel: with a call ringing it rejects that call, not the
            // connected c1.
            Press(HidInputDef.BTN_CS_NumberUp);
            Expect("DropCall c2");

            _client.Call("c2", CallState.Ended);
            Press(HidInputDef.BTN_CS_NumberUp);
            // With nothing ringing, cancel ends the connected call.
            Expect("DropCall c1");
        }

        [Fact]
        public void HoldAnswersRingingElseHoldsActiveElseUnholds()
        {
            _client.Call("c1", CallState.Connected);
            _client.Call("c2", CallState.Ringing);
            // A ringing call is answered first, even while c1 is connected.
            Press(HidInputDef.BTN_CS_HOLD);
            Expect("Activate c2");

            _client.Call("c2", CallState.Ended);
            Press(HidInputDef.BTN_CS_HOLD);
            // With no ringing call, the press holds the active c1, and the release after it
            // requests nothing.
            Expect("Hold c1 True");
            Press(HidInputDef.BTN_CS_HOLD, 0);
            _client.Requests.NoMore();

            _client.Call("c1", CallState.Connected, hold: true);
            Press(HidInputDef.BTN_CS_HOLD);
            // Once the client reports c1 as held, the press unholds it.
            Expect("Hold c1 False");
        }

        [Fact]
        public void RedialCallsTheLastDialedNumber()
        {
            Press(HidInputDef.BTN_CS_REDIAL);
            // No number has been dialed yet, so redial asks for nothing.
            _client.Requests.NoMore();

            // The number comes from the Dialing status and is kept after the call ends.
            _client.Call("c1", CallState.Dialing, number: "200");
            _client.Call("c1", CallState.Ended);
            Press(HidInputDef.BTN_CS_REDIAL);
            Expect("MakeCall 200");
        }
    }
}
