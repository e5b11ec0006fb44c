using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Io.Prilavo.Windows.Agent.Background.Service.Util;
using Xunit;

namespace Io.Prilavo.Windows.Agent.Background.Service.Tests
{
    public class DeviceEventTests
    {
        [Fact]
        public void AppsOpenedAndClosedAreReportedUnderTheirManagedName()
        {
            new EventInfoDAO().CreateEventTable();
            // Five random hex digits give the probe a file name no other process has, since
            // managed apps are matched by that name.
            string probe = Path.Combine(Path.GetTempPath(), "probe" + Guid.NewGuid().ToString("N").Substring(0, 5) + ".exe");
            File.Copy("/bin/sleep", probe, true);
            ServiceDataHolder.GetInstance().GetManagedAppList().Add(new ManagedApp { TitleName = Path.GetFileName(probe), DisplayName = "Probe" });
            DeviceEventManager deviceEventManager = new DeviceEventManager();
            long started = DateTimeOffset.Now.ToUnixTimeSeconds();

            deviceEventManager.StartAppOpenMonitoring();
            deviceEventManager.StartAppCloseMonitoring();
            // The probe sleeps 1.5 seconds, so both an open and a close can be seen.
            Process.Start(probe, "1.5").WaitForExit();
            TestSupport.Eventually(() => deviceEventManager.GetPendingEvents().Count(e => e.relatedApp == "Probe") == 2, 10);
            DeviceEventManager.StopEventMonitoring();
            File.Delete(probe);

            AppEvent[] events = deviceEventManager.GetPendingEvents().Where(e => e.relatedApp == "Probe").ToArray();
            Assert.Equal(new[] { "APP_OPEN", "APP_CLOSE" }, events.Select(e => e.eventType));
            // Times are Unix seconds taken while the test ran.
            Assert.All(events, e => Assert.InRange(long.Parse(e.eventDateTime), started, DateTimeOffset.Now.ToUnixTimeSeconds()));
        }

        [Fact]
        public void PendingEventsAreInWholeSecondsAndUnmanagedAppsStayUnnamed()
        {
            EventInfoDAO eventInfoDAO = new EventInfoDAO();
            eventInfoDAO.CreateEventTable();
            // A 13-digit millisecond value: 1700000000999 comes back as 1700000000, cut rather
            // than rounded up.
            eventInfoDAO.InsertEventData(new AppEvent { eventType = "APP_OPEN", relatedApp = "unmanaged-7d1.exe", eventDateTime = "1700000000999" });

            // Relies on the row just inserted being read last.
            AppEvent pending = new DeviceEventManager().GetPendingEvents().Last();

            Assert.Equal("1700000000", pending.eventDateTime);
            Assert.Null(pending.relatedApp);
        }
    }
}
