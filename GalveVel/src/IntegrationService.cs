/*
 * Forwards each integration call directly to the native SDK: connecting to and disconnecting from
 * IxmerenConnecter with a guid and softphone name, reporting softphone readiness, and querying
 * softphone focus. No state is kept here.
 */
using GalveVel.Interop;

namespace GalveVel
{
    internal class IntegrationService : IIntegrationService
    {
        #region IIntegrationService

        public bool ConnectToIxmerenConnecter(string guid, string softphoneName)
        {
            return SdkNative.Ixmeren_ConnectToIxmerenConnecter(guid, softphoneName);
        }

        public void DisconnectFromIxmerenConnecter()
        {
            SdkNative.Ixmeren_DisconnectFromIxmerenConnecter();
        }

        public void SetSoftphoneReady(bool isReady)
        {
            SdkNative.Ixmeren_SetSoftphoneReady(isReady);
        }

        public bool IsSoftphoneInFocus()
        {
            return SdkNative.Ixmeren_IsSoftphoneInFocus();
        }

        #endregion
    }
}
