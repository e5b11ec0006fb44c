using Io.Prilavo.Windows.Agent.Background.Service.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    /// <summary>
    /// Talks to the management gateway's token and registration endpoints, with every request path
    /// resolved against the gateway base URI.
    /// </summary>
    class AuthenticationService
    {
        private readonly HttpClient _client = new HttpClient();

        public AuthenticationService()
        {
            // The base URI is read once, when the service is built, so SetGatewayBaseUri must
            // already have run; a later change is not seen by this instance.
            _client.BaseAddress = new Uri(ServiceDataHolder.GetInstance().GetGatewayBaseUri());
            // Each request gets 30 seconds. Where the call is inside a try, a timeout is caught
            // there and the method returns null.
            _client.Timeout = new TimeSpan(0, 0, 30);
            _client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// The result is stored in ServiceDataHolder before it is returned, so a failed request
        /// stores null as the current token.
        /// </summary>
        public async System.Threading.Tasks.Task<Token> DoAuthenticate(String adminToken)
        {
            Token token = await this.GenerateToken(ServiceDataHolder.GetInstance().GetClientCredentials(), adminToken, "win:devices:enroll");
            ServiceDataHolder.GetInstance().SetToken(token);
            return token;
        }

        /// <summary>
        /// Returns base64 of "clientId:clientSecret", the form GenerateToken puts after "Basic ".
        /// Returns null on a non-success status or on any exception.
        /// </summary>
        private async System.Threading.Tasks.Task<string> CreateApiApplication(String adminToken)
        {
            Console.WriteLine("Debug, Creating client Application.");
            LogUtil.WriteLog("Debug, Creating client Application.");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "/api-application-registration/register");
            request.Headers.Add("Authorization", "Basic " + adminToken);


            // The admin token is part of the application name, so each distinct admin token gives
            // a distinct registration name.
            JsonObject apiAppRegistration = new JsonObject
            {
                {"ApplicationName", "WindowsAgent_" + adminToken},
                {"IsAllowedToAllDomains", true},
                {"IsMappingAnExistingOAuthApp", true},
                {"tags", new JsonArray
                {
                    "windows",
                    "device_management",
                    "device_agent"
                }}
            };

            request.Content = new StringContent(apiAppRegistration.ToString());
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // StringContent starts as text/plain. Only the media type is replaced here, and its
            // charset parameter stays.
            request.Content.Headers.ContentType.MediaType = ServiceConstants.contentType;

            try
            {
                HttpResponseMessage response = await this._client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Debug, Client app created.");
                    LogUtil.WriteLog("Debug, Client app created.");
                    var contentStream = await response.Content.ReadAsStreamAsync();
                    string content = await new System.IO.StreamReader(contentStream).ReadToEndAsync();
                    JsonValue contentJson = JsonValue.Parse(content);
                    var clientId = (string)contentJson["client_id"];
                    var clientSecret = (string)contentJson["client_secret"];

                    // For example, client_id "abc" and client_secret "xyz" give "abc:xyz", which
                    // encodes to "YWJjOnh5eg==".
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes($"{clientId}:{clientSecret}"));
                }
                else
                {

                    Console.WriteLine($"Error, Request to create Client app failed with status: {response.StatusCode} " +
                                      $"and message " + response.ReasonPhrase);
                    LogUtil.WriteLog($"Error, Request to create Client app failed with status: {response.StatusCode} " +
                                      $"and message " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteLog("Error, Request to create Client app failed with status: " + e.Message + " and message " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Performs a client-credentials grant for the given scopes. Returns null on a non-success
        /// status or on any exception.
        /// </summary>
        private async System.Threading.Tasks.Task<Token> GenerateToken(String clientCredentials, String adminToken, String scopes)
        {

            Console.WriteLine("Debug, Generating Access token.");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "/token");
            request.Headers.Add("Authorization", "Basic " + clientCredentials);

            Dictionary<string, string> tokenEpPayload = new Dictionary<string, string>
            {
                {"grant_type", "client_credentials"},
                {"scope", scopes}
            };

            request.Content = new FormUrlEncodedContent(tokenEpPayload);
            request.Content.Headers.ContentType= new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            try
            {
                HttpResponseMessage response = await this._client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Debug, Token generated.");
                    string content = await response.Content.ReadAsStringAsync();
                    JsonValue contentJson = JsonValue.Parse(content);
                    var accessToken = (string)contentJson["access_token"];
                    // expires_in is in seconds and is turned into an absolute Unix time in
                    // milliseconds. For example, now = 1,000,000 ms and expires_in = 3600 give
                    // 4,600,000.
                    long expiresOn = DateTimeOffset.Now.ToUnixTimeMilliseconds() + ((int)contentJson["expires_in"] * 1000); 

                    // This grant carries no refresh token, so the token is built with an empty
                    // one.
                    return new Token(clientCredentials, accessToken, "", expiresOn);
                }
                else
                {
                    Console.WriteLine($"Error, Request to generate token failed with status: {response.StatusCode} " +
                                      $"and message " + response.ReasonPhrase);
                    LogUtil.WriteLog($"Error, Request to generate token failed with status: {response.StatusCode} " +
                                      $"and message " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                LogUtil.WriteLog("Error, Request to generate token failed with status: " + e.Message + " and message " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Changes the given token in place and returns that same object. A non-success status
        /// returns null and leaves the token as it was. Exceptions are not caught here.
        /// </summary>
        public async System.Threading.Tasks.Task<Token> RefreshToken(Token token)
        {

            Console.WriteLine("Debug, Refreshing Access token.");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "/token");
            request.Headers.Add("Authorization", "Basic " + token.ClientCredentials);

            Dictionary<string, string> tokenEpPayload = new Dictionary<string, string>
            {
                {"grant_type", "refresh_token"},
                {"refresh_token", token.RefreshToken},
                {"scope", "PRODUCTION"}
            };

            request.Content = new FormUrlEncodedContent(tokenEpPayload);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            HttpResponseMessage response = await this._client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                Console.WriteLine("Debug, Token refreshed.");
                string content = await response.Content.ReadAsStringAsync();
                JsonValue contentJson = JsonValue.Parse(content);
                var refreshToken = (string)contentJson["refresh_token"];
                var accessToken = (string)contentJson["access_token"];
                long expiresOn = DateTimeOffset.Now.ToUnixTimeMilliseconds() + ((int)contentJson["expires_in"] * 1000);

                // All three values are parsed before any field is set, so a parse failure leaves
                // the token unchanged.
                token.RefreshToken = refreshToken;
                token.AccessToken = accessToken;
                token.ExpiresOn = expiresOn;

                return token;
            }
            Console.WriteLine($"Error, Request to refresh token failed with status: {response.StatusCode} " +
                              $"and message " + response.ReasonPhrase);
            return null;
        }
    }
}
