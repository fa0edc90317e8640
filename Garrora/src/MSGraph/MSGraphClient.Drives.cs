/*
 * Lists drives, sites and drive items and uploads files through the Microsoft Graph SDK for one
 * given account. Every request is tied to that account with silent-only single-account auth and
 * the file scopes, and each listing call keeps following NextPageRequest until it is null, so
 * callers get every page in one list. GetDrives merges the account's own drives with drives found
 * through the root site, followed sites and a recursive walk of subsites, and it can tolerate some
 * of those lookups failing. Both public upload overloads feed one private method, which picks a
 * single PUT or an upload session, checks the new item in, and deletes the item again if check-in
 * fails.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using Garrora;
using static Garrora.MSGraph.MSGraphHelper;
using Newtonsoft.Json.Linq;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        /// <summary>
        /// Returns every drive of the given site. Only a few drive fields and the root's id are
        /// requested, so the other Drive properties stay unset on the results.
        /// </summary>
        public async Task<List<Drive>> GetDrivesForSite(IAccount account, Site site)
        {
            List<Drive> drives = new List<Drive>();

            var personalDrivesResult = await Graph.Sites[site.Id].Drives.Request()
                .Select(e => new
                {
                    e.Id,
                    e.Name,
                    e.Description,
                    e.Root,
                    e.DriveType,
                    e.WebUrl,
                })
                .Expand("root($select=id)")
                .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            // The first page is added before the loop, and each later page is appended in order. A
            // site with no drives gives an empty list.
            drives.AddRange(personalDrivesResult.ToList());

            while (personalDrivesResult.NextPageRequest != null)
            {
                // Each next-page request gets the same account, auth type and scopes as the first
                // request.
                personalDrivesResult = await personalDrivesResult.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                drives.AddRange(personalDrivesResult.ToList());
            }

            return drives;
        }

        /// <summary>
        /// Walks the site tree depth first. It lists all direct subsites of parentSite, or of the
        /// root site when parentSite is null, and pairs each subsite's drives with that subsite
        /// before recursing into it. Example: the root has subsites A and B, and A has A1; the
        /// result holds A's drives, then A1's, then B's.
        /// </summary>
        public async Task<List<(Site, Drive)>> GetDrivesFromSubSites(IAccount account, Site parentSite = null)
        {
            List<(Site, Drive)> drivesWithSites = new List<(Site, Drive)>();
            List<Site> subsites = new List<Site>();

            try
            {
                ISiteSitesCollectionPage subsitesResult;
                if (parentSite == null)
                {
                    subsitesResult = await Graph.Sites.Root.Sites.Request()
                        .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                }
                else
                {
                    subsitesResult = await Graph.Sites[parentSite.Id].Sites.Request()
                        .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                }
                // Every page of subsites is gathered before any drive lookup starts.
                subsites.AddRange(subsitesResult.ToList());

                while (subsitesResult.NextPageRequest != null)
                {
                    subsitesResult = await subsitesResult.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                    subsites.AddRange(subsitesResult.ToList());
                }

                // Each subsite has its own try. A 404 or 400 there drops that subsite and
                // everything below it, and the loop moves on. Any other error passes through the
                // outer catch and is rethrown.
                foreach (Site s in subsites)
                {
                    try
                    {
                        drivesWithSites.AddRange((await GetDrivesForSite(account, s)).Select(x => (s, x)));
                        drivesWithSites.AddRange(await GetDrivesFromSubSites(account, s));
                    }
                    catch (ServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound || ex.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // A subsite answering 404 or 400 is skipped; its siblings are still read.
                    }
                }
            }
            catch (ServiceException ex)
            {
                // This catch only swallows a 404 or 400 raised while the subsite list is being
                // read. No pairs have been added at that point, so the method returns an empty
                // list.
                if (ex.StatusCode != HttpStatusCode.NotFound && ex.StatusCode != HttpStatusCode.BadRequest)
                {
                    throw;
                }
            }

            return drivesWithSites;
        }

        /// <summary>
        /// Collects (site, drive) pairs from up to four lookups. With allowIncomplete false, the
        /// first failure is rethrown at once. Otherwise each failure is counted and the most recent
        /// exception is kept for the decision at the end.
        /// </summary>
        public async Task<List<(Site, Drive)>> GetDrives(IAccount account, bool allowIncomplete = true)
        {
            int errorCount = 0;
            Exception lastException = null;
            List<(Site, Drive)> drivesWithSites = new List<(Site, Drive)>();

            // provide "account" to Personal Access client calls (see https://github.com/microsoftgraph/msgraph-sdk-dotnet/blob/master/src/Microsoft.Graph.Core/AccountProvider.cs#L47)
            try
            {
                // Drives read straight from the account have no site, so default(Site), which is
                // null, fills the first slot of each pair.
                drivesWithSites.AddRange((await GetDrivesDirectFromAccount(account)).Select(x => (default(Site), x)));
            }
            catch (Exception ex) { if (allowIncomplete) { errorCount++; lastException = ex; } else { throw; } }

            // if this is an enterprise account with no drives, assume access is blocked
            if (!(IsPersonalAccount(account) ?? true))
            {
                // This branch needs IsPersonalAccount to return exactly false, because a null
                // answer counts as personal. Sites are then scanned when no drive came back, or
                // when any drive has a DriveType other than "personal". Example: the direct lookup
                // returns one drive of type "business"; the FindAll count is 1, so all three site
                // lookups run.
                if (drivesWithSites.Count == 0 || drivesWithSites.FindAll(x => x.Item2.DriveType != "personal").Count > 0)
                {
                    try
                    {
                        // The root-site, followed-site and subsite lookups each sit in their own
                        // try, so one failing lookup does not stop the others. Their pairs are
                        // appended after the account's drives.
                        drivesWithSites.AddRange(await GetDrivesFromRootSite(account));
                    }
                    catch (Exception ex) { if (allowIncomplete) { errorCount++; lastException = ex; } else { throw; } }
                    try
                    {
                        drivesWithSites.AddRange(await GetDrivesFromFollowedSites(account));
                    }
                    catch (Exception ex) { if (allowIncomplete) { errorCount++; lastException = ex; } else { throw; } }
                    try
                    {
                        // With no parent, this walk starts at the root site's subsites. It handles
                        // 404 and 400 responses itself, so only other errors reach this catch.
                        drivesWithSites.AddRange(await GetDrivesFromSubSites(account));
                    }
                    catch (Exception ex) { if (allowIncomplete) { errorCount++; lastException = ex; } else { throw; } }
                }
            }
            // This throws only when every lookup attempted so far has failed, four in total for an
            // enterprise account and one otherwise. Any partial result, even an empty one, is
            // returned instead.
            if (errorCount == 4 || (errorCount == 1 && (IsPersonalAccount(account) ?? true)))
            {
                // When allowIncomplete is false this line cannot run, because every catch has
                // already rethrown.
                throw lastException;
            }
            return drivesWithSites;
        }

        /// <summary>
        /// Finds the site that owns a drive using two requests. The first reads only the drive's Id
        /// and SharePointIds. The second loads the site whose id is SharePointIds.SiteId.
        /// </summary>
        public async Task<Site> GetSiteFromDriveID(IAccount account, string driveID)
        {
            var drive = await Graph.Me.Drives[driveID].Request()
                .Select(e => new
                {
                    e.Id,
                    e.SharePointIds,
                })
                .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);

            return await
                    Graph
                    .Sites[drive.SharePointIds.SiteId]
                    .Request()
                    .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads a single item by drive id and item id with a fixed field list. Unlike the
        /// selection in GetDriveItems, this list has no Thumbnails.
        /// </summary>
        public async Task<DriveItem> GetDriveItemFromID(IAccount account, string driveID, string driveItemID)
        {
            var driveItems = Graph.Me.Drives[driveID].Items[driveItemID].Request().Select(e => new
            {
                e.Id,
                e.Name,
                e.Description,
                e.File,
                e.Folder,
                e.Image,
                e.LastModifiedDateTime,
                e.ListItem,
                e.Location,
                e.ParentReference,
                e.Permissions,
                e.Photo,
                e.RemoteItem,
                e.Root,
                e.Shared,
                e.Size,
                e.SpecialFolder,
                e.Video,
                e.WebUrl,
                e.WebDavUrl,
                e.Workbook,
            });


            return await driveItems
                .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);

        }

        /// <summary>
        /// Lists the children of parentItem, or of the drive root when parentItem is null, across
        /// every page. Thumbnails is always in the select list, but the thumbnails expand is only
        /// sent when expandThumbnails is true; otherwise an empty expand string is passed.
        /// </summary>
        public async Task<List<DriveItem>> GetDriveItems(IAccount account, Drive drive, DriveItem parentItem = null, bool expandThumbnails = false)
        {
            IDriveItemChildrenCollectionPage driveItems = null;

            List<DriveItem> driveItemList = new List<DriveItem>();

            if (parentItem == null)
            {
                driveItems = await Graph.Me.Drives[drive.Id].Root.Children.Request().Select(e => new
                {
                    e.Id,
                    e.Name,
                    e.Description,
                    e.File,
                    e.Folder,
                    e.Image,
                    e.LastModifiedDateTime,
                    e.ListItem,
                    e.Location,
                    e.ParentReference,
                    e.Permissions,
                    e.Photo,
                    e.RemoteItem,
                    e.Root,
                    e.Shared,
                    e.Size,
                    e.SpecialFolder,
                    e.Video,
                    e.WebUrl,
                    e.WebDavUrl,
                    e.Workbook,
                    e.Thumbnails,
                }).Expand(expandThumbnails ? "thumbnails" : "").WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            }
            else
            {
                driveItems = await Graph.Me.Drives[drive.Id].Items[parentItem.Id].Children.Request().Select(e => new
                {
                    e.Id,
                    e.Name,
                    e.Description,
                    e.File,
                    e.Folder,
                    e.Image,
                    e.LastModifiedDateTime,
                    e.ListItem,
                    e.Location,
                    e.ParentReference,
                    e.Permissions,
                    e.Photo,
                    e.RemoteItem,
                    e.Root,
                    e.Shared,
                    e.Size,
                    e.SpecialFolder,
                    e.Video,
                    e.WebUrl,
                    e.WebDavUrl,
                    e.Workbook,
                    e.Thumbnails,
                }).Expand(expandThumbnails ? "thumbnails" : "").WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync();
            }

            // Pages are appended in the order the service returns them until NextPageRequest is
            // null.
            driveItemList.AddRange(driveItems.ToList());
            while (driveItems.NextPageRequest != null)
            {
                driveItems = await driveItems.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync();
                driveItemList.AddRange(driveItems.ToList());
            }

            return driveItemList;
        }

        /// <summary>
        /// Lists the items shared with the current user. The "allowexternal" query option is set to
        /// "true" or "false" from includeExternal, and every page is gathered.
        /// </summary>
        public async Task<List<DriveItem>> GetSharedDriveItems(IAccount account, Drive drive, bool includeExternal = false)
        {
            List<QueryOption> queryOptions = new List<QueryOption> { new QueryOption("allowexternal", includeExternal ? "true" : "false") };
            List<DriveItem> sharedDriveItems = new List<DriveItem>();

            var driveItems = await Graph.Me.Drives[drive.Id].SharedWithMe().Request(queryOptions.AsEnumerable()).WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            sharedDriveItems.AddRange(driveItems.ToList());

            while (driveItems.NextPageRequest != null)
            {
                driveItems = await driveItems.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                sharedDriveItems.AddRange(driveItems.ToList());
            }

            return sharedDriveItems;
        }

        /// <summary>
        /// Lists the drive's followed items and gathers every page.
        /// </summary>
        public async Task<List<DriveItem>> GetFollowedDriveItems(IAccount account, Drive drive)
        {
            List<DriveItem> followedDriveItems = new List<DriveItem>();

            var driveItems = await Graph.Me.Drives[drive.Id].Following.Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            followedDriveItems.AddRange(driveItems.ToList());

            while (driveItems.NextPageRequest != null)
            {
                driveItems = await driveItems.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                followedDriveItems.AddRange(driveItems.ToList());
            }

            return followedDriveItems;
        }

        /// <summary>
        /// The shared upload path. When filePathOnDisk is set it takes priority: the method opens
        /// its own read-only stream and disposes it at the end. A stream passed in by the caller is
        /// left open. The item name is the file-name part of the path, or fileStreamName when no
        /// path is given.
        /// </summary>
        private async Task<DriveItem> _UploadDriveItem(IAccount account, Drive drive, DriveItem parentItem = null, Action<int, bool> progressAction = null, string filePathOnDisk = null, Stream fileStream = null, string fileStreamName = null, DBHelper.AuditModel auditModel = null)
        {
            //https://graph.microsoft.io/en-us/docs/api-reference/v1.0/api/driveitem_put_content
            Stream fileStreamSource;
            if (filePathOnDisk != null)
            {
                // The file is opened before the try, so if opening fails there is nothing for the
                // finally block to dispose.
                fileStreamSource = new FileStream(filePathOnDisk, FileMode.Open, FileAccess.Read);
            }
            else
            {
                fileStreamSource = fileStream;
            }

            DriveItem uploadedItem;
            try
            {
            // A stream passed in by the caller always goes through UploadLargeFile, and so does a
            // disk file larger than the threshold. Only a disk file whose length is at or below
            // the threshold uses the single PUT; a file exactly at the threshold takes the PUT.
            if (fileStreamSource.Length > MSGRAPH_FILE_SIZE_THRESHOLD_FOR_UPLOAD_SESSION || filePathOnDisk == null)
            {
                auditModel?.AddMessage("LF", TConst.eAuditLevel.Information);
                // UploadLargeFile receives the name, the progress callback, the values 0 and 100,
                // and the audit model. The item it returns is the one checked in below.
                uploadedItem = await UploadLargeFile(fileStreamSource, filePathOnDisk != null ? Path.GetFileName(filePathOnDisk) : fileStreamName, account, drive, parentItem, progressAction, 0, 100, auditModel);
            }
            else
            {
                auditModel?.AddMessage("SF", TConst.eAuditLevel.Information);

                // The conflict-behaviour option from _defaultGraphConflictBehavior is sent with
                // the PUT. It decides what the service does when an item with the same name
                // already exists.
                List<QueryOption> queryOptions = new List<QueryOption>
                {
                    new QueryOption("@microsoft.graph.conflictBehavior", _defaultGraphConflictBehavior)
                };

                // ItemWithPath resolves the name against the drive root when there is no parent
                // folder, and against parentItem otherwise.
                if (parentItem == null)
                {
                    uploadedItem = await Graph.Me.Drives[drive.Id].Root.ItemWithPath(filePathOnDisk != null ? Path.GetFileName(filePathOnDisk) : fileStreamName).Content.Request(queryOptions.AsEnumerable()).WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).PutAsync<DriveItem>(fileStreamSource);
                }
                else
                {
                    uploadedItem = await Graph.Me.Drives[drive.Id].Items[parentItem.Id].ItemWithPath(filePathOnDisk != null ? Path.GetFileName(filePathOnDisk) : fileStreamName).Content.Request(queryOptions.AsEnumerable()).WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).PutAsync<DriveItem>(fileStreamSource);
                }
            }

            try
            {
                // Check-in runs on the item from either upload route. If it fails, the item
                // already exists on the drive, which is why the handler below deletes it.
                await CheckInDriveItem(account, drive, uploadedItem);
            }
            catch (Exception ex)
            {
                // An MSGraphCheckingInException already carries a full message, so it is logged
                // unchanged. Any other error is logged with a prefix that says check-in
                // verification failed.
                if(ex is MSGraphCheckingInException)
                {
                    auditModel?.AddMessage(ex.Message, TConst.eAuditLevel.Error);
                    Console.WriteLine(ex.Message);
                }
                else
                {
                    auditModel?.AddMessage("An error occured verifying the uploaded file's checked in status: " + ex.Message, TConst.eAuditLevel.Error);
                    Console.WriteLine("An error occured verifying the uploaded file's checked in status: " + ex.Message);
                }

                // If the delete fails, that error is only logged. The rethrow below therefore
                // always carries the check-in error, not the delete error.
                try
                {
                    await DeleteDriveItem(account, drive, uploadedItem); // delete the uploaded file to prevent duplicate uploads

                    auditModel?.AddMessage("Deleted previous upload due to checking in exception.", TConst.eAuditLevel.Error);
                    Console.WriteLine("Deleted previous upload due to checking in exception.");
                }
                catch (Exception ex2)
                {
                    auditModel?.AddMessage("Attempted to delete previous upload due to checking in exception, but encountered another error: " + ex2.Message, TConst.eAuditLevel.Error);
                    Console.WriteLine("Attempted to delete previous upload due to checking in exception, but encountered another error: " + ex2.Message);
                }

                // The original check-in exception is rethrown, so progressAction never receives
                // (100, true) for a failed check-in.
                throw;
            }


            // Completion is reported only after both the upload and the check-in have succeeded.
            progressAction?.Invoke(100, true);
            }
            finally
            {
            // Only the stream this method opened is disposed; a caller's stream stays open.
            if (filePathOnDisk != null)
            {
                fileStreamSource.Dispose();
            }
            }

            return uploadedItem;
        }

        /// <summary>
        /// The path overload rejects a null or empty path with ArgumentException before any request
        /// is made. Whether the file exists is not checked here, so a missing file fails when
        /// FileStream tries to open it.
        /// </summary>
        public async Task<DriveItem> UploadDriveItem(string filePath, IAccount account, Drive drive, DriveItem parentItem = null, Action<int, bool> progressAction = null, DBHelper.AuditModel auditModel = null)
        {

            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path not set");
            }

            return await _UploadDriveItem(account, drive, parentItem, progressAction, filePathOnDisk: filePath, auditModel: auditModel);
        }

        /// <summary>
        /// The stream overload checks only the stream. fileName is passed through unchecked and
        /// becomes the item name, and the upload always takes the UploadLargeFile route.
        /// </summary>
        public async Task<DriveItem> UploadDriveItem(Stream fileStream, string fileName, IAccount account, Drive drive, DriveItem parentItem = null, Action<int, bool> progressAction = null, DBHelper.AuditModel auditModel = null)
        {
            if (fileStream == null)
            {
                throw new ArgumentException("File stream not set");
            }

            return await _UploadDriveItem(account, drive, parentItem, progressAction, fileStream: fileStream, fileStreamName: fileName, auditModel: auditModel);
        }

        /// <summary>
        /// Checks the item in only when its publication level is "checkout". If driveItem already
        /// carries a level, no request is made; otherwise one GET reads just Id and Publication.
        /// Any other level, or no publication at all, leaves the item as it is.
        /// </summary>
        public async Task CheckInDriveItem(IAccount account, Drive drive, DriveItem driveItem)
        {
            DriveItem requestingItem;
            if (string.IsNullOrEmpty(driveItem.Publication?.Level))
            {
                requestingItem = await Graph.Me.Drives[drive.Id].Items[driveItem.Id].Request().Select(e => new
                {
                    e.Id,
                    e.Publication,
                }).WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            }
            else
            {
                requestingItem = driveItem;
            }

            if (requestingItem.Publication?.Level == "checkout")
            {
                try
                {
                    // The check-in is posted with the fixed comment "Garrora Upload" on the item
                    // given by driveItem.Id.
                    await Graph.Me.Drives[drive.Id].Items[driveItem.Id].Checkin(comment: "Garrora Upload").Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).PostAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any check-in failure is wrapped in MSGraphCheckingInException, with the
                    // original kept as the inner exception. This lets _UploadDriveItem log the
                    // message unchanged.
                    throw new MSGraphCheckingInException($"The upload could not be checked in. Please check your site or document library settings.\r\n\r\n{ex.Message}", ex);
                }
            }
        }
    }
}
