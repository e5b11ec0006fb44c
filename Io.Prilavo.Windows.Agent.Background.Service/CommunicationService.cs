using Io.Prilavo.Windows.Agent.Background.Service.Util;
using System.ServiceModel;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    internal class CommunicationService
    {
        /// <summary>
        /// This must run before AuthenticationService is constructed, because that class reads the
        /// gateway URI set here. Until authentication replaces it, the stored token wraps only the
        /// admin token.
        /// </summary>
        public void StartCommunication(string adminToken, string gatewayUri, string managementUri, string deviceId, string packageFamilyName)
        {
            ServiceDataHolder.GetInstance().SetGatewayBaseUri(gatewayUri);
            ServiceDataHolder.GetInstance().SetManagementBaseUri(managementUri);
            ServiceDataHolder.GetInstance().SetDeviceId(deviceId);
            ServiceDataHolder.GetInstance().SetPackageFamilyName(packageFamilyName);
            Token token = new Token(adminToken);
            ServiceDataHolder.GetInstance().SetToken(token);
            LogUtil.WriteLog("Connected with UI App with package name - " + packageFamilyName);
        }

        public void DoAuthenticate()
        {
            LogUtil.WriteLog("Connected with UI App ");
        }
    }
}
