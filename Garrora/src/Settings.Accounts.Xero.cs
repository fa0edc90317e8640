/*
 * Holds the Xero integration options as static properties, each reading or writing one key in the
 * ACCOUNTS_XERO section through Data.TGlobalSetting, always writing with DONTLock and true. Plain
 * strings and bools pass straight through with a literal default argument. The four enum-typed
 * options are stored as member names and parsed back, falling back to a fixed member when parsing
 * fails. The three enums they use are declared at the end of the class. No fields are held, so
 * every get reads the store again, and get and set can be called in any order.
 */
using System;

namespace Garrora
{
public partial class Settings
{
    
    public partial class Accounts
    {
        
        public partial class Xero
        {            
            // SETTINGS: ACCOUNTS_XERO
            public static string CarriageInventoryStockCode
            {
                get
                {
                    // The default argument is an empty string, so an unset key reads as "" rather
                    // than a stock code.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "CarriageInventoryStockCode", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "CarriageInventoryStockCode", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool IncludeUnknownPartRefInDescription
            {
                get
                {
                    // The default argument is true, so this option is on until false is written.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "IncludeUnknownPartRefInDescription", true);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "IncludeUnknownPartRefInDescription", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static string CarriageDescription
            {
                get
                {
                    // Unlike the other string entries, this one defaults to the literal text
                    // "Carriage" rather than an empty string.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "CarriageDescription", "Carriage");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "CarriageDescription", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static eLabourNominalOption LabourNominalOption
            {
                get
                {                    
                    // The fallback Engineer is also the enum's zero value, so here a failed parse
                    // and default(eLabourNominalOption) give the same result.
                    eLabourNominalOption Val = eLabourNominalOption.Engineer;
                    string ValS = Data.TGlobalSetting.Read("ACCOUNTS_XERO", "Labour nominal code option", eLabourNominalOption.Engineer.ToString());
                    try
                    {
                        // Case-sensitive parse: "Default" works, but "default" throws and is
                        // swallowed, leaving Engineer. A numeric string such as "1" parses to
                        // Default.
                        Val = (eLabourNominalOption)Enum.Parse(typeof(eLabourNominalOption), ValS);
                    }
                    catch { }
                    return Val;
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "Labour nominal code option", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }            
            // SETTINGS: ACCOUNTS_XERO
            public static bool GenerateAccountNumbersForNewContacts
            {
                get
                {
                    // This flag and the _CRM flag below use separate keys with opposite defaults
                    // (true here, false there), and neither getter reads the other.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "GenerateAccountNumbersForNewContacts", true);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "GenerateAccountNumbersForNewContacts", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool GenerateAccountNumbersForNewContacts_CRM
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "GenerateAccountNumbersForNewContacts_CRM", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "GenerateAccountNumbersForNewContacts_CRM", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO            
            public static eUnitOfSalePurchaseMode UnitOfSaleMode
            {
                get
                {
                    // The fallback is Quantity (value 1), not the enum's zero value UnitPrice. A
                    // failed parse therefore yields Quantity, matching an unset key.
                    eUnitOfSalePurchaseMode Val = eUnitOfSalePurchaseMode.Quantity;
                    string ValS = Data.TGlobalSetting.Read("ACCOUNTS_XERO", "UnitOfSaleMode", eUnitOfSalePurchaseMode.Quantity.ToString());
                    try
                    {
                        Val = (eUnitOfSalePurchaseMode)Enum.Parse(typeof(eUnitOfSalePurchaseMode), ValS);
                    }
                    catch { }
                    return Val;
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "UnitOfSaleMode", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO            
            public static eUnitOfSalePurchaseMode UnitOfPurchaseMode
            {
                get
                {
                    // Same enum and fallback as UnitOfSaleMode but under its own key, so sale and
                    // purchase modes can differ.
                    eUnitOfSalePurchaseMode Val = eUnitOfSalePurchaseMode.Quantity;
                    string ValS = Data.TGlobalSetting.Read("ACCOUNTS_XERO", "UnitOfPurchaseMode", eUnitOfSalePurchaseMode.Quantity.ToString());
                    try
                    {
                        Val = (eUnitOfSalePurchaseMode)Enum.Parse(typeof(eUnitOfSalePurchaseMode), ValS);
                    }
                    catch { }
                    return Val;
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "UnitOfPurchaseMode", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }            
            // SETTINGS: ACCOUNTS_XERO            
            public static eContactCacheMode ContactCacheMode
            {
                get
                {
                    // Falls back to DoNotCache (value 2) when the stored text is missing, empty or
                    // not a member name.
                    eContactCacheMode Val = eContactCacheMode.DoNotCache;
                    // The key "ContactCacheMode_v2" is used by both getter and setter; a value
                    // stored under any other key is not read here.
                    string ValS = Data.TGlobalSetting.Read("ACCOUNTS_XERO", "ContactCacheMode_v2", eContactCacheMode.DoNotCache.ToString());
                    try
                    {
                        // Numeric text also parses, so "0" gives ProgramLoad and "2" gives
                        // DoNotCache, while "5" parses to an undefined value without reaching the
                        // catch.
                        Val = (eContactCacheMode)Enum.Parse(typeof(eContactCacheMode), ValS);
                    }
                    catch { }
                    return Val;
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "ContactCacheMode_v2", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }     
                       
            // SETTINGS: ACCOUNTS_XERO
            public static bool ReloadStockRecordCacheBeforeEachPost
            {
                get
                {
                    // Defaults to true, unlike the currency and tracking reload flags below, which
                    // default to false.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "ReloadStockRecordCacheBeforeEachPost", true);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "ReloadStockRecordCacheBeforeEachPost", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool ReloadCurrencyCacheBeforeEachPost
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "ReloadCurrencyCacheBeforeEachPost", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "ReloadCurrencyCacheBeforeEachPost", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool ReloadTrackingCacheBeforeEachPost
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "ReloadTrackingCacheBeforeEachPost", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "ReloadTrackingCacheBeforeEachPost", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool ShowAllAccountTypes
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "ShowAllAccountTypes", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "ShowAllAccountTypes", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool EnableDeptToTrackingMapping
            {
                get
                {
                    // This flag and DeptTrackingId are separate keys; neither getter checks the
                    // other, so the id can be set while the flag is false.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "EnableDeptToTrackingMapping", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "EnableDeptToTrackingMapping", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static string DeptTrackingId
            {
                get
                {
                    // Uses string.Empty as the default argument, the same value as the "" defaults
                    // elsewhere.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "DeptTrackingId", string.Empty);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "DeptTrackingId", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            // SETTINGS: ACCOUNTS_XERO
            public static bool PreloadAccounts
            {
                get
                {
                    // The default argument is true, so this option is on until false is written.
                    return Data.TGlobalSetting.Read("ACCOUNTS_XERO", "PreloadAccounts", true);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_XERO", "PreloadAccounts", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            
            /// <summary>
            /// The options are stored by member name, so renaming a member makes existing stored
            /// text fail to parse. A failed parse falls back to Engineer.
            /// </summary>
            public enum eLabourNominalOption
            {
                Engineer = 0,
                Default = 1
            }
            
            /// <summary>
            /// Zero is UnitPrice, but both getters using this enum fall back to Quantity, so the
            /// zero value is only returned when it was stored.
            /// </summary>
            public enum eUnitOfSalePurchaseMode
            {
                UnitPrice = 0,
                Quantity = 1
            }
            
            /// <summary>
            /// BeforeEachPost and DoNotCache take the implicit values 1 and 2. Values are stored by
            /// name, so inserting a member only changes what numeric text parses to, while renaming
            /// one sends stored text to the DoNotCache fallback.
            /// </summary>
            public enum eContactCacheMode
            {
                ProgramLoad = 0,
                BeforeEachPost,
                DoNotCache
            }
        }
    }
}
}
