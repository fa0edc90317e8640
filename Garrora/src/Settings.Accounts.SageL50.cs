/*
 * Exposes accounts-integration options as static properties that keep no state of their own: every
 * get calls a Read and every set calls a Write at once. Every Sage200 member, and the nominal,
 * prefix, mapping and several flag members of SageL50, go through Data.TGlobalSetting under
 * ACCOUNTS_SAGE200 or ACCOUNTS_SAGE50. Those writes pass DONTLock and true. Connection details and
 * most posting switches go through Data.TUserMachineSetting, whose Write takes only section, key
 * and value. Enum options are stored as member names and parsed back, with a fixed member returned
 * when parsing throws. Apart from those names, only the password is changed on the way in and out,
 * through Core.TCrypt.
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
                /// Neither member has an explicit value, so Engineer is 0 and Default is 1. The
                /// enum options in this file are saved with ToString, which writes the member name,
                /// so renaming a member would stop text saved under the old name from parsing.
                /// </summary>
                public enum eLabourNominalOption
                {
                    /// <summary>
                    /// As the first member, this is also what default(eLabourNominalOption) yields.
                    /// </summary>
                    Engineer,
                    Default
                }

                /// <summary>
                /// String setting for Sage 200 with an empty default. The getter and setter name
                /// the same section and key text, and both must change together or a write will no
                /// longer be seen by the read.
                /// </summary>
                public static string MaterialsPurchaseNominalDept
                {
                    get
                    {
                        // The ACCOUNTS_SAGE200 section keeps this key apart from the
                        // ACCOUNTS_SAGE50 keys below. So SageL50.MaterialsPurchaseNominal, whose
                        // key text differs only by the trailing word, is a separate stored value.
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Materials Purchase Nominal Dept", "");
                    }
                    set
                    {
                        // DONTLock and true are the same pair passed by every TGlobalSetting.Write
                        // in this file. Changing them here alone would make this setting the only
                        // one written differently.
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Materials Purchase Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Same pattern and section as the materials department above, under its own key.
                /// </summary>
                public static string CarriagePurchaseNominalDept
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "Carriage Purchase Nominal Dept", "");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "Carriage Purchase Nominal Dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Unlike its two neighbours, the key text here has no spaces and matches the
                /// property name. Any other code reading it must use that exact text.
                /// </summary>
                public static bool AutoCreateAccountsForBlankAccountNumbers
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE200", "AutoCreateAccountsForBlankAccountNumbers", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE200", "AutoCreateAccountsForBlankAccountNumbers", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }
            }

            public partial class SageL50
            {
                /// <summary>
                /// Held through TUserMachineSetting rather than the global store, as are Username
                /// and Password. Its Write therefore takes no lock mode or trailing flag.
                /// </summary>
                public static string Path
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Sage 50 Path", "");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Sage 50 Path", value);
                    }
                }

                /// <summary>
                /// Read and written under the same section as Path, with an empty default.
                /// </summary>
                public static string Username
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Sage 50 Username", "");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Sage 50 Username", value);
                    }
                }

                /// <summary>
                /// What is stored is the output of EncryptText, never the plain value, and the
                /// getter reverses it with DecryptText. Both calls name ePurpose.Sage50Password,
                /// and the two must keep naming the same purpose for a value written here to read
                /// back. The false third argument to EncryptText has no counterpart on the decrypt
                /// side.
                /// </summary>
                public static string Password
                {
                    get
                    {
                        // When nothing has been stored, the default string itself is handed to
                        // DecryptText, so what an unset password reads as is decided by
                        // DecryptText, not by this class.
                        return Core.TCrypt.DecryptText(Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Sage 50 Password", ""), Core.TCrypt.ePurpose.Sage50Password);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Sage 50 Password", Core.TCrypt.EncryptText(value, Core.TCrypt.ePurpose.Sage50Password, false));
                    }
                }

                /// <summary>
                /// Kept in the global store with a DONTLock write, unlike most of the posting
                /// switches below, which use TUserMachineSetting. Defaults to false.
                /// </summary>
                public static bool AllowTickPosted
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "ALLOWTICKPOSTED", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "ALLOWTICKPOSTED", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global boolean under ACCOUNTS_SAGE50, defaulting to false when nothing is
                /// stored.
                /// </summary>
                public static bool DisableProjectLink
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Disable project link", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Disable project link", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// When a new account is created by garrora's Sage connection, should it be created in sage too?
                /// </summary>
                public static bool AutoCreateNewAccounts
                {
                    get
                    {
                        // One of the few flags in this class that defaults to true. A machine with
                        // no stored value reads it as enabled until false is written.
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Automatically Create New Accounts", true);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Automatically Create New Accounts", value);
                    }
                }

                /// <summary>
                /// Defaults to false. It is stored separately from SynchroniseNumbers, and nothing
                /// in this class ties the two together or stops both from being set.
                /// </summary>
                public static bool UseGarroraNumbers
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Use Garrora Numbers", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Use Garrora Numbers", value);
                    }
                }

                /// <summary>
                /// Defaults to true, unlike UseGarroraNumbers just above.
                /// </summary>
                public static bool SynchroniseNumbers
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Synchronise Numbers", true);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Synchronise Numbers", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool PostAsProductInvoice
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "PostAsProductInvoice", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "PostAsProductInvoice", value);
                    }
                }

                /// <summary>
                /// Enum setting saved as text. The getter falls back to Record on any parse
                /// failure. The same read, parse and fallback shape is repeated for
                /// InternalRefOption, LabourNominalOption, PostingTextOption and the three address
                /// mappings.
                /// </summary>
                public static ePostMethod PostMethod
                {
                    get
                    {
                        // Preset so that both an absent value and a failed parse end at Record.
                        // The catch below leaves Result untouched.
                        ePostMethod Result = ePostMethod.Record;

                        // The default handed to Read is the name of the same member Result starts
                        // as, so an unset key parses cleanly to Record rather than relying on the
                        // catch.
                        string Encoded = Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Posting Method", ePostMethod.Record.ToString());

                        try
                        {
                            // This Enum.Parse overload is case sensitive. A stored "record" throws
                            // and the getter returns Record. It also accepts numeric text, so a
                            // stored "1" becomes member value 1. The bare catch swallows any
                            // exception, including one for a null or empty string.
                            Result = (ePostMethod)Enum.Parse(typeof(ePostMethod), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        // ToString writes the member name, which is what the getter parses back.
                        // If the value is outside the declared members, ToString writes its number
                        // instead, and Parse also accepts that.
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Posting Method", value.ToString());
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool AllowRePost
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Allow repost", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Allow repost", value);
                    }
                }

                /// <summary>
                /// Zero-value switch for sales invoices. Invoice credits and POs each have their
                /// own separate key below.
                /// </summary>
                public static bool AllowZeroValueItemsForSalesInvoice
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Allow Zero Value Items on Sales Invoice", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Allow Zero Value Items on Sales Invoice", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool PostRecordsAsPrinted
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Set posted records as printed", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Set posted records as printed", value);
                    }
                }

                /// <summary>
                /// Single-item switch for invoices and credits together. POs, PIs and PCs each have
                /// their own flag further down.
                /// </summary>
                public static bool PostInvoiceCreditAsSingleItem
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post invoice/credit as single item", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post invoice/credit as single item", value);
                    }
                }

                /// <summary>
                /// Separate key from the sales-invoice zero-value flag above, so the two can be set
                /// differently.
                /// </summary>
                public static bool AllowZeroValueItemsForInvoiceCredits
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Allow Zero Value Items on Invoice Credit", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Allow Zero Value Items on Invoice Credit", value);
                    }
                }

                /// <summary>
                /// The site and job description flags are stored independently. Both may be true,
                /// and this class sets no precedence between them.
                /// </summary>
                public static bool InvoiceUseSiteDesc
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Use site description if available", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Use site description if available", value);
                    }
                }

                /// <summary>
                /// Companion to InvoiceUseSiteDesc, also defaulting to false.
                /// </summary>
                public static bool InvoiceUseJobDesc
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Use job description if available", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Use job description if available", value);
                    }
                }

                /// <summary>
                /// This and the four text settings after it each have their own key and a non-empty
                /// default. A machine with nothing stored reads the default text.
                /// </summary>
                public static string InvoiceText
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Invoice text", "Garrora Invoice");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Invoice text", value);
                    }
                }

                /// <summary>
                /// Default text for credits when nothing is stored.
                /// </summary>
                public static string CreditText
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Credit text", "Garrora Credit");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Credit text", value);
                    }
                }

                /// <summary>
                /// Default text for POs when nothing is stored.
                /// </summary>
                public static string POText
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "PO text", "Garrora PO");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "PO text", value);
                    }
                }

                /// <summary>
                /// Default text for PIs when nothing is stored.
                /// </summary>
                public static string PIText
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "PI text", "Garrora PI");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "PI text", value);
                    }
                }

                /// <summary>
                /// Default text for PCs when nothing is stored.
                /// </summary>
                public static string PCText
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "PC text", "Garrora PC");
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "PC text", value);
                    }
                }

                /// <summary>
                /// PO counterpart of PostInvoiceCreditAsSingleItem, default false.
                /// </summary>
                public static bool PostPOAsSingleItem
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post PO as single item", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post PO as single item", value);
                    }
                }

                /// <summary>
                /// Zero-value switch for POs, separate from the invoice and credit keys.
                /// </summary>
                public static bool AllowZeroValueItemsForPO
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Allow Zero Value Items on PO", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Allow Zero Value Items on PO", value);
                    }
                }

                /// <summary>
                /// Key text matches the property name exactly, unlike most keys in this class.
                /// </summary>
                public static bool UsePOItemProductCodeOverPartRef
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "UsePOItemProductCodeOverPartRef", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "UsePOItemProductCodeOverPartRef", value);
                    }
                }

                /// <summary>
                /// PI single-item switch, default false.
                /// </summary>
                public static bool PostPIAsSingleItem
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post PI as single item", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post PI as single item", value);
                    }
                }

                /// <summary>
                /// PC single-item switch, default false.
                /// </summary>
                public static bool PostPCAsSingleItem
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post PC as single item", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post PC as single item", value);
                    }
                }

                /// <summary>
                /// Same parse-with-fallback shape as PostMethod, held per user and machine, with
                /// ItemNumber as the fallback.
                /// </summary>
                public static eInternalRefOption InternalRefOption
                {
                    get
                    {
                        // Preset so that both a missing key and a parse failure return ItemNumber.
                        eInternalRefOption Result = eInternalRefOption.ItemNumber;

                        // Uses the ItemNumber name as the Read default, matching the preset above.
                        string Encoded = Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Internal ref option", eInternalRefOption.ItemNumber.ToString());

                        try
                        {
                            // Case-sensitive parse. Any exception is swallowed, leaving
                            // ItemNumber.
                            Result = (eInternalRefOption)Enum.Parse(typeof(eInternalRefOption), Encoded);
                        }
                        catch { }


                        return Result;
                    }
                    set
                    {
                        // Saves the member name, so renaming a member makes earlier saved text
                        // fall back to ItemNumber.
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Internal ref option", value.ToString());
                    }
                }

                /// <summary>
                /// Part-ref flag for invoices and credits. POs, PIs and PCs have their own part-ref
                /// keys further down.
                /// </summary>
                public static bool IncludePartRefInInvoiceCreditItemDescription
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include part ref in invoice and credit item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include part ref in invoice and credit item description", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false. The key text matches the property
                /// name.
                /// </summary>
                public static bool CheckSageForAccountCodes
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "CheckSageForAccountCodes", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "CheckSageForAccountCodes", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool IncludeJobNumberInItemDetail
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include job number in item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include job number in item description", value);
                    }
                }

                /// <summary>
                /// Defaults to false. The UseOurRef flag below is a separate key.
                /// </summary>
                public static bool IncludeOrderNumberInItemDetail
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include order number in item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include order number in item description", value);
                    }
                }

                /// <summary>
                /// Defaults to true while IncludeOrderNumberInItemDetail defaults to false. The two
                /// are stored separately and nothing here links them.
                /// </summary>
                public static bool IncludeOrderNumberInItemDetail_UseOurRef
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include order number in item description UseOurRef", true);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include order number in item description UseOurRef", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool IncludeSiteAddressInItemDetail
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include site address in item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include site address in item description", value);
                    }
                }

                /// <summary>
                /// Per user and machine boolean, default false.
                /// </summary>
                public static bool OurRefToOrderNo
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Our ref to order no", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Our ref to order no", value);
                    }
                }

                /// <summary>
                /// Invoice prefix flag. The credit flag below has its own key and can differ.
                /// </summary>
                public static bool PostPrefixWithInvoiceNo
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post prefix with invoice no", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post prefix with invoice no", value);
                    }
                }

                /// <summary>
                /// Credit counterpart of PostPrefixWithInvoiceNo, default false.
                /// </summary>
                public static bool PostPrefixWithCreditNo
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Post prefix with credit no", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Post prefix with credit no", value);
                    }
                }

                /// <summary>
                /// Part-ref flag for POs, separate from the PI and PC flags that follow.
                /// </summary>
                public static bool IncludePartRefInPOItemDescription
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include part ref in PO item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include part ref in PO item description", value);
                    }
                }

                /// <summary>
                /// Part-ref flag for PIs, default false.
                /// </summary>
                public static bool IncludePartRefInPIItemDescription
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include part ref in PI item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include part ref in PI item description", value);
                    }
                }

                /// <summary>
                /// Part-ref flag for PCs, default false.
                /// </summary>
                public static bool IncludePartRefInPCItemDescription
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Include part ref in PC item description", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Include part ref in PC item description", value);
                    }
                }

                /// <summary>
                /// The key text differs from the property name, so the stored entry is found under
                /// that shorter text.
                /// </summary>
                public static bool AppendJobActualWorkDoneToFirstLine
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Append job work done", false);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Append job work done", value);
                    }
                }

                /// <summary>
                /// Defaults to true, so the setting reads as enabled until false is written.
                /// </summary>
                public static bool EnableNominalCodeDropdown
                {
                    get
                    {
                        return Data.TUserMachineSetting.Read("ACCOUNTS_SAGE50", "Enable nominal dropdown", true);
                    }
                    set
                    {
                        Data.TUserMachineSetting.Write("ACCOUNTS_SAGE50", "Enable nominal dropdown", value);
                    }
                }

                /// <summary>
                /// The sales nominal codes from here to Travel are strings in the global store, and
                /// every one has the same default code text. Until a category is set, all of them
                /// return that one shared code.
                /// </summary>
                public static string GeneralSalesNominal
                {
                    get
                    {
                        // Returned as a string, with no check in this class that the text is a
                        // valid code.
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "General Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "General Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string ProductSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Product Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Product Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default. LabourNominalOption below is a
                /// separate global setting.
                /// </summary>
                public static string EngineerSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Engineer Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Engineer Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string CarriageSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Carriage Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Carriage Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string LabourSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Labour Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Labour Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string MaterialsSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Materials Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Materials Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string MiscSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Misc Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Misc Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string CalloutSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Callout Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Callout Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared sales default.
                /// </summary>
                public static string MileageSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Mileage Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Mileage Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Last of the sales nominals, with the same shared default.
                /// </summary>
                public static string TravelSalesNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Travel Sales Nominal", "4000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Travel Sales Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// The four purchase nominals share a default code text of their own, distinct from
                /// the sales default. With nothing stored, every purchase category returns the same
                /// code.
                /// </summary>
                public static string GeneralPurchaseNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "General Purchase Nominal", "5000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "General Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global string with the shared purchase default.
                /// </summary>
                public static string ProductPurchaseNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Product Purchase Nominal", "5000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Product Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Stored under ACCOUNTS_SAGE50. It is distinct from the Sage200 department key of
                /// similar text, which lives under ACCOUNTS_SAGE200.
                /// </summary>
                public static string MaterialsPurchaseNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Materials Purchase Nominal", "5000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Materials Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Last of the purchase nominals, with the same shared default.
                /// </summary>
                public static string CarriagePurchaseNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Carriage Purchase Nominal", "5000");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Carriage Purchase Nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Enum option in the global store, unlike PostMethod and InternalRefOption, which
                /// are per user and machine. Engineer is both the preset and the Read default.
                /// </summary>
                public static eLabourNominalOption LabourNominalOption
                {
                    get
                    {
                        // Preset so that both a failed parse and an absent key return Engineer.
                        eLabourNominalOption Result = eLabourNominalOption.Engineer;

                        // Passes the Engineer name as the default, matching the preset.
                        string Encoded = Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Labour nominal code option", eLabourNominalOption.Engineer.ToString());

                        try
                        {
                            // Case-sensitive parse. Any exception leaves Engineer in place.
                            Result = (eLabourNominalOption)Enum.Parse(typeof(eLabourNominalOption), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        // Written as the member name with the same DONTLock and true pair as the
                        // other global writes.
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Labour nominal code option", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global prefix text with a non-empty default label, returned as stored.
                /// </summary>
                public static string JobNoPrefix
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Job no prefix", "Job Number:");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Job no prefix", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// This Read passes two extra arguments, false and string.Empty, and is the only
                /// five-argument Read in this file. Its behaviour can therefore differ from the
                /// three-argument reads around it.
                /// </summary>
                public static string CustOrderNoPrefix
                {
                    get
                    {
                        // The default label applies when nothing is stored. How the two extra
                        // arguments affect that is decided inside TGlobalSetting.Read.
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Customer order no prefix", "Customer Order Number:", false, string.Empty);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Customer order no prefix", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global prefix text with its own default label.
                /// </summary>
                public static string SiteAddressPrefix
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Site address prefix", "Site Address:");
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Site address prefix", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global boolean that defaults to true, one of the few in the global store with
                /// that default.
                /// </summary>
                public static bool PostDeliveryAddressDescription
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Post delivery address description", true);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Post delivery address description", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global enum option falling back to SpaceSeparated, using the same preset,
                /// named-default and swallowed-exception shape as the other enum options.
                /// </summary>
                public static ePostingTextOption PostingTextOption
                {
                    get
                    {
                        // Preset so that a failed parse or a missing key gives SpaceSeparated.
                        ePostingTextOption Result = ePostingTextOption.SpaceSeparated;

                        string Encoded = Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Posting text option", ePostingTextOption.SpaceSeparated.ToString());

                        try
                        {
                            // Case-sensitive parse. Any exception keeps SpaceSeparated.
                            Result = (ePostingTextOption)Enum.Parse(typeof(ePostingTextOption), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        // Stores the member name in the global store with DONTLock and true.
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Posting text option", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// The company nominal and company department flags are separate keys, and either
                /// can be on without the other.
                /// </summary>
                public static bool UseCompanyNominal
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Use company nominal", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Use company nominal", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global boolean, default false.
                /// </summary>
                public static bool UseCompanyDept
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Use company dept", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Use company dept", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Global boolean, default false.
                /// </summary>
                public static bool ShowAllNominals
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Show all nominals", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Show all nominals", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Key text matches the property name. Global boolean, default false.
                /// </summary>
                public static bool CreateStockTransactionsSalesInvoice
                {
                    get
                    {
                        return Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "CreateStockTransactionsSalesInvoice", false);
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "CreateStockTransactionsSalesInvoice", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Reads which Garrora address field feeds the first Sage line, stored globally by
                /// member name.
                /// </summary>
                public static eGarroraAddressField AddressMapping_SageLine1
                {
                    get
                    {
                        eGarroraAddressField Result = eGarroraAddressField.Line1;

                        // Passes the Line1 name as the default, matching the preset above.
                        string Encoded = Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Address field mapping Line1", eGarroraAddressField.Line1.ToString());

                        try
                        {
                            // Each Sage address line defaults to the Garrora line of the same
                            // number, so an unset or unparsable mapping is a straight one-to-one
                            // copy. Nothing here stops two Sage lines from mapping to the same
                            // Garrora field.
                            Result = (eGarroraAddressField)Enum.Parse(typeof(eGarroraAddressField), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        // Writes the member name. A renamed member would make saved text fail to
                        // parse and fall back to Line1.
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Address field mapping Line1", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                public static eGarroraAddressField AddressMapping_SageLine2
                {
                    get
                    {
                        // The default maps Sage line 2 to Garrora Line2, as with line 1.
                        eGarroraAddressField Result = eGarroraAddressField.Line2;

                        // Passes the Line2 name as the default, so an unset key parses straight to
                        // Line2.
                        string Encoded = Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Address field mapping Line2", eGarroraAddressField.Line2.ToString());

                        try
                        {
                            // Case-sensitive parse. Any exception leaves Line2.
                            Result = (eGarroraAddressField)Enum.Parse(typeof(eGarroraAddressField), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        // Stores the member name globally with DONTLock and true.
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Address field mapping Line2", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                /// <summary>
                /// Same shape as the other two mappings, under its own key.
                /// </summary>
                public static eGarroraAddressField AddressMapping_SageLine3
                {
                    get
                    {
                        // The default maps Sage line 3 to Garrora Line3. Only three Sage lines
                        // are configurable in this class.
                        eGarroraAddressField Result = eGarroraAddressField.Line3;

                        // Passes the Line3 name as the default, so an unset key parses straight to
                        // Line3.
                        string Encoded = Data.TGlobalSetting.Read("ACCOUNTS_SAGE50", "Address field mapping Line3", eGarroraAddressField.Line3.ToString());

                        try
                        {
                            // Case-sensitive parse. Any exception leaves Line3.
                            Result = (eGarroraAddressField)Enum.Parse(typeof(eGarroraAddressField), Encoded);
                        }
                        catch { }

                        return Result;
                    }
                    set
                    {
                        Data.TGlobalSetting.Write("ACCOUNTS_SAGE50", "Address field mapping Line3", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }
            }
        }
    }
}
