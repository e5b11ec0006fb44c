using System;
using System.ServiceModel;
using System.ServiceProcess;
using Io.Prilavo.Windows.Agent.Background.Service.Api;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    /// <summary>
    /// The Windows service. On start it prepares the database, starts watching apps open and
    /// close, opens the endpoint the UI app calls, and starts the 30-second sync.
    /// </summary>
    public class BackgroundService : ServiceBase
    {
        public const string SERVICE_NAME = "PrilavoWindowsAgentService";
        public const string SERVICE_URI = "http://localhost:8733/" + SERVICE_NAME;

        private ServiceHost serviceHost;

        public BackgroundService()
        {
            ServiceName = SERVICE_NAME;
        }

        protected override void OnStart(string[] args)
        {
            // The tables come first because the monitors started below write events; a table that
            // exists is left as it is, so a restart keeps its rows.
            new EnrollmentDAO().CreateEnrollmentTable();
            new EventInfoDAO().CreateEventTable();

            CommunicationService communicationService = new CommunicationService();
            DeviceEventManager deviceEventManager = new DeviceEventManager();
            BackgroundServiceConnector connector = new BackgroundServiceConnector();
            // A ServiceHost given an object serves every call with that one instance, so these
            // handlers are the ones the UI app's calls reach. They are attached before Open, so no
            // call arrives without them.
            connector.ConnectionEvent += communicationService.StartCommunication;
            connector.AuthHandler += communicationService.DoAuthenticate;
            connector.FocusHandler += deviceEventManager.OnWindowFocusChanged;
            deviceEventManager.StartAppOpenMonitoring();
            deviceEventManager.StartAppCloseMonitoring();
            serviceHost = new ServiceHost(connector, new Uri(SERVICE_URI));
            serviceHost.AddServiceEndpoint(typeof(IBackgroundServiceConnector), new BasicHttpBinding(), "");
            serviceHost.Open();

            MessageSyncService messageSyncService = new MessageSyncService();
            // StartSync gets null when no MAC address is found.
            messageSyncService.StartSync(messageSyncService.GetMacAddress()?.ToString());
        }

        protected override void OnStop()
        {
            DeviceEventManager.StopEventMonitoring();
            // After Close, calls to SERVICE_URI fail with EndpointNotFoundException.
            serviceHost.Close();
        }
    }
}
