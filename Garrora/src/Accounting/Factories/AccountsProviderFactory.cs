/*
 * Builds the accounts provider object for whichever provider the accounts settings select. A
 * single static method reads the shared settings on each call to make the choice. The application
 * type does not affect which provider is chosen: it only decides whether a company selector
 * delegate is required. That delegate is passed on only to the SageL50 provider.
 */
using Garrora.Accounting.Interfaces;
using Core.Exceptions;
using System;

namespace Garrora.Accounting.Factories
{
    public class AccountsProviderFactory
    {
        public enum eApplicationType { Visual, NonVisual };

        public static IAccountsProvider Create(AccountsProviderFactory.eApplicationType appType, Providers.Sage50.SageAccountsProvider.CompanySelectDelegate companySelectorDelegate)
        {
            // The check runs before the provider is chosen, so a Visual caller must pass a
            // delegate even when the configured provider never uses it, while a NonVisual caller
            // may pass null.
            if (appType == eApplicationType.Visual && companySelectorDelegate == null)
            {
                throw new GarroraDeveloperException("You MUST supply company selector delegate !");
            }
            
            if (Garrora.Settings.Accounts.Provider == AccountsProvider.SageL50)
            {
                return new Providers.Sage50.SageAccountsProvider(companySelectorDelegate);
            }
            else if (Garrora.Settings.Accounts.Provider == AccountsProvider.QuickBooks)
            {
                return new Providers.QuickBooks.QBAccountsProvider();
            }
            else if (Garrora.Settings.Accounts.Provider == AccountsProvider.Sage200)
            {
                return new Providers.Sage200.Sage200Provider(Garrora.Settings.Accounts.Sage200.Company, Garrora.Settings.Accounts.Sage200.Username, Garrora.Settings.Accounts.Sage200.Password);
            }
            else if (Garrora.Settings.Accounts.Provider == AccountsProvider.Xero)
            {
                // Under the Xero setting, the UsingOAuth2 flag picks between two separate provider
                // classes that share the IAccountsProvider result type.
                if (Garrora.Settings.Accounts.Xero.UsingOAuth2)
                {
                    return new Providers.Xero2.Xero2AccountsProvider();
                }
                else
                {
                    return new Providers.Xero.XeroAccountsProvider();
                }               
            }
            else if (Garrora.Settings.Accounts.Provider == AccountsProvider.QBO)
            {
                return new Providers.QuickBooksOnline.QBOAccountsProvider();
            }
            else
            {
                throw new ArgumentException("Fatal error. Unknown accounts provider selected!");
            }
        }
    }
}
