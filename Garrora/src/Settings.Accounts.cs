/*
 * Exposes accounts-integration options as static properties, each a thin wrapper that reads or
 * writes one value under a section and key through Garrora.Data.TGlobalSetting or
 * Garrora.Data.TUserMachineSetting. Nothing is cached here, so each get calls Read again and each
 * set calls Write at once. Outer Accounts properties use section ACCOUNTS and nested QBO
 * properties use ACCOUNTS_QBO, so a key such as ALLOWTICKPOSTED can hold two independent values.
 * Enum-valued options are stored as member names and parsed back, falling back to a default when
 * the stored text will not parse. Provider combines both stores: a global PROVIDER entry wins for
 * Xero and QBO, and otherwise a user-machine Provider entry decides.
 */
namespace Garrora
{
    public partial class Settings
    {
        public partial class Accounts
        {
            /// <summary>
            /// Stored and returned as plain text in the global ACCOUNTS section with "" passed as
            /// the default; nothing here parses or validates the text as a GUID.
            /// </summary>
            public static string AccountsGUID
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("ACCOUNTS", "Accounts GUID", "");
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "Accounts GUID", value);
                }
            }

            /// <summary>
            /// For testing ONLY. When true, Xero will testing tab will be enable.
            /// </summary>
            public static bool EnableXeroTest
            {
                get
                {
                    // The stored key is "Enable Xero", not the property name; existing values are
                    // found by that key string, so changing it would make every read return the
                    // default false.
                    return Garrora.Data.TGlobalSetting.Read("ACCOUNTS", "Enable Xero", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "Enable Xero", value);
                }
            }

            /// <summary>
            /// Read from TUserMachineSetting rather than TGlobalSetting, so it is a separate stored
            /// value from the global ACCOUNTS keys even though the section name is the same;
            /// defaults to false.
            /// </summary>
            public static bool EnableAccountsIntegration
            {
                get
                {
                    return Garrora.Data.TUserMachineSetting.Read("ACCOUNTS", "Enable Accounts Integration", false);
                }
                set
                {
                    Garrora.Data.TUserMachineSetting.Write("ACCOUNTS", "Enable Accounts Integration", value);
                }
            }

            /// <summary>
            /// Also kept in TUserMachineSetting, under the upper-case key USESAGECODESTYLING, and
            /// reads false until written.
            /// </summary>
            public static bool UseSageCodeStyling
            {
                get
                {
                    return Garrora.Data.TUserMachineSetting.Read("ACCOUNTS", "USESAGECODESTYLING", false);
                }
                set
                {
                    Garrora.Data.TUserMachineSetting.Write("ACCOUNTS", "USESAGECODESTYLING", value);
                }
            }

            /// <summary>
            /// The accounts provider for the entire business
            /// </summary>
            public static Garrora.Accounting.AccountsProvider Provider
            {
                // Resolves in two stages. First the global ACCOUNTS/PROVIDER text is compared by
                // exact string equality with the names Xero and QBO, and either match returns at
                // once. Any other global text, including the "" the setter leaves, falls through
                // to the user-machine entry. For example, global "QBO" returns QBO whatever the
                // user-machine value is, while global "" with user-machine "SageL50" returns
                // SageL50.
                get
                {
                    if (Garrora.Data.TGlobalSetting.Read("ACCOUNTS", "PROVIDER", "") == Garrora.Accounting.AccountsProvider.Xero.ToString())
                    {
                        return Garrora.Accounting.AccountsProvider.Xero;
                    }
                    else if (Garrora.Data.TGlobalSetting.Read("ACCOUNTS", "PROVIDER", "") == Garrora.Accounting.AccountsProvider.QBO.ToString())
                    {
                        return Garrora.Accounting.AccountsProvider.QBO;
                    }

                    // SageL50 is both the default passed to Read and the value kept if parsing
                    // fails, so a missing or unparsable user-machine entry still yields SageL50;
                    // this key is "Provider" in TUserMachineSetting, distinct from "PROVIDER" in
                    // the global store.
                    Garrora.Accounting.AccountsProvider toReturn = Garrora.Accounting.AccountsProvider.SageL50;
                    string valueFromDb = Garrora.Data.TUserMachineSetting.Read("ACCOUNTS", "Provider", Garrora.Accounting.AccountsProvider.SageL50.ToString());

                    try
                    {
                        // Enum.Parse here is case-sensitive, throws on an empty or unknown name
                        // and accepts a numeric string as that underlying value; the empty catch
                        // discards the exception so toReturn keeps SageL50.
                        toReturn = (Garrora.Accounting.AccountsProvider)global::System.Enum.Parse(typeof(Garrora.Accounting.AccountsProvider), valueFromDb);
                    }
                    catch
                    { }

                    return toReturn;
                }
                // Xero and QBO are written only to the global entry and leave the user-machine
                // Provider value untouched, so that older value comes back into effect if the
                // global entry is later blanked.
                set
                {
                    if (value == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "PROVIDER", Garrora.Accounting.AccountsProvider.Xero.ToString());
                    }
                    else if (value == Garrora.Accounting.AccountsProvider.QBO)
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "PROVIDER", Garrora.Accounting.AccountsProvider.QBO.ToString());
                    }
                    else
                    {
                        Garrora.Data.TUserMachineSetting.Write("ACCOUNTS", "Provider", value.ToString());
                        // Blanking the global entry lets the getter reach the user-machine value:
                        // after setting Xero and then SageL50, the getter sees global "" and
                        // returns SageL50, whereas a leftover "Xero" there would still win.
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "PROVIDER", "");
                    }
                }
            }

            /// <summary>
            /// Global ACCOUNTS section, default false; independent of QBO.AllowTickPosted, which
            /// uses the same key name under ACCOUNTS_QBO.
            /// </summary>
            public static bool AllowTickPosted
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("ACCOUNTS", "ALLOWTICKPOSTED", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("ACCOUNTS", "ALLOWTICKPOSTED", value);
                }
            }

            public partial class QBO
            {
                /// <summary>
                /// Every QBO property reads and writes TGlobalSetting under section ACCOUNTS_QBO;
                /// this one reads false until written.
                /// </summary>
                public static bool AllowTickPosted
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "ALLOWTICKPOSTED", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "ALLOWTICKPOSTED", value);
                    }
                }

                /// <summary>
                /// Defaults to true, and ExpenseUseSalesProductCodeForCarriage reads it: while this
                /// is true that property always reports false.
                /// </summary>
                public static bool ExpenseItemOptionOnlyByAccount
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "ExpenseItemOptionOnlyByAccount", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "ExpenseItemOptionOnlyByAccount", value);
                    }
                }

                /// <summary>
                /// Defaults to true when unset, as do UseQuickbooksDocumentNumbers,
                /// ExtractQBOPrefix, AllowMissingProductCodeSales, AllowMatchingOnDescription,
                /// EnableCache and the two reload flags.
                /// </summary>
                public static bool AutomaticallyCreateNewAccounts
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "AutomaticallyCreateNewAccounts", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "AutomaticallyCreateNewAccounts", value);
                    }
                }

                /// <summary>
                /// The five Post...AsSingleItem flags are separate keys, one per document type, so
                /// each can be switched on its own; all of them read false until written.
                /// </summary>
                public static bool PostSalesInvoiceAsSingleItem
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PostSalesInvoiceAsSingleItem", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PostSalesInvoiceAsSingleItem", value);
                    }
                }

                public static bool PostSalesCreditAsSingleItem
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PostSalesCreditAsSingleItem", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PostSalesCreditAsSingleItem", value);
                    }
                }

                public static bool PostPurchaseOrderAsSingleItem
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PostPurchaseOrderAsSingleItem", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PostPurchaseOrderAsSingleItem", value);
                    }
                }

                public static bool PostPurchaseInvoiceAsSingleItem
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PostPurchaseInvoiceAsSingleItem", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PostPurchaseInvoiceAsSingleItem", value);
                    }
                }

                public static bool PostPurchaseCreditAsSingleItem
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PostPurchaseCreditAsSingleItem", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PostPurchaseCreditAsSingleItem", value);
                    }
                }

                /// <summary>
                /// Defaults to true; SaveQBODocumentNumberBackIntoGarrora is a separate key, so the
                /// two can be set in any combination and nothing here keeps them consistent.
                /// </summary>
                public static bool UseQuickbooksDocumentNumbers
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "UseQuickbooksDocumentNumbers", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "UseQuickbooksDocumentNumbers", value);
                    }
                }

                /// <summary>
                /// The stored key is SaveQBODocumentNumbersIntoGarrora, which differs from the
                /// property name; existing values are found by that key string, so it must stay as
                /// written.
                /// </summary>
                public static bool SaveQBODocumentNumberBackIntoGarrora
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "SaveQBODocumentNumbersIntoGarrora", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "SaveQBODocumentNumbersIntoGarrora", value);
                    }
                }

                public static bool ExtractQBOPrefix
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "ExtractQBOPrefix", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "ExtractQBOPrefix", value);
                    }
                }

                public static bool AllowMissingProductCodeSales
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "AllowMissingProductCodeSales", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "AllowMissingProductCodeSales", value);
                    }
                }

                public static bool AllowMatchingOnDescription
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "AllowMatchingOnDescription", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "AllowMatchingOnDescription", value);
                    }
                }

                /// <summary>
                /// The getter is a short-circuit &amp;&amp;: it returns false whenever
                /// ExpenseItemOptionOnlyByAccount is true, and the stored
                /// UseSalesProductCodeForCarriage key is read only when that flag is false. With
                /// the defaults (true and false) it returns false. After true is written here, it
                /// still reads false until ExpenseItemOptionOnlyByAccount is set to false.
                /// </summary>
                public static bool ExpenseUseSalesProductCodeForCarriage
                {
                    get
                    {
                        return !ExpenseItemOptionOnlyByAccount && Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "UseSalesProductCodeForCarriage", false);
                    }
                    // Writes the stored key regardless of ExpenseItemOptionOnlyByAccount, so a
                    // value set while that flag is true is kept and takes effect once the flag
                    // turns false.
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "UseSalesProductCodeForCarriage", value);
                    }
                }


                public static bool IncludePartRefInDesc
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "IncludePartRefInDesc", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "IncludePartRefInDesc", value);
                    }
                }
                /// <summary>
                /// The three carriage strings default to an empty string and are passed through as
                /// given; nothing here trims them, validates them or checks that the product code
                /// exists.
                /// </summary>
                public static string CarriageProductOrService_ProductCode
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "CarriageProductOrService_ProductCode", "");
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "CarriageProductOrService_ProductCode", value);
                    }
                }

                public static string CarriageProductOrService_Desc
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "CarriageProductOrService_Desc", "");
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "CarriageProductOrService_Desc", value);
                    }
                }

                public static string CarriageText
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "CarriageText", "");
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "CarriageText", value);
                    }
                }

                /// <summary>
                /// Defaults to true; the two Reload...BeforeEachPost flags that follow are
                /// independent keys and are not switched off here when this one is false.
                /// </summary>
                public static bool EnableCache
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "EnableCache", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "EnableCache", value);
                    }
                }

                public static bool ReloadContactsCacheBeforeEachPost
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "ReloadContactsCacheBeforeEachPost", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "ReloadContactsCacheBeforeEachPost", value);
                    }
                }

                public static bool ReloadStockRecordCacheBeforeEachPost
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "ReloadStockRecordCacheBeforeEachPost", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "ReloadStockRecordCacheBeforeEachPost", value);
                    }
                }

                /// <summary>
                /// The three ...FormatIncludePrefix flags (SI, SC, PO) default to false, and the
                /// matching ...FormatNumDigits values below default to 4; each setting is stored
                /// under its own key.
                /// </summary>
                public static bool QBOSIFormatIncludePrefix
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOSIFormatIncludePrefix", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOSIFormatIncludePrefix", value);
                    }
                }

                public static bool QBOSCFormatIncludePrefix
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOSCFormatIncludePrefix", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOSCFormatIncludePrefix", value);
                    }
                }

                public static bool QBOPOFormatIncludePrefix
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOPOFormatIncludePrefix", false);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOPOFormatIncludePrefix", value);
                    }
                }

                /// <summary>
                /// Read as an int with default 4; no range is enforced here, so nothing rejects a
                /// zero or negative digit count written by a caller.
                /// </summary>
                public static int QBOSIFormatNumDigits
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOSIFormatNumDigits", 4);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOSIFormatNumDigits", value);
                    }
                }

                public static int QBOSCFormatNumDigits
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOSCFormatNumDigits", 4);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOSCFormatNumDigits", value);
                    }
                }

                public static int QBOPOFormatNumDigits
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "QBOPOFormatNumDigits", 4);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "QBOPOFormatNumDigits", value);
                    }
                }

                /// <summary>
                /// Stored as the member name from ToString and parsed back with Enum.Parse; a
                /// missing, empty or unknown name throws, the empty catch swallows it and Quantity
                /// is returned. Renaming a member of eUnitOfSalePurchaseMode would make previously
                /// stored names fail to parse and read back silently as Quantity.
                /// </summary>
                public static eUnitOfSalePurchaseMode UnitOfSaleMode
                {
                    get
                    {
                        eUnitOfSalePurchaseMode toReturn = eUnitOfSalePurchaseMode.Quantity;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "UnitOfSaleMode", eUnitOfSalePurchaseMode.Quantity.ToString());

                        try
                        {
                            toReturn = (eUnitOfSalePurchaseMode)global::System.Enum.Parse(typeof(eUnitOfSalePurchaseMode), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "UnitOfSaleMode", value.ToString());
                    }
                }

                /// <summary>
                /// Same pattern and default as UnitOfSaleMode but its own key, so the sale and
                /// purchase modes are set independently.
                /// </summary>
                public static eUnitOfSalePurchaseMode UnitOfPurchaseMode
                {
                    get
                    {
                        eUnitOfSalePurchaseMode toReturn = eUnitOfSalePurchaseMode.Quantity;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "UnitOfPurchaseMode", eUnitOfSalePurchaseMode.Quantity.ToString());

                        try
                        {
                            toReturn = (eUnitOfSalePurchaseMode)global::System.Enum.Parse(typeof(eUnitOfSalePurchaseMode), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "UnitOfPurchaseMode", value.ToString());
                    }
                }

                /// <summary>
                /// SalesFieldMapping1 to 3 each store one eQBOSalesCustomFieldMapping name under
                /// its own key and default to None when unset or unparsable; nothing here stops two
                /// slots from holding the same mapping.
                /// </summary>
                public static eQBOSalesCustomFieldMapping SalesFieldMapping1
                {
                    get
                    {
                        eQBOSalesCustomFieldMapping toReturn = eQBOSalesCustomFieldMapping.None;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "SalesFieldMapping1", eQBOSalesCustomFieldMapping.None.ToString());

                        try
                        {
                            // A numeric string such as "2" is accepted by Enum.Parse and cast even
                            // when no member has that value, so only non-numeric unknown text
                            // falls back to None.
                            toReturn = (eQBOSalesCustomFieldMapping)global::System.Enum.Parse(typeof(eQBOSalesCustomFieldMapping), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "SalesFieldMapping1", value.ToString());
                    }
                }

                public static eQBOSalesCustomFieldMapping SalesFieldMapping2
                {
                    get
                    {
                        eQBOSalesCustomFieldMapping toReturn = eQBOSalesCustomFieldMapping.None;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "SalesFieldMapping2", eQBOSalesCustomFieldMapping.None.ToString());

                        try
                        {
                            toReturn = (eQBOSalesCustomFieldMapping)global::System.Enum.Parse(typeof(eQBOSalesCustomFieldMapping), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "SalesFieldMapping2", value.ToString());
                    }
                }

                public static eQBOSalesCustomFieldMapping SalesFieldMapping3
                {
                    get
                    {
                        eQBOSalesCustomFieldMapping toReturn = eQBOSalesCustomFieldMapping.None;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "SalesFieldMapping3", eQBOSalesCustomFieldMapping.None.ToString());

                        try
                        {
                            toReturn = (eQBOSalesCustomFieldMapping)global::System.Enum.Parse(typeof(eQBOSalesCustomFieldMapping), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "SalesFieldMapping3", value.ToString());
                    }
                }

                /// <summary>
                /// The purchase side has two slots, PurchaseFieldMapping1 and 2, using
                /// eQBOPurchaseCustomFieldMapping with the same parse-and-fall-back behaviour and a
                /// None default.
                /// </summary>
                public static eQBOPurchaseCustomFieldMapping PurchaseFieldMapping1
                {
                    get
                    {
                        eQBOPurchaseCustomFieldMapping toReturn = eQBOPurchaseCustomFieldMapping.None;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PurchaseFieldMapping1", eQBOPurchaseCustomFieldMapping.None.ToString());

                        try
                        {
                            toReturn = (eQBOPurchaseCustomFieldMapping)global::System.Enum.Parse(typeof(eQBOPurchaseCustomFieldMapping), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PurchaseFieldMapping1", value.ToString());
                    }
                }

                public static eQBOPurchaseCustomFieldMapping PurchaseFieldMapping2
                {
                    get
                    {
                        eQBOPurchaseCustomFieldMapping toReturn = eQBOPurchaseCustomFieldMapping.None;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("ACCOUNTS_QBO", "PurchaseFieldMapping2", eQBOPurchaseCustomFieldMapping.None.ToString());

                        try
                        {
                            toReturn = (eQBOPurchaseCustomFieldMapping)global::System.Enum.Parse(typeof(eQBOPurchaseCustomFieldMapping), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("ACCOUNTS_QBO", "PurchaseFieldMapping2", value.ToString());
                    }
                }
            }
        }
    }

}
