/*
 * Holds report templates as serialized bytes, with a description, a category and flags for
 * user-owned templates and widgets, persisted through TBase. The static GetList overloads build
 * filtered queries and pass them to one reader loop, which sorts the results by description.
 * InsertDefaults walks the assembly's embedded resource sets whose names contain DefaultReports
 * and deserializes each byte-array entry as a TReportTemplate. Any entry whose bytes match no
 * existing non-widget report, as checked by IsReportAlreadyInTheDatabase, is stored through
 * AddToDB.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Resources;
using Resources = Garrora.Resources;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Report collection class. This is used to contain report templates
    /// </summary>
    public class TReport : TBase, IIsLinkable
    {
        public static string DatabaseTableName = Garrora.TConst.ObjectMetadata[typeof(TReport)].DatabaseTable;
        public static string FriendlyName = Garrora.TConst.ObjectMetadata[typeof(TReport)].FriendlyName;

        /// <summary>
        /// Backing field for IsWidget. Widgets appear only in GetWidgets; the other GetList
        /// overloads exclude them.
        /// </summary>
        bool _IsWidget;

        /// <summary>
        /// The setter stores the caller's array reference as given. IsReportAlreadyInTheDatabase
        /// compares these bytes one by one against incoming defaults.
        /// </summary>
        public byte[] ReportData
        {
            get { return _ReportData; }
            set
            {
                if (propertyChangeChecks(this, _ReportData, value))
                {
                    _ReportData = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        byte[] _ReportData;

        [DatabaseFieldName("ReportCategory")]
        public string ReportCategory
        {
            get { return _ReportCategory; }
            set
            {
                if (propertyChangeChecks(this, _ReportCategory, value))
                {
                    _ReportCategory = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        string _ReportCategory;

        [DatabaseFieldName("ReportDescription")]
        public string ReportDescription
        {
            get { return _ReportDescription; }
            set
            {
                if (propertyChangeChecks(this, _ReportDescription, value))
                {
                    _ReportDescription = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        string _ReportDescription;

        public bool IsUserTemplate
        {
            get { return _IsUserTemplate; }
            set
            {
                if (propertyChangeChecks(this, _IsUserTemplate, value))
                {
                    _IsUserTemplate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        bool _IsUserTemplate;

        /// <summary>
        /// For example, category "Sales" and description "Monthly" give "Sales - Monthly"; a null
        /// or empty category gives the description alone.
        /// </summary>
        public string ReportCategoryAndDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(ReportCategory))
                {
                    return ReportCategory + " - " + ReportDescription;
                }
                else
                {
                    return ReportDescription;
                }
            }
        }

        public bool IsWidget
        {
            get { return _IsWidget; }
            set
            {
                if (propertyChangeChecks(this, _IsWidget, value))
                {
                    _IsWidget = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This is the exact inverse of IsUserTemplate, so any record not flagged as a user
        /// template counts as shared.
        /// </summary>
        public bool Shared
        {
            get { return !IsUserTemplate; }
        }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }



        /// <summary>
        /// Default Empty Constructor
        /// This creates a new object in memory.
        /// This will normally be used to create a new empty/blank record.
        /// </summary>
        public TReport() : this(-1) { }

        /// <summary>
        /// Constructor - generic
        /// Can be used to create BLANK or NEW Object or use the opt parameter of
        /// TBase.eReadOptions to read specific object BUT IF YOU ARE SELECTING BY PRIMARY KEY YOU SHOULD USE THE eReadOptions.Active/Any constructor.
        /// </summary>
        public TReport(int ItemID, eReadOptions opt = eReadOptions.none) : base(ItemID, opt)
        {
            // History and locking are off for reports, and only a positive ItemID causes a read.
            _keepHistory = false;
            UseLockingForThisObject = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Returns the non-widget reports visible to userID: every template with IsUserTemplate
        /// false or NULL, plus user templates whose AddedUserID is userID or 0. An IsWidget of NULL
        /// counts as not a widget.
        /// </summary>
        public static List<TReport> GetList(int userID)
        {
            return GetList(Sql.Format("select * from {0} where ((IsUserTemplate={false} or IsUserTemplate is NULL) or (IsUserTemplate={true} and (AddedUserID={1} or AddedUserID=0))) and (IsWidget = {false} or IsWidget is NULL){!dad}", DatabaseTableName, userID));
        }

        public static List<TReport> GetWidgets()
        {
            return GetList(Sql.Format("select * from {0} where IsWidget = {true} {!dad}", DatabaseTableName));
        }

        static public List<TReport> GetList()
        {
            // Returns all non-widget reports regardless of owner. IsReportAlreadyInTheDatabase
            // uses this set for its comparison.
            return GetList(Sql.Format("select * from {0} where (IsWidget = {false} or IsWidget is NULL) {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// After reading, the list is sorted by ReportDescription with string.CompareTo, which
        /// compares using the current culture. The sort sits inside the try, so GetListEnd still
        /// runs if it throws.
        /// </summary>
        static private List<TReport> GetList(string sqlText)
        {
            TReport obj = new TReport();
            List<TReport> list = new List<TReport>();
            DbContainer dbc = new DbContainer();
            int maxListItems = -1;

            try
            {
                dbc = GetListStart(sqlText);

                if (dbc.dataReader == null)
                {

                    return list;
                }

                int counter = 0;
                while (dbc.dataReader.Read())
                {
                    counter++;
                    obj = new TReport();
                    obj.LoadData(dbc.dataReader, false);
                    list.Add(obj);
                    if ((maxListItems >= 0) && (counter >= maxListItems))
                    {
                        break;
                    }
                }
                list.Sort((a, b) => a.ReportDescription.CompareTo(b.ReportDescription));
            }
            finally
            {
                GetListEnd(dbc);
            }
            return list;
        }

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Writes the five columns, ReportData as the byte array itself, only when something
        /// changed or for a draft. DoUpdate supplies the ID and the new version.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            //any database fields (excluding keys) setup a list
            ArrayList updates = new ArrayList();
            int newVersion = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                updates.Add(new columnInfo("ReportDescription", ReportDescription));
                updates.Add(new columnInfo("ReportCategory", ReportCategory));
                updates.Add(new columnInfo("ReportData", ReportData));
                updates.Add(new columnInfo("IsUserTemplate", IsUserTemplate));
                updates.Add(new columnInfo("IsWidget", IsWidget));
                ID = DoUpdate(updates, ref newVersion, isDraft);
                VersionNumber = newVersion;
            }
        }

        /// <summary>
        /// An absent column makes the reader indexer throw IndexOutOfRangeException, which goes to
        /// MissingColumnError and leaves the later fields unread.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ReportData = AssignValue(_ReportData, dr["ReportData"]);
                _ReportCategory = AssignValue(_ReportCategory, dr["ReportCategory"]);
                _ReportDescription = AssignValue(_ReportDescription, dr["ReportDescription"]);
                _IsUserTemplate = AssignValue(_IsUserTemplate, dr["IsUserTemplate"]);
                _IsWidget = AssignValue(_IsWidget, dr["IsWidget"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        /// <summary>
        /// overrideVersionCheck and the database GUID are handed to TReportTemplate.Deserialize.
        /// Any exception from that call or the later steps skips the current resource, and the loop
        /// moves on to the next one.
        /// </summary>
        public static void InsertDefaults(bool overrideVersionCheck)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string[] resourceList;
            resourceList = assembly.GetManifestResourceNames();

            string thisDbGuid = Settings.System.Database_GUID;
            foreach (var resourceName in resourceList)
            {
                if (resourceName.EndsWith(".resources") && resourceName.Contains("DefaultReports"))
                {
                    // The manifest name without ".resources" is the base name ResourceManager
                    // expects. GetResourceSet, with createIfNotExists and tryParents both true,
                    // falls back through parent cultures when the current culture has no set of
                    // its own.
                    ResourceManager rm = new ResourceManager(resourceName.Replace(".resources", ""), assembly);

                    foreach (var resource in rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true))
                    {
                        object key = ((System.Collections.DictionaryEntry)resource).Key;
                        object val = ((System.Collections.DictionaryEntry)resource).Value;

                        // Only byte-array values are treated as templates; all other entries are
                        // skipped.
                        if (val != null && val is byte[])
                        {
                                string reportCategory = "";
                            // The resource key becomes the title. Underscores turn into spaces,
                            // "SLASH" into "/", and everything up to and including the first " X "
                            // is dropped. For example, "Stock_SLASH_Parts_X_Price_List" gives
                            // "Stock / Parts X Price List"; " X " is at index 13, so Substring(16)
                            // yields "Price List".
                            if (key != null)
                            {
                                reportCategory = ((string)key).Replace("_", " ");
                                reportCategory = reportCategory.Replace("SLASH", "/");
                                if(reportCategory.Contains(" X "))
                                {
                                    int index = reportCategory.IndexOf(" X ");
                                    reportCategory = reportCategory.Substring(index + 3, reportCategory.Length - (index + 3));
                                }
                            }
                            try
                            {
                                //  Check that the NEW rules allow this report design to be saved
                                Garrora.ReportClasses.TReportTemplate template = Garrora.ReportClasses.TReportTemplate.Deserialize((byte[])val, overrideVersionCheck, thisDbGuid);
                                // A null key, or one that maps to empty text, takes the template's
                                // own description as the title.
                                if (reportCategory== "")
                                    reportCategory = template.reportDescriptor.Description;
                                // The title is stored as ReportDescription, while the category
                                // always comes from the template, with "Invoice" renamed to "Sales
                                // Invoices/Credits".
                                if (IsReportAlreadyInTheDatabase((byte[])val) == false)
                                {
                                    AddToDB((byte[])val, reportCategory, template.reportDescriptor.Category == "Invoice" ? "Sales Invoices/Credits" : template.reportDescriptor.Category);
                                }
                            }
                            catch (Exception e)
                            {
                                // Do not save this report - it is not compliant with the new rules
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each call reloads every non-widget report and compares bytes. Lengths must match first,
        /// and the first differing byte rejects that candidate; the first full match returns true.
        /// A widget with identical bytes is not in GetList(), so it does not count.
        /// </summary>
        private static bool IsReportAlreadyInTheDatabase(byte[] importingData)
        {
            List<TReport> existingReports = GetList();
            Boolean result = false;

            //Check to see if the data String is the same or not
            foreach (var item in existingReports)
            {
                Boolean data_equal = (importingData.Length == item.ReportData.Length);
                if (data_equal)
                {
                    for (int i = 0; i < importingData.Length; i++)
                    {
                        data_equal = importingData[i] == item.ReportData[i];
                        if (!data_equal)
                        {
                            break;
                        }
                    }
                    if (data_equal)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Add starts a new record before the fields are set, and Update writes them.
        /// IsUserTemplate is set to false, so the inserted report is shared.
        /// </summary>
        private static void AddToDB(byte[] reportData, string title, string category)
        {
            var r = new TReport();
            r.Add();
            r.ReportDescription = title;
            r.ReportCategory = category;
            r.ReportData = reportData;
            r.IsUserTemplate = false;
            r.Update();
        }
    }
}
