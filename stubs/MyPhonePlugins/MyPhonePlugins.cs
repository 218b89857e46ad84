// Stand-in for MyPhonePlugins, the plugin API assembly of the 3CX desktop client, which cannot be
// had here: only the types and members that the Ixmeren plugin uses.
using System;

namespace MyPhonePlugins
{
    /// <summary>
    /// The client's side of a plugin: call and phone events in, call requests out.
    /// </summary>
    public interface IMyPhoneCallHandler
    {
        event EventHandler<CallStatus> OnCallStatusChanged;
        event EventHandler<MyPhoneStatus> OnMyPhoneStatusChanged;

        void Activate(string callId);

        void DropCall(string callId);

        void Hold(string callId, bool holdOn);

        CallStatus MakeCall(string destination);

        void Mute(string callId);

        void Show(Views view, ShowOptions options);
    }

    public class CallStatus
    {
        public string CallID { get; set; }
        public bool Incoming { get; set; }
        public bool IsHold { get; set; }
        public bool IsMuted { get; set; }
        public CallState State { get; set; }
        public string OtherPartyNumber { get; set; }
    }

    public enum CallState
    {
        Ringing,
        Dialing,
        Connected,
        WaitingForNewParty,
        TryingToTransfer,
        Ended,
    }

    public enum MyPhoneStatus
    {
        LoggedIn,
        LoggedOut,
        NoConnection,
    }

    public enum Views
    {
        CallRecentList,
    }

    public enum ShowOptions
    {
        Default = 0,
    }

    /// <summary>
    /// Marks the class the client loads as a plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CRMPluginLoaderAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the static method the client calls with its call handler.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CRMPluginInitializerAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the static method the client calls when it unloads the plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CRMPluginDisposeAttribute : Attribute
    {
    }
}
