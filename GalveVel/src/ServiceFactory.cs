/*
 * Stores the app id and configuration until CreateDeviceService reads them, so both setters must
 * run first to take effect. Each Create call makes a new service, and later setter calls do not
 * reach services already made. PrintSDKLog goes straight to the native log.
 */
using GalveVel.Interop;

namespace GalveVel
{
    public class ServiceFactory : IServiceFactory
    {
        #region IServiceFactory

        private string _appId;
        private IConfigurationParams _configurationParams;

        public void SetAppId(string appId)
        {
            _appId = appId;
        }

        public void SetConfigurationParameters(IConfigurationParams configurationParams)
        {
            _configurationParams = configurationParams;
        }

        public IDeviceService CreateDeviceService()
        {
            return new DeviceService(_appId, _configurationParams);
        }

        public IIntegrationService CreateIntegrationService()
        {
            return new IntegrationService();
        }

        public void PrintSDKLog(string log)
        {
            SdkNative.Ixmeren_PrintSDKLog(log);
        }

        #endregion
    }
}
