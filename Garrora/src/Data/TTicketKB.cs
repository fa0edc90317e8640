using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Garrora.Printing;
using System.IO.Compression;
using static Garrora.Data.TSuperBase;
using Core.Exceptions;
using Garrora.Data;
using Garrora.HTMLParser;

namespace Garrora.Data
{
    /// <summary>
    /// TTicket object
    /// </summary>
    public class TTicketKB : TBase
    {

        /// <summary>
        /// HTML Notes for this ticket
        /// </summary>
        string _HTML;
        /// <summary>
        /// Flat text Notes for this ticket (HTML stripped out)
        /// </summary>
        string _PlainText;

        /// <summary>
        /// Category ClassificationID (default value = 0)
        /// </summary>
        int _CategoryClassificationID;
        /// <summary>
        /// Status ClassificationID (default value = 0)
        /// </summary>
        int _StatusClassificationID;
        /// <summary>
        /// Type ClassificationID (default value = 0)
        /// </summary>
        int _TypeClassificationID;


        /// <summary>
        /// Cached status classification; only meaningful while StatusClassification_CACHED is true,
        /// because the getter rebuilds it when the flag is false.
        /// </summary>
        TClassification _StatusClassification;
        /// <summary>
        /// Flag to say if _StatusClassification has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool StatusClassification_CACHED;

        /// <summary>
        /// Cached type classification; the TypeClassificationID setter clears
        /// TypeClassification_CACHED so the next read reloads it.
        /// </summary>
        TClassification _TypeClassification;
        /// <summary>
        /// Flag to say if _TypeClassification has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool TypeClassification_CACHED;

        /// <summary>
        /// Cached category classification; the CategoryClassificationID setter clears
        /// CategoryClassification_CACHED so the next read reloads it.
        /// </summary>
        TClassification _CategoryClassification;
        /// <summary>
        /// Flag to say if _CategoryClassification has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool CategoryClassification_CACHED;


        /// <summary>
        /// Ticket description (used in reports and search screen headings)
        /// </summary>
        string _Description;

        /// <summary>
        /// Holds the next available KBNumber
        /// e.g. if have TKB001 - TKB005 then the next KBNumber= 6
        /// can be used to construct the SINums for display e.g. KB000006
        /// </summary>
        int _KBNumber;

        /// <summary>
        /// (FK) UserID 
        ///
        /// userID of the ticket originator
        /// </summary>
        int _OwnerUserID;

        /// <summary>
        /// Cached User object for OwnerUserID
        /// </summary>
        TUser _ReportedUser;

        /// <summary>
        /// Flag to say if _ReportedUser has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool Reporteduser_CACHED;

        /// <summary>
        /// (FK) Ticket product ID
        /// </summary>
        int _ProductID;

        /// <summary>
        /// Cached Ticket Product object for ProductID
        /// TicketProduct object to hold product than this ticeket refers to 
        /// </summary>
        TTicketProduct _TicketProduct;

        /// <summary>
        /// Flag to say if _TicketProduct has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool TicketProduct_CACHED;

        /// <summary>
        /// (FK) Ticket product Component ID
        /// </summary>
        int _ProductComponentID;

        /// <summary>
        /// Cached Ticket Product Component object for ProductComponentID
        /// TicketProductComponent object to hold product Componet than this ticeket refers to 
        /// </summary>
        TTicketProductComponent _TicketProductComponent;

        /// <summary>
        /// Flag to say if _TicketProduct has been cached.  (always check this flag before using the cached property)
        /// </summary>
        [GarroraCacheFlag()]
        public bool TicketProductComponent_CACHED;
        // Unique to TTicket -------------------------------------
     
        #region Ticket overriden base Fields (not in TBase) ==============================

        /// <summary>
        /// This is for 'Object_GetFriendlyName'
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }


        #endregion Ticket overriden base Fields (not in TBase) ===========================

        #region Ticket defaults ==========================================================

        /// <summary>
        /// This entry will automatically put in the correct default values for the ticket from settings
        /// e.g. DefaultStatus, DefaultCategory
        /// use GetBlank() to create a new ticket, it will call this automatically
        /// 
        /// ** Never use TTicket.New.  This will not use the defaults **
        /// </summary>
        public TTicketKB() : this(-1, eReadOptions.none)
        {
            // This is the 'constructor' for a new blank ticket, but will not save to database, it is blank.
            //

            // We would typically save the blank ticket to hold any attached files (MessageID needs to be set)

            CategoryClassificationID = Settings.Tickets.DefaultKBCategoryID;  // Have to manually set these the class constructor is not virtual!!!
            // These assignments run after the chained constructor, so they pass through the
            // property setters and their change checks, and they also clear the classification
            // cache flags.
            StatusClassificationID = Settings.Tickets.DefaultKBStatusID;//       (can only call TTicket.SetDefaultValues() manually)

        }

        /// <summary>
        /// An ItemID above 0 loads the record straight away. Any other value, such as the -1 the
        /// parameterless constructor passes, leaves a blank object that is not yet in the database.
        /// </summary>
        public TTicketKB(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            UseLockingForThisObject = false;

            // The table name is copied into the base field before ReadDatabase, which comes next
            // and needs it.
            _databaseTableName = DatabaseTableName;

            if (ItemID > 0)
            {
                ReadDatabase();
            }

        }

        #endregion Ticket defaults =======================================================

        /// <summary>
        /// Looked up once from the metadata table when the type is first used. If TTicketKB has no
        /// entry there, type initialisation fails.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketKB)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketKB)].FriendlyName;

        #region HTML ======================================================================
        /// <summary>
        /// HTML notes (setting this also updates PlainText)
        /// </summary>
        public string HTML
        {
            get { return _HTML; }
            set
            {
                if (propertyChangeChecks(this, _HTML, value, "HTML"))
                {
                    _HTML = value;

                    // PlainText is always regenerated from the new HTML, so any earlier direct
                    // PlainText value is overwritten. The backing field is set directly, so no
                    // separate PlainText change notification is raised.
                    _PlainText = TParseFunctions.GetPlainText(_HTML, TParseFunctions.ePlainTextFormatting.PreserveFormatting);

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion HTML ===================================================================

        #region PlainText ======================================================================
        /// <summary>
        /// Plain text notes (HTML stripped out)
        /// </summary>
        public string PlainText
        {
            get { return _PlainText; }
            set
            {
                // Setting PlainText directly does not touch HTML, so the two can differ until HTML
                // is next set.
                if (propertyChangeChecks(this, _PlainText, value, "PlainText"))
                {
                    _PlainText = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion PlainText ===================================================================

        #region CategoryClassificationID ==================================================
        /// <summary>
        /// Classification ID (regardign category of ticket)
        /// </summary>
        public int CategoryClassificationID
        {
            get { return _CategoryClassificationID; }
            set
            {
                // Unlike the other setters, this overload takes the property name first and an
                // extra true flag. Its meaning is defined in the base class.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _CategoryClassificationID, value, true))
                {
                    _CategoryClassificationID = value;
                    // Clearing the flag makes CategoryClassification reload for the new ID on its
                    // next read.
                    CategoryClassification_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion CategoryClassificationID ===============================================

        #region StatusClassificationID ====================================================
        /// <summary>
        /// Open or closed, set this as value of Ticket status
        /// see ESetting.Tickets.TicketStatus
        /// </summary>
        public int StatusClassificationID
        {
            get { return _StatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _StatusClassificationID, value, true))
                {
                    _StatusClassificationID = value;
                    // Clearing the flag makes StatusClassification reload for the new ID on its
                    // next read.
                    StatusClassification_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion StatusClassificationID =================================================

        #region TypeClassificationID ======================================================
        /// <summary>
        /// Classification ID (regarding Type of ticket)
        /// </summary>
        public int TypeClassificationID
        {
            get { return _TypeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _TypeClassificationID, value, true))
                {
                    _TypeClassificationID = value;

                    // Clearing the flag makes TypeClassification reload for the new ID on its next
                    // read.
                    TypeClassification_CACHED = false;

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TypeClassificationID ===================================================

        #region StatusDescription =========================================================
        /// <summary>
        /// Status Description (from _StatusClassification.Description)
        /// </summary>
        [GarroraReportOptions(true, false, "Status")]
        public string StatusDescription
        {
            get
            {
                // An ID with no matching classification gives an empty string rather than null, so
                // reports never get null.
                if (StatusClassification != null)
                    return StatusClassification.Description;
                else
                    return "";
            }
        }
        #endregion StatusDescription ======================================================
        #region CategoryDescription =========================================================
        /// <summary>
        /// Category Description (from _CategoryClassification.Description)
        /// </summary>
        [GarroraReportOptions(true, false, "Category")]
        public string CategoryDescription
        {
            get
            {
                if (CategoryClassification != null)
                    return CategoryClassification.Description;
                else
                    return "";
            }
        }
        #endregion CategoryDescription ======================================================
        #region TypeDescription =========================================================
        /// <summary>
        /// Type Description (from _TypeClassification.Description)
        /// </summary>
        [GarroraReportOptions(true, false, "Type")]
        public string TypeyDescription
        {
            get
            {
                if (TypeClassification != null)
                    return TypeClassification.Description;
                else
                    return "";
            }
        }
        #endregion TypeDescription ==================================================
        #region StatusClassification ======================================================
        /// <summary>
        /// TClassification stored in database (cached)
        /// </summary>
        public TClassification StatusClassification
        {
            get
            {
                if (!StatusClassification_CACHED)
                {
                    // If it is not cached then do lookup
                    _StatusClassification = null;

                    // The lookup is attempted even when the ID is 0 or below. A missing record is
                    // swallowed, the cache holds null, and it is not retried until the ID changes
                    // or the flag is cleared.
                    try
                    {
                        // Need to include archived records, can still have archived Prices
                        _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException)
                    {
                        //not a problem, leave classifiction as is (probably different database)
                    }
                    // The flag is set whether or not the lookup found a record, so a missing
                    // record is looked up only once.
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
            set
            {
                // Assigning directly overrides the cache without changing StatusClassificationID,
                // so the object and the ID can disagree.
                _StatusClassification = value;
                StatusClassification_CACHED = true;
            }
        }
        #endregion StatusClassification ===================================================

        #region TypeClassification ========================================================
        /// <summary>
        /// TClassification stored in database (cached)
        /// </summary>
        public TClassification TypeClassification
        {
            get
            {
                if (!TypeClassification_CACHED)
                {
                    // If it is not cached then do lookup
                    _TypeClassification = null;

                    // Same pattern as StatusClassification: archived records are included, and a
                    // missing record leaves the cache holding null.
                    try
                    {
                        // Need to include archived records, can still have archived Prices
                        _TypeClassification = new TClassification(_TypeClassificationID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException)
                    {
                        //not a problem, leave classifiction as is (probably different database)
                    }
                    TypeClassification_CACHED = true;
                }
                return _TypeClassification;
            }
            set
            {
                // Assigning directly does not change TypeClassificationID.
                _TypeClassification = value;
                TypeClassification_CACHED = true;
            }
        }
        #endregion TypeClassification =====================================================

        #region CategoryClassification ====================================================
        /// <summary>
        /// TClassification stored in database (cached)
        /// </summary>
        public TClassification CategoryClassification
        {
            get
            {
                if (!CategoryClassification_CACHED)
                {
                    // If it is not cached then do lookup
                    _CategoryClassification = null;

                    // Same pattern as StatusClassification: archived records are included, and a
                    // missing record leaves the cache holding null.
                    try
                    {
                        // Need to include archived records, can still have archived Prices
                        _CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException)
                    {
                        //not a problem, leave classifiction as is (probably different database)
                    }
                    CategoryClassification_CACHED = true;
                }
                return _CategoryClassification;
            }
            set
            {
                // Assigning directly does not change CategoryClassificationID.
                _CategoryClassification = value;
                CategoryClassification_CACHED = true;
            }
        }
        #endregion CategoryClassification =================================================



        #region Description ================================================================
        /// <summary>
        /// Description
        ///
        /// e.g. Internet require Repairs Mitsubishi printer
        /// </summary>
        [GarroraReportOptions(true, true, "Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Description==============================================================

        #region KBNumber ========================================================
        /// <summary>
        /// KB number, assigned automatically on save when it is 0
        /// </summary>
        [GarroraReportOptions(true, true, "KB Number")]
        public int KBNumber
        {
            get { return _KBNumber; }
            set
            {
                // A value of 0 means no number is assigned yet. UpdateSpecific replaces 0 with the
                // next free number on save.
                if (propertyChangeChecks(this, _KBNumber, value, "KBNumber"))
                {
                    _KBNumber = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion KBNumber =====================================================

        #region OwnerMessageID ======================================================
        /// <summary>
        /// (FK) UserID 
        ///
        /// userID of the ticket originator
        /// </summary>
        public int OwnerUserID
        {
            get { return _OwnerUserID; }
            set
            {
                if (propertyChangeChecks(this, _OwnerUserID, value, "OwnerUserID"))
                {
                    _OwnerUserID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Reported primary user of ticket
        /// </summary>
        public TUser ReporterUser
        {
            get
            {
                // The flag is only set when OwnerUserID is above 0. With no owner, every read
                // re-checks and returns null or whatever was cached before.
                if (!Reporteduser_CACHED)
                {
                    // Changing OwnerUserID does not clear Reporteduser_CACHED, so a user already
                    // loaded stays in place after the ID changes.
                    if (OwnerUserID > 0)
                    {
                        // Unlike the other lookups, this one does not catch
                        // RecordNotFoundException.
                        _ReportedUser = new TUser(OwnerUserID, eReadOptions.Any_USE_WITH_CARE);

                        Reporteduser_CACHED = true;
                    }
                }
                return _ReportedUser;
            }



        }

        public string ReporterUserName
        {
            get
            {
                if (ReporterUser != null)
                {
                    return ReporterUser.UserName;
                }
                // The fallback text is shown for a missing owner and for an owner whose record
                // returns null.
                return "Unassigned";
            }

        }

        #endregion OwnerMessageID ==================================================

        #region Ticket Products =======================================================
        /// <summary>
        /// Ticket product ID
        /// </summary>
        public int ProductID
        {
            get { return _ProductID; }
            set
            {
                // Changing ProductID does not clear TicketProduct_CACHED, so an already loaded
                // product stays cached after the change.
                if (propertyChangeChecks(this, _ProductID, value, "ProductID"))
                {
                    _ProductID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Cached Ticket Product object for ProductID
        /// TicketProduct object to hold product than this ticeket refers to
        /// ifthis is empty or does not find the record it returns "" on the ProductName
        /// </summary>
        public TTicketProduct TicketProduct
        {
            get
            {
                if (!TicketProduct_CACHED)
                {
                    _TicketProduct = null;
                    // An ID of 0 or below skips the database and caches null, which makes
                    // ProductName return an empty string.
                    if (ProductID > 0)
                    {
                        try
                        {
                            _TicketProduct = new TTicketProduct(ProductID, eReadOptions.Archived);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                    // The flag is set even when nothing was found, so a missing record is not
                    // queried again.
                    TicketProduct_CACHED = true;
                }
                return _TicketProduct;
            }
        }

        /// <summary>
        /// Ticket Product  description
        /// </summary>
        [GarroraReportOptions(true, true, "Product")]
        public string ProductName
        {
            get
            {
                if (TicketProduct != null)
                {
                    return TicketProduct.Description;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Ticket Product Component description
        /// </summary>
        [GarroraReportOptions(true, true, "Component")]
        public string ProductComponentName
        {
            get
            {
                if (TicketProductComponent != null)
                {
                    return TicketProductComponent.Description;
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// (FK) Ticket Product Component ID
        /// </summary>
        public int ProductComponentID
        {
            get { return _ProductComponentID; }
            set
            {
                // Changing ProductComponentID does not clear TicketProductComponent_CACHED.
                if (propertyChangeChecks(this, _ProductComponentID, value, "ProductComponentID"))
                {
                    _ProductComponentID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Cached Ticket Product Component object for ProductComponentID
        /// TicketProductComponent object to link the 'product component' than this ticeket refers to
        /// does not find the record it returns "" on the ProductComponentName
        /// </summary>
        public TTicketProductComponent TicketProductComponent
        {
            get
            {
                if (!TicketProductComponent_CACHED)
                {
                    _TicketProductComponent = null;
                    // An ID of 0 or below caches null, which makes ProductComponentName return an
                    // empty string.
                    if (_ProductComponentID > 0)
                    {
                        try
                        {
                            _TicketProductComponent = new TTicketProductComponent(_ProductComponentID, eReadOptions.Archived);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                    TicketProductComponent_CACHED = true;
                }
                return _TicketProductComponent;
            }
        }
        #endregion Ticket Products ====================================================


        #region GetNextKBNumber ===========================================================
        /// <summary>
        /// Used to get the next unused KB number.
        /// </summary>

        public int GetNextKBNumber()
        {

            int rt;
            try
            {

                // All rows are counted, including deleted and archived ones, so their numbers are
                // not handed out again. An empty table gives null.
                int? maxTKBNumber = Sql.ExecuteGetFirstValue(Sql.Format("select max(KBNumber) from TicketKB WHERE 1=1 "));
                if (maxTKBNumber != null)
                {

                    // Example: if the highest KBNumber is 5, rt becomes 5 and the method
                    // returns 6.
                    rt = (int)maxTKBNumber;
                }
                else
                {

                    rt = 0;
                }

            }
            catch
            {
                // A query failure is passed on rather than restarting the numbers at 1.
                throw;
            }

            // The next number is the maximum plus one. The number is not reserved, so two
            // concurrent saves can get the same value. The key-violation handler in UpdateSpecific
            // deals with that for drafts.
            return ++rt;

        }
        #endregion GetNextKBNumber ========================================================


        #region GetSearchList ===============================================================
        /// <summary>
        /// Supply some Sql (must be a select * from {0} ... combination)
        ///  * the result has to be a select * as TJob will be returned in the TSuper view.
        /// </summary>
        /// <param name="SQL">Must be a select * from {0} ...</param>
        /// <returns>returnsTSuperBase List</returns>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> rt = new List<TSuperBase>();
            // The query's columns must match what LoadData reads, because each row is loaded into
            // a TTicketKB and returned as its base type.
            foreach (TTicketKB rec in GetListSQL(SQL, false))
            {
                rt.Add(rec);
            }
            return rt;
        }

        #endregion GetSearchList ==========================================================


        #region GetList ===================================================================
        /// <summary>
        /// Returns a list of ticketsrecord (all in database if you ignore the filter flags)
        /// </summary>
        /// <returns>List of TTicket</returns>
        public static List<TTicketKB> GetList()
        {
             // The {!dad} token is expanded by Sql.Format into the row filter, so this returns
             // only the rows that filter lets through.
             return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName), false);
        }
        #endregion GetList ================================================================

        #region GetArchivedAndDeleted ====================================================
        public static List<TTicketKB> GetArchivedAndDeleted()
        {
            // This is the reverse of the normal filter: it returns only rows flagged as archived
            // or as deleted.
            return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName), false);
        }
        #endregion GetArchivedAndDeleted =================================================

        #region GetListSQL ===============================================================

        private static List<TTicketKB> GetListSQL(string SQL, bool preloadAccountManager)
        {
            // This starting instance is never added to the list. Each row gets its own new object
            // in the loop. Creating it also runs the default-setting constructor.
            TTicketKB TKB = new TTicketKB();

            List<TTicketKB> rt = new List<TTicketKB>();

            DbContainer dbc = new DbContainer();

            // With -1 the limit check never triggers, so every row is read.
            int limit = -1;

            try
            {


                // GetListEnd in the finally block releases the reader even if LoadData throws
                // partway through.
                dbc = GetListStart(SQL);

                int i = 0;

                while (dbc.dataReader.Read())
                {
                    i++;  // as the data reader does not have row numbers in it we increment it.

                    // A fresh object per row is needed, because reusing one would put the same
                    // reference in the list many times.
                    TKB = new TTicketKB();
                    TKB.LoadData(dbc.dataReader, false);

                    rt.Add(TKB);

                    if ((limit >= 0) && (i >= limit)) break;

                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return rt;
        }
        #endregion GetListSQL ============================================================

        #region SetDefaultValues =========================================================
        /// <summary>
        /// This sets the default values for the ticket
        /// </summary>
        public void SetDefaultValues()
        {
        }
        #endregion SetDefaultValues ======================================================

        #region Add (and derivatives) ====================================================

        /// <summary>
        /// add (this overrides the base class so that SetDefaultValues() is called automatically)
        /// </summary>
        public override void Add()
        {
            // The defaults are applied after base.Add so that anything Add resets does not
            // overwrite them.
            base.Add(); // Add as normal, but then add specific Ticket default values AFTER
            SetDefaultValues();
        }

        /// <summary>
        /// add with DRAFT flag (this overrides the base class so that SetDefaultValues() is called automatically)
        /// </summary>
        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft); // Add as normal, but then add specific Ticket default values AFTER
            SetDefaultValues();
        }
        #endregion Add (and derivatives) =================================================




        #region Update (and variants) ====================================================
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// How is Ticket to be deleted.  NOTE: This overrides the default TBase method.
        /// </summary>
        /// <returns></returns>
        protected override eDeleteMethod DeleteMethod()
        {
            // All tickets MUST be archived
            return eDeleteMethod.Archive;
        }


        /// <summary>
        /// Update specific. This overrides the default TBase method to save the columns specific to a ticket
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            int vNo = VersionNumber;
            ArrayList vals = new ArrayList();
            int tID = 0;

            // A save with nothing changed writes nothing, and the ID and version are left as they
            // are.
            if (SomethingChanged || isDraft)
            {
                // The number is assigned on the first save. An existing non-zero number is kept.
                if (KBNumber == 0)
                    KBNumber = GetNextKBNumber();

                vals.Add(new columnInfo("KBNumber", KBNumber));
                vals.Add(new columnInfo("OwnerUserID", OwnerUserID));

                vals.Add(new columnInfo("Description", Description));



                vals.Add(new columnInfo("ProductID", ProductID));
                vals.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
                vals.Add(new columnInfo("CategoryClassificationID", CategoryClassificationID));
                vals.Add(new columnInfo("TypeClassificationID", TypeClassificationID));
                vals.Add(new columnInfo("ProductComponentID", ProductComponentID));
                vals.Add(new columnInfo("HTML", HTML));
                vals.Add(new columnInfo("PlainText", PlainText));

                try
                {
                    // vNo is passed by reference and comes back with the stored version. ID is set
                    // from the returned key.
                    tID = DoUpdate(vals, ref vNo, isDraft);

                    VersionNumber = vNo;
                    ID = tID;
                }
                catch (Core.Exceptions.GarroraKeyViolation ex)
                {
                    // Non unique reference number  e.g. ticket number
                    // This is handled as GARRORA should guarantee a unique ticket number, if we are trying to update the
                    // database with a record which is non-unique, the first thing is to try to get it a new ticket number.

                    if (!isDraft) throw ex; // Only a draft gets a new number here, otherwise the key violation is passed on

                    // For a draft, the collision is swallowed: a new number is generated but not
                    // written until the next save. ID and VersionNumber keep their earlier values.
                    string oldNum = KBNumber.ToString();

                    KBNumber = GetNextKBNumber();

                    TDebug.Write("Non-unique InvoiceNumber Exception");
                    TDebug.Write("   TicketNumber was: [" + oldNum + "], trying [" + KBNumber.ToString() + "].");
                }

            }
        }
        #endregion Update (and variants) =================================================

        #region LoadDataSpecific ==========================================================
        /// <summary>
        /// Each column read is wrapped. A column missing from the table raises
        /// IndexOutOfRangeException, which is reported through MissingColumnError instead of being
        /// thrown.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {


                _Description = TBase.AssignValue(_Description, dr["Description"]);
                _KBNumber = TBase.AssignValue(_KBNumber, dr["KBNumber"]);
                _OwnerUserID = TBase.AssignValue(_OwnerUserID, dr["OwnerUserID"]);

                _ProductID = TBase.AssignValue(_ProductID, dr["ProductID"]);
                _StatusClassificationID = TBase.AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
                _CategoryClassificationID = TBase.AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
                _TypeClassificationID = TBase.AssignValue(_TypeClassificationID, dr["TypeClassificationID"]);


                _ProductComponentID = TBase.AssignValue(_ProductComponentID, dr["ProductComponentID"]);

                // Both HTML and PlainText are read from storage as they are. Unlike the HTML
                // setter, PlainText is not regenerated here.
                _HTML = TBase.AssignValue(_HTML, dr["HTML"]);
                _PlainText = TBase.AssignValue(_PlainText, dr["PlainText"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // Database out of date  (temporary fix for now)
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        #endregion LoadDataSpecific =======================================================

    }
}
