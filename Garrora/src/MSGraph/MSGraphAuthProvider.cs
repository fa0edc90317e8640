/*
 * Attaches a bearer token to each outgoing Microsoft Graph request by getting an access token from
 * an MSAL public client application. Per-request middleware options in the request context can
 * override the provider's default account, client, auth type, forced login and scopes. Tokens are
 * first sought silently, and the flow falls back to an interactive prompt unless the auth type
 * forbids it. A per-account record of scopes that silent tokens came back without is kept across
 * requests and used to strip those scopes from later silent calls.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    public class MSGraphAuthProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Per-request override read from the request context under the key "Account"; it replaces
        /// the provider's account and can switch token acquisition to the shared client.
        /// </summary>
        public class AccountMiddlewareOption : IMiddlewareOption
        {
            public IAccount Account { get; set; }
            public bool UseSharedClient { get; set; }
            

            public AccountMiddlewareOption(IAccount account, bool useSharedClient = false)
            {
                Account = account;
                UseSharedClient = useSharedClient;
            }
        }

        /// <summary>
        /// Per-request override read under the key "AuthType"; it replaces the provider's default
        /// auth type for one request only.
        /// </summary>
        public class AuthTypeMiddlewareOption : IMiddlewareOption
        {
            public AuthType Type { get; set; }

            public AuthTypeMiddlewareOption(AuthType type)
            {
                Type = type;
            }
        }

        /// <summary>
        /// Per-request override read under the key "Scopes"; it replaces the provider's default
        /// scopes for one request only.
        /// </summary>
        public class ScopesMiddlewareOption : IMiddlewareOption
        {
            public string[] Scopes { get; set; }

            public ScopesMiddlewareOption(string[] scopes)
            {
                Scopes = scopes;
            }
        }

        /// <summary>
        /// Default client for token calls; the shared client below is used only when a request's
        /// account option sets UseSharedClient.
        /// </summary>
        private IPublicClientApplication _clientApp;
        private IPublicClientApplication _clientAppShared;

        public IAccount Account { get; set; }
        public AuthType Type { get; private set; }
        public bool ForceLogin { get; set; }
        public string[] Scopes { get; set; }

        /// <summary>
        /// Keyed by account Username; values are lowercased scope names that a silent token lacked.
        /// Entries are only ever added, so a scope stays stripped for that account for the life of
        /// this provider.
        /// </summary>
        private Dictionary<string, List<string>> _rejectedScopes = new Dictionary<string, List<string>>();

        /// <summary>
        /// Full lets a request run with no account, which leads straight to an interactive sign-in;
        /// SingleAccount requires an account but may still prompt; SingleAccountSilentOnly requires
        /// an account and throws instead of prompting.
        /// </summary>
        public enum AuthType
        {
            Full,
            SingleAccount,
            SingleAccountSilentOnly
        }

        /// <summary>
        /// The shared client defaults to null and is only reached through an account option with
        /// UseSharedClient set.
        /// </summary>
        public MSGraphAuthProvider(AuthType authType, IPublicClientApplication clientApplication, IAccount account, string[] scopes, IPublicClientApplication sharedClientApplication = null)
        {
            Type = authType;
            Account = account;
            _clientApp = clientApplication;
            _clientAppShared = sharedClientApplication;
            Scopes = scopes;
            ForceLogin = false;
        }

        public async Task AuthenticateRequestAsync(System.Net.Http.HttpRequestMessage requestMessage)
        {
            // Works on local copies so per-request overrides never change provider state; only
            // Account is written back, after an interactive sign-in.
            IPublicClientApplication clientAppFinal = _clientApp;
            IAccount accountFinal = Account;
            AuthType authTypeFinal = Type;
            bool forceLoginFinal = ForceLogin;
            string[] scopesFinal = Scopes;

            GraphRequestContext grc = requestMessage.GetRequestContext();

            if (grc.MiddlewareOptions.ContainsKey("Account"))
            {
                // Each entry under these keys must be the matching option type, otherwise the cast
                // throws.
                accountFinal = ((AccountMiddlewareOption)grc.MiddlewareOptions["Account"]).Account;
                if (((AccountMiddlewareOption)grc.MiddlewareOptions["Account"]).UseSharedClient)
                {
                    clientAppFinal = _clientAppShared;
                }
            }

            if (grc.MiddlewareOptions.ContainsKey("AuthType"))
            {
                authTypeFinal = ((AuthTypeMiddlewareOption)grc.MiddlewareOptions["AuthType"]).Type;
            }

            // Only the presence of the key matters; its value is never read.
            if (grc.MiddlewareOptions.ContainsKey("ForceLogin"))
            {
                forceLoginFinal = true;
            }

            if (grc.MiddlewareOptions.ContainsKey("Scopes"))
            {
                scopesFinal = ((ScopesMiddlewareOption)grc.MiddlewareOptions["Scopes"]).Scopes;
            }

            // Full is the only type that tolerates a null account.
            if (authTypeFinal != AuthType.Full &&
                accountFinal == null)
            {
                throw new InvalidOperationException($"Authentication type is for a single account, but account is not set.");
            }

            if (accountFinal != null)
            {
                // Drops scopes this account already lacked before, so the silent call asks only
                // for scopes it can get. Example: rejected list ["mail.send"] and scopes
                // ["User.Read","Mail.Send"] give ["User.Read"].
                scopesFinal = RemovePreviouslyRejectedScopes(accountFinal, scopesFinal);
            }

            AuthenticationResult authResult;
            try
            {
                if (forceLoginFinal == true || accountFinal == null)
                {
                    // Thrown on purpose so a forced login or a missing account goes down the same
                    // interactive path as a real silent failure.
                    throw new MsalUiRequiredException("Code", "UI Required");
                }

                authResult = await clientAppFinal
                    .AcquireTokenSilent(scopesFinal, accountFinal)
                    .ExecuteAsync();

                // Records any requested scope the silent token came back without, feeding the
                // stripping step on later requests.
                UpdateRejectedScopes(authResult, scopesFinal);
            }
            catch (MsalUiRequiredException ex)
            {
                // It's possible to receive "Interaction Required" without a MsalUiRequiredException
                // (Error code: interaction_required)
                // This can occur when the silent operation uses a different scope to what the token was issued for
                // We could request a token with all our scopes upfront, but this is a disaster due to all the 
                // UI popups we'd get for scopes we don't even need
                // This work-around stores the scopes that were denied for each account and removes them from
                // any future silent authentication requests, so the end users should only ever see one failed
                // silent auth per scope (which would need to be repeated on next startup)

                MSGraphAudit.Write(TConst.eAuditLevel.Warning, "MSGraphAuthProvider: MsalUiRequiredException", null, null, accountFinal);

                // With SingleAccountSilentOnly, the failure is wrapped and passed to the caller
                // instead of prompting.
                if (authTypeFinal == AuthType.SingleAccountSilentOnly)
                {
                    // This AuthType is so that we're not repeatedly prompted if a single auth fails
                    // It requires the caller to handle the exception and perform an interactive
                    // authentication at a suitable point in the flow
                    MSGraphAudit.Write(TConst.eAuditLevel.Error, "MSGraphAuthProvider: Error Acquiring Token (SingleAccountSilentOnly)", null, null, accountFinal);
                    Console.WriteLine($"Error Acquiring Token (SingleAccountSilentOnly):{System.Environment.NewLine}{ex}");
                    throw new MSGraphSilentAuthException("Error Aquiring Token (SingleAccountSilentOnly)", ex);
                }
                else
                {
                    try
                    {
                        // ForceLogin makes the user sign in again; otherwise the account picker is
                        // shown.
                        authResult = await clientAppFinal
                            .AcquireTokenInteractive(scopesFinal)
                            .WithAccount(accountFinal)
                            .WithPrompt(forceLoginFinal ? Prompt.ForceLogin : Prompt.SelectAccount)
                            .ExecuteAsync();

                        // Unless the request carried its own account, stores the account that
                        // actually signed in (a sign-in request carries a null account), so later
                        // requests without an account option go silent for that account instead of
                        // prompting again.
                        if (!grc.MiddlewareOptions.ContainsKey("Account") || accountFinal == null)
                        {
                            Account = authResult.Account;
                        }
                    }
                    catch (MsalException msalex)
                    {
                        // The wrapped exception leaves from a catch clause, so the general catch
                        // below does not log it a second time.
                        MSGraphAudit.Write(TConst.eAuditLevel.Error, "MSGraphAuthProvider: Error Acquiring Token (MsalException)", null, null, accountFinal);
                        Console.WriteLine($"Error Acquiring Token:{System.Environment.NewLine}{msalex}");
                        throw new MSGraphInteractiveAuthException("Error Acquiring Token (MsalException)", msalex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Handles any other failure from the try block, such as a silent call failing with
                // an exception other than MsalUiRequiredException; the bare throw keeps the
                // original stack trace.
                MSGraphAudit.Write(TConst.eAuditLevel.Error, "MSGraphAuthProvider: Error Acquiring Token Silently (Exception)", null, null, accountFinal);
                Console.WriteLine($"Error Acquiring Token Silently:{System.Environment.NewLine}{ex}");
                throw;
            }

            // Reached only after a token was acquired, because every failure path above throws.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
        }

        /// <summary>
        /// Joins scopes case-insensitively and compares the match count to the expected count; the
        /// join yields one row per matching pair, so duplicates in either array change the count.
        /// </summary>
        private bool AuthResultContainsScopes(AuthenticationResult result, string[] expectedScopes)
        {
            List<string> resultContainsScopes = result.Scopes.Join(expectedScopes, 
                                                            r => r.ToLower(), 
                                                            e => e.ToLower(), 
                                                            (r, e) => r).ToList<string>();
            return (resultContainsScopes.Count == expectedScopes.Length);
        }

        /// <summary>
        /// Returns the expected scopes in lowercase that are absent from the token, compared
        /// case-insensitively. Example: expected ["User.Read","Mail.Send"] with token scopes
        /// ["user.read"] gives ["mail.send"].
        /// </summary>
        private List<string> AuthResultGetMissingScopes(AuthenticationResult result, string[] expectedScopes)
        {
            List<string> resultScopesLower = result.Scopes.Select(x => x.ToLower()).ToList();
            List<string> expectedScopesLower = expectedScopes.Select(x => x.ToLower()).ToList();
            return expectedScopesLower.FindAll(x => !resultScopesLower.Contains(x));
        }

        /// <summary>
        /// Returns the input array unchanged when the account has no record; otherwise it returns a
        /// new array without the rejected entries.
        /// </summary>
        private string[] RemovePreviouslyRejectedScopes(IAccount account, string[] scopes)
        {
            if (account == null) return scopes;

            if (_rejectedScopes.ContainsKey(account.Username))
            {
                List<string> finalScopes = new List<string>();
                finalScopes.AddRange(scopes);

                // Stored entries are lowercase, so each requested scope is lowercased before the
                // lookup.
                finalScopes.RemoveAll(x => _rejectedScopes[account.Username].Contains(x.ToLower()));

                return finalScopes.ToArray();
            }

            return scopes;
        }

        private void UpdateRejectedScopes(AuthenticationResult result, string[] expectedScopes)
        {
            // With no account there is no Username to key the record by, so nothing is stored.
            if (result.Account == null) return;

            List<string> missingScopes = AuthResultGetMissingScopes(result, expectedScopes);

            if (missingScopes.Count > 0)
            {
                if (_rejectedScopes.ContainsKey(result.Account.Username))
                {
                    foreach (string scopeItem in missingScopes)
                    {
                        // Skips scopes already recorded so the list holds no duplicates and each
                        // new rejection is audited once.
                        if (!_rejectedScopes[result.Account.Username].Contains(scopeItem))
                        {
                            MSGraphAudit.Write(TConst.eAuditLevel.Warning, $"MSGraphAuthProvider: new rejected scope - {scopeItem}", null, null, result.Account);
                            _rejectedScopes[result.Account.Username].Add(scopeItem);
                        }
                    }
                }
                else
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Warning, "MSGraphAuthProvider: new rejected scope(s)", null, null, result.Account);
                    // The list from AuthResultGetMissingScopes is stored directly as the account's
                    // record, and later rejections are appended to it.
                    _rejectedScopes.Add(result.Account.Username, missingScopes);
                }
            }
        }
    }
}
