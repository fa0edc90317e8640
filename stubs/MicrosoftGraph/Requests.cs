// Stand-in for the Microsoft Graph v4 client (Microsoft.Graph 4.x and Microsoft.Graph.Core), which
// can't be restored here. Only the members the MSGraph code calls. A request is signed by the
// client's IAuthenticationProvider exactly as the real pipeline does (the request context carries
// the request's middleware options), then carried out against GraphStore, an in-memory Microsoft 365
// tenant that keeps what is written to it and answers reads from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>
    /// Empty in this stub, unlike the real IHttpProvider, which declares the members the client
    /// uses to send requests and to serialize them.
    /// </summary>
    public interface IHttpProvider
    {
    }

    public interface IMiddlewareOption
    {
    }

    public class GraphRequestContext
    {
        public IDictionary<string, IMiddlewareOption> MiddlewareOptions { get; set; } = new Dictionary<string, IMiddlewareOption>();
        public CancellationToken CancellationToken { get; set; }
        public string ClientRequestId { get; set; }
    }

    public static class RequestExtensions
    {
        public static GraphRequestContext GetRequestContext(this HttpRequestMessage httpRequestMessage)
        {
            object context;
            if (httpRequestMessage.Properties.TryGetValue(typeof(GraphRequestContext).ToString(), out context))
                return (GraphRequestContext)context;
            return new GraphRequestContext();
        }
    }

    public class Option
    {
        public Option(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class QueryOption : Option
    {
        public QueryOption(string name, string value) : base(name, value) { }
    }

    public class HeaderOption : Option
    {
        public HeaderOption(string name, string value) : base(name, value) { }
    }

    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public enum GraphErrorCode
    {
        AccessDenied,
        ActivityLimitReached,
        GeneralException,
        InvalidRange,
        InvalidRequest,
        ItemNotFound,
        MalwareDetected,
        NameAlreadyExists,
        NotAllowed,
        NotSupported,
        ResourceModified,
        ResyncRequired,
        ServiceNotAvailable,
        QuotaLimitReached,
        Unauthenticated,
        ErrorItemNotFound,
        ErrorInvalidIdMalformed,
        ErrorAccessDenied,
        ErrorInternalServerError,
        ExtensionError
    }

    public class ServiceException : Exception
    {
        public ServiceException(Error error, Exception innerException = null)
            : this(error, HttpStatusCode.InternalServerError, innerException)
        {
        }

        public ServiceException(Error error, HttpStatusCode statusCode, Exception innerException = null)
            : base(error?.Message, innerException)
        {
            Error = error;
            StatusCode = statusCode;
        }

        public Error Error { get; private set; }
        public HttpStatusCode StatusCode { get; set; }

        public bool IsMatch(string errorCode)
        {
            return string.Equals(Error?.Code, errorCode, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return $"Status Code: {StatusCode}{Environment.NewLine}{Error?.Code}: {Error?.Message}{Environment.NewLine}{base.ToString()}";
        }

        internal static ServiceException NotFound(string what)
        {
            return new ServiceException(new Error { Code = GraphErrorCode.ItemNotFound.ToString(), Message = "The specified object was not found in the store: " + what }, HttpStatusCode.NotFound);
        }

        internal static ServiceException BadRequest(string message)
        {
            return new ServiceException(new Error { Code = GraphErrorCode.InvalidRequest.ToString(), Message = message }, HttpStatusCode.BadRequest);
        }
    }

    public interface IBaseClient
    {
        IAuthenticationProvider AuthenticationProvider { get; }
        string BaseUrl { get; set; }
    }

    public interface IBaseRequest
    {
        string ContentType { get; set; }
        IList<HeaderOption> Headers { get; }
        IBaseClient Client { get; }
        string Method { get; set; }
        string RequestUrl { get; }
        IList<QueryOption> QueryOptions { get; }
        IDictionary<string, IMiddlewareOption> MiddlewareOptions { get; }
    }

    /// <summary>
    /// A request: its URL, query options, headers and middleware options. SendAsync signs it with
    /// the client's authentication provider and then carries it out against the tenant store.
    /// </summary>
    public class BaseRequest : IBaseRequest
    {
        public BaseRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null)
        {
            Client = client;
            Headers = new List<HeaderOption>();
            QueryOptions = new List<QueryOption>();
            MiddlewareOptions = new Dictionary<string, IMiddlewareOption>();
            Method = "GET";
            string url = requestUrl ?? "";
            int q = url.IndexOf('?');
            if (q >= 0)
            {
                foreach (string pair in url.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                    QueryOptions.Add(new QueryOption(name, value));
                }
                url = url.Substring(0, q);
            }
            RequestUrl = url;
            if (options != null)
            {
                foreach (Option option in options)
                {
                    if (option is HeaderOption header)
                        Headers.Add(header);
                    else if (option is QueryOption query)
                        QueryOptions.Add(query);
                }
            }
        }

        public string ContentType { get; set; }
        public IList<HeaderOption> Headers { get; private set; }
        public IBaseClient Client { get; private set; }
        public string Method { get; set; }
        public string RequestUrl { get; internal set; }
        public IList<QueryOption> QueryOptions { get; private set; }
        public IDictionary<string, IMiddlewareOption> MiddlewareOptions { get; private set; }

        internal GraphStore Store => GraphStore.Default;

        /// <summary>The path of the request below the client's base URL, e.g. "me/events/{id}".</summary>
        internal string Path
        {
            get
            {
                string url = RequestUrl ?? "";
                string baseUrl = Client?.BaseUrl ?? "";
                if (baseUrl.Length > 0 && url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase))
                    url = url.Substring(baseUrl.Length);
                return url.Trim('/');
            }
        }

        internal string Query(string name)
        {
            return QueryOptions.LastOrDefault(o => string.Equals(o.Name.TrimStart('$'), name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        internal void SetQuery(string name, string value)
        {
            foreach (QueryOption old in QueryOptions.Where(o => o.Name == name).ToList())
                QueryOptions.Remove(old);
            if (value != null)
                QueryOptions.Add(new QueryOption(name, value));
        }

        internal string UrlWithQuery()
        {
            if (QueryOptions.Count == 0)
                return RequestUrl;
            return RequestUrl + "?" + string.Join("&", QueryOptions.Select(o => Uri.EscapeDataString(o.Name) + "=" + Uri.EscapeDataString(o.Value ?? "")));
        }

        /// <summary>
        /// Signs the request (the authentication provider sees the request's middleware options
        /// through GetRequestContext) and carries it out.
        /// </summary>
        internal async Task<T> SendAsync<T>(string method, Func<GraphStore, object> work)
        {
            await AuthenticateAsync(method).ConfigureAwait(false);
            return (T)Store.Run(work);
        }

        internal async Task AuthenticateAsync(string method)
        {
            Method = method;
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), UrlWithQuery()))
            {
                // The context carries only the middleware options, and its CancellationToken and
                // ClientRequestId stay at their defaults, whereas the real client also fills in
                // the call's cancellation token and a client request id.
                message.Properties[typeof(GraphRequestContext).ToString()] = new GraphRequestContext { MiddlewareOptions = MiddlewareOptions };
                foreach (HeaderOption header in Headers)
                    message.Headers.TryAddWithoutValidation(header.Name, header.Value);
                if (Client?.AuthenticationProvider != null)
                    await Client.AuthenticationProvider.AuthenticateRequestAsync(message).ConfigureAwait(false);
            }
        }

        /// <summary>What a batch step does when it is run: a GET of this request.</summary>
        internal virtual Task<object> GetForBatchAsync()
        {
            return Task.FromResult(Store.Run(s => s.GetItem(Path, this)));
        }
    }

    /// <summary>A request for one entity: read, update, delete.</summary>
    public class EntityRequest<T> : BaseRequest where T : Entity
    {
        public EntityRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }

        public Task<T> GetAsync() => GetAsync(CancellationToken.None);

        /// <summary>
        /// The token is ignored here, as it is in every other overload in this file that takes one,
        /// while the real client passes it on to the HTTP send so that the call can be cancelled.
        /// </summary>
        public Task<T> GetAsync(CancellationToken cancellationToken)
        {
            return SendAsync<T>("GET", s => s.GetItem(Path, this));
        }

        public Task<T> UpdateAsync(T entity) => UpdateAsync(entity, CancellationToken.None);

        public Task<T> UpdateAsync(T entity, CancellationToken cancellationToken)
        {
            return SendAsync<T>("PATCH", s => s.Update(Path, entity, this));
        }

        public Task DeleteAsync() => DeleteAsync(CancellationToken.None);

        public Task DeleteAsync(CancellationToken cancellationToken)
        {
            return SendAsync<object>("DELETE", s => { s.Delete(Path); return null; });
        }

        public EntityRequest<T> Select(string value)
        {
            SetQuery("$select", value);
            return this;
        }

        public EntityRequest<T> Select(Expression<Func<T, object>> selectExpression)
        {
            return Select(ExpressionNames.Of(selectExpression));
        }

        public EntityRequest<T> Expand(string value)
        {
            // An empty or null value removes $expand here, and each call replaces the earlier
            // value, whereas the real request adds a new $expand query option on every call,
            // whatever the value.
            SetQuery("$expand", string.IsNullOrEmpty(value) ? null : value);
            return this;
        }

        public EntityRequest<T> Expand(Expression<Func<T, object>> expandExpression)
        {
            return Expand(ExpressionNames.Of(expandExpression));
        }
    }

    public interface IEntityRequest<T> : IBaseRequest where T : Entity
    {
    }

    public interface ICollectionRequest<TPage> : IBaseRequest
    {
        Task<TPage> GetAsync();
    }

    /// <summary>
    /// A request for a collection: list (filtered, searched, paged) and add. TPage is the page
    /// interface the caller holds; its class has the same name without the leading I.
    /// </summary>
    public class CollectionRequest<T, TPage> : BaseRequest, ICollectionRequest<TPage> where T : Entity where TPage : class
    {
        public CollectionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }

        public Task<TPage> GetAsync() => GetAsync(CancellationToken.None);

        public Task<TPage> GetAsync(CancellationToken cancellationToken)
        {
            return SendAsync<TPage>("GET", s => MakePage(s));
        }

        public Task<T> AddAsync(T entity) => AddAsync(entity, CancellationToken.None);

        public Task<T> AddAsync(T entity, CancellationToken cancellationToken)
        {
            return SendAsync<T>("POST", s => s.Add(Path, entity));
        }

        /// <summary>
        /// As in EntityRequest, each of these setters replaces an earlier option of the same name,
        /// and Expand and Filter drop theirs on an empty value, where the real request adds another
        /// query option on every call.
        /// </summary>
        public CollectionRequest<T, TPage> Select(string value) { SetQuery("$select", value); return this; }
        public CollectionRequest<T, TPage> Select(Expression<Func<T, object>> selectExpression) => Select(ExpressionNames.Of(selectExpression));
        public CollectionRequest<T, TPage> Expand(string value) { SetQuery("$expand", string.IsNullOrEmpty(value) ? null : value); return this; }
        public CollectionRequest<T, TPage> Expand(Expression<Func<T, object>> expandExpression) => Expand(ExpressionNames.Of(expandExpression));
        public CollectionRequest<T, TPage> Filter(string value) { SetQuery("$filter", string.IsNullOrEmpty(value) ? null : value); return this; }
        public CollectionRequest<T, TPage> OrderBy(string value) { SetQuery("$orderby", value); return this; }
        public CollectionRequest<T, TPage> Top(int value) { SetQuery("$top", value.ToString()); return this; }
        public CollectionRequest<T, TPage> Skip(int value) { SetQuery("$skip", value.ToString()); return this; }

        internal override Task<object> GetForBatchAsync()
        {
            return Task.FromResult(Store.Run(s => MakePage(s)));
        }

        private object MakePage(GraphStore store)
        {
            IEnumerable<Entity> all = store.List(Path, this);
            List<Entity> matching = store.Shape(all, this).ToList();
            int skip = int.TryParse(Query("skip"), out int sk) ? sk : 0;
            int top = int.TryParse(Query("top"), out int tp) ? tp : GraphStore.PageSize;
            Type pageType = typeof(TPage).IsInterface
                ? typeof(TPage).Assembly.GetType(typeof(TPage).Namespace + "." + typeof(TPage).Name.Substring(1))
                : typeof(TPage);
            CollectionPage<T, TPage> page = (CollectionPage<T, TPage>)Activator.CreateInstance(pageType);
            page.AddRange(matching.Skip(skip).Take(top).Cast<T>());
            if (skip + top < matching.Count)
            {
                CollectionRequest<T, TPage> next = new CollectionRequest<T, TPage>(RequestUrl, Client);
                foreach (QueryOption option in QueryOptions.Where(o => o.Name != "$skip"))
                    next.QueryOptions.Add(option);
                next.SetQuery("$skip", (skip + top).ToString());
                page.NextPageRequest = next;
            }
            else if (Path.EndsWith("/delta", StringComparison.OrdinalIgnoreCase))
            {
                // The last page of a delta round carries the link for the next round.
                CollectionRequest<T, TPage> link = new CollectionRequest<T, TPage>(RequestUrl, Client);
                foreach (QueryOption option in QueryOptions.Where(o => o.Name != "$skip" && o.Name != "$deltatoken"))
                    link.QueryOptions.Add(option);
                link.SetQuery("$deltatoken", store.Version.ToString());
                page.AdditionalData["@odata.deltaLink"] = link.UrlWithQuery();
            }
            return page;
        }
    }

    /// <summary>A request that runs an action (POST) and returns its result.</summary>
    public class ActionRequest<TResult> : BaseRequest
    {
        private readonly Func<GraphStore, BaseRequest, object> _action;

        internal ActionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options, Func<GraphStore, BaseRequest, object> action) : base(requestUrl, client, options)
        {
            _action = action;
        }

        public Task<TResult> PostAsync() => PostAsync(CancellationToken.None);

        public Task<TResult> PostAsync(CancellationToken cancellationToken)
        {
            return SendAsync<TResult>("POST", s => _action(s, this));
        }
    }

    /// <summary>An action with no result (send, sendMail, checkin).</summary>
    public class ActionRequest : BaseRequest
    {
        private readonly Func<GraphStore, BaseRequest, object> _action;

        internal ActionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options, Func<GraphStore, BaseRequest, object> action) : base(requestUrl, client, options)
        {
            _action = action;
        }

        public Task PostAsync() => PostAsync(CancellationToken.None);

        public Task PostAsync(CancellationToken cancellationToken)
        {
            return SendAsync<object>("POST", s => _action(s, this));
        }
    }

    /// <summary>The content ($value) of a drive item, attachment or message.</summary>
    public class StreamRequest : BaseRequest
    {
        public StreamRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }

        public Task<System.IO.Stream> GetAsync() => GetAsync(CancellationToken.None);

        public Task<System.IO.Stream> GetAsync(CancellationToken cancellationToken)
        {
            return SendAsync<System.IO.Stream>("GET", s => s.GetContent(Path));
        }

        public Task<T> PutAsync<T>(System.IO.Stream content) where T : Entity
        {
            return PutAsync<T>(content, CancellationToken.None);
        }

        public Task<T> PutAsync<T>(System.IO.Stream content, CancellationToken cancellationToken) where T : Entity
        {
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            content.CopyTo(buffer);
            return SendAsync<T>("PUT", s => s.PutContent(Path, buffer.ToArray(), Query("@microsoft.graph.conflictBehavior")));
        }
    }

    /// <summary>Names of the members an anonymous-object selector picks, as $select/$expand take them.</summary>
    internal static class ExpressionNames
    {
        public static string Of<T>(Expression<Func<T, object>> expression)
        {
            Expression body = expression.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is NewExpression newExpression)
                return string.Join(",", newExpression.Arguments.OfType<MemberExpression>().Select(m => Camel(m.Member.Name)));
            if (body is MemberExpression member)
                return Camel(member.Member.Name);
            // Any other shape of expression gives null, which Select and Expand pass to SetQuery,
            // removing $select or $expand, whereas the real Select and Expand throw
            // ArgumentException for an expression they cannot read.
            return null;
        }

        private static string Camel(string name)
        {
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
