using System;
using System.Management;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Io.Prilavo.Windows.Agent.Background.Service.Util;

namespace Io.Prilavo.Windows.Agent.Background.Service.EventMgt
{
    /// <summary>
    /// Stores each process start and stop trace as an app event, timed when it arrives.
    /// </summary>
    internal class AppStateEventManager
    {
        public const string APP_OPEN = "APP_OPEN";
        public const string APP_CLOSE = "APP_CLOSE";

        public void ProcessStartEventArrived(object sender, EventArrivedEventArgs e)
        {
            StoreEvent(APP_OPEN, e);
        }

        public void ProcessStopEventArrived(object sender, EventArrivedEventArgs e)
        {
            StoreEvent(APP_CLOSE, e);
        }

        /// <summary>
        /// This runs on the watcher's thread, so a failure is logged rather than thrown there.
        /// </summary>
        private void StoreEvent(string eventType, EventArrivedEventArgs e)
        {
            try
            {
                AppEvent appEvent = new AppEvent()
                {
                    eventType = eventType,
                    relatedApp = e.NewEvent["ProcessName"].ToString(),
                    eventDateTime = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString()
                };
                new EventInfoDAO().InsertEventData(appEvent);
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("Failed to store app event: " + ex.Message);
            }
        }
    }
}
