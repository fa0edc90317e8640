/*
 * Keeps the settings for the QBO accounts link, stored as global settings under the "ACCOUNTS_QBO"
 * section. Connection holds the OAuth2 client credentials, the tokens with their expiry times and
 * the realm ID, while the outer class holds enums that name mapping choices and one stored
 * purchase field mapping. Each setter writes through TGlobalSetting.Write with DONTLock mode, and
 * each getter reads the same key back, so a value set by one property is seen by the next read of
 * that property.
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
            public partial class QBO
            {

                /// <summary>
                /// Connection settings for the QBO link. Every value except the two expiry times is
                /// passed through GarroraAES with the "QBO" key name, so a stored value can only
                /// be read back through these properties, not straight from the settings store.
                /// </summary>
                public class Connection
                {
                    /// <summary>
                    /// Client ID and secret are fixed packed strings in the code with no setter, so
                    /// they can't be changed through settings.
                    /// </summary>
                    public static string OAuth2_ClientID
                    {
                        get
                        {
                            return GarroraAES.UnpackAESData("QBO", @"<QBO_OAUTH2_CLIENT_ID_ENCRYPTED>");
                        }
                    }
                    public static string OAuth2_ClientSecret
                    {
                        get
                        {
                            return GarroraAES.UnpackAESData("QBO", @"<QBO_OAUTH2_CLIENT_SECRET_ENCRYPTED>");
                        }
                    }

                    /// <summary>
                    /// Both token properties and the realm ID share one pattern: the getter reads
                    /// the raw stored string (default "") and unpacks it, and the setter packs the
                    /// value before writing, so the setting always holds the packed form.
                    /// </summary>
                    public static string OAuth2_AccessToken
                    {
                        get
                        {
                            return GarroraAES.UnpackAESData("QBO", TGlobalSetting.Read(@"ACCOUNTS_QBO", "Connection.AccessToken_OAuth2_B", ""));
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_QBO", "Connection.AccessToken_OAuth2_B", GarroraAES.PackAESData("QBO", value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    public static string OAuth2_RefreshToken
                    {
                        get
                        {
                            return GarroraAES.UnpackAESData("QBO", TGlobalSetting.Read(@"ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2_B", ""));
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2_B", GarroraAES.PackAESData("QBO", value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// DateTime.MinValue stands in for "no expiry stored": setting null writes
                    /// MinValue, and reading MinValue gives back null.
                    /// </summary>
                    public static DateTime? OAuth2_AccessTokenExpiration
                    {
                        get
                        {
                            // Reading with MinValue as the default means a key that was never
                            // written also comes back as null.
                            var date = TGlobalSetting.Read(@"ACCOUNTS_QBO", "Connection.AccessToken_OAuth2_Expiration", DateTime.MinValue);
                            if (date == DateTime.MinValue)
                            {
                                return null;
                            }
                            else
                            {
                                return date;
                            }

                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_QBO", "Connection.AccessToken_OAuth2_Expiration", value ?? DateTime.MinValue, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    /// <summary>
                    /// Same MinValue-for-null rule as the access token expiry, kept under its own
                    /// key.
                    /// </summary>
                    public static DateTime? OAuth2_RefreshTokenExpiration
                    {
                        get
                        {
                            var date = TGlobalSetting.Read(@"ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2_Expiration", DateTime.MinValue);
                            if (date == DateTime.MinValue)
                            {
                                return null;
                            }
                            else
                            {
                                return date;
                            }

                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2_Expiration", value ?? DateTime.MinValue, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }
                    public static string OAuth2_RealmID
                    {
                        get
                        {
                            return GarroraAES.UnpackAESData("QBO", TGlobalSetting.Read(@"ACCOUNTS_QBO", "Connection.RealmID_OAuth2_B", ""));
                        }
                        set
                        {
                            TGlobalSetting.Write(@"ACCOUNTS_QBO", "Connection.RealmID_OAuth2_B", GarroraAES.PackAESData("QBO", value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                        }
                    }


                }
                /// <summary>
                /// Only the names of these enums are of use to stored settings that use ToString,
                /// so renaming a member would stop older stored values from parsing.
                /// </summary>
                public enum eUnitOfSalePurchaseMode
                {
                    UnitPrice,
                    Quantity
                }
                /// <summary>
                /// Sales and purchase mappings line up member for member, except that the first
                /// reference is CustRef here and SuppRef in the purchase enum.
                /// </summary>
                public enum eQBOSalesCustomFieldMapping
                {
                    None,
                    CustRef,
                    OurRef,
                    JobNos,
                    SiteDesc,
                    SiteLine1,
                }
                public enum eQBOPurchaseCustomFieldMapping
                {
                    None,
                    SuppRef,
                    OurRef,
                    JobNos,
                    SiteDesc,
                    SiteLine1,
                }

                /// <summary>
                /// Stored as the enum member name, not its number, by the setter's
                /// value.ToString().
                /// </summary>
                public static eQBOPurchaseCustomFieldMapping PurchaseFieldMapping3
                {
                    get
                    {
                        var result = eQBOPurchaseCustomFieldMapping.None;
                        // Default text is "None", so a missing key parses straight to None.
                        var val = TGlobalSetting.Read(@"ACCOUNTS_QBO", @"PurchaseFieldMapping3",
                            eQBOPurchaseCustomFieldMapping.None.ToString());
                        try
                        {
                            // Enum.Parse is case-sensitive and also takes numeric text, so
                            // "JobNos" and "3" both give JobNos, while "jobnos" or an unknown name
                            // throws.
                            result = (eQBOPurchaseCustomFieldMapping)Enum.Parse(
                                typeof(Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping), val);
                        }
                        catch
                        {
                            // ignored
                        }

                        // Any value that fails to parse falls back to None instead of raising an
                        // error to the caller.
                        return result;
                    }
                    set
                    {
                        TGlobalSetting.Write(@"ACCOUNTS_QBO", @"PurchaseFieldMapping3", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }
            }



        }
    }
}
