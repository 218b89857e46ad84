/*
 * Stores the plugin's record of one call, with an arrival number, and classifies it: off-hook
 * means connected, dialing, waiting for a new party or transferring, and active means connected
 * and not held.
 */
using System;
using MyPhonePlugins;
namespace Ixmeren3CXPlugin
{
    class CallInfo3CX
    {
        private string _CallID;
        /// <summary>
        /// Arrival number set when the call is first seen and kept across status updates, so
        /// sorting by it puts the oldest call first.
        /// </summary>
        private Int64 _ReceiveID;
        private bool _Incoming;
        private bool _IsHold;
        private bool _IsMuted;
        private CallState _State;
        public string CallID { get => _CallID; set => _CallID = value; }
        public Int64 ReceiveID { get => _ReceiveID; set => _ReceiveID = value; }
        public bool Incoming { get => _Incoming; set => _Incoming = value; }
        public bool IsHold { get => _IsHold; set => _IsHold = value; }
        public bool IsMuted { get => _IsMuted; set => _IsMuted = value; }
        public CallState State { get => _State; set => _State = value; }

        public bool InOffHook()
        {
            return (_State == CallState.Connected || _State == CallState.Dialing || _State == CallState.WaitingForNewParty || _State == CallState.TryingToTransfer);
        }

        public bool InActive()
        {
            return (_State == CallState.Connected && !IsHold);
        }
    }
}
