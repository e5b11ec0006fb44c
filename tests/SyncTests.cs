using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Io.Prilavo.Windows.Agent.Background.Service.Tests
{
    /// <summary>
    /// One device, as the UI app hands it to the service, enrolled by the first sync tick against
    /// the management stand-in; the second tick runs the stand-in's pending operations on the
    /// cmd.exe and Win32 stand-ins, with netsh.exe showing a wireless network.
    /// </summary>
    public class EnrolledAgent : IDisposable
    {
        public const string DeviceId = "device-under-test";
        public const string PackageFamilyName = "Vendor.AgentUI_pfn";
        internal readonly MessageSyncService Sync = new MessageSyncService();
        public readonly EnrollmentInfo Enrollment;
        public readonly Dictionary<int, JObject> Returned = new Dictionary<int, JObject>();

        public EnrolledAgent()
        {
            // Programs in StubsDirectory are found before any others of the same name; ':' is the
            // Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", TestSupport.StubsDirectory + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The wireless interface the netsh stub reports. It is passed through
            // NETSH_WLAN_INTERFACES as a full path, since the stub may run in another folder.
            File.WriteAllText("wlan.json", "{\"Name\": \"Wi-Fi\", \"SSID\": \"HomeNet\", \"BSSID\": \"aa:bb:cc:dd:ee:ff\", \"Signal\": \"88%\"}");
            Environment.SetEnvironmentVariable("NETSH_WLAN_INTERFACES", Path.GetFullPath("wlan.json"));
            // Started empty, so only this fixture's launches are counted.
            File.Delete("launches.txt");
            // Old.App is listed as installed, so operation 6 has something to remove.
            File.WriteAllText("winget-installed.txt", "Old.App\n");
            // Operations 3 and 5 carry payloads the agent refuses; 7 has a code it does not
            // handle.
            ManagementStandIn.Start(@"[
                {""id"": 1, ""code"": ""DEVICE_AGENT_INFO"", ""status"": ""PENDING""},
                {""id"": 2, ""code"": ""REMOTE_CONNECT"", ""payLoad"": ""{\""serverUrl\"": \""https://remote.test\"", \""uuidToValidateDevice\"": \""u-42\""}"", ""status"": ""PENDING""},
                {""id"": 3, ""code"": ""REMOTE_CONNECT"", ""payLoad"": ""{\""serverUrl\"": \""https://remote.test & calc\"", \""uuidToValidateDevice\"": \""u-42\""}"", ""status"": ""PENDING""},
                {""id"": 4, ""code"": ""INSTALL_STORE_APPLICATION"", ""payLoad"": ""{\""packageIdentifier\"": \""Vendor.App\""}"", ""status"": ""PENDING""},
                {""id"": 5, ""code"": ""INSTALL_STORE_APPLICATION"", ""payLoad"": ""{\""packageIdentifier\"": \""-x\""}"", ""status"": ""PENDING""},
                {""id"": 6, ""code"": ""UNINSTALL_STORE_APPLICATION"", ""payLoad"": ""{\""packageIdentifier\"": \""Old.App\""}"", ""status"": ""PENDING""},
                {""id"": 7, ""code"": ""LOCK_DEVICE"", ""payLoad"": ""{\""pin\"": \""1234\""}"", ""status"": ""PENDING""}]");
            // With no enrollment row and no token file, the first tick enrols afresh.
            TestSupport.ClearEnrollment();
            File.Delete(ServiceConstants.tokenFileLocation);
            // Only log text written from here on is counted.
            int logLength = TestSupport.ReadLog("").Length;

            // The same address serves as both base URIs.
            new CommunicationService().StartCommunication(ManagementStandIn.Token, ManagementStandIn.Uri, ManagementStandIn.Uri, DeviceId, PackageFamilyName);
            // StartSync starts the timer; RunSyncProcess runs a tick at once, with the null
            // arguments in place of the timer's sender and event args.
            Sync.StartSync(null);
            Sync.RunSyncProcess(null, null);
            // A tick of the timer may have started a second enrollment; both are let finish.
            TestSupport.Eventually(() =>
            {
                string[] log = TestSupport.ReadLog("").Substring(logLength).Split('\n');
                // Done only when every start has its success; two starts with one success keeps
                // waiting.
                int enrolled = log.Count(line => line.EndsWith("200 Received, SCEP enrollment success..."));
                return enrolled > 0 && enrolled == log.Count(line => line.EndsWith("Starting SCEP enrollment"));
            }, 180);
            Enrollment = new EnrollmentDAO().ReadEnrollmentData();

            // The second tick fetches the pending operations and runs them.
            Sync.RunSyncProcess(null, null);
            // ManagementStandIn adds to Returned from its own thread, so reads take the same lock.
            TestSupport.Eventually(() => { lock (ManagementStandIn.Returned) return ManagementStandIn.Returned.Count >= 7; }, 60);
            lock (ManagementStandIn.Returned)
            {
                // A timer tick may send an operation back again; only the first copy of each id is
                // kept.
                foreach (JObject operation in ManagementStandIn.Returned.Where(o => !Returned.ContainsKey((int)o["id"])))
                {
                    Returned[(int)operation["id"]] = operation;
                }
            }
        }

        /// <summary>
        /// The certificates the stand-in signed leave the machine store.
        /// </summary>
        public void Dispose()
        {
            // Certificates in My issued by ManagementStandIn.Ca are removed, so later runs start
            // without them.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.RemoveRange(store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, ManagementStandIn.Ca, false));
            store.Close();
        }
    }

    public class SyncTests : IClassFixture<EnrolledAgent>
    {
        private readonly EnrolledAgent agent;

        public SyncTests(EnrolledAgent agent)
        {
            this.agent = agent;
        }

        private static string[] Lines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Fact]
        public void EnrollmentStoresTheSignedCertificateTheRowAndTheTokenFile()
        {
            Assert.Equal(EnrolledAgent.DeviceId, agent.Enrollment.DeviceId);
            Assert.Equal(ManagementStandIn.Uri, agent.Enrollment.GatewayBaseUri);
            Assert.Equal((int)EnrollmentInfo.Status.ACTIVE, agent.Enrollment.EnrollmentStatus);
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // [0] throws if the thumbprint is not in the machine's My store, failing the test
            // here.
            X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindByThumbprint, agent.Enrollment.CertThumbprint, false)[0];
            store.Close();
            X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            root.Open(OpenFlags.ReadOnly);
            // The device certificate must not be added to the trusted roots.
            Assert.Empty(root.Certificates.Find(X509FindType.FindByThumbprint, agent.Enrollment.CertThumbprint, false));
            root.Close();
            Assert.Equal("CN=" + EnrolledAgent.DeviceId, certificate.Subject);
            Assert.Equal(ManagementStandIn.Ca, certificate.Issuer);
            // The token file holds the device id.
            Assert.Equal(EnrolledAgent.DeviceId, File.ReadAllText(ServiceConstants.tokenFileLocation));
        }

        /// <summary>
        /// This machine's active interface is wired, so the wireless network netsh shows is not its.
        /// </summary>
        [Fact]
        public void DeviceAgentInfoReportsTheWiredInterfaceWithoutWirelessData()
        {
            JObject operation = agent.Returned[1];
            Assert.Equal("COMPLETED", (string)operation["status"]);
            JObject details = (JObject)JObject.Parse((string)operation["operationResponse"])["deviceDetailsMap"];
            Assert.Equal("Ethernet", (string)details[NetworkConstants.WIN_NETWORK_INTERFACE_TYPE]);
            Assert.Null((string)details[NetworkConstants.WIN_NETWORK_SSID]);
            Assert.Null((string)details[NetworkConstants.WIN_NETWORK_SIGNAL_STRENGTH]);
        }

        [Fact]
        public void RemoteConnectLaunchesTheUiAppWithTheSessionAddress()
        {
            Assert.Equal("COMPLETED", (string)agent.Returned[2]["status"]);
            // The address is serverUrl, /remote/session/devices/windows/, the device id, then the
            // operation id, with the uuid as websocketToken. Operation 2 with u-42 gives
            // .../device-under-test/2?websocketToken=u-42.
            TestSupport.Eventually(() => Lines("launches.txt").Contains(@"shell:AppsFolder\" + EnrolledAgent.PackageFamilyName
                + "!App RemoteConnect https://remote.test/remote/session/devices/windows/" + EnrolledAgent.DeviceId + "/2?websocketToken=u-42"), 10);
        }

        [Fact]
        public void InstallStoreApplicationInstallsThePackage()
        {
            Assert.Equal("COMPLETED", (string)agent.Returned[4]["status"]);
            // The response is the package identifier as a JSON string, quotes included.
            Assert.Equal("\"Vendor.App\"", (string)agent.Returned[4]["operationResponse"]);
            TestSupport.Eventually(() => Lines("winget-installed.txt").Contains("Vendor.App"), 10);
        }

        [Fact]
        public void UninstallStoreApplicationUninstallsThePackage()
        {
            Assert.Equal("COMPLETED", (string)agent.Returned[6]["status"]);
            TestSupport.Eventually(() => !Lines("winget-installed.txt").Contains("Old.App"), 10);
        }

        [Fact]
        public void AnUnknownOperationGoesBackAsItCame()
        {
            // Unchanged except for operationResponse, which is added as null.
            Assert.Equal(JObject.Parse(@"{""id"": 7, ""code"": ""LOCK_DEVICE"", ""payLoad"": ""{\""pin\"": \""1234\""}"", ""status"": ""PENDING"", ""operationResponse"": null}"),
                agent.Returned[7]);
        }

        [Fact]
        public void UnsafePayloadsAreRejectedAndKeepTheirStatus()
        {
            // A refused operation keeps PENDING and leaves no launch or install behind.
            Assert.Equal("PENDING", (string)agent.Returned[3]["status"]);
            Assert.Equal("PENDING", (string)agent.Returned[5]["status"]);
            Assert.DoesNotContain(Lines("launches.txt"), line => line.Contains("calc"));
            Assert.DoesNotContain("-x", Lines("winget-installed.txt"));
        }

        [Fact]
        public void AServiceRestartKeepsTheEnrollment()
        {
            // The row goes in before CreateEnrollmentTable runs, as on a restart; the existing
            // table and its row must survive.
            TestSupport.ClearEnrollment();
            EnrollmentDAO enrollmentDAO = new EnrollmentDAO();
            enrollmentDAO.InsertEnrollmentData(new EnrollmentInfo { DeviceId = "kept", CertThumbprint = "AB12", GatewayBaseUri = ManagementStandIn.Uri });
            enrollmentDAO.CreateEnrollmentTable();
            Assert.Equal("AB12", enrollmentDAO.ReadEnrollmentData().CertThumbprint);
        }

        [Fact]
        public void AnUnreachableGatewayIsLoggedAndTheServiceGoesOn()
        {
            TestSupport.ClearEnrollment();
            // A free port has no listener, so the gateway call is refused.
            new EnrollmentDAO().InsertEnrollmentData(new EnrollmentInfo { DeviceId = EnrolledAgent.DeviceId, CertThumbprint = agent.Enrollment.CertThumbprint, GatewayBaseUri = "http://localhost:" + TestSupport.FreePort() });
            MessageSyncService sync = new MessageSyncService();
            sync.StartSync(null);
            int logLength = TestSupport.ReadLog("").Length;

            // The refusal is logged and RunSyncProcess does not throw.
            sync.RunSyncProcess(null, null);

            TestSupport.Eventually(() => TestSupport.ReadLog("").Substring(logLength).Contains("Connection refused"), 60);
        }

        /// <summary>
        /// A 200 whose body is not Base-64 fails decoding, so the certificate is read as Base-64.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, "", "401 Received, Invalid OTP token...")]
        [InlineData(HttpStatusCode.InternalServerError, "", "500 Received, Failed while calling SCEP endpoint")]
        [InlineData(HttpStatusCode.OK, "not a certificate", "not a valid Base-64 string")]
        public void AFailedEnrollmentIsLoggedAndEnrollsNothing(HttpStatusCode status, string body, string logged)
        {
            // Answers every request with the given status and body, on a port of its own.
            HttpListener server = new HttpListener();
            int port = TestSupport.FreePort();
            server.Prefixes.Add("http://localhost:" + port + "/");
            server.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    context.Response.StatusCode = (int)status;
                    context.Response.Close(Encoding.ASCII.GetBytes(body), false);
                }
            });
            // The SCEP call goes to the third address, the server above; the second stays at
            // ManagementStandIn.
            new CommunicationService().StartCommunication("one-time-token", ManagementStandIn.Uri, "http://localhost:" + port, EnrolledAgent.DeviceId, EnrolledAgent.PackageFamilyName);
            // Cleared after StartCommunication, so the tick below tries to enrol again.
            TestSupport.ClearEnrollment();
            int logLength = TestSupport.ReadLog("").Length;

            agent.Sync.RunSyncProcess(null, null);

            TestSupport.Eventually(() => TestSupport.ReadLog("").Substring(logLength).Contains(logged), 180);
            // A failed enrollment leaves no row.
            Assert.Null(new EnrollmentDAO().ReadEnrollmentData());
        }
    }
}
