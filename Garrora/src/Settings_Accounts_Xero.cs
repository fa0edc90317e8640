/*
 * Keeps the settings for the Xero integration as static properties. Each getter calls
 * TGlobalSetting.Read on the ACCOUNTS_XERO section and each setter calls TGlobalSetting.Write, and
 * no value is held in a field between calls. Credential and tenant strings pass through TCrypt
 * with the Accounts_Xero purpose in both directions. Flags, digit counts, status choices and
 * ledger codes are stored as plain values, with their defaults supplied at read time. A few
 * properties depend on one another: UsingOAuth2 is computed from ConsumerKey, and the ClientSecret
 * setter reads the current secret and may write ClientSecret_DateTime before it stores the new
 * secret. Every write in the class uses the DONTLock mode and passes true as its final argument.
 */
using System;
using Core;
using Garrora.Data;

namespace Garrora
{
        public partial class Settings
        {

            public partial class Accounts
            {
                public partial class Xero
                {

                    /// <summary>
                    /// Holds a consumer key encrypted with TCrypt for the Accounts_Xero purpose. An
                    /// empty key is what makes UsingOAuth2 report true.
                    /// </summary>
                    public static string ConsumerKey
                    {
                        // Reads the stored text with an empty default and returns whatever
                        // TCrypt.DecryptText gives for it. UsingOAuth2 tests this decrypted
                        // result, not the raw stored text.
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ConsumerKey", "");
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        // The value is encrypted before it is written, so any other code that
                        // reads the ConsumerKey key directly sees encrypted text rather than the
                        // key itself.
                        set
                        {
                            
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "ConsumerKey", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Derived rather than stored: OAuth2 is assumed whenever no consumer key is
                    /// saved. Clearing ConsumerKey therefore switches the mode with no other
                    /// setting involved.
                    /// </summary>
                    public static bool UsingOAuth2
                    {
                        // There is no setter, so the mode can only change through ConsumerKey.
                        // Each call reads and decrypts ConsumerKey again, so code that tests this
                        // repeatedly repeats the settings read each time.
                        get
                        {
                            return string.IsNullOrEmpty(ConsumerKey);
                        }
                    }
                    /// <summary>
                    /// Encrypted in the same way as the other Xero credentials. Values are stored
                    /// under their own names in the ACCOUNTS_XERO section.
                    /// </summary>
                    public static string ClientId
                    {
                        // Uses the same read-then-decrypt round trip as ConsumerKey, with an empty
                        // default when the key is absent.
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ClientId", "");
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        set
                        {
                            
                            // Unlike ClientSecret, changing the client ID records no timestamp.
                            // Nothing in this class tracks when the ID was last changed.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "ClientId", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// The ClientSecret setter is the only place in this class that writes
                    /// ClientSecret_DateTime.
                    /// </summary>
                    public static string ClientSecret
                    {
                        get
                        {

                            // The setter's comparison calls this getter, so it compares the
                            // decrypted secrets and not the stored encrypted text.
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ClientSecret", "");
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);

                        }
                        // The secret is compared with the stored one before writing, so
                        // ClientSecret_DateTime only moves forward when the secret actually
                        // changes. Saving the same secret again keeps the old time.
                        set
                        {
                            // This reads and decrypts the current stored secret on every set,
                            // which costs one extra settings read per write.
                            if(value != ClientSecret)
                            {
                                // Uses local time, not UTC, unlike TokenExpiresAtUtc. Code
                                // comparing the two must convert one of them first.
                                ClientSecret_DateTime = DateTime.Now;
                            }
                            
                            // The write happens even when the value equals the stored secret, so
                            // saving an unchanged secret still encrypts and rewrites it; only the
                            // timestamp update is skipped. The timestamp and the secret are
                            // written in two separate calls, timestamp first, so they are not
                            // stored as one step.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "ClientSecret", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Returns DateTime.MinValue when the secret has never been changed through the
                    /// ClientSecret setter. Unlike the expiry properties, it is not mapped to null.
                    /// </summary>
                    public static DateTime ClientSecret_DateTime
                    {
                        get
                        {
                            // The DateTime overload of Read is used, so the value comes back as a
                            // DateTime with no parsing in this class.
                            return TGlobalSetting.Read("ACCOUNTS_XERO", "ClientSecret_DateTime", DateTime.MinValue);

                        }
                        set
                        {
                            // The setter is public, so writing here changes the recorded time
                            // without touching the secret. The value is stored exactly as passed,
                            // in whatever time kind the caller uses.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "ClientSecret_DateTime", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Encrypted with TCrypt, like the other Xero credentials. Saving a new token
                    /// does not change TokenExpiresAtUtc, so callers must write the expiry
                    /// separately.
                    /// </summary>
                    public static string AccessToken
                    {
                        get
                        {

                            // Returns the token text whatever its age. To know whether it is still
                            // usable, a caller must also read TokenExpiresAtUtc.
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"AccessToken", ""); 
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);

                        }
                        set
                        {
                            
                            // There is no check for null or empty. Clearing the token means
                            // writing an empty value, which reads back as whatever TCrypt decrypts
                            // it to.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "AccessToken", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }
                    /// <summary>
                    /// Stored under its own key, separate from AccessToken, so the two tokens are
                    /// written by independent calls and are not updated together.
                    /// </summary>
                    public static string RefreshToken
                    {
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"RefreshToken", "");
                            // Read with an empty default and decrypted with the same purpose as
                            // the access token.
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        set
                        {
                            
                            // Writing a new refresh token does not touch AccessToken or
                            // TokenExpiresAtUtc. Each must be set on its own.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "RefreshToken", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// The tenant ID and name are stored encrypted even though the name is display
                    /// text, which keeps every tenant field handled the same way.
                    /// </summary>
                    public static string Tenant_TenantId
                    {
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Tenant_TenantId", "");
                            // Decrypted with the Accounts_Xero purpose, so the tenant ID can only
                            // be read back through TCrypt.
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        set
                        {
                            
                            // Writing the ID does not update Tenant_TenantName. Changing to
                            // another tenant therefore means setting both properties.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "Tenant_TenantId", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }
                    /// <summary>
                    /// Nothing in this code ties the name to Tenant_TenantId, so the stored name
                    /// can differ from the stored ID.
                    /// </summary>
                    public static string Tenant_TenantName
                    {
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Tenant_TenantName", "");
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        set
                        {
                           
                            
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "Tenant_TenantName", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Stored encrypted with the same Accounts_Xero purpose as the tenant fields,
                    /// under the key ConnectionID.
                    /// </summary>
                    public static string ConnectionID
                    {
                        get
                        {
                            var k = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ConnectionID", "");
                            return TCrypt.DecryptText(k, TCrypt.ePurpose.Accounts_Xero);
                        }
                        set
                        {
                           
                            
                            // Written independently of the tenant ID and name, so it is not
                            // changed when those are.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", "ConnectionID", TCrypt.EncryptText(value, TCrypt.ePurpose.Accounts_Xero, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// The name says UTC, but the getter and setter do no conversion. The value is
                    /// stored and returned exactly as the caller passes it in, so callers must
                    /// supply UTC.
                    /// </summary>
                    public static DateTime? TokenExpiresAtUtc
                    {
                        // The stored key is TokenExpires, not the property name, so any other code
                        // that reads this value directly must use that key.
                        get
                        {
                            // MinValue stands for "no token". The getter returns null for it,
                            // matching the rule used for the QBO expiry times.
                            var date = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"TokenExpires", DateTime.MinValue);
                            // The comparison is exact. Any other stored time, even one long past,
                            // is returned as a value, so deciding whether the token has expired is
                            // left to the caller's own comparison with the current time.
                            if (date == DateTime.MinValue)
                            {
                                return null;
                            }
                            else
                            {
                                return date;
                            }

                        }
                        // Writing DateTime.MinValue directly has the same effect as writing null.
                        // For example, setting MinValue stores MinValue, and the getter then maps
                        // it back to null.
                        set
                        {
                            // Storing null writes MinValue, so clearing the expiry and never
                            // setting it read back the same way.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"TokenExpires", value ?? DateTime.MinValue, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// A flag that defaults to false. Its key ALLOWTICKPOSTED is all upper case,
                    /// unlike every other key name used in this section.
                    /// </summary>
                    public static bool AllowTickPosted
                    {
                        get
                        {
                            // The "!= false" leaves the bool read unchanged and only restates it.
                            // Absent keys default to false.
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ALLOWTICKPOSTED", false) != false;
                        }
                        set
                        {
                            // Writes the bool as given, and the getter returns it unchanged.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"ALLOWTICKPOSTED", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Default status for sales invoices sent to Xero. Both a missing value and an
                    /// unparseable stored value give Authorised.
                    /// </summary>
                    public static Garrora.Accounting.XeroInvoiceStatus SIStatus
                    {

                        get
                        {
                            // The result is preset before parsing so that the empty catch below
                            // leaves Authorised in place when parsing fails.
                            Garrora.Accounting.XeroInvoiceStatus result = Garrora.Accounting.XeroInvoiceStatus.Authorised;
                            // The default passed to Read is the member name, so a missing key and
                            // a stored "Authorised" go through the same parse and give the same
                            // result.
                            var val = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SI Status", Garrora.Accounting.XeroInvoiceStatus.Authorised.ToString());
                            try
                            {
                                // Parsing is by the member name saved by the setter. Renaming a
                                // XeroInvoiceStatus member would quietly reset saved choices to
                                // Authorised.
                                result = (Garrora.Accounting.XeroInvoiceStatus)Enum.Parse(typeof(Garrora.Accounting.XeroInvoiceStatus), val);
                            }
                            catch
                            {

                            }
                            return result;
                        }
                        set
                        {
                            // For a defined member, ToString gives its name. For an undefined
                            // value it gives the number, which the getter parses back to that same
                            // number.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SI Status", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Same parse-with-fallback pattern as SIStatus, under the key "PI Status".
                    /// </summary>
                    public static Garrora.Accounting.XeroInvoiceStatus PIStatus
                    {
                        // Uses the same parse-and-fall-back logic as SIStatus, but reads and
                        // writes its own key, so purchase invoice and sales invoice choices are
                        // saved independently.
                        get
                        {
                            Garrora.Accounting.XeroInvoiceStatus result = Garrora.Accounting.XeroInvoiceStatus.Authorised;
                            var val = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"PI Status", Garrora.Accounting.XeroInvoiceStatus.Authorised.ToString());
                            try
                            {
                                // Enum.Parse is case-sensitive here, so stored text whose case
                                // differs from the member name throws and falls back to
                                // Authorised.
                                result = (Garrora.Accounting.XeroInvoiceStatus)Enum.Parse(typeof(Garrora.Accounting.XeroInvoiceStatus), val);
                            }
                            catch
                            {

                            }
                            return result;
                        }
                        set
                        {
                            // The key written here must match the key read above character for
                            // character. Otherwise every read would get the default.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"PI Status", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Same pattern as SIStatus, under the key "PC Status".
                    /// </summary>
                    public static Garrora.Accounting.XeroInvoiceStatus PCStatus
                    {
                        // Stored under "PC Status" and independent of PIStatus, so changing one
                        // never alters the other.
                        get
                        {
                            Garrora.Accounting.XeroInvoiceStatus result = Garrora.Accounting.XeroInvoiceStatus.Authorised;
                            var val = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"PC Status", Garrora.Accounting.XeroInvoiceStatus.Authorised.ToString());
                            try
                            {
                                // Any parse failure is swallowed, so an unreadable stored value is
                                // never reported and just reads as Authorised.
                                result = (Garrora.Accounting.XeroInvoiceStatus)Enum.Parse(typeof(Garrora.Accounting.XeroInvoiceStatus), val);
                            }
                            catch
                            {

                            }
                            return result;
                        }
                        set
                        {
                            // Stores the member name text, which the getter parses back.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"PC Status", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Same pattern as SIStatus, under the key "SC Status".
                    /// </summary>
                    public static Garrora.Accounting.XeroInvoiceStatus SCStatus
                    {
                        // Stored under "SC Status", separate from the sales invoice status under
                        // "SI Status".
                        get
                        {
                            Garrora.Accounting.XeroInvoiceStatus result = Garrora.Accounting.XeroInvoiceStatus.Authorised;
                            var val = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SC Status", Garrora.Accounting.XeroInvoiceStatus.Authorised.ToString());
                            try
                            {
                                // As with the other statuses, a failed parse silently yields the
                                // preset Authorised.
                                result = (Garrora.Accounting.XeroInvoiceStatus)Enum.Parse(typeof(Garrora.Accounting.XeroInvoiceStatus), val);
                            }
                            catch
                            {

                            }
                            return result;
                        }
                        set
                        {
                            // Saves the name of the chosen member, which the getter turns back
                            // into the enum.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SC Status", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Uses XeroPurchaseOrderStatus rather than the invoice status enum. Both a
                    /// missing value and an unparseable stored value give Submitted.
                    /// </summary>
                    public static Garrora.Accounting.XeroPurchaseOrderStatus POStatus
                    {
                        get
                        {
                            Garrora.Accounting.XeroPurchaseOrderStatus result = Garrora.Accounting.XeroPurchaseOrderStatus.Submitted;
                            var val = TGlobalSetting.Read(@"ACCOUNTS_XERO", @"PO Status", Garrora.Accounting.XeroPurchaseOrderStatus.Submitted.ToString());
                            try
                            {
                                // Parsing uses XeroPurchaseOrderStatus, so a name that is valid
                                // for the invoice status enum but not for this one fails here and
                                // gives Submitted. The two enums' stored names are not
                                // interchangeable.
                                result = (Garrora.Accounting.XeroPurchaseOrderStatus)Enum.Parse(typeof(Garrora.Accounting.XeroPurchaseOrderStatus), val);
                            }
                            catch
                            {

                            }
                            return result;
                        }
                        set
                        {
                            // Stores the purchase order status name under "PO Status", apart from
                            // all the invoice status keys.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"PO Status", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }



                    /// <summary>
                    /// A flag that defaults to false when the key is absent, and is stored as a
                    /// plain bool with no link to any other setting here.
                    /// </summary>
                    public static bool MatchContactByAccountNumber
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"MatchContactByAccountNumber", false) != false;
                        }
                        set
                        {
                            // Writes the bool under a key that matches the property name.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"MatchContactByAccountNumber", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Defaults to true, so an installation that never saved this key uses Xero's
                    /// document numbers.
                    /// </summary>
                    public static bool UseXeroDocumentNumbers
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"UseXeroDocumentNumbers", true) != false;
                        }
                        set
                        {
                            // Setting this does not change SaveXeroDocumentNumberBackIntoGarrora.
                            // The two flags use separate keys and opposite defaults: true here,
                            // false there.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"UseXeroDocumentNumbers", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// The property name differs from its stored key
                    /// "SaveXeroDocumentNumbersIntoGarrora". Both must stay in step with any other
                    /// code that reads this key directly.
                    /// </summary>
                    public static bool SaveXeroDocumentNumberBackIntoGarrora
                    {
                        get
                        {
                            // Defaults to false when the key is absent, the opposite of
                            // UseXeroDocumentNumbers.
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SaveXeroDocumentNumbersIntoGarrora", false) != false;
                        }
                        set
                        {
                            // Written under the same key the getter reads, which is not the
                            // property's own name.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SaveXeroDocumentNumbersIntoGarrora", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }
                  
                    /// <summary>
                    /// Defaults to true when the key has never been written.
                    /// </summary>
                    public static bool ExtractXeroPrefix
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"ExtractXeroPrefix", true) != false;
                        }
                        set
                        {
                            // Stores the bool as given. An explicit false is kept and is not
                            // replaced by the true default on the next read.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"ExtractXeroPrefix", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// The keys for the five "as single item" settings contain spaces and must
                    /// match exactly, spaces included, or the default of false is returned.
                    /// </summary>
                    public static bool PostCreditAsSingleItem
                    {
                        get
                        {
                            // For example, a key saved as "Post Credit as single item" with a
                            // capital C is a different string from this literal, unless
                            // TGlobalSetting ignores case.
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Post credit as single item", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Post credit as single item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Independent of the credit flag. Each document type has its own key, and each
                    /// defaults to false.
                    /// </summary>
                    public static bool PostInvoiceAsSingleItem
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Post invoice as single item", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Post invoice as single item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The purchase order flag, with its own spaced key and a default of false.
                    /// </summary>
                    public static bool PostPOAsSingleItem
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Post PO as single item", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Post PO as single item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The purchase invoice flag. Setting it does not affect the PC, PO, invoice or
                    /// credit flags.
                    /// </summary>
                    public static bool PostPIAsSingleItem
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Post PI as single item", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Post PI as single item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The PC flag is stored under "Post PC as single item", separate from the
                    /// credit flag under "Post credit as single item".
                    /// </summary>
                    public static bool PostPCAsSingleItem
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Post PC as single item", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Post PC as single item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Defaults to true, like the other inventory-related flags.
                    /// </summary>
                    public static bool UseInventoryTaxCode
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"UseInventoryTaxCode", true) != false;
                        }
                        set
                        {
                            // Stored as a plain bool. An explicit false overrides the true default
                            // on later reads.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"UseInventoryTaxCode", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Defaults to true and is stored separately from UseInventoryTaxCode, so the
                    /// tax code choice and the nominal code choice can differ.
                    /// </summary>
                    public static bool UseInventoryNominalCode
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"UseInventoryNominalCode", true) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"UseInventoryNominalCode", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Defaults to true when the key is absent. Only an explicitly stored false
                    /// turns it off.
                    /// </summary>
                    public static bool UseXeroExchangeRates
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"UseXeroExchangeRates", true) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"UseXeroExchangeRates", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Defaults to 4 digits when the key is absent. The value is not range-checked,
                    /// so zero or a negative number is stored as given.
                    /// </summary>
                    public static int XeroSIFormatNumDigits
                    {
                        get
                        {
                            // The default of 4 applies only when the key is absent. A stored 0
                            // comes back as 0, not as 4.
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SIFormatNumDigits", 4);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SIFormatNumDigits", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Returned straight from the store, with no "!= false", which gives the same
                    /// result as the flags that use it.
                    /// </summary>
                    public static bool XeroSIFormatIncludePrefix
                    {
                        get
                        {
                            // Defaults to true when absent. A stored false is returned as false.
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SIFormatIncludePrefix", true);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SIFormatIncludePrefix", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }


                    /// <summary>
                    /// The digit count for SC documents. It also defaults to 4 and is independent
                    /// of the SI setting, so the two can hold different values.
                    /// </summary>
                    public static int XeroSCFormatNumDigits
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SCFormatNumDigits", 4);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SCFormatNumDigits", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The prefix flag for SC documents, stored separately from the SI prefix flag
                    /// and also defaulting to true.
                    /// </summary>
                    public static bool XeroSCFormatIncludePrefix
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"SCFormatIncludePrefix", true);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"SCFormatIncludePrefix", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The digit count for purchase orders, with its own key and the same default
                    /// of 4 as the SI and SC counts.
                    /// </summary>
                    public static int XeroPOFormatNumDigits
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"POFormatNumDigits", 4);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"POFormatNumDigits", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The purchase order prefix flag, defaulting to true. Its key is separate from
                    /// the SI and SC prefix keys.
                    /// </summary>
                    public static bool XeroPOFormatIncludePrefix
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"POFormatIncludePrefix", true);
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"POFormatIncludePrefix", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Defaults to true, so new accounts are created unless this is turned off.
                    /// </summary>
                    public static bool AutomaticallyCreateNewAccounts
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"AutomaticallyCreateNewAccounts", true) != false;
                        }
                        set
                        {
                            // Writing false is stored and read back as false, since the true
                            // default applies only to an absent key.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"AutomaticallyCreateNewAccounts", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// Defaults to false. None of the nominal code getters below read this flag, so
                    /// setting it does not change the codes they return.
                    /// </summary>
                    public static bool UseCompanyNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"UseCompanyNominal", false) != false;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"UseCompanyNominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }

                    }

                    /// <summary>
                    /// The sales ledger codes default to "200" and the purchase ledger codes to
                    /// "300". The "?? null" only changes a null into null, so a null stored value
                    /// is still returned as null and not as the default.
                    /// </summary>
                    public static string GeneralSalesNominal
                    {
                        get
                        {
                            // For example, with the key absent the getter returns "200", and with
                            // "4000" stored it returns "4000".
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"General Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            // The value is written as given. Null and empty strings are stored
                            // without checks, and what they read back as depends on
                            // TGlobalSetting.
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"General Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Every sales code shares the "200" default but has its own key, so changing
                    /// GeneralSalesNominal leaves this one as it was.
                    /// </summary>
                    public static string ProductSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Product Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Product Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// A separate sales code under "Engineer Sales Nominal", with the same "200"
                    /// default as the other sales codes.
                    /// </summary>
                    public static string EngineerSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Engineer Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Engineer Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Carriage has a sales code here and a purchase code further down. They use
                    /// different keys and different defaults, "200" and "300".
                    /// </summary>
                    public static string CarriageSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Carriage Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Carriage Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The labour sales code defaults to "200". Nothing in this code checks that
                    /// the value is a known ledger code.
                    /// </summary>
                    public static string LabourSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Labour Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Labour Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Materials also has a matching purchase code below, which defaults to "300"
                    /// and is stored apart from this one.
                    /// </summary>
                    public static string MaterialsSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Materials Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Materials Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The miscellaneous sales code, with the same "200" default and its own key.
                    /// </summary>
                    public static string MiscSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Misc Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Misc Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The callout sales code, stored as free text exactly as the setter receives
                    /// it.
                    /// </summary>
                    public static string CalloutSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Callout Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Callout Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The mileage sales code. It is independent of TravelSalesNominal, though both
                    /// default to "200".
                    /// </summary>
                    public static string MileageSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Mileage Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Mileage Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The travel sales code, defaulting to "200" like the rest of the sales codes.
                    /// </summary>
                    public static string TravelSalesNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Travel Sales Nominal", "200") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Travel Sales Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// Purchase ledger codes default to "300", apart from the "200" used for the
                    /// sales codes above.
                    /// </summary>
                    public static string GeneralPurchaseNominal
                    {
                        get
                        {
                            // For example, with no stored value this returns "300", while
                            // GeneralSalesNominal returns "200".
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"General Purchase Nominal", "300") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"General Purchase Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The product purchase code, defaulting to "300" and stored separately from
                    /// ProductSalesNominal.
                    /// </summary>
                    public static string ProductPurchaseNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Product Purchase Nominal", "300") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Product Purchase Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }


                    /// <summary>
                    /// The materials purchase code, under its own key "Materials Purchase Nominal".
                    /// </summary>
                    public static string MaterialsPurchaseNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Materials Purchase Nominal", "300") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Materials Purchase Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                    /// <summary>
                    /// The carriage purchase code, defaulting to "300". Setting it does not change
                    /// CarriageSalesNominal.
                    /// </summary>
                    public static string CarriagePurchaseNominal
                    {
                        get
                        {
                            return TGlobalSetting.Read(@"ACCOUNTS_XERO", @"Carriage Purchase Nominal", "300") ?? null;
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_XERO", @"Carriage Purchase Nominal", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }

                }


            }



        }
    
}
