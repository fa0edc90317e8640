/*
 * Signs requests for a private Xero application with an RSA-SHA1 key taken from a certificate,
 * whose bytes and password arrive in the constructor. GetSignature builds a token whose consumer
 * key and token key are both the consumer's key, and signs the URI and verb with the loaded
 * certificate. GetToken always returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Infrastructure.OAuth;
using Xero.Api.Infrastructure.OAuth.Signing;

namespace Garrora.Accounting.Providers.Xero.Core
{
    public class PrivateAuthenticator : IAuthenticator
    {
        private readonly X509Certificate2 _certificate;

        public PrivateAuthenticator(byte[] certBytes, string certPassword = "")
        {
            // A GUID in the file name gives each constructor call its own temporary path, so two
            // instances loading at once do not share a file.
            var tempFile = Path.Combine(Path.GetTempPath(), "XeroCert-" + Guid.NewGuid().ToString());
            try
            {
                File.WriteAllBytes(tempFile, certBytes);
                _certificate = new X509Certificate2();
                _certificate.Import(tempFile, certPassword, X509KeyStorageFlags.MachineKeySet);
            }
            finally
            {
                // Runs whether or not the import throws, so the certificate bytes are removed from
                // disk either way.
                File.Delete(tempFile);
            }
        }

        public string GetSignature(IConsumer consumer, IUser user, Uri uri, string verb, IConsumer consumer1)
        {
            var oauthToken = new Token()
            {
                ConsumerKey = consumer.ConsumerKey,
                TokenKey = consumer.ConsumerKey
            };

            return new RsaSha1Signer()
                       .CreateSignature(_certificate, oauthToken, uri, verb);
        }

        public X509Certificate Certificate
        {
            get { return _certificate; }
        }

        public IToken GetToken(IConsumer consumer, IUser user)
        {
            return null;
        }

        public IUser User { get; set; }
    }
}
