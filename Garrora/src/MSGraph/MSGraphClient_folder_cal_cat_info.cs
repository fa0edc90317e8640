using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        /// <summary>
        /// Gets a nested list of MS mail folders for a specified account
        /// </summary>
        /// <param name="account">The identified account</param>
        /// <param name="parentFolder">An optional parent folder, for recursive calls</param>
        /// <returns>A nested list of mail folders</returns>
        public async Task<List<MailFolder>> GetMailFolders(IAccount account, MailFolder parentFolder = null, bool recursive = true)
        {
            // The flat list to be generated, making possible a tree style structure via the Folder.TopParentFolderID() method
            List<MailFolder> outputFolders = new List<MailFolder>();

            // The root folders for curreny request
            List<MailFolder> topFolders = new List<MailFolder>();

            // The child folders for current request
            List<MailFolder> subFolders = new List<MailFolder>();

            // This option goes only on the first request. Later pages follow the NextPageRequest
            // link the service returns, and that link is expected to carry the query already.
            List<QueryOption> options = new List<QueryOption>
            {
                // Shared folders appear to be hidden, so this was the cause of not getting the folders
                new QueryOption("includeHiddenFolders", "true")
            };

            try
            {
                //Get the root folders
                if (parentFolder == null)
                {
                    // With no parent, this starts from the mailbox's top-level folders.
                    // Expand("childFolders") fills each folder's ChildFolders in the same
                    // response, so one level of children comes back without extra requests.
                    IUserMailFoldersCollectionPage folders = await Graph.Me.MailFolders.Request(options).Expand("childFolders")
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(MailScopes).GetAsync();

                    topFolders.AddRange(folders.ToList());

                    // The service returns folders a page at a time. Keep following NextPageRequest
                    // until it is null, or later folders are silently dropped.
                    while (folders.NextPageRequest != null)
                    {
                        // Every page request repeats the account, auth type and scopes. Without
                        // them, a later page could be fetched under a different account or prompt
                        // for sign-in. After ConfigureAwait(false) the rest of the method may run
                        // on a thread-pool thread.
                        folders = await folders.NextPageRequest
                            .WithAccount(account, IsAccountShared(account))
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                            .WithScopes(MailScopes).GetAsync().ConfigureAwait(false);
                        topFolders.AddRange(folders.ToList());
                    }
                }
                else
                {
                    // With a parent, the same query runs against that folder's children. The
                    // results go into topFolders so the code below treats them like a top level.
                    IMailFolderChildFoldersCollectionPage subfolders = await Graph.Me.MailFolders[parentFolder.Id].ChildFolders.Request(options).Expand("childFolders")
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(MailScopes).GetAsync();

                    topFolders.AddRange(subfolders.ToList());

                    while (subfolders.NextPageRequest != null)
                    {
                        subfolders = await subfolders.NextPageRequest
                            .WithAccount(account, IsAccountShared(account))
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                            .WithScopes(MailScopes).GetAsync().ConfigureAwait(false);
                        topFolders.AddRange(subfolders.ToList());
                    }
                }

                // Grab the child folders for adding to the flat-list
                foreach (MailFolder topFolder in topFolders)
                {
                    // ChildFolders here comes from the expanded response, not from a separate
                    // request. It holds the grandchildren of the requested level, so one call
                    // yields two levels of the tree.
                    subFolders.AddRange(topFolder.ChildFolders.ToList());
                }

                // Prime the output
                outputFolders.AddRange(topFolders);
                // Order is the requested level first, then their children, then deeper results
                // appended by recursion. The output is flat, and nesting is rebuilt from parent
                // IDs, not from position.
                outputFolders.AddRange(subFolders);

                // With recursive false, the result stops at two levels: the requested folders plus
                // their expanded children.
                if (recursive)
                {
                    // Then recurse through each of the subfolders, making a big flat list of the results
                    foreach (MailFolder folder in subFolders)
                    {
                        // A null ChildFolderCount means the count is unknown, and such a folder is
                        // not descended into. Only a positive count triggers another request.
                        if (folder.ChildFolderCount != null)
                        {
                            if (folder.ChildFolderCount > 0)
                            {
                                // This passes the child as the new parent, and recursive keeps its
                                // default of true. Each call covers two levels, so a folder three
                                // deep is found by the call made for its parent.
                                outputFolders.AddRange(await GetMailFolders(account, folder));
                            }
                        }
                    }
                }
                _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {outputFolders.Count} mail folders", this, account: account);
            }
            catch (Exception ex)
            {
                var exceptionToThrow = ex;
                // Silent-auth failures are recognised whether thrown directly or wrapped one level
                // down. They are rethrown as a mail-specific type whose message ends with the
                // account's username, so callers can tell which mailbox needs sign-in.
                if (ex is MSGraphSilentAuthException || ex.InnerException is MSGraphSilentAuthException)
                {
                    exceptionToThrow = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + account.Username, ex);
                }
                else if (!string.IsNullOrEmpty(ex.InnerException?.Message))
                {
                    // Other failures with a non-empty inner message are surfaced as that inner
                    // exception, which usually holds the service's own error text.
                    exceptionToThrow = ex.InnerException;
                }
                throw exceptionToThrow;
            }
            return outputFolders;
        }

        /// <summary>
        /// A null account name means CurrentAccount. Otherwise the name is looked up, and a failed
        /// lookup ends in the same InvalidOperationException below.
        /// </summary>
        public async Task PopulateMailFolders(string account = null)
        {
            IAccount runAccount;
            if (account == null)
            {
                runAccount = this.CurrentAccount;
            }
            else
            {
                runAccount = await GetAccountFromUsername(account);
            }

            if (runAccount == null)
            {
                throw new InvalidOperationException("Cannot get mail folders as CurrentAccount is not set.");
            }

            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting mail folders", this, account: CurrentAccount);

            // The retrieval method comes from settings. It changes both how many requests are made
            // and how deep the result goes.
            switch (Settings.MSGraph.MailFolderRetrievalMethod)
            {
                case Garrora.Settings.MSGraph.eMailFolderRetrievalMethod.TopAndSubFoldersOnly:
                    // Two levels only: top folders and their direct children.
                    this.MailFolders = await GetMailFolders(runAccount, null, recursive: false);
                    break;
                case Garrora.Settings.MSGraph.eMailFolderRetrievalMethod.AllFoldersViaRecursion:
                    this.MailFolders = await GetMailFolders(runAccount, null, recursive: true);
                    break;
                case Garrora.Settings.MSGraph.eMailFolderRetrievalMethod.AllFoldersViaDelta:
                // Delta is also the fallback for any setting value not listed above.
                default:
                    this.MailFolders = await GetMailFoldersViaDelta(runAccount);
                    break;
            }
        }

        /// <summary>
        /// Gets a list of MS Calendars for the current account
        /// </summary>
        /// <returns>A list of calendars</returns>
        public async Task<List<Calendar>> GetCalendars()
        {
            // This overload uses CurrentAccount. Unlike the overload taking an account, it lets
            // request failures propagate instead of returning an empty list.
            if (this.CurrentAccount == null)
            {
                throw new InvalidOperationException("Cannot get calendars as CurrentAccount is not set.");
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting calendars", this, account:CurrentAccount);

            List<Calendar> calendars = new List<Calendar>();

            var calendarsPage = await Graph.Me.Calendars.Request()
                .WithAccount(CurrentAccount, IsAccountShared(CurrentAccount))
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                .WithScopes(CalendarScopes).GetAsync();

            calendars.AddRange(calendarsPage.ToList());

            while (calendarsPage.NextPageRequest != null)
            {
                calendarsPage = await calendarsPage.NextPageRequest
                    .WithAccount(CurrentAccount, IsAccountShared(CurrentAccount))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                    .WithScopes(CalendarScopes)
                    .GetAsync().ConfigureAwait(false);

                calendars.AddRange(calendarsPage.ToList());
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {calendars.Count} calendars", this, account: CurrentAccount);

            // The raw list is filtered by probing each calendar, so this makes one extra request
            // per calendar.
            return await GetAccessibleCalendars(calendars, CurrentAccount);
        }

        /// <summary>
        /// Gets a list of MS Calendars for a specified account
        /// </summary>
        /// <returns>A list of calendars</returns>
        public async Task<List<Calendar>> GetCalendars(IAccount account)
        {
            // Any failure while listing is swallowed and gives an empty list. The count logged
            // below is then zero, and the access check makes no requests.
            if (account == null)
            {
                throw new InvalidOperationException("Cannot get calendars as account is not set.");
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting calendars", this, account: account);

            List<Calendar> calendars = new List<Calendar>();

            try
            {
                var calendarsPage = await Graph.Me.Calendars.Request()
                    .WithAccount(account, IsAccountShared(account))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                    .WithScopes(CalendarScopes).GetAsync();

                calendars.AddRange(calendarsPage.ToList());

                while (calendarsPage.NextPageRequest != null)
                {
                    calendarsPage = await calendarsPage.NextPageRequest
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(CalendarScopes)
                        .GetAsync().ConfigureAwait(false);

                    calendars.AddRange(calendarsPage.ToList());
                }
            }
            catch (Exception)
            {
                // If the user is not authorised to use calendars or otherwise able to send/save appointments,
                    // do not continue to retrieve calendars (they will 403)
                calendars = new List<Calendar>();
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {calendars.Count} calendars", this, account: account);

            // Errors from the access check are outside the try above, so they still reach the
            // caller.
            return await GetAccessibleCalendars(calendars, account);
        }

        /// <summary>
        /// Gets a list of MS Calendars for a specified account, which only contains the calendars that 
        /// the user has access to. This is a subset of the calendars available to the account
        /// </summary>
        /// <returns>A list of calendars</returns>
        public async Task<List<Calendar>> GetAccessibleCalendars(List<Calendar> calendars, IAccount account)
        {
            List<Calendar> accessed = new List<Calendar>();

            // Calendars are checked one at a time, in the order listed. The output keeps that
            // order minus the ones skipped.
            foreach(Calendar cal in calendars)
            {
                try
                {
                    // Attempt to actually access the calendar - user may not have permission to view specific calendars, 
                    //  or may have been switched to a different licence after granting delegate access. 
                    //  This check is a work-around to prevent 403 errors (difference here explained: https://stackoverflow.com/questions/20853810/403-vs-404-error)
                    await Graph.Me.Calendars[cal.Id].CalendarPermissions.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(CalendarScopes).GetAsync();

                    accessed.Add(cal);
                }
                catch (ServiceException svcex)
                {
                    // Only ErrorItemNotFound drops a single calendar. Any other service error is
                    // rethrown and aborts the whole list, including calendars already checked.
                    if (svcex.Error.Code == "ErrorItemNotFound")
                    {
                        Console.WriteLine("MSGraphClient: calendar '" + cal.Name + "' omitted as inaccessible");
                        _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, $"MSGraphClient: calendar '" + cal.Name + "' omitted as inaccessible");
                        continue;       // A 403 forbiden error here may be because the user doesn't have access to the calendar
                                        // or possibly because they recently changed licence type (e.g 1 to 3 or consultancy)
                    } 
                    else
                    {
                        throw;
                    }
                }

            }

            return accessed;
        }

        
        /// <summary>
        /// Any failure returns an empty list rather than throwing. Callers cannot tell "no groups"
        /// from "no access".
        /// </summary>
        public async Task<List<CalendarGroup>> GetCalendarGroups(IAccount account)
        {
            if (account == null)
            {
                throw new InvalidOperationException("Cannot get calendar groups as account is not set.");
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting calendar groups", this, account: account);

            List<CalendarGroup> calendarGroups = new List<CalendarGroup>();

            try
            {
                var calendarGroupsPage = await Graph.Me.CalendarGroups.Request()
                    .WithAccount(account, IsAccountShared(account))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                    .WithScopes(CalendarScopes).GetAsync();

                calendarGroups.AddRange(calendarGroupsPage.ToList());

                while (calendarGroupsPage.NextPageRequest != null)
                {
                    calendarGroupsPage = await calendarGroupsPage.NextPageRequest
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(CalendarScopes)
                        .GetAsync().ConfigureAwait(false);

                    calendarGroups.AddRange(calendarGroupsPage.ToList());
                }
            }
            catch (Exception)
            {
                // If the user is not authorised to use calendars or otherwise able to send/save appointments,
                // do not continue to retrieve calendars (they will 403)
                calendarGroups  = new List<CalendarGroup>();
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {calendarGroups.Count} calendar groups", this, account: account);

            return calendarGroups;
        }

        /// <summary>
        ///  Gets a list of MS Calendars for the specified account, with their calendar group names
        /// </summary>
        public async Task<List<(string, Calendar)>> GetCalendarsWithGroupNames(IAccount account)
        {
            if (account == null)
            {
                throw new InvalidOperationException("Cannot get calendars as account is not set.");
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting calendars", this, account: account);

            List<(string, Calendar)> calendars = new List<(string,Calendar)>();

            try
            {
                // GetCalendarGroups never throws on request errors, so on failure this loop simply
                // runs zero times.
                foreach (CalendarGroup group in await this.GetCalendarGroups(account))
                {
                    var calendarsPage = await Graph.Me.CalendarGroups[group.Id].Calendars.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                        .WithScopes(CalendarScopes).GetAsync();

                    // Each calendar is paired with the name of the group it was listed under. A
                    // list of two groups with three calendars each gives six pairs.
                    calendars.AddRange(calendarsPage.Select(x => (group.Name, x)).ToList());

                    while (calendarsPage.NextPageRequest != null)
                    {
                        calendarsPage = await calendarsPage.NextPageRequest
                            .WithAccount(account, IsAccountShared(account))
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                            .WithScopes(CalendarScopes)
                            .GetAsync().ConfigureAwait(false);

                        calendars.AddRange(calendarsPage.Select(x => (group.Name, x)).ToList());
                    }
                }
            }
            catch (Exception)
            {
                // If the user is not authorised to use calendars or otherwise able to send/save appointments,
                // do not continue to retrieve calendars (they will 403)
                calendars = new List<(string, Calendar)>();
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {calendars.Count} calendars", this, account: account);

            return calendars;
        }

        /// <summary>
        /// Gets a list of account names and associated calendar names that are available, 
        /// without saving changes to the current client state
        /// </summary>
        /// <returns></returns>
        public async Task<List<AccountAndCalendar>> GetAvailableAccountAndCalendarCombinations()
        {
            List<AccountAndCalendar> aac = new List<AccountAndCalendar>();
            // Every known account is queried in turn. The client's CurrentAccount is not read or
            // changed.
            var accounts = await GetAccounts();
            foreach (IAccount account in accounts)
            {
                try
                {
                    // GetCalendars already turns listing failures into an empty list. Exceptions
                    // reaching the catch below come mainly from the per-calendar access check.
                    var calendars = await GetCalendars(account);
                    foreach (Calendar cal in calendars)
                    {
                        aac.Add(new AccountAndCalendar
                        {
                            Account = account.Username,
                            Calendar = cal.Name,
                            CalendarID = cal.Id,
                            CalendarIsReadOnly = !(cal.CanEdit ?? true)
                        });
                    }
                }
                catch(Exception ex)
                {
                    // A failing account contributes no rows, and the loop goes on with the next
                    // account.
                    Console.WriteLine("GetAvailableAccountAndCalendarCombinations error: " + ex.Message);
                    // No rows added, however this may mean the user is not licensed or otherwise without calendar access
                }
            }
            return aac;
        }



        /// <summary>
        /// Gets the master category list for a specified Microsoft Account
        /// </summary>
        /// <returns></returns>
        public async Task<List<OutlookCategory>> GetAvailableCategories(IAccount account)
        {
            List<OutlookCategory> cats = new List<OutlookCategory>();

            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting categories", this, account: account);

            // Categories are read with the calendar scopes, not the mail scopes.
            var categoryPage = await Graph.Me.Outlook.MasterCategories.Request()
                .WithAccount(account, IsAccountShared(account))
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                .WithScopes(CalendarScopes).GetAsync().ConfigureAwait(false);

            cats.AddRange(categoryPage.ToList());

            while (categoryPage.NextPageRequest != null)
            {
                categoryPage = await categoryPage.NextPageRequest
                    .WithAccount(account, IsAccountShared(account))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                    .WithScopes(CalendarScopes)
                    .GetAsync().ConfigureAwait(false);

                cats.AddRange(categoryPage.ToList());
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Retrieved {cats.Count} categories", this, account: account);

            return cats;
        }

        /// <summary>
        /// Gets the master category list for a specified Microsoft Account
        /// </summary>
        /// <returns>A list of category names</returns>
        public async Task<List<string>> GetAvailableCategoryNames(string accountName)
        {
            List<OutlookCategory> cats = new List<OutlookCategory>();

            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: Getting category names", this);

            var matches = this.GetAccountsCached().FindAll(x => x.Username == accountName);

            // No request is made unless exactly one cached account has this username. Zero matches
            // or duplicates both give an empty list.
            if (matches.Count != 1)
            {
                return new List<string>();
            }

            var categoryPage = await Graph.Me.Outlook.MasterCategories.Request()
                .WithAccount(matches.First(), IsAccountShared(matches.First()))
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                .WithScopes(CalendarScopes).GetAsync().ConfigureAwait(false);

            cats.AddRange(categoryPage.ToList());

            while (categoryPage.NextPageRequest != null)
            {
                categoryPage = await categoryPage.NextPageRequest
                    .WithAccount(matches.First(), IsAccountShared(matches.First()))
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly) // Using SingleAccountSilentOnly here so that WithAccount isn't ignored. Permissions required are configured in Azure Active Directory.
                    .WithScopes(CalendarScopes)
                    .GetAsync().ConfigureAwait(false);

                cats.AddRange(categoryPage.ToList());
            }
            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, $"MSGraphClient: retrieved {cats.Count} category names", this);

            // Only display names are returned. Colours and IDs are dropped, and duplicate names,
            // if any, are kept.
            return cats.Select(x => x.DisplayName).ToList();
        }

        /// <summary>
        /// Combines one or more mail scopes to match the user enabled scope flags for MSAvailableScopes
        /// </summary>
        /// <param name="scopeFlags"></param>
        /// <returns></returns>
        private string[] ResolveScopes(MSGraphClientScopes scopeFlags)
        {
            List<string> scopes = new List<string>();

            // With no flags set, the standard scopes are used so the request still asks for
            // something. This applies only to the value zero.
            if (scopeFlags == 0)      // Make sure a save calls gets *something*
            {
                scopes.AddRange(StandardScopes.ToList());
            }
            else
            {        // One or more active
                // Each flag is tested on its own, and the matching lists are concatenated in the
                // order calendar, mail, file. For Calendar plus Mail, the result is the calendar
                // scopes followed by the mail scopes, with repeats between lists not removed.
                if ((scopeFlags & MSGraphClientScopes.Calendar) == MSGraphClientScopes.Calendar)
                {
                    scopes.AddRange(CalendarScopes.ToList());
                }
                if ((scopeFlags & MSGraphClientScopes.Mail) == MSGraphClientScopes.Mail)
                {
                    scopes.AddRange(MailScopes.ToList());
                }
                if ((scopeFlags & MSGraphClientScopes.File) == MSGraphClientScopes.File)
                {
                    scopes.AddRange(FileScopes.ToList());
                }
            }

            return scopes.ToArray();
        }
    }
}
