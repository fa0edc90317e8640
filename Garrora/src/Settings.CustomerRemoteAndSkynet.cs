/*
 * Static properties here keep preferences and sync configuration in a settings store by section
 * and key, so callers read and assign them like fields while every get and set goes straight to
 * TUserSetting or TGlobalSetting. CustomerRemote and its nested classes file their values under
 * the enclosing SECTION constant, mostly through TUserSetting, while CustomerQuoteAccept,
 * EngineerSettings.FeatureON and every stored Skynet value go through TGlobalSetting, the Skynet
 * ones under the literal section "SKYNET". Each getter passes the value returned when nothing is
 * stored. Stored data is found by the key strings, not by the property names, so changing a key
 * string orphans values already saved under it. Skynet also builds its service address from a
 * stored host, or from one picked at random out of numbered URL slots, and picks the effective
 * sync version from two sources.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace Garrora
{
    public partial class Settings
    {
        public partial class CustomerRemote
        {
            /// <summary>
            /// Stored as an integer under its own key; a missing entry reads as 0, the same default
            /// that StatusFilter, CategoryFilter and CompleteFilter use.
            /// </summary>
            public static int ContractsStaffFilter {
                get => TUserSetting.Read(SECTION, "ContractsStaffFilter", 0);
                set => TUserSetting.Write(SECTION, "ContractsStaffFilter", value);
            }
            public static int QuotesStaffFilter {
                get => TUserSetting.Read(SECTION, "QuotesStaffFilter", 0);
                set => TUserSetting.Write(SECTION, "QuotesStaffFilter", value);
            }
            public static int ActiveOnHold {
                get => TUserSetting.Read(SECTION, "ActiveOnHold", 0);
                set => TUserSetting.Write(SECTION, "ActiveOnHold", value);
            }
            /// <summary>
            /// The date-range filters store a period name string; each defaults to "ThisMonth"
            /// except CommunicationsDatesFilter, which defaults to "ThisWeek".
            /// </summary>
            public static string ContractVisitsDatesFilter {
                get => TUserSetting.Read(SECTION, "ContractVisitsDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "ContractVisitsDatesFilter", value);
            }
            public static string SalesEnquiresDatesFilter {
                get => TUserSetting.Read(SECTION, "SalesEnquiresDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "SalesEnquiresDatesFilter", value);
            }
            public static string SalesOrdersDatesFilter {
                get => TUserSetting.Read(SECTION, "SalesOrdersDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "SalesOrdersDatesFilter", value);
            }
            public static string PurchaseOrdersDatesFilter {
                get => TUserSetting.Read(SECTION, "PurchaseOrdersDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "PurchaseOrdersDatesFilter", value);
            }
            public static global::System.DateTime DiaryDatesFilterStart
            {
                // The default is built on every read from the current clock: with nothing saved, a
                // read gives 1 January of the current year at midnight, and the same read after
                // New Year moves to the next year; once a value is written it no longer follows
                // the clock.
                get => TUserSetting.Read(SECTION, "DiaryDatesFilterStart", new global::System.DateTime(DateTime.Now.Year, 1, 1));
                set => TUserSetting.Write(SECTION, "DiaryDatesFilterStart", value);
            }
            /// <summary>
            /// Stored under "DEFAULT_DIARY_VIEW" rather than a key matching the property name, so
            /// stored data must be looked up by that string; falls back to "month".
            /// </summary>
            public static string DefaultDiaryView {
                get => TUserSetting.Read(SECTION, "DEFAULT_DIARY_VIEW", "month");
                set => TUserSetting.Write(SECTION, "DEFAULT_DIARY_VIEW", value);
            }
            public static global::System.DateTime DiaryDatesFilterEnd
            {
                // Paired with DiaryDatesFilterStart: the unsaved default is 31 December of the
                // current year at 00:00, so the default range runs from the first day's midnight
                // to the last day's midnight; the two ends are stored independently, and writing
                // one does not change the other.
                get => TUserSetting.Read(SECTION, "DiaryDatesFilterEnd", new global::System.DateTime(DateTime.Now.Year, 12, 31));
                set => TUserSetting.Write(SECTION, "DiaryDatesFilterEnd", value);
            }
            public static string CRMDatesFilter {
                get => TUserSetting.Read(SECTION, "CRMDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "CRMDatesFilter", value);
            }
            public static string CallBacksDatesFilter {
                get => TUserSetting.Read(SECTION, "CallBacksDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "CallBacksDatesFilter", value);
            }
            public static string CommunicationsDatesFilter {
                get => TUserSetting.Read(SECTION, "CommunicationsDatesFilter", "ThisWeek");
                set => TUserSetting.Write(SECTION, "CommunicationsDatesFilter", value);
            }
            public static string ServiceIncidentsDatesFilter {
                get => TUserSetting.Read(SECTION, "ServiceIncidentsDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "ServiceIncidentsDatesFilter", value);
            }
            public static string InvoicesDatesFilter {
                get => TUserSetting.Read(SECTION, "InvoicesDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "InvoicesDatesFilter", value);
            }
            public static string QuotesDatesFilter {
                get => TUserSetting.Read(SECTION, "QuotesDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "QuotesDatesFilter", value);
            }
            public static string ContractsDatesFilter {
                get => TUserSetting.Read(SECTION, "ContractsDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "ContractsDatesFilter", value);
            }
            public static string ReportsDatesFilter {
                get => TUserSetting.Read(SECTION, "ReportsDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "ReportsDatesFilter", value);
            }
            public static string ContractVisitsDetailsDatesFilter {
                get => TUserSetting.Read(SECTION, "ContractVisitsDetailsDatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "ContractVisitsDetailsDatesFilter", value);
            }
            /// <summary>
            /// Has its own key, separate from the per-area date filters above, so changing one of
            /// them does not affect this one; defaults to "ThisMonth".
            /// </summary>
            public static string DatesFilter {
                get => TUserSetting.Read(SECTION, "DatesFilter", "ThisMonth");
                set => TUserSetting.Write(SECTION, "DatesFilter", value);
            }
            public static int StatusFilter {
                get => TUserSetting.Read(SECTION, "StatusFilter", 0);
                set => TUserSetting.Write(SECTION, "StatusFilter", value);
            }
            public static int CategoryFilter {
                get => TUserSetting.Read(SECTION, "CategoryFilter", 0);
                set => TUserSetting.Write(SECTION, "CategoryFilter", value);
            }
            /// <summary>
            /// Unlike the other integer filters, this one and the two company name filters below
            /// default to 1 when nothing is stored.
            /// </summary>
            public static int CustomerTypeFilter {
                get => TUserSetting.Read(SECTION, "CustomerTypeFilter", 1);
                set => TUserSetting.Write(SECTION, "CustomerTypeFilter", value);
            }
            
            public static int CompanyNameFilter {
                get => TUserSetting.Read(SECTION, "CompanyNameFilter", 1);
                set => TUserSetting.Write(SECTION, "CompanyNameFilter", value);
            }
            /// <summary>
            /// Kept under its own key, so it and CompanyNameFilter can hold different values; both
            /// default to 1.
            /// </summary>
            public static int CompanyNameFilterAll {
                get => TUserSetting.Read(SECTION, "CompanyNameFilterAll", 1);
                set => TUserSetting.Write(SECTION, "CompanyNameFilterAll", value);
            }
            public static int CompleteFilter {
                get => TUserSetting.Read(SECTION, "CompleteFilter", 0);
                set => TUserSetting.Write(SECTION, "CompleteFilter", value);
            }
            /// <summary>
            /// Defaults to an empty string when no start page is saved; General.DefaultLandingPage
            /// uses a separate key ("DEFAULT_LANDING_PAGE"), and this code does not keep the two in
            /// step.
            /// </summary>
            public static string StartupPage {
                get => TUserSetting.Read(SECTION, "USER_START_PAGE", "");
                set => TUserSetting.Write(SECTION, "USER_START_PAGE", value);
            }
            /// <summary>
            /// Off until true is written under this key.
            /// </summary>
            public static bool EnableRemotePropertyManager {
                get => TUserSetting.Read(SECTION, "ENABLE_REMOTE_PROPERTY_MANAGER", false);
                set => TUserSetting.Write(SECTION, "ENABLE_REMOTE_PROPERTY_MANAGER", value);
            }

            /// <summary>
            /// Unlike the filters above, these two go through TGlobalSetting; both read as 0 when
            /// unset, and their keys are the public constants below, so other code can address the
            /// same entries.
            /// </summary>
            public class CustomerQuoteAccept
            {
                public static int AcceptStatus
                {
                    get => TGlobalSetting.Read(SECTION, ACCEPT_STATUS, 0);
                    set => TGlobalSetting.Write(SECTION, ACCEPT_STATUS, value);
                }
                public static int RejectStatus
                {
                    get => TGlobalSetting.Read(SECTION, REJECT_STATUS, 0);
                    set => TGlobalSetting.Write(SECTION, REJECT_STATUS, value);
                }

                /// <summary>
                /// The double underscore is part of the stored key, so callers that use the
                /// constant stay in step with the property.
                /// </summary>
                public const string ACCEPT_STATUS = "CUST_QUOTE_ACCEPT__ACCEPT_STATUS";
                public const string REJECT_STATUS = "CUST_QUOTE_ACCEPT__REJECT_STATUS";
            }
            /// <summary>
            /// Dashboard settings go through TUserSetting: refresh is off by default, the period
            /// defaults to 60 and the default search category id defaults to -1 when nothing is
            /// stored.
            /// </summary>
            public class Dashboard
            {
                public static bool DashboardRefreshActive
                {
                    get => TUserSetting.Read(SECTION, DASHBOARD_REFRESH_ACTIVE, false);
                    set => TUserSetting.Write(SECTION, DASHBOARD_REFRESH_ACTIVE, value);
                }
                public static int DashboardPeriod
                {
                    get => TUserSetting.Read(SECTION, DASHBOARD_PERIOD, 60);
                    set => TUserSetting.Write(SECTION, DASHBOARD_PERIOD, value);
                }
                public static int DashboardDefaultSearchCatId
                {
                    get => TUserSetting.Read(SECTION, DASHBOARD_DEFAULT_SEARCH_CAT_ID, -1);
                    set => TUserSetting.Write(SECTION, DASHBOARD_DEFAULT_SEARCH_CAT_ID, value);
                }
            /// <summary>
            /// Because these key constants are public, other code can reach the same entries in the
            /// settings store directly, without going through the properties.
            /// </summary>
            public const string DASHBOARD_REFRESH_ACTIVE = "DASHBOARD_REFRESH_ACTIVE";
                public const string DASHBOARD_PERIOD = "DASHBOARD_PERIOD";
                public const string DASHBOARD_DEFAULT_SEARCH_CAT_ID = "DASHBOARD_DEFAULT_SEARCH_CAT_ID";
                }
            /// <summary>
            /// Holds one landing page string through TUserSetting, empty when unset.
            /// </summary>
            public class General
            {
                public static string DefaultLandingPage
                {
                    get => TUserSetting.Read(SECTION, DEFAULT_LANDING_PAGE, string.Empty);
                    set => TUserSetting.Write(SECTION, DEFAULT_LANDING_PAGE, value);
                }

                public const string DEFAULT_LANDING_PAGE = "DEFAULT_LANDING_PAGE";
            }
            public class Diary
            {
                /// <summary>
                /// Defaults to "JobNumber" when no label choice has been saved.
                /// </summary>
                public static string DiaryScheduleItemLabel
                {
                    get => TUserSetting.Read(SECTION, DIARY_SCHEDULE_ITEM_LABEL, "JobNumber");
                    set => TUserSetting.Write(SECTION, DIARY_SCHEDULE_ITEM_LABEL, value);
                }

                public const string DIARY_SCHEDULE_ITEM_LABEL = "DIARY_SCHEDULE_ITEM_LABEL";
            }
            /// <summary>
            /// FeatureON is read from TGlobalSetting, while each BeforeComplete_ flag goes through
            /// TUserSetting, so the switch and the individual checks live in different stores; all
            /// of them default to false.
            /// </summary>
            public class EngineerSettings
            {
                public static bool FeatureON
                {
                    // The key is written inline with an "ENG_SETTINGS_" prefix instead of through
                    // a constant like the flags below.
                    get => TGlobalSetting.Read(SECTION, "ENG_SETTINGS_FeatureON", false);
                    set => TGlobalSetting.Write(SECTION, "ENG_SETTINGS_FeatureON", value);
                }
                public static bool BeforeComplete_AddTime
                {
                    get => TUserSetting.Read(SECTION, BEFORE_COMPLETE_ADDTIME, false);
                    set => TUserSetting.Write(SECTION, BEFORE_COMPLETE_ADDTIME, value);
                }
                public static bool BeforeComplete_CompleteActionList
                {
                    get => TUserSetting.Read(SECTION, BEFORE_COMPLETE_COMPLETEACTIONLIST, false);
                    set => TUserSetting.Write(SECTION, BEFORE_COMPLETE_COMPLETEACTIONLIST, value);
                }
                public static bool BeforeComplete_AddWorkDone
                {
                    get => TUserSetting.Read(SECTION, BEFORE_COMPLETE_ADDWORKDONE, false);
                    set => TUserSetting.Write(SECTION, BEFORE_COMPLETE_ADDWORKDONE, value);
                }
                public static bool BeforeComplete_AddSignature
                {
                    get => TUserSetting.Read(SECTION, BEFORE_COMPLETE_ADDSIGNATURE, false);
                    set => TUserSetting.Write(SECTION, BEFORE_COMPLETE_ADDSIGNATURE, value);
                }
                public static bool BeforeComplete_AddDocument
                {
                    get => TUserSetting.Read(SECTION, BEFORE_COMPLETE_ADDDOCUMENT, false);
                    set => TUserSetting.Write(SECTION, BEFORE_COMPLETE_ADDDOCUMENT, value);
                }

                /// <summary>
                /// The stored keys carry an "ENGINEER_" prefix that the constant names omit, so it
                /// is the constant's value, not its name, that must match existing stored data.
                /// </summary>
                public const string BEFORE_COMPLETE_ADDTIME = "ENGINEER_BEFORE_COMPLETE_ADDTIME";
                public const string BEFORE_COMPLETE_COMPLETEACTIONLIST = "ENGINEER_BEFORE_COMPLETE_COMPLETEACTIONLIST";
                public const string BEFORE_COMPLETE_ADDWORKDONE = "ENGINEER_BEFORE_COMPLETE_ADDWORKDONE";
                public const string BEFORE_COMPLETE_ADDSIGNATURE = "ENGINEER_BEFORE_COMPLETE_ADDSIGNATURE";
                public const string BEFORE_COMPLETE_ADDDOCUMENT = "ENGINEER_BEFORE_COMPLETE_ADDDOCUMENT";
            }
            public class FGas
            {
                /// <summary>
                /// Fixed at true, with no setter and no storage lookup, so nothing can switch it
                /// off at run time; it is distinct from Skynet.FGas, which is a stored sync flag.
                /// </summary>
                public static bool FeatureON { get { return true; } }
            }
        }

        public partial class Skynet
        {
            /// <summary>
            /// Worked out on each read rather than stored, and has no setter.
            /// </summary>
            public static double ActualSyncVersion
            {
                get
                {
                    // Any Garrora4 sync version of 5 or above wins outright; below 5, the
                    // Certificates version is used only when the application flavour's major
                    // flavour is Certification.
                    if (Skynet.Garrora4.syncVersion >= 5)
                    {
                        return Skynet.Garrora4.syncVersion;
                    }
                    else
                    {
                        // Example: with Garrora4 at 4 and Certificates at 6, a Certification
                        // flavour yields 6 and any other flavour yields 4; with Garrora4 at 5 the
                        // result is 5 whatever Certificates holds.
                        if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Certification)
                        {
                            return Skynet.Certificates.syncVersion;
                        }
                        else
                        {
                            return Skynet.Garrora4.syncVersion;
                        }
                    }
                }
            }

            /// <summary>
            /// The key is "Token-" followed by the enum member's name from ToString, so a member X
            /// gives "Token-X"; renaming an enum member changes the key and strands the token saved
            /// under the old name.
            /// </summary>
            public static void setToken(Garrora.Skynet.Sync.eSync sync, string value)
            {
                //tokens must be stored per sync
                string key = "Token-" + sync.ToString();
                TGlobalSetting.Write("SKYNET", key, value);
            }

            /// <summary>
            /// Must build the same key as setToken; passes "" as the default, so a sync with no
            /// saved token reads as an empty string.
            /// </summary>
            public static string getToken(Garrora.Skynet.Sync.eSync sync)
            {
                string key = "Token-" + sync.ToString();
                return TGlobalSetting.Read("SKYNET", key, "");
            }

            public static bool UseSSL
            {
                // Read on every URL access, so toggling it changes the scheme of the next URL
                // without touching the stored host.
                get => TGlobalSetting.Read("SKYNET", "SSL", true);
                set => TGlobalSetting.Write("SKYNET", "SSL", value);
            }
            public static string URL
            {
                get
                {
                    // The stored "URL" entry holds only the host; the scheme and the service path
                    // are added below.
                    string url = TGlobalSetting.Read("SKYNET", "URL", "");
                    try
                    {
                        // An empty entry means no server has been chosen yet: one host is picked
                        // at random from the numbered slots and written back, so later reads keep
                        // using the same server until RandomizeURL clears it.
                        if (string.IsNullOrEmpty(url))
                        {
                            List<string> servers = URLs;
                            // Next(n) returns a value from 0 to n-1, so with three hosts any of
                            // the three can be chosen; with no hosts, Next(0) gives 0 and
                            // servers[0] throws, which the empty catch absorbs, leaving url empty.
                            int r = Settings.rnd.Next(servers.Count);
                            url = servers[r];
                            TGlobalSetting.Write("SKYNET", "URL", url);
                        }
                    }
                    catch { }

                    if (String.IsNullOrEmpty(url))
                        url = TConst.REST.URL.Skynet;
                    else
                        url = (UseSSL ? "https://" : "http://") + url + "/skynetservice.svc";

                    return url;
                }
            }
            public static bool AllowRandomizedURL
            {
                get => TGlobalSetting.Read("SKYNET", "AllowRandomizedURL", true);
                set => TGlobalSetting.Write("SKYNET", "AllowRandomizedURL", value);
            }
            /// <summary>
            /// Clearing the stored host makes the next URL read pick a new random host from URLs
            /// and save it.
            /// </summary>
            public static void RandomizeURL()
            {
                TGlobalSetting.Write("SKYNET", "URL", "");
            }
            /// <summary>
            /// Expects a bare host, because the URL getter wraps whatever is stored in a scheme and
            /// "/skynetservice.svc"; passing "" has the same effect as RandomizeURL.
            /// </summary>
            public static void ManaullySetURL(string value)
            {
                TGlobalSetting.Write("SKYNET", "URL", value);
            }
            public static List<string> URLs
            {
                // "URL [000]" to "URL [100]"
                get {
                    // Slots are read in order and empty ones are skipped, so entries only in slots
                    // 000 and 005 give a two-item list in slot order.
                    List<string> urls = new List<string>();
                    for (int i = 0; i <= 100; i++)
                    {
                        // Read the URL
                        string key = "URL [" + i.ToString("D3") + "]";
                        string url = TGlobalSetting.Read("SKYNET", key, "");
                        // if URL defined add it ;
                        if (!string.IsNullOrEmpty(url)) urls.Add(url);
                    }
                    return urls;
                }

                set
                {
                    // Writes the items from slot "URL [000]" upward in list order, one slot per
                    // item; the getter reads only slots 000 to 100.
                    int position = 0;
                    foreach (string url in value)
                    {
                        string key = "URL [" + position.ToString("D3") + "]";
                        TGlobalSetting.Write("SKYNET", key, url);
                        position++;
                    }
                }
            }
            /// <summary>
            /// Walks the same 101 slots as URLs and rewrites only hosts ending in
            /// ".sync-servers.example", turning the dots before that suffix into hyphens. The host
            /// already chosen in the "URL" entry is not rewritten here.
            /// </summary>
            public static void FixSkynetURLs()
            {
                for (int i = 0; i <= 100; i++)
                {
                    string key = "URL [" + i.ToString("D3") + "]";
                    string url = TGlobalSetting.Read("SKYNET", key, "");
                    if (url != "" && url.EndsWith(".sync-servers.example"))
                    {
                        // Example: "a.b.sync-servers.example" loses the suffix to give "a.b",
                        // becomes "a-b", then gets the suffix back as "a-b.sync-servers.example";
                        // a host already in that form is written back unchanged, because it has no
                        // other dots, so running this again has no further effect.
                        string x = url.Replace(".sync-servers.example", "");
                        x = x.Replace(".", "-");
                        x += ".sync-servers.example";
                        TGlobalSetting.Write("SKYNET", key, x);
                    }
                }
            }

            public static bool FilterGUIDsUsingLINQ
            {
                get => TGlobalSetting.Read("SKYNET", "FilterGUIDsUsingLINQ", false);
                set => TGlobalSetting.Write("SKYNET", "FilterGUIDsUsingLINQ", value);
            }
            /// <summary>
            /// This stored key contains spaces, as do the cleanup and running-flag keys below, and
            /// it must be matched exactly.
            /// </summary>
            public static bool BuildQueuedDataForCleanUp
            {
                get => TGlobalSetting.Read("SKYNET", "Build Queued Data For CleanUp", true);
                set => TGlobalSetting.Write("SKYNET", "Build Queued Data For CleanUp", value);
            }
            public static bool RunQueuedDataCleanUp
            {
                get => TGlobalSetting.Read("SKYNET", "Run Queued Data CleanUp", false);
                set => TGlobalSetting.Write("SKYNET", "Run Queued Data CleanUp", value);
            }
            public static bool AvoidDuplicationHack
            {
                get => TGlobalSetting.Read("SKYNET", "AvoidDuplicationHack", false);
                set => TGlobalSetting.Write("SKYNET", "AvoidDuplicationHack", value);
            }
            public static bool UseCustomerPriceListForMaterialMerge
            {
                get => TGlobalSetting.Read("SKYNET", "UseCustomerPriceListForMaterialMerge", false);
                set => TGlobalSetting.Write("SKYNET", "UseCustomerPriceListForMaterialMerge", value);
            }
            public static bool AllowForMultiEngineerMerge
            {
                get => TGlobalSetting.Read("SKYNET", "AllowForMultiEngineerMerge", false);
                set => TGlobalSetting.Write("SKYNET", "AllowForMultiEngineerMerge", value);
            }

            public static bool AutoUnqueue
            {
                get => TGlobalSetting.Read("SKYNET", "AutoUnqueue", false);
                set => TGlobalSetting.Write("SKYNET", "AutoUnqueue", value);
            }
            /// <summary>
            /// Here and in several properties below, the unset default comes from a TConst.Skynet
            /// constant, so changing that constant changes what every unset read returns.
            /// </summary>
            public static bool AutoUnsyncCompleteJobs
            {
                get => TGlobalSetting.Read("SKYNET", "AutoUnsyncCompleteJobs", TConst.Skynet.default_AutoUnsyncCompleteJobs);
                set => TGlobalSetting.Write("SKYNET", "AutoUnsyncCompleteJobs", value);
            }
            /// <summary>
            /// The stored key is "Check messages", not the property name.
            /// </summary>
            public static bool ChkForMessages
            {
                get => TGlobalSetting.Read("SKYNET", "Check messages", TConst.Skynet.default_SyncGetMessages);
                set => TGlobalSetting.Write("SKYNET", "Check messages", value);
            }
            /// <summary>
            /// The stored key is "SendSyncNotify"; an unset read returns
            /// TConst.Skynet.default_SyncNotify.
            /// </summary>
            public static int DefaultSyncNotify
            {
                get => TGlobalSetting.Read("SKYNET", "SendSyncNotify", TConst.Skynet.default_SyncNotify);
                set => TGlobalSetting.Write("SKYNET", "SendSyncNotify", value);
            }
            public static int HttpTimeout
            {
                get => TGlobalSetting.Read("SKYNET", "HttpTimeout", 300);
                set => TGlobalSetting.Write("SKYNET", "HttpTimeout", value);
            }
            public static bool ActionLists
            {
                get => TGlobalSetting.Read("SKYNET", "SyncActionLists", TConst.Skynet.default_SyncActionLists);
                set => TGlobalSetting.Write("SKYNET", "SyncActionLists", value);
            }
            public static bool Privileges
            {
                get => TGlobalSetting.Read("SKYNET", "SyncPrivileges", TConst.Skynet.default_SyncPrivileges);
                set => TGlobalSetting.Write("SKYNET", "SyncPrivileges", value);
            }
            public static bool FGas
            {
                get => TGlobalSetting.Read("SKYNET", "SyncFGas", TConst.Skynet.default_SyncFGas);
                set => TGlobalSetting.Write("SKYNET", "SyncFGas", value);
            }
            public static bool DeleteSyncRequired
            {
                get => TGlobalSetting.Read("SKYNET", "DeleteSyncRequired", false);
                set => TGlobalSetting.Write("SKYNET", "DeleteSyncRequired", value);
            }
            public static int HoursBetweenDeleteSyncs
            {
                get => TGlobalSetting.Read("SKYNET", "HoursBetweenDeleteSyncs", TConst.Skynet.default_HoursBetweenDeleteSyncs);
                set => TGlobalSetting.Write("SKYNET", "HoursBetweenDeleteSyncs", value);
            }
            public static int DaysOfCompleteJobsToKeepOnSkynet
            {
                get => TGlobalSetting.Read("SKYNET", "DaysOfCompleteJobsToKeepOnSkynet", TConst.Skynet.default_DaysOfCompleteJobsToKeepOnSkynet);
                set => TGlobalSetting.Write("SKYNET", "DaysOfCompleteJobsToKeepOnSkynet", value);
            }
            /// <summary>
            /// CurrentStatus and CurrentProgress are plain stored strings, empty when unset; each
            /// write replaces the previous value.
            /// </summary>
            public static string CurrentStatus
            {
                get => TGlobalSetting.Read("SKYNET", "CurrentStatus", "");
                set => TGlobalSetting.Write("SKYNET", "CurrentStatus", value);
            }
            public static string CurrentProgress
            {
                get => TGlobalSetting.Read("SKYNET", "CurrentProgress", "");
                set => TGlobalSetting.Write("SKYNET", "CurrentProgress", value);
            }
            /// <summary>
            /// Not stored: true exactly when TLicence.GarroraJobsLicences is above zero, and worked
            /// out again on each read.
            /// </summary>
            public static bool ShowUI
            {
                get => (TLicence.GarroraJobsLicences > 0 ? true : false);
            }
            /// <summary>
            /// A constant true with no storage behind it.
            /// </summary>
            public static bool ShowSettings
            {
                get => true;
            }
            /// <summary>
            /// Kept in the global store rather than in memory, so it stays set until something
            /// writes false.
            /// </summary>
            public static bool CancelCurrentSync
            {
                get => TGlobalSetting.Read("SKYNET", "CancelCurrentSync", false);
                set => TGlobalSetting.Write("SKYNET", "CancelCurrentSync", value);
            }

            /// <summary>
            /// The Obsolete attribute makes the compiler warn at every use, but reads and writes
            /// still reach the store, and the value defaults to true.
            /// </summary>
            [Obsolete("Not used")]
            public static bool SyncOnlyProductsInVehicles
            {
                get => TGlobalSetting.Read("SKYNET", "SyncOnlyProductsInVehicles", true);
                set => TGlobalSetting.Write("SKYNET", "SyncOnlyProductsInVehicles", value);
            }
            [Obsolete("Not used")]
            public static bool SyncOnlyCompaniesWithJobs
            {
                get => TGlobalSetting.Read("SKYNET", "SyncOnlyCompaniesWithJobs", true);
                set => TGlobalSetting.Write("SKYNET", "SyncOnlyCompaniesWithJobs", value);
            }

            /// <summary>
            /// The stored keys are "StartOfDaySync" and, below, "EndOfDaySync"; both default to
            /// false.
            /// </summary>
            public static bool StartOfDay
            {
                get => TGlobalSetting.Read("SKYNET", "StartOfDaySync", false);
                set => TGlobalSetting.Write("SKYNET", "StartOfDaySync", value);
            }
            public static bool EndOfDay
            {
                get => TGlobalSetting.Read("SKYNET", "EndOfDaySync", false);
                set => TGlobalSetting.Write("SKYNET", "EndOfDaySync", value);
            }
            public static bool ForceSyncOnPostman
            {
                get => TGlobalSetting.Read("SKYNET", "ForceSyncOnPostman", false);
                set => TGlobalSetting.Write("SKYNET", "ForceSyncOnPostman", value);
            }
            public static bool IgnoreFarFutureJobs
            {
                get => TGlobalSetting.Read("SKYNET", "IgnoreFarFutureJobs", false);
                set => TGlobalSetting.Write("SKYNET", "IgnoreFarFutureJobs", value);
            }
            /// <summary>
            /// Stored apart from the IgnoreFarFutureJobs switch and defaults to 90 when unset.
            /// </summary>
            public static int IgnoreFarFutureJobsDays
            {
                get => TGlobalSetting.Read("SKYNET", "IgnoreFarFutureJobsDays", 90);
                set => TGlobalSetting.Write("SKYNET", "IgnoreFarFutureJobsDays", value);
            }
            /// <summary>
            /// These running flags are kept in the global store, default to false, and stay true
            /// there until something writes false.
            /// </summary>
            public static bool SkynetSyncInProgress
            {
                get => TGlobalSetting.Read("SKYNET", "Skynet Sync Running", false);
                set => TGlobalSetting.Write("SKYNET", "Skynet Sync Running", value);
            }
            public static bool SkynetDownloadInProgress
            {
                get => TGlobalSetting.Read("SKYNET", "Skynet Download Running", false);
                set => TGlobalSetting.Write("SKYNET", "Skynet Download Running", value);
            }
        }
    }
}
