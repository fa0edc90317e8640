/*
 * Signs URLs with an HMAC-SHA1 key: AddClientIdAndSign appends a client parameter and hands the
 * result to Sign, which hashes the path and query and appends the signature.
 */
using Garrora.Data;
using System;
using System.Linq;
using System.Text;

namespace Garrora.Utilities
{
    public struct GoogleSignedUrl
    {
        public static string Sign(string url)
        {
            string keyString = "YOUR_URL_SIGNING_KEY";

            ASCIIEncoding encoding = new ASCIIEncoding();
            // The key is stored in URL-safe base64, so '-' and '_' are mapped back to '+' and '/'
            // before decoding.
            var secret = Convert.FromBase64String(keyString.Replace("-", "+").Replace("_", "/"));

            Uri uri = new Uri(url);
            byte[] resourceAndQuery = encoding.GetBytes(uri.LocalPath + uri.Query);

            var hmac = new System.Security.Cryptography.HMACSHA1(secret);

            // The signature gets the reverse mapping so it can sit in a query string without
            // escaping.
            var result = Convert.ToBase64String(hmac.ComputeHash(resourceAndQuery)).Replace("+", "-").Replace("/", "_");
            url = string.Format("{0}://{1}{2}{3}&signature={4}", uri.Scheme, uri.Host, uri.LocalPath, uri.Query, result);
            return url;
        }

        public static string AddClientIdAndSign(string url)
        {
            string clientKey = "YOUR_CLIENT_ID";

            // Sign always appends "&signature=", so adding the client parameter here also
            // guarantees the URL has a query before signing.
            string prefix = "?";
            if (url.Contains('?'))
            {
                prefix = "&";
            }

            return Sign(String.Format("{0}{1}client={2}", url, prefix, clientKey));
        }
    }
}
