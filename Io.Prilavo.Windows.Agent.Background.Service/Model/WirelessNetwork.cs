namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// The values read from "netsh wlan show interfaces"; a value netsh does not print stays null.
    /// </summary>
    public class WirelessNetwork
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public string GUID { get; set; }
        public string Signal { get; set; }
        public string State { get; set; }
        public string Description { get; set; }
        public string RadioType { get; set; }
        public string Authentication { get; set; }
        public string ReceiveRateMbps { get; set; }
        public string TransmitRateMbps { get; set; }
    }
}
