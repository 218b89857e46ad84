using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

// The device stand-in holds state for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixmeren.Tests
{
    /// <summary>
    /// The devices' side of the SDK stand-in, and bounded waits for what arrives on the thread pool.
    /// </summary>
    static class StubDevices
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [DllImport("libixmeren", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool StubDevice_Input(string line);

        [DllImport("libixmeren", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StubDevice_Lamps(int id);

        public static void Input(params string[] lines)
        {
            foreach (var line in lines)
            {
                Assert.True(StubDevice_Input(line), line);
            }
        }

        /// <summary>
        /// Detaches the test's devices, so the next test starts with none.
        /// </summary>
        public static void DetachAll()
        {
            for (var id = 1; id < 10; id++)
            {
                StubDevice_Input("detach " + id);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// What a test receives on other threads, kept apart by type, since the thread pool may
    /// hand on two events in either order.
    /// </summary>
    class Received
    {
        readonly ConcurrentDictionary<Type, BlockingCollection<object>> _byType = new ConcurrentDictionary<Type, BlockingCollection<object>>();

        BlockingCollection<object> Of(Type type) => _byType.GetOrAdd(type, _ => new BlockingCollection<object>());

        public void Add(object item) => Of(item.GetType()).Add(item);

        public T Next<T>()
        {
            Assert.True(Of(typeof(T)).TryTake(out var item, StubDevices.Timeout), "no " + typeof(T).Name);
            return (T)item;
        }

        /// <summary>
        /// Nothing more arrives within a short while.
        /// </summary>
        public void NoMore()
        {
            Thread.Sleep(300);
            Assert.All(_byType.Values, received => Assert.Empty(received));
        }
    }
}
