// Stand-in for the Microsoft Graph v4 client: the resource types the MSGraph code reads and
// writes (see Requests.cs). Plain data holders, as in the real library.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }
        public string ODataType { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class OutlookItem : Entity
    {
        public IEnumerable<string> Categories { get; set; }
        public string ChangeKey { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }

    public enum BodyType { Text, Html }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum FreeBusyStatus { Unknown = -1, Free = 0, Tentative = 1, Busy = 2, Oof = 3, WorkingElsewhere = 4 }
    public enum EventType { SingleInstance, Occurrence, Exception, SeriesMaster }
    public enum RecurrencePatternType { Daily, Weekly, AbsoluteMonthly, RelativeMonthly, AbsoluteYearly, RelativeYearly }
    public enum RecurrenceRangeType { EndDate, NoEnd, Numbered }
    public enum WeekIndex { First, Second, Third, Fourth, Last }
    public enum DayOfWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }
    public enum CategoryColor { None = -1, Preset0 = 0, Preset1, Preset2, Preset3, Preset4, Preset5, Preset6, Preset7, Preset8, Preset9, Preset10 }
    public enum AttachmentType { File, Item, Reference }
    public enum CalendarColor { Auto = -1, LightBlue = 0, LightGreen, LightOrange, LightGray, LightYellow, LightTeal, LightPink, LightBrown, LightRed, MaxColor }
    public enum CalendarRoleType { None, FreeBusyRead, LimitedRead, Read, Write, DelegateWithoutPrivateEventAccess, DelegateWithPrivateEventAccess, Custom }
    public enum AttendeeType { Required, Optional, Resource }
    public enum ResponseType { None, Organizer, TentativelyAccepted, Accepted, Declined, NotResponded }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
        public string TimeZone { get; set; }

        public static DateTimeTimeZone FromDateTime(System.DateTime dateTime, string timeZone = null)
        {
            return new DateTimeTimeZone { DateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), TimeZone = timeZone ?? (dateTime.Kind == DateTimeKind.Utc ? "UTC" : TimeZoneInfo.Local.Id) };
        }

        /// <summary>
        /// This stub reads only the DateTime string and ignores TimeZone, so a value such as
        /// "2024-03-01T09:00:00.0000000" comes back with Kind Unspecified whatever the zone says;
        /// the real library also looks at TimeZone to set the Kind to Utc or Local where it
        /// matches.
        /// </summary>
        public System.DateTime ToDateTime()
        {
            return System.DateTime.Parse(DateTime, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A calendar date with no time (recurrence range bounds).</summary>
    public class Date
    {
        /// <summary>
        /// Unlike the real library, whose constructor builds its DateTime at once and so throws on
        /// a day that does not exist (for example 2023, 2, 30), this stub stores the three numbers
        /// unchecked; such a date throws only when DateTime or ToString is read.
        /// </summary>
        public Date(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// With Newtonsoft.Json this stub's Date is written as an object with Year, Month and Day,
        /// since no converter is attached, while the real library writes a Date as a single
        /// "yyyy-MM-dd" string.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }

        [JsonIgnore]
        public System.DateTime DateTime => new System.DateTime(Year, Month, Day);

        public override string ToString()
        {
            return DateTime.ToString("yyyy-MM-dd");
        }
    }

    public class EmailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class ResponseStatus
    {
        public ResponseType? Response { get; set; }
        public DateTimeOffset? Time { get; set; }
    }

    public class Attendee : Recipient
    {
        public AttendeeType? Type { get; set; }
        public ResponseStatus Status { get; set; }
    }

    public class PhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public class Location
    {
        public string DisplayName { get; set; }
        public string LocationEmailAddress { get; set; }
        public PhysicalAddress Address { get; set; }
    }

    public class RecurrencePattern
    {
        public RecurrencePatternType? Type { get; set; }
        public int? Interval { get; set; }
        public int? Month { get; set; }
        public int? DayOfMonth { get; set; }
        public IEnumerable<DayOfWeek> DaysOfWeek { get; set; }
        public DayOfWeek? FirstDayOfWeek { get; set; }
        public WeekIndex? Index { get; set; }
    }

    public class RecurrenceRange
    {
        public RecurrenceRangeType? Type { get; set; }
        public Date StartDate { get; set; }
        public Date EndDate { get; set; }
        public string RecurrenceTimeZone { get; set; }
        public int? NumberOfOccurrences { get; set; }
    }

    public class PatternedRecurrence
    {
        public RecurrencePattern Pattern { get; set; }
        public RecurrenceRange Range { get; set; }
    }

    public class Extension : Entity
    {
    }

    public class OpenTypeExtension : Extension
    {
        public const string ODataTypeName = "microsoft.graph.openTypeExtension";

        public OpenTypeExtension()
        {
            ODataType = "#" + ODataTypeName;
        }

        public string ExtensionName { get; set; }
    }

    public class ExtensionSchemaProperty
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class SchemaExtension : Entity
    {
        public string Description { get; set; }
        public IEnumerable<string> TargetTypes { get; set; }
        public IEnumerable<ExtensionSchemaProperty> Properties { get; set; }
        public string Status { get; set; }
        public string Owner { get; set; }
    }

    public class Event : OutlookItem
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public string BodyPreview { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
        public DateTimeOffset? OriginalStart { get; set; }
        public string OriginalStartTimeZone { get; set; }
        public string OriginalEndTimeZone { get; set; }
        public Location Location { get; set; }
        public IEnumerable<Location> Locations { get; set; }
        public bool? IsAllDay { get; set; }
        public bool? IsCancelled { get; set; }
        public bool? IsOrganizer { get; set; }
        public bool? IsReminderOn { get; set; }
        public int? ReminderMinutesBeforeStart { get; set; }
        public bool? ResponseRequested { get; set; }
        public FreeBusyStatus? ShowAs { get; set; }
        public Sensitivity? Sensitivity { get; set; }
        public Importance? Importance { get; set; }
        public EventType? Type { get; set; }
        public string SeriesMasterId { get; set; }
        public string ICalUId { get; set; }
        public string WebLink { get; set; }
        public PatternedRecurrence Recurrence { get; set; }
        public string OnlineMeetingUrl { get; set; }
        public Recipient Organizer { get; set; }
        public IEnumerable<Attendee> Attendees { get; set; }
        public bool? HasAttachments { get; set; }
        public IEventExtensionsCollectionPage Extensions { get; set; }
        public IEventInstancesCollectionPage Instances { get; set; }
        public Calendar Calendar { get; set; }
    }

    public class Calendar : Entity
    {
        public string Name { get; set; }
        public CalendarColor? Color { get; set; }
        public string HexColor { get; set; }
        public bool? CanEdit { get; set; }
        public bool? CanShare { get; set; }
        public bool? CanViewPrivateItems { get; set; }
        public bool? IsDefaultCalendar { get; set; }
        public bool? IsRemovable { get; set; }
        public string ChangeKey { get; set; }
        public EmailAddress Owner { get; set; }
        public ICalendarEventsCollectionPage Events { get; set; }
    }

    public class CalendarGroup : Entity
    {
        public string Name { get; set; }
        public string ChangeKey { get; set; }
        public Guid? ClassId { get; set; }
        public ICalendarGroupCalendarsCollectionPage Calendars { get; set; }
    }

    public class CalendarPermission : Entity
    {
        public EmailAddress EmailAddress { get; set; }
        public bool? IsInsideOrganization { get; set; }
        public bool? IsRemovable { get; set; }
        public CalendarRoleType? Role { get; set; }
        public IEnumerable<CalendarRoleType> AllowedRoles { get; set; }
    }

    public class OutlookCategory : Entity
    {
        public string DisplayName { get; set; }
        public CategoryColor? Color { get; set; }
    }

    public class Message : OutlookItem
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public string BodyPreview { get; set; }
        public ItemBody UniqueBody { get; set; }
        public Recipient From { get; set; }
        public Recipient Sender { get; set; }
        public IEnumerable<Recipient> ToRecipients { get; set; }
        public IEnumerable<Recipient> CcRecipients { get; set; }
        public IEnumerable<Recipient> BccRecipients { get; set; }
        public IEnumerable<Recipient> ReplyTo { get; set; }
        public DateTimeOffset? ReceivedDateTime { get; set; }
        public DateTimeOffset? SentDateTime { get; set; }
        public bool? HasAttachments { get; set; }
        public bool? IsDraft { get; set; }
        public bool? IsRead { get; set; }
        public Importance? Importance { get; set; }
        public string InternetMessageId { get; set; }
        public string ConversationId { get; set; }
        public string ParentFolderId { get; set; }
        public string WebLink { get; set; }
        public IMessageAttachmentsCollectionPage Attachments { get; set; }
    }

    public class MailFolder : Entity
    {
        public string DisplayName { get; set; }
        public string ParentFolderId { get; set; }
        public int? ChildFolderCount { get; set; }
        public int? TotalItemCount { get; set; }
        public int? UnreadItemCount { get; set; }
        public bool? IsHidden { get; set; }
        public IMailFolderChildFoldersCollectionPage ChildFolders { get; set; }
        public IMailFolderMessagesCollectionPage Messages { get; set; }
    }

    public class Attachment : Entity
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public bool? IsInline { get; set; }
        public int? Size { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment()
        {
            ODataType = "#microsoft.graph.fileAttachment";
        }

        public byte[] ContentBytes { get; set; }
        public string ContentId { get; set; }
        public string ContentLocation { get; set; }
    }

    public class ItemAttachment : Attachment
    {
        public ItemAttachment()
        {
            ODataType = "#microsoft.graph.itemAttachment";
        }

        public OutlookItem Item { get; set; }
    }

    public class ReferenceAttachment : Attachment
    {
        public ReferenceAttachment()
        {
            ODataType = "#microsoft.graph.referenceAttachment";
        }
    }

    public class AttachmentItem
    {
        public AttachmentType? AttachmentType { get; set; }
        public string Name { get; set; }
        public long? Size { get; set; }
        public string ContentType { get; set; }
        public bool? IsInline { get; set; }
    }

    public class IdentitySet
    {
        public Identity User { get; set; }
        public Identity Application { get; set; }
    }

    public class Identity
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class ItemReference
    {
        public string DriveId { get; set; }
        public string DriveType { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string SiteId { get; set; }
    }

    public class Folder
    {
        public int? ChildCount { get; set; }
    }

    public class File
    {
        public string MimeType { get; set; }
    }

    public class Root
    {
    }

    public class Shared
    {
        public IdentitySet Owner { get; set; }
        public string Scope { get; set; }
    }

    public class RemoteItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ItemReference ParentReference { get; set; }
        public string WebUrl { get; set; }
        public Folder Folder { get; set; }
        public File File { get; set; }
    }

    public class BaseItem : Entity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebUrl { get; set; }
        public IdentitySet CreatedBy { get; set; }
        public IdentitySet LastModifiedBy { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public ItemReference ParentReference { get; set; }
    }

    public class DriveItem : BaseItem
    {
        public long? Size { get; set; }
        public Folder Folder { get; set; }
        public File File { get; set; }
        public Root Root { get; set; }
        public Shared Shared { get; set; }
        public RemoteItem RemoteItem { get; set; }
        public string WebDavUrl { get; set; }
        [JsonIgnore]
        public System.IO.Stream Content { get; set; }
        public Workbook Workbook { get; set; }
        public Video Video { get; set; }
        public Photo Photo { get; set; }
        public Image Image { get; set; }
        public GeoCoordinates Location { get; set; }
        public SpecialFolder SpecialFolder { get; set; }
        public PublicationFacet Publication { get; set; }
        public ListItem ListItem { get; set; }
        public IDriveItemThumbnailsCollectionPage Thumbnails { get; set; }
        public IDriveItemChildrenCollectionPage Children { get; set; }
        public IDriveItemPermissionsCollectionPage Permissions { get; set; }
    }

    public class Workbook : Entity { }
    public class ListItem : BaseItem { }
    public class ThumbnailSet : Entity { }
    public class Video { public long? Duration { get; set; } public int? Width { get; set; } public int? Height { get; set; } }
    public class Photo { public DateTimeOffset? TakenDateTime { get; set; } public string CameraMake { get; set; } public string CameraModel { get; set; } }
    public class Image { public int? Width { get; set; } public int? Height { get; set; } }
    public class GeoCoordinates { public double? Latitude { get; set; } public double? Longitude { get; set; } public double? Altitude { get; set; } }
    public class SpecialFolder { public string Name { get; set; } }
    public class PublicationFacet { public string Level { get; set; } public string VersionId { get; set; } }
    public class SharepointIds { public string SiteId { get; set; } public string SiteUrl { get; set; } public string WebId { get; set; } public string ListId { get; set; } }

    public class Quota
    {
        public long? Total { get; set; }
        public long? Used { get; set; }
        public long? Remaining { get; set; }
    }

    public class Drive : BaseItem
    {
        public string DriveType { get; set; }
        public IdentitySet Owner { get; set; }
        public Quota Quota { get; set; }
        public SharepointIds SharePointIds { get; set; }
        public DriveItem Root { get; set; }
    }

    public class Site : BaseItem
    {
        public string DisplayName { get; set; }
        public Drive Drive { get; set; }
        public ISiteDrivesCollectionPage Drives { get; set; }
        public ISiteSitesCollectionPage Sites { get; set; }
    }

    public class Group : Entity
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string Description { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
    }

    public class User : Entity
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class ServicePlanInfo
    {
        public Guid? ServicePlanId { get; set; }
        public string ServicePlanName { get; set; }
        public string ProvisioningStatus { get; set; }
        public string AppliesTo { get; set; }
    }

    public class LicenseDetails : Entity
    {
        public Guid? SkuId { get; set; }
        public string SkuPartNumber { get; set; }
        public IEnumerable<ServicePlanInfo> ServicePlans { get; set; }
    }

    public class SharingLink
    {
        public string Type { get; set; }
        public string Scope { get; set; }
        public string WebUrl { get; set; }
        public Identity Application { get; set; }
    }

    public class SharingInvitation
    {
        public string Email { get; set; }
        public bool? SignInRequired { get; set; }
    }

    public class Permission : Entity
    {
        public IEnumerable<string> Roles { get; set; }
        public SharingLink Link { get; set; }
        public IdentitySet GrantedTo { get; set; }
        public IEnumerable<IdentitySet> GrantedToIdentities { get; set; }
        public SharingInvitation Invitation { get; set; }
        public ItemReference InheritedFrom { get; set; }
        public string ShareId { get; set; }
    }

    public class DriveRecipient
    {
        public string Email { get; set; }
        public string Alias { get; set; }
        public string ObjectId { get; set; }
    }

    public class DriveItemUploadableProperties
    {
        public string ODataType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long? FileSize { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
        public DateTimeOffset? ExpirationDateTime { get; set; }
        public IEnumerable<string> NextExpectedRanges { get; set; }
    }
}
