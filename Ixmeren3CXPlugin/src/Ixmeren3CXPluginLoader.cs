/*
 * Host entry points found by attribute: the initializer builds and starts one plugin instance, and
 * the dispose hook shuts it down.
 */
using MyPhonePlugins;
namespace Ixmeren3CXPlugin
{
    [CRMPluginLoader]
    public class Ixmeren3CXPluginLoader
    {
        static Ixmeren3CXPlugin instance;

        [CRMPluginInitializer]
        public static void Loader(IMyPhoneCallHandler callHandler)
        {
            instance = new Ixmeren3CXPlugin(callHandler);
            instance.Init();
        }

        [CRMPluginDispose]
        public static void Unloader()
        {
            if (instance != null)
            {
                instance.UnInit();
            }
        }

    }
}
