/*
 * Maps license SKU strings to a display name and a flag saying whether the license includes
 * SharePoint, using a fixed static dictionary built once when the class is first used.
 * GetLicenseInfo is the single lookup path. IncludesSharepoint layers on top of it and turns a
 * missing entry into null, so callers get a three-way answer: true, false, or unknown SKU. The
 * dictionary keys are SKU part-number strings compared with the default case-sensitive string
 * comparer. Every entry is a shared MSGraphLicenseInfo instance handed out by reference, with no
 * copying on the way out.
 */
using System.Collections.Generic;

namespace Garrora.MSGraph
{
    public static class MSGraphLicenses

    {

        /// <summary>
        /// Attempts to get the info about a license type. If the license is not defined in our dictionary will return null
        /// </summary>
        /// <param name="SKU"></param>
        /// <returns></returns>
        public static MSGraphLicenseInfo GetLicenseInfo(string SKU) 
        {
            // The lookup is exact and case-sensitive, so "enterprisepack" does not match the
            // "ENTERPRISEPACK" key and returns null. Keys in the table are not all upper case:
            // "Dynamics_365_for_Operations" matches only in that exact mixed casing. A null SKU
            // makes the Dictionary call throw ArgumentNullException rather than return null.
            if (LicenseDictionary.ContainsKey(SKU))
            {
                // The returned object is the same instance stored in the static table, not a copy.
                // Setting DescriptiveName or IncludesSharepoint on it changes what every later
                // lookup of that SKU sees for the rest of the process.
                return LicenseDictionary[SKU];
            }
            else
            {
                // Null is the only signal for "SKU not in the table". Callers must check for it
                // before reading properties, and IncludesSharepoint below depends on this null to
                // produce its own null.
                return null;
            }

        }
   
        /// <summary>
        /// Returns a nullable binary of if the license includes sharepoint
        /// If the license is not defined in our dictionary will return null
        /// </summary>
        /// <param name="SKU"></param>
        /// <returns></returns>
        public static bool? IncludesSharepoint(string SKU)

        {
            // The null-conditional operator lifts the bool to bool?, so an unknown SKU gives null
            // instead of throwing. For example, "ENTERPRISEPACK" gives true, "EMS" gives false,
            // and "NOT_A_SKU" gives null. A caller that treats null as false will count unknown
            // licenses as lacking SharePoint. The result only reflects the hand-maintained flag in
            // the table, not anything queried at run time.
            return GetLicenseInfo(SKU)?.IncludesSharepoint;
        }

        #region Classes
        /// <summary>
        /// Value holder for one table entry, nested inside the static class and public, so callers
        /// refer to it as MSGraphLicenses.MSGraphLicenseInfo. Both properties have public setters
        /// and no validation, so entries can be changed after the table is built.
        /// </summary>
        public class MSGraphLicenseInfo
        {
            /// <summary>
            /// Human-readable label for the SKU, used only as display text. It is not unique across
            /// entries: "O365_BUSINESS" and "SMB_BUSINESS" both carry "MICROSOFT 365 APPS FOR
            /// BUSINESS", and "WIN10_PRO_ENT_SUB" and "WIN10_VDA_E3" both carry "WINDOWS 10
            /// ENTERPRISE E3". Mapping a name back to a single SKU is therefore not possible.
            /// Casing of the names also varies between entries.
            /// </summary>
            public string DescriptiveName { get; set; }

            /// <summary>
            /// Plain bool per entry, defaulting to false if an initializer leaves it out. A new
            /// table entry that forgets to set it will silently report no SharePoint rather than
            /// unknown. Only an absent key yields the null "unknown" answer from
            /// IncludesSharepoint.
            /// </summary>
            public bool IncludesSharepoint { get; set; }
        }
        #endregion
        #region LicenseDefinitions
        /// <summary>
        /// https://docs.microsoft.com/en-us/mem/intune/enrollment/intune-subscription-license-types
        /// </summary>
        public static Dictionary<string, MSGraphLicenseInfo> LicenseDictionary = new Dictionary<string, MSGraphLicenseInfo>()
        {
            {
            "AAD_BASIC",

            new MSGraphLicenseInfo{
            DescriptiveName= "AZURE ACTIVE DIRECTORY BASIC",
	        IncludesSharepoint =  false}
            },
{"AAD_PREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "AZURE ACTIVE DIRECTORY PREMIUM P1",
	        IncludesSharepoint =  false}
            },
{"AAD_PREMIUM_P2",

            new MSGraphLicenseInfo{
            DescriptiveName= "AZURE ACTIVE DIRECTORY PREMIUM P2",
	        IncludesSharepoint =  false}
            },
{"ATP_ENTERPRISE",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft Defender for Office 365 (Plan 1)",
	        IncludesSharepoint =  false}
            },
{"CRMPLAN2",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT DYNAMICS CRM ONLINE BASIC",
	        IncludesSharepoint =  false}
            },
{"CRMSTANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT DYNAMICS CRM ONLINE",
	        IncludesSharepoint =  false}
            },
{"DESKLESSPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 F3",
	        IncludesSharepoint =  true}
            },
{"DEVELOPERPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E3 DEVELOPER",
	        IncludesSharepoint =  true}
            },
{"DYN365_ENTERPRISE_CUSTOMER_SERVICE",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR CUSTOMER SERVICE ENTERPRISE EDITION",
	        IncludesSharepoint =  true}
            },
{"DYN365_ENTERPRISE_P1_IW",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 P1 TRIAL FOR INFORMATION WORKERS",
	        IncludesSharepoint =  false}
            },
{"DYN365_ENTERPRISE_PLAN1",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 CUSTOMER ENGAGEMENT PLAN ENTERPRISE EDITION",
	        IncludesSharepoint =  true}
            },
{"DYN365_ENTERPRISE_SALES",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR SALES ENTERPRISE EDITION",
	        IncludesSharepoint =  true}
            },
{"DYN365_ENTERPRISE_SALES_CUSTOMERSERVICE",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR SALES AND CUSTOMER SERVICE ENTERPRISE EDITION",
	        IncludesSharepoint =  true}
            },
{"DYN365_ENTERPRISE_TEAM_MEMBERS",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR TEAM MEMBERS ENTERPRISE EDITION",
	        IncludesSharepoint =  true}
            },
{"DYN365_FINANCIALS_BUSINESS_SKU",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR FINANCIALS BUSINESS EDITION",
	        IncludesSharepoint =  false}
            },
{"DYN365_SCM",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 FOR SUPPLY CHAIN MANAGEMENT",
	        IncludesSharepoint =  false}
            },
{"DYN365_TEAM_MEMBERS",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 TEAM MEMBERS",
	        IncludesSharepoint =  true}
            },
{"Dynamics_365_for_Operations",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 UNF OPS PLAN ENT EDITION",
	        IncludesSharepoint =  false}
            },
{"DYNAMICS_365_ONBOARDING_SKU",

            new MSGraphLicenseInfo{
            DescriptiveName= "DYNAMICS 365 TALENT: ONBOARD",
	        IncludesSharepoint =  false}
            },
{"EMS",

            new MSGraphLicenseInfo{
            DescriptiveName= "ENTERPRISE MOBILITY + SECURITY E3",
	        IncludesSharepoint =  false}
            },
{"EMSPREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "ENTERPRISE MOBILITY + SECURITY E5",
	        IncludesSharepoint =  false}
            },
{"ENTERPRISEPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E3",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPACK_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 G3 GCC",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPACK_USGOV_DOD",

            new MSGraphLicenseInfo{
            DescriptiveName= "Office 365 E3_USGOV_DOD",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPACK_USGOV_GCCHIGH",

            new MSGraphLicenseInfo{
            DescriptiveName= "Office 365 E3_USGOV_GCCHIGH",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E5",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPREMIUM_FACULTY",

            new MSGraphLicenseInfo{
            DescriptiveName= "Office 365 A5 for faculty",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPREMIUM_NOPSTNCONF",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E5 WITHOUT AUDIO CONFERENCING",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEPREMIUM_STUDENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "Office 365 A5 for students",
	        IncludesSharepoint =  true}
            },
{"ENTERPRISEWITHSCAL",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E4",
	        IncludesSharepoint =  true}
            },
{"EQUIVIO_ANALYTICS",

            new MSGraphLicenseInfo{
            DescriptiveName= "Office 365 Advanced Compliance",
	        IncludesSharepoint =  false}
            },
{"EXCHANGE_S_ESSENTIALS",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE ESSENTIALS",
	        IncludesSharepoint =  false}
            },
{"EXCHANGEARCHIVE",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE ARCHIVING FOR EXCHANGE SERVER",
	        IncludesSharepoint =  false}
            },
{"EXCHANGEARCHIVE_ADDON",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE ARCHIVING FOR EXCHANGE ONLINE",
	        IncludesSharepoint =  false}
            },
{"EXCHANGEDESKLESS",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE KIOSK",
	        IncludesSharepoint =  false}
            },
{"EXCHANGEENTERPRISE",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE (PLAN 2)",
	        IncludesSharepoint =  false}
            },
{"EXCHANGEESSENTIALS",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE ESSENTIALS (ExO P1 BASED)",
	        IncludesSharepoint =  false}
            },
{"EXCHANGESTANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE (PLAN 1)",
	        IncludesSharepoint =  false}
            },
{"EXCHANGETELCO",

            new MSGraphLicenseInfo{
            DescriptiveName= "EXCHANGE ONLINE POP",
	        IncludesSharepoint =  false}
            },
{"FLOW_FREE",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT FLOW FREE",
	        IncludesSharepoint =  false}
            },
{"IDENTITY_THREAT_PROTECTION",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E5 Security",
	        IncludesSharepoint =  false}
            },
{"IDENTITY_THREAT_PROTECTION_FOR_EMS_E5",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E5 Security for EMS E5",
	        IncludesSharepoint =  false}
            },
{"INFORMATION_PROTECTION_COMPLIANCE",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E5 Compliance",
	        IncludesSharepoint =  false}
            },
{"INTUNE_A",

            new MSGraphLicenseInfo{
            DescriptiveName= "INTUNE",
	        IncludesSharepoint =  false}
            },
{"INTUNE_A_D_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT INTUNE DEVICE FOR GOVERNMENT",
	        IncludesSharepoint =  false}
            },
{"INTUNE_SMB",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT INTUNE SMB",
	        IncludesSharepoint =  false}
            },
{"IT_ACADEMY_AD",

            new MSGraphLicenseInfo{
            DescriptiveName= "MS IMAGINE ACADEMY",
	        IncludesSharepoint =  false}
            },
{"LITEPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 SMALL BUSINESS",
	        IncludesSharepoint =  true}
            },
{"LITEPACK_P2",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 SMALL BUSINESS PREMIUM",
	        IncludesSharepoint =  true}
            },
{"M365_F1",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 F1",
	        IncludesSharepoint =  true}
            },
{"M365_G3_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 G3 GCC",
	        IncludesSharepoint =  true}
            },
{"M365_SECURITY_COMPLIANCE_FOR_FLW",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 SECURITY AND COMPLIANCE FOR FLW",
	        IncludesSharepoint =  false}
            },
{"M365EDU_A1",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 A1",
	        IncludesSharepoint =  false}
            },
{"M365EDU_A3_FACULTY",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 A3 FOR FACULTY",
	        IncludesSharepoint =  true}
            },
{"M365EDU_A3_STUDENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 A3 FOR STUDENTS",
	        IncludesSharepoint =  true}
            },
{"M365EDU_A5_FACULTY",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 A5 FOR FACULTY",
	        IncludesSharepoint =  true}
            },
{"M365EDU_A5_STUDENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 A5 FOR STUDENTS",
	        IncludesSharepoint =  true}
            },
{"MCOCAP",

            new MSGraphLicenseInfo{
            DescriptiveName= "COMMON AREA PHONE",
	        IncludesSharepoint =  false}
            },
{"MCOEV",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM",
	        IncludesSharepoint =  false}
            },
{"MCOEV_DOD",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR DOD",
	        IncludesSharepoint =  false}
            },
{"MCOEV_FACULTY",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR FACULTY",
	        IncludesSharepoint =  false}
            },
{"MCOEV_GCCHIGH",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR GCCHIGH",
	        IncludesSharepoint =  false}
            },
{"MCOEV_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR GCC",
	        IncludesSharepoint =  false}
            },
{"MCOEV_STUDENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR STUDENTS",
	        IncludesSharepoint =  false}
            },
{"MCOEV_TELSTRA",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR TELSTRA",
	        IncludesSharepoint =  false}
            },
{"MCOEV_USGOV_DOD",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM_USGOV_DOD",
	        IncludesSharepoint =  false}
            },
{"MCOEV_USGOV_GCCHIGH",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM_USGOV_GCCHIGH",
	        IncludesSharepoint =  false}
            },
{"MCOEVSMB_1",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM FOR SMALL AND MEDIUM BUSINESS",
	        IncludesSharepoint =  false}
            },
{"MCOIMP",

            new MSGraphLicenseInfo{
            DescriptiveName= "SKYPE FOR BUSINESS ONLINE (PLAN 1)",
	        IncludesSharepoint =  false}
            },
{"MCOMEETADV",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 Audio Conferencing",
	        IncludesSharepoint =  false}
            },
{"MCOMEETADV_GOC",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 AUDIO CONFERENCING FOR GCC",
	        IncludesSharepoint =  false}
            },
{"MCOMEETADV_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 AUDIO CONFERENCING FOR GCC",
	        IncludesSharepoint =  false}
            },
{"MCOPSTN_5",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 DOMESTIC CALLING PLAN (120 Minutes)",
	        IncludesSharepoint =  false}
            },
{"MCOPSTN1",

            new MSGraphLicenseInfo{
            DescriptiveName= "SKYPE FOR BUSINESS PSTN DOMESTIC CALLING",
	        IncludesSharepoint =  false}
            },
{"MCOPSTN2",

            new MSGraphLicenseInfo{
            DescriptiveName= "SKYPE FOR BUSINESS PSTN DOMESTIC AND INTERNATIONAL CALLING",
	        IncludesSharepoint =  false}
            },
{"MCOPSTN5",

            new MSGraphLicenseInfo{
            DescriptiveName= "SKYPE FOR BUSINESS PSTN DOMESTIC CALLING (120 Minutes)",
	        IncludesSharepoint =  false}
            },
{"MCOPSTNC",

            new MSGraphLicenseInfo{
            DescriptiveName= "COMMUNICATIONS CREDITS",
	        IncludesSharepoint =  false}
            },
{"MCOPSTNEAU2",

            new MSGraphLicenseInfo{
            DescriptiveName= "TELSTRA CALLING FOR O365",
	        IncludesSharepoint =  false}
            },
{"MCOSTANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "SKYPE FOR BUSINESS ONLINE (PLAN 2)",
	        IncludesSharepoint =  false}
            },
{"MICROSOFT_BUSINESS_CENTER",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT BUSINESS CENTER",
	        IncludesSharepoint =  false}
            },
{"MIDSIZEPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 MIDSIZE BUSINESS",
	        IncludesSharepoint =  true}
            },
{"O365_BUSINESS",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 APPS FOR BUSINESS",
	        IncludesSharepoint =  true}
            },
{"O365_BUSINESS_ESSENTIALS",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 BUSINESS BASIC",
	        IncludesSharepoint =  true}
            },
{"O365_BUSINESS_PREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 BUSINESS STANDARD",
	        IncludesSharepoint =  true}
            },
{"OFFICESUBSCRIPTION",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 APPS FOR ENTERPRISE",
	        IncludesSharepoint =  true}
            },
{"PHONESYSTEM_VIRTUALUSER",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 PHONE SYSTEM - VIRTUAL USER",
	        IncludesSharepoint =  false}
            },
{"POWER_BI_ADDON",

            new MSGraphLicenseInfo{
            DescriptiveName= "POWER BI FOR OFFICE 365 ADD-ON",
	        IncludesSharepoint =  false}
            },
{"POWER_BI_PRO",

            new MSGraphLicenseInfo{
            DescriptiveName= "POWER BI PRO",
	        IncludesSharepoint =  false}
            },
{"POWER_BI_STANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "POWER BI (FREE)",
	        IncludesSharepoint =  false}
            },
{"POWERAPPS_INDIVIDUAL_USER",

            new MSGraphLicenseInfo{
            DescriptiveName= "POWERAPPS AND LOGIC FLOWS",
	        IncludesSharepoint =  false}
            },
{"POWERAPPS_VIRAL",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT POWER APPS PLAN 2 TRIAL",
	        IncludesSharepoint =  false}
            },
{"PROJECT_P1",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT PLAN 1",
	        IncludesSharepoint =  true}
            },
{"PROJECTCLIENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT FOR OFFICE 365",
	        IncludesSharepoint =  false}
            },
{"PROJECTESSENTIALS",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT ONLINE ESSENTIALS",
	        IncludesSharepoint =  true}
            },
{"PROJECTONLINE_PLAN_1",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT ONLINE PREMIUM WITHOUT PROJECT CLIENT",
	        IncludesSharepoint =  true}
            },
{"PROJECTONLINE_PLAN_2",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT ONLINE WITH PROJECT FOR OFFICE 365",
	        IncludesSharepoint =  true}
            },
{"PROJECTPREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT ONLINE PREMIUM",
	        IncludesSharepoint =  true}
            },
{"PROJECTPROFESSIONAL",

            new MSGraphLicenseInfo{
            DescriptiveName= "PROJECT ONLINE PROFESSIONAL",
	        IncludesSharepoint =  true}
            },
{"RIGHTSMANAGEMENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "AZURE INFORMATION PROTECTION PLAN 1",
	        IncludesSharepoint =  false}
            },
{"SHAREPOINTENTERPRISE",

            new MSGraphLicenseInfo{
            DescriptiveName= "SHAREPOINT ONLINE (PLAN 2)",
	        IncludesSharepoint =  true}
            },
{"SHAREPOINTSTANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "SHAREPOINT ONLINE (PLAN 1)",
	        IncludesSharepoint =  true}
            },
{"SMB_BUSINESS",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 APPS FOR BUSINESS",
	        IncludesSharepoint =  true}
            },
{"SMB_BUSINESS_ESSENTIALS",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 BUSINESS BASIC",
	        IncludesSharepoint =  true}
            },
{"SMB_BUSINESS_PREMIUM",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 BUSINESS STANDARD - PREPAID LEGACY",
	        IncludesSharepoint =  true}
            },
{"SPB",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 BUSINESS PREMIUM",
	        IncludesSharepoint =  true}
            },
{"SPE_E3",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT 365 E3",
	        IncludesSharepoint =  true}
            },
{"SPE_E3_USGOV_DOD",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E3_USGOV_DOD",
	        IncludesSharepoint =  true}
            },
{"SPE_E3_USGOV_GCCHIGH",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E3_USGOV_GCCHIGH",
	        IncludesSharepoint =  true}
            },
{"SPE_E5",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 E5",
	        IncludesSharepoint =  true}
            },
{"SPE_F1",

            new MSGraphLicenseInfo{
            DescriptiveName= "Microsoft 365 F3",
	        IncludesSharepoint =  true}
            },
{"SPZA_IW",

            new MSGraphLicenseInfo{
            DescriptiveName= "APP CONNECT IW",
	        IncludesSharepoint =  false}
            },
{"STANDARDPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E1",
	        IncludesSharepoint =  true}
            },
{"STANDARDWOFFPACK",

            new MSGraphLicenseInfo{
            DescriptiveName= "OFFICE 365 E2",
	        IncludesSharepoint =  true}
            },
{"STREAM",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT STREAM",
	        IncludesSharepoint =  false}
            },
{"TEAMS_EXPLORATORY",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT TEAMS EXPLORATORY",
	        IncludesSharepoint =  true}
            },
{"TEAMS_FREE",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT TEAM (FREE)",
	        IncludesSharepoint =  true}
            },
{"TOPIC_EXPERIENCES",

            new MSGraphLicenseInfo{
            DescriptiveName= "TOPIC EXPERIENCES",
	        IncludesSharepoint =  false}
            },
{"VISIOCLIENT",

            new MSGraphLicenseInfo{
            DescriptiveName= "VISIO ONLINE PLAN 2",
	        IncludesSharepoint =  false}
            },
{"VISIOCLIENT_GOV",

            new MSGraphLicenseInfo{
            DescriptiveName= "VISIO PLAN 2 FOR GCC",
	        IncludesSharepoint =  false}
            },
{"VISIOONLINE_PLAN1",

            new MSGraphLicenseInfo{
            DescriptiveName= "VISIO ONLINE PLAN 1",
	        IncludesSharepoint =  false}
            },
{"WACONEDRIVEENTERPRISE",

            new MSGraphLicenseInfo{
            DescriptiveName= "ONEDRIVE FOR BUSINESS (PLAN 2)",
	        IncludesSharepoint =  true}
            },
{"WACONEDRIVESTANDARD",

            new MSGraphLicenseInfo{
            DescriptiveName= "ONEDRIVE FOR BUSINESS (PLAN 1)",
	        IncludesSharepoint =  true}
            },
{"WIN_DEF_ATP",

            new MSGraphLicenseInfo{
            DescriptiveName= "MICROSOFT DEFENDER FOR ENDPOINT",
	        IncludesSharepoint =  false}
            },
{"WIN10_PRO_ENT_SUB",

            new MSGraphLicenseInfo{
            DescriptiveName= "WINDOWS 10 ENTERPRISE E3",
	        IncludesSharepoint =  false}
            },
{"WIN10_VDA_E3",

            new MSGraphLicenseInfo{
            DescriptiveName= "WINDOWS 10 ENTERPRISE E3",
	        IncludesSharepoint =  false}
            },
{"WIN10_VDA_E5",

            new MSGraphLicenseInfo{
            DescriptiveName= "Windows 10 Enterprise E5",
	        IncludesSharepoint =  false}
            },
{"WINDOWS_STORE",

            new MSGraphLicenseInfo{
            DescriptiveName= "WINDOWS STORE FOR BUSINESS",
	        IncludesSharepoint =  false}
            },
        };
        #endregion

    }

}
