/*
 * Handles sign-in and sign-out of Microsoft Graph accounts, per-account event views and event
 * upload for the client. Sign-in sends a throwaway /me request with a null account and full auth
 * type, so the auth provider performs the sign-in. It then reads the resulting account back from
 * _authProvider, refreshes the account list and logs the account's license SKUs. Sign-out removes
 * an account from the shared or non-shared client application and refreshes the account list.
 * Event views are stored in _eventViews under a key of username and calendar id. Upload converts
 * plain Graph events and hands them to another overload.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graph;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using System.Linq;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {

        #region "Authentication"

        public async Task<IAccount> SignIn(bool forceCredentials = false, MSGraphClientScopes scopeFlags = MSGraphClientScopes.Standard)
        {

            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, "MSGraphClient: Interactive sign-in", this);

            // ForceLogin is set on the client for the length of this sign-in and is set back to
            // false before the method returns.
            ForceLogin = forceCredentials;

            // The user profile returned here is not used; the call exists only so the auth
            // provider acquires a token for the resolved scopes.
            await Graph
                .Me
                .Request()
                .WithAccount(null)
                .WithScopes(ResolveScopes(scopeFlags))
                .WithAuthType(MSGraphAuthProvider.AuthType.Full)
                .GetAsync();

            // CurrentAccount is set here because the license lookup and every audit, metrics and
            // console line below use it.
            CurrentAccount = _authProvider.Account;

            await GetAccounts();


            // dump this users SKU to the audit file, so that support can see what account / users have what license if required
            List<LicenseDetails> skus = await GetLicenseDetailsAsync(CurrentAccount);

            // WriteMode is a static setting of MSGraphAudit, so it is saved, widened to All so
            // each SKU line is written whatever the current mode, and then restored.
            MSGraphAudit.MSGraphAuditWriteMode oldMode = MSGraphAudit.WriteMode;
            MSGraphAudit.WriteMode = MSGraphAudit.MSGraphAuditWriteMode.All;

            foreach (var sku in skus)
            {
                _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, "MSGraphClient: Sign In license SKU code: " + sku.SkuPartNumber, this, @account: CurrentAccount);
            }

            MSGraphAudit.WriteMode = oldMode;


			// An account with no licenses logs one "SKU (none)" entry; otherwise there is one
			// entry per SKU, so an account with two SKUs gets two metrics lines and two console
			// lines.
			if (skus.Count == 0)
			{
				Metrics.Log("SKU (none)", Metrics.eMetrics.Company);
				Console.WriteLine("MSGraph account " + CurrentAccount.Username + " SKU (none)");
			}
			else
			{
				foreach (var sku in skus)
				{
					Metrics.Log("SKU " + sku.SkuPartNumber, Metrics.eMetrics.Company);
					Console.WriteLine("MSGraph account " + CurrentAccount.Username + " SKU " + sku.SkuPartNumber);
				}
			}


			ForceLogin = false;
            
            return CurrentAccount;
        }

        /// <summary>
        /// Wraps SignIn for callers that need a plain Task and discard the account.
        /// </summary>
        public async Task SignInNoReturn(bool forceCredentials = false, MSGraphClientScopes scopeFlags = MSGraphClientScopes.Standard)
        {
            await SignIn(forceCredentials, scopeFlags);
        }

        /// <summary>
        /// Behaves like SignIn, except that it authenticates through the shared client and only
        /// writes the SKUs to the audit, with no metrics or console output.
        /// </summary>
        public async Task<IAccount> SignInShared(bool forceCredentials = false, MSGraphClientScopes scopeFlags = MSGraphClientScopes.Standard)
        {

            _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, "MSGraphClient: Interactive sign-in (shared)", this);

            ForceLogin = forceCredentials;

            await Graph
                .Me
                .Request()
                .WithAccount(null, useSharedClient: true)
                .WithScopes(ResolveScopes(scopeFlags))
                .WithAuthType(MSGraphAuthProvider.AuthType.Full)
                .GetAsync();

            CurrentAccount = _authProvider.Account;

            await GetAccounts();

            // dump this users SKU to the audit file, so that support can see what account / users have what license if required
            List<LicenseDetails> skus = await GetLicenseDetailsAsync(CurrentAccount);

            MSGraphAudit.MSGraphAuditWriteMode oldMode = MSGraphAudit.WriteMode;
            MSGraphAudit.WriteMode = MSGraphAudit.MSGraphAuditWriteMode.All;

            foreach (var sku in skus)
            {
                _audit.WriteWithTempDetails(TConst.eAuditLevel.Information, "MSGraphClient: Sign In license SKU code: " + sku.SkuPartNumber, this, @account: CurrentAccount);
            }

            MSGraphAudit.WriteMode = oldMode;


            ForceLogin = false;

            return CurrentAccount;

        }

        public async Task SignInSharedNoReturn(bool forceCredentials = false, MSGraphClientScopes scopeFlags = MSGraphClientScopes.Standard)
        {
            await SignInShared(forceCredentials, scopeFlags);
        }

        /// <summary>
        /// Falls back to CurrentAccount when no account is passed and returns false if neither is
        /// available. IsAccountShared chooses which client application the account is removed from.
        /// </summary>
        public async Task<bool> SignOut(IAccount account = null)
        {

            IAccount currentUser = account ?? CurrentAccount;

            if (currentUser != null)
            {
                await (IsAccountShared(currentUser) ? _clientAppShared : _clientApp).RemoveAsync(currentUser);

                await GetAccounts();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Always removes from the shared client application, whichever client the account was
        /// signed in with.
        /// </summary>
        public async Task<bool> SignOutShared(IAccount account = null)
        {

            IAccount currentUser = account ?? CurrentAccount;

            if (currentUser != null)
            {
                await _clientAppShared.RemoveAsync(currentUser);

                await GetAccounts();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// skipAccountCacheUpdate lets a caller remove an account without refreshing the account
        /// list, leaving that refresh to a later GetAccounts call.
        /// </summary>
        public async Task<bool> SignOutNonShared(IAccount account = null, bool skipAccountCacheUpdate = false)
        {

            IAccount currentUser = account ?? CurrentAccount;

            if (currentUser != null)
            {
                await _clientApp.RemoveAsync(currentUser);

                if (!skipAccountCacheUpdate)
                {
                    await GetAccounts();
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion


        #region "Events"

        /// <summary>
        /// Initializes all needed objects to load and provide access to
        /// a graph events for specific user. Data will /load when <see cref="MSGraphEventView.LoadEventsAsync">LoadEventsAsync</see> method will invoke
        /// </summary>
        /// <param name="startDate">Start date of the period to load an events for</param>
        /// <param name="endDate">End date of the period to load an events for</param>
        /// <param name="account">Users account to get events for</param>
        /// <param name="calendar">The optional calendar instance to load events from</param>
        /// <returns>GARRORA internally tracked event view</returns>
        public MSGraphEventView AddEventView(DateTime startDate, DateTime endDate, IAccount account, Calendar calendar = null, bool useDelta = true)
        {
            // Equal start and end dates are accepted; only a reversed range is rejected.
            if(endDate < startDate)
            {
                throw new ArgumentException("endDate before startDate");
            }

            if(account == null)
            {
                throw new ArgumentNullException("account");
            }

            // The view is initialized before it is registered, so GetEventView only returns views
            // that have already run Initialize. A null calendar gives a key with a null id, which
            // is a separate entry from any named calendar of the same account.
            MSGraphEventView view = new MSGraphEventView(this, startDate, endDate, account, calendar, useDelta);            
            view.Initialize();
            _eventViews.Add(Tuple.Create(account.Username, calendar?.Id), view);

            return view;
        }

        public MSGraphEventView GetEventView(IAccount account, Calendar calendar = null)
        {
            // Tuple compares by value, so a newly created key finds the view stored by
            // AddEventView for the same username and calendar id.
            if (_eventViews.ContainsKey(Tuple.Create(account.Username, calendar?.Id)))
            {
                return _eventViews[Tuple.Create(account.Username, calendar?.Id)];
            }
            else
            {
                return null;
            }
        }

        private void MergeQueuedRequestsIfPossible()
        {
        }

        #endregion

        #region "Upload Events"

        /// <summary>
        /// Wraps each event in an MSGraphEventUpload in the original order and passes the list to
        /// the upload overload; an empty list is passed on unchanged.
        /// </summary>
        public async Task<Server.MSGraphExportResult> UploadEventsAsync(Data.TUser user, List<Microsoft.Graph.Event> singleEvents, string calendarID, IAccount account)
        {
            List<MSGraphEventUpload> eventsList = new List<MSGraphEventUpload>();

            foreach (var singleEvent in singleEvents)
            {
                eventsList.Add(new MSGraphEventUpload(singleEvent));
            }

            return await UploadEventsAsync(user, eventsList, calendarID, account);
        }

        #endregion

    }
}
