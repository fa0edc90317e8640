// Stand-in for the Microsoft Graph v4 client: collection pages (see Requests.cs).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// This stub's ICollectionPage has no CurrentPage member, unlike the real one, which exposes
    /// the page's items through CurrentPage; here a page is itself the list of its items.
    /// </summary>
    public interface ICollectionPage<T> : IList<T>
    {
        IDictionary<string, object> AdditionalData { get; set; }
    }

    public interface IPagedCollection<T, TPage> : ICollectionPage<T> where T : Entity where TPage : class
    {
        CollectionRequest<T, TPage> NextPageRequest { get; }
        void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString);
    }

    public class CollectionPage<T, TPage> : List<T>, IPagedCollection<T, TPage> where T : Entity where TPage : class
    {
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        public CollectionRequest<T, TPage> NextPageRequest { get; internal set; }

        public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString)
        {
            if (!string.IsNullOrEmpty(nextPageLinkString))
                NextPageRequest = new CollectionRequest<T, TPage>(nextPageLinkString, client);
        }
    }

    public interface IUserCalendarsCollectionPage : IPagedCollection<Calendar, IUserCalendarsCollectionPage> { }
    public class UserCalendarsCollectionPage : CollectionPage<Calendar, IUserCalendarsCollectionPage>, IUserCalendarsCollectionPage { }
    public interface ICalendarEventsCollectionPage : IPagedCollection<Event, ICalendarEventsCollectionPage> { }
    public class CalendarEventsCollectionPage : CollectionPage<Event, ICalendarEventsCollectionPage>, ICalendarEventsCollectionPage { }
    public interface IUserEventsCollectionPage : IPagedCollection<Event, IUserEventsCollectionPage> { }
    public class UserEventsCollectionPage : CollectionPage<Event, IUserEventsCollectionPage>, IUserEventsCollectionPage { }
    public interface IEventInstancesCollectionPage : IPagedCollection<Event, IEventInstancesCollectionPage> { }
    public class EventInstancesCollectionPage : CollectionPage<Event, IEventInstancesCollectionPage>, IEventInstancesCollectionPage { }
    public interface IEventExtensionsCollectionPage : IPagedCollection<Extension, IEventExtensionsCollectionPage> { }
    public class EventExtensionsCollectionPage : CollectionPage<Extension, IEventExtensionsCollectionPage>, IEventExtensionsCollectionPage { }
    public interface IEventDeltaCollectionPage : IPagedCollection<Event, IEventDeltaCollectionPage> { }
    public class EventDeltaCollectionPage : CollectionPage<Event, IEventDeltaCollectionPage>, IEventDeltaCollectionPage { }
    public interface IUserCalendarViewCollectionPage : IPagedCollection<Event, IUserCalendarViewCollectionPage> { }
    public class UserCalendarViewCollectionPage : CollectionPage<Event, IUserCalendarViewCollectionPage>, IUserCalendarViewCollectionPage { }
    public interface ICalendarCalendarViewCollectionPage : IPagedCollection<Event, ICalendarCalendarViewCollectionPage> { }
    public class CalendarCalendarViewCollectionPage : CollectionPage<Event, ICalendarCalendarViewCollectionPage>, ICalendarCalendarViewCollectionPage { }
    public interface ICalendarCalendarPermissionsCollectionPage : IPagedCollection<CalendarPermission, ICalendarCalendarPermissionsCollectionPage> { }
    public class CalendarCalendarPermissionsCollectionPage : CollectionPage<CalendarPermission, ICalendarCalendarPermissionsCollectionPage>, ICalendarCalendarPermissionsCollectionPage { }
    public interface IUserCalendarGroupsCollectionPage : IPagedCollection<CalendarGroup, IUserCalendarGroupsCollectionPage> { }
    public class UserCalendarGroupsCollectionPage : CollectionPage<CalendarGroup, IUserCalendarGroupsCollectionPage>, IUserCalendarGroupsCollectionPage { }
    public interface ICalendarGroupCalendarsCollectionPage : IPagedCollection<Calendar, ICalendarGroupCalendarsCollectionPage> { }
    public class CalendarGroupCalendarsCollectionPage : CollectionPage<Calendar, ICalendarGroupCalendarsCollectionPage>, ICalendarGroupCalendarsCollectionPage { }
    public interface IOutlookUserMasterCategoriesCollectionPage : IPagedCollection<OutlookCategory, IOutlookUserMasterCategoriesCollectionPage> { }
    public class OutlookUserMasterCategoriesCollectionPage : CollectionPage<OutlookCategory, IOutlookUserMasterCategoriesCollectionPage>, IOutlookUserMasterCategoriesCollectionPage { }
    public interface IGraphServiceSchemaExtensionsCollectionPage : IPagedCollection<SchemaExtension, IGraphServiceSchemaExtensionsCollectionPage> { }
    public class GraphServiceSchemaExtensionsCollectionPage : CollectionPage<SchemaExtension, IGraphServiceSchemaExtensionsCollectionPage>, IGraphServiceSchemaExtensionsCollectionPage { }
    public interface IGraphServiceGroupsCollectionPage : IPagedCollection<Group, IGraphServiceGroupsCollectionPage> { }
    public class GraphServiceGroupsCollectionPage : CollectionPage<Group, IGraphServiceGroupsCollectionPage>, IGraphServiceGroupsCollectionPage { }
    public interface IUserMessagesCollectionPage : IPagedCollection<Message, IUserMessagesCollectionPage> { }
    public class UserMessagesCollectionPage : CollectionPage<Message, IUserMessagesCollectionPage>, IUserMessagesCollectionPage { }
    public interface IMessageAttachmentsCollectionPage : IPagedCollection<Attachment, IMessageAttachmentsCollectionPage> { }
    public class MessageAttachmentsCollectionPage : CollectionPage<Attachment, IMessageAttachmentsCollectionPage>, IMessageAttachmentsCollectionPage { }
    public interface IUserMailFoldersCollectionPage : IPagedCollection<MailFolder, IUserMailFoldersCollectionPage> { }
    public class UserMailFoldersCollectionPage : CollectionPage<MailFolder, IUserMailFoldersCollectionPage>, IUserMailFoldersCollectionPage { }
    public interface IMailFolderChildFoldersCollectionPage : IPagedCollection<MailFolder, IMailFolderChildFoldersCollectionPage> { }
    public class MailFolderChildFoldersCollectionPage : CollectionPage<MailFolder, IMailFolderChildFoldersCollectionPage>, IMailFolderChildFoldersCollectionPage { }
    public interface IMailFolderMessagesCollectionPage : IPagedCollection<Message, IMailFolderMessagesCollectionPage> { }
    public class MailFolderMessagesCollectionPage : CollectionPage<Message, IMailFolderMessagesCollectionPage>, IMailFolderMessagesCollectionPage { }
    public interface IMailFolderDeltaCollectionPage : IPagedCollection<MailFolder, IMailFolderDeltaCollectionPage> { }
    public class MailFolderDeltaCollectionPage : CollectionPage<MailFolder, IMailFolderDeltaCollectionPage>, IMailFolderDeltaCollectionPage { }
    public interface IUserLicenseDetailsCollectionPage : IPagedCollection<LicenseDetails, IUserLicenseDetailsCollectionPage> { }
    public class UserLicenseDetailsCollectionPage : CollectionPage<LicenseDetails, IUserLicenseDetailsCollectionPage>, IUserLicenseDetailsCollectionPage { }
    public interface IUserFollowedSitesCollectionWithReferencesPage : IPagedCollection<Site, IUserFollowedSitesCollectionWithReferencesPage> { }
    public class UserFollowedSitesCollectionWithReferencesPage : CollectionPage<Site, IUserFollowedSitesCollectionWithReferencesPage>, IUserFollowedSitesCollectionWithReferencesPage { }
    public interface IUserDrivesCollectionPage : IPagedCollection<Drive, IUserDrivesCollectionPage> { }
    public class UserDrivesCollectionPage : CollectionPage<Drive, IUserDrivesCollectionPage>, IUserDrivesCollectionPage { }
    public interface ISiteDrivesCollectionPage : IPagedCollection<Drive, ISiteDrivesCollectionPage> { }
    public class SiteDrivesCollectionPage : CollectionPage<Drive, ISiteDrivesCollectionPage>, ISiteDrivesCollectionPage { }
    public interface ISiteSitesCollectionPage : IPagedCollection<Site, ISiteSitesCollectionPage> { }
    public class SiteSitesCollectionPage : CollectionPage<Site, ISiteSitesCollectionPage>, ISiteSitesCollectionPage { }
    public interface IDriveSharedWithMeCollectionPage : IPagedCollection<DriveItem, IDriveSharedWithMeCollectionPage> { }
    public class DriveSharedWithMeCollectionPage : CollectionPage<DriveItem, IDriveSharedWithMeCollectionPage>, IDriveSharedWithMeCollectionPage { }
    public interface IDriveFollowingCollectionPage : IPagedCollection<DriveItem, IDriveFollowingCollectionPage> { }
    public class DriveFollowingCollectionPage : CollectionPage<DriveItem, IDriveFollowingCollectionPage>, IDriveFollowingCollectionPage { }
    public interface IDriveItemChildrenCollectionPage : IPagedCollection<DriveItem, IDriveItemChildrenCollectionPage> { }
    public class DriveItemChildrenCollectionPage : CollectionPage<DriveItem, IDriveItemChildrenCollectionPage>, IDriveItemChildrenCollectionPage { }
    public interface IDriveItemThumbnailsCollectionPage : IPagedCollection<ThumbnailSet, IDriveItemThumbnailsCollectionPage> { }
    public class DriveItemThumbnailsCollectionPage : CollectionPage<ThumbnailSet, IDriveItemThumbnailsCollectionPage>, IDriveItemThumbnailsCollectionPage { }
    public interface IDriveItemPermissionsCollectionPage : IPagedCollection<Permission, IDriveItemPermissionsCollectionPage> { }
    public class DriveItemPermissionsCollectionPage : CollectionPage<Permission, IDriveItemPermissionsCollectionPage>, IDriveItemPermissionsCollectionPage { }
    public interface IDriveItemInviteCollectionPage : IPagedCollection<Permission, IDriveItemInviteCollectionPage> { }
    public class DriveItemInviteCollectionPage : CollectionPage<Permission, IDriveItemInviteCollectionPage>, IDriveItemInviteCollectionPage { }
}
