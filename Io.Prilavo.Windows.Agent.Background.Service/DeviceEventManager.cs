using System;
using System.Collections.Generic;
using System.Management;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;
using Io.Prilavo.Windows.Agent.Background.Service.EventMgt;
using Io.Prilavo.Windows.Agent.Background.Service.Util;
using Io.Prilavo.Windows.Agent.Background.Service.Model;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    public class DeviceEventManager
    {
        AppStateEventManager stateEventManager;
        EventInfoDAO eventInfoDAO;
        public DeviceEventManager() {
            stateEventManager = new AppStateEventManager();
        }

        public void StartAppOpenMonitoring() {
            // The watcher is kept in ServiceDataHolder so that StopEventMonitoring can reach it
            // later.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace WHERE ProcessName LIKE '%.exe'");
            ManagementEventWatcher monitor = new ManagementEventWatcher(query);
            monitor.EventArrived += new EventArrivedEventHandler(stateEventManager.ProcessStartEventArrived);
            monitor.Start();
            ServiceDataHolder.GetInstance().getWatchers().Add(monitor);
        }
        public void StartAppCloseMonitoring()
        {
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace WHERE ProcessName LIKE '%.exe'"); //Process exit trace
            ManagementEventWatcher monitor = new ManagementEventWatcher(query);
            monitor.EventArrived += new EventArrivedEventHandler(stateEventManager.ProcessStopEventArrived);
            monitor.Start();
            ServiceDataHolder.GetInstance().getWatchers().Add(monitor);
        }

        /// <summary>
        /// The watchers are stopped but stay in the list, so a later call stops the same watchers
        /// again.
        /// </summary>
        public static void StopEventMonitoring() {
            List<ManagementEventWatcher> watchers = ServiceDataHolder.GetInstance().getWatchers();
            foreach (ManagementEventWatcher monitor in watchers) {
                monitor.Stop();
            }
        }

        public void OnWindowFocusChanged(string appTitle, int processId) {
            LogUtil.WriteLog("App title "+ appTitle + " : processId " + processId);
        }

        public List<AppEvent> GetPendingEvents() {

            eventInfoDAO = new EventInfoDAO();
            List<AppEvent> eventList = eventInfoDAO.ReadEventData();
            List<AppEvent> managedEventList = new List<AppEvent>();
            foreach (AppEvent eventInfo in eventList) {
                AppEvent newEventInfo = new AppEvent();
                newEventInfo.eventID = eventInfo.eventID;
                newEventInfo.eventType = eventInfo.eventType;
                // Matching is exact and case-sensitive. An event that matches no TitleName keeps
                // relatedApp null, and when several match, the last one wins.
                List<ManagedApp> managedApps = ServiceDataHolder.GetInstance().GetManagedAppList();
                foreach (ManagedApp managedApp in managedApps) {
                    if (managedApp.TitleName.Equals(eventInfo.relatedApp)) {
                        newEventInfo.relatedApp = managedApp.DisplayName;
                    }
                }
                // Stored times are in milliseconds and are cut down to whole seconds. For example,
                // "1700000000123" becomes "1700000000". A non-numeric value throws
                // FormatException.
                newEventInfo.eventDateTime = (long.Parse(eventInfo.eventDateTime) / 1000).ToString();
                managedEventList.Add(newEventInfo);
            }
            return managedEventList;
        }
    }
}
