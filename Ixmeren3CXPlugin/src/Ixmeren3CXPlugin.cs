/*
 * Links telephony call events to headset buttons and indicators. The call handler's status
 * callbacks keep a map of live calls keyed by call id, and after each change the ringing, hold,
 * off-hook and mute states derived from that map are pushed to every attached device. Button
 * events go the other way: a call is picked from the map by arrival order, and the call handler is
 * asked to answer, drop, hold, mute or dial it. The call map, device map and redial number are
 * shared by the call, device and button callbacks, and each of them reaches these under one lock.
 * Init must run before UnInit, since it creates the device service that UnInit shuts down.
 */
using MyPhonePlugins;
using System;
using System.Collections.Generic;
using System.Linq;
using GalveVel;
namespace Ixmeren3CXPlugin
{
    class Ixmeren3CXPlugin
    {
        IMyPhoneCallHandler callHandler { get; }

        /// <summary>
        /// Next arrival number; starts at 0 and is read and incremented only inside the lock in
        /// OnCallStatusChanged.
        /// </summary>
        Int64 iReceiveID;

        /// <summary>
        /// Writes through m_serviceFactory, so it works only after Init has created the factory.
        /// </summary>
        void Loglog(string strLog)
        {
            m_serviceFactory.PrintSDKLog("Ixmeren3CXPlugin " + strLog);
        }

        /// <summary>
        /// Static, so every plugin instance shares it; the call, device and button callbacks all
        /// hold it while reading or changing the maps below.
        /// </summary>
        private static readonly object lockobj = new object();

        /// <summary>
        /// Only devices that reported a non-empty name, keyed by device id; every status push goes
        /// to these.
        /// </summary>
        private Dictionary<int, IDevice> mapDevice = new Dictionary<int, IDevice>();
        /// <summary>
        /// Calls not yet reported as ended, keyed by the handler's call id; each status report
        /// replaces the whole record instead of editing it.
        /// </summary>
        private Dictionary<string, CallInfo3CX> mapCallInfo = new Dictionary<string, CallInfo3CX>();

        /// <summary>
        /// Call events are subscribed here, before Init builds the device service; until devices
        /// attach, the status pushes have an empty mapDevice to write to.
        /// </summary>
        public Ixmeren3CXPlugin(IMyPhoneCallHandler callHandler)
        {
            this.callHandler = callHandler;
            this.callHandler.OnCallStatusChanged += OnCallStatusChanged;
            this.callHandler.OnMyPhoneStatusChanged += OnMyPhoneStatusChanged;
        }

        protected IServiceFactory m_serviceFactory; //construct device service
        public IDeviceService s_deviceService; //manage all of the devices

        /// <summary>
        /// Order matters: the configuration is set on the factory before CreateDeviceService, and
        /// handlers are attached only once the service exists. The cloud configuration is set to
        /// block all network access.
        /// </summary>
        public void Init()
        {
            m_serviceFactory = new ServiceFactory();
            m_serviceFactory.SetAppId("ixmeren 3cx plugin");
            ConfigurationParams config = new ConfigurationParams();
            config.CloudConfig = new CloudConfig();
            config.CloudConfig.BlockAllNetworkAccess = true;
            m_serviceFactory.SetConfigurationParameters(config);

            s_deviceService = m_serviceFactory.CreateDeviceService();
            // Makes Ixmeren devices also report standard HID button events, which feed
            // TranslatedButtonInput below.
            s_deviceService.SetStdHIDEventsFromIxmerenDevices(true);
            s_deviceService.FirstScanDone += new EventHandler<EventArgs>(OnFirstScanDone);
            s_deviceService.DeviceRemoved += new EventHandler<DeviceRemovedEventArgs>(DeviceDetached);
            s_deviceService.DeviceAdded += new EventHandler<DeviceAddedEventArgs>(DeviceAttached);
            s_deviceService.RawButtonInput += new EventHandler<RawButtonInputEventArgs>(ButtonInDataRawHid);
            s_deviceService.TranslatedButtonInput += new EventHandler<TranslatedButtonInputEventArgs>(ButtonInDataTranslated);
            bool b64BitProcess = Environment.Is64BitProcess;
            bool b64BitSystem = Environment.Is64BitOperatingSystem;
            Loglog(string.Format("Init b64BitProcess{0} b64BitSystem {1}", b64BitProcess, b64BitSystem));
        }

        /// <summary>
        /// Requires Init to have run, because s_deviceService is set there.
        /// </summary>
        public void UnInit()
        {
            Loglog("UnInit");
            callHandler.OnCallStatusChanged -= OnCallStatusChanged;
            callHandler.OnMyPhoneStatusChanged -= OnMyPhoneStatusChanged;
            s_deviceService.Uninitialize();
        }

        /// <summary>
        /// True if any tracked call is ringing; it logs each call it checks, up to the first match.
        /// </summary>
        private bool IsRinging()
        {
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                Loglog(string.Format("IsRinging Callid {0} Callstate {1} ", callinfo.CallID, callinfo.State));
                if (callinfo.State == CallState.Ringing)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any tracked call is held, whatever its state.
        /// </summary>
        private bool IsHasHold()
        {
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                Loglog(string.Format("IsHasHold Callid {0} IsHold {1} Callstate {2}", callinfo.CallID, callinfo.IsHold, callinfo.State));
                if (callinfo.IsHold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Held calls do not count as off-hook here. For example, a single Connected call with
        /// IsHold true gives false here but true from IsHasHold, so the device's off-hook indicator
        /// goes off while its hold indicator goes on.
        /// </summary>
        private bool IsHasOffHook()
        {
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                Loglog(string.Format("IsHasOffHook Callid {0} Callstate {1}", callinfo.CallID, callinfo.State));
                if (callinfo.InOffHook() && !callinfo.IsHold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a connected, unheld call can make this true, so a muted call that is then put on
        /// hold reads as not muted.
        /// </summary>
        private bool IsMuted()
        {
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                Loglog(string.Format("IsMuted Callid {0} Callstate {1} IsMuted {2}", callinfo.CallID, callinfo.State, callinfo.IsMuted));
                if (callinfo.InActive() && callinfo.IsMuted)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first match in dictionary enumeration order, which is not necessarily the
        /// oldest call; null when no call is connected and unheld.
        /// </summary>
        private CallInfo3CX GetActiveCall()
        {
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                if (callinfo.InActive())
                {
                    return callinfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Index 0 is the call that arrived first; for example, ringing calls with ReceiveIDs 3 and
        /// 1 come back as 1, 3. The result is never null and is empty when nothing rings.
        /// </summary>
        private List<CallInfo3CX> GetRingingCallSorted()
        {
            List<CallInfo3CX> resList = new List<CallInfo3CX>();
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                if (callinfo.State == CallState.Ringing)
                {
                    resList.Add(callinfo);
                }
            }
            resList.Sort((CallInfo3CX x, CallInfo3CX y) => x.ReceiveID.CompareTo(y.ReceiveID));
            return resList;
        }

        private List<CallInfo3CX> GetActiveCallSorted()
        {
            List<CallInfo3CX> resList = new List<CallInfo3CX>();
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                if (callinfo.InActive())
                {
                    resList.Add(callinfo);
                }
            }
            resList.Sort((CallInfo3CX x, CallInfo3CX y) => x.ReceiveID.CompareTo(y.ReceiveID));
            return resList;
        }

        /// <summary>
        /// Unlike IsHasOffHook, this includes held calls, so the hang-up and reject paths can drop
        /// a held call if it arrived before the others.
        /// </summary>
        private List<CallInfo3CX> GetOffHookCallSorted()
        {
            List<CallInfo3CX> resList = new List<CallInfo3CX>();
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                if (callinfo.InOffHook())
                {
                    resList.Add(callinfo);
                }
            }
            resList.Sort((CallInfo3CX x, CallInfo3CX y) => x.ReceiveID.CompareTo(y.ReceiveID));
            return resList;
        }

        /// <summary>
        /// Every tracked call in any state, oldest first; the hold button falls back to this list
        /// when nothing is active.
        /// </summary>
        private List<CallInfo3CX> GetALLCallSorted()
        {
            List<CallInfo3CX> resList = new List<CallInfo3CX>();
            foreach (CallInfo3CX callinfo in mapCallInfo.Values)
            {
                resList.Add(callinfo);
            }
            resList.Sort((CallInfo3CX x, CallInfo3CX y) => x.ReceiveID.CompareTo(y.ReceiveID));
            return resList;
        }

        /// <summary>
        /// With bForce, each device gets the current mute state. Without it, a device is written
        /// only when there is an active call and its mute differs from bOldMute. Having no active
        /// call counts as unmuted.
        /// </summary>
        private void UpdateMuteToDev(List<IDevice> devList, bool bForce, bool bOldMute)
        {
            var activeCall = GetActiveCall();
            bool bActiveCall = activeCall != null;
            bool bMute = bActiveCall ? activeCall.IsMuted : false;
            Loglog(string.Format("UpdateMuteStatus {0} {1} {2} {3}",bForce,bOldMute, bMute, bActiveCall));
            foreach (var dev in devList)
            {
                if (bForce)
                {
                    dev.SetMute(bMute);
                }
                else if (bMute != bOldMute && bActiveCall)
                {
                    dev.SetMute(bMute);
                }
            }
        }

        /// <summary>
        /// Ringing, hold and off-hook are recomputed from the call map. With bForce, all three are
        /// written to every device; otherwise only the ones that differ from the old values passed
        /// in are written.
        /// </summary>
        private void UpdateStatusToDev(List<IDevice> devList, bool bForce, bool bOldOfhook, bool bOldHold, bool bOldRing)
        {
            bool bRinging = IsRinging();
            bool bHasOffHook = IsHasOffHook();
            bool bHasHold = IsHasHold();
            Loglog(string.Format("UpdateStatusToDev bOldOfhook {0} bOldHold {1} bOldRing {2} bRinging {3} bHasOffHook {4} bHasHold {5} bForce{6}", bOldOfhook, bOldHold, bOldRing, bRinging, bHasOffHook, bHasHold, bForce));
            foreach (var dev in devList)
            {
                if (bForce)
                {
                    dev.SetRing(bRinging);
                    dev.SetHold(bHasHold);
                    dev.SetOffHook(bHasOffHook);
                }
                else
                {
                    if (bRinging != bOldRing)
                        dev.SetRing(bRinging);
                    if (bHasHold != bOldHold)
                        dev.SetHold(bHasHold);
                    if (bHasOffHook != bOldOfhook)
                        dev.SetOffHook(bHasOffHook);
                }
            }
        }
        /// <summary>
        /// Takes a snapshot of the derived states, applies the change, then pushes to the devices,
        /// all inside one lock, so a button press never sees a half-updated map.
        /// </summary>
        private void OnCallStatusChanged(object sender, CallStatus callInfo)
        {
            Loglog("OnCallStatusChanged " + callInfo);
            lock (lockobj)
            {
                // These must be read before the map changes, because they are the old values
                // passed to the update methods.
                bool bOldRinging = IsRinging();
                bool bOldHasOffhook = IsHasOffHook();
                bool bOldHasHold = IsHasHold();
                bool bOldMute = IsMuted();

                //check 3cx call end
                if (callInfo.State == CallState.Ended)
                {
                    // Remove does nothing for an id that was never tracked.
                    mapCallInfo.Remove(callInfo.CallID);
                }
                else
                {
                    //update callinfo
                    CallInfo3CX callInfo3CX = new CallInfo3CX();
                    callInfo3CX.CallID = callInfo.CallID;
                    callInfo3CX.Incoming = callInfo.Incoming;
                    callInfo3CX.IsHold = callInfo.IsHold;
                    callInfo3CX.IsMuted = callInfo.IsMuted;
                    callInfo3CX.State = callInfo.State;
                    // An existing call keeps its ReceiveID, so its place in arrival order survives
                    // updates. For example, calls A and B get 0 and 1, and A stays 0 after being
                    // held and resumed.
                    if (mapCallInfo.ContainsKey(callInfo3CX.CallID))
                    {
                        callInfo3CX.ReceiveID = mapCallInfo[callInfo3CX.CallID].ReceiveID;
                        mapCallInfo[callInfo3CX.CallID] = callInfo3CX;
                    }
                    else
                    {
                        // A new call takes the next arrival number.
                        callInfo3CX.ReceiveID = iReceiveID++;
                        mapCallInfo.Add(callInfo3CX.CallID, callInfo3CX);
                    }
                    // The number of the latest outgoing call becomes the target of the redial
                    // button.
                    if (callInfo.State == CallState.Dialing)
                    {
                        strRedialUserExtn = callInfo.OtherPartyNumber;
                    }
                }
                Loglog(string.Format("CallID {0} Incoming{1} IsHold{2} IsMuted{3} State{4} ",callInfo.CallID, callInfo.Incoming, callInfo.IsHold, callInfo.IsMuted, callInfo.State));

                //maybe pressdown mute mutton, update led
                UpdateStatusToDev(mapDevice.Values.ToList(), true, bOldHasOffhook, bOldHasHold, bOldRinging);
                UpdateMuteToDev(mapDevice.Values.ToList(), true, bOldMute);
            }
        }

        private void OnMyPhoneStatusChanged(object sender, MyPhoneStatus phoneInfo)
        {
            Loglog("OnMyPhoneStatusChanged" + phoneInfo);
        }

        private void OnFirstScanDone(object sender, EventArgs e)
        {
            Loglog("OnFirstScanDone");
        }

        /// <summary>
        /// Removing an id that was never added, such as an unnamed device skipped at attach, has no
        /// effect.
        /// </summary>
        private void DeviceDetached(object sender, DeviceRemovedEventArgs deviceRemovedEventArgs)
        {
            lock (lockobj)
            {
                int deviceId = deviceRemovedEventArgs.DeviceId;
                Loglog(string.Format("DeviceDetached Deviceid {0}", deviceId));
                mapDevice.Remove(deviceId);
            }
        }

        /// <summary>
        /// Devices with an empty name are ignored. The device id must not already be in mapDevice,
        /// because Dictionary.Add throws on a duplicate key. The new device then gets the full
        /// current ring, hold, off-hook and mute state, so its indicators match calls already in
        /// progress.
        /// </summary>
        private void DeviceAttached(object sender, DeviceAddedEventArgs deviceAddedEventArgs)
        {
            lock (lockobj)
            {
                IDevice device = deviceAddedEventArgs.Device;
                if (string.IsNullOrEmpty(device.Name))
                {
                    return;
                }

                Loglog(string.Format("DeviceAttached Deviceid {0} devicename {1}", device.DeviceId, device.Name));
                mapDevice.Add(device.DeviceId, device);

                List<IDevice> newAttachDev = new List<IDevice>();
                newAttachDev.Add(device);

                UpdateStatusToDev(newAttachDev, true, false, false, false);

                UpdateMuteToDev(newAttachDev, true, false);
            }
        }

        private void ButtonInDataRawHid(object sender, RawButtonInputEventArgs rawEventArgs)
        {
        }

        /// <summary>
        /// These wrappers forward requests to the call handler; all of them except Activate also
        /// log the request.
        /// </summary>
        private void Activate(string callId)
        {
            callHandler.Activate(callId);
        }

        private void DropCall(string callId)
        {
            Loglog(string.Format("DropCall {0}", callId));
            callHandler.DropCall(callId);
        }

        private void Hold(string callId, bool holdOn)
        {
            Loglog(string.Format("Hold {0} {1}", callId, holdOn));
            callHandler.Hold(callId, holdOn);
        }

        private CallStatus MakeCall(string destination)
        {
            Loglog(string.Format("MakeCall {0} ", destination));
            return callHandler.MakeCall(destination);
        }

        private void Mute(string callId)
        {
            Loglog(string.Format("Mute {0} ", callId));
            callHandler.Mute(callId);
        }

        private void Show(Views view, ShowOptions options)
        {
            Loglog(string.Format("Show {0} {1} ", view, options));
            callHandler.Show(view, options);
        }

        /// <summary>
        /// Set from OtherPartyNumber each time a call reports Dialing; null until the first
        /// outgoing call.
        /// </summary>
        private string strRedialUserExtn;

        /// <summary>
        /// Maps device buttons to call actions. value is 1 for a press and 0 for a release, and
        /// only the off-hook button acts on a release.
        /// </summary>
        private void ButtonInDataTranslated(object sender, TranslatedButtonInputEventArgs transEventArgs)
        {

            // Checked before the lock is taken; with no handler, the event is logged and dropped.
            if(callHandler == null)
            {
                Loglog("No valide callhandler ignore hid event");
                return;
            }
            HidInputDef btnid = transEventArgs.ButtonId;
            int value = transEventArgs.Value ? 1 : 0;
            Loglog(string.Format("ButtonInDataTranslated {0} {1}", btnid, value));

            lock (lockobj)
            {
                //Mute button
                if (transEventArgs.ButtonId == HidInputDef.BTN_CS_MUTE && value == 1)
                { //only mute active call
                    // The call is chosen by GetActiveCall, so with several active calls the choice
                    // follows dictionary order, not arrival order.
                    CallInfo3CX activeCall = GetActiveCall();
                    if (activeCall != null)
                    {
                        Loglog(string.Format("Mute Action {0}", activeCall.CallID));
                        Mute(activeCall.CallID);
                    }
                    else
                    {
                        Loglog("No active call ignore mute event");
                    }
                }
                //off/on hook, answer or end call
                else if (transEventArgs.ButtonId == HidInputDef.BTN_CS_OFF_HOOK)
                {
                    // A press answers the oldest ringing call. With no tracked calls at all, it
                    // opens the recent calls view. If calls exist but none is ringing, it does
                    // nothing.
                    if (value == 1)
                    {
                        //takeover the ringing call
                        List<CallInfo3CX> ringCallList = GetRingingCallSorted();
                        if (ringCallList != null && ringCallList.Count() > 0)
                        {
                            CallInfo3CX callinfo = ringCallList[0];
                            Activate(callinfo.CallID);
                        }
                        //show the call list when idle
                        else if (mapCallInfo.Count() == 0)
                        {
                            Show(Views.CallRecentList, ShowOptions.Default);
                        }
                    }
                    else if (value == 0)
                    {
                        //end the active call
                        if (GetRingingCallSorted().Count() > 0)
                        {
                            // A release while any call is ringing is ignored, so going on-hook
                            // never drops anything while a call is waiting.
                            Loglog("Ignore offhook 0 end call req with ringcall");
                            return;
                        }

                        // Drops the oldest off-hook call, which may be a held one if it arrived
                        // first.
                        List<CallInfo3CX> activecallInfoList = GetOffHookCallSorted();
                        Loglog(string.Format("activeCalls count {0}", activecallInfoList.Count()));

                        if (activecallInfoList.Count() > 0)
                        {
                            DropCall(activecallInfoList[0].CallID);
                        }
                    }
                }
                //cancel call
                else if (transEventArgs.ButtonId == HidInputDef.BTN_CS_NumberUp && value == 1)
                {
                    //reject the ringing call, otherwise end the offhook call
                    List<CallInfo3CX> ringCallList = GetRingingCallSorted();
                    // Rejects the oldest ringing call if there is one; otherwise ends the oldest
                    // off-hook call, so presses clear ringing calls before connected ones.
                    if (ringCallList.Count() > 0)
                    {
                        CallInfo3CX callinfo = ringCallList[0];
                        DropCall(callinfo.CallID);
                    }
                    else
                    {
                        List<CallInfo3CX> activecallInfoList = GetOffHookCallSorted();

                        if (activecallInfoList.Count() > 0)
                        {
                            DropCall(activecallInfoList[0].CallID);
                        }
                    }
                }
                //hold
                else if (transEventArgs.ButtonId == HidInputDef.BTN_CS_HOLD && value == 1)
                {
                    //get the first ringing call
                    List<CallInfo3CX> ringCallList = GetRingingCallSorted();

                    // Priority is: answer the oldest ringing call, else hold the oldest active
                    // call, else unhold the oldest tracked call. For example, with A held and B
                    // connected, a press holds B; a second press finds nothing active and unholds
                    // A, which has the lower ReceiveID.
                    if (ringCallList.Count() > 0)
                    {
                        //takeover the first ringing call first
                        CallInfo3CX ringcallInfo = ringCallList[0];
                        Activate(ringcallInfo.CallID);
                    }
                    else
                    {
                        //get first active call, then toggle the hold
                        List<CallInfo3CX> activecallInfoList = GetActiveCallSorted();
                        if (activecallInfoList.Count() > 0)
                        {
                            Hold(activecallInfoList[0].CallID, true);
                        }
                        else
                        {
                            //get first unactive call then unhold it
                            List<CallInfo3CX> allCallList = GetALLCallSorted();
                            // This list is not limited to held calls, so the oldest call in any
                            // state is the one sent Hold false.
                            if (allCallList.Count() > 0)
                            {
                                Hold(allCallList[0].CallID, false);
                            }
                        }
                    }
                }
                //redial
                else if (HidInputDef.BTN_CS_REDIAL == transEventArgs.ButtonId && value == 1)
                {
                    // Redial works only once some call has reported Dialing since the plugin
                    // started.
                    if (!string.IsNullOrEmpty(strRedialUserExtn))
                    {
                        MakeCall(strRedialUserExtn);
                    }
                    else
                    {
                        Loglog("strRedialUserExtn is empty or null");
                    }
                }
            }
        }
    }
}
