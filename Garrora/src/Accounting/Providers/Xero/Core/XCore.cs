/*
 * Builds a Xero core client for a private application from certificate bytes. Shorter constructor
 * overloads fill in the consumer key from settings and the library's default base URI, and every
 * overload ends in the full constructor. That constructor supplies the certificate authenticator
 * and the shared mapper.
 */
using Xero.Api.Core;
using Xero.Api.Serialization;
using Xero.Api.Infrastructure.OAuth;

namespace Garrora.Accounting.Providers.Xero.Core
{
    public partial class XCore : XeroCoreApi
    {
        /// <summary>
        /// A single static mapper is shared by every client and passed as both of the base
        /// constructor's mapper arguments.
        /// </summary>
        private static readonly DefaultMapper Mapper = new DefaultMapper();

        /// <summary>
        /// Takes the consumer key from settings and the default base URI in two chained steps.
        /// </summary>
        public XCore(byte[] certBytes, bool includeRateLimiter = false)
            : this(certBytes, Garrora.Settings.Accounts.Xero.ConsumerKey, includeRateLimiter)
        {
        }

        public XCore(string baseURL, byte[] certBytes, bool includeRateLimiter = false)
            : this(baseURL, certBytes, Garrora.Settings.Accounts.Xero.ConsumerKey, includeRateLimiter)
        {
        }

        /// <summary>
        /// When includeRateLimiter is true a new RateLimiter is passed to the base; when false,
        /// null is passed instead.
        /// </summary>
        public XCore(byte[] certBytes, string consumerKey, bool includeRateLimiter = false)
            : this(DefaultBaseUri, certBytes, consumerKey, includeRateLimiter)
        {
        }

        /// <summary>
        /// A private application: requests are signed with the application's certificate, and its
        /// consumer key stands for both the consumer and the token.
        /// </summary>
        public XCore(string baseURL, byte[] certBytes, string consumerKey, bool includeRateLimiter = false)
            : base(baseURL, new PrivateAuthenticator(certBytes), new Consumer(consumerKey, consumerKey), null, Mapper, Mapper, includeRateLimiter ? new RateLimiter() : null)
        {
        }
    }
}
