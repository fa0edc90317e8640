using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Connection = Garrora.Settings.Accounts.QBO.Connection;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// Keeps the QuickBooks Online OAuth2 tokens held in Settings.Accounts.QBO.Connection fresh.
    /// </summary>
    public static class OAuth2_Helper
    {
        /// <summary>
        /// The token service that exchanges a refresh token for a new pair; settable so another
        /// server can stand in for it.
        /// </summary>
        public static string TokenEndpoint = "https://oauth.platform.intuit.com/oauth2/v1/tokens/bearer";

        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Trades the stored refresh token for new tokens and stores both with their expiry
        /// times. Returns false, keeping the stored tokens, when the service refuses or the reply
        /// lacks the token data.
        /// </summary>
        public static async Task<bool> RefreshToken()
        {
            // The client credentials are sent as HTTP Basic auth, base64 of "clientId:clientSecret".
            var c = System.Text.Encoding.ASCII.GetBytes(Connection.OAuth2_ClientID + ":" + Connection.OAuth2_ClientSecret);

            var request = new HttpRequestMessage(HttpMethod.Post, TokenEndpoint);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(c));
            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = new FormUrlEncodedContent(
                new[] {
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("refresh_token", Connection.OAuth2_RefreshToken) });

            var httpResult = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (!httpResult.IsSuccessStatusCode)
            {
                return false;
            }

            var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await httpResult.Content.ReadAsStringAsync().ConfigureAwait(false));
            if (data == null || !data.ContainsKey("access_token") || !data.ContainsKey("refresh_token") || !data.ContainsKey("expires_in"))
            {
                return false;
            }

            Connection.OAuth2_AccessToken = data["access_token"] as string;
            Connection.OAuth2_RefreshToken = data["refresh_token"] as string;
            Connection.OAuth2_AccessTokenExpiration = DateTime.Now.AddSeconds(Convert.ToInt32(data["expires_in"].ToString()));
            if (data.ContainsKey("x_refresh_token_expires_in"))
            {
                Connection.OAuth2_RefreshTokenExpiration = DateTime.Now.AddSeconds(Convert.ToInt32(data["x_refresh_token_expires_in"].ToString()));
            }
            return true;
        }
    }
}
