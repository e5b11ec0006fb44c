using System.Collections.Generic;
using System.Management;
using Io.Prilavo.Windows.Agent.Background.Service.Model;

namespace Io.Prilavo.Windows.Agent.Background.Service.Util
{
    /// <summary>
    /// The one place the values from the UI app, the current token and the running event watchers
    /// are kept for the whole service.
    /// </summary>
    internal class ServiceDataHolder
    {
        /// <summary>
        /// Built with the class, so GetInstance never returns null and every caller shares this one
        /// object.
        /// </summary>
        private static readonly ServiceDataHolder instance = new ServiceDataHolder();

        /// <summary>
        /// Each value stays null until its setter is called.
        /// </summary>
        private string gatewayBaseUri;
        private string managementBaseUri;
        private string deviceId;
        private string packageFamilyName;
        private Token token;
        /// <summary>
        /// The getters hand out these lists themselves, not copies, so what a caller adds or
        /// removes is seen everywhere; the tests add managed apps this way.
        /// </summary>
        private readonly List<ManagementEventWatcher> watchers = new List<ManagementEventWatcher>();
        /// <summary>
        /// A ManagedApp maps a process file name, TitleName, to the DisplayName that pending events
        /// report; other apps get no name there.
        /// </summary>
        private readonly List<ManagedApp> managedApps = new List<ManagedApp>();

        private ServiceDataHolder()
        {
        }

        public static ServiceDataHolder GetInstance()
        {
            return instance;
        }

        public void SetGatewayBaseUri(string gatewayBaseUri)
        {
            this.gatewayBaseUri = gatewayBaseUri;
        }

        public string GetGatewayBaseUri()
        {
            return gatewayBaseUri;
        }

        public void SetManagementBaseUri(string managementBaseUri)
        {
            this.managementBaseUri = managementBaseUri;
        }

        public string GetManagementBaseUri()
        {
            return managementBaseUri;
        }

        public void SetDeviceId(string deviceId)
        {
            this.deviceId = deviceId;
        }

        public string GetDeviceId()
        {
            return deviceId;
        }

        public void SetPackageFamilyName(string packageFamilyName)
        {
            this.packageFamilyName = packageFamilyName;
        }

        public string GetPackageFamilyName()
        {
            return packageFamilyName;
        }

        public void SetToken(Token token)
        {
            this.token = token;
        }

        public Token GetToken()
        {
            return token;
        }

        /// <summary>
        /// The client credentials are those the current token was issued with, null before any.
        /// </summary>
        public string GetClientCredentials()
        {
            return token?.ClientCredentials;
        }

        public List<ManagementEventWatcher> getWatchers()
        {
            return watchers;
        }

        public List<ManagedApp> GetManagedAppList()
        {
            return managedApps;
        }
    }
}
