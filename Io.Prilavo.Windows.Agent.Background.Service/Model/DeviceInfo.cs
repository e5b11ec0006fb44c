using System.Collections.Generic;

namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    public class DeviceInfo
    {
        /// <summary>
        /// Its name is the JSON key, deviceDetailsMap, that the details are sent under.
        /// </summary>
        public Dictionary<string, string> deviceDetailsMap { get; set; }
    }
}
