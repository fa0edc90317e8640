using Xero.Api.Core;
using Xero.Api.Serialization;

namespace Garrora.Accounting.Providers.Xero.Core
{
    public partial class XCore : XeroCoreApi
    {
        /// <summary>
        /// One mapper is shared by every XCore instance.
        /// </summary>
        private static readonly DefaultMapper Mapper = new DefaultMapper();

        /// <summary>
        /// The consumer key always comes from application settings, never from the caller.
        /// </summary>
        public XCore(byte[] certBytes, bool includeRateLimiter = false)
            : this(certBytes, Garrora.Settings.Accounts.Xero.ConsumerKey, includeRateLimiter)
        {
        }

        public XCore(string baseURL, byte[] certBytes, bool includeRateLimiter = false)
            : this(baseURL, certBytes, Garrora.Settings.Accounts.Xero.ConsumerKey, includeRateLimiter)
        {
        }
    }
}
