/*
 * Collects details of the device's active network interfaces for the DEVICE_AGENT_INFO operation.
 * The interface list is captured when the object is created, and activeNetworkInterface builds a
 * fresh map for each qualifying interface. For wireless interfaces, wirelessNetworkData runs
 * "netsh wlan show interfaces", and specificDataFilter pulls one labelled value at a time out of
 * its text output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

using Io.Prilavo.Windows.Agent.Background.Service.Model;
using System.Net.Http;
using System.IO;
using System.Management;
using System.Diagnostics;
using Newtonsoft.Json;
using Io.Prilavo.Windows.Agent.Background.Service.Util;
using System.Security.Policy;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    class NetworkService
    {
        /// <summary>
        /// A snapshot taken at construction. StartSyncWithServer creates a new instance per sync,
        /// so each report reflects the interfaces at that moment.
        /// </summary>
        NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
        private WirelessNetwork wirelessNetwork;

        // create a map with all the network details.
        Dictionary<string, string> dataMap;

        /// <summary>
        /// Keeps only interfaces that are up and are neither loopback nor tunnel. Each match
        /// replaces dataMap, so the result describes the last match: with Ethernet and then Wi-Fi
        /// both up, the Wi-Fi map is returned. If nothing matches, it returns null.
        /// </summary>
        public Dictionary<string, string> activeNetworkInterface() {
            for (int i = 0; i < networks.Length; i++) {
                if (networks[i].NetworkInterfaceType != NetworkInterfaceType.Loopback && 
                    networks[i].NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    networks[i].OperationalStatus == OperationalStatus.Up) {

                    dataMap = new Dictionary<string, string>();
                    wirelessNetwork = new WirelessNetwork();
                    NetworkInterface ni = networks[i];

                    dataMap.Add(NetworkConstants.WIN_NETWORK_TYPE, ni.Name);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_PHYSICAL_ADDRESS, ni.GetPhysicalAddress().ToString());
                    dataMap.Add(NetworkConstants.WIN_NETWORK_INTERFACE_TYPE, ni.NetworkInterfaceType.ToString());
                    // Speed is reported in bits per second, and the byte counters come from the
                    // IPv4 statistics.
                    dataMap.Add(NetworkConstants.WIN_NETWORK_SPEED, ni.Speed.ToString());
                    dataMap.Add(NetworkConstants.WIN_NETWORK_BYTE_RECEIVED, ni.GetIPv4Statistics().BytesReceived.ToString());
                    dataMap.Add(NetworkConstants.WIN_NETWORK_BYTE_SENT, ni.GetIPv4Statistics().BytesSent.ToString());
                    // The result is "IPv4 IPv6", "IPv4", "IPv6", or an empty string.
                    string interfaceType = "";
                    if (ni.Supports(NetworkInterfaceComponent.IPv4)) {
                        interfaceType += "IPv4";
                    }
                    if (ni.Supports(NetworkInterfaceComponent.IPv6)) {
                        if (interfaceType.Length > 0)
                            interfaceType += " ";
                        interfaceType += "IPv6";
                    }
                    dataMap.Add(NetworkConstants.WIN_NETWORK_SUPPORT, interfaceType);

                    // Only a wireless interface gets data from netsh's WLAN output. Otherwise the
                    // wireless values added below are null.
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        wirelessNetworkData();
                    dataMap.Add(NetworkConstants.WIN_NETWORK_SSID, wirelessNetwork.SSID);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_BSSID, wirelessNetwork.BSSID);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_GUID, wirelessNetwork.GUID);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_SIGNAL_STRENGTH, wirelessNetwork.Signal);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_STATE, wirelessNetwork.State);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_DESCRIPTION, wirelessNetwork.Description);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_RADIO_TYPE, wirelessNetwork.RadioType);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_AUTHENTICATION, wirelessNetwork.Authentication);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_RECEIVE_RATE, wirelessNetwork.ReceiveRateMbps);
                    dataMap.Add(NetworkConstants.WIN_NETWORK_TRANSMIT_RATE, wirelessNetwork.TransmitRateMbps);
                }
            }

            return dataMap;
        }

        /// <summary>
        /// Fills wirelessNetwork from netsh's text output. Output is read to its end before
        /// WaitForExit, so netsh cannot block on a full pipe.
        /// </summary>
        private void wirelessNetworkData() {
            Process p = new Process();
            p.StartInfo.FileName = "netsh.exe";
            p.StartInfo.Arguments = "wlan show interfaces";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();

            string output = p.StandardOutput.ReadToEnd();

            // Each label is looked up anywhere in the whole output. With several wireless
            // adapters, every one of them gets the values that appear first.
            wirelessNetwork.SSID = specificDataFilter(output, "SSID");
            wirelessNetwork.BSSID = specificDataFilter(output, "BSSID");
            wirelessNetwork.GUID = specificDataFilter(output, "GUID");
            wirelessNetwork.Signal = specificDataFilter(output, "Signal");
            wirelessNetwork.State = specificDataFilter(output, "State");
            wirelessNetwork.Description = specificDataFilter(output, "Description");
            wirelessNetwork.RadioType = specificDataFilter(output, "Radio type");
            wirelessNetwork.Authentication = specificDataFilter(output, "Authentication");
            wirelessNetwork.ReceiveRateMbps = specificDataFilter(output, "Receive rate (Mbps)");
            wirelessNetwork.TransmitRateMbps = specificDataFilter(output, "Transmit rate (Mbps)");

            p.WaitForExit();
            p.Dispose();
        }

        /// <summary>
        /// Takes the text after the first ':' that follows the first occurrence of filter, up to
        /// the line end, trimmed. For example, "State : connected\r\n" gives "connected". It
        /// returns null when the label is absent, and because the search is for the first
        /// occurrence, "SSID" also matches inside "BSSID" if that appears first.
        /// </summary>
        private string specificDataFilter(string s, string filter) {
            string value = null;
            if (s.Contains(filter)) { // filter the specific types : SSID, Radio type, bssid
                value = s.Substring(s.IndexOf(filter));
                value = value.Substring(value.IndexOf(":"));
                value = value.Substring(1).Split('\n')[0].Trim();
            }
            return value;
        }
    }
}
