/*
 * Runs the agent's periodic work. A 30-second timer drives RunSyncProcess, which either enrolls
 * the device by sending a certificate request with a one-time token, or, once an enrollment row
 * exists, polls the gateway over mutual TLS for pending operations. StartSyncWithServer fetches
 * the work by sending an empty operation list, handles each known operation code on the device,
 * then sends the same list back with responses and statuses filled in. The enrollment row holds
 * the device id, certificate thumbprint and gateway URI, and it is the state that enrollment hands
 * to sync. StartSync must run before any tick, because it creates the DAO that every path reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Json;
using System.ComponentModel;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using Io.Prilavo.Windows.Agent.Background.Service.Dao;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Io.Prilavo.Windows.Agent.Background.Service.Util;

using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Io.Prilavo.Windows.Agent.Background.Service.Api;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    internal class MessageSyncService
    {
        /// <summary>
        /// Set by StartSync. GetTokenFromConfigEndpoint builds its query from this field, not from
        /// its own macAddress argument.
        /// </summary>
        private String macAddr;
        private EventInfoDAO eventInfoDAO;
        private EnrollmentDAO enrollmentDAO;
        /// <summary>
        /// Cached enrollment row, null until the DAO returns one. RunSyncProcess and
        /// sendAgentOperationPayload both assign it, and a null result leaves it null, so the next
        /// access reads the DAO again.
        /// </summary>
        private EnrollmentInfo enrollmentInfo;
        /// <summary>
        /// Starts as a plain client. The first sendAgentOperationPayload call that finds
        /// BaseAddress null replaces it with a client that presents the device certificate. Later
        /// calls reuse that client, because its BaseAddress is then set.
        /// </summary>
        private HttpClient _client = new HttpClient();
        private ServiceDataHolder serviceDataHolder = ServiceDataHolder.GetInstance();

        /// <summary>
        /// The timeout and Accept header apply only to the initial client. The certificate client
        /// built in sendAgentOperationPayload does not copy them, so it runs with HttpClient's
        /// default 100-second timeout.
        /// </summary>
        public MessageSyncService()
        {
            _client.Timeout = new TimeSpan(0, 0, 30);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Stores the MAC address and creates the DAO before the timer starts, because every tick
        /// reads enrollmentDAO.
        /// </summary>
        public void StartSync(string macAddr)
        {
            this.macAddr = macAddr;
            enrollmentDAO = new EnrollmentDAO();
            Timer timer = new System.Timers.Timer();
            // Elapsed fires on a thread-pool thread every 30 s without waiting for the previous
            // run to finish. Slow runs can therefore overlap and share enrollmentInfo and _client.
            timer.Interval = 30000; // 30 seconds
            timer.Elapsed += new ElapsedEventHandler(this.RunSyncProcess);
            timer.Start();
        }

        /// <summary>
        /// Callers cannot await this method, so each tick runs independently. Without a token the
        /// device can only sync if it is already enrolled, and the enrollment row is cached after
        /// the first read. A failure to enroll or sync is logged, and the next tick tries again.
        /// </summary>
        public async void RunSyncProcess(object sender, ElapsedEventArgs args)
        {
            try
            {
                if (serviceDataHolder.GetToken() == null)
                {
                    // A null read leaves the field null, so an unenrolled device without a token
                    // queries the DAO again on each tick until a row appears.
                    if (enrollmentInfo == null)
                    {
                        enrollmentInfo = enrollmentDAO.ReadEnrollmentData();
                        if (enrollmentInfo != null)
                        {
                            await StartSyncWithServer();
                        }
                    } else
                    {
                        await StartSyncWithServer();
                    }
                } else
                {
                    // With a token present, the row is re-read on every tick. Once
                    // CallSCEPEndpoint has inserted a row, the following tick switches from
                    // enrolling to syncing.
                    enrollmentInfo = enrollmentDAO.ReadEnrollmentData();
                    if(enrollmentInfo == null)
                    {
                        LogUtil.WriteLog("Starting SCEP enrollment");
                        await CallSCEPEndpoint();
                    } else
                    {
                        await StartSyncWithServer();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteLog(e.Message);
            }
        }

        /// <summary>
        /// Enrolls by posting a CSR whose subject is CN=device id. On success it installs the
        /// signed certificate, with the local private key, in LocalMachine My and stores its
        /// thumbprint. Statuses other than 401 and 500 are not logged.
        /// </summary>
        private async Task CallSCEPEndpoint()
        {
            // Uses its own short-lived client with no client certificate, because the device has
            // none before enrollment. HttpClient defaults apply, not the 30-second timeout.
            using (var client = new HttpClient())
            {
                // The management base URI is joined as-is, so a base ending in '/' yields a double
                // slash before "api".
                var requestUri = serviceDataHolder.GetManagementBaseUri() + "/api/device-mgt/windows/v1.0/agent/certificate";
                
                var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
                // GetToken() is non-null here, because RunSyncProcess calls this method only on
                // the branch where a token exists.
                request.Headers.Add("one-time-token", serviceDataHolder.GetToken().AccessToken);
                
                CertificateDetails certificateDetails = new CertificateDetails();
                Dictionary<DerObjectIdentifier,string> values = new Dictionary<DerObjectIdentifier, string>
                {
                    { X509Name.CN, serviceDataHolder.GetDeviceId() }
                };
                // Reversing the key list has no effect with the single CN entry. If more
                // attributes are added, the subject is built in reversed key order.
                X509Name subject = new X509Name(values.Keys.Reverse().ToList(), values);

                // A fresh 4096-bit key is made on every attempt. The private key exists only in
                // keyPair until AppendPrivateKeyToSignedCert joins it to the issued certificate,
                // so a failed request discards it.
                AsymmetricCipherKeyPair keyPair = GenerateKeyPair();
                
                // The request is signed with its own private key, so the server can check that the
                // sender holds the key for the public key inside it. No extra attributes are
                // included.
                var csr = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256withRSA", keyPair.Private), subject, keyPair.Public, null);
                certificateDetails.csr = Convert.ToBase64String(csr.GetEncoded());
                request.Content = new StringContent(JsonConvert.SerializeObject(certificateDetails));
                request.Content.Headers.ContentType = new MediaTypeHeaderValue(ServiceConstants.contentType);
                var response = await client.SendAsync(request);
                
                if (response.IsSuccessStatusCode)
                {
                    // The body is treated as bare base64 text, not JSON. Any other content makes
                    // FromBase64String throw, and RunSyncProcess's catch logs the message.
                    var responseBody = response.Content.ReadAsStringAsync().Result;
                    var certAsBytes = Convert.FromBase64String(responseBody);
                    X509Certificate2 signedCert = new X509Certificate2(certAsBytes, ServiceConstants.DEVICE_CERTIFICATE_PASSWORD);

                    // Writing to the LocalMachine My store needs administrative rights. The
                    // installer runs the service as LocalSystem.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    X509Certificate2 signedCertWithPrivateKey = AppendPrivateKeyToSignedCert(keyPair.Private, signedCert);

                    // The thumbprint is the value sendAgentOperationPayload later searches the
                    // store by, so it is taken from the exact certificate that gets added.
                    String certThumb = signedCertWithPrivateKey.Thumbprint;
                    
                    store.Add(signedCertWithPrivateKey);
                    store.Close();
                    
                    EnrollmentInfo insertEnrollmentInfo = new EnrollmentInfo();
                    insertEnrollmentInfo.DeviceId = serviceDataHolder.GetDeviceId();
                    insertEnrollmentInfo.EnrollmentStatus = (int)EnrollmentInfo.Status.ACTIVE;
                    insertEnrollmentInfo.CertThumbprint = certThumb;
                    // The gateway URI is saved with the row, so later syncs build their client
                    // from the database, not from serviceDataHolder.
                    insertEnrollmentInfo.GatewayBaseUri = serviceDataHolder.GetGatewayBaseUri();
                    
                    // Once this row exists, the next tick's ReadEnrollmentData returns it and the
                    // agent starts syncing.
                    enrollmentDAO.InsertEnrollmentData(insertEnrollmentInfo);
                    FileHandle.WriteTokenToFile(serviceDataHolder.GetDeviceId());
                    
                    LogUtil.WriteLog("200 Received, SCEP enrollment success...");
                } else if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    LogUtil.WriteLog("401 Received, Invalid OTP token...");
                } else if (response.StatusCode.Equals(HttpStatusCode.InternalServerError))
                {
                    LogUtil.WriteLog("500 Received, Failed while calling SCEP endpoint");
                }
            }
        }
        
        /// <summary>
        /// Converts the BouncyCastle key to a .NET RSA object in three steps: PKCS#8
        /// PrivateKeyInfo, then the inner PKCS#1 RSA structure, then DotNetUtilities.ToRSA. It only
        /// handles RSA keys, which GenerateKeyPair always makes. CopyWithPrivateKey returns a new
        /// certificate and throws if the key does not match the certificate's public key.
        /// </summary>
        private X509Certificate2 AppendPrivateKeyToSignedCert(AsymmetricKeyParameter privateKey,
            X509Certificate2 x509Certificate)
        {
            PrivateKeyInfo info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(privateKey);
            var sequence = (Asn1Sequence)Asn1Object.FromByteArray(info.ParsePrivateKey().GetDerEncoded());
            var rsaPrivateKeyStructure = RsaPrivateKeyStructure.GetInstance(sequence);
            var rsa = DotNetUtilities.ToRSA(rsaPrivateKeyStructure);

            return x509Certificate.CopyWithPrivateKey(rsa);
        }

        private AsymmetricCipherKeyPair GenerateKeyPair()
        {
            var keyGenerator = new RsaKeyPairGenerator();
            // Each call seeds a new SecureRandom and makes a 4096-bit RSA pair.
            KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(new SecureRandom(), 4096);
            keyGenerator.Init(keyGenerationParameters);
            return keyGenerator.GenerateKeyPair();
        }

        /// <summary>
        /// Runs "wmic csproduct list full /format:list" through cmd.exe and turns each output line
        /// into a key/value pair.
        /// </summary>
        public IDictionary<string, string> WmicCsproductCommandSystemInfo()
        {
            // Use ProcessStartInfo class
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = "CMD.exe";
            startInfo.Arguments = "/C wmic csproduct list full /format:list";
            process.StartInfo = startInfo;
            process.Start();

            // Standard output is read to its end before WaitForExit, so the child cannot stall on
            // a full output pipe while this thread waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            IDictionary<string, string> systemInfo = new Dictionary<string, string>();
            // After trimming, the text is split on Environment.NewLine. For example, "Name=Foo"
            // gives key "Name" and value "Foo". Text after a second '=' is dropped, and
            // Dictionary.Add throws on a repeated key.
            string[] lines = Regex.Split(output.Trim(), Environment.NewLine);
            foreach (string line in lines)
            {
                string[] parts = line.Split(new char[] { '=' });
                string key = parts[0];
                string value = parts[1];
                systemInfo.Add(key, value);
            }

            return systemInfo;

        }

        /// <summary>
        /// Returns the physical address of the first Wi-Fi interface that is up, or null if there
        /// is none. Each interface before it writes one "No any network interface" line to the
        /// console.
        /// </summary>
        public PhysicalAddress GetMacAddress()
        {
            Console.WriteLine("Getting the mac address.");
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && nic.OperationalStatus == OperationalStatus.Up)
                {
                    if (!nic.GetPhysicalAddress().Equals(null))
                    {
                        return nic.GetPhysicalAddress();
                    }
                    else
                    {
                        Console.WriteLine("No Mac Address for the network interface of " + NetworkInterfaceType.Wireless80211.ToString());
                    }
                }
                else
                {
                    Console.WriteLine("No any network interface type of " + NetworkInterfaceType.Wireless80211.ToString() + " which is up on the device");
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the configuration endpoint with a URL-encoded MAC_ADDRESS property and builds a
        /// Token from the accessToken and refreshToken JSON fields. It returns null on any
        /// non-success status or exception; both cases are logged.
        /// </summary>
        public async Task<Token> GetTokenFromConfigEndpoint(string macAddress)
        {
            Console.WriteLine("Calling the configuration endpoint.");
            LogUtil.WriteLog("Calling the WmicCsproductCommandSystemInfo() method.");
            var systemInfo = WmicCsproductCommandSystemInfo();
            //Properties should equal to MAC_ADDRESS=08-2A-1K-A2
            string queryString = "properties=";
            // UrlEncode escapes the '=' as well. For example, a macAddr of "AA-BB" gives
            // "properties=MAC_ADDRESS%3DAA-BB".
            string query = WebUtility.UrlEncode("MAC_ADDRESS" + "=" + this.macAddr);
            queryString = queryString + query;

            // apiURI ends with '?', so the query is appended directly. When BaseAddress is unset,
            // the ?. yields null and the URI starts at apiURI itself.
            string requestUri = _client.BaseAddress?.ToString() + ServiceConstants.apiURI + queryString;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    LogUtil.WriteLog("Called scussefully");
                    Console.WriteLine("Debug, Token access from the configuration URL.");

                    var content = await response.Content.ReadAsStringAsync();
                    var contentJson = JsonValue.Parse(content);

                    string accessToken = (string)contentJson["accessToken"];
                    string refreshToken = (string)contentJson["refreshToken"];

                    LogUtil.WriteLog("Access Token received");

                    return new Token(accessToken, refreshToken);

                }

                LogUtil.WriteLog(string.Format("Error, Request to get token for specific device with Mac_Address of : {0} was failed with status: {1} ", macAddress, response.StatusCode) + "and message " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                LogUtil.WriteLog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Runs two PUT calls: the first sends an empty operation list to fetch the pending
        /// operations, and the second returns that same list after local handling. Codes that match
        /// no branch go back unchanged.
        /// </summary>
        private async Task StartSyncWithServer()
        {
            HttpResponseMessage response = await sendAgentOperationPayload(null);

            if (response.IsSuccessStatusCode)
            {
                if (response.Content != null)
                {
                    NetworkService networkService = new NetworkService();
                    DeviceInfo deviceInfo = new DeviceInfo();

                    String responseBody = await response.Content.ReadAsStringAsync();
                    // The body is a JSON array of Operation objects, and each one's code selects
                    // its branch below.
                    List<Operation> operationList = JsonConvert.DeserializeObject<List<Operation>>(responseBody);

                    foreach (Operation op in operationList) {
                      if (op.code.Equals(ServiceConstants.DEVICE_AGENT_INFO)) {
                        // Reports the map that NetworkService builds for the last active interface
                        // it found.
                        deviceInfo.deviceDetailsMap = networkService.activeNetworkInterface();
                        op.operationResponse = JsonConvert.SerializeObject(deviceInfo);
                        op.status = "COMPLETED";
                      } else if (op.code.Equals(ServiceConstants.REMOTE_CONNECT)) {
                        // The payload is read as a string dictionary. A missing key inside the try
                        // is logged and the loop goes on, but a payload that fails to deserialize
                        // throws out of this method.
                        Dictionary<string, string> remoteSessionPayload = JsonConvert.DeserializeObject<Dictionary<string, string>>(op.payLoad.ToString());
                        try {
                          LogUtil.WriteLog("Attempting to connect to remote session.");
                          // Both values are pasted into a cmd.exe command line, so either failing
                          // the check skips the operation. A skipped operation goes back with its
                          // status unchanged.
                          if (!IsSafeCommandArgument(remoteSessionPayload["serverUrl"]) ||
                              !IsSafeCommandArgument(remoteSessionPayload["uuidToValidateDevice"])) {
                            LogUtil.WriteLog("Invalid remote session payload received.");
                            continue;
                          }
                          // The result takes the form "cmd.exe /C start
                          // shell:AppsFolder\<family>!App RemoteConnect
                          // <serverUrl>/remote/session/devices/windows/<deviceId>/<opId>?websocketToken=<uuid>".
                          string applicationName = "cmd.exe /C start shell:AppsFolder\\" + serviceDataHolder.GetPackageFamilyName() + "!App RemoteConnect " + remoteSessionPayload["serverUrl"] + "/remote/session/devices/windows/" + serviceDataHolder.GetDeviceId() + "/" + op.id.ToString() + "?websocketToken=" + remoteSessionPayload["uuidToValidateDevice"];
                          ApplicationLoader.CreateProcessInConsoleSession(applicationName, false);
                          // Marked COMPLETED once the launch call returns. If it throws, the catch
                          // logs the error and the status stays as received.
                          op.status = "COMPLETED";
                        }
                        catch (Exception e) {
                          LogUtil.WriteLog("Error occurred while connecting..." + e.Message);
                        }
                      } else if (op.code.Equals(ServiceConstants.INSTALL_STORE_APPLICATION)) {
                        Dictionary<string, string> storeApplication = JsonConvert.DeserializeObject<Dictionary<string, string>>(op.payLoad.ToString());
                        // A missing "packageIdentifier" key throws out of the loop into
                        // RunSyncProcess's catch. That abandons the whole tick, and no results are
                        // sent back.
                        if (!IsSafePackageIdentifier(storeApplication["packageIdentifier"])) {
                          LogUtil.WriteLog("Invalid package identifier received.");
                          continue;
                        }
                        string applicationName = "cmd.exe /C winget install " + storeApplication["packageIdentifier"] + " --silent --accept-package-agreements --accept-source-agreements";
                        ApplicationLoader.CreateProcessInConsoleSession(applicationName, false);
                        op.operationResponse = JsonConvert.SerializeObject(storeApplication["packageIdentifier"]);
                        // The status reflects that winget was launched, not its outcome, because
                        // the installer's result is never read here.
                        op.status = "COMPLETED";
                      } else if (op.code.Equals(ServiceConstants.UNINSTALL_STORE_APPLICATION)) {
                        Dictionary<string, string> storeApplication = JsonConvert.DeserializeObject<Dictionary<string, string>>(op.payLoad.ToString());
                        if (!IsSafePackageIdentifier(storeApplication["packageIdentifier"])) {
                          LogUtil.WriteLog("Invalid package identifier received.");
                          continue;
                        }
                        string applicationName = "cmd.exe /C winget uninstall " + storeApplication["packageIdentifier"] + " --silent";
                        ApplicationLoader.CreateProcessInConsoleSession(applicationName, false);
                        op.operationResponse = JsonConvert.SerializeObject(storeApplication["packageIdentifier"]);
                        op.status = "COMPLETED";
                      } else if (op.code.Equals(ServiceConstants.OS_UPDATES_INFO)) {
                        WindowsUpdateService updateService = new WindowsUpdateService();
                        List<WindowsUpdate> updates = updateService.CheckForUpdates();
                        op.operationResponse = JsonConvert.SerializeObject(updates);
                        op.status = "COMPLETED";
                      }
                    }

                    // Sends back every operation received, including skipped and unhandled ones.
                    // The response to this call is not examined.
                    await sendAgentOperationPayload(operationList);
                }
            } else if (response.StatusCode.Equals(HttpStatusCode.Unauthorized)){
                LogUtil.WriteLog("401 Received, Refreshing token...");
            } else if (response.StatusCode.Equals(HttpStatusCode.InternalServerError)) {
                LogUtil.WriteLog("Failed while calling pending operation API");
            }
        }

        /// <summary>
        /// Guards values placed in a cmd.exe line. It rejects null or empty values and any value
        /// containing cmd metacharacters, double quotes, '%', spaces or line breaks. For example,
        /// "abc-123" passes and "a b" fails.
        /// </summary>
        private static bool IsSafeCommandArgument(string value)
        {
            return !string.IsNullOrEmpty(value) &&
                value.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%', ' ', '\r', '\n' }) < 0;
        }

        private static bool IsSafePackageIdentifier(string value)
        {
            // The first character must be a letter or digit, and the rest may also contain '.',
            // '_', '+' or '-'. For example, "Vendor.App" passes, while "-x" and "a b" fail, so a
            // value can neither start like an option nor split into several arguments.
            return value != null && Regex.IsMatch(value, @"^[A-Za-z0-9][A-Za-z0-9._+\-]*$");
        }

        /// <summary>
        /// Builds the mutual-TLS client on first use, then PUTs an AgentResponse to the device's
        /// pending-operations path. A null list is sent as an empty one, which asks only for
        /// pending work.
        /// </summary>
        private async Task<HttpResponseMessage> sendAgentOperationPayload(List<Operation> agentOperationPayload)
        {
            if (_client.BaseAddress == null)
            {
                if (enrollmentInfo == null)
                {
                    enrollmentInfo = enrollmentDAO.ReadEnrollmentData();
                    if (enrollmentInfo == null)
                    {
                        // Without an enrollment row, it returns a synthetic 500 and makes no
                        // request. StartSyncWithServer logs that as a failed pending-operation
                        // call.
                        return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                    }
                }
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // The final false means validOnly is off, so the certificate is found even if it
                // is expired or its chain is untrusted.
                var certCollection = store.Certificates.Find(X509FindType.FindByThumbprint, enrollmentInfo.CertThumbprint,false);
                store.Close();
                // Exporting to PFX and loading it again gives a standalone certificate with its
                // private key, which is then attached to the handler.
                var exportedCert = certCollection.Export(X509ContentType.Pfx, ServiceConstants.DEVICE_CERTIFICATE_PASSWORD);
                var loadedX509Certificate2 = new X509Certificate2(exportedCert, ServiceConstants.DEVICE_CERTIFICATE_PASSWORD);
                var handler = new HttpClientHandler();
                handler.ClientCertificates.Add(loadedX509Certificate2);
                _client = new HttpClient(handler);
                _client.BaseAddress = new Uri(enrollmentInfo.GatewayBaseUri);
            }
            
            // BaseAddress.ToString() adds '/' only to a host-only URI. A gateway URI that has a
            // path needs its own trailing '/', or "api" is glued onto the last segment.
            var request = new HttpRequestMessage(HttpMethod.Put, _client.BaseAddress?.ToString() + "api/device-mgt/windows/mssl/v1.0/agent/" + enrollmentInfo.DeviceId + "/pending-operations");
            request.Headers.Add("mutual-auth-header", "mutual-auth-enabled");
            AgentResponse agentResponse = new AgentResponse();
            agentResponse.requestType = ServiceConstants.OPERATION_RESPONSE_KEY;
            // Serializing null yields the JSON text "null", so the event field is always present
            // but empty.
            agentResponse.windowsEventPayload = JsonConvert.SerializeObject(null);
            if (agentOperationPayload == null)
            {
                agentResponse.operationPayload = new List<Operation>();
            } else
            {
                agentResponse.operationPayload = agentOperationPayload;
            }
            request.Content = new StringContent(JsonConvert.SerializeObject(agentResponse));
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(ServiceConstants.contentType);
            return await _client.SendAsync(request);
        }
    }
}
