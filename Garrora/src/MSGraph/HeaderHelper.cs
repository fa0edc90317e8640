using Microsoft.Graph;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Adds a header to a Graph request and returns the same request, so it can be chained like
    /// the With... helpers of IBaseRequestExtension.
    /// </summary>
    public static class HeaderHelper
    {
        public static T Header<T>(T request, string name, string value) where T : IBaseRequest
        {
            request.Headers.Add(new HeaderOption(name, value));
            return request;
        }
    }
}
