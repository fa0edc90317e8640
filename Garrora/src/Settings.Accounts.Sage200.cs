/*
 * Exposes the Sage 200 integration options as static properties, each a getter/setter pair that
 * reads or writes one named value in the ACCOUNTS_SAGE200 section. The connection details
 * (version, company, username, password) and the repost, exchange-rate and account-creation flags
 * go through Data.TUserMachineSetting. The labour option, the tick-posted flag and the nominal, CC
 * and Dept code groups go through Data.TGlobalSetting with DONTLock and true. Only the password is
 * transformed: it is encrypted with Core.TCrypt on write and decrypted on read. The class keeps no
 * fields, so each get calls Read again, and the properties can be used in any order.
 */
using System;

namespace Garrora
{
public partial class Settings
{
    
    public partial class Accounts
    {
        
        public partial class Sage200
        {
            /// <summary>
            /// Sage 200 version as an int, read with 16 as the default argument. The key string
            /// "Sage 200 Version" is the only link to stored data, so renaming it would leave
            /// earlier saved values unread by this property.
            /// </summary>
            public static int Version
            {
                get
                {
                    // The section and key pair identifies the value; the getter and setter must
                    // use the exact same strings to round-trip.
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Sage 200 Version", 16);
                }
                set
                {
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Sage 200 Version", value);
                }
            }

            /// <summary>
            /// Company name stored as plain text, with an empty string as the default argument.
            /// </summary>
            public static string Company
            {
                get
                {
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Sage 200 Company", "");
                }
                set
                {
                    // The setter stores the value as given, with no trimming or validation.
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Sage 200 Company", value);
                }
            }

            /// <summary>
            /// Username stored as plain text, unlike Password, which is kept in encrypted form
            /// under its own key.
            /// </summary>
            public static string Username
            {
                get
                {
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Sage 200 Username", "");
                }
                set
                {
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Sage 200 Username", value);
                }
            }

            /// <summary>
            /// Only this property transforms its value. The setter encrypts before Write and the
            /// getter decrypts what Read returns, both using ePurpose.Sage200, so a stored value is
            /// always the encrypted text.
            /// </summary>
            public static string Password
            {
                get
                {
                    // The empty default is also passed through DecryptText, so a password that was
                    // never set still goes through decryption before it is returned.
                    return Core.TCrypt.DecryptText(Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Sage 200 Password", ""), Core.TCrypt.ePurpose.Sage200);
                }
                set
                {
                    // Encryption happens before storage, so anything written to this key by other
                    // means must already be in the form DecryptText expects.
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Sage 200 Password", Core.TCrypt.EncryptText(value, Core.TCrypt.ePurpose.Sage200));
                }
            }

            /// <summary>
            /// A global enum option stored as text and parsed back on each read, so an unreadable
            /// stored value cannot break the getter.
            /// </summary>
            public static eLabourNominalOption LabourNominalOption
            {
                get
                {
                    // Pre-set to Engineer so that a failed parse below returns Engineer rather
                    // than the enum's zero value.
                    eLabourNominalOption Val = eLabourNominalOption.Engineer;
                    // The default argument is Engineer's member name, so an unset key parses
                    // straight back to Engineer.
                    string ValS = Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Labour nominal code option", eLabourNominalOption.Engineer.ToString());
                    // Enum.Parse here is case-sensitive and throws on null, empty or unknown text
                    // such as "engineer" or "Foo", and the empty catch turns all of these into the
                    // Engineer fallback. A numeric string parses to the member with that value,
                    // and an undefined number such as "7" parses without error.
                    try
                    {
                        Val = (eLabourNominalOption)Enum.Parse(typeof(eLabourNominalOption), ValS);
                    }
                    catch { }
                    return Val;
                }
                set
                {
                    // Stores value.ToString(), which is the member name for defined values, so the
                    // getter's Enum.Parse can read it back.
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Labour nominal code option", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            // SETTINGS: ACCOUNTS_SAGE200
            public static bool AllowTickPosted
            {
                // Unlike the three other flags in this class, this one is read from
                // Data.TGlobalSetting rather than Data.TUserMachineSetting. Its default argument
                // is false.
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "ALLOWTICKPOSTED", false);
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "ALLOWTICKPOSTED", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }


            /// <summary>
            /// Stored through Data.TUserMachineSetting, with false as the default argument.
            /// </summary>
            public static bool AllowRePost
            {
                get
                {
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Allow repost", false);
                }
                set
                {
                    // Writes through the same store the getter reads from; this store's Write
                    // takes no lock mode, unlike the global writes.
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Allow repost", value);
                }
            }

            /// <summary>
            /// The default argument is true, so the getter returns true until false is written.
            /// </summary>
            public static bool UseSage200ExchangeRates
            {
                get
                {
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Use Sage200 exchange rates", true);
                }
                set
                {
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Use Sage200 exchange rates", value);
                }
            }

            /// <summary>
            /// The default argument is true, like UseSage200ExchangeRates.
            /// </summary>
            public static bool AutoCreateNewAccounts
            {
                get
                {
                    return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE200", "Automatically Create New Accounts", true);
                }
                set
                {
                    Data.TUserMachineSetting.Write("ACCOUNTS_SAGE200", "Automatically Create New Accounts", value);
                }
            }

            /// <summary>
            /// Nominal codes are kept as strings. Each sales entry uses the same literal "31100" as
            /// its default argument, so unset sales entries all return that one code.
            /// </summary>
            public static string GeneralSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Sales Nominal", "31100");
                }
                set
                {
                    // The value is written as given. An empty or malformed code is stored
                    // unchanged, and later reads return it instead of the default.
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// This property has its own key, so it can hold a different code from
            /// GeneralSalesNominal; reading it never consults the general entry.
            /// </summary>
            public static string ProductSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string EngineerSalesNominal
            {
                get
                {
                    // Reading this entry does not consult LabourNominalOption; any choice between
                    // it and another code is left to callers.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Engineer Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Engineer Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CarriageSalesNominal
            {
                get
                {
                    // The carriage sales code is kept separate from CarriagePurchaseNominal, and
                    // the two have different defaults.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            
            public static string LabourSalesNominal
            {
                get
                {
                    // Like the other sales codes, this one falls back to "31100" independently.
                    // Setting a different sales entry does not change what this getter returns.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Labour Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Labour Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MaterialsSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MiscSalesNominal
            {
                get
                {
                    // The key strings differ only in their first word, so a typo in one key
                    // silently creates a separate setting that reads back its default.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Misc Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Misc Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CalloutSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Callout Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Callout Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MileageSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Mileage Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Mileage Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string TravelSalesNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Travel Sales Nominal", "31100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Travel Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// Purchase entries share the default argument "44100", separate from the sales
            /// default, so unset purchase entries all return that code.
            /// </summary>
            public static string GeneralPurchaseNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Purchase Nominal", "44100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string ProductPurchaseNominal
            {
                get
                {
                    // Product purchase code under its own key, with the same shared purchase
                    // default.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Purchase Nominal", "44100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MaterialsPurchaseNominal
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Purchase Nominal", "44100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CarriagePurchaseNominal
            {
                get
                {
                    // Carriage purchase code; unlike the sales group, the purchase group stops
                    // here.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Purchase Nominal", "44100");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }






            /// <summary>
            /// Each CC entry uses its nominal entry's key with " CC" appended, and its default
            /// argument is an empty string rather than a code. An unset entry therefore reads as
            /// "".
            /// </summary>
            public static string GeneralSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Sales Nominal CC", "");
                }
                set
                {
                    // Writes under the CC key only; the matching nominal code is left untouched.
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string ProductSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string EngineerSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Engineer Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Engineer Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CarriageSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string LabourSalesNominalCC
            {
                get
                {
                    // The labour CC entry is independent of LabourSalesNominal; setting one never
                    // changes the other.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Labour Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Labour Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MaterialsSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MiscSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Misc Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Misc Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CalloutSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Callout Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Callout Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MileageSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Mileage Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Mileage Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string TravelSalesNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Travel Sales Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Travel Sales Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string GeneralPurchaseNominalCC
            {
                get
                {
                    // The purchase CC entries follow the same pattern as the sales CC entries,
                    // with an empty-string default.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Purchase Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Purchase Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string ProductPurchaseNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Purchase Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Purchase Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MaterialsPurchaseNominalCC
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Purchase Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Purchase Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CarriagePurchaseNominalCC
            {
                get
                {
                    // Last CC entry; the CC group has one entry for each nominal property above.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Purchase Nominal CC", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Purchase Nominal CC", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }








            /// <summary>
            /// Each Dept entry uses its nominal entry's key with " Dept" appended, and its default
            /// argument is an empty string.
            /// </summary>
            public static string GeneralSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Sales Nominal Dept", "");
                }
                set
                {
                    // The value is stored as given, so writing "" makes it indistinguishable from
                    // an unset entry on the next read.
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string ProductSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string EngineerSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Engineer Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Engineer Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CarriageSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string LabourSalesNominalDept
            {
                get
                {
                    // The labour Dept entry is read independently of LabourNominalOption and
                    // LabourSalesNominal.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Labour Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Labour Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MaterialsSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MiscSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Misc Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Misc Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string CalloutSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Callout Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Callout Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string MileageSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Mileage Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Mileage Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string TravelSalesNominalDept
            {
                get
                {
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Travel Sales Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Travel Sales Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string GeneralPurchaseNominalDept
            {
                get
                {
                    // The purchase Dept entries cover general and product purchases only.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "General Purchase Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "General Purchase Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static string ProductPurchaseNominalDept
            {
                get
                {
                    // Written with the same DONTLock mode and true flag as every other global
                    // entry in this class.
                    return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Product Purchase Nominal Dept", "");
                }
                set
                {
                    Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Product Purchase Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            



        }
    }
}
}
