namespace GalveVel
{
    /// <summary>
    /// Links a softphone to the Ixmeren Connecter.
    /// </summary>
    public interface IIntegrationService
    {
        bool ConnectToIxmerenConnecter(string guid, string softphoneName);

        void DisconnectFromIxmerenConnecter();

        void SetSoftphoneReady(bool isReady);

        bool IsSoftphoneInFocus();
    }
}
