// Stand-in for the Microsoft Graph v4 client: GraphServiceClient and the request builders the
// MSGraph code walks (see Requests.cs). A builder only composes the URL; its Request() carries it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class GraphServiceClient : IBaseClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
            : this("https://graph.microsoft.com/v1.0", authenticationProvider, httpProvider)
        {
        }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
        {
            BaseUrl = baseUrl;
            AuthenticationProvider = authenticationProvider;
            // A null httpProvider stays null in this stub, whereas the library's
            // GraphServiceClient falls back to a default HTTP provider of its own, so code that
            // reads HttpProvider here must expect null.
            HttpProvider = httpProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; set; }
        public IHttpProvider HttpProvider { get; private set; }
        public string BaseUrl { get; set; }

        public UserRequestBuilder Me => new UserRequestBuilder(BaseUrl + "/me", this);
        public SitesCollectionRequestBuilder Sites => new SitesCollectionRequestBuilder(BaseUrl + "/sites", this);
        public CollectionRequestBuilder<Group, IGraphServiceGroupsCollectionPage, EntityRequestBuilder<Group>> Groups => new CollectionRequestBuilder<Group, IGraphServiceGroupsCollectionPage, EntityRequestBuilder<Group>>(BaseUrl + "/groups", this);
        public CollectionRequestBuilder<SchemaExtension, IGraphServiceSchemaExtensionsCollectionPage, EntityRequestBuilder<SchemaExtension>> SchemaExtensions => new CollectionRequestBuilder<SchemaExtension, IGraphServiceSchemaExtensionsCollectionPage, EntityRequestBuilder<SchemaExtension>>(BaseUrl + "/schemaExtensions", this);
        public SharesCollectionRequestBuilder Shares => new SharesCollectionRequestBuilder(BaseUrl + "/shares", this);
        public BatchRequestBuilder Batch => new BatchRequestBuilder(BaseUrl + "/$batch", this);
    }

    public class BaseRequestBuilder
    {
        public BaseRequestBuilder(string requestUrl, IBaseClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        public IBaseClient Client { get; private set; }
        public string RequestUrl { get; private set; }

        public string AppendSegmentToRequestUrl(string urlSegment)
        {
            return RequestUrl + "/" + urlSegment;
        }

        protected T Builder<T>(string segment) where T : BaseRequestBuilder
        {
            return (T)Activator.CreateInstance(typeof(T), AppendSegmentToRequestUrl(segment), Client);
        }
    }

    public class EntityRequestBuilder<T> : BaseRequestBuilder where T : Entity
    {
        public EntityRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public EntityRequest<T> Request() => Request(null);

        public EntityRequest<T> Request(IEnumerable<Option> options) => new EntityRequest<T>(RequestUrl, Client, options);
    }

    public class CollectionRequestBuilder<T, TPage, TItem> : BaseRequestBuilder where T : Entity where TPage : class where TItem : BaseRequestBuilder
    {
        public CollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        /// <summary>
        /// The id is URL-escaped here, and a null id becomes an empty segment, unlike the library's
        /// indexers, which append the id to the URL as given without escaping it.
        /// </summary>
        public TItem this[string id] => Builder<TItem>(Uri.EscapeDataString(id ?? ""));

        public CollectionRequest<T, TPage> Request() => Request(null);

        public CollectionRequest<T, TPage> Request(IEnumerable<Option> options) => new CollectionRequest<T, TPage>(RequestUrl, Client, options);
    }

    /// <summary>A calendar view (a window of occurrences) and its delta rounds.</summary>
    public class CalendarViewRequestBuilder<TPage> : BaseRequestBuilder where TPage : class
    {
        public CalendarViewRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequest<Event, TPage> Request() => Request(null);

        public CollectionRequest<Event, TPage> Request(IEnumerable<Option> options) => new CollectionRequest<Event, TPage>(RequestUrl, Client, options);

        public EventDeltaRequestBuilder Delta() => new EventDeltaRequestBuilder(AppendSegmentToRequestUrl("delta"), Client);
    }

    public interface IEventDeltaRequest : ICollectionRequest<IEventDeltaCollectionPage>
    {
    }

    public class EventDeltaRequest : CollectionRequest<Event, IEventDeltaCollectionPage>, IEventDeltaRequest
    {
        public EventDeltaRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }
    }

    public class EventDeltaRequestBuilder : BaseRequestBuilder
    {
        public EventDeltaRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IEventDeltaRequest Request() => Request(null);

        public IEventDeltaRequest Request(IEnumerable<Option> options) => new EventDeltaRequest(RequestUrl, Client, options);
    }

    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        public UserRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CalendarRequestBuilder Calendar => Builder<CalendarRequestBuilder>("calendar");
        public CollectionRequestBuilder<Calendar, IUserCalendarsCollectionPage, CalendarRequestBuilder> Calendars => Builder<CollectionRequestBuilder<Calendar, IUserCalendarsCollectionPage, CalendarRequestBuilder>>("calendars");
        public CollectionRequestBuilder<CalendarGroup, IUserCalendarGroupsCollectionPage, CalendarGroupRequestBuilder> CalendarGroups => Builder<CollectionRequestBuilder<CalendarGroup, IUserCalendarGroupsCollectionPage, CalendarGroupRequestBuilder>>("calendarGroups");
        public CollectionRequestBuilder<Event, IUserEventsCollectionPage, EventRequestBuilder> Events => Builder<CollectionRequestBuilder<Event, IUserEventsCollectionPage, EventRequestBuilder>>("events");
        public CalendarViewRequestBuilder<IUserCalendarViewCollectionPage> CalendarView => Builder<CalendarViewRequestBuilder<IUserCalendarViewCollectionPage>>("calendarView");
        public OutlookUserRequestBuilder Outlook => Builder<OutlookUserRequestBuilder>("outlook");
        public CollectionRequestBuilder<Message, IUserMessagesCollectionPage, MessageRequestBuilder> Messages => Builder<CollectionRequestBuilder<Message, IUserMessagesCollectionPage, MessageRequestBuilder>>("messages");
        public MailFoldersCollectionRequestBuilder MailFolders => Builder<MailFoldersCollectionRequestBuilder>("mailFolders");
        public CollectionRequestBuilder<LicenseDetails, IUserLicenseDetailsCollectionPage, EntityRequestBuilder<LicenseDetails>> LicenseDetails => Builder<CollectionRequestBuilder<LicenseDetails, IUserLicenseDetailsCollectionPage, EntityRequestBuilder<LicenseDetails>>>("licenseDetails");
        public CollectionRequestBuilder<Site, IUserFollowedSitesCollectionWithReferencesPage, SiteRequestBuilder> FollowedSites => Builder<CollectionRequestBuilder<Site, IUserFollowedSitesCollectionWithReferencesPage, SiteRequestBuilder>>("followedSites");
        public CollectionRequestBuilder<Drive, IUserDrivesCollectionPage, DriveRequestBuilder> Drives => Builder<CollectionRequestBuilder<Drive, IUserDrivesCollectionPage, DriveRequestBuilder>>("drives");
        public DriveRequestBuilder Drive => Builder<DriveRequestBuilder>("drive");

        public ActionRequestBuilder SendMail(Message Message, bool? SaveToSentItems = null)
        {
            return new ActionRequestBuilder(AppendSegmentToRequestUrl("sendMail"), Client, (store, request) => store.SendMail(Message, SaveToSentItems ?? true));
        }
    }

    public class OutlookUserRequestBuilder : BaseRequestBuilder
    {
        public OutlookUserRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<OutlookCategory, IOutlookUserMasterCategoriesCollectionPage, EntityRequestBuilder<OutlookCategory>> MasterCategories => Builder<CollectionRequestBuilder<OutlookCategory, IOutlookUserMasterCategoriesCollectionPage, EntityRequestBuilder<OutlookCategory>>>("masterCategories");
    }

    public class CalendarGroupRequestBuilder : EntityRequestBuilder<CalendarGroup>
    {
        public CalendarGroupRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<Calendar, ICalendarGroupCalendarsCollectionPage, CalendarRequestBuilder> Calendars => Builder<CollectionRequestBuilder<Calendar, ICalendarGroupCalendarsCollectionPage, CalendarRequestBuilder>>("calendars");
    }

    public class CalendarRequestBuilder : EntityRequestBuilder<Calendar>
    {
        public CalendarRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<Event, ICalendarEventsCollectionPage, EventRequestBuilder> Events => Builder<CollectionRequestBuilder<Event, ICalendarEventsCollectionPage, EventRequestBuilder>>("events");
        public CalendarViewRequestBuilder<ICalendarCalendarViewCollectionPage> CalendarView => Builder<CalendarViewRequestBuilder<ICalendarCalendarViewCollectionPage>>("calendarView");
        public CollectionRequestBuilder<CalendarPermission, ICalendarCalendarPermissionsCollectionPage, EntityRequestBuilder<CalendarPermission>> CalendarPermissions => Builder<CollectionRequestBuilder<CalendarPermission, ICalendarCalendarPermissionsCollectionPage, EntityRequestBuilder<CalendarPermission>>>("calendarPermissions");
    }

    public interface IEventRequest : IEntityRequest<Event>
    {
    }

    public class EventRequest : EntityRequest<Event>, IEventRequest
    {
        public EventRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }
    }

    public class EventRequestBuilder : BaseRequestBuilder
    {
        public EventRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public EventRequest Request() => Request(null);

        public EventRequest Request(IEnumerable<Option> options) => new EventRequest(RequestUrl, Client, options);

        public CollectionRequestBuilder<Extension, IEventExtensionsCollectionPage, EntityRequestBuilder<Extension>> Extensions => Builder<CollectionRequestBuilder<Extension, IEventExtensionsCollectionPage, EntityRequestBuilder<Extension>>>("extensions");
        public CollectionRequestBuilder<Event, IEventInstancesCollectionPage, EventRequestBuilder> Instances => Builder<CollectionRequestBuilder<Event, IEventInstancesCollectionPage, EventRequestBuilder>>("instances");
    }

    public class MailFoldersCollectionRequestBuilder : CollectionRequestBuilder<MailFolder, IUserMailFoldersCollectionPage, MailFolderRequestBuilder>
    {
        public MailFoldersCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<MailFolder, IMailFolderDeltaCollectionPage, MailFolderRequestBuilder> Delta() => Builder<CollectionRequestBuilder<MailFolder, IMailFolderDeltaCollectionPage, MailFolderRequestBuilder>>("delta");
    }

    public class MailFolderRequestBuilder : EntityRequestBuilder<MailFolder>
    {
        public MailFolderRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<MailFolder, IMailFolderChildFoldersCollectionPage, MailFolderRequestBuilder> ChildFolders => Builder<CollectionRequestBuilder<MailFolder, IMailFolderChildFoldersCollectionPage, MailFolderRequestBuilder>>("childFolders");
        public CollectionRequestBuilder<Message, IMailFolderMessagesCollectionPage, MessageRequestBuilder> Messages => Builder<CollectionRequestBuilder<Message, IMailFolderMessagesCollectionPage, MessageRequestBuilder>>("messages");
    }

    public class MessageRequestBuilder : EntityRequestBuilder<Message>
    {
        public MessageRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public MessageAttachmentsCollectionRequestBuilder Attachments => Builder<MessageAttachmentsCollectionRequestBuilder>("attachments");
        public StreamRequestBuilder Content => Builder<StreamRequestBuilder>("$value");

        public ActionRequestBuilder Send()
        {
            return new ActionRequestBuilder(AppendSegmentToRequestUrl("send"), Client, (store, request) => store.Send(request.Path.Substring(0, request.Path.LastIndexOf('/'))));
        }
    }

    public class MessageAttachmentsCollectionRequestBuilder : CollectionRequestBuilder<Attachment, IMessageAttachmentsCollectionPage, AttachmentRequestBuilder>
    {
        public MessageAttachmentsCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public ActionRequestBuilder<UploadSession> CreateUploadSession(AttachmentItem AttachmentItem)
        {
            return new ActionRequestBuilder<UploadSession>(AppendSegmentToRequestUrl("createUploadSession"), Client,
                (store, request) => store.CreateUploadSession(request.Path.Substring(0, request.Path.LastIndexOf('/')), null, AttachmentItem));
        }
    }

    public class AttachmentRequestBuilder : EntityRequestBuilder<Attachment>
    {
        public AttachmentRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }
    }

    /// <summary>A file attachment, or any URL whose $value is content (a message's MIME).</summary>
    public class FileAttachmentRequestBuilder : EntityRequestBuilder<FileAttachment>
    {
        public FileAttachmentRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public StreamRequestBuilder Content => Builder<StreamRequestBuilder>("$value");
    }

    public class StreamRequestBuilder : BaseRequestBuilder
    {
        public StreamRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public StreamRequest Request() => Request(null);

        public StreamRequest Request(IEnumerable<Option> options) => new StreamRequest(RequestUrl, Client, options);
    }

    public class ActionRequestBuilder : BaseRequestBuilder
    {
        private readonly Func<GraphStore, BaseRequest, object> _action;

        internal ActionRequestBuilder(string requestUrl, IBaseClient client, Func<GraphStore, BaseRequest, object> action) : base(requestUrl, client)
        {
            _action = action;
        }

        public ActionRequest Request() => Request(null);

        public ActionRequest Request(IEnumerable<Option> options) => new ActionRequest(RequestUrl, Client, options, _action);
    }

    public class ActionRequestBuilder<TResult> : BaseRequestBuilder
    {
        private readonly Func<GraphStore, BaseRequest, object> _action;

        internal ActionRequestBuilder(string requestUrl, IBaseClient client, Func<GraphStore, BaseRequest, object> action) : base(requestUrl, client)
        {
            _action = action;
        }

        public ActionRequest<TResult> Request() => Request(null);

        public ActionRequest<TResult> Request(IEnumerable<Option> options) => new ActionRequest<TResult>(RequestUrl, Client, options, _action);
    }

    public class DriveRequestBuilder : EntityRequestBuilder<Drive>
    {
        public DriveRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public DriveItemRequestBuilder Root => Builder<DriveItemRequestBuilder>("root");
        public CollectionRequestBuilder<DriveItem, IDriveItemChildrenCollectionPage, DriveItemRequestBuilder> Items => Builder<CollectionRequestBuilder<DriveItem, IDriveItemChildrenCollectionPage, DriveItemRequestBuilder>>("items");
        public CollectionRequestBuilder<DriveItem, IDriveFollowingCollectionPage, DriveItemRequestBuilder> Following => Builder<CollectionRequestBuilder<DriveItem, IDriveFollowingCollectionPage, DriveItemRequestBuilder>>("following");

        public CollectionRequestBuilder<DriveItem, IDriveSharedWithMeCollectionPage, DriveItemRequestBuilder> SharedWithMe() => Builder<CollectionRequestBuilder<DriveItem, IDriveSharedWithMeCollectionPage, DriveItemRequestBuilder>>("sharedWithMe");
    }

    public interface IDriveItemRequestBuilder
    {
        EntityRequest<DriveItem> Request();
        EntityRequest<DriveItem> Request(IEnumerable<Option> options);
    }

    public class DriveItemRequestBuilder : EntityRequestBuilder<DriveItem>, IDriveItemRequestBuilder
    {
        public DriveItemRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<DriveItem, IDriveItemChildrenCollectionPage, DriveItemRequestBuilder> Children => Builder<CollectionRequestBuilder<DriveItem, IDriveItemChildrenCollectionPage, DriveItemRequestBuilder>>("children");
        public CollectionRequestBuilder<Permission, IDriveItemPermissionsCollectionPage, EntityRequestBuilder<Permission>> Permissions => Builder<CollectionRequestBuilder<Permission, IDriveItemPermissionsCollectionPage, EntityRequestBuilder<Permission>>>("permissions");
        public StreamRequestBuilder Content => Builder<StreamRequestBuilder>("content");

        /// <summary>The item at a path below this one (Graph writes it "item:/path:").</summary>
        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            // This differs from the library, which builds the URL as RequestUrl + ":" + path + ":"
            // with the path left unescaped. Here the stub appends an itemPath= segment instead,
            // with backslashes turned into slashes, leading slashes dropped and the rest escaped.
            // For example, a path of "\Docs\a b.txt" becomes the segment
            // itemPath=Docs%2Fa%20b.txt.
            return Builder<DriveItemRequestBuilder>("itemPath=" + Uri.EscapeDataString((path ?? "").Replace('\\', '/').TrimStart('/')));
        }

        public ActionRequestBuilder<UploadSession> CreateUploadSession(DriveItemUploadableProperties item = null)
        {
            string conflict = item?.AdditionalData != null && item.AdditionalData.TryGetValue("@microsoft.graph.conflictBehavior", out object c) ? c as string : null;
            // Only the "@microsoft.graph.conflictBehavior" entry of the item's AdditionalData
            // reaches the store. The item's other properties are dropped, unlike the library,
            // which posts the whole item as the request body.
            return new ActionRequestBuilder<UploadSession>(AppendSegmentToRequestUrl("createUploadSession"), Client,
                (store, request) => store.CreateUploadSession(request.Path.Substring(0, request.Path.LastIndexOf('/')), conflict, null));
        }

        public ActionRequestBuilder<Permission> CreateLink(string type, string scope = null, DateTimeOffset? expirationDateTime = null, string password = null, string message = null)
        {
            // The expirationDateTime, password and message arguments are ignored in this stub. The
            // library sends them in the createLink request body.
            return new ActionRequestBuilder<Permission>(AppendSegmentToRequestUrl("createLink"), Client,
                (store, request) => store.CreateLink(request.Path.Substring(0, request.Path.LastIndexOf('/')), type, scope));
        }

        public ActionRequestBuilder<IDriveItemInviteCollectionPage> Invite(IEnumerable<DriveRecipient> recipients, bool? requireSignIn = null, IEnumerable<string> roles = null, bool? sendInvitation = null, string message = null, string expirationDateTime = null)
        {
            // The sendInvitation, message and expirationDateTime arguments are ignored in this
            // stub. Only recipients, requireSignIn and roles reach the store, while the library
            // sends all of them in the invite request body.
            return new ActionRequestBuilder<IDriveItemInviteCollectionPage>(AppendSegmentToRequestUrl("invite"), Client, (store, request) =>
            {
                DriveItemInviteCollectionPage page = new DriveItemInviteCollectionPage();
                page.AddRange(store.Invite(request.Path.Substring(0, request.Path.LastIndexOf('/')), recipients, requireSignIn, roles));
                return page;
            });
        }

        public ActionRequestBuilder Checkin(string checkInAs = null, string comment = null)
        {
            // checkInAs is ignored in this stub, and only the comment reaches the store. The
            // library sends both in the checkin request body.
            return new ActionRequestBuilder(AppendSegmentToRequestUrl("checkin"), Client,
                (store, request) => store.Checkin(request.Path.Substring(0, request.Path.LastIndexOf('/')), comment));
        }
    }

    public class SiteRequestBuilder : EntityRequestBuilder<Site>
    {
        public SiteRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<Site, ISiteSitesCollectionPage, SiteRequestBuilder> Sites => Builder<CollectionRequestBuilder<Site, ISiteSitesCollectionPage, SiteRequestBuilder>>("sites");
        public CollectionRequestBuilder<Drive, ISiteDrivesCollectionPage, DriveRequestBuilder> Drives => Builder<CollectionRequestBuilder<Drive, ISiteDrivesCollectionPage, DriveRequestBuilder>>("drives");
        public DriveRequestBuilder Drive => Builder<DriveRequestBuilder>("drive");
    }

    public class SitesCollectionRequestBuilder : CollectionRequestBuilder<Site, ISiteSitesCollectionPage, SiteRequestBuilder>
    {
        public SitesCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public SiteRequestBuilder Root => Builder<SiteRequestBuilder>("root");
    }

    public class SharedDriveItemRequestBuilder : BaseRequestBuilder
    {
        public SharedDriveItemRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public DriveItemRequestBuilder DriveItem => Builder<DriveItemRequestBuilder>("driveItem");
    }

    public class SharesCollectionRequestBuilder : BaseRequestBuilder
    {
        public SharesCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public SharedDriveItemRequestBuilder this[string id] => Builder<SharedDriveItemRequestBuilder>(id);
    }

    #region Batch

    public class BatchRequestBuilder : BaseRequestBuilder
    {
        public BatchRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public BatchRequest Request() => new BatchRequest(RequestUrl, Client);
    }

    public interface IBatchRequest : IBaseRequest
    {
        Task<BatchResponseContent> PostAsync(BatchRequestContent batchRequestContent);
    }

    /// <summary>Carries out the steps of a batch one after another, signed once for the batch.</summary>
    public class BatchRequest : BaseRequest, IBatchRequest
    {
        public BatchRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options = null) : base(requestUrl, client, options) { }

        public Task<BatchResponseContent> PostAsync(BatchRequestContent batchRequestContent) => PostAsync(batchRequestContent, CancellationToken.None);

        public async Task<BatchResponseContent> PostAsync(BatchRequestContent batchRequestContent, CancellationToken cancellationToken)
        {
            await AuthenticateAsync("POST").ConfigureAwait(false);
            BatchResponseContent response = new BatchResponseContent();
            foreach (KeyValuePair<string, BaseRequest> step in batchRequestContent.BatchRequestSteps)
            {
                try
                {
                    response.Results[step.Key] = await step.Value.GetForBatchAsync().ConfigureAwait(false);
                }
                catch (ServiceException e)
                {
                    response.Errors[step.Key] = e;
                }
            }
            return response;
        }
    }

    public class BatchRequestContent
    {
        public const int MaxNumberOfRequests = 20;

        internal readonly Dictionary<string, BaseRequest> BatchRequestSteps = new Dictionary<string, BaseRequest>();

        public string AddBatchRequestStep(IBaseRequest request)
        {
            if (BatchRequestSteps.Count >= MaxNumberOfRequests)
                throw new ArgumentException($"Maximum number of requests is {MaxNumberOfRequests}");
            string id = Guid.NewGuid().ToString();
            BatchRequestSteps.Add(id, (BaseRequest)request);
            return id;
        }
    }

    public class BatchResponseContent
    {
        internal readonly Dictionary<string, object> Results = new Dictionary<string, object>();
        internal readonly Dictionary<string, ServiceException> Errors = new Dictionary<string, ServiceException>();

        public Task<T> GetResponseByIdAsync<T>(string requestId)
        {
            if (Errors.TryGetValue(requestId, out ServiceException error))
                throw error;
            if (Results.TryGetValue(requestId, out object result))
                return Task.FromResult((T)result);
            return Task.FromResult(default(T));
        }
    }

    #endregion

    #region Large uploads

    public class UploadResult<T>
    {
        public bool UploadSucceeded => ItemResponse != null || Location != null;
        public T ItemResponse { get; set; }
        public Uri Location { get; set; }
        public UploadSession UploadSession { get; set; }
    }

    /// <summary>Sends a stream to an upload session in slices; the last slice gives the item.</summary>
    public class LargeFileUploadTask<T>
    {
        private readonly UploadSession _session;
        private readonly System.IO.Stream _stream;
        private readonly int _maxSliceSize;

        public LargeFileUploadTask(UploadSession uploadSession, System.IO.Stream uploadStream, int maxSliceSize = 5 * 1024 * 1024, IBaseClient baseClient = null)
        {
            if (!uploadStream.CanRead || !uploadStream.CanSeek)
                throw new ArgumentException("Must provide stream that can read and seek");
            if (maxSliceSize % (320 * 1024) != 0)
                throw new ArgumentException("Max slice size must be a multiple of 320 KiB", nameof(maxSliceSize));
            _session = uploadSession;
            _stream = uploadStream;
            _maxSliceSize = maxSliceSize;
        }

        /// <summary>
        /// maxTries is never used, so a failing slice is not retried, unlike the library, which
        /// retries each slice up to that many times. The work also runs synchronously, and the task
        /// is already complete when it is returned.
        /// </summary>
        public Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            long total = _stream.Length;
            long offset = 0;
            object made = null;
            _stream.Seek(0, System.IO.SeekOrigin.Begin);
            do
            {
                byte[] slice = new byte[(int)Math.Min(_maxSliceSize, total - offset)];
                int read = 0;
                while (read < slice.Length)
                {
                    int n = _stream.Read(slice, read, slice.Length - read);
                    if (n == 0)
                        break;
                    read += n;
                }
                long at = offset;
                made = GraphStore.Default.Run(s => s.UploadSlice(_session.UploadUrl, at, slice, total));
                offset += read;
                progress?.Report(offset);
            }
            while (offset < total);
            UploadResult<T> result = new UploadResult<T> { UploadSession = _session };
            // When the last slice yields an entity that is not of type T, the stub builds Location
            // itself. It cuts the upload URL at its first "/uploadSessions/" and appends
            // "/attachments/" and the entity's id, whereas the library takes Location from the
            // Location header of the upload response.
            if (made is T item)
                result.ItemResponse = item;
            else if (made is Entity entity)
                result.Location = new Uri(_session.UploadUrl.Substring(0, _session.UploadUrl.IndexOf("/uploadSessions/", StringComparison.Ordinal)) + "/attachments/" + entity.Id);
            return Task.FromResult(result);
        }
    }

    #endregion
}
