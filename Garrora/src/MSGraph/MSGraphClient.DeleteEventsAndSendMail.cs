/*
 * Deletes calendar events that the app exported to Microsoft Graph, and sends, lists, searches and
 * downloads mail for a chosen or current account. When they lock, the delete methods share the
 * _currentProcessing flags with export work. Each sets Clear under a lock only if neither Export
 * nor Clear is already set. In a finally block each then resets Clear, the audit state and the
 * queued upload requests. Graph requests built here name their account, silent-only auth and
 * scopes on every request, including each next-page request. SendMailAsync and the MIME, list and
 * search methods turn silent-auth failures into MSGraphSilentAuthDuringMailException naming the
 * account, and otherwise rethrow an inner exception that carries a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;

using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using System.IO;
using System.Diagnostics;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        //https://learn.microsoft.com/en-us/graph/api/user-list-events?view=graph-rest-1.0&tabs=http

        public async Task DeleteRecordedEvents(string calendarID, string accountName, List<Data.TMSGraphCalendarUpload> dbRecords, bool performLocking = true)
        {
            if (performLocking) //NB: if performing lots of deletions in a batch, we set this value once before calling DeleteRecordedEvents
            {
                // Checking both flags and setting Clear inside one lock means two callers cannot
                // both pass. If export or clear work is running, the method logs and returns
                // before the try, so the finally does not reset a flag this call never set.
                lock (_currentProcessing)
                {
                    if (_currentProcessing.Export || _currentProcessing.Clear)
                    {
                        _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, string.Format("MSGraphClient: abandoned deleting all Garrora events because other processes in progress (Export: {0}, Clear: {1})",
                            _currentProcessing.Export, _currentProcessing.Clear));
                        Console.WriteLine(string.Format("MSGraphClient: abandoned deleting all Garrora events because other processes in progress (Export: {0}, Clear: {1})",
                            _currentProcessing.Export, _currentProcessing.Clear));
                        return;
                    }
                    _currentProcessing.Clear = true;
                }
            }

            try
            {

                // The account is looked up by username once for all records; Find returns null
                // when no account matches.
                var accounts = await GetAccounts();
                IAccount msAccount = accounts.Find(x => x.Username == accountName);

                foreach (var record in dbRecords)
                {
                    // deleteRecord decides per record whether the stored row goes. It starts
                    // false, so any failure other than 404 keeps the row for a later run.
                    bool deleteRecord = false;
                    try
                    {
                         
                        _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: deleting recorded item " + record.UploadEventID);
                        Console.WriteLine("MSGraphClient: deleting recorded item " + record.UploadEventID + "...");

                        // The literal "default" selects the user's default calendar; any other
                        // value is used as a calendar ID.
                        await (calendarID == "default" ? Graph.Me.Calendar : Graph.Me.Calendars[calendarID]).Events[record.UploadEventID].Request()
                                .WithAccount(msAccount, IsAccountShared(msAccount))
                                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                                .WithScopes(CalendarScopes)
                                .DeleteAsync();

                        // Reached only when DeleteAsync finished without throwing.
                        deleteRecord = true; 
                    }
                    catch (ServiceException sex)
                    {
                        // Details go only to debug output. Apart from the 404 case the service
                        // error is not rethrown, so the loop moves on to the next record.
                        Debug.WriteLine("HTTP StatusCode: " + sex.StatusCode);
                        Debug.WriteLine("HTTP Error Code: " + sex.Error.Code);
                        Debug.WriteLine("HTTP Error Message: " + sex.Error.Message);

                        if (sex.StatusCode == HttpStatusCode.NotFound) //event not found : probably deleted outside of process, assume the db record is already gone
                            deleteRecord = true;
                    }    
                    catch ( Exception x)
                    {
                        Debug.WriteLine( "Unexpected error in DeleteRecordedEvents:");
                        Debug.WriteLine(x.Message);

                            //if there was a communication or internal graph error
                            //e.g. Microsoft.Identity.Client.MsalServiceException : AADSTS50078: Create session attempt failed due to exception
                            //then retry the delete next time round.
                    }
                    // The stored record is deleted only after the Graph call succeeded or reported
                    // 404, so a row is never dropped while its event still exists.
                    if (deleteRecord)
                        record.Delete();
                }

            }
            finally
            {
                // Runs on success and on any exception that escapes the loop, such as one from
                // GetAccounts. Clear is reset and the audit state cleared under the same lock used
                // for the check.
                if (performLocking)
                {
                    lock (_currentProcessing)
                    {
                        _currentProcessing.Clear = false;
                        _audit.ResetAll();
                    }
                    lock (_queuedUploadRequests) //This class is used stand-alone by the MS Graph utility, so don't assume
                                                 //queued requests are the same thing as processed requests
                        _queuedUploadRequests.Clear();
                }
            }
        }


        /// <summary>
        /// Finds every event in the calendar that carries the app's extension ID or marker
        /// category, depending on the legacy setting, and deletes each one. Unlike
        /// DeleteRecordedEvents the lock is always taken, and a failed delete throws out of the
        /// loop, leaving later events in place.
        /// </summary>
        public async Task DeleteGarroraExportedEvents(string calendarID, string accountName = null)
        {

            lock (_currentProcessing)
            {
                if (_currentProcessing.Export || _currentProcessing.Clear)
                {
                    _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, string.Format("MSGraphClient: abandoned deleting all Garrora events because other processes in progress (Export: {0}, Clear: {1})",
                        _currentProcessing.Export, _currentProcessing.Clear));
                    Console.WriteLine(string.Format("MSGraphClient: abandoned deleting all Garrora events because other processes in progress (Export: {0}, Clear: {1})",
                        _currentProcessing.Export, _currentProcessing.Clear));
                    return;
                }
                _currentProcessing.Clear = true;
            }
            try
            {

                IAccount account;
                // A null accountName means the current account; a name with no match leaves
                // account null.
                if (accountName == null)
                {
                    account = CurrentAccount;
                }
                else
                {
                    var accounts = await GetAccounts();
                    account = accounts.Find(x => x.Username == accountName);
                }

                // The audit is reset and bound to this client, account and calendar before any
                // write, so later messages carry those details; the finally block resets it again.
                _audit.ResetAll();
                _audit.Client = this;
                _audit.RelatedAccount = account;
                _audit.RelatedCalendarID = calendarID;
                _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Deleting Garrora events");

                List<Microsoft.Graph.Event> allEvents = new List<Microsoft.Graph.Event>();

                List<Microsoft.Graph.Event> eventsToDelete;

                ICalendarEventsCollectionPage calendarEventsCollectionPage;

                string filterString, expandString;
                // Three modes choose the server filter: extension only, extension or marker
                // category, or category only. In BackwardsCompatible mode, for example, an event
                // with only the marker category still matches. The extension is expanded only in
                // the modes that filter on it, so GetGarroraID can read it in the client check;
                // category-only mode sends an empty expand.
                if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.NoLegacySupport)
                {
                    filterString = "Extensions/any(f:f/id eq '" + _garroraEventExtension + "')";
                    expandString = ExtensionExpansionString(_garroraEventExtension);
                }
                else if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                {
                    filterString = "Extensions/any(f:f/id eq '" + _garroraEventExtension + "') or categories/any(a:a+eq+'" + _garroraEventMarkerCategory + "')";
                    expandString = ExtensionExpansionString(_garroraEventExtension);
                }
                else
                {
                    filterString = "categories/any(a:a+eq+'" + _garroraEventMarkerCategory + "')";
                    expandString = "";
                }

                // Only Id, Extensions and Categories are selected, which is all the client check
                // and the delete need.
                calendarEventsCollectionPage = await Graph.Me.Calendars[calendarID].Events.Request()
                        .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(CalendarScopes)
                        .Select(e => new
                        {
                            e.Id,
                            e.Extensions,
                            e.Categories
                        })
                        .Filter(filterString)
                        //We need to check for the legacy categories as well as the new extensions to make sure we catch all events the Garrora app created
	                    //we don't expect that Garrora will have created the category but not the extension, but better to cover all bases
                        .Expand(expandString).GetAsync().ConfigureAwait(false);
                allEvents.AddRange(calendarEventsCollectionPage.ToList());
                // NextPageRequest is null on the last page. Until then each page is fetched with
                // the same account, auth type and scopes as the first and appended to allEvents.
                while (calendarEventsCollectionPage.NextPageRequest != null)
                {
                    //Sometimes MS Graph returns more than the default (10), up to 450 so we have to support this loop
                    calendarEventsCollectionPage = await calendarEventsCollectionPage.NextPageRequest
                        .WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(CalendarScopes).GetAsync().ConfigureAwait(false);
                    allEvents.AddRange(calendarEventsCollectionPage.ToList());
                }

                // The server filter is checked again on the client with the same rule. Only events
                // that have a non-empty Garrora ID, or the marker category, as the mode allows,
                // are deleted.
                if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.NoLegacySupport)
                {
                    // A Garrora ID that is null or empty counts as absent, because null is mapped
                    // to an empty string before the comparison.
                    eventsToDelete = allEvents.FindAll(x => (EventExtension.GetGarroraID(x) ?? "") != "");
                }
                else if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                {
                    eventsToDelete = allEvents.FindAll(x => (((EventExtension.GetGarroraID(x) ?? "") != "") || (x.Categories != null && x.Categories.Contains(_garroraEventMarkerCategory))));
                }
                else
                {
                    // Categories can be null on an event, so it is checked before Contains.
                    eventsToDelete = allEvents.FindAll(x => (((x.Categories != null && x.Categories.Contains(_garroraEventMarkerCategory)))));
                }
                foreach (Microsoft.Graph.Event ev in eventsToDelete)
                {
                    _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: deleting item " + ev.Id);
                    Console.WriteLine("MSGraphClient: deleting item " + ev.Subject + "...");
				    // Events are deleted by ID through the user's event collection, not the
				    // calendar path used for the search. The first failing delete throws and ends
				    // the loop, and the finally still resets the flags.
				    await Graph.Me.Events[ev.Id].Request()
						.WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes)
						.WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) 
						.DeleteAsync();
                }

            }
            finally
            {
                lock (_currentProcessing)
                {
                    _currentProcessing.Clear = false;
                    _audit.ResetAll();
                }

                lock (_queuedUploadRequests) //This class is used stand-alone by the MS Graph utility, so don't assume
                                             //queued requests are the same thing as processed requests
                    _queuedUploadRequests.Clear();
            }
        }

        /// <summary>
        /// Loads all events of one calendar from the start of from's day to the end of to's day
        /// through MSGraphEventView and returns them to the caller.
        /// </summary>
        public async Task<List<Microsoft.Graph.Event>> GetDiagnosticDataForExportAsync(DateTime from, DateTime to, string calendarID, string accountName = null)
        {
            IAccount account; 
            if (accountName == null)
            {
                account = CurrentAccount;
            }
            else
            {
                var accounts = await GetAccounts();
                account = accounts.Find(x => x.Username == accountName);
            }

            List<Microsoft.Graph.Event> allEvents = new List<Microsoft.Graph.Event>();

            // The end bound is the last tick of to's day. For example, to = 5 March 14:00 gives 5
            // March plus one day minus one tick, which is 23:59:59.9999999. The Calendar object
            // carries only the ID.
            MSGraphEventView ev = new MSGraphEventView(this, from.Date, to.Date.AddDays(1).AddTicks(-1), account, new Calendar() { Id = calendarID }, true);
            ev.Initialize();
            // ApplyCacheWindow is set between Initialize and RefreshAsync, so it is in place when
            // the refresh runs.
            ev.ApplyCacheWindow = false;
			await ev.RefreshAsync();
            allEvents = ev.Events;

            // 20/03/2024 - now just returning all events and lefft it to caller program to filter out garrora events for export
            allEvents.FindAll(x => (EventExtension.GetGarroraID(x) ?? "") != "");

            return allEvents;
        }

        /// <summary>
        /// Builds an unsent HTML message addressed to every given recipient, with surrounding
        /// spaces trimmed from each address. Each file path becomes a file attachment through
        /// MSGraphHelper. A null filePathsToAttach gives an empty attachment page, while
        /// recipientEmails must not be null for the foreach.
        /// </summary>
        public Message PrepareMessage(string subject, string bodyHTML, string[] recipientEmails, string[] filePathsToAttach = null)
        {
            List<Recipient> todest = new List<Recipient>();
            MessageAttachmentsCollectionPage attachments = new MessageAttachmentsCollectionPage();

            if (filePathsToAttach != null)
            {
                foreach (string filePath in filePathsToAttach)
                {
                    attachments.Add(MSGraphHelper.GetFileAttachment(filePath));
                }
            }

            foreach (string recipientEmail in recipientEmails)
            {
                todest.Add(new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = recipientEmail.Trim()
                    }
                });
            }

            Message message = new Message
            {
                Subject = subject,
                Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = bodyHTML
                },
                ToRecipients = todest,
                Attachments = attachments
            };

            return message;
        }

        /// <summary>
        /// Sends a message from the given account or the current one. Small mail goes out in one
        /// sendMail call with all attachments inline. Mail whose total attachment bytes exceed the
        /// upload-session threshold is first saved as a draft, then its attachments are uploaded
        /// one by one, and then the draft is sent.
        /// </summary>
        public async Task SendMailAsync(Message message, List<MSGraphAttachment> attachments = null, IAccount account = null)
        {

            

            IAccount accountFinal = account ?? CurrentAccount;
            if (attachments == null)
            {
                attachments = new List<MSGraphAttachment>();
            }

            //Garrora can't provide the email from field we send emails from
            //it may be the main outlook account's email or a shared account's mail
            //most emails provide the "from" field, but if it can't be determined Garrora sets it as empty
            //Guarding against empty string though in case it is set in the future
            message.TrimParticipants();

            //work out if we are likely to have an attachment that breaches the individual attachment item size limit
            //and flag whether we should add it to our list
            //MS mail also has a limit on the total attachment size for one message
            //this is much larger
            //NB: it gets encoded and expanded, but this is deflated after transport
            //so assume a roughly 1:1 payload size per email
            long totalMailSize = 0;

            // Only file attachments add to the size, using the length of their ContentBytes; the
            // extra attachments add their Size. For example, 3 MB in the message and 2 MB in the
            // list give 5 MB, which is then compared with the threshold.
            if (message.Attachments != null)
                foreach (Microsoft.Graph.Attachment attachment in message.Attachments)
                {
                    if (attachment is FileAttachment)
                        totalMailSize += (attachment as Microsoft.Graph.FileAttachment).ContentBytes.Length;

                }
            totalMailSize += attachments.Sum(x => x.Size);
            try
            {
                if (totalMailSize > MSGraphHelper.MSGRAPH_ATTACHMENT_SIZE_THRESHOLD_FOR_UPLOAD_SESSION)
                {
                    //strip attachments off the draft for upload async
                    if (message.Attachments != null)
                    {
                        // Attachments are gathered first and removed after the loop, because
                        // removing items from a collection while a foreach walks it throws. Every
                        // attachment is removed from the message, but only file attachments are
                        // copied into the list for upload.
                        List<Microsoft.Graph.Attachment> todelete = new List<Attachment>();
                        foreach (Attachment a in message.Attachments)
                        {
                            if (a is Microsoft.Graph.FileAttachment)
                                attachments.Add(new MSGraphAttachment()
                                {
                                    AttachmentType = MSGraphAttachment.eMSGraphAttachmentType.BytesAttachment,
                                    ContentBytes = (a as Microsoft.Graph.FileAttachment).ContentBytes,
                                    Size = (a as Microsoft.Graph.FileAttachment).ContentBytes.Length,
                                    Name = (a as Microsoft.Graph.FileAttachment).Name
                                });
                            todelete.Add(a);
                        }

                        foreach (Attachment a in todelete)
                        {
                            message.Attachments.Remove(a);
                        }

                    }
                    // AddAsync saves the stripped message as a draft in the mailbox; its Id is the
                    // target for the uploads and the send.
                    Microsoft.Graph.Message draft = await Graph.Me.Messages.Request()
                        .WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).AddAsync(message).ConfigureAwait(false);
                    foreach (MSGraphAttachment attachment in attachments)
                    {
                        // Each attachment is routed by its own size: one above the threshold uses
                        // an upload session and a smaller one a single upload call, even though
                        // the threshold was first tested against the total.
                        if (attachment.Size > MSGraphHelper.MSGRAPH_ATTACHMENT_SIZE_THRESHOLD_FOR_UPLOAD_SESSION)
                        {
                            await UploadLargeAttachment(draft.Id, attachment, accountFinal);
                        }
                        else
                        {
                            await UploadAttachment(draft.Id, attachment, accountFinal);
                        }
                    }

                    // The draft is sent only after every upload has been awaited, so it goes out
                    // with all attachments in place.
                    await Graph.Me.Messages[draft.Id].Send()
                        .Request().WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).PostAsync().ConfigureAwait(false);
                }
                else //normally add the attachments when sending the draft
                {
                    if (attachments != null)
                    {
                        if (message.Attachments == null)
                            message.Attachments = new MessageAttachmentsCollectionPage();

                        foreach (MSGraphAttachment attachment in attachments)
                        {
                            // Each extra attachment is converted to a FileAttachment and added to
                            // the message, and the attachment page is created first when the
                            // message had none.
                            message.Attachments.Add(MSGraphHelper.ToFileAttachment(attachment));
                        }
                    }

                    await Graph.Me.SendMail(message).Request().WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).PostAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Exception e2= ex;
                // A silent-auth failure, whether thrown directly or held as the inner exception,
                // is rethrown as MSGraphSilentAuthDuringMailException. Its text ends with the
                // account's username, and the original is kept as the inner exception.
                if (ex is MSGraphSilentAuthException || ex.InnerException is MSGraphSilentAuthException)
                {
                    e2 = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + accountFinal.Username, ex);
                }
                else
                {
                    // Otherwise an inner exception with a non-empty message replaces the outer
                    // one; when there is none, the original exception is thrown.
                    if (!string.IsNullOrEmpty(ex.InnerException?.Message)) //for the garrora-specific upload errors
                        e2 = ex.InnerException;
                }
                throw e2;
            }

            // Metrics are logged only after a send that did not throw, since the catch always
            // rethrows.
            Metrics.Log("MSGraph send email", Metrics.eMetrics.CompanyMachineNameUserAndVersion);
        }

        /// <summary>
        /// Fetches one message by ID using the account's mail scopes. No select is applied, so the
        /// default set of message properties comes back.
        /// </summary>
        public async Task<Microsoft.Graph.Message> GetFullEmailByID(string messageID, IAccount account)
        {
            Microsoft.Graph.Message msg = await Graph.Me.Messages[messageID].Request().WithAccount(account, IsAccountShared(account))
				.WithScopes(MailScopes)
				.WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
				.GetAsync();
            return msg;
        }

        public async Task<Stream> GetEmailMIMEContentAsync(IAccount account, string messageID)
        {
            List<QueryOption> options = new List<QueryOption>
            {
                new QueryOption("$value", "")
            };
            // The message URL is reused as the base of a file-attachment builder, so its Content
            // request reads the message's raw $value content as a stream instead of a parsed
            // Message.
            FileAttachmentRequestBuilder fileAttachmentMessageContentRequestBuilder =
                new FileAttachmentRequestBuilder(Graph.Me.Messages[messageID].Request(options).RequestUrl, Graph);
            Stream mimeContentStream = null;
            try
            {
                mimeContentStream = await fileAttachmentMessageContentRequestBuilder.Content
                    .Request().WithAccount(account, IsAccountShared(account))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes)
                    .GetAsync();
            }
            catch (Exception ex)
            {
                // Same exception mapping as in SendMailAsync, naming the passed account.
                Exception e2 = ex;
                if (ex is MSGraphSilentAuthException || ex.InnerException is MSGraphSilentAuthException)
                {
                    e2 = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + account.Username, ex);
                }
                else
                {
                    if (!string.IsNullOrEmpty(ex.InnerException?.Message)) //for the garrora-specific upload errors
                        e2 = ex.InnerException;
                }
                throw e2;
            }
            return mimeContentStream;
        }

        public async Task<Stream> GetEmailMIMEContentByAccountNameAsync(string accountName, string messageID)
        {

            // Resolves the account from the username and delegates. The lookup runs outside the
            // MIME method's catch, so its errors are not remapped.
            IAccount account = await GetAccountFromUsername(accountName);
            return await GetEmailMIMEContentAsync(account, messageID);
		}

        /// <summary>
        /// Returns every message whose SentDateTime falls in the range, fetching all pages into one
        /// list.
        /// </summary>
        public async Task<List<Microsoft.Graph.Message>> GetAllEmailsAsync(DateTime from, DateTime to, IAccount account = null)
        {
            

            IAccount accountFinal = account ?? CurrentAccount;

            List<Microsoft.Graph.Message> messages = new List<Microsoft.Graph.Message>();
            try
            {
                // The filter uses ge on from and lt on to plus one day, each formatted with
                // _graphDateFormat. For example, a to of 3 March ends the range before 4 March, so
                // to's day is included.
                var page = await Graph.Me.Messages.Request()
                    .Filter("SentDateTime ge " + from.ToString(_graphDateFormat) + " and SentDateTime lt " + to.AddDays(1).ToString(_graphDateFormat))
                    .WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                messages.AddRange(page.ToList());
                while (page.NextPageRequest != null)
                {
                    page = await page.NextPageRequest.WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                    messages.AddRange(page.ToList());

                    // Progress is printed for each extra page; the first page is not reported
                    // here.
                    Console.WriteLine("Paging more messages - {0} items", page.Count);
                }
            }
            catch (Exception ex)
            {
                Exception e2 = ex;
                if (ex is MSGraphSilentAuthException || ex.InnerException is MSGraphSilentAuthException)
                {
                    e2 = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + accountFinal.Username, ex);
                }
                else
                {
                    if (!string.IsNullOrEmpty(ex.InnerException?.Message)) //for the garrora-specific upload errors
                        e2 = ex.InnerException;
                }
                throw e2;
            }


            return messages;
        }
        
        public async Task<List<Microsoft.Graph.Message>> SearchEmailsAsync(string searchString, IAccount account = null)
        {
            

            // A null or empty search term is rejected before any request is made.
            if (string.IsNullOrEmpty(searchString))
            {
                throw new ArgumentException("Cannot search emails as search string is null or empty");
            }

            IAccount accountFinal = account ?? CurrentAccount;

            List<QueryOption> options = new List<QueryOption>();
            // The term is wrapped in double quotes for $search. Backslashes are doubled before
            // quotes are escaped, so the backslash added for a quote is not doubled again. For
            // example, input a"b becomes "a\"b", and a\b becomes "a\\b"; if the steps ran the
            // other way, a"b would become a\\"b and end the quoted term early.
            options.Add(new QueryOption("$search", "\"" + searchString.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
            List<Microsoft.Graph.Message> messages = new List<Microsoft.Graph.Message>();
            try
            {
                var page = await Graph.Me.Messages.Request(options)
                    .WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                messages.AddRange(page.ToList());
                // Paging works as in GetAllEmailsAsync: each next page reuses the account, auth
                // type and scopes until NextPageRequest is null.
                while (page.NextPageRequest != null)
                {
                    page = await page.NextPageRequest.WithAccount(accountFinal, IsAccountShared(accountFinal)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();
                    messages.AddRange(page.ToList());

                    Console.WriteLine("Paging more messages - {0} items", page.Count);
                }
            }
            catch (Exception ex)
            {
                Exception e2 = ex;
                if (ex is MSGraphSilentAuthException || ex.InnerException is MSGraphSilentAuthException)
                {
                    e2 = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + accountFinal.Username, ex);
                }
                else
                {
                    if (!string.IsNullOrEmpty(ex.InnerException?.Message)) //for the garrora-specific upload errors
                        e2 = ex.InnerException;
                }
                throw e2;
            }

            return messages;
        }


    }
}
