/*
 * Shared constants for endpoints, file locations, database and log names, JSON request keys, and
 * the operation codes that StartSyncWithServer matches.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service
{
    class ServiceConstants
    {
        public const string baseURI = "https://dev.abc.com";        //Configure here
        public const string contentType = "application/json";
        /// <summary>
        /// Ends with '?' because GetTokenFromConfigEndpoint appends its "properties=" query
        /// directly.
        /// </summary>
        public const string apiURI = "api/device-mgt-config/v1.0/configurations?";
        public const string tokenFileLocation = "C://Program Files//Token.txt";
        public const string EVENT_RESPONSE_KEY = "windows-event-response";
        public const string EVENT_DIRECTORY = "C://Prilavo//";
        public const string EVENT_LOG_FILE_NAME = "ServiceEventData.txt";
        public const string UI_EVENT_LOG_FILE_NAME = "EventData.txt";
        public const string AGENT_DATABASE_NAME = "PrilavoWindowsAgentDatabase.sqlite3";
        public const string OPERATION_RESPONSE_KEY = "windows-operation-response";
        /// <summary>
        /// Operation codes are compared with Equals against Operation.code, so a match must be
        /// exact and case-sensitive.
        /// </summary>
        public const string DEVICE_AGENT_INFO = "DEVICE_AGENT_INFO";
        public const string REMOTE_CONNECT = "REMOTE_CONNECT";
        public const string OS_UPDATES_INFO = "OS_UPDATES_INFO";
        public const string INSTALL_STORE_APPLICATION = "INSTALL_STORE_APPLICATION";
        public const string UNINSTALL_STORE_APPLICATION = "UNINSTALL_STORE_APPLICATION";
        public const string DEVICE_CERTIFICATE_PASSWORD = "<DEVICE_CERTIFICATE_PASSWORD>";
        public const string UWP_PACKAGE_FAMILY_NAME = "WindowsAgent_gb3rxaghv37ag";
    }
}
