using System;
using System.Collections.Generic;

namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// One update that is not installed, as the Windows Update Agent describes it.
    /// </summary>
    public class WindowsUpdate
    {
        public string UpdateID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> Categories { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>
        /// False for every update CheckForUpdates returns, since it searches IsInstalled=0.
        /// </summary>
        public bool IsInstalled { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsUninstallable { get; set; }
        public DateTime LastDeploymentChangeTime { get; set; }
        public decimal MaxDownloadSize { get; set; }
        public string SupportUrl { get; set; }
        /// <summary>
        /// Type and DownloadPriority hold the names of the Windows Update enum values.
        /// </summary>
        public string Type { get; set; }
        public string DownloadPriority { get; set; }
    }
}
