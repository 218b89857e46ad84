// Stand-in for the 3CX desktop client, which cannot be had here: it loads the plugins beside it as
// the client does, prints each request a plugin makes, and turns the lines it reads into call and
// phone events; every other line goes to the Ixmeren device stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using MyPhonePlugins;

namespace MyPhoneHost
{
    class Program : IMyPhoneCallHandler
    {
        [DllImport("libixmeren", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StubDevice_Input(string line);

        public event EventHandler<CallStatus> OnCallStatusChanged;
        public event EventHandler<MyPhoneStatus> OnMyPhoneStatusChanged;

        private int _madeCalls;

        #region IMyPhoneCallHandler

        public void Activate(string callId) => Console.WriteLine("Activate " + callId);

        public void DropCall(string callId) => Console.WriteLine("DropCall " + callId);

        public void Hold(string callId, bool holdOn) => Console.WriteLine($"Hold {callId} {holdOn}");

        public void Mute(string callId) => Console.WriteLine("Mute " + callId);

        public void Show(Views view, ShowOptions options) => Console.WriteLine($"Show {view} {options}");

        public CallStatus MakeCall(string destination)
        {
            Console.WriteLine("MakeCall " + destination);
            return new CallStatus { CallID = "out" + ++_madeCalls, State = CallState.Dialing, OtherPartyNumber = destination };
        }

        #endregion

        static void Main()
        {
            var host = new Program();
            var plugins = FindPlugins();
            Invoke<CRMPluginInitializerAttribute>(plugins, host);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                host.Handle(line.Trim());
            }

            Invoke<CRMPluginDisposeAttribute>(plugins);
        }

        /// <summary>
        /// The classes marked [CRMPluginLoader] in the assemblies beside the host.
        /// </summary>
        static List<Type> FindPlugins()
        {
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .SelectMany(path => Assembly.LoadFrom(path).GetTypes())
                .Where(type => type.IsDefined(typeof(CRMPluginLoaderAttribute), false))
                .ToList();
        }

        static void Invoke<TAttribute>(List<Type> plugins, params object[] arguments) where TAttribute : Attribute
        {
            foreach (var method in plugins.SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if (method.IsDefined(typeof(TAttribute), false))
                {
                    method.Invoke(null, arguments);
                }
            }
        }

        /// <summary>
        /// call &lt;id&gt; &lt;State&gt; [&lt;number&gt;] [incoming] [hold] [muted], status &lt;MyPhoneStatus&gt;, or a device line.
        /// </summary>
        void Handle(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count >= 3 && words[0] == "call")
            {
                if (!Enum.TryParse(words[2], out CallState state))
                {
                    Console.WriteLine("unknown state " + words[2]);
                    return;
                }
                var flags = words.Skip(3).ToList();
                OnCallStatusChanged?.Invoke(this, new CallStatus
                {
                    CallID = words[1],
                    State = state,
                    Incoming = flags.Remove("incoming"),
                    IsHold = flags.Remove("hold"),
                    IsMuted = flags.Remove("muted"),
                    OtherPartyNumber = flags.FirstOrDefault()
                });
            }
            else if (words.Count == 2 && words[0] == "status")
            {
                if (!Enum.TryParse(words[1], out MyPhoneStatus status))
                {
                    Console.WriteLine("unknown status " + words[1]);
                    return;
                }
                OnMyPhoneStatusChanged?.Invoke(this, status);
            }
            else if (words.Count > 0)
            {
                if (!StubDevice_Input(line))
                {
                    Console.WriteLine("unknown line: " + line);
                }
                // The device's events reach the plugin on the thread pool: give them the moment a
                // person takes to type the next line.
                Thread.Sleep(200);
            }
        }
    }
}
