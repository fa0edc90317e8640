/*
 * Wraps Microsoft Graph calls for drive items: download, delete, look up and access checks by
 * sharing or web URL, folder creation along a path, sliced large-file upload, and listing groups
 * and file permissions, plus sharing files. It also holds scope groups, sign-in constants,
 * extension names and date formats as static members, and a settings class that binds an account's
 * calendar to its export options. Share-URL methods first pass the URL through GetEncodedShareURL
 * and address Graph.Shares, while ID-based methods go through Graph.Me.Drives. Each request built
 * here is tagged with FileScopes, the SingleAccountSilentOnly auth type and the caller's account
 * before it is sent. GetOrCreateFolder builds on GetDriveItems and CreateFolder, calling itself
 * once per path segment.
 */
namespace Garrora.MSGraph
{
    using Garrora.Data;
    using Microsoft.Graph;
    using Microsoft.Identity.Client;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public partial class MSGraphClient
    {
        // NOTES:
        //  - Library used is Microsoft.Identity.Client.
        //  - For other methods see: https://azure.microsoft.com/en-gb/resources/media/1719/confidentialclientapplication-diagram/.
        //  - Scopes are Graph permissions, see files.read below, email address match Microsoft Office Graph Explorer.
        public static readonly string[] StandardScopes = { "user.read", "Mail.ReadWrite", "Mail.Send", "MailboxSettings.Read", "Calendars.ReadWrite", "Calendars.ReadWrite.Shared", "User.ReadBasic.All", "Files.Read", "Files.ReadWrite", "Sites.Read.All", "Sites.ReadWrite.All" };
        /// <summary>
        /// Narrower scope groups. Each one except SchemaExtensionScopes is a subset of
        /// StandardScopes; the single scope in SchemaExtensionScopes is not in StandardScopes.
        /// </summary>
        public static readonly string[] MailScopes = { "Mail.ReadWrite", "Mail.Send", "MailboxSettings.Read" };
        public static readonly string[] CalendarScopes = { "Calendars.ReadWrite", "Calendars.ReadWrite.Shared", "MailboxSettings.Read" };
        public static readonly string[] SchemaExtensionScopes = { "Directory.AccessAsUser.All" };
        /// <summary>
        /// FileScopes is the only group these requests pass, including the groups listing in
        /// GetGroups.
        /// </summary>
        public static readonly string[] FileScopes = { "Files.Read", "Files.ReadWrite", "Sites.Read.All", "Sites.ReadWrite.All" };
        public static readonly string[] UserInfoScopes = { "user.read", "User.ReadBasic.All" };
        public static readonly string PersonalTenantID = "9188040d-6c67-4c5b-b112-36a304b66dad";
        private static readonly string _clientID = "YOUR_CLIENT_ID"; // Used for all tenants - client identifies our App Registration.
        /// <summary>
        /// "common" is the multi-tenant authority segment that accepts both organisational and
        /// personal accounts.
        /// </summary>
        private static readonly string _tenantID = "common"; // Used for all tenants, including any which we may allow login for.
        private static readonly string _instance = "https://login.microsoftonline.com/"; // We always sign in from same place.
        internal static readonly string _garroraEventExtension = "com.talbevel.internal"; // We use this with a schema extension to uniquely identify events which we can remove or update later.
        internal static readonly string _garroraEventFlagExtensionPrefix = "com.talbevel.flag"; // We use this with a schema extension to identify various flags, e.g. when event is propagated, or customer event in absence event.
        internal static readonly string _garroraIDExtensionKey = "GarroraID";
        internal static readonly string _garroraEventMarkerCategory = "GarroraExport";

        /// <summary>
        /// The literal T is copied as is between date and time; the format has no fractional
        /// seconds and no offset.
        /// </summary>
        internal static readonly string _graphDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        internal static readonly string _graphDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Ends with two line breaks, so anything appended starts after a blank line.
        /// </summary>
        private static readonly string _mailSilentAuthExceptionText = "The following account(s) require reauthorisation, please sign in again via the Office 365 settings screen:\r\n\r\n";
        /// <summary>
        /// Used by UploadLargeFile so a name clash stores the upload under a new name instead of
        /// failing; CreateFolder asks for fail instead.
        /// </summary>
        private static readonly string _defaultGraphConflictBehavior = "rename";

        private class MSGraphClientCurrentProcessing
        {
            public bool Export;
            public bool Clear;
        }

        /// <summary>
        /// Bundles what one deferred event upload needs: the user, the events, the target calendar
        /// ID and the account to send as.
        /// </summary>
        private class MSGraphClientQueuedEventUpload
        {
            public TUser User;
            public List<MSGraphEventUpload> EventUploads;
            public string CalendarID;
            public IAccount Account;
        }

        public partial class AccountAndCalendar : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Holds one account's calendar identity plus per-kind export settings.
            /// </summary>
            public string Account { get; set; }
            public string Calendar { get; set; }
            public string CalendarID { get; set; }
            public bool? CalendarIsReadOnly { get; set; }

            private bool _View;
            /// <summary>
            /// Only View raises a change notification through OnPropertyChanged, so bound controls
            /// refresh for this property alone; the other members change silently.
            /// </summary>
            public bool View
            {
                get { return _View; }
                set { _View = value; OnPropertyChanged("View"); }
            }

            /// <summary>
            /// One export flag per record kind: diary, vacation, absent, furlough, job and job
            /// engineer planning.
            /// </summary>
            private bool _ExportDiary;
            private bool _ExportVacation;
            private bool _ExportAbsent;
            private bool _ExportFurlough;
            private bool _ExportJob;
            private bool _ExportJobEngineerPlanning;


            /// <summary>
            /// Data filter type and ID per export kind; the diary kind has neither.
            /// </summary>
            private TMSGraphTokenCalendar.eDataFilter _ExportVacationDataFilterType;
            private TMSGraphTokenCalendar.eDataFilter _ExportAbsentDataFilterType;
            private TMSGraphTokenCalendar.eDataFilter _ExportFurloughDataFilterType;
            private TMSGraphTokenCalendar.eDataFilter _ExportJobDataFilterType;
            private TMSGraphTokenCalendar.eDataFilter _ExportJobEngineerPlanningDataFilterType;

            private int _ExportVacationDataFilterID;
            private int _ExportAbsentDataFilterID;
            private int _ExportFurloughDataFilterID;
            private int _ExportJobDataFilterID;
            private int _ExportJobEngineerPlanningDataFilterID;

            /// <summary>
            /// Per-kind category, reminder mode with optional minutes, free/busy status and
            /// template ID.
            /// </summary>
            private TUser _User;
            private string _ExportDiaryCategory;
            private string _ExportVacationCategory;
            private string _ExportAbsentCategory;
            private string _ExportFurloughCategory;
            private string _ExportJobCategory;
            private string _ExportJobEngineerPlanningCategory;
            private TMSGraphTokenCalendar.eReminderMode _ExportDiaryRemind;
            private int? _ExportDiaryRemindMins;
            private FreeBusyStatus _ExportDiaryStatusSelf;
            private TMSGraphTokenCalendar.eReminderMode _ExportVacationRemind;
            private int? _ExportVacationRemindMins;
            private FreeBusyStatus _ExportVacationStatusSelf;
            private TMSGraphTokenCalendar.eReminderMode _ExportAbsentRemind;
            private int? _ExportAbsentRemindMins;
            private FreeBusyStatus _ExportAbsentStatusSelf;
            private TMSGraphTokenCalendar.eReminderMode _ExportFurloughRemind;
            private int? _ExportFurloughRemindMins;
            private FreeBusyStatus _ExportFurloughStatusSelf;
            private TMSGraphTokenCalendar.eReminderMode _ExportJobRemind;
            private int? _ExportJobRemindMins;
            private FreeBusyStatus _ExportJobStatusSelf;
            private TMSGraphTokenCalendar.eReminderMode _ExportJobEngineerPlanningRemind;
            private int? _ExportJobEngineerPlanningRemindMins;
            private FreeBusyStatus _ExportJobEngineerPlanningStatusSelf;
            private int _ExportDiaryTemplateID;
            private int _ExportAbsentTemplateID;
            private int _ExportVacationTemplateID;
            private int _ExportFurloughTemplateID;
            private int _ExportJobTemplateID;
            private int _ExportJobEngineerPlanningTemplateID;
        }

        // Drive must belong to account, i.e. you cannot download from a foreign drive e.g. other users OneDrive, othrwise operation is unauthorised.
        // But drive can be a shared drive i.e. a document location which is not a person's own drive.
        public async System.Threading.Tasks.Task<System.IO.Stream> DownloadDriveItem(IAccount account, Drive drive, DriveItem item)
        {
            // Addresses the item by drive ID and item ID under Graph.Me, so only the Id of each
            // argument is read; the content stream is handed to the caller, who owns and disposes
            // it.
            return await Graph.Me.Drives[drive.Id].Items[item.Id].Content.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync();
        }

        public static string GetEncodedShareURL(string sharingLinkOrWebURL)
        {
            // Ensure sharing URL encoded correctly => https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/shares_get?view=odsp-graph-online#encoding-sharing-urls
            var value = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sharingLinkOrWebURL));
            // Turns standard Base64 into the URL-safe form Graph expects: padding removed, '/' to
            // '_', '+' to '-', then "u!" prefixed. For example the UTF-8 bytes of "ab" encode to
            // "YWI=", which becomes "u!YWI".
            return "u!" + value.TrimEnd('=').Replace('/', '_').Replace('+', '-');
        }

        public async System.Threading.Tasks.Task<System.IO.Stream> DownloadDriveItem(IAccount account, string sharingLinkOrWebURL)
        {
            // The encoded URL becomes the key into Graph.Shares, which resolves the link to its
            // drive item without needing drive or item IDs.
            string encodedUrl = MSGraphClient.GetEncodedShareURL(sharingLinkOrWebURL);

            var shareDriveItem = Graph.Shares[encodedUrl].DriveItem;
            // The Prefer header asks the service to redeem the sharing link for this account when
            // needed, so a link not yet used by the account still downloads; ConfigureAwait(false)
            // lets the stream come back without resuming on the caller's UI context.
            var stream = await HeaderHelper.Header(shareDriveItem.Content.Request(), "Prefer", "redeemSharingLinkIfNecessary").WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);

            return stream;
        }

        public async System.Threading.Tasks.Task<Microsoft.Graph.DriveItem> GetDriveItemFromUrl(IAccount account, string sharingLinkOrWebURL)
        {
            string encodedUrl = GetEncodedShareURL(sharingLinkOrWebURL);

            try
            {
                // Note: we could accept both web and share URLs, but not sure why it never worked, so for now must be share (can see a Graph permission error in debugger).
                var item = await HeaderHelper.Header(Graph.Shares[encodedUrl].DriveItem.Request(), "Prefer", "redeemSharingLinkIfNecessary").WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync();
                return item;
            }
            catch (ServiceException ex)
            {
                // An invalidRequest code or HTTP 400 means the URL did not resolve to an item and
                // is reported as null rather than thrown; any other service error propagates
                // unchanged.
                if (ex.Error.Code == "invalidRequest" || ex.StatusCode == HttpStatusCode.BadRequest)
                    return null;
                throw;
            }
        }

        public async System.Threading.Tasks.Task<string> GetDriveItemWebDavURL(IAccount account, string sharingLinkOrWebURL)
        {
            string encodedUrl = GetEncodedShareURL(sharingLinkOrWebURL);

            // Select limits the response to WebDavUrl, so the returned item carries only that
            // property.
            var driveItem = await HeaderHelper.Header(Graph.Shares[encodedUrl].DriveItem.Request(), "Prefer", "redeemSharingLinkIfNecessary").Select(e => new { e.WebDavUrl }).WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync();

            return driveItem.WebDavUrl;
        }

        public async System.Threading.Tasks.Task DeleteDriveItem(IAccount account, string sharingLinkOrWebURL)
        {
            string encodedUrl = GetEncodedShareURL(sharingLinkOrWebURL);

            IDriveItemRequestBuilder driveItem = Graph.Shares[encodedUrl].DriveItem;

            // Deletes whatever item the encoded link resolves to; no Prefer header is added on
            // this path.
            await driveItem.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).DeleteAsync().ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task DeleteDriveItem(IAccount account, Microsoft.Graph.Drive drive, Microsoft.Graph.DriveItem driveItem)
        {
            // Deletes by drive ID and item ID; the rest of each argument is ignored.
            await Graph.Me.Drives[drive.Id].Items[driveItem.Id].Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).DeleteAsync().ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task<bool> IsDriveItemAccessible(IAccount account, string sharingLinkOrWebURL)
        {
            string encodedUrl = GetEncodedShareURL(sharingLinkOrWebURL);

            try
            {
                // Note: we could accept both web and share URLs, but note ALWAYS used to fail for some reason web so always share, see old code, possibly api has since changed.
                await HeaderHelper.Header(Graph.Shares[encodedUrl].DriveItem.Request(), "Prefer", "redeemSharingLinkIfNecessary").WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);

                // Reaching here means the item resolved for this account; its content is not
                // fetched.
                return true;
            }
            catch (ServiceException ex)
            {
                // NotFound may be returned when the file was deleted or ownership changed - https://docs.microsoft.com/en-us/onedrive/developer/rest-api/concepts/errors
                if (ex.StatusCode == HttpStatusCode.NotFound || ex.StatusCode == HttpStatusCode.Forbidden || ex.StatusCode == HttpStatusCode.BadRequest || ex.StatusCode == HttpStatusCode.Gone || ex.StatusCode == HttpStatusCode.MovedPermanently || ex.StatusCode == HttpStatusCode.MovedPermanently)
                    return false;
                else
                    throw;
            }
        }

        public async System.Threading.Tasks.Task<DriveItem> CreateFolder(string folderName, IAccount account, Microsoft.Graph.Drive drive, DriveItem parentItem = null, bool errorIfExisting = true)
        {
            // conflictBehavior fail makes a name clash raise a ServiceException, which the catch
            // below turns into either a rethrow or a lookup of the folder already there.
            DriveItem folderItem = new DriveItem
            {
                Name = folderName,
                Folder = new Microsoft.Graph.Folder(),
                AdditionalData = new Dictionary<string, object>() { { "@microsoft.graph.conflictBehavior", "fail" } },
                // Using fail would avoid sending initial request to users shared drive, but allow us to check for initial failure.
                // "@microsoft.graph.conflictBehavior", "rename" => https://docs.microsoft.com/en-us/graph/api/driveitem-put-content?view=graph-rest-1.0&tabs=http#optional-query-parameters
            };

            // Stays null only when the request throws, and that path never reaches the return.
            DriveItem createdItem = null;

            try
            {
                // WithAccount appears to just add auth header => https://github.com/microsoftgraph/msgraph-sdk-dotnet/blob/ef86b37b246a854dcb271e75721b0011ee3b5573/src/Microsoft.Graph/Requests/BaseRequest.cs#L189
                if (parentItem == null)
                    createdItem = await Graph.Me.Drives[drive.Id].Root.Children.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).AddAsync(folderItem);
                else
                    createdItem = await Graph.Me.Drives[drive.Id].Items[parentItem.Id].Children.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).AddAsync(folderItem);
            }
            catch (ServiceException ex)
            {
                // A name clash may be reported either as HTTP 409 or as the nameAlreadyExists
                // error code, so both are checked. Any other ServiceException is rethrown to the
                // caller.
                if (ex.StatusCode == System.Net.HttpStatusCode.Conflict || ex.Error.Code == "nameAlreadyExists")
                {
                    // With errorIfExisting true the clash reaches the caller as is;
                    // GetOrCreateFolder passes false, so a folder created between its listing and
                    // this call is still returned.
                    if (errorIfExisting)
                        throw;
                    else
                    {
                        // Just in case thing was created but we got an error (could create via URL vs via folders).
                        try
                        {
                            // Lists the parent's children and keeps folders whose name equals the
                            // requested one exactly, case included, unlike the case-folded match
                            // in GetOrCreateFolder.
                            var existingInstalledItems = await GetDriveItems(account, drive, parentItem, false);
                            var existingFolders = existingInstalledItems.FindAll(x => x.Folder != null);
                            var existing = existingFolders.FindAll(x => x.Name == folderItem.Name);
                            // A clash with no matching folder becomes a plain Exception that
                            // carries the original service message.
                            if (existing.Count == 0)
                                throw new Exception("Folder " + folderItem.Name + " appears to already exist but could not be accessed.\r\n" + ex.Message);

                            // With several matches the first listed one is returned.
                            return existing.First();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                throw;
            }

            return createdItem;
        }

        private async System.Threading.Tasks.Task<DriveItem> UploadLargeFile(Stream fileStream, string fileName, 
            IAccount account, Microsoft.Graph.Drive drive, DriveItem parentItem = null, 
            Action<int, bool> progressAction = null, int progressFrom = 0, int progressTo = 100,
            DBHelper.AuditModel auditModel = null)
        {
            // OR-ing adds TLS 1.2 to the process-wide allowed protocols without removing any
            // already enabled; every later connection in the process is affected.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            long fileStreamLength = fileStream.Length;
            // ODataType is cleared and the rename conflict behaviour set, so an upload onto an
            // existing name is stored under a new name.
            DriveItemUploadableProperties props = new DriveItemUploadableProperties
            {
                ODataType = null,
                AdditionalData = new Dictionary<string, object>() { { "@microsoft.graph.conflictBehavior", _defaultGraphConflictBehavior } }
            };

            UploadSession uploadSession = null;
            // The session targets fileName relative to the drive root, or to parentItem when one
            // is given.
            if (parentItem == null)
                uploadSession = await Graph.Me.Drives[drive.Id].Root.ItemWithPath(fileName).CreateUploadSession(props).Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).PostAsync();
            else
                uploadSession = await Graph.Me.Drives[drive.Id].Items[parentItem.Id].ItemWithPath(fileName).CreateUploadSession(props).Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).PostAsync();

            auditModel?.AddMessage("Session ok", TConst.eAuditLevel.Information);

            // Graph upload sessions need slice sizes in multiples of 320 KiB; this uses one unit
            // per request, so a 1 MiB file goes up as three 320 KiB slices and one of 64 KiB.
            int maxSliceSize = 320 * 1024; // 320 KB
            LargeFileUploadTask<DriveItem> largeFileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream, maxSliceSize);

            // Progress<long> posts each report to the context captured here, so when created on a
            // UI thread progressAction runs on that thread.
            IProgress<long> progressHandler = new Progress<long>(progress =>
            {
                Console.WriteLine(string.Format("Uploaded {0} bytes of {1} bytes", progress, fileStreamLength));
                // Maps bytes sent onto the caller's window: with progressFrom 20, progressTo 60
                // and 5 MB of 10 MB sent, 20 + 0.5 * 40 = 40. The float cast keeps the ratio from
                // truncating to 0; the bool argument is always false here.
                progressAction?.Invoke(progressFrom + (int)((float)progress / fileStreamLength * (progressTo - progressFrom)), false);
            });

            try
            {
                UploadResult<DriveItem> uploadResult = await largeFileUploadTask.UploadAsync(progressHandler);
                // A finished upload that did not succeed is turned into an exception, so callers
                // get either a DriveItem or a throw.
                if (uploadResult.UploadSucceeded)
                {
                    auditModel?.AddMessage("Completed upload to " + uploadResult.ItemResponse.WebUrl, TConst.eAuditLevel.Information);
                    Console.WriteLine("Upload complete");
                    return uploadResult.ItemResponse;
                }
                else
                {
                    Console.WriteLine("Upload failed");
                    throw new Exception("Uploading large file failed.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error uploading: " + ex.ToString());
                // After logging, Capture and Throw rethrow the original exception with its stack
                // trace kept; the throw that follows is never reached and only satisfies the rule
                // that every path must return or throw.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        public async System.Threading.Tasks.Task<List<Group>> GetGroups(IAccount account)
        {
            List<Group> groups = new List<Group>();

            // Fetches groups a page at a time; each NextPageRequest is a new request object, so
            // scopes, auth type and account are applied again before sending it.
            var pageList = await Graph.Groups.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
            groups.AddRange(pageList.ToList());

            // Stops when the service gives no next link; a tenant with no groups yields an empty
            // list.
            while (pageList.NextPageRequest != null)
            {
                pageList = await pageList.NextPageRequest.WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
                groups.AddRange(pageList.ToList());
            }

            return groups;
        }

        // DriveRecipient objects - https://docs.microsoft.com/en-us/graph/api/resources/driverecipient?view=graph-rest-1.0
        public async System.Threading.Tasks.Task ShareFileWithRecipients(IAccount account, Microsoft.Graph.Drive drive, Microsoft.Graph.DriveItem file, List<DriveRecipient> recipients, bool sendInvitation = true)
        {
            // Recipients must sign in and get read-only access; sendInvitation decides whether the
            // service notifies them, and the last two optional Invite arguments stay null.
            bool requireSignIn = true;

            var roles = new List<String>() { "read" };
            await Graph.Me.Drives[drive.Id].Items[file.Id].Invite(recipients, requireSignIn, roles, sendInvitation, null, null).Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).PostAsync().ConfigureAwait(false);
        }

        // DriveItemCreateLinkRequest objects - https://docs.microsoft.com/en-us/graph/api/driveitem-createlink? view=graph-rest-1.0
        public async System.Threading.Tasks.Task<Permission> CreateFileSharingLink(IAccount account, Microsoft.Graph.Drive drive, Microsoft.Graph.DriveItem file, bool editable = false)
        {
            var type = editable ? "edit" : "view";
            // Limits the link to people in the owner's organisation; editable only switches the
            // link between edit and view.
            var scope = "organization";
            //The scope of link to create. Available values are users, organization, or anonymous.
            return await Graph.Me.Drives[drive.Id].Items[file.Id].CreateLink(type, scope).Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).PostAsync().ConfigureAwait(false);
        }

        // Permission objects - https://docs.microsoft.com/en-gb/graph/api/resources/permission?view=graph-rest-1.0
        public async System.Threading.Tasks.Task<List<Permission>> GetPermissionsForFile(IAccount account, Microsoft.Graph.Drive drive, Microsoft.Graph.DriveItem file)
        {
            List<Permission> permissions = new List<Permission>();

            // Gathers every page of permissions on the item, following next links as GetGroups
            // does.
            var pageList = await Graph.Me.Drives[drive.Id].Items[file.Id].Permissions.Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
            permissions.AddRange(pageList.ToList());

            while (pageList.NextPageRequest != null)
            {
                pageList = await pageList.NextPageRequest.WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
                permissions.AddRange(pageList.ToList());
            }

            return permissions;
        }

        public async System.Threading.Tasks.Task<DriveItem> GetOrCreateFolder(IAccount account, Microsoft.Graph.Drive drive, DriveItem parentFolder, string childFolderPath)
        {
            DriveItem folder = null;

            // Splits on either slash and drops empty parts, so "a//b\c" gives thisFolder "a" and
            // nextFolders "b\c"; an empty or slash-only path gives no parts and folders[0] throws
            // IndexOutOfRangeException.
            string[] folders = childFolderPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            string thisFolder = folders[0];
            string nextFolders = "";
            if (folders.Length > 1)
                nextFolders = string.Join("\\", folders.Skip(1).ToArray());

            var existingInstalledItems = await GetDriveItems(account, drive, parentFolder, false);
            var existingFolders = existingInstalledItems.FindAll(x => x.Folder != null);
            // Names are compared after lowering case, so an existing "Reports" matches a requested
            // "reports".
            var existing = existingFolders.FindAll(x => x.Name.ToLower() == thisFolder.ToLower());
            if (existing.Count == 0)
            {
                // Passes errorIfExisting false so a folder that appears between the listing and
                // the create is returned instead of throwing.
                folder = await CreateFolder(thisFolder, account, drive, parentFolder, false);
                // Each call handles one segment and recurses with the rest, so "a\b\c" takes three
                // levels and returns the folder for "c".
                if (nextFolders == "")
                    return folder;
                else
                    return await GetOrCreateFolder(account, drive, folder, nextFolders);
            }
            else
            {
                if (nextFolders == "")
                    return existing.First();
                else
                    return await GetOrCreateFolder(account, drive, existing.First(), nextFolders);
            }
        }

        public async System.Threading.Tasks.Task<List<DriveItem>> GetFolderHierarchy(IAccount account, string driveID, string folderID) 
        {
            List<DriveItem> driveItems = new List<DriveItem>();
            DriveItem driveItem = null;
            string nextID = folderID;

            do
            {
                // Select keeps only what the walk needs: the item's identity, its parent reference
                // and the Root facet that ends the loop.
                driveItem = await Graph.Me.Drives[driveID].Items[nextID].Request().Select(e => new { e.Id, e.Name, e.Folder, e.ParentReference, e.Root }).WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
                // Inserting at index 0 builds the list from the top down: starting at C inside B
                // inside the root, the list goes [C], [B, C], then [root, B, C], where the root's
                // Root facet stops the loop.
                driveItems.Insert(0, driveItem);
                nextID = driveItem.ParentReference?.Id; // Move up to parent
            }
            while (driveItem.Root == null);

            // Ordered from the drive root down to the requested folder, which is last.
            return driveItems;
        }

        public async System.Threading.Tasks.Task<DriveItem> GetFolderFromID(IAccount account, string driveID, string folderID)
        {
            // Returns the item the ID names with all default properties, without the field limit
            // used in GetFolderHierarchy.
            return await Graph.Me.Drives[driveID].Items[folderID].Request().WithScopes(FileScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithAccount(account, IsAccountShared(account)).GetAsync().ConfigureAwait(false);
        }
    }
}
