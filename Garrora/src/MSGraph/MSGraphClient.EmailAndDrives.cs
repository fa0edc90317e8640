/*
 * Queries Microsoft Graph for one MSAL account's mail, message attachments and drives. Every
 * request chain attaches the same settings: the account, whether it is shared, silent-only
 * authentication, and either MailScopes or FileScopes. Paged results are gathered by following
 * NextPageRequest until it is null. Mail searches read the shared CurrentAccount when no account
 * is given, and read MailFolders after PopulateMailFolders has filled it. Mail failures are
 * rethrown through the same mapping, which turns silent-auth failures into
 * MSGraphSilentAuthDuringMailException.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Graph;
using File = System.IO.File;


namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        #region Email Methods
        /// <summary>
        /// Validates the criteria and joins them into one $search expression whose clauses are
        /// linked by AND. It then resolves an optional folder and pages through the matching
        /// messages. progressAction receives the running total of messages after each page, not the
        /// size of that page.
        /// </summary>
        public async Task<List<Message>> SearchEmailsAsync(MSGraphEmailCriteria criteria, IAccount account = null, Action<int, IAccount> progressAction = null)
        {
            // Empty criteria are rejected here, before any network call is made.
            if (!criteria.CriteriaExist())
            {
                throw new ArgumentException("Cannot search emails as no criteria provided");
            }
            // accountFinal is used for every request, for the folder lookup by username and for
            // the text of the silent-auth error.
            IAccount accountFinal = account ?? CurrentAccount;
            var queryOptions = new List<QueryOption>();
            string searchString = "";
            string recipientToCriteria = "";
            string recipientFromCriteria = "";
            string recipientToFromOrCriteria = "";
            MailFolder mailFolder = null;

            // Only one folder source is allowed, so the two folder branches further down can never
            // both assign mailFolder.
            if (criteria.MailFolderDisplayName != null && criteria.MailFolder != null)
            {
                throw new ArgumentException("Criteria contain multiple mail folder definitions");
            }

            // DomainFromOrTo is counted on both the recipient and the sender side. So DomainTo
            // "a.com" together with DomainFromOrTo "b.com" sums to 2 and throws. DomainFromOrTo
            // can therefore only be combined with no other To or From value.
            if ((criteria.ContactTo != null ? 1 : 0) + (!string.IsNullOrEmpty(criteria.EmailAddressTo) ? 1 : 0) + (!string.IsNullOrEmpty(criteria.DomainTo) ? 1 : 0) + (!string.IsNullOrEmpty(criteria.DomainFromOrTo) ? 1 : 0) >= 2)
            {
                throw new ArgumentException("Criteria contain multiple definitions for recipient email address");
            }

            if ((criteria.ContactFrom != null ? 1 : 0) + (!string.IsNullOrEmpty(criteria.EmailAddressFrom) ? 1 : 0) + (!string.IsNullOrEmpty(criteria.DomainFrom) ? 1 : 0) + (!string.IsNullOrEmpty(criteria.DomainFromOrTo) ? 1 : 0) >= 2)
            {
                throw new ArgumentException("Criteria contain multiple definitions for sender email address");
            }

            // Empty strings count as absent. A ContactTo whose EmailAddress is null leaves
            // recipientToCriteria null, and the IsNullOrEmpty test below then drops the to:
            // clause.
            if (!string.IsNullOrEmpty(criteria.EmailAddressTo))
            {
                recipientToCriteria = criteria.EmailAddressTo;
            }
            else
            if (criteria.ContactTo != null)
            {
                recipientToCriteria = criteria.ContactTo.EmailAddress;
            }
            else
            if (!string.IsNullOrEmpty(criteria.DomainTo))
            {
                recipientToCriteria = criteria.DomainTo;
            }

            if (!string.IsNullOrEmpty(criteria.EmailAddressFrom))
            {
                recipientFromCriteria = criteria.EmailAddressFrom;
            }
            else
            if (criteria.ContactFrom != null)
            {
                recipientFromCriteria = criteria.ContactFrom.EmailAddress;
            }
            else
            if (!string.IsNullOrEmpty(criteria.DomainFrom))
            {
                recipientFromCriteria = criteria.DomainFrom;
            }

            if (!string.IsNullOrEmpty(criteria.DomainFromOrTo))
            {
                recipientToFromOrCriteria = criteria.DomainFromOrTo;
            }

            // " AND " is added only when a clause already exists, so the expression never starts
            // with AND. For example, DateSentFrom plus DomainTo "x.org" gives "sent>=<date> AND
            // to:x.org", with the date formatted by _graphDateFormat.
            if (criteria.DateSentFrom.HasValue)
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                searchString = searchString + $@"sent>={criteria.DateSentFrom.Value.ToString(_graphDateFormat)}";
            }

            if (criteria.DateSentTo.HasValue)
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                searchString = searchString + $@"sent<={criteria.DateSentTo.Value.ToString(_graphDateFormat)}";
            }

            if (!string.IsNullOrEmpty(recipientToCriteria))
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                searchString = searchString + $@"to:{recipientToCriteria}";
            }

            if (!string.IsNullOrEmpty(recipientToFromOrCriteria))
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                // The parentheses keep the OR from binding to the neighbouring AND clauses.
                searchString = searchString + $@"(to:{recipientToFromOrCriteria} OR from:{recipientToFromOrCriteria})";
            }

            if (!string.IsNullOrEmpty(recipientFromCriteria))
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                searchString = searchString + $@"from:{recipientFromCriteria}";
            }

            // Only null skips this clause. An empty SearchText still appends an empty quoted
            // phrase.
            if (criteria.SearchText != null)
            {
                if (searchString.Length > 0)
                {
                    searchString = searchString + " AND ";
                }
                // Hashes and double quotes are turned into spaces so the text can sit inside one
                // quoted phrase. For example, say "hi"#now becomes say hi now after the four
                // replacements, and is then appended as "say hi now".
                var searchtext = criteria.SearchText.Replace("#", " ");
                searchtext = searchtext.Replace(" \"", " ");
                searchtext = searchtext.Replace("\" ", " ");
                searchtext = searchtext.Replace("\"", " ");
                searchString = searchString + $@"""{searchtext}""";
            }

            // MailFolders is refreshed for this account before the lookup. Find returns the first
            // folder with a matching display name, so duplicate names resolve to the earliest one.
            if (criteria.MailFolderDisplayName != null)
            {
                await this.PopulateMailFolders(accountFinal.Username);
                mailFolder = this.MailFolders.Find(x => x.DisplayName == criteria.MailFolderDisplayName);
                if (mailFolder == null)
                {
                    throw new ArgumentException("Criteria included a mail folder that could not be found");
                }
            }

            if (criteria.MailFolder != null)
            {
                mailFolder = criteria.MailFolder;
            }

            // When only a folder was given, no $search is sent and every message in that folder is
            // returned.
            if (searchString.Length > 0)
            {
                // Backslashes are escaped before quotes, then the whole expression is wrapped in
                // quotes. Reversing the order would double the backslashes added for the quotes.
                // For example, "hi" becomes \"hi\" inside the outer quotes.
                queryOptions.Add(new QueryOption("$search", "\"" + searchString.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
            }

            var retsult = new List<Message>();
            
            try
            {
                // Both branches select the same fixed set of message fields, so other Message
                // properties stay unset. They also expand attachments with metadata only; content
                // is fetched later through DownloadAttachment.
                if (mailFolder == null)
                {
                    IUserMessagesCollectionPage messagesIn = await Graph.Me.Messages.Request(queryOptions).Expand(@"attachments($select=id,name,contentType,isInline)")
                        .Select(m => new {
                            m.Id,
                            m.From,
                            m.ToRecipients,
                            m.Subject,
                            m.BodyPreview,
                            m.SentDateTime,
                            m.ParentFolderId,
                            m.Attachments,
                            m.WebLink
                        }).WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                    retsult.AddRange(messagesIn.ToList());
                    progressAction?.Invoke(retsult.Count, accountFinal);
                    // Account, auth type and scopes are set on each request, so every next-page
                    // request must carry them again.
                    while (messagesIn.NextPageRequest != null)
                    {
                        messagesIn = await messagesIn.NextPageRequest.WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                        retsult.AddRange(messagesIn.ToList());
                        // Min and Max skip messages on a later page without a sent date.
                        Console.WriteLine("Paging more messages - {0} items between {1} and {2}", messagesIn.Count, messagesIn.ToList().Min(x => x.SentDateTime?.ToString(_graphDateFormat)), messagesIn.ToList().Max(x => x.SentDateTime?.ToString(_graphDateFormat)));
                        progressAction?.Invoke(retsult.Count, accountFinal);
                    }
                }
                else
                {
                    IMailFolderMessagesCollectionPage messagesIn = await Graph.Me.MailFolders[mailFolder.Id].Messages.Request(queryOptions).Expand(@"attachments($select=id,name,contentType,isInline)")
                        .Select(m => new
                        {
                            m.Id,
                            m.From,
                            m.ToRecipients,
                            m.Subject,
                            m.BodyPreview,
                            m.SentDateTime,
                            m.ParentFolderId,
                            m.Attachments,
                            m.WebLink
                        }).WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                    retsult.AddRange(messagesIn.ToList());
                    progressAction?.Invoke(retsult.Count, accountFinal);
                    while (messagesIn.NextPageRequest != null)
                    {
                        messagesIn = await messagesIn.NextPageRequest.WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                        retsult.AddRange(messagesIn.ToList());
                        Console.WriteLine("Paging more messages - {0} items between {1} and {2}", messagesIn.Count, messagesIn.ToList().Min(x => x.SentDateTime?.ToString(_graphDateFormat)), messagesIn.ToList().Max(x => x.SentDateTime?.ToString(_graphDateFormat)));
                        progressAction?.Invoke(retsult.Count, accountFinal);
                    }
                }
            }
            catch (Exception ex)
            {
                // A silent-auth failure, whether thrown directly or wrapped once, becomes
                // MSGraphSilentAuthDuringMailException naming the account and keeping the original
                // as inner exception. Otherwise an inner exception that has a message replaces its
                // wrapper, and anything else is rethrown as is.
                var ex2 = ex;
                if ((ex is MSGraphSilentAuthException) || (ex.InnerException is MSGraphSilentAuthException))
                {
                    ex2 = new MSGraphSilentAuthDuringMailException(MSGraphClient._mailSilentAuthExceptionText + accountFinal.Username, ex);
                }
                else if (!string.IsNullOrEmpty(ex.InnerException?.Message))
                {
                    ex2 = ex.InnerException;
                }
                throw ex2;
            }

            return retsult;
        }

        /// <summary>
        /// Resolves the account by username and then passes the date range on to GetAllEmailsAsync.
        /// </summary>
        public async Task<List<Message>> GetAllEmailsByAccountNameAsync(DateTime from, DateTime to, string accountName)
        {
            var from2 = from;
            var to2 = to;
            var result = await this.GetAccountFromUsername(accountName);
            return await GetAllEmailsAsync(from2, to2, result);
        }

        /// <summary>
        /// Resolves the account by username and forwards the raw search string to the
        /// SearchEmailsAsync overload that takes a string and an account.
        /// </summary>
        public async Task<List<Message>> SearchEmailsByAccountNameAsync(string searchString, string accountName)
        {
            var searchString2 = searchString;
            var result = await this.GetAccountFromUsername(accountName);
            return await SearchEmailsAsync(searchString2, result);
        }

        /// <summary>
        /// Fetches one attachment of one of the signed-in user's messages, including its content.
        /// The result is returned as the Attachment base type. Errors go through the same mapping
        /// used by SearchEmailsAsync.
        /// </summary>
        public async Task<Microsoft.Graph.Attachment> DownloadAttachment(string messageID, string attachmentID, IAccount account)
        {
            Microsoft.Graph.Attachment attachmentInfo = null;
            try
            {
                attachmentInfo = await Graph.Me.Messages[messageID].Attachments[attachmentID].Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
            }
            catch (Exception ex)
            {
                var ex2 = ex;
                if ((ex is MSGraphSilentAuthException) || (ex.InnerException is MSGraphSilentAuthException))
                {
                    ex2 = new MSGraphSilentAuthDuringMailException(MSGraphClient._mailSilentAuthExceptionText + account.Username, ex);
                }
                else if (!string.IsNullOrEmpty(ex.InnerException?.Message))
                {
                    ex2 = ex.InnerException;
                }
                throw ex2;
            }
            return attachmentInfo;
        }

        /// <summary>
        /// Converts the MSGraphAttachment with MSGraphHelper.ToFileAttachment and posts it through
        /// the FileAttachment overload in a single request.
        /// </summary>
        private async Task UploadAttachment(string messageID, MSGraphAttachment attachment, IAccount account)
        {
            await UploadAttachment(messageID, MSGraphHelper.ToFileAttachment(attachment), account);
        }

        private async Task UploadAttachment(string messageID, FileAttachment attachment, IAccount account)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            var result = Graph.Me.Messages[messageID].Attachments.Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).AddAsync(attachment).ConfigureAwait(continueOnCapturedContext: false);
            await result;
        }

        /// <summary>
        /// Opens or wraps a stream according to the attachment type, with any unlisted type treated
        /// as a file path. It then creates an upload session described by the attachment's name and
        /// Size, and sends the stream in chunks through LargeFileUploadTask.
        /// </summary>
        private async Task UploadLargeAttachment(string messageID, MSGraphAttachment attachment, IAccount account)
        {
            Stream attachstream;
            switch (attachment.AttachmentType)
            {
                case MSGraphAttachment.eMSGraphAttachmentType.FilePathAttachment:
                    {
                        // The streams opened here are disposed after the upload; a
                        // StreamAttachment stream belongs to the caller.
                        attachstream = new FileStream(attachment.FilePath, FileMode.Open, FileAccess.Read);
                        break;
                    }
                case MSGraphAttachment.eMSGraphAttachmentType.StreamAttachment:
                    {
                        attachstream = attachment.Stream;
                        break;
                    }
                case MSGraphAttachment.eMSGraphAttachmentType.BytesAttachment:
                    {
                        attachstream = new MemoryStream(attachment.ContentBytes);
                        break;
                    }
                default:
                    {
                        attachstream = new FileStream(attachment.FilePath, FileMode.Open, FileAccess.Read);
                        break;
                    }
            }
            var item = new AttachmentItem
            {
                AttachmentType = AttachmentType.File,
                Name = attachment.Name,
                Size = attachment.Size
            };
            // The upload session is created under the given message's attachments, so the message
            // must already exist under the signed-in user's messages.
            UploadSession uploadSession = await Graph.Me.Messages[messageID].Attachments.CreateUploadSession(item).Request(null)
                .WithAccount(account, IsAccountShared(account))
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                .WithScopes(MailScopes).PostAsync().ConfigureAwait(continueOnCapturedContext: false);
            // 327680 is 320 × 1024 bytes. A 1 MiB stream (1048576 bytes) therefore goes up as
            // three full chunks plus a final chunk of 65536 bytes.
            int maxChunkSize = 327680;
            LargeFileUploadTask<AttachmentItem> task = new LargeFileUploadTask<AttachmentItem>(uploadSession, attachstream, maxChunkSize);
            // Progress reports the bytes sent so far against the stream's total length.
            // Progress<long> posts each report to the synchronization context captured when it is
            // created, if there is one.
            IProgress<long> uploadProgress = new Progress<long>(delegate (long progress)
            {
                Console.WriteLine(string.Format("Uploaded {0} bytes of {1} bytes", progress, attachstream.Length));
            });
            try
            {
                UploadResult<AttachmentItem> uploadResult = await task.UploadAsync(uploadProgress).ConfigureAwait(continueOnCapturedContext: false);
                // An unsuccessful result is turned into an exception. The catch below logs it and
                // rethrows it, just as it does for exceptions raised by the upload itself.
                if (uploadResult.UploadSucceeded)
                {
                    Console.WriteLine("Upload complete");
                    return;
                }
                Console.WriteLine("Upload failed");
                throw new Exception("Uploading large attachment failed.");
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error uploading: " + exc.ToString());
                throw exc;
            }
            finally
            {
                // This runs whether the upload succeeds or fails, so streams opened by this method
                // are never left open.
                if (attachment.AttachmentType != MSGraphAttachment.eMSGraphAttachmentType.StreamAttachment)
                {
                    attachstream.Dispose();
                }
            }
        }
        #endregion Email Methods



        #region Graph Helper Methods
        /// <summary>
        /// Returns null when the account carries no tenant id. It returns true when the tenant
        /// equals PersonalTenantID and false for any other tenant.
        /// </summary>
        public static bool? IsPersonalAccount(IAccount account)
        {
            if (String.IsNullOrEmpty(account.HomeAccountId.TenantId))
            {
                return null;
            }
            else
            {
                return account.HomeAccountId.TenantId == MSGraphClient.PersonalTenantID;
            }
        }
        #endregion Graph Helper Methods

        #region Drive File Helper Methods
        /// <summary>
        /// Fetches one drive of the signed-in user by id, with all default fields, using
        /// FileScopes.
        /// </summary>
        public async Task<Drive> GetDriveFromID(IAccount account, string driveID)
        {
            var drives = await Graph.Me.Drives[driveID].Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            return drives;
        }

        /// <summary>
        /// Collects every page of the user's drives, keeping only the selected fields and expanding
        /// root to its id alone. A caller can then navigate from a drive's root without a further
        /// request.
        /// </summary>
        public async Task<List<Drive>> GetDrivesDirectFromAccount(IAccount account)
        {
            var result = new List<Drive>();
            IUserDrivesCollectionPage drivesPage = await Graph.Me.Drives.Request()
                .Select(e => new
                {
                    e.Id,
                    e.Name,
                    e.Description,
                    e.Root,
                    e.DriveType,
                    e.WebUrl
                })
                .Expand(@"root($select=id)")
                .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
            result.AddRange(drivesPage.ToList());
            while (drivesPage.NextPageRequest != null)
            {
                drivesPage = await drivesPage.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                result.AddRange(drivesPage.ToList());
            }
            return result;
        }

        /// <summary>
        /// Fetches the root site first, then pairs each of its drives with that site, using the
        /// same field selection as GetDrivesDirectFromAccount.
        /// </summary>
        public async Task<List<(Site, Drive)>> GetDrivesFromRootSite(IAccount account)
        {
            var result = new List<(Site, Drive)>();

            try
            {
                Site site = await Graph.Sites.Root.Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                ISiteDrivesCollectionPage drivesPage = await Graph.Sites.Root.Drives.Request()
                    .Select(e => new
                    {
                        e.Id,
                        e.Name,
                        e.Description,
                        e.Root,
                        e.DriveType,
                        e.WebUrl
                    })
                    .Expand(@"root($select=id)")
                    .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                result.AddRange(drivesPage.ToList().Select(x => (site, x)));
                while (drivesPage.NextPageRequest != null)
                {
                    drivesPage = await drivesPage.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                    result.AddRange(drivesPage.ToList().Select(x => (site, x)));
                }
            }
            catch (ServiceException e)
            {
                // NotFound and BadRequest end the method quietly with whatever pairs were already
                // collected. If the site lookup itself fails, the list is empty. Any other status
                // is rethrown.
                if ((e.StatusCode == System.Net.HttpStatusCode.NotFound) || (e.StatusCode == System.Net.HttpStatusCode.BadRequest))
                {
                    // Root site not supported - this is acceptable
                }
                else throw;
            }
            return result;
        }

        /// <summary>
        /// Gathers every followed site across all pages before any drive request, then asks
        /// GetDrivesForSite for each site in turn and tags every drive with its site.
        /// </summary>
        public async Task<List<(Site, Drive)>> GetDrivesFromFollowedSites(IAccount account)
        {
            var result = new List<(Site, Drive)>();
            var followedSites = new List<Site>();

            try
            {
                IUserFollowedSitesCollectionWithReferencesPage followedSitesPage = await Graph.Me.FollowedSites.Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                followedSites.AddRange(followedSitesPage.ToList());
                while (followedSitesPage.NextPageRequest != null)
                {
                    followedSitesPage = await followedSitesPage.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(FileScopes).GetAsync().ConfigureAwait(false);
                    followedSites.AddRange(followedSitesPage.ToList());
                }
                foreach (var site in followedSites)
                {
                    result.AddRange((await GetDrivesForSite(account, site)).Select(x => (site, x)));
                }
            }
            catch (ServiceException e)
            {
                // The catch covers both phases. A NotFound or BadRequest raised while fetching
                // drives for a later site stops the loop and returns the pairs gathered from
                // earlier sites.
                if ((e.StatusCode == System.Net.HttpStatusCode.NotFound) || (e.StatusCode == System.Net.HttpStatusCode.BadRequest))
                {
                    // No followed sites - this is acceptable
                }
                else throw;
            }
            return result;
        }

        #endregion Drive File Helper Methods
    }
}
