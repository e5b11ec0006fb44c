/*
 * Holds the tokens and optional client credentials and expiry returned by the configuration
 * endpoint.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service
{
    public class Token
    {
        public string ClientCredentials { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public long ExpiresOn { get; set; }

        public Token(string clientCredentials, string accessToken, string refreshToken, long expiresOn)
        {
            ClientCredentials = clientCredentials;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresOn = expiresOn;
        }

        /// <summary>
        /// Used by GetTokenFromConfigEndpoint. ClientCredentials stays null and ExpiresOn stays 0.
        /// </summary>
        public Token(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// Leaves RefreshToken and ClientCredentials null and ExpiresOn at 0.
        /// </summary>
        public Token(string accessToken)
        {
            AccessToken = accessToken;
        }
    }
}
