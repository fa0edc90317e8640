using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Garrora.Data;
using Garrora.MSGraph.DBHelper;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        /// <summary>
        /// Whether to use categories for Garrora event markers in MS Graph
        /// </summary>
        internal const bool _UseGarroraEventMarkerCategory = true;
        
        #region Constants

        /// <summary>
        /// The maximum number of days the instance range lookup will look forward for a new occurrence, to generate a new instance ID
        /// </summary>
        private const double _instanceRangeLookupMaxDays = 7.0;

        /// <summary>
        /// The maximum number of excluded flags/categories that will be made in one query/command
        /// </summary>
        private const int FLAG_MAX_IN_ONE_QUERY = 40;

        #endregion

        #region Members

        private MSGraphAudit _audit;
        private IPublicClientApplication _clientApp;
        private IPublicClientApplication _clientAppShared;
        private MSGraphAuthProvider _authProvider;
        private List<Tuple<IAccount, bool>> _cachedAccounts;
        private Dictionary<Tuple<string, string>, MSGraphEventView> _eventViews
        {
            get;
            set;
        }
        private Queue<MSGraphClientQueuedEventUpload> _queuedUploadRequests
        {
            get;
            set;
        } = new Queue<MSGraphClientQueuedEventUpload>();
        public List<MailFolder> MailFolders
        {
            get;
            private set;
        } = new List<MailFolder>();

        /// <summary>
        /// Processing state for the current sync
        /// </summary>
        private MSGraphClientCurrentProcessing _currentProcessing = new MSGraphClientCurrentProcessing();

        #endregion

        #region Properties

        /// <summary>
        /// The graph client (http client with MS graph auth handling) that is used by all MS graph requests
        /// </summary>
        public GraphServiceClient Graph
        {
            get;
            private set;
        }

        /// <summary>
        /// The scopes provided when the client was created
        /// </summary>
        public string[] Scopes
        {
            get;
            private set;
        }

        /// <summary>
        /// The current account used for Graph
        /// </summary>
        public IAccount CurrentAccount
        {
            get;
            set;
        }

        public bool ForceLogin
        {
            get;
            set;
        }

        /// <summary>
        /// The user ID of the currently logged in user
        /// </summary>
        public int UserID
        {
            get;
            private set;
        }

        /// <summary>
        /// The session ID of the component (GUID string)
        /// </summary>
        public string SessionID
        {
            get;
            private set;
        }

        #endregion

        #region Constructor / Destructor

        public MSGraphClient(string[] scopes, int userID, TContext.TContextInfo context)
        {
            // Scopes must be non-null and non-empty, because every client and auth provider below
            // is built on this instance.
            if (scopes == null)
                throw new ArgumentNullException("scopes");

            if (scopes.Length == 0)
                throw new ArgumentException("scopes is empty");

            Scopes = scopes;
            UserID = userID;
            Context = context;
            // Each client instance gets a new session GUID, so two instances never share a session
            // ID.
            SessionID = Guid.NewGuid().ToString();

            // Set up clients
            _clientApp = PublicClientApplicationBuilder.Create(_clientID).WithAuthority($"{_instance}{_tenantID}", true).WithDefaultRedirectUri().Build();
            // A second client app with the same client ID and authority keeps shared mailbox
            // accounts in their own token cache, so they stay apart from accounts signed in per
            // user.
            _clientAppShared = PublicClientApplicationBuilder.Create(_clientID).WithAuthority($"{_instance}{_tenantID}", true).WithDefaultRedirectUri().Build();
            // The auth provider gets both client apps, so a request can be routed to the shared
            // one when its account is flagged as shared.
            _authProvider = new MSGraphAuthProvider(MSGraphAuthProvider.AuthType.Full, _clientApp, null, MSGraphClient.StandardScopes, _clientAppShared);
            Graph = new GraphServiceClient(_authProvider, httpProvider: null);
            // Event views are keyed by a pair of strings and start empty for each client.
            _eventViews = new Dictionary<Tuple<string, string>, MSGraphEventView>();

            // Create audit instance
            _audit = new MSGraphAudit();            
        }

        #endregion

        /// <summary>
        /// Sets the token cache delegates, used for serialized token cache
        /// </summary>
        public void SetTokenCacheDelegates(TokenCacheCallback beforeAccess, TokenCacheCallback afterAccess, TokenCacheCallback beforeAccessShared = null, TokenCacheCallback afterAccessShared = null)
        {
            // The user delegates are always set. The shared ones are set only when given, so
            // otherwise the shared client keeps its own cache behaviour.
            _clientApp.UserTokenCache.SetBeforeAccess(beforeAccess);
            _clientApp.UserTokenCache.SetAfterAccess(afterAccess);
            if (beforeAccessShared != null)
                _clientAppShared.UserTokenCache.SetBeforeAccess(beforeAccessShared);
            if (afterAccessShared != null)
                _clientAppShared.UserTokenCache.SetAfterAccess(afterAccessShared);
        }

        /// <summary>
        /// Loads the calendars to view and export for the current user and the shared user from the database
        /// </summary>
        public void LoadSettings(TDbConfig dbConfig)
        {
            // View calendars
            var allCalendars = MSGraphDBHelper.GetList<MSGraphTokenCalendarModel>(Context.DbConfig, Sql.Format(dbConfig, @"select * from [MSGraphTokenCalendar] where [UserID]={0} {!dad}", UserID));
            // Rows stored under MSGraphManager.SHARED_USER_ID hold the calendars of shared mailbox
            // accounts.
            var allCalendarsShared = MSGraphDBHelper.GetList<MSGraphTokenCalendarModel>(Context.DbConfig, Sql.Format(dbConfig, @"select * from [MSGraphTokenCalendar] where [UserID]={0} {!dad}", MSGraphManager.SHARED_USER_ID));
            // Only rows flagged View go into ViewCalendars, and only rows flagged Export go into
            // ExportCalendars. One row can appear in both lists.
            ViewCalendars = allCalendars.FindAll(o => o.View).ConvertAll(o => AccountAndCalendar.FromTMSGraphTokenCalendar(o));
            ExportCalendars = allCalendars.FindAll(o => o.Export).ConvertAll(o => AccountAndCalendar.FromTMSGraphTokenCalendar(o));
            // Shared calendars are appended after the user's own calendars, so in both lists the
            // user's own entries come first.
            ViewCalendars.AddRange(allCalendarsShared.FindAll(o => o.View).ConvertAll(o => AccountAndCalendar.FromTMSGraphTokenCalendar(o)));
            ExportCalendars.AddRange(allCalendarsShared.FindAll(o => o.Export).ConvertAll(o => AccountAndCalendar.FromTMSGraphTokenCalendar(o)));
        }

        #region Accounts

        /// <summary>
        /// Returns a bool of whether the account is shared.
        /// Will throw ArgumentException if the account does not exist in the accountCache list.
        /// </summary>
        public bool IsAccountShared(IAccount account)
        {
            if (_cachedAccounts == null)
                throw new InvalidOperationException("Account cache has not been set up.");

            // Accounts are matched by username only. The same username can appear once from each
            // client app.
            var matches = _cachedAccounts.FindAll(x => x.Item1.Username == account.Username);

            if (matches.Count == 0)
                throw new ArgumentException("Account not found");

            // If any cached entry with this username came from the shared client, the account
            // counts as shared, even when it is also present as non-shared.
            return (matches.FindAll(x => x.Item2).Count > 0);
        }

        /// <summary>
        /// Returns a list of all accounts, in non-shared (user specific auth) and shared (shared mailbox) states. 
        /// </summary>
        public async Task<List<IAccount>> GetAccounts()
        {
            // Get non-shared accounts
            var accounts = (await _clientApp.GetAccountsAsync()).Select(x => new Tuple<IAccount, bool>(x, false)).ToList();

            // Get shared accounts
            accounts.AddRange((await _clientAppShared.GetAccountsAsync()).Select(x => new Tuple<IAccount, bool>(x, true)).ToList());

            // Return, cache
            _cachedAccounts = accounts;
            // Every call replaces the whole cache, so accounts removed from either token cache
            // drop out here as well.
            return accounts.Select(x => x.Item1).ToList();
        }

        public async Task<List<IAccount>> GetAccountsFromSharedClient()
        {
            // Refreshes the cache first so the filter below sees the current accounts from both
            // client apps.
            await GetAccounts();
            return _cachedAccounts.FindAll(x => x.Item2).Select(x => x.Item1).ToList();
        }

        public async Task<List<IAccount>> GetAccountsNotFromSharedClient()
        {
            await GetAccounts();
            return _cachedAccounts.FindAll(x => !x.Item2).Select(x => x.Item1).ToList();
        }

        public async Task<List<string>> GetNonSharedAccountUsernames()
        {
            await GetAccounts();
            return _cachedAccounts.FindAll(x => !x.Item2).Select(x => x.Item1.Username).ToList();
        }

        public async Task<List<string>> GetAccountUsernames()
        {
            await GetAccounts();
            return _cachedAccounts.Select(x => x.Item1.Username).ToList();
        }

        public async Task<IAccount> GetAccountFromUsername(string username)
        {
            await GetAccounts();
            // First throws InvalidOperationException when no cached account has this username. If
            // the username is in both lists, the entry from the non-shared client is returned
            // because it is added first.
            return _cachedAccounts.First(x => x.Item1.Username == username).Item1;
        }

        public List<IAccount> GetAccountsCached()
        {
            // Starting with an empty list means that a later IsAccountShared call throws "Account
            // not found" instead of "not set up".
            if (_cachedAccounts == null)
                _cachedAccounts = new List<Tuple<IAccount, bool>>();
            return _cachedAccounts.Select(x => x.Item1).ToList();
        }

        public List<IAccount> GetSharedAccountsCached()
        {
            if (_cachedAccounts == null)
                _cachedAccounts = new List<Tuple<IAccount, bool>>();
            return _cachedAccounts.FindAll(o => o.Item2).Select(x => x.Item1).ToList();
        }

        public List<IAccount> GetNonSharedAccountsCached()
        {
            if (_cachedAccounts == null)
                _cachedAccounts = new List<Tuple<IAccount, bool>>();
            return _cachedAccounts.FindAll(o => !o.Item2).Select(x => x.Item1).ToList();
        }

        public async Task<List<LicenseDetails>> GetLicenseDetailsAsync(IAccount account)
        {
            List<LicenseDetails> licenseDetails = new List<LicenseDetails>();

            try
            {
                // Must have UserInfoScopes requested for authentications
                var firstPage = await Graph.Me.LicenseDetails.Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(UserInfoScopes).GetAsync().ConfigureAwait(false);

                // The first page is added before paging, so a single-page result needs no loop.
                licenseDetails.AddRange(firstPage.ToList());
                // Graph returns results a page at a time. Each next page must again carry the
                // account, the auth type and the scopes, because the page request does not inherit
                // them.
                while (firstPage.NextPageRequest != null)
                {
                    firstPage = await firstPage.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(UserInfoScopes).GetAsync().ConfigureAwait(false);
                    licenseDetails.AddRange(firstPage.ToList());
                }
            }
            catch (ServiceException e)
            {
                // A 404 is taken to mean there are no licence details. It returns whatever was
                // collected so far, which is empty if the first page failed. All other errors are
                // rethrown.
                if (e.StatusCode != HttpStatusCode.NotFound)
                    throw;
            }

            return licenseDetails;
        }

        public async Task<List<MailFolder>> GetMailFoldersViaDelta(IAccount account)
        {
            List<MailFolder> folders = new List<MailFolder>();
            // Hidden mail folders, such as shared ones, are included in the delta result.
            List<QueryOption> requestOptions = new List<QueryOption> { new QueryOption("includeHiddenFolders", "true") };
            try
            {
                // First get all top level folders
                var firstPage = await Graph.Me.MailFolders.Delta().Request(requestOptions).Expand("childFolders").WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync();

                // The first page is collected before the loop follows any NextPageRequest links.
                folders.AddRange(firstPage.ToList());
                while (firstPage.NextPageRequest != null)
                {
                    // Each page is requested again with the same account and MailScopes.
                    firstPage = await firstPage.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(MailScopes).GetAsync().ConfigureAwait(false);
                    folders.AddRange(firstPage.ToList());
                }
            }
            catch (Exception e)
            {
                // A silent auth failure, whether direct or wrapped, becomes a mail-specific
                // exception that carries the account's username. Otherwise, if an inner exception
                // has a message, that inner exception is thrown in place of the outer one.
                Exception exceptionToThrow = e;

                if (e is MSGraphSilentAuthException || e.InnerException is MSGraphSilentAuthException)
                    exceptionToThrow = new MSGraphSilentAuthDuringMailException(_mailSilentAuthExceptionText + account.Username, e);
                else if (!String.IsNullOrEmpty(e.InnerException?.Message))
                    exceptionToThrow = e.InnerException;                

                throw exceptionToThrow;
            }

            return folders;
        }

        #endregion

        #region Event Management

        /// <summary>
        /// Creates an extension expansion string for the provided extension ID parameter
        /// </summary>
        public static string ExtensionExpansionString(string extensionID)
        {
            // For example, "abc" gives "Extensions($filter = Id eq 'abc')". The ID is inserted as
            // it is, without escaping.
            return "Extensions($filter = Id eq '" + extensionID + "')";
        }

        /// <summary>
        /// Creates an extension expansion string for the provided extension IDs
        /// </summary>
        public static string ExtensionExpansionString(List<string> extensionIDs)
        {
            // The filters are joined with OR. For example, ["a", "b"] gives "Extensions($filter =
            // Id eq 'a' OR Id eq 'b')".
            string subExp = "";
            foreach (var extid in extensionIDs)
            {
                if (subExp != "")
                    subExp += " OR ";
                subExp += "Id eq '" + extid + "'";
            }
            return "Extensions($filter = " + subExp + ")";
        }

        /// <summary>
        /// Adds an Open Extension to the provided MS Graph Event object
        /// </summary>
        public static void AddExtension(string withName, Dictionary<string, object> withContents, Event toEvent)
        {    
            // This replaces the event's whole Extensions collection, so any extensions already set
            // on this Event object are dropped and only this one is sent.
            toEvent.Extensions = new EventExtensionsCollectionPage() { new OpenTypeExtension { ExtensionName = withName, AdditionalData = withContents } };
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The current client context (for the client that is wrapped by this MSGraphClient)
        /// </summary>
        public TContext.TContextInfo Context;

        /// <summary>
        /// The current available calendars to view, as a handler of which calendar in which account to search. 
        /// </summary>
        public List<AccountAndCalendar> ViewCalendars { get; set; }

        /// <summary>
        /// The current available calendars to stamp on, as a handler of which calendar in which account to search. 
        /// </summary>
        public List<AccountAndCalendar> ExportCalendars { get; set; }
        #endregion
    }
}
