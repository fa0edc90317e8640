/*
 * Holds shared constants: the text names of privilege classes, reserved class names, sentinel IDs,
 * timing and retry limits, network and file settings, default audit switches and contact
 * addresses. Each public member is a C# const, so its value is copied into every assembly that
 * references it when that assembly is built, and changing one means rebuilding those assemblies as
 * well. The only state that can change at runtime is a static concurrent dictionary, which starts
 * as null; this using directive supplies its type.
 */
using System.Collections.Concurrent;

namespace Garrora
{
    public partial class TConst
    {
       // --------------------------------------------------------------------------------------------------------
        //      Privilege classes
        // --------------------------------------------------------------------------------------------------------
        public const string PrivClassAdmin                              = "Admin";
        /// <summary>
        /// Each privilege class is identified by its string value, not its constant name, so
        /// editing the text creates a different class rather than renaming this one.
        /// </summary>
        public const string PrivClassCRM                                = "CRM";
        public const string PrivClassReports                            = "Reports";
        public const string PrivClassProjects                           = "Projects";
        public const string PrivClassJobSheets                          = "Job Sheets";
        public const string PrivClassJobTemplates                       = "Job Templates";
        public const string PrivClassSales                              = "Sales";
        /// <summary>
        /// The name and the value differ here. Anything matching on text sees "Sales
        /// Invoices/Credits", which is a separate value from the plain "Credits" further down.
        /// </summary>
        public const string PrivClassInvoices                           = "Sales Invoices/Credits";
        public const string PrivClassContracts                          = "Contracts";
        public const string PrivClassNews                               = "News";
        public const string PrivClassProducts                           = "Products";
        public const string PrivClassPurchasing                         = "Purchasing";
        public const string PrivClassQuotes                             = "Quotes";
        public const string PrivClassCredits                            = "Credits";
        /// <summary>
        /// As with the invoices entry, the value "Tech Incidents" is longer than the constant name
        /// suggests.
        /// </summary>
        public const string PrivClassTech                               = "Tech Incidents";
        public const string PrivClassTools                              = "Tools";
        public const string PrivClassTasks                              = "Tasks";
        public const string PrivClassVehicles                           = "Vehicles";
        public const string PrivClassSitesAndEquipment                  = "Sites and Equipment";
        public const string PrivClassCylinders                          = "Cylinders";
        /// <summary>
        /// Keep the constant name exactly as written, with its capital R, because callers refer to
        /// it by that spelling.
        /// </summary>
        public const string PrivClassBugTRacker                         = "Bug Tracker";
        public const string PrivClassTimesheets                         = "Timesheets";
        public const string PrivClassGarroraJobs                           = "Garrora Jobs";
        /// <summary>
        /// This value repeats the text of the entry above and adds ": Jobs", so the two are
        /// distinct strings.
        /// </summary>
        public const string PrivClassGarroraJobsJobs                       = "Garrora Jobs: Jobs";
        public const string PrivClassGPS                                = "GPS";
        public const string PrivClassFGas                               = "F-Gas";
        public const string PrivClassPrinting                           = "Printing";
        public const string PrivClassDocuments                          = "Documents";
        public const string PrivClassExport                             = "Export";
        public const string PrivClassQualifications                     = "Qualifications";
        public const string PrivClassOffice365                          = "Office 365";
        public const string PrivClassCalls                              = "Calls/Callbacks";
        public const string PrivClassRemote                             = "Garrora Remote";
        /// <summary>
        /// The certification entries share an asterisk-wrapped prefix, which separates them from
        /// the plain module names above.
        /// </summary>
        public const string PrivClassCertificationLogin                 = "***CERTIFICATION*** Login";
        public const string PrivClassCertificationStaff                 = "***CERTIFICATION*** Staff";
        public const string PrivClassCertificationGeneral               = "***CERTIFICATION*** Certificates";
        public const string PrivClassCertificationReminders             = "***CERTIFICATION*** Reminders";
        public const string PrivClassCertificationAddressBook           = "***CERTIFICATION*** Address book";
        /// <summary>
        /// The remote entries share a prefix in the same style as the certification group.
        /// </summary>
        public const string PrivClassRemote2_General                    = "***REMOTE2016*** General";
        public const string PrivClassRemote2_CRM                        = "***REMOTE2016*** CRM";
        public const string PrivClassRemote2_SalesEnquiry               = "***REMOTE2016*** Sales Enquiry";
        public const string PrivClassRemote2_Quotes                     = "***REMOTE2016*** Quotes";
        public const string PrivClassRemote2_SaleOrder                  = "***REMOTE2016*** Sale Order";
        public const string PrivClassRemote2_Invoice                    = "***REMOTE2016*** Invoice";
        public const string PrivClassRemote2_Jobs                       = "***REMOTE2016*** Jobs";
        public const string PrivClassRemote2_PurchaseOrders             = "***REMOTE2016*** Purchase Orders";
        public const string PrivClassRemote2_Contracts                  = "***REMOTE2016*** Contracts";
        /// <summary>
        /// No space follows the prefix here, unlike most entries in this group. The value must stay
        /// character for character as written.
        /// </summary>
        public const string PrivClassRemote2_PlannedWorkVisits          = "***REMOTE2016***Planned Work Visits";
        public const string PrivClassRemote2_ServiceIncidents           = "***REMOTE2016*** Service Incidents";
        /// <summary>
        /// This value also has no space after the prefix.
        /// </summary>
        public const string PrivClassRemote2_Dashboard                  = "***REMOTE2016***Dashboard";
        public const string PrivClassRemote2_SiteAndEquipmentHistory    = "***REMOTE2016*** Site And Equipment History";
        public const string PrivClassRemote2_DocumentsTC                = "***REMOTE2016*** Documents / Terms and Conditions";
        /// <summary>
        /// This value also has no space after the prefix.
        /// </summary>
        public const string PrivClassRemote2_Communication              = "***REMOTE2016***Communication";
        public const string PrivClassRemote2_Reports                    = "***REMOTE2016*** Reports";
        public const string PrivClassRemote2_Timesheets                 = "***REMOTE2016*** Timesheets";
        public const string PrivClassRemote2_Diary                      = "***REMOTE2016*** Diary";
        public const string PrivClassRemote2_FGas                       = "***REMOTE2016*** F-Gas";
 
        // --------------------------------------------------------------------------------------------------------
        //      Reserved privclasses
        // --------------------------------------------------------------------------------------------------------
        public const string PrivClassServiceDesk                        = "***CLIKSERVICEDESK***";
        /// <summary>
        /// Reserved names use the same asterisk-wrapped style as the prefixed groups above but are
        /// complete values with no suffix.
        /// </summary>
        public const string PrivClassGarroraInternalTool                   = "***CLIKINTERNALTOOL***";

        // --------------------------------------------------------------------------------------------------------
        //      Miscellaneous multi-use
        // --------------------------------------------------------------------------------------------------------

        // Used to indicate that a negative counter must be used to generate new 'fake' unique IDs
        public const int    DEVICE_MODE_DATABASE_COUNTER_START       = -1000;

        /// <summary>
        /// This is 10000 milliseconds, which is 10 seconds.
        /// </summary>
        public const int    CSHARP_LOCK_TIMEOUT                     = 10000;            // in milliseconds
  
        /// <summary>
        /// This marker is paired with the sound file name on the next line.
        /// </summary>
        public const string BurpTrigger                             = @"<<BELCH>>";
        /// <summary>
        /// This is a bare file name with no folder, so it is located relative to whatever path the
        /// caller supplies.
        /// </summary>
        public const string BurpSound                               = @"burp.wav";

        /// <summary>
        /// This marker uses the same double angle-bracket style as the line above.
        /// </summary>
        public const string DevTrigger                              = @"<<DEV>>";

        /// <summary>
        /// This is a third marker in the same bracketed style.
        /// </summary>
        public const string SWTrigger                               = @"<<STARWARS>>";

        /// <summary>
        /// The sentinel ID -9999 lies well below the starting value of -1000 used by the
        /// device-mode counter.
        /// </summary>
        public const int    OBJECT_NOT_IN_DATABASE_ID               = -9999;
        /// <summary>
        /// This is a short text marker that goes with the numeric sentinel above.
        /// </summary>
        public const string OBJECT_NOT_IN_DATABASE                  = @"ONID";

        /// <summary>
        /// Because this is a const false, any branch that tests it is fixed when the code is
        /// compiled.
        /// </summary>
        public const bool   Floccinaucinihilipilificate             = false;

        /// <summary>
        /// A server whose major version number is below 9 is below this minimum.
        /// </summary>
        public const int    MinimumMajorVersionOfSQLSupported       = 9;                    // for SQL Server versions 2005, 2008, 2012, 2014, 2016, 2017, 2019

        // --------------------------------------------------------------------------------------------------------

        private const string _DEBUG_FILE                            = @"%temp%\garrora.log";

        /// <summary>
        /// The marker uses exclamation marks instead of angle brackets.
        /// </summary>
        public const string ThreadPrefixMarker                      = @"!!!THREAD!!!";

        /// <summary>
        /// This is another compile-time switch that is fixed at false.
        /// </summary>
        public const bool   ChkCoreVersionDEV                       = false;

        public const int    DATABASE_SILENT_RETRIES                 = 3;                // number of times to try database operations before giving up

        /// <summary>
        /// UDP ports run from 0 to 65535. Every build that sends or listens must embed the same
        /// value, so changing it means recompiling all of them together.
        /// </summary>
        public const int    MESSAGE_UDP_PORT                        = 1234;             // UDP port to use for internal Garrora messages

        public const int    DELETE_UNPROCESSED_INTERNAL_MESSAGES_AFTER_X_SECONDS            = 300;     // 5 mins...

        /// <summary>
        /// This is kept separate from the web value below so that the two can be tuned
        /// independently, even though both are currently 5.
        /// </summary>
        public const int    AUTO_SNOOZE_MINUTES                     = 5;            // For Garrora Jobs UI

        public const int    WEB_AUTO_SNOOZE_MINUTES                 = 5;            // For Garrora Webscheduler

        /// <summary>
        /// The verbatim @ string keeps the backslash literal. The path points at the root of drive
        /// C.
        /// </summary>
        public const string FOOBAR_FILE                             = @"c:\garrora4.foobar";

        /// <summary>
        /// This file sits beside the one above in the drive root and has its own distinct name.
        /// </summary>
        public const string NETWORK_SCAN_STOP_FOOBAR_FILE           = @"c:\garrora4.wobble";

        /// <summary>
        /// This is a literal word, not a connection string.
        /// </summary>
        public const string TEMP_DB_CONNECTION                      = @"NONE";
        public const string TEMP_DB_CONTEXT_NAME                    = @"$$$GARRORA$$$";
        /// <summary>
        /// The file name repeats the context name above literally and adds ".mdb". It is not
        /// derived from that name, so a rename must update both lines.
        /// </summary>
        public const string TEMP_DB_FILENAME                        = @"$$$GARRORA$$$.mdb";

        // --------------------------------------------------------------------------------------------------------

        private static ConcurrentDictionary< string, FlavourInfo >  _GarroraFlavours                   = null;

        // --------------------------------------------------------------------------------------------------------

        // Inline audit flags (for debugging)
        public const bool   default_AUDIT_LOCKS                     = false;
        /// <summary>
        /// Like the lock audit switch above it, each of these audit defaults is off.
        /// </summary>
        public const bool   default_AUDIT_LICENCE                   = false;
        public const bool   default_AUDIT_MESSAGEQUEUE              = false;
        public const bool   default_AUDIT_REMINDER                  = false;
        public const bool   default_AUDIT_USERLAYOUT                = false;
        /// <summary>
        /// This is the last of the audit switches, and it is also false.
        /// </summary>
        public const bool   default_AUDIT_MEMORY                    = false;

        /// <summary>
        /// Seven days is the default length of time that audit data is kept.
        /// </summary>
        public const int    default_KEEP_AUDIT_DAYS                  = 7;

        /// <summary>
        /// Unlike the audit switches, this default is on.
        /// </summary>
        public const bool   default_Threaded_Timer                  = true;

        // --------------------------------------------------------------------------------------------------------
        // Garrora audit email address.
        // --------------------------------------------------------------------------------------------------------
        public const string GARRORA_WARNING_EMAIL_ADDRESS              = @"alerts@vendor.example";

        // --------------------------------------------------------------------------------------------------------
        // Garrora solutions housing and server addresses

        public const string GARRORA_SUPPORT_EMAIL_ADDRESS              = @"support@vendor.example";
        /// <summary>
        /// This address is fixed at compile time like the other addresses in this file, so pointing
        /// at a different server requires a rebuild.
        /// </summary>
        public const string STANDARD_SOAP_SERVER                    = @"http://soap.vendor.example/";

        // --------------------------------------------------------------------------------------------------------
    }
}
