using System;
using System.Security.Cryptography;
using System.Text;
using Garrora.CertificateBuilder.Core.Network;

namespace Garrora.CertificateBuilder.Core.Helpers
{
    /// <summary>
    /// Pairs clients with a server: the server publishes its share under a short PIN through
    /// the REST service, and a client's setup looks the share up by that PIN.
    /// </summary>
    public static class PinCodeSetupHelper
    {
        public const int PIN_LENGTH = 5;

        // No 0/O or 1/I, so a PIN read out over the phone is not mistaken.
        private const string PIN_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string RandomString(int length)
        {
            byte[] bytes = new byte[length];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            StringBuilder result = new StringBuilder(length);
            foreach (byte b in bytes)
            {
                result.Append(PIN_CHARACTERS[b % PIN_CHARACTERS.Length]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Publishes the share location under the PIN (a new one when blank). The PIN is replaced
        /// by the one the service keeps it under before okCallback runs; errorCallback runs when
        /// the service cannot be reached or refuses. Both callbacks may be null.
        /// </summary>
        public static void RegisterServerData(ref string pin, Action okCallback, Action errorCallback, string location)
        {
            if (string.IsNullOrEmpty(pin))
            {
                pin = RandomString(PIN_LENGTH);
            }

            try
            {
                pin = RestHelper.GetInstance(false).RegisterServerShare(pin, location);
            }
            catch (Exception)
            {
                errorCallback?.Invoke();
                return;
            }

            okCallback?.Invoke();
        }

        /// <summary>
        /// The share a server published under the PIN, or null when there is none.
        /// </summary>
        public static string GetServerData(string pin)
        {
            return RestHelper.GetInstance(false).GetServerShare(pin.Trim().ToUpper());
        }
    }
}
