/*
 * Declares the three operations that clients may call, and the delegate types the implementing
 * connector raises for each of them.
 */
using System.ServiceModel;

namespace Io.Prilavo.Windows.Agent.Background.Service.Api
{
    /// <summary>
    /// The first argument carries the token passed to StartService; only its name differs.
    /// </summary>
    public delegate void ServiceConnectionHandler(string adminToken, string gatewayUri, string managementUri, string deviceId, string packageFamilyName);

    public delegate void AppWindowFocusChangeEventHandler(string appTitle, int processId);

    public delegate void AuthenticationEventHandler();

    [ServiceContract]
    public interface IBackgroundServiceConnector
    {
        [OperationContract]
        void StartService(
            string token,
            string gatewayUri,
            string managementUri,
            string deviceId,
            string packageFamilyName);

        [OperationContract]
        void AuthenticateWithoutToken();

        [OperationContract]
        void NotifyWindowFocusChange(string appTitle, int processId);
    }
}
