/*
 * Holds the fixed names, SQL column type fragments, storage file names, session keys, demo limits
 * and mail defaults that the rest of the program refers to through TConst. Two nested classes do
 * work beyond holding values. ClientService builds the transport service address on demand from
 * the database configuration in the context it was given. ObjectDescription records how one
 * database table or view is described, derives a readable name when none is passed, and adds a
 * view's table list to TConst.TablesInViews. The enums rely on implicit numbering, so their first
 * member is the default value.
 */
namespace Garrora
{
    public partial class TConst
    {
        /// <summary>
        /// Keeps only the context it was built with and computes the service address from it each
        /// time Url is read, so nothing is cached between reads.
        /// </summary>
        public class ClientService
        {
            const string _server = "";
            const string _service = "transport.asmx";

            public ClientService(TContext.TContextInfo ci)
            {
                _ci = ci;
            }

            public string Url { 
                get
                {
                    // The server text is joined to the service name with no separator, so it must
                    // carry its own trailing separator: "svc/" gives "svc/transport.asmx", but
                    // "svc" gives "svctransport.asmx". A null Server is not equal to "" and takes
                    // this branch, yet concatenating null yields just "transport.asmx", the same
                    // as the empty case.
                    if (_ci.DbConfig.Server != "")
                        return _ci.DbConfig.Server + _service;
                    else
                        return _service;
                } 
            }

            TContext.TContextInfo _ci;
        }

        /// <summary>
        /// Display texts for the classification lists; code that looks a list up by name must use
        /// the exact text, including spacing and case.
        /// </summary>
        public class InternalClassificationNames
        {
            public const string DOCUMENTSTATUS = "Document Status";
            public const string ADDRESSTYPES = "Address Type";
            public const string ADDRESSTYPES2 = "Address Type 2";
            public const string BUSINESSTYPES = "Business Type";
            public const string DEPARTMENTS = "Department";
            public const string CONTACTTYPES = "Contact Type";
            public const string COMPANY_STATUS = "Company Status";

            /// <summary>
            /// STAFFRECORDTYPES ("Staff Record") and STAFFRECORDTYPE further down ("Staff Record
            /// Type") are different strings and name different lists.
            /// </summary>
            public const string STAFFRECORDTYPES = "Staff Record";
            public const string STAFFDEPARTMENT = "Staff Department";

            public const string EQUIPMENTCATEGORY = "Equipment Category";

            public const string JOBSHEETSTATUS = "Job Status";
            public const string JOBSHEETITEMSTATUS = "Job Item Status";
            public const string JOBSHEETCATEGORY = "Job Category";
            public const string JOBSHEETFAULTCODE = "Job Fault Code";

            public const string POCATEGORY = "PO Category";
            public const string PICATEGORY = "PI Category";

            public const string CONTRACTTYPE = "Contract Type";
            public const string CONTRACTLEVEL = "Contract Level";

            public const string SERVICEINCIDENTSTATUS = "Service Incident Status";
            public const string SERVICEINCIDENTPRIORITY = "Service Incident Priority";

            public const string FGASACTIONTYPE = "F-Gas Action Type";
            public const string REFRIGERANT = "Refrigerant";
            public const string PRESSURETYPE = "Pressure Type";
            public const string TOOLRECORDACTIONTYPE = "Tool Record Action Type";

            /// <summary>
            /// Unlike the plain names above, these four carry a trailing identifier inside the same
            /// string, so the whole text, identifier included, is the name and any changed
            /// character gives a different one.
            /// </summary>
            public const string WORKRATECLASSIFICATION = "Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f";
            public const string TRAVELRATECLASSIFICATION = "Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57";
            public const string MILEAGERATECLASSIFICATION = "Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410";
            public const string CALLOUTCLASSIFICATION = "Callout Classification 5155deef-ce22-48a6-9872-30637da3b690";

            public const string TASKSTATUS = "Task Status";
            public const string TASKPRIORITY = "Task Priority";

            public const string PROJECTTYPE = "Project Type";
            public const string PROJECTSTATUS = "Project Status";

            public const string SALESORDERCATEGORY = "Sales Order Category";
            public const string SALESORDERITEMSTATUS = "Sales Item Status";

            public const string INVOICECATEGORY = "Invoice Category";
            public const string QUOTECATEGORY = "Quote Category";
            public const string QUOTESTATUS = "Quote Status";

            public const string SALESCALLSTATUS = "Sales Call Status";
            public const string SALESCALLTYPE = "Sales Call Type";
            public const string SALESCALLSOURCE = "Sales Call Source";
            public const string SALESCALLCAMPAIGN = "Sales Call Campaign";

            public const string TECHINCIDENT_CATEGORIES = "TechIncident Category";
            public const string GENERALINCIDENT_PRIORITY = "General Incident Priority";
            public const string TECHINCIDENT_FAULT = "Tech Incident Fault";
            public const string TECHINCIDENT_STATUS = "Tech Incident Status";
            public const string TECHINCIDENT_FAULTCODE = "Tech Incident Fault Code";
            public const string TECHINCIDENT_GROUPASSIGNMENT = "Tech Incident Dept";

            public const string TICKET_STATUS = "Ticket Status";
            public const string TICKET_TYPE = "Ticket Type";
            public const string TICKET_TEAM = "Ticket Team";
            public const string TICKET_PRIORITY = "Ticket Priority";
            public const string TICKET_RESOLUTION = "Ticket Resolution";
            public const string TICKET_KB_STATUS = "Ticket KB Status";
            public const string TICKET_KB_CATEGORY = "Ticket KB Category";

            public const string COMMUNICATION_TYPES = "Communication Type";
            public const string PAYMENTTYPES = "Payment Type";

            public const string VEHICLECATEGORIES = "Vehicle Category";
            public const string VEHICLEFUELTYPES = "Fuel Type";
            public const string VEHICLEPURCHASETYPES = "Vehicle Purchase Type";
            public const string VEHICLERECORDACTIONTYPE = "Vehicle record action type";
            public const string STAFFRECORDTYPE = "Staff Record Type";

            public const string BUG_STATUS = "Bug Status";
            public const string BUG_TYPE = "Bug Type";
            public const string BUG_APP = "Bug Application";

            public const string REGULATION_TITLE = "Regulation Title";
            public const string REGULATION_DESCRIPTION = "Regulation Description";
            /// <summary>
            /// The _IDENTIFIER constants hold upper-case keys, while the similarly named constants
            /// below hold display text; for example ELLATRA_ACCOUNT_NUMBER holds "ELLATRA Account
            /// Number", whereas ELLATRA_ACCOUNT_NUMBER_IDENTIFIER holds the text
            /// "ELLATRA_ACCOUNT_NUMBER".
            /// </summary>
            public const string ELLATRA_ACCOUNT_NUMBER_IDENTIFIER = "ELLATRA_ACCOUNT_NUMBER";
            public const string ELLATRA_REGISTRATION_NUMBER_IDENTIFIER = "ELLATRA_REGISTRATION_NUMBER";
            public const string ELLATRA_BRANCH_NUMBER_IDENTIFIER = "ELLATRA_BRANCH_NUMBER";
            public const string ELLATRA_ENROLMENT_NUMBER_IDENTIFIER = "ELLATRA_ENROLMENT_NUMBER";
            public const string CUSTOMERTYPE_INSTALLER_IDENTIFIER = "CUSTOMERTYPE_INSTALLER";
            public const string CUSTOMERTYPE_SUBCONTRACTOR_IDENTIFIER = "CUSTOMERTYPE_SUBCONTRACTOR";
            public const string CUSTOMERTYPE_DESIGNER_IDENTIFIER = "CUSTOMERTYPE_DESIGNER";
            public const string CUSTOMERTYPE_INSTALLER = "Installer";
            public const string CUSTOMERTYPE_SUBCONTRACTOR = "Subcontractor";
            public const string CUSTOMERTYPE_DESIGNER = "Designer";
            public const string ELLATRA_ACCOUNT_NUMBER = "ELLATRA Account Number";
            public const string ELLATRA_REGISTRATION_NUMBER = "ELLATRA Registration Number";
            public const string ELLATRA_BRANCH_NUMBER = "ELLATRA Branch Number";
            public const string ELLATRA_ENROLMENT_NUMBER = "ELLATRA Enrolment Number";
            public const string COMPULSORY_ACTIONLIST_TYPE = "Compulsory Action List type";
        }

        /// <summary>
        /// Column type fragments in SQL Server syntax; every fragment except HTML ends in NULL, so
        /// columns built from them accept nulls.
        /// </summary>
        public class DataBaseFieldTypes
        {
            /// <summary>
            /// Precision 18 with scale 2 leaves 16 digits before the point, so the largest value is
            /// 9999999999999999.99; MONEY, ITEM_ORDER and STOCK_LEVEL use the same text.
            /// </summary>
            public const string DECIMAL = "[decimal](18,2) NULL";
            /// <summary>
            /// Scale 6 within precision 22 also leaves 16 integer digits, the same range as DECIMAL
            /// but with four more fractional places; EXCHANGE_RATE has the identical fragment.
            /// </summary>
            public const string DECIMAL_6_PLACES = "[decimal](22,6) NULL";
            public const string MONEY = "[decimal](18,2) NULL";
            /// <summary>
            /// Four decimal places within precision 20, again 16 integer digits; HRS_DECIMAL and
            /// FGAS_AMOUNT_DECIMAL share this text.
            /// </summary>
            public const string PRODUCT_PRICE = "[decimal](20,4) NULL";
            public const string HRS_DECIMAL = "[decimal](20,4) NULL";
            public const string FGAS_AMOUNT_DECIMAL = "[decimal](20,4) NULL";
            public const string ITEM_ORDER = "[decimal](18,2) NULL";
            public const string STOCK_LEVEL = "[decimal](18,2) NULL";
            public const string EXCHANGE_RATE = "[decimal](22,6) NULL";
            /// <summary>
            /// A brace-delimited token rather than a SQL type, so it cannot be pasted into a column
            /// definition the way the other fragments can.
            /// </summary>
            public const string HTML = "{HTML}";
        }

        public class DatabaseViewNames
        {
            /// <summary>
            /// Passed to ObjectDescription without a friendly name, this becomes "V_Test": the
            /// brackets are stripped, and the underscore stops the lower-to-upper split from adding
            /// a space.
            /// </summary>
            public const string VIEW_TEST = "[V_Test]";
        }

        /// <summary>
        /// Members take implicit values in declaration order (General is 0, Undelete is 1), so
        /// inserting a member anywhere but the end shifts the numbers of all the members after it;
        /// AuditType.Error and eAuditLevel.Error are separate values of separate types.
        /// </summary>
        public enum AuditType
        {
            General,
            Undelete,
            DeletedFromTable,
            DeletedDraftFromTable,
            MarkAsArchived,
            MarkAsDeleted,
            Add,
            AddAsDraft,
            Update,
            Initialization,
            Login,
            DataVersion,
            SchemaVersion,
            Postman,
            Licence,
            Registration,
            Backup,
            SoftwareUpdate,
            CSVImport,
            Stock,
            Skynet,
            Notification,
            Memory,
            Debug,
            CurrencyUpdater,
            Merge,
            GDPRAnon,
            GDPRExport,
            MSGraph,
            GarroraInternalTool,
            Error,
            GarroraClientError,
            CertificationService,
            SettingsSync,
        }

        /// <summary>
        /// Unknown is value 0, so a level that has never been assigned reads as Unknown.
        /// </summary>
        /// <summary>
        /// The Skynet servers a device may be pointed at by name (InitialiseSkynet's server);
        /// TEST is the test server that Settings.Skynet.UseTestURL selects.
        /// </summary>
        public enum eSkyNetUser
        {
            /// <summary>
            /// As the only member, TEST has value 0 and is therefore also the default of any
            /// unassigned eSkyNetUser.
            /// </summary>
            TEST
        }

        public enum eAuditLevel
        {
            /// <summary>
            /// Values rise in declaration order from Permanent (1) to Error (4).
            /// </summary>
            Unknown,
            Permanent,
            Information,
            Warning,
            Error,
        }

        /// <summary>
        /// Describes one database object: its table name, a readable name, whether users see it,
        /// whether it synchronises, and which audit triggers to create. UserVisible can be set only
        /// through a constructor; AuditSQL and AllowNegativeIncrementPrimaryKey are not set by any
        /// constructor and start as false.
        /// </summary>
        public class ObjectDescription
        {
            public TConst.eSQLTriggerCreation SQLTriggersToCreate { get; set; }
            public bool AuditSQL { get; set; }
            public string DatabaseTable { get; set; }
            public string FriendlyName { get; set; }
            public bool AllowNegativeIncrementPrimaryKey { get; set; }
            public eSynchronization Synchronization { get; set; }
            public eDatabaseObjectType DatabaseObjectType { get; set; }
            public bool UserVisible { get; private set; }

            /// <summary>
            /// For views: passing a table list also switches synchronisation to Disallow and
            /// trigger creation to None, unlike the defaulted overload below, which allows
            /// synchronisation and creates both triggers.
            /// </summary>
            public ObjectDescription(string databaseTable, string friendlyName, bool userVisible,
                    eDatabaseObjectType objectType,
                    System.Collections.Generic.List<string> tablesInView)
                : this(databaseTable, friendlyName, userVisible, objectType, eSynchronization.Disallow, TConst.eSQLTriggerCreation.None, tablesInView)
            {
            }

            /// <summary>
            /// Every parameter after friendlyName has a default, so a call with only the two names
            /// describes a hidden, synchronised table with both trigger kinds and no view
            /// registration.
            /// </summary>
            public ObjectDescription(string databaseTable, string friendlyName, bool userVisible = false, eDatabaseObjectType objectType = TConst.eDatabaseObjectType.Table,
                    eSynchronization synchronization = eSynchronization.Allow,
                    TConst.eSQLTriggerCreation triggerCreation = TConst.eSQLTriggerCreation.Both)
                : this(databaseTable, friendlyName, userVisible, objectType, synchronization, triggerCreation, null)
            {
            }

            public ObjectDescription(string databaseTable, string friendlyName, bool userVisible, 
                eDatabaseObjectType objectType,
                eSynchronization synchronization,
                TConst.eSQLTriggerCreation triggerCreation,
                System.Collections.Generic.List<string> tablesInView)
            {
                this.DatabaseTable = databaseTable;
                this.UserVisible = userVisible;
                this.Synchronization = synchronization;
                this.SQLTriggersToCreate = triggerCreation;
                this.DatabaseObjectType = objectType;

                // A null or empty friendlyName is derived from the table name; a null
                // databaseTable reaching this point makes Regex.Replace throw
                // ArgumentNullException.
                if (string.IsNullOrEmpty(friendlyName))
                {
                    this.FriendlyName = databaseTable;
                    // Strips square brackets, then puts a space wherever a lower-case letter meets
                    // an upper-case one: "[JobSheetItem]" becomes "JobSheetItem" and then "Job
                    // Sheet Item", while "POCategory" stays unchanged because no lower-case letter
                    // comes before an upper-case one.
                    this.FriendlyName = System.Text.RegularExpressions.Regex.Replace(this.FriendlyName, "[\\[\\]]", "");
                    this.FriendlyName = System.Text.RegularExpressions.Regex.Replace(this.FriendlyName, "([a-z])([A-Z])", "$1 $2");
                }
                else
                    this.FriendlyName = friendlyName;

                // Only the view constructor passes a non-null list, so only views are added to
                // TablesInViews, keyed by their database name.
                if(tablesInView != null)
                {
                    TConst.TablesInViews.Add(databaseTable, tablesInView);
                }
            }
        }

        /// <summary>
        /// Unknown has value 0; ObjectDescription defaults to Table, not to this zero value.
        /// </summary>
        public enum eDatabaseObjectType
        {
            Unknown,
            Table,
            View,
            Trigger,
            StoredProcedure,
        }

        /// <summary>
        /// Each nested struct pairs a file name with the ROOT_NAME used alongside it for the same
        /// stored item, so the two should be changed together.
        /// </summary>
        public class UserIsolatedStorageFiles
        {
            public struct DefaultConnection
            {
                public const string FILE_NAME = "DefaultConnection.dat";
                public const string ROOT_NAME = "DefaultConnectionRoot";
            }

            public struct DefaultUser
            {
                public const string FILE_NAME = "DefaultUsers.dat";
                public const string ROOT_NAME = "DefaultUsersRoot";
            }

            public struct DiaryConfig
            {
                public const string FILE_NAME = "DiaryConfig.dat";
                public const string ROOT_NAME = "DiaryConfig";
            }

            public struct FormLocation
            {
                public const string FILE_NAME = "ScreenLocation.dat";
                public const string ROOT_NAME = "ScreenLocation";
            }
        }

        public class UserDefinedFields
        {
            public const string ValueInteger = "ValueInteger";
            public const string ValueDecimal = "ValueDecimal";
            public const string ValueDateTime = "ValueDateTime";
            public const string ValueBoolean = "ValueBoolean";
            /// <summary>
            /// The text here is "ValuesString", with an s after Value, unlike the other three
            /// entries, and lookups must match it exactly.
            /// </summary>
            public const string ValuesString = "ValuesString";
        }

        public class DefaultGroupIDs
        {
            public const string ADMIN = "Admin";
            public const string USER = "User";
            public const string REMOTE = "GarroraRemote";
            public const string CLIKJOBS = "Garrora Jobs";
            /// <summary>
            /// REMOTE ("GarroraRemote") and REMOTE2 ("Garrora Remote") differ only by a space and
            /// are separate group names.
            /// </summary>
            public const string REMOTE2 = "Garrora Remote";
        }

        public class ControlLayoutNames
        {
            /// <summary>
            /// Each value equals its constant's name.
            /// </summary>
            public const string JOBSHEET_LAYOUT = "JOBSHEET_LAYOUT";
            public const string JOBSHEET_EXPENSES = "JOBSHEET_EXPENSES";
            public const string JOBSHEET_TIMES = "JOBSHEET_TIMES";
            public const string JOBSHEET_MATERIALS = "JOBSHEET_MATERIALS";
        }

        public struct Web
        {
            public struct SessionNames
            {
                public const string DbConfig = "DbConfig";
                public const string LicenceExpiryStateManager = "LicenceExpiryStateManager";
                public const string HorrificDashboardMenuInitSetting = "DoDashboardInit";
            }

            public struct ApplicationVariableNames
            {
                /// <summary>
                /// These are static readonly rather than const, so callers read the value at run
                /// time instead of having it copied into their own compiled code.
                /// </summary>
                public static readonly string BadLoginsKey = "BadDudes";
                public static readonly string ApprovedLoginsKey = "ApprovedLogins";
            }

            public struct Paths
            {
                public static readonly string CreatedContent = "CreatedContent";
            }

            /// <summary>
            /// The constant's name and its value differ; the value, not the name, is the key
            /// actually used.
            /// </summary>
            public const string REMOTE2016_REQUEST_GUID = "REMOTE5_REQUEST_GUID";

            public const string CustomLogoRelativePath = "/Content/Images/Logo/";

            /// <summary>
            /// A file-name wildcard: "Logo_Blue.png" matches, but "Logo.png" does not, because the
            /// underscore is required.
            /// </summary>
            public const string CustomLogoFilePattern = "Logo_*.png";

            public const int LicenceWebserviceQueryIntervalMinutes = 10;
        }

        public static class RETRY
        {
            /// <summary>
            /// The numeric suffixes group the values: 1 attempt with a 10-minute wait, 3 attempts
            /// with a 60-minute wait, and a further count of 5 attempts.
            /// </summary>
            public const int NUMBER_OF_ATTEMPTS_1 = 1;
            public const int MINUTES_WAIT_1 = 10;
            public const int NUMBER_OF_ATTEMPTS_2 = 3;
            public const int MINUTES_WAIT_2 = 60;
            public const int NUMBER_OF_ATTEMPTS_3 = 5;
        }

        public static class DemoSettings
        {
            public static class InvalidProductCode
            {
                /// <summary>
                /// A build with an unrecognised product code runs as this demo flavour with a
                /// single licence.
                /// </summary>
                public const Core.eMinorFlavour Flavour = Core.eMinorFlavour.garroraDemoInvalidProductCode;
                public const int Licences = 1;
            }

            public static class NoProductCode
            {
                public const Core.eMinorFlavour Flavour = Core.eMinorFlavour.garroraDemoStandard;
                public const int Licences = 3;

                public const int DemoDays = 21;

                public const int SecondDemoPeriod = 7;

                /// <summary>
                /// Any code that reads this constant triggers a compiler warning because of the
                /// Obsolete attribute; the constant itself still holds 7.
                /// </summary>
                [System.Obsolete]
                public const int ThirdDemoPeriod = 7;

                public const int DemoRestart = 60;
            }
        }
        /// <summary>
        /// Mirrors DemoSettings for certification, but sets no flavour and allows five licences
        /// when no product code is given instead of three.
        /// </summary>
        public static class CertificationDemoSettings
        {
            public static class InvalidProductCode
            {
                public const int Licences = 1;
            }

            public static class NoProductCode
            {
                public const int Licences = 5;

                public const int DemoDays = 21;

                public const int SecondDemoPeriod = 7;

                [System.Obsolete]
                public const int ThirdDemoPeriod = 7;

                public const int DemoRestart = 60;
            }
        }

        /// <summary>
        /// In a default instance each DateTime field is DateTime.MinValue, which tells a time that
        /// was never recorded apart from a real run time.
        /// </summary>
        public struct LastRunTimes
        {
            public System.DateTime Reminders1;
            public System.DateTime Reminders2;
            public System.DateTime Reminders3;
        }

        public enum SMTP_Select
        {
            /// <summary>
            /// Certification_SMTP is the first member and therefore the default value.
            /// </summary>
            Certification_SMTP,
            Production_SMTP
        }

        /// <summary>
        /// Production mail defaults on port 25; unlike the certification struct below, it declares
        /// no UseSSL constant.
        /// </summary>
        public struct Default_SMTP_Settings
        {
            public const string SMTPServer = "mail.example";
            public const int SMTPServerPort = 25;
            public const string SMTPUser = "outmail.sender@mail.example";
            public const string SMTPPassword = "<SMTP_PASSWORD>";
            public const string DEFAULT_FROM_ADDRESS = "mailer.sender@mail.example";
        }

        public struct Default_Certification_SMTP_Settings
        {
            public const string SMTPServer = "mail.example";
            /// <summary>
            /// Port 587 together with UseSSL set to true, which differs from the production
            /// defaults above.
            /// </summary>
            public const int SMTPServerPort = 587;
            public const string SMTPUser = "outmail.cert@mail.example";
            public const string SMTPPassword = "<SMTP_CERT_PASSWORD>";
            public const bool UseSSL = true;
            public const string DEFAULT_FROM_ADDRESS = "outmail.cert@mail.example";
        }

        public static class DefaultSettings
        {
            public const string default_GridListSkin = "dark_side";
            public const string default_GridItemSkin = "dark_side";
            /// <summary>
            /// Defaults to true, so allocation to targets that have not been configured is
            /// permitted unless a caller overrides this value.
            /// </summary>
            public const bool ALLOW_ALLOCATION_TO_NON_CONFIGURED = true;
        }
    }
}
