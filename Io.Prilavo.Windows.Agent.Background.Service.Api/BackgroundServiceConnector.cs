/*
 * Each incoming service-contract call raises the matching event with its arguments passed through
 * unchanged. A call made while no handler is subscribed does nothing.
 */
using System;
using System.ServiceModel;

namespace Io.Prilavo.Windows.Agent.Background.Service.Api
{
    /// <summary>
    /// With a single instance, every client call reaches this one object, so handlers subscribed by
    /// the host see all calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class BackgroundServiceConnector : IBackgroundServiceConnector
    {
        public event ServiceConnectionHandler ConnectionEvent;
        public event AuthenticationEventHandler AuthHandler;
        public event AppWindowFocusChangeEventHandler FocusHandler;

        public void AuthenticateWithoutToken()
        {
            this.AuthHandler?.Invoke();
        }

        public void NotifyWindowFocusChange(string appTitle, int processId)
        {
            this.FocusHandler?.Invoke(appTitle, processId);
        }

        public void StartService(string token, string gatewayUri, string managementUri, string deviceId, string packageFamilyName)
        {
            this.ConnectionEvent?.Invoke(token, gatewayUri, managementUri, deviceId, packageFamilyName);
        }
    }
}
