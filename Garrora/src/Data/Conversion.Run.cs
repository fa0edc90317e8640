/*
 * Moves data from a v3 database into a v4 database, one table or feature at a time. Run calls a
 * fixed sequence of import steps. Each step reports its section through the section callback and
 * writes the time elapsed since the run began to DCLog.txt beside the executable. The import
 * methods switch TContext.Current.DbConfig.CurrentConnectionSpec between the v3 connection for
 * reads and the v4 connection for writes, so each step must set the connection it needs before
 * touching the database. Builder collects column and value pairs for one insert per source row,
 * and ClassificationBuilder files v3 column values as v4 classification links. The static members,
 * such as NotesProcessor, errorMessages and ModCounter, are shared by every Conversion instance in
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Garrora.Data
{
    public partial class Conversion
    {
        /// <summary>
        /// Progress is reported once every ModCounter rows. With 25, the row callback fires on rows
        /// 25, 50, 75 and so on, and rows 1 to 24 show only the count reported before the loop.
        /// Because the field is public and static, changing it affects every running conversion.
        /// </summary>
        public static int ModCounter = 25;
        /// <summary>
        /// Static, so its contents live for the whole process and are shared by every Conversion
        /// instance.
        /// </summary>
        private static List<TUserFieldV3> finalDisplayFields = new List<TUserFieldV3>();
        /// <summary>
        /// Static like the list above, so values added during one run stay visible to later runs in
        /// the same process.
        /// </summary>
        private static List<v4UserField> v4UsersFields = new List<v4UserField>();
        /// <summary>
        /// Public and static, so any code in the process can read or add messages, and they are not
        /// cleared between instances.
        /// </summary>
        public static List<string> errorMessages = new List<string>();
        /// <summary>
        /// Run subscribes to this processor's progress event and forwards each report to the notes
        /// callback. At the end of Run, ProcessNotes is called only when ConvertNotes is true.
        /// </summary>
        public static DCNoteProcessor NotesProcessor = new DCNoteProcessor();
        /// <summary>
        /// Static counter shared by all instances; it starts at zero when the type is first used.
        /// </summary>
        public static int RtfConversionErrors = 0;

        /// <summary>
        /// Raised as the last step of Run, after the log file has been copied and the END section
        /// reported.
        /// </summary>
        public event ConversionFinishedDelegate OnConversionFinish;
        /// <summary>
        /// Static event, so a handler attached here receives errors from every Conversion instance.
        /// </summary>
        public static event OnErrorDelegate OnError;

        /// <summary>
        /// Holds one pairing of a v3 contract id with a v4 address id, as two public fields with no
        /// behaviour.
        /// </summary>
        private class v3LinkerContianer
        {
            public int contractID;
            public int v4AddressID;
        }//class
        /// <summary>
        /// Holds the item VAT total and item nett total for one v3 credit, keyed by its ID. The
        /// amounts are decimal, so money keeps exact base-10 values.
        /// </summary>
        public class v3TotalCreditValues{
            public int ID { get; set; }
            public Decimal TotalItemsVATAmount { get; set; }
            public Decimal TotalItemsNett { get; set; }
            public v3TotalCreditValues(int id, decimal totalitemsvatamount, decimal totalitemsnett)
            {
                ID = id;
                TotalItemsVATAmount = totalitemsvatamount;
                TotalItemsNett = totalitemsnett;
            }
        }
        /// <summary>
        /// Holds one job-costing entry: its ID, a numeric Type, and the Cost and Charge as decimal
        /// amounts.
        /// </summary>
        public class v3JobCostingValues{
            public int ID { get; set; }
            public int Type { get; set; }
            public decimal Cost { get; set; }
            public decimal Charge { get; set; }

            public v3JobCostingValues(int id, int type, decimal cost, decimal charge)
            {
                ID = id;
                Type = type;
                Cost = cost;
                Charge = charge;
            }

        }
        /// <summary>
        /// Holds one v3 job-costing group. JCID, Description, Qty and V3ID can be set only through
        /// the constructor. V4ID has a public setter so it can be filled in once the matching v4
        /// record exists.
        /// </summary>
        public class JCGroup : ICloneable
        {
            public int JCID { get; private set; }
            public string Description { get; private set; }
            public float Qty { get; private set; }
            public int V3ID { get; private set; }
            public int V4ID { get; set; }
            public JCGroup(int id, string desc, float qty, int v3ID)
            {
                this.JCID = id;
                this.Description = desc;
                this.Qty = qty;
                V3ID = v3ID;
            }
            /// <summary>
            /// Exists only so Clone can build an empty instance. Clone can then set the private
            /// setters through an object initializer, which is allowed inside the class.
            /// </summary>
            private JCGroup() { }
            public object Clone()
            {
                // V4ID is not copied, so a clone starts with V4ID 0 until it is assigned.
                return new JCGroup() { Description = this.Description, JCID = this.JCID, Qty = this.Qty, V3ID = this.V3ID };
            }
        }
        /// <summary>
        /// Instance fields, unlike the static lists above, so each Conversion object keeps its own
        /// groups.
        /// </summary>
        List<JCGroup> V3Groups = new List<JCGroup>();
        List<JCGroup> V3QuoteGroups = new List<JCGroup>();
        /// <summary>
        /// Holds the item VAT total and item nett total for one v3 purchase order, keyed by its ID.
        /// </summary>
        public class v3TotalPurchaseOrderValues {
            public int ID { get; set; }
            public Decimal TotalItemsVATAmount { get; set; }
            public Decimal TotalItemsNett { get; set; }
            public v3TotalPurchaseOrderValues(int id, decimal totalitemsvatamount, decimal totalitemsnett)
            {
                ID = id;
                TotalItemsVATAmount = totalitemsvatamount;
                TotalItemsNett = totalitemsnett;
            }
        }
        /// <summary>
        /// Holds one received quantity against a purchase order item and product. ReceivedQty is
        /// decimal, so fractional quantities are kept.
        /// </summary>
        private class GIContainer
        {
            public int POID { get; set; }
            public int POItemID { get; set; }
            public int ProductID { get; set; }
            public decimal ReceivedQty { get; set; }
            
        }
        
        /// <summary>
        /// Holds the item VAT total and item nett total for one v3 sales order, keyed by its ID.
        /// </summary>
        public class v3TotalSalesOrderValues {
            public int ID { get; set; }
            public Decimal TotalItemsVATAmount { get; set; }
            public Decimal TotalItemsNett { get; set; }
            public v3TotalSalesOrderValues(int id, decimal totalitemsvatamount,decimal totalitemsnett) {
                ID = id;
                TotalItemsVATAmount = totalitemsvatamount;
                TotalItemsNett = totalitemsnett;
            }
        }
        /// <summary>
        /// Holds the quantity returned against one sales order item. ReturnQty is a double, unlike
        /// the decimal amounts used elsewhere.
        /// </summary>
        private class SOReturn
        {
            public int SOID { get; set; }
            public int SOItemID { get; set; }
            public double ReturnQty { get; set; }
            public SOReturn(int soID, int soItemID, double returnQty)
            {
                SOID = soID;
                SOItemID = soItemID;
                ReturnQty = returnQty;
            }

        }
        /// <summary>
        /// Holds the item VAT total and item nett total for one v3 invoice, keyed by its ID.
        /// </summary>
        public class v3TotalInvoiceValues
        {
            public int ID { get; set; }
            public Decimal TotalItemsVATAmount { get; set; }
            public Decimal TotalItemsNett { get; set; }

            public v3TotalInvoiceValues(int id, decimal totalitemsvatamount, decimal totalitemsnett)
            {
                ID = id;
                TotalItemsVATAmount = totalitemsvatamount;
                TotalItemsNett = totalitemsnett;
            }
        }
        /// <summary>
        /// Records, for a v3 customer, an address id together with a match count. The three
        /// properties are plain integers with no checks.
        /// </summary>
        private class ImportBranchesMatch
        {
            public int V3CustID { get; set; }
            public int MatchCount { get; set; }
            public int V3AddressID { get; set; }
        }
        /// <summary>
        /// Holds the quantity returned against one invoice item, with the same shape as SOReturn.
        /// </summary>
        private class InvReturn
        {
            public int InvID { get; set; }
            public int InvItemID { get; set; }
            public double ReturnQty { get; set; }

            public InvReturn(int invID, int invItemID, double returnQty)
            {
                InvID = invID;
                InvItemID = invItemID;
                ReturnQty = returnQty;
            }

        }
        /// <summary>
        /// Pairs a v3 schedule id with the date of its last invoice. Both are set once through the
        /// constructor but stay publicly settable.
        /// </summary>
        private class LastInvoiceScheduleDate
        {
            public int V3ScheduleID { get; set; }
            public DateTime LastInvoiceDate { get; set; }

            public LastInvoiceScheduleDate(int v3ScheduleID, DateTime lastInvoiceDate)
            {
                V3ScheduleID = v3ScheduleID;
                LastInvoiceDate = lastInvoiceDate;
            }
        }
        /// <summary>
        /// Holds a display text together with the modules the user field should appear on.
        /// </summary>
        public class v4UserField
        {
            private string _display = String.Empty;
            public string Display{
                        get{return _display;} set{ _display = value;}
            }
            /// <summary>
            /// The list is created once per instance and this property has no setter. Callers add
            /// modules to the returned list; they cannot replace the list.
            /// </summary>
            public List<TUserFieldV3.eModeleType> IncludeOnModules{
                get{return _IncludeOnModules;}
            }
            private List<TUserFieldV3.eModeleType> _IncludeOnModules = new List<TUserFieldV3.eModeleType>();
            public v4UserField(string display)
            {
                _display = display;
            }
        }

        /// <summary>
        /// Class to contain users fields read from V3 after the have been merged for display purposes tofacilitate passing to V4 system;
        /// </summary>
        public class TUserFieldV3
        {
            private eModeleType _ModuleType;
            private string _LabelValue;
            private bool _IsVisible;
            public eModeleType ModuleType { get { return _ModuleType; } set { _ModuleType = value; } }
            public string LabelValue { get { return _LabelValue; } set { _LabelValue = value; } }
            public bool IsVisible { get { return _IsVisible; } set { _IsVisible = value; } }
            
            /// <summary>
            /// A case-sensitive test, so "LABEL1" counts as a label but "label1" does not. It
            /// throws if LabelValue has been set to null.
            /// </summary>
            public bool IsLabel { get { return _LabelValue.Contains("LABEL"); } }

            private string _DisplayValue;
            public string DisplayValue { get { return _DisplayValue; } set { _DisplayValue = value; } }
            /// <summary>
            /// IsVisible is true only when value equals "T" ignoring case: "t" gives true, while
            /// "True" or "Y" give false. DisplayValue keeps the raw text. A null value or module
            /// type throws on ToUpper.
            /// </summary>
            public TUserFieldV3(string labelValue, string modeuleType, string value)
            {
                _LabelValue = labelValue;
                _ModuleType = GetModuleType(modeuleType);
                _IsVisible = value.ToUpper() == "T";
                _DisplayValue = value;
            }
            /// <summary>
            /// Matching ignores case, so "equip", "Js" and "SITES" map to their types. Any other
            /// text, such as "Jobs", falls to NONE.
            /// </summary>
            private eModeleType GetModuleType(string moduleType)
            {
                switch (moduleType.ToUpper())
                {
                    case "EQUIP":
                        return eModeleType.Equip;
                    case "JS":
                        return eModeleType.Job;
                    case "SITES":
                        return eModeleType.Site;
                    default:
                        return eModeleType.NONE;
                }
            }
            /// <summary>
            /// Returns the raw DisplayValue, so list controls bound to these objects show that
            /// text. It is null if DisplayValue was set to null.
            /// </summary>
            public override string ToString()
            {
                return DisplayValue;
            }
            /// <summary>
            /// The explicit numbers fix each value's integer, so storing or comparing them as ints
            /// stays stable if the members are reordered.
            /// </summary>
            public enum eModeleType
            {
                Site = 0,
                Job = 1,
                Equip = 2,
                NONE = 3
            }
        }

        /// <summary>
        /// One v3 call-history entry. The date and the time of the call come in separate DateTime
        /// values, ADate and ATime.
        /// </summary>
        public class v3CallHistory
        {
            public int CustID { get; set; }
            public DateTime ADate { get; set; }
            public DateTime ATime { get; set; }
            public int UserID { get; set; }
            public string ContactName { get; set; }
            public string Notes { get; set; }
            public int TechID { get; set; }

            public v3CallHistory(int custid, DateTime adate, DateTime atime, int userid, string contactname, string notes, int techid)
            {
                CustID = custid;
                ADate = adate;
                ATime = atime;
                UserID = userid;
                ContactName = contactname;
                this.Notes = notes;
                TechID = techid;
            }
        }
        /// <summary>
        /// Wraps a TStaff with three reminder flags. The staff object is fixed at construction, and
        /// the flags can be changed later. Lists of these are handed over through SetStaff.
        /// </summary>
        public class StaffContainer
        {
            public TStaff Staff { get; private set; }
            public bool CallBackReminders { get; set; }
            public bool ContractEndReminder { get; set; }
            public bool ContractVisitReminder { get; set; }
            public StaffContainer(TStaff staff)
            {
                this.Staff = staff;
            }
        }
        /// <summary>
        /// Files values from one v3 table under a classification tree: v3DataConversion, then the
        /// table name, then the column name. For the current reader row, it writes a
        /// ClassificationLink from the v4 record to the column node, carrying the row's value as
        /// text. It reads from the caller's reader, so it always sees the row the caller has just
        /// read. v4ID and v3ID must be set for each row before AddClassificationValueFromColumn is
        /// called.
        /// </summary>
        public class ClassificationBuilder
        {
            public int v4ID { get; set; }
            public int v3ID { get; set; }
            string _v4TableForClassification = "";
            string _v3TableName;
            private DbDataReader dr { get; set; }
            /// <summary>
            /// Caches the classification ID for each column name, so each column's node and table
            /// link are created only once per builder.
            /// </summary>
            Dictionary<string, int> ClassificationParentIDs = new Dictionary<string, int>();
            public ClassificationBuilder(DbDataReader v3DataReader, string v4TableName, string v3TableName)
            {
                _v4TableForClassification = v4TableName;
                _v3TableName = v3TableName;
                dr = v3DataReader;
            }
            /// <summary>
            /// False until the first non-empty value is seen. It is set on every add call, but
            /// initForClassifciaton runs only the first time.
            /// </summary>
            private bool doneInit;
            private TClassification classThis;
            /// <summary>
            /// Creates or loads the root node and the node for this v3 table. The first constructor
            /// argument is the parent ID, as the second call passing v3DataConversion.ID shows.
            /// Update is called only when the type is not already Free, so nodes that already exist
            /// are not rewritten. Locking is turned off for each object.
            /// </summary>
            public void initForClassifciaton()
            {
                TClassification v3DataConversion = new TClassification(0, "v3DataConversion",true );
                v3DataConversion.UseLockingForThisObject = false;
                if(v3DataConversion.ClassificationType !=  eClassificationType.Free)
                {
                    v3DataConversion.ClassificationType = eClassificationType.Free;
                    v3DataConversion.Update();
                }

                TClassification v3ClassTable = new TClassification(v3DataConversion.ID, _v3TableName, true);
                v3ClassTable.UseLockingForThisObject = false;
                if (v3ClassTable.ClassificationType != eClassificationType.Free) {
                    v3ClassTable.ClassificationType = eClassificationType.Free;
                    v3ClassTable.Update();
                }
                classThis = v3ClassTable;
             }
            /// <summary>
            /// Exspect column to be unique per table, value will be added to classification and link will be added and ignore duplicates
            /// </summary>
            /// <param name="v3ColumnName"></param>
            public void AddClassificationValueFromColumn(string v3ColumnName)
            {
                // Read from the reader's current row. A DBNull converts to an empty string with
                // ToString, so it is skipped like null and "".
                var value = dr[v3ColumnName];
                if (value == null || value.ToString() == "")
                {
                    return;
                }
                // Values longer than 200 characters are cut to the first 200. For example, 250
                // characters become 200, and a 200-character value is kept whole.
                if (value.ToString().Length > 200)
                {
                    value = value.ToString().Substring(0,200);
                }
                // Initialisation is lazy, so a table whose chosen columns are all blank creates no
                // classification nodes.
                if(!doneInit){
                    initForClassifciaton();
                }
                doneInit = true;
                int parentID = 0;
                if (ClassificationParentIDs.ContainsKey(v3ColumnName))
                {
                    parentID = ClassificationParentIDs[v3ColumnName];
                }
                else
                {
                    // The column node sits under this table's node, classThis. The
                    // TClassificationTable call ties that node to the v4 table, and the ID is
                    // cached for the next rows.
                    TClassification v3ClassColumn = new TClassification(classThis.ID, v3ColumnName, true);
                    v3ClassColumn.UseLockingForThisObject = false;
                    if (v3ClassColumn.ClassificationType != eClassificationType.Free)
                    {
                        v3ClassColumn.ClassificationType = eClassificationType.Free;
                        v3ClassColumn.Update();
                    }
                    //Add required v4 table
                    new TClassificationTable(v3ClassColumn.ID, _v4TableForClassification, true);
                    parentID = v3ClassColumn.ID;
                    ClassificationParentIDs.Add(v3ColumnName, parentID);
                }
                // One link row per call, in the ClassificationLink table. ForeignID is the v4
                // record, and Key gets a fresh GUID each time, so two calls for the same row and
                // column create two links.
                Builder v3toV4Classifciation = new Builder(dr, "ClassificationLink");
                v3toV4Classifciation.AddValue("ForeignID", v4ID);
                v3toV4Classifciation.AddValue("ForeignTable", _v4TableForClassification);
                v3toV4Classifciation.AddValue("ClassificationID", parentID );//making them children of the existing classification
                v3toV4Classifciation.AddValue("UserValueText", value);
                v3toV4Classifciation.AddValue("Key", Guid.NewGuid().ToString());
                // The v3 table name and row id are handed to RunConversion together with the
                // insert.
                v3toV4Classifciation.RunConversion(_v3TableName, v3ID);
            }//AddClassificationValueFromColumn
        }//class

        /// <summary>
        /// sets up a builder for a record based on data reader row
        /// add column for each
        /// </summary>
        public partial class Builder
        {
            /// <summary>
            /// Per-insert state. Each Builder describes a single insert into _v4TableName.
            /// </summary>
            int AddedUserID;
            private DateTime? CreatedDate;
            object[] p = new object[0];
            int columnCount;
            string sql;
            /// <summary>
            /// Placeholders in the insert template that stand for the column list and the value
            /// list.
            /// </summary>
            private const string colmnMarker = "{COLUMNS}";
            private const string valueMarker = "{VALUES}";
            private string _v4TableName;
            private DbDataReader _v3DataReader { get; set; }
            public int v4ID { get; set; }
            public int DCUserID;
            public Builder(DbDataReader v3DataReader, string v4TableName)
            {
                _v3DataReader = v3DataReader;
                columnCount = 0;
                _v4TableName = v4TableName;
                // The table name is wrapped in square brackets, so names that clash with SQL
                // keywords, such as a table called Key, still parse on SQL Server.
                sql = "insert into [" + v4TableName + "] (" + colmnMarker + ") values (" + valueMarker + ");";
            }
            /// <summary>
            /// Builds without a reader, so only AddValue can be used. AddColumn would dereference a
            /// null reader.
            /// </summary>
            public Builder(string v4TableName)
            {
                columnCount = 0;
                _v4TableName = v4TableName;
                sql = "insert into [" + v4TableName + "] (" + colmnMarker + ") values (" + valueMarker + ");";
            }
            /// <summary>
            /// Reads the v3 column from the reader's current row at the moment of the call. It must
            /// therefore run after Read and before the next Read.
            /// </summary>
            public void AddColumn(string v4ColumnName, string v3ColumnName)
            {
                buildSql(v4ColumnName, _v3DataReader[v3ColumnName]);
            }
            public void AddValue(string v4ColumnName, object value)
            {
                buildSql(v4ColumnName, value);
            }
        }//Builder

        public Conversion(string v3Connection, string v4Connection)
        {
            setConnections(v3Connection, v4Connection);
        }

        /// <summary>
        /// Stores the two connection specs. Import steps later copy one or the other into TContext
        /// to choose which database the next query uses.
        /// </summary>
        public void setConnections(string v3Connection, string v4Connection)
        {
            _v3Connection = v3Connection;
            _v4Connection = v4Connection;
        }

        public void SetStaff(List<StaffContainer> staffmemebrs)
        {
            CompanyStaff = staffmemebrs;
        }

        /// <summary>
        /// Write-only. Import methods call the stored callback with the current row count, the
        /// total and a message, and they check it for null first.
        /// </summary>
        public FeedbackDelegate Feedback
        {
            set { _callback = value; }
        }

        public SectionDelegate SectionFeedback
        {
            set { _sectionCallback = value; }
        }

        /// <summary>
        /// Must be set before notes are processed, since the progress handler calls it without a
        /// null check.
        /// </summary>
        public NotesDelegate NotesFeedback
        {
            set { _notesCallback = value; }
        }

        /// <summary>
        /// Must be set before address progress is reported, because
        /// AddressProcessor_ProcessAddressProgress calls it without a null check.
        /// </summary>
        public AddressDelegate AddressFeedback
        {
            set { _addressCallback = value; }
        }

        /// <summary>
        /// Runs only the staff import, reported as section 1.
        /// </summary>
        public void RunForStaff()
        {
            updateSection(1, "Staff");
            ImportStaff();
            AddTimedLogEntry("Staff: ", DateTime.Now);
            WaitForNotes();
        }

        /// <summary>
        /// Runs every import in a fixed order, because later steps look up records created by
        /// earlier ones. For example, ImportVehicle finds v4 staff by their v3 EmpID, so Staff must
        /// come before Vehicle. section is post-incremented, so User Fields is reported as 0 and
        /// each following step gets the next number. startTime is never reset, so each log line
        /// shows the time since the whole run began: if Staff ends three minutes in, the line reads
        /// "Staff: 00:03:00...".
        /// </summary>
        public void Run()
        {
            int section = 0;
            DateTime startTime = DateTime.Now;
            NotesProcessor.ProcessNoteProgress += new DCNoteProcessor.ExposeProcessedNotesDelegate(NotesProcessor_ProcessNoteProgress);
            // Removes the previous log, so DCLog.txt holds only this run's entries.
            DeleteTimedLogEntryFile();
            // The audit entry is written to the v4 database, because audit switches the connection
            // to v4 first.
            audit("Data conversion started");

            updateSection(section++, "User Fields");
            ImportUserFields();

            updateSection(section++, "Invoice Currency");
            ImportCurrency();
            AddTimedLogEntry("Invoice Currency: ", startTime);
            WaitForNotes();

            updateSection(section++, "Import Tax Code");
            ImportTaxCodes();
            AddTimedLogEntry("Import Tax Code: ", startTime);
            WaitForNotes();

            updateSection(section++, "Types");
            ImportTypes();
            AddTimedLogEntry("Types: ", startTime);
            WaitForNotes();

            updateSection(section++, "Staff");
            ImportStaff();
            AddTimedLogEntry("Staff: ", startTime);
            WaitForNotes();

            updateSection(section++, "Staff Absenteeism");
            ImportStaffAbsenteeism();
            AddTimedLogEntry("Staff Absenteeism: ", startTime);
            WaitForNotes();

            updateSection(section++, "Staff Vacations");
            ImportStaffVacations();
            AddTimedLogEntry("Staff Vacations: ", startTime);
            WaitForNotes();

            updateSection(section++, "Staff Records");
            ImportStaffRecords();
            AddTimedLogEntry("Staff Records: ", startTime);
            WaitForNotes();

            updateSection(section++, "Staff Salary");
            ImportStaffSalaries();
            AddTimedLogEntry("Staff Salary: ", startTime);
            WaitForNotes();

            updateSection(section++, "Customers");
            ImportCustomers();
            AddTimedLogEntry("Customers: ", startTime);
            WaitForNotes();

            updateSection(section++, "Customer Branches");
            ImportCustBranches();
            AddTimedLogEntry("Customer Branches: ", startTime);
            WaitForNotes();

            updateSection(section++, "Contacts");
            ImportContacts();
            AddTimedLogEntry("Contacts: ", startTime);
            WaitForNotes();

            updateSection(section++, "Vehicle");
            ImportVehicle();
            AddTimedLogEntry("Vehicle: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Categories");
            ImportProductCategorys();
            AddTimedLogEntry("Product Categories: ", startTime);
            WaitForNotes();

            updateSection(section++, "Products");
            ImportProducts();
            AddTimedLogEntry("Products: ", startTime);
            WaitForNotes();

            updateSection(section++, "ProductImages");
            ImportProductImages();
            AddTimedLogEntry("ProductImages: ", startTime);

            updateSection(section++, "Product Suppliers");
            ImportProductSuppliers();
            AddTimedLogEntry("Product Suppliers: ", startTime);
            WaitForNotes();

            updateSection(section++, "Equipment");
            ImportEquipment();
            AddTimedLogEntry("Equipment: ", startTime);
            WaitForNotes();

            updateSection(section++, "Import Tasks");
            ImportTasks();
            AddTimedLogEntry("Import Tasks: ", startTime);
            WaitForNotes();

            updateSection(section++, "Projects");
            ImportProject();
            AddTimedLogEntry("Projects: ", startTime);
            WaitForNotes();

            updateSection(section++, "Project Items");
            ImportProjectItems();
            AddTimedLogEntry("Project Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "PO Main");
            ImportPOMain();
            AddTimedLogEntry("PO Main: ", startTime);
            WaitForNotes();

            updateSection(section++, "PO Details");
            ImportPOItems();
            AddTimedLogEntry("PO Details: ", startTime);
            WaitForNotes();

            updateSection(section++, "Goods Inward");
            ImportGoodsInward();
            AddTimedLogEntry("Goods Inward: ", startTime);
            WaitForNotes();

            updateSection(section++, "Contracts");
            ImportPW();
            AddTimedLogEntry("Contracts: ", startTime);
            WaitForNotes();

            updateSection(section++, "Contract items");
            ImportPWDetails();
            AddTimedLogEntry("Contract items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Contract Engineer");
            ImportPWEngineer();
            AddTimedLogEntry("Contract Engineer: ", startTime);
            WaitForNotes();

            updateSection(section++, "Contract Sites");
            ImportPWSites();
            AddTimedLogEntry("contract sites", startTime);

            updateSection(section++, "Contract Equipment");
            ImportPWEquipment();
            AddTimedLogEntry("Contract Equipment: ", startTime);
            WaitForNotes();

            updateSection(section++, "Sales Orders");
            ImportSOs();
            AddTimedLogEntry("Sales Orders: ", startTime);
            WaitForNotes();

            updateSection(section++, "Sales Order Items");
            ImportSOItems();
            AddTimedLogEntry("Sales Order Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Jobs Sheets");
            ImportJobs();
            AddTimedLogEntry("Jobs Sheets: ", startTime);
            WaitForNotes();

            updateSection(section++, "Job Items");
            ImportJobItems();
            AddTimedLogEntry("Job Sheet Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Post processing jobs");
            PostProcessJobs();

            updateSection(section++, "Job Engineer");
            ImportJobEngineer();
            AddTimedLogEntry("Job Sheet Engineer: ", startTime);
            WaitForNotes();

            updateSection(section++, "Job Equipment");
            ImportJobEquipment();
            AddTimedLogEntry("Job Equipment: ", startTime);
            WaitForNotes();

            updateSection(section++, "FGas");
            ImportFGas();
            AddTimedLogEntry("FGas: ", startTime);
            WaitForNotes();

            updateSection(section++, "Standard faults");
            ImportStandardFaults();
            AddTimedLogEntry("Standard Faults: ", startTime);
            WaitForNotes();

            updateSection(section++, "Jobsheet to Jobsheet Links");
            ImportJobToJobLinks();
            AddTimedLogEntry("JS > JS Links: ", startTime);
            WaitForNotes();

            updateSection(section++, "Invoice Templates");
            ImportInvoiceTemplates();
            AddTimedLogEntry("Invoice Templates: ", startTime);
            WaitForNotes();

            updateSection(section++, "Invoice Template Items");
            ImportInvoiceTemplateItems();
            AddTimedLogEntry("Invoice Template Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Invoice Schedule");
            ImportInvoiceSchedule();
            AddTimedLogEntry("Invoice Schedule: ", startTime);
            WaitForNotes();

            updateSection(section++, "Invoices");
            ImportInvoices();
            AddTimedLogEntry("Invoices: ", startTime);
            WaitForNotes();

            updateSection(section++, "Invoice Items");
            ImportInvoiceItems();
            AddTimedLogEntry("Invoice Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Job to Invoice Links");
            ImportJobToInvoiceLinks();
            AddTimedLogEntry("Job To Invoice Links", startTime);

            updateSection(section++, "Credit");
            ImportCredit();
            AddTimedLogEntry("Credit: ", startTime);
            WaitForNotes();

            updateSection(section++, "Credit Items");
            ImportCreditItems();
            AddTimedLogEntry("Credit Items: ", startTime);
            WaitForNotes();

            updateSection(section++, "Bank Details");
            ImportPaymentBanks();
            AddTimedLogEntry("Bank Details: ", startTime);

            updateSection(section++, "Payment Types");
            ImportPaymentTypes();
            AddTimedLogEntry("Payment Types: ", startTime);

            updateSection(section++, "Payments");
            ImportPayments();
            AddTimedLogEntry("Payments: ", startTime);

            updateSection(section++, "Payment Links");
            ImportPaymentLinks();
            AddTimedLogEntry("Payment Links: ", startTime);

            updateSection(section++, "Product Prices Customer");
            ImportProductPricesCustomer();
            AddTimedLogEntry("Product Prices Customer: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Prices Trade Description");
            ImportProductPricesTradeDescription();
            AddTimedLogEntry("Product Prices Trade Description: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Prices Trade");
            ImportProductPricesTrade();
            AddTimedLogEntry("Product Prices Trade: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Components");
            ImportProductComponents();
            AddTimedLogEntry("Product Components: ", startTime);

            updateSection(section++, "Post processing quote");
            PostProcessQuotes();

            updateSection(section++, "Post processing project job costing");
            PostProcessProjectJCTotals();

            updateSection(section++, "Call History");
            CallHistory();
            AddTimedLogEntry("Call History: ", startTime);
            WaitForNotes();

            updateSection(section++, "Call Backs");
            CallBacks();
            AddTimedLogEntry("Call Backs: ", startTime);
            WaitForNotes();

            updateSection(section++, "Tech Incidents");
            TechIncidents();
            AddTimedLogEntry("Tech Incidents: ", startTime);
            WaitForNotes();

            updateSection(section++, "Diary");
            ImportDiary();
            AddTimedLogEntry("Diary: ", startTime);
            WaitForNotes();

            updateSection(section++, "Diary Links");
            ImportDiaryLinks();
            AddTimedLogEntry("Diary Links: ", startTime);
            WaitForNotes();

            updateSection(section++, "Diary Notifications");
            ImportDiaryNotifications();
            AddTimedLogEntry("Diary Notifications: ", startTime);
            WaitForNotes();

            updateSection(section++, "Text Message Log");
            ImportTextMessageLog();
            AddTimedLogEntry("Text Message Log: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Locations");
            ImportProductsLocations();
            AddTimedLogEntry("Product Locations: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Locations Link");
            ImportProductsLocationsLink();
            AddTimedLogEntry("Product Locations Link: ", startTime);
            WaitForNotes();

            updateSection(section++, "Product Stock");
            SetProductStockTotals();
            AddTimedLogEntry("Product Stock: ", startTime);
            WaitForNotes();

            updateSection(section++, "Document Links");
            ImportDocuments();
            AddTimedLogEntry("Document Links: ", startTime);

            updateSection(section++, "Purchase Order Links");
            ImportPOLinks();
            AddTimedLogEntry("PO Links", startTime);

            updateSection(section++, "Purchase Order Item Links");
            ImportPODetailsLinks();
            AddTimedLogEntry("PO Item Links", startTime);

            // Sets the v4 connection before the notes step, whatever connection the last import
            // left in place.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            WaitForNotes();
            if (ConvertNotes)
            {
                updateSection(section++, "Notes");
                AddTimedLogEntry("Notes: ", startTime);
                NotesProcessor.ProcessNotes();
            }
            OnRequestCustomer();
            // Keeps a timestamped copy of this run's log beside DCLog.txt.
            RenameTimedLogEntryFile();
            updateSection(section++, "END");

            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a null invocation.
            ConversionFinishedDelegate finished = OnConversionFinish;
            if (finished != null)
            {
                finished();
            }
        }

        /// <summary>
        /// Forwards the address processor's progress to the callback set through AddressFeedback.
        /// </summary>
        private void AddressProcessor_ProcessAddressProgress(int count, int max)
        {
            _addressCallback(count, max);
        }

        /// <summary>
        /// Forwards the notes processor's progress to the callback set through NotesFeedback.
        /// </summary>
        private void NotesProcessor_ProcessNoteProgress(int processCount, int maxCount)
        {
            _notesCallback(processCount, maxCount);
        }

        private void WaitForNotes()
        {
        }

        /// <summary>
        /// Constructs the owner company while the v4 connection is active, then switches to v3 and
        /// looks for a cust row whose aname equals its name. Single quotes are doubled so a name
        /// such as A'B becomes 'A''B' in the SQL. The ID is returned only when exactly one row
        /// matches; no match or several matches give 0. The connection is left on v3.
        /// </summary>
        private int findOwnerCompany() {
            //Only need lowest level
            int ownerCompanyID = 0;
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            TOwnerCompany ownerCompany = new TOwnerCompany();
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            string companyName = (ownerCompany.CompanyName ?? "").Replace("'", "''");
            string fromtxt = " from cust where aname = '" + companyName + "' ";
            if (Sql.ExecuteGetFirstValue("select count(*) " + fromtxt).Value == 1)
            {
                ownerCompanyID = Sql.ExecuteGetFirstValue("select id " + fromtxt).Value;
            }
            return ownerCompanyID;
        }

        private void DeleteTimedLogEntryFile()
        {
            string logPath = Application.StartupPath;
            // Adds a trailing backslash only when StartupPath lacks one, so the file name joins
            // cleanly either way.
            logPath = logPath.EndsWith("\\") ? logPath : logPath + "\\";
            logPath += "DCLog.txt";
            File.Delete(logPath);
        }

        private void RenameTimedLogEntryFile()
        {
            string logPath = Application.StartupPath;
            string copyPath = logPath;
            // hh is the 12-hour clock and the stamp carries no AM/PM marker. Because Copy is
            // called with overwrite true, a copy with the same stamp replaces the earlier file.
            string stamp = DateTime.Now.ToString("_dd-MM-yy_hh-mm");
            copyPath = copyPath.EndsWith("\\") ? copyPath : copyPath + "\\";
            copyPath = copyPath + "DCLog" + stamp + ".txt";
            logPath = logPath.EndsWith("\\") ? logPath : logPath + "\\";
            logPath += "DCLog.txt";
            File.Copy(logPath, copyPath, true);
        }

        /// <summary>
        /// Each call adds one line: the section name followed by TimeSpan's default text. For
        /// example, 1 minute 5.5 seconds prints "00:01:05.5000000".
        /// </summary>
        private void AddTimedLogEntry(string SectionName, DateTime StartTime)
        {
            string logPath = Application.StartupPath;
            logPath = logPath.EndsWith("\\") ? logPath : logPath + "\\";
            logPath += "DCLog.txt";
            TimeSpan elapsed = DateTime.Now - StartTime;
            TDebug.WriteForceToFile(logPath, SectionName + elapsed.ToString());
        }

        private void audit(string s)
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            TAudit.Write(TConst.AuditType.General, s);
        }

        /// <summary>
        /// Does nothing when no section callback is set. Otherwise it reports the step number
        /// against TOTAL_SECTIONS along with the step's title.
        /// </summary>
        private void updateSection(int i, string s)
        {
            if (_sectionCallback != null)
            {
                _sectionCallback(i, TOTAL_SECTIONS, s);
            }
        }

        /// <summary>
        /// Copies every row of the v3 Vehicles table into the v4 Vehicle table, then attaches the
        /// row's notes and classification links to the new v4 record.
        /// </summary>
        public void ImportVehicle()
        {
            string v3TableName = "Vehicles";
            string v4TableName = "Vehicle";
            string logMessage = "Vehicle";
            // fromText is shared by the count query and the select, so both see the same rows.
            string fromText = "from " + v3TableName;
            string sql = "select * " + fromText;
            // The count query and the opening of the reader both run against v3.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int ID;
            int currentCount = 0;
            int totalCount =  Sql.ExecuteGetFirstValue("select count(*) " + fromText).Value;
            if (_callback != null)
            {
                _callback(currentCount, totalCount, v3TableName);
            }
            DbDataReader dr;
            DbConnection dbConn = null;
            // dbConn is passed by ref and comes back holding the reader's connection, so the
            // finally block can close it.
            dr = Sql.ExecuteSQLGetDR(ref dbConn, sql);
            Builder v3toV4;
            try
            {
                // Switching to v4 after the reader is open sends the lookups and inserts inside
                // the loop to v4, while the reader keeps reading through its own v3 connection.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                // One builder serves the whole table, so its column nodes are created once and
                // reused for every vehicle.
                ClassificationBuilder vehClass = new ClassificationBuilder(dr, v4TableName, v3TableName);
                while (dr.Read())
                {
                    ID = GetValueI(dr, "ID");
                    // The pre-increment counts the first row as 1, so with ModCounter 25 the first
                    // report comes on the 25th vehicle.
                    if ((++currentCount % ModCounter == 0) && (_callback != null))
                    {
                        _callback(currentCount, totalCount, logMessage + ": " + ID.ToString());
                    }
                    // A new Builder for each row, so no values carry over from the previous
                    // vehicle.
                    v3toV4 = new Builder(dr, v4TableName);//auto converts any columns to v4 with same name
                    var contactID = GetV4ContactIDFromV3StaffID(GetValueI(dr, "EmpID"));
                    var purchaseTypeClassificationID = GetV4PurchaseTypeFromV3Types(GetValueI(dr, "PurchaseType"));
                    var vehicleTypeClassificaitonID = GetV4VehicleTypeFromV3Types(GetValueI(dr, "VehicleType"));
                    var fuelTypeClassificationID = GetV4FuelTypeFromV3Types(GetValueI(dr, "FuelType"));
                    
                    // The v4 staff record is found from the v3 EmpID. When none is found,
                    // ContactID is left out of the insert rather than written as 0.
                    var v4Contact = (TStaff)GenericV4ObjectLookup(typeof(TStaff), GetValueI(dr, "EmpID"));
                    if (v4Contact != null)
                    {
                        v3toV4.AddValue("ContactID", v4Contact.ID);
                    }

                    // Each of the three lookups follows the same pattern: find the parent
                    // classification by name, then match the v3 value under it. The ID column is
                    // added only when a match exists.
                    int parentPTClassificationID = GetV4ClassificationParentID("Vehicle Purchase Type");
                    var v3PTVal = GetValueI(dr, "PurchaseType");
                    TClassification classPT = V4ClassificationObjectLookUp(v3PTVal, "VehiclePurchaseTypes", parentPTClassificationID);

                    if (classPT != null)
                    {
                        v3toV4.AddValue("PurchaseTypeClassificationID", classPT.ID);
                    }

                    int parentFTClassificationID = GetV4ClassificationParentID("Fuel Type");
                    var v3FTVal = GetValueI(dr, "FuelType");
                    TClassification classFT = V4ClassificationObjectLookUp(v3FTVal, "VehicleFuelTypes", parentFTClassificationID);
                    if (classFT != null)
                    {
                        v3toV4.AddValue("FuelTypeClassificationID", classFT.ID);
                    }

                    int parentVTClassificationID = GetV4ClassificationParentID("Vehicle Category");
                    var v3VTVal = GetValueI(dr, "VehicleType");
                    TClassification classVT = V4ClassificationObjectLookUp(v3VTVal, "VehicleCategories", parentVTClassificationID);
                    if (classVT != null)
                    {
                        v3toV4.AddValue("VehicleTypeClassificationID", classVT.ID);
                    }

                    // Each AddColumn call maps a v4 column to a differently named v3 column. For
                    // example, RegistrationNo becomes Registration and ChassisNo becomes VIN.
                    v3toV4.AddColumn("Registration", "RegistrationNo");
                    v3toV4.AddColumn("Make", "Make");
                    v3toV4.AddColumn("Model", "Model");
                    v3toV4.AddColumn("Colour", "Colour");
                    v3toV4.AddColumn("PurchaseMileage", "PurchaseMileage");
                    v3toV4.AddColumn("TaxClass", "TaxClass");
                    v3toV4.AddColumn("VIN", "ChassisNo");
                    v3toV4.AddColumn("EngineNumber", "EngineNo");
                    v3toV4.AddColumn("EngineCapacity", "EngineCapacity");
                    v3toV4.AddColumn("LastTaxDate", "LastTaxDate");
                    v3toV4.AddColumn("TaxPeriod", "TaxPeriod");
                    v3toV4.AddColumn("LastInsuranceRenewal", "LastInsuranceDate");
                    v3toV4.AddColumn("InsurancePeriod", "InsurancePeriod");
                    v3toV4.AddColumn("NextServiceMileage", "NextServiceMileage");
                    v3toV4.AddColumn("MOTDue", "MOTDueDate");
                    v3toV4.AddColumn("FirstRegistrationDate", "FirstRegDate");
                    v3toV4.AddColumn("PurchaseDate", "PurchaseDate");
                    v3toV4.AddColumn("PurchaseCost", "PurchaseCost");
                    v3toV4.AddColumn("P11dValue", "P11dValue");
                    v3toV4.AddColumn("MechWarrantyExpires", "MechWarrantyExpiryDate");
                    v3toV4.AddColumn("BodyWarrantyExpires", "BodyWarrantyExpiryDate");
                    v3toV4.AddColumn("SoldDate", "SoldDate");
                    v3toV4.AddColumn("SoldValue", "SoldCost");
                    v3toV4.AddColumn("RetiredOrScrapped", "Retired");
                    v3toV4.AddColumn("RetiredScrappedDate", "RetiredDate");
                    v3toV4.AddColumn("AssetNo", "AssetNo");
                    v3toV4.AddColumn("CO2", "CO2");
                    v3toV4.AddColumn("KeyNo", "KeyNo");
                    v3toV4.AddColumn("RadioCode", "RadioCode");
                    v3toV4.AddColumn("Doors", "NoDoors");
                    v3toV4.AddColumn("TyreDetails", "TyreDetails");
                    v3toV4.AddColumn("DocumentRef", "DocumentRef");
                    // Returns the ID of the new v4 vehicle, which the notes and classification
                    // steps below attach to.
                    int v4ID = v3toV4.RunConversion(v3TableName, ID);

                    //Notes
                    string notes = GetValue(dr, "Notes");
                    // The notes are attached to the new v4 record by its table name, together with
                    // the v3 table and row id.
                    AddNotes(v4ID, TVehicle.DatabaseTableName, notes, v3TableName, ID);

                    //Classification
                    vehClass.v4ID = v4ID;
                    // Both IDs must match the current row before the column calls, because each
                    // link row is written with them.
                    vehClass.v3ID = ID;
                    // The same three v3 values used in the lookups above are also stored as free
                    // text under this table's classification node.
                    vehClass.AddClassificationValueFromColumn("VehicleType");
                    vehClass.AddClassificationValueFromColumn("PurchaseType");
                    vehClass.AddClassificationValueFromColumn("FuelType");
                }
            }
            finally
            {
                // The v3 connection is closed even if a row throws. The connection spec is left
                // pointing at v4.
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

       
    }//class
}//namespace
