using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Io.Prilavo.Windows.Agent.Background.Service.DatabaseMgt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Io.Prilavo.Windows.Agent.Background.Service.Tests
{
    internal static class TestSupport
    {
        public static readonly string StubsDirectory = typeof(TestSupport).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "StubsDirectory").Value;

        public static void Eventually(Func<bool> condition, int seconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is always checked at least once, even when seconds is 0.
                Assert.True(DateTime.Now < deadline, "not reached within " + seconds + " s");
                Thread.Sleep(200);
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS choose a free port, and the listener is stopped so the stub can
            // bind it.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitForPort(int port)
        {
            Eventually(() =>
            {
                try
                {
                    // A refused connection throws, so this returns false until the stub listens.
                    new TcpClient("localhost", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 60);
        }

        /// <summary>
        /// Runs the command behind sh, which stops it (SIGTERM) and exits with its exit code once
        /// standard input closes: when the test closes it, or when the test host ends.
        /// </summary>
        public static Process Start(string command, Action<string> onLine = null)
        {
            Process process = new Process();
            // The command runs in the background while read blocks on stdin. Once stdin closes,
            // kill sends SIGTERM and wait returns the command's exit code. The command sits inside
            // double quotes, so it must not contain any.
            process.StartInfo = new ProcessStartInfo("sh", "-c \"" + command + " & read _; kill $!; wait $!\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Null data marks the end of the stream and is not passed on.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) onLine?.Invoke(e.Data); };
            // Standard error is read and dropped so that a full pipe cannot block the child.
            process.ErrorDataReceived += (sender, e) => { };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string ReadLog(string directory)
        {
            string log = Path.Combine(directory, ServiceConstants.EVENT_DIRECTORY + ServiceConstants.EVENT_LOG_FILE_NAME);
            // A missing log reads as empty text.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>
        /// Empties the enrollment table so that the next row is ID 1 again, as on a new device.
        /// </summary>
        public static void ClearEnrollment()
        {
            // The table is created first so the DELETE does not fail on a fresh database.
            new Dao.EnrollmentDAO().CreateEnrollmentTable();
            SQLiteCommand command = new SQLiteCommand(
                "DELETE FROM enrollmentInfo; DELETE FROM sqlite_sequence WHERE name = @table;",
                new DatabaseConnector().getDbConnection());
            command.Parameters.AddWithValue("@table", "enrollmentInfo");
            DatabaseConnector.OpenConnection();
            command.ExecuteNonQuery();
            DatabaseConnector.CloseConnection();
        }
    }

    /// <summary>
    /// stubs/management_server.py, left running until the test host ends: the sync timer a test
    /// starts keeps calling it.
    /// </summary>
    internal static class ManagementStandIn
    {
        public const string Token = "one-time-7f3a";
        public const string Ca = "CN=Management stand-in CA";
        public static readonly List<JObject> Returned = new List<JObject>();
        public static string Uri;

        public static void Start(string operations)
        {
            string operationsFile = Path.GetFullPath("operations.json");
            File.WriteAllText(operationsFile, operations);
            int port = TestSupport.FreePort();
            Uri = "http://localhost:" + port;
            TestSupport.Start(string.Join(" ", "python3", Path.Combine(TestSupport.StubsDirectory, "management_server.py"), port, Token, operationsFile),
                line => { lock (Returned) Returned.Add(JObject.Parse(line)); });
            TestSupport.WaitForPort(port);
        }
    }
}
