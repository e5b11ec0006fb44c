/*
 * Defines the key names for the per-interface map that NetworkService.activeNetworkInterface fills
 * and that the DEVICE_AGENT_INFO operation sends back to the server. The string values, not the
 * constant names, are what the server receives.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service
{
    class NetworkConstants
    {
        public const string WIN_NETWORK_TYPE = "NETWORK_TYPE";
        public const string WIN_NETWORK_INTERFACE_TYPE = "NETWORK_INTERFACE_TYPE";
        public const string WIN_NETWORK_SPEED = "NETWORK_SPEED";
        public const string WIN_NETWORK_BYTE_RECEIVED = "NETWORK_BYTE_RECEIVED";
        public const string WIN_NETWORK_BYTE_SENT = "NETWORK_BYTE_SENT";
        public const string WIN_NETWORK_SUPPORT = "NETWORK_SUPPORT";
        public const string WIN_NETWORK_PHYSICAL_ADDRESS = "NETWORK_PHYSICAL_ADDRESS";
        public const string WIN_NETWORK_SSID = "NETWORK_SSID";
        public const string WIN_NETWORK_BSSID = "NETWORK_BSSID";
        public const string WIN_NETWORK_GUID = "NETWORK_GUID";
        /// <summary>
        /// From here on, several values drop the "NETWORK_" prefix that the constant names suggest,
        /// so the key names cannot be derived from the constant names.
        /// </summary>
        public const string WIN_NETWORK_SIGNAL_STRENGTH = "SIGNAL_STRENGTH";
        public const string WIN_NETWORK_STATE = "NETWORK_STATE";
        public const string WIN_NETWORK_DESCRIPTION = "DESCRIPTION";
        public const string WIN_NETWORK_RADIO_TYPE = "RADIO_TYPE";
        public const string WIN_NETWORK_AUTHENTICATION = "NETWORK_AUTHENTICATION";
        public const string WIN_NETWORK_RECEIVE_RATE = "RECEIVE_RATE";
        public const string WIN_NETWORK_TRANSMIT_RATE = "TRANSMIT_RATE";
    }
}
