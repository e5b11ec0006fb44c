using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Io.Prilavo.Windows.Agent.Background.Service.Api;
using Xunit;

namespace Io.Prilavo.Windows.Agent.Background.Service.Tests
{
    /// <summary>
    /// The built service under mono-service, as the service control manager would run it, in a
    /// folder of its own.
    /// </summary>
    public class RunningService : IDisposable
    {
        /// <summary>
        /// A folder per instance keeps each run's database, log and lock file apart.
        /// </summary>
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public RunningService()
        {
            System.IO.Directory.CreateDirectory(Directory);
            // The whole build output is copied, since the service reads Sqlite.sql from the folder
            // it runs from.
            foreach (string file in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Directory, Path.GetFileName(file)));
            }
            // -d sets the working directory and -l the lock file; --debug keeps the service in
            // this process, so its stdin and exit code stay reachable.
            process = TestSupport.Start("mono-service --debug -d:" + Directory + " -l:" + Directory + "/service.lock "
                + Path.Combine(Directory, "Io.Prilavo.Windows.Agent.Background.Service.exe"));
            // 8733 is the port in SERVICE_URI. It opens after the tables and monitors, so OnStart
            // has got that far.
            TestSupport.WaitForPort(8733);
        }

        public static IBackgroundServiceConnector Connect()
        {
            return new ChannelFactory<IBackgroundServiceConnector>(new BasicHttpBinding(), BackgroundService.SERVICE_URI).CreateChannel();
        }

        public string Log()
        {
            return TestSupport.ReadLog(Directory);
        }

        /// <summary>
        /// Sends the stop that mono-service turns into OnStop, and returns the exit code.
        /// </summary>
        public int Stop()
        {
            process.StandardInput.Close();
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            Stop();
            System.IO.Directory.Delete(Directory, true);
        }
    }

    public class ServiceStartStopTests
    {
        [Fact]
        public void TheServiceStartsWithItsTablesEndpointAndMonitoringAndStopsCleanly()
        {
            using (RunningService service = new RunningService())
            {
                string probe = Path.Combine(service.Directory, "svcprobe.exe");
                File.Copy("/bin/sleep", probe);
                Process.Start(probe, "3").WaitForExit();
                RunningService.Connect().AuthenticateWithoutToken();

                // Off Windows, "C:/Prilavo/" is not rooted, so it combines under the service
                // folder, where the database is kept.
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(service.Directory, "C:/Prilavo/" + ServiceConstants.AGENT_DATABASE_NAME)))
                {
                    connection.Open();
                    // Sorted names joined with commas give one fixed string to compare.
                    SQLiteCommand tables = new SQLiteCommand("SELECT group_concat(name) FROM (SELECT name FROM sqlite_master WHERE name LIKE '%Info' ORDER BY name)", connection);
                    Assert.Equal("enrollmentInfo,eventInfo", tables.ExecuteScalar());
                    // eventInfo keeps the raw file name; only pending events carry a managed name.
                    SQLiteCommand opened = new SQLiteCommand("SELECT count(*) FROM eventInfo WHERE RELATED_APP = 'svcprobe.exe' AND EVENT_TYPE = 'APP_OPEN'", connection);
                    TestSupport.Eventually(() => Convert.ToInt32(opened.ExecuteScalar()) == 1, 10);
                }

                Assert.Equal(0, service.Stop());
                Assert.Throws<EndpointNotFoundException>(() => RunningService.Connect().AuthenticateWithoutToken());
            }
        }
    }

    /// <summary>
    /// One service runs for all three tests, so the log holds every test's lines and each looks
    /// only for its own.
    /// </summary>
    public class UiAppCallTests : IClassFixture<RunningService>
    {
        private readonly RunningService service;

        public UiAppCallTests(RunningService service)
        {
            this.service = service;
        }

        [Fact]
        public void StartServiceHandsTheUiAppsValuesToTheService()
        {
            RunningService.Connect().StartService("one-time", "http://localhost:9", "http://localhost:9", "device-9", "Vendor.AgentUI_pfn");
            Assert.Contains(" : Connected with UI App with package name - Vendor.AgentUI_pfn" + Environment.NewLine, service.Log());
        }

        [Fact]
        public void AuthenticateWithoutTokenReachesTheService()
        {
            RunningService.Connect().AuthenticateWithoutToken();
            Assert.Contains(" : Connected with UI App " + Environment.NewLine, service.Log());
        }

        [Fact]
        public void WindowFocusChangesAreLogged()
        {
            RunningService.Connect().NotifyWindowFocusChange("Notepad", 4242);
            Assert.Contains(" : App title Notepad : processId 4242" + Environment.NewLine, service.Log());
        }
    }
}
