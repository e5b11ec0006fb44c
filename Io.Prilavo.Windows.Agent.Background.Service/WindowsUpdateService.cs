using System.Collections.Generic;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using WUApiLib;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    /// <summary>
    /// Asks the Windows Update Agent, over COM, for the updates that are not installed. The search
    /// blocks until the system service answers.
    /// </summary>
    class WindowsUpdateService
    {
        public List<WindowsUpdate> CheckForUpdates()
        {
            IUpdateSession session = new UpdateSession();
            IUpdateSearcher searcher = session.CreateUpdateSearcher();
            // Only updates that are not installed are returned. A failed search throws a
            // COMException here, which this method does not catch.
            ISearchResult result = searcher.Search("IsInstalled=0");

            List<WindowsUpdate> updates = new List<WindowsUpdate>();
            // No pending updates gives an empty list.
            foreach (IUpdate update in result.Updates)
            {
                // Categories keep only their names.
                List<string> categories = new List<string>();
                foreach (ICategory category in update.Categories)
                {
                    categories.Add(category.Name);
                }
                updates.Add(new WindowsUpdate()
                {
                    UpdateID = update.Identity.UpdateID,
                    Title = update.Title,
                    Description = update.Description,
                    Categories = categories,
                    IsDownloaded = update.IsDownloaded,
                    IsHidden = update.IsHidden,
                    IsInstalled = update.IsInstalled,
                    IsMandatory = update.IsMandatory,
                    IsUninstallable = update.IsUninstallable,
                    LastDeploymentChangeTime = update.LastDeploymentChangeTime,
                    MaxDownloadSize = update.MaxDownloadSize,
                    SupportUrl = update.SupportUrl,
                    Type = update.Type.ToString(),
                    DownloadPriority = update.DownloadPriority.ToString()
                });
            }
            return updates;
        }
    }
}
