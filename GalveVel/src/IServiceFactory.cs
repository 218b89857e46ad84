namespace GalveVel
{
    /// <summary>
    /// Creates the services of the SDK, which starts with the app id and configuration set here.
    /// </summary>
    public interface IServiceFactory
    {
        void SetAppId(string appId);

        void SetConfigurationParameters(IConfigurationParams configurationParams);

        IDeviceService CreateDeviceService();

        IIntegrationService CreateIntegrationService();

        /// <summary>
        /// Writes one line into the SDK's log.
        /// </summary>
        void PrintSDKLog(string log);
    }
}
