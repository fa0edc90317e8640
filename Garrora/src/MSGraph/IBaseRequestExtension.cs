using Microsoft.Graph;
using Newtonsoft.Json.Linq;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Fluent helpers that attach auth-provider options to Graph requests and return the same
    /// request so calls can be chained.
    /// </summary>
    public static class IBaseRequestExtension
    {

        /// <summary>
        /// In order to understand the context of the request, we rely heavily on middleware
        /// </summary>
        public static T WithAccount<T>(this T br, Microsoft.Identity.Client.IAccount account, bool useSharedClient = false) where T : IBaseRequest
        {
            // MiddlewareOptions.Add throws if the key is already present, so each With method can
            // be called only once per request.
            br.MiddlewareOptions.Add("Account", new MSGraphAuthProvider.AccountMiddlewareOption(account, useSharedClient));
            return br;
        }


        public static T WithAuthType<T>(this T br, MSGraphAuthProvider.AuthType type) where T : IBaseRequest
        {
            br.MiddlewareOptions.Add("AuthType", new MSGraphAuthProvider.AuthTypeMiddlewareOption(type));
            return br;
        }

        /// <summary>
        /// This middleware instructs the auth provider to always generate an access token even if a cached one is available
        /// </summary>
        public static T WithForceLogin<T>(this T br) where T : IBaseRequest
        {
            // The mere presence of the key acts as the signal; its value is null.
            br.MiddlewareOptions.Add("ForceLogin", null);
            return br;
        }

        public static T WithScopes<T>(this T br, string[] scopes) where T : IBaseRequest
        {
            br.MiddlewareOptions.Add("Scopes", new MSGraphAuthProvider.ScopesMiddlewareOption(scopes));
            return br;
        }
    }
}
