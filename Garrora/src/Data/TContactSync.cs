using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.Common;
using Garrora.Containers;
using System.Reflection;
using Core.Exceptions;
using Core;

namespace Garrora.Data
{
    public class TContactSync : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContactSync)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContactSync)].FriendlyName;

        private static bool IsSingleModeBD_CACHED = false;
        private static bool IsSingleModeDB = true;

        private int _ContactID;
        private int _ForeignID;
        private int _ForeignGrouping;
        private string _ForeignTable;
        private string _ForeignObject;
        private string _Status;
        private string _CloudStatus;
        private Core.eSyncFlavour _SyncFlavour;

        private static bool isBatchProcess = false;

        #region "caching"

        private TJob _job;
        [GarroraCacheFlag]
        public bool Job_CACHED = false;

        private TProduct _product;
        [GarroraCacheFlag]
        public bool Product_CACHED = false;

        private TObjectPackage _actionListPackage;
        [GarroraCacheFlag]
        public bool ActionList_CACHED = false;
        
    private TAddress _address;
        [GarroraCacheFlag]
        public bool Address_CACHED = false;

        private TCertificateData _certificae;
        [GarroraCacheFlag]
        public bool Certificate_CACHED = false;

        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED = false;

        #endregion

        protected override string GetObjectFriendlyName
        {
            get { return TContactSync.FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return TContactSync.DatabaseTableName; }
        }

        public int ContactID
        {
            get
            {
                return _ContactID;
            }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ForeignGrouping
        {
            get
            {
                return _ForeignGrouping;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignGrouping, value, "ForeignGrouping"))
                {
                    _ForeignGrouping = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ForeignObject
        {
            get
            {
                return _ForeignObject;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignObject, value, "ForeignObject"))
                {
                    _ForeignObject = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (propertyChangeChecks(this, _Status, value, "Status"))
                {
                    _Status = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string CloudStatus
        {
            get
            {
                return _CloudStatus;
            }
            set
            {
                if (propertyChangeChecks(this, _CloudStatus, value, "CloudStatus"))
                {
                    _CloudStatus = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Core.eSyncFlavour SyncFlavour
        {
            get
            {
                return _SyncFlavour;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncFlavour, value, "SyncFlavour"))
                {
                    _SyncFlavour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region "Mobile Property Convenience Methods"

        public string AddressOneLine
        { get { return Address == null ? "" : Address.AddressOneLine; } }

        public string DescriptionAndAddressOneLine
        { get { return Address == null ? "" : Address.DescriptionAndAddressOneLine; } }

        public string AddressDescription
        { get { return Address == null ? "" : Address.Description; } }

        /// <summary>
        /// A null CompanyID on the address reads as 0.
        /// </summary>
        public int AddressCompanyID
        { get { return Address == null ? 0 : Address.CompanyID ?? 0; } }

        public string AddressCompanyName
        {
            get
            {
                string s = "";

                if (Address != null)
                {
                    if (Address.Company != null)
                    {
                        s = Address.Company.DisplayName;
                    }
                }

                return s;
            }
        }

        public string CompanyDescription
        { get { return Address == null ? "" : Address.CompanyName_ForReports; } }

        public string ProductCategoryDescription
        { get { return Product == null ? "" : Product.ProductCategoryDescription; } }

        public string ProductDescription
        { get { return Product == null ? "" : Product.Description; } }

        public string ProductCode
        { get { return Product == null ? "" : Product.ProductCode; } }

        public string ProductType
        { get { return Product == null ? "" : Product.ProductType.ToString(); } }

        public int JobNumber
        { get { return Job == null ? 0 : Job.JobNumber; } }

        public string FullJobNumber
        { get { return Job == null ? "" : Job.FullJobNumber; } }

        public string JobTitle
        { get { return Job == null ? "" : Job.Title; } }

        public DateTime? JobStartDate
        { get { return Job == null ? null : Job.StartDate; } }

        public DateTime? JobEndDate
        { get { return Job == null ? null : Job.EndDate; } }

        public string JobStatus
        { get { return Job == null ? "" : Job.StatusDescription; } }

        public string JobCategory
        { get { return Job == null ? "" : Job.CategoryString; } }

        public bool? JobComplete
        { get { return Job == null ? default(bool?) : Job.Complete; } }

        public string JobCompanyName
        { get { return Job == null ? "" : Job.CompanyName; } }

        public string JobLocationAddressOneLine
        { get { return Job == null ? "" : Job.LocationAddressSingleLine; } }

        public string CertificateTemplateName
        {
            get
            {
                return Certificate == null ? "" : Certificate.TemplateName;
            }
        }

        public string CertificateBaseColour
        {
            get
            {
                return Certificate == null ? "" : Certificate.BaseColourHex;
            }
        }

        public string CertificateReference
        {
            get
            {
                return Certificate == null ? "" : Certificate.CertificateReference;
            }
        }

        public string CertificateClient
        {
            get
            {
                return Certificate == null ? "" : Certificate.CompanyName;
            }
        }

        public string CertificateTitle
        {
            get
            {
                return Certificate == null ? "" : Certificate.Description;
            }
        }

        public DateTime? CertificateDate
        {
            get
            {
                return Certificate == null ? default(DateTime?) : Certificate.CertificateDate;
            }
        }

        public bool? CertificateVerified
        {
            get
            {
                // With no certificate, these nullable flags return false rather than null.
                return Certificate == null ? false : Certificate.Verified;
            }
        }

        public bool? CertificateVoid
        {
            get
            {
                return Certificate == null ? false : Certificate.Void;
            }
        }

        public bool? CertificateIsTemplate
        {
            get
            {
                return Certificate == null ? false : Certificate.IsTemplate;
            }
        }

        public string ActionListDescription
        { get { return ActionListPackage == null ? "" : ActionListPackage.ActionListDescription; } }

        public string ActionListShortCode
        { get { return ActionListPackage == null ? "" : ActionListPackage.ActionListShortCode; } }

        #endregion

        #region "cached properties"

        /// <summary>
        /// If this ContactSync is for a Job, this will retrieve the relevant Job object
        /// </summary>
        public TJob Job
        {
            get
            {
                if (!Job_CACHED)
                {
                    // The cache flag is set only after a successful read. If the record is
                    // missing, the flag stays false and the next access tries the read again.
                    if (_ForeignID <= 0) return null;
                    if (!_ForeignTable.Equals(TJob.DatabaseTableName)) return null;
                    try
                    {
                        _job = new TJob(_ForeignID);
                        Job_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        Job_CACHED = false;
                    }
                }
                return _job;
            }
        }

        /// <summary>
        /// If this ContactSync is for a Product, this will retrieve the relevant Product object
        /// </summary>
        public TProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    if (_ForeignID <= 0) return null;
                    if (!_ForeignTable.Equals(TProduct.DatabaseTableName)) return null;
                    try
                    {
                        _product = new TProduct(_ForeignID);
                        Product_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        Product_CACHED = false;
                    }
                }
                return _product;
            }
        }

        /// <summary>
        /// If this ContactSync is for a Action Package, this will retrieve the relevant TObjectPackage object
        /// </summary>
        public TObjectPackage ActionListPackage
        {
            get
            {
                if (!ActionList_CACHED)
                {
                    if (_ForeignID <= 0) return null;
                    if (!_ForeignTable.Equals(TObjectPackage.DatabaseTableName)) return null;
                    try
                    {
                        _actionListPackage = new TObjectPackage(_ForeignID);
                        ActionList_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        ActionList_CACHED = false;
                    }
                }
                return _actionListPackage;
            }
        }

        /// <summary>
        /// If this ContactSync is for an Address, this will retrieve the relevant Address object
        /// </summary>
        public TAddress Address
        {
            get
            {
                if (!Address_CACHED)
                {
                    // Addresses are keyed by grouping rather than ID, so the current version's ID
                    // is looked up each time the cache is empty.
                    if (_ForeignGrouping <= 0) return null;
                    if (!_ForeignTable.Equals(TAddress.DatabaseTableName)) return null;
                    int addressID = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, _ForeignGrouping);
                    // Having no current version for the grouping gives null, without trying a
                    // read.
                    if (addressID <= 0) return null;

                    try
                    {
                        _address = new TAddress(addressID);
                        Address_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        Address_CACHED = false;
                    }
                }
                return _address;
            }
        }

        /// <summary>
        /// If this ContactSync is for a Certificate, this will retrieve the relevant Certificate object
        /// </summary>
        public TCertificateData Certificate
        {
            get
            {
                if (!Certificate_CACHED)
                {
                    // Unlike the other cached properties, this one reads through the public
                    // properties rather than the fields.
                    if (ForeignID <= 0) return null;
                    if (!ForeignTable.Equals(TCertificateData.DatabaseTableName)) return null;

                    try
                    {
                        _certificae = new TCertificateData(ForeignID);
                        Certificate_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        Certificate_CACHED = false;
                    }
                }

                return _certificae;
            }
        }

        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    // There is no guard on the ID, so a missing contact is caught as
                    // RecordNotFoundException and retried on the next access.
                    try
                    {
                        _Contact = new TContact(_ContactID);
                        Contact_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        Contact_CACHED = false;
                    }
                }
                return _Contact;
            }
        }
        #endregion

        #region Constructors
        public TContactSync() : this(-1, eReadOptions.none) {
            _SyncFlavour = TContext.Current.SyncFlavour;
        }

        public TContactSync(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false; //specific to this sync table, we don't need the additional sphere of security provided by 
                                  //the history, and keeping history would just make the table grow huge over time.

            if (ItemID > 0)
                ReadDatabase();
            else
            {
                _SyncFlavour = TContext.Current.SyncFlavour;
            }
        }

        /// <summary>
        /// This is the default implementation and should be used for UserSync's other than addresses
        /// </summary>
        /// <param name="engineer">The engineer container only - Engineer not the 'New style' User</param>
        /// <param name="foreignID">The database ID of the row that's being sync'd</param>
        /// <param name="foreignTable">The table that we're syncing</param>
        public TContactSync(EngineerContainer engineer, int foreignID, string foreignTable, int? foreignGrouping = null) : this(-1, eReadOptions.none)
        {
            ContactID = engineer.EngineerID;

            // A grouping, when given, is stored instead of the ID. ForeignID keeps the value the
            // base constructor gave it.
            if (foreignGrouping.HasValue)
                ForeignGrouping = foreignGrouping.Value;
            else
                ForeignID = foreignID;

            ForeignTable = foreignTable;
        }
       
        public TContactSync(int engineerID, int foreignID, string foreignTable, int? foreignGrouping = null) : this(-1, eReadOptions.none)
        {
            ContactID = engineerID;

            // This overload zeroes ForeignID for grouping-based shares, so lookups that filter on
            // ForeignID = 0 still find them.
            if (foreignGrouping.HasValue)
            {
                ForeignGrouping = foreignGrouping.Value;
                ForeignID = 0;
            }
            else
            {
                ForeignID = foreignID;
            }

            ForeignTable = foreignTable;
        }
        #endregion

        /// <summary>
        /// Wraps the flavour filter so it can be passed straight into Sql.Format, with ToString
        /// giving the SQL.
        /// </summary>
        public class ContactSyncFlavourObject
        {
            /// <summary>
            /// SQL string that can be directly plugged into a query to filter the correct results
            /// </summary>
            public string SQL { get; private set; }

            public ContactSyncFlavourObject(string sql)
            {
                SQL = sql;
            }

            public override string ToString()
            {
                return SQL;
            }
        }

        /// <summary>
        /// Changes how call the sql query for the |sync flavour to make it more comaptible with the whole user share model, where address/jobs will be listed several times.
        /// </summary>
        /// <param name="flavour">The sync flavour coming in</param>
        /// <returns>The sync flavour structure</returns>
        public static ContactSyncFlavourObject GetSyncFlavourQueryPart(eSyncFlavour? flavour)
        {
            // The single-or-multiple product decision is made once per process and kept in static
            // fields, so a change in how many products use the database is only seen after a
            // restart.
            if(!IsSingleModeBD_CACHED)
            {
                if(RunInfo.HowManyProductsHaveTouchedMe() > 1)
                {
                    IsSingleModeDB = false;
                }

                IsSingleModeBD_CACHED = true;
            }

            //If full cloud - Then we want all so going through as normal
            if (flavour != null
             && flavour == eSyncFlavour.Cloud)
            {
                // Cloud matches every row, because "1=1" turns the flavour part into a no-op in
                // any where clause.
                return new ContactSyncFlavourObject("1=1");
            }

            ContactSyncFlavourObject returnCom = null;

            //Okay now there's is one product working in the same DB :(
            if (IsSingleModeDB)
            {
                // With one product in the database, rows with no SyncFlavour also match. For
                // example, flavour Mobile gives "(SyncFlavour = 'Mobile' or SyncFlavour is null)".
                returnCom = new ContactSyncFlavourObject(string.Format("(SyncFlavour = '{0}' or SyncFlavour is null)", flavour));
            }
            else //well multiple so we need to filter a little more
            {
                // With several products, only an exact flavour match counts, so rows with a null
                // flavour are left out. A null flavour formats as an empty string here and gives
                // "SyncFlavour = ''".
                returnCom = new ContactSyncFlavourObject(string.Format("SyncFlavour = '{0}'", flavour));
            }

            return returnCom;
        }

        /// <summary>
        /// This returns true if there is at least one ContactSync record for the EngineerID/ForeignID/ForeignTable combination
        /// i.e. true if the object is shared to that user via ContactSync
        /// </summary>
        /// <param name="EngineerID"></param>
        /// <param name="ForeignID"></param>
        /// <param name="ForeignGrouping"></param>
        /// <param name="ForeignTable"></param>
        public static bool Exists(int EngineerID, int ForeignID, int ForeignGrouping, string ForeignTable, eSyncFlavour? flavour = null)
        {
            return Sql.ExecuteGetFirstValue(
                Sql.Format("select count(id) from ContactSync where ContactID = {0} and ForeignID = {1} and ForeignGrouping = {2} and ForeignTable = '{3}' and {4} {!dad} ",
                EngineerID, ForeignID, ForeignGrouping, ForeignTable, GetSyncFlavourQueryPart(flavour))) > 0;
        }

        /// <summary>
        /// This returns true if there is at least one ContactSync record for the EngineerID/ForeignID/ForeignTable combination
        /// i.e. true if the object is shared to the current user via ContactSync
        /// </summary>
        /// <param name="ForeignID"></param>
        /// <param name="ForeignGrouping"></param>
        /// <param name="ForeignTable"></param>
        public static bool Exists(int ForeignID, int ForeignGrouping, string ForeignTable, eSyncFlavour? flavour = null)
        {
            return Sql.ExecuteGetFirstValue(
                Sql.Format("select count(id) from ContactSync where ForeignID = {0} and ForeignGrouping = {1} and ForeignTable = '{2}' and {3} {!dad} ",
                ForeignID, ForeignGrouping, ForeignTable, GetSyncFlavourQueryPart(flavour))) > 0;
        }

        /// <summary>
        /// Determines if an address with a certain address grouping is present in a users Contact Sync map
        /// </summary>
        /// <param name="addressGrouping">The 'Synced' address</param>
        /// <param name="userID">The user we're looking at through</param>
        /// <param name="flavour">The flavour we're checking if the object should be synced out with</param>
        /// <returns>A boolean</returns>
        public static bool ExistsForAddress(int addressGrouping, int userID, eSyncFlavour? flavour = null)
        {
            return Sql.ExecuteGetFirstValue(
                 Sql.Format("select count(id) from ContactSync where ForeignGrouping = {0} and ForeignTable = '{1}' and ContactID = {2} and {3} {!dad} ",
                 addressGrouping, TAddress.DatabaseTableName, userID, TContactSync.GetSyncFlavourQueryPart(flavour))) > 0;
        }

        /// <summary>
        /// This returns the ID of the one and only ContactSync record that exists for the specified user and the (foreignID OR grouping).
        /// Will return 'null' if there isn't a contaSync entry.
        /// </summary>
        /// <param name="EngineerID"></param>
        /// <param name="ForeignID"></param>
        /// <param name="ForeignGrouping"></param>
        /// <param name="ForeignTable"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public static int? GetID(int EngineerID, int ForeignID, int ForeignGrouping, string ForeignTable, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string sql = "select id from ContactSync where ContactID = {0} and ForeignID = {1} and ForeignGrouping = {2} and ForeignTable = '{3}' and {4} ";
            if (!includeDeleted)
                sql += " {!dad} ";
            sql = Sql.Format(sql, EngineerID, ForeignID, ForeignGrouping, ForeignTable, GetSyncFlavourQueryPart(flavour));

            return Sql.ExecuteGetFirstValue(sql);
        }

        public static int? GetIDForAddress(int addressGrouping, int engineerID, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string sql = "select id from ContactSync where ContactID = {0} and ForeignGrouping = {1} and ForeignTable = '{2}' and {3} ";
            if (!includeDeleted)
                sql += " {!dad} ";
            sql = Sql.Format(sql, engineerID, addressGrouping, TAddress.DatabaseTableName, GetSyncFlavourQueryPart(flavour));

            return Sql.ExecuteGetFirstValue(sql);
        }

        /// <summary>
        /// This returns the ID of the one and only ContactSync record that exists for the EngineerID/ForeignID/ForeignTable combination.
        /// Will return 'null' if there isn't a contaSync entry.
        /// </summary>
        /// <param name="ForeignID"></param>
        /// <param name="ForeignTable"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public static int? GetID(int ForeignID, string ForeignTable, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string sql = "select id from ContactSync where ForeignID = {0} and ForeignTable = '{1}' and {2} ";
            if (!includeDeleted)
                sql += " {!dad} ";
            sql = Sql.Format(sql, ForeignID, ForeignTable, GetSyncFlavourQueryPart(flavour));

            return Sql.ExecuteGetFirstValue(sql);
        }

        /// <summary>
        /// Returns the ID for a contactsync than meets a foreign id, table and user criteria
        /// </summary>
        /// <param name="ForeignID">The objects unique ID</param>
        /// <param name="ForeignTable">The database table for the object</param>
        /// <param name="engineerID">The object that we're looking at the view from the angle off</param>
        /// <param name="includeDeleted">Including Deleted</param>
        /// <param name="flavour">The object that we're syncing with</param>
        /// <returns>The ID for the engineer sync</returns>
        public static int? GetID(int ForeignID, string ForeignTable, int engineerID, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string sql = "select id from ContactSync where ForeignID = {0} and ForeignTable = '{1}' and ContactID = {2} and {3}";
            if (!includeDeleted)
                sql += " {!dad} ";
            sql = Sql.Format(sql, ForeignID, ForeignTable, engineerID, GetSyncFlavourQueryPart(flavour));

            return Sql.ExecuteGetFirstValue(sql);
        }

        /// <summary>
        /// Gets a list of foreign IDs for the given table for either for a specified or all users.
        /// </summary>
        /// <param name="foreignTable"></param>
        /// <param name="userID"></param>
        /// <param name="getGrouping"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public static List<int> GetForeignIDs(string foreignTable, int? userID = null, bool getGrouping = false, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string sql = "Select {0} From ContactSync Where ForeignTable = '{1}' and {2}";
            if (userID != null)
                sql += " and ContactID = {3}";
            if (!includeDeleted)
                sql += " {!dad} ";
            if (userID != null)
                sql = Sql.Format(sql, getGrouping ? "ForeignGrouping" : "ForeignID", foreignTable, GetSyncFlavourQueryPart(flavour), userID);
            else
                sql = Sql.Format(sql, getGrouping ? "ForeignGrouping" : "ForeignID", foreignTable, GetSyncFlavourQueryPart(flavour));

            return Sql.ExecuteSQLGetIntList(sql);
        }

        /// <summary>
        /// Totals are taken from separate queries, so complete plus incomplete can differ from the
        /// total when complete is neither true nor false.
        /// </summary>
        public struct JobSyncInfo
        {
            public int TotalJobs;
            public int CompletJobs;
            public int IncompleteJobs;
        }

        public static JobSyncInfo GetJobSyncInfo()
        {
            JobSyncInfo JI = new JobSyncInfo();

            string sql = "select count(*) from contactsync, Job ";
            sql += "where contactsync.ForeignTable = '[Job]' ";
            sql += "and contactsync.ForeignID = Job.ID ";
            sql += "and ContactSync.Archived = {false} ";
            sql += "and ContactSync.Deleted = {false} ";
            sql += "and ContactSync.__Draft = {false} ";
            // Each count runs its own query. Only share rows that are not archived, not deleted
            // and not draft, and that are joined to an existing job, are counted.
            JI.TotalJobs = Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;

            sql = "select count(*) from contactsync, Job ";
            sql += "where contactsync.ForeignTable = '[Job]' ";
            sql += "and contactsync.ForeignID = Job.ID ";
            sql += "and Job.complete = {true} ";
            sql += "and ContactSync.Archived = {false} ";
            sql += "and ContactSync.Deleted = {false} ";
            sql += "and ContactSync.__Draft = {false} ";
            JI.CompletJobs = Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;

            sql = "select count(*) from contactsync, Job ";
            sql += "where contactsync.ForeignTable = '[Job]' ";
            sql += "and contactsync.ForeignID = Job.ID ";
            sql += "and Job.complete = {false} ";
            sql += "and ContactSync.Archived = {false} ";
            sql += "and ContactSync.Deleted = {false} ";
            sql += "and ContactSync.__Draft = {false} ";
            JI.IncompleteJobs = Sql.ExecuteGetFirstValue(Sql.Format(sql)).Value;

            return JI;
        }

        public static int GetJobSyncCompleteDays(int days)
        {
            string sql = "select count(*) from contactsync, Job ";
            sql += "where contactsync.ForeignTable = '[Job]' ";
            sql += "and contactsync.ForeignID = Job.ID ";
            sql += "and Job.complete = {true} ";
            // GetDate()-days subtracts whole days. For example, with days = 30, only jobs
            // completed more than 30 days before now are counted.
            sql += "and Job.CompleteDate < GetDate()-{0} ";
            sql += "and ContactSync.Archived = {false} ";
            sql += "and ContactSync.Deleted = {false} ";
            sql += "and ContactSync.__Draft = {false} ";
            return Sql.ExecuteGetFirstValue(Sql.Format(sql, days)).Value;
        }

        /// <summary>
        /// This one has been left here - just yet - because for the duration of the Garrora 4 fields the V5 stuff isn't going to do anything.
        /// </summary>
        /// <param name="days"></param>
        [Obsolete("Please use the one found in MContactSyncSingle.cs - Enhanced version for addresses")]
        public static void SetJobSyncCompleteDays(int days)
        {
            // {0} is the current time, written to DateModified, and {1} is the day threshold used
            // against CompleteDate.
            string sql = "update ContactSync set Archived = {true}, DateModified = {0} where id in ( ";
            sql += "select contactsync.ID from contactsync, Job ";
            sql += "where contactsync.ForeignTable = '[Job]' ";
            sql += "and contactsync.ForeignID = Job.ID ";
            sql += "and Job.complete = {true} ";
            sql += "and Job.CompleteDate < GetDate()-{1} ";
            sql += "and ContactSync.Archived = {false} ";
            sql += "and ContactSync.Deleted = {false} ";
            sql += "and ContactSync.__Draft = {false} ";
            sql += ") ";
            Sql.Execute(Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(DateTime.Now), days));
        }

        /// <summary>
        /// function that will return a list of engineers that are currently listed against this address
        /// </summary>
        /// <param name="t">The type</param>
        /// <param name="objectID">The id of the object</param>
        /// <returns>A list of users</returns>
        public static List<TContact> GetContacts(Type t, int objectID)
        {
            List<TContact> e = new List<TContact>();

            // An instance of t is created only to read its table name, so t must be a TBase type
            // with a parameterless constructor.
            string tableName = ((TBase)Activator.CreateInstance(t))._databaseTableName;
            foreach (int engID in Sql.ExecuteSQLGetInts(Sql.Format("select contactID "
                + " from contactSync where ForeignTable = '{0}' and ForeignID = {1} {!dad}", tableName, objectID)))
            {
                e.Add(new TContact(engID));
            }

            return e;
        }

        /// <summary>
        /// Returns a list of all ContactSync objects, by default including deleted records.
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public static List<TContactSync> GetList(bool includeDeleted = true)
        {
            string sql = Sql.Format("select * from {0} where 1=1", DatabaseTableName);
            if (!includeDeleted)
                sql += Sql.Format(" {!dad}");
            return GetList(sql);
        }

        /// <summary>
        /// This grabs a list of contact syncs for a job
        /// </summary>
        /// <param name="jobID">The ID of the job - Please note that this is not the objectID just the ID of the job record</param>
        /// <returns>A list of contact syncs</returns>
        public static List<TContactSync> GetListJobs(int jobID, string databaseGUID, eSyncFlavour? flavour = null)
        {
            // The job ID is matched only inside the given database GUID.
            string queryString = Sql.Format("select * from {0} where _SKYNET_DatabaseGUID = '{1}' and ForeignID = {2} ",
                DatabaseTableName, databaseGUID, jobID);

            //If mobile then filter but if server stay out - For records that haven't got this filter set (e.g. existing ones that came from an old source) we need to accomodate them therfore we need the or statement, too
            if (flavour != null)
            {
                queryString = queryString + Sql.Format("and {0}", GetSyncFlavourQueryPart(flavour));
            }

            queryString = queryString + Sql.Format(" and ForeignTable = '[Job]' {!dad}");

            return GetList(queryString);
        }
        /// <summary>
        /// This grabs a list of contact syncs for a job and contact
        /// </summary>
        /// <param name="contactID">The ID contact to use to pull the contactsyncs</param>
        /// <param name="jobID">The ID of the job - Please note that this is not the objectID just the ID of the job record</param>
        /// <returns>A list of contact syncs</returns>
        public static List<TContactSync> GetListJobs(int contactID, int jobID, eSyncFlavour? flavour = null)
        {
            return GetList(Sql.Format("select * from {0} where ContactID = {1} and ForeignID = {2} and {3} and ForeignTable = '[Job]' {!dad}", DatabaseTableName, contactID, jobID, GetSyncFlavourQueryPart(flavour)));
        }

        /// <summary>
        /// Returns a list of syncs for a product
        /// </summary>
        /// <param name="productID">The product to pull the syncs out for. This is the ID number not the object ID</param>
        /// <returns>A list of syncs for a product</returns>
        public static List<TContactSync> GetListProducts(int productID, eSyncFlavour? flavour = null)
        {
            return GetList(Sql.Format("select * from {0} where ForeignID = {1} and {2} and ForeignTable = '[Product]' {!dad}", DatabaseTableName, productID, GetSyncFlavourQueryPart(flavour)));
        }

        /// <summary>
        /// This grabs a list of contact syncs for an address
        /// </summary>
        /// <param name="addressGrouping">The ID of the address - Please note that this is the grouping of the address</param>
        /// <returns>A list of contact syncs</returns>
        public static List<TContactSync> GetListAdress(int addressGrouping, eSyncFlavour? flavour = null)
        {
            return GetList(Sql.Format("select * from {0} where ForeignGrouping = {1} and {2} and ForeignTable = '[Address]' {!dad}",
                DatabaseTableName, addressGrouping, GetSyncFlavourQueryPart(flavour)));
        }

        /// <summary>
        /// This grabs a list of ContactSync objects for a particular 'foreign object'. Since we can get a pretty large number of results, the user
        /// is asked to explicitly specify whether to include any deleted entries.
        /// </summary>
        /// <param name="foreignID"></param>
        /// <param name="foreignTable"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public static List<TContactSync> GetList(int foreignID, string foreignTable, bool includeDeleted = false, eSyncFlavour? flavour = null)
        {
            string queryString = Sql.Format("select * from {0} where ForeignID = {1} and ForeignTable = '{2}' and {3}", DatabaseTableName, foreignID, foreignTable, GetSyncFlavourQueryPart(flavour));

            if (!includeDeleted)
                queryString += Sql.Format(" {!dad}");

            return GetList(queryString);
        }

        /// <summary>
        /// This grabs a list of contact syncs for an engineer
        /// </summary>
        /// <param name="contactID">The ID of the contact record to grab the syncs for</param>
        /// <returns>A list of contact syncs</returns>
        public static List<TContactSync> GetList(int contactID, eSyncFlavour? flavour = null)
        {
            // Rows created by the system are left out of a contact's list.
            return GetList(Sql.Format("select * from {0} where ContactID = {1} and CreatedBySystem = {false} and {2} {!dad}", DatabaseTableName, contactID, GetSyncFlavourQueryPart(flavour)));
        }

        /// <summary>
        /// This grabs a list of contactsyncs with deleted jobs, that is unarchived jobs, that is jobs that have an unarchived contactsync.
        /// </summary>
        /// <param name="contactID">The ID of the engineer in question</param>
        /// <returns></returns>
        public static List<TContactSync> GetListWithoutDeletedJobs(int contactID)
        {            
            string sql = "select ContactSync.* from ContactSync, Job "
            + "where ContactSync.ContactID = {0} "
            + "and ContactSync.archived = {false} "
            + "and ContactSync.ForeignTable = '[Job]' "
            + "and Job.ID = ContactSync.ForeignID "
            + "and Job.Archived = {false}  ";
            return GetList(Sql.Format(sql, contactID));
        }

        public static List<int> GetAllContactIDs()
        {
            List<TUser> engs = TUser.GetFieldModeUsers();

            List<TUser> users = new List<TUser>();

            // Users with no positive ForeignID are dropped. The result is an empty list, never
            // null, when there are no field-mode users.
            if(engs.Count > 0)
            {
                engs.RemoveAll(c => c.ForeignID <= 0);
                engs = engs.Distinct().ToList();
                users = engs;
            }


            if (users == null) return null;
            return users.Select(c => c.ContactID).ToList();
        }

        /// <summary>
        /// This grabs a list of contact syncs for a datetime. NotIncluding deleted ones
        /// </summary>
        /// <param name="dt">The date we need to get the contact syncs for</param>
        /// <returns>A list of contact syncs</returns> //Made public for SyncObject V5
        public static List<TContactSync> GetListSinceDate(DateTime? dt)
        {
            // Rows archived and modified within the last 28 days are still returned, along with
            // unarchived rows changed since dt. dt must have a value, or .Value throws.
            return GetList(Sql.Format("select * from {0} where [DateModified] > {1} "
                + "and (archived = {false} or (archived = {true} and DateModified > GetDate()-28)) {!draft} And ForeignTable <> '<All>'", DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(dt.Value)));
        }

        /// <summary>
        /// This grabs a list of contact syncs for a datetime
        /// </summary>
        /// <param name="dt">The date we need to get the contact syncs for</param>
        /// <returns>A list of contact syncs</returns>
        public static List<int> GetIDsSinceDate(DateTime? dt, bool ArchivedOnly = false)
        {
            string sql = "select ID from {0} where 1=1 ";

            // ArchivedOnly ignores the date, but dt.Value is still read below, so dt must not be
            // null.
            if (!ArchivedOnly)
                sql += "and [DateModified] > {1} and (archived = {false} or (archived = {true} and DateModified > GetDate()-28)) ";
            else
                sql += "and archived = {true} ";

            sql += "{!draft} And ForeignTable <> '<All>'";

            sql = Sql.Format(sql, DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(dt.Value));
            return Sql.ExecuteSQLGetIntList(sql, false);
        }

        /// <summary>
        /// This grabs a list of contact syncs for a datetime
        /// </summary>
        /// <returns>A list of contact syncs</returns>
        public static List<TContactSync> GetListSinceLastSync()
        {
            // The last-sync setting must hold a value, or .Value throws.
            DateTime? dt = Settings.Skynet.Garrora4.LastTContactSyncSync;
            return GetList(Sql.Format("select * from {0} where [DateModified] > {1} {!draft} ", DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(dt.Value)));
        }

        /// <summary>
        /// This marks any ContactSync for Jobs that we wish to remove from a mobile rather than just delete
        /// </summary>
        /// <param name="daysOfInactivity">the number of days of inactivity we need to remember Unsync jobs</param>
        [Obsolete("Please use the one found in MContactSyncSingle.cs - Enhanced version for addresses")]
        public static void MarkInactiveJobsAsUnsync(int daysOfInactivity)
        {
            //only unarchives things, if they are already flagged as to be unarchived
            //puts the jobs into an deleted catergory

            Sql.Execute(Sql.Format(String.Format(@"
                            update ContactSync set Archived = {{true}} where id in (
                                select cs.id from ContactSync cs, EngineerPlanning ep, Job j
                                where ep.ForeignTable = '[Job]' and ep.ForeignID = j.ID
                                and cs.ForeignTable = '[Job]' and cs.ForeignID = j.ID
                                and j.DateModified < GETDATE()-{0}
                                and j.EndDate < GETDATE()-{1}
                                and ep.EndDate < GETDATE()-{2}
                                and cs.Archived = 0
                            )
                            ", daysOfInactivity, daysOfInactivity, daysOfInactivity)));
        }

        #region Helpers

        private static List<TContactSync> GetList(string sqlText)
        {
            TContactSync ts = new TContactSync();
            List<TContactSync> ret = new List<TContactSync>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            // A limit of -1 means every row is read.
            int limit = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText, null);
                // With no reader, an empty list is returned, and the finally block still runs.
                if (dbc.dataReader == null) return ret;

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;
                    ts = new TContactSync();
                    ts.LoadData(dbc.dataReader, false);
                    ret.Add(ts);
                    // The break never fires while the limit is -1.
                    if (limit >= 0 && count >= limit) break;
                }
            }
            finally
            {
                // The reader is always released, even when LoadData throws partway through the
                // list.
                TSuperBase.GetListEnd(dbc, null);
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Delete archives rows instead of removing them, which matches the archived filters in the
        /// queries.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        public override void Add()
        {
            base.Add();
        }

        /// <summary>
        /// Archives the ContactSync rows that actually 'Add' or 'Delete'  (soft delete) objects. 
        /// Rather than finding both relevant rows in ContactSync and deleting just one of them, we just archive them both which has 
        /// a comparable effect and save quite a lot of logic and clutter.
        /// </summary>
        public override void Delete()
        {
            // Addresses created by the system are converted before the archive, while this row's
            // foreign keys are still as they were.
            Utilities.ContactSyncHelpers.ConvertCreatedBySystemAddressesToLive(ForeignTable, ForeignID, ContactID);
            
            base.Delete();

            // Fire the Sync!
            if (!IsSkynet)
            {
                TContactSync.AddToChangedContactSyncs(this);
            }

            //OK So I needed the ability to be able to batch and get around this
            if (!TContactSync.isBatchProcess)
            {
                Utilities.ContactSyncHelpers.ClearLastSyncDataForUpdatedContactSyncs();
            }
        }

        public override void Undelete()
        {
            base.Undelete();

            // Fire the Sync!
            if (!IsSkynet)
            {
                TContactSync.AddToChangedContactSyncs(this);
            }

            //OK So I needed the ability to be able to batch and get around this
            if (!TContactSync.isBatchProcess)
            {
                Utilities.ContactSyncHelpers.ClearLastSyncDataForUpdatedContactSyncs();
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            var version = VersionNumber;

            // Columns are written only when something changed or when saving a draft. Otherwise no
            // update is issued.
            if (SomethingChanged || (isDraft == true))
            {
                columns.Add(new columnInfo("ContactID", ContactID));
                columns.Add(new columnInfo("ForeignID", ForeignID));
                columns.Add(new columnInfo("ForeignGrouping", ForeignGrouping));
                columns.Add(new columnInfo("ForeignTable", ForeignTable));
                columns.Add(new columnInfo("ForeignObject", ForeignObject));
                columns.Add(new columnInfo("Status", Status));
                columns.Add(new columnInfo("CloudStatus", CloudStatus));
                columns.Add(new columnInfo("SyncFlavour", SyncFlavour.ToString()));

                // DoUpdate may give the row a new ID and version, so both are copied back.
                ID = DoUpdate(columns, ref version, isDraft);
                VersionNumber = version;

                var isUsingSyncObject = false;

                //Avoiding additional processing in update specific - because it terribly slow, as it does a loop - I have a feeling that should be unnecessary.
                if (!IsSkynet && !isDraft && !AvoidDoingAdditionalProcessingInUpdateSpecific)
                {
                    // SyncV5 always uses the changed-sync list. Otherwise the product flavour
                    // chooses which SyncV4 setting applies.
                    if (Settings.Skynet.Garrora4.SyncV5)
                    {
                        isUsingSyncObject = true;
                    }
                    else
                    {
                        isUsingSyncObject = TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Fieldworks ? Settings.Skynet.Garrora4.SyncV4 : Settings.Skynet.Certificates.SyncV4;
                    }

                    if (isUsingSyncObject)
                    {
                        // Fire the Sync!
                        AddToChangedContactSyncs(this);

                        //do we need to do this per item? I feel like we can just pop change changedsyncs and clear at the end.
                        if (!isBatchProcess)
                        {
                            Utilities.ContactSyncHelpers.ClearLastSyncDataForUpdatedContactSyncs();
                        }                        
                    }
                    else
                    {
                        updateSentToCloudMeta();
                    }
                }
            }
        }

        /// <summary>
        /// Just setup a function that calls these statements till we're clear of the SyncV4 fun
        /// </summary>
        private void updateSentToCloudMeta()
        {
            //Update the sent to cloud markers if needed - this should clear everything sent to the cloud
            //and it should make sure that the marker is set for the individual rows.
            if (ForeignID != 0)
            {
                Utilities.ContactSyncHelpers.ClearSyncStatus(ForeignTable, ForeignID);
            }
            else if (ForeignGrouping != 0)
            {
                Utilities.ContactSyncHelpers.ClearSyncStatus(ForeignTable, ForeignGrouping, true);
            }
            
            if(ForeignTable ==  TAddress.DatabaseTableName)
            {
                // ForeignGrouping is passed as the address key with the Active read option. When
                // the address belongs to a company, the company's sync status is cleared too.
                TAddress addy = new TAddress(ForeignGrouping, eReadOptions.Active);

                if(addy.ForeignTable == TCompany.DatabaseTableName)
                {
                    Utilities.ContactSyncHelpers.ClearSyncStatus(TCompany.DatabaseTableName, addy.ForeignID);
                }
            }
        }        

        /// <summary>
        /// Wraps a contact sync and adds it to the list for syncing for V5
        /// </summary>
        /// <param name="cs"></param>
        public static void AddToChangedContactSyncs(TContactSync cs)
        {
            // Address shares carry the grouping in place of ForeignID, so the wrapper gets the
            // grouping for addresses and the ID for everything else.
            int id = cs.ForeignTable == TAddress.DatabaseTableName ? cs.ForeignGrouping : cs.ForeignID;

            Utilities.ContactSyncHelpers.AddToWrapper(new Utilities.ContactSyncHelpers.ContactSyncWrapper(cs.ID, id, cs.ForeignTable));
        }

        /// <summary>
        /// Because we now need to take a users assedness into account when pulling down an address, we need to create a contact sync for every contact sync for a job.
        /// This slows down sync a little and possibly creates unnecessary contact syncs - but not many at all. Most people will sync only their address which will
        /// be their own.
        /// </summary>
        public static void CreateContactsyncforAddresses(Action<string> logAction = null)
        {
            //Originally Job Contact SyncID and JobID
            List<ContactSyncHolder> foreignAndContact = Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, Sql.Format("Select ForeignID, ContactID From ContactSync Where ForeignTable = '[Job]' {!dad}")).ConvertAll(
                d => new ContactSyncHolder(d.Item1, d.Item2));

            //Originally Address Contact SyncID and Address Grouping
            List<ContactSyncHolder> grouping = Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, Sql.Format("Select ForeignGrouping, ContactID From ContactSync Where ForeignTable = '[Address]' {!dad}"))
                .ConvertAll(d => new ContactSyncHolder(d.Item1, d.Item2));

            List<ContactSyncHolder> toCreate = new List<ContactSyncHolder>();

            //Address Job
            if(foreignAndContact.Count > 0)
            {
                //Job Database ID and Contact Sync ID List
                string foreignJobs = string.Join(", ", foreignAndContact.Select(t => t.ForeignIDOrGrouping).Distinct());

                //Job ID, Address ID, Address Grouping
                foreach(int[] jobItem in Sql.ExecuteSQLGet3Ints(TContext.Current, Sql.Format("Select J.ID, LocationAddressID, A.Grouping From Job as J inner Join Address as A on A.ID = J.LocationAddressID Where J.ID in ({0})", foreignJobs)))
                {
                    if(jobItem.Length == 3)
                    {
                        // Several contacts can share one job, so every pair for the job's ID gets
                        // the address grouping from the third column.
                        foreach(var jobitem in foreignAndContact.FindAll(j => j.ForeignIDOrGrouping == jobItem[0])) //We're only looking for the value in the first entry from the Foreign List 'Line 77ish'
                        {
                            //Address Grouping and ContactSyncID exist the addy database
                            if(grouping.Find(a => a.ForeignIDOrGrouping == jobItem[2] && a.ContactID == jobitem.ContactID) == null
                                && toCreate.Find(a => a.ForeignIDOrGrouping == jobItem[2] && a.ContactID == jobitem.ContactID) == null)
                            {
                                toCreate.Add(new ContactSyncHolder(jobItem[2], jobitem.ContactID));
                            }
                        }
                    }
                }
            }

            //Address Certificates - We're just doing the exact same thing for the cert addy strings as we are above.
            List<ContactSyncHolder> foreignAndContactCert = Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, Sql.Format("Select ForeignID, ContactID From ContactSync Where ForeignTable = '[CertificateData]' {!dad}")).ConvertAll(
                d => new ContactSyncHolder(d.Item1, d.Item2));

            if (foreignAndContactCert.Count > 0)
            {
                string foreignCert = string.Join(", ", foreignAndContactCert.Select(t => t.ForeignIDOrGrouping).Distinct());
                foreach (int[] certItem in Sql.ExecuteSQLGet3Ints(TContext.Current, Sql.Format("Select C.ID, C.AddressID, A.Grouping From CertificateData as C inner Join Address as A on A.ID = C.AddressID Where C.ID in ({0})", foreignCert)))
                {
                    if (certItem.Length == 3)
                    {
                        foreach (var certItem1 in foreignAndContactCert.FindAll(j => j.ForeignIDOrGrouping == certItem[0]))
                        {
                            //Address Grouping and ContactSyncID exist the addy database
                            if (grouping.Find(a => a.ForeignIDOrGrouping == certItem[2] && a.ContactID == certItem1.ContactID) == null && toCreate.Find(a => a.ForeignIDOrGrouping == certItem[2] && a.ContactID == certItem1.ContactID) == null)
                            {
                                toCreate.Add(new ContactSyncHolder(certItem[2], certItem1.ContactID));
                            }
                        }
                    }
                }

                // A second pass covers the installation address, so one certificate can queue two
                // different address groupings per contact.
                foreach (int[] certItem in Sql.ExecuteSQLGet3Ints(TContext.Current, Sql.Format("Select C.ID, C.InstallationAddressID, A.Grouping From CertificateData as C inner Join Address as A on A.ID = C.InstallationAddressID Where C.ID in ({0})", foreignCert)))
                {
                    if (certItem.Length == 3)
                    {
                        foreach (var certItem1 in foreignAndContactCert.FindAll(j => j.ForeignIDOrGrouping == certItem[0]))
                        {
                            //Address Grouping and ContactSyncID exist the addy database
                            if (grouping.Find(a => a.ForeignIDOrGrouping == certItem[2] && a.ContactID == certItem1.ContactID) == null && toCreate.Find(a => a.ForeignIDOrGrouping == certItem[2] && a.ContactID == certItem1.ContactID) == null)
                            {
                                toCreate.Add(new ContactSyncHolder(certItem[2], certItem1.ContactID));
                            }
                        }
                    }
                }
            }

            //This is a little hacky and awkward but I have tried to make the whole thing as generic as possible - I think it's the first time I'm using the auditing off and then back on again too - maybe later on I should make a context type option for it.

            #region Database Access - Database Section - AVOID
            Settings.System.AuditOff();

            // The batcher holds back the per-row clearing of last-sync data and does it once when
            // disposed.
            using (ContactSyncBatcher cb = new ContactSyncBatcher())
            {
                foreach (ContactSyncHolder conTSync in toCreate)
                {
                    // Passing a grouping makes ForeignID 0, which is the form the address lookups
                    // search for.
                    TContactSync tcs = new TContactSync(conTSync.ContactID, 0, TAddress.DatabaseTableName, conTSync.ForeignIDOrGrouping);
                    tcs.ForeignObject = typeof(TAddress).ToString();
                    tcs.UseLockingForThisObject = false;
                    tcs.IDReadNOTRequired = true;
                    tcs.CreatedBySystem = true;

                    // Add is called before Update so the row exists before its columns are
                    // written.
                    tcs.Add(false);
                    tcs.Update();
                }
            }

            Settings.System.AuditOn();
            #endregion

            //I can live with this - it's a once off - I've spent too long on this now - once we've documented it.
            if (logAction != null)
            {
                // The count reported is the number of queued pairs, taken after the inserts have
                // finished.
                logAction.Invoke(string.Format("Total of - {0}  contact syncs created", toCreate.Count));
            }

            //Stops this from ever being run again!
            Settings.Skynet.Garrora4.AddressSyncUpgraded = true;
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _ForeignObject = AssignValue(_ForeignObject, dr["ForeignObject"]);
                _Status = AssignValue(_Status, dr["Status"]);
                _CloudStatus = AssignValue(_CloudStatus, dr["CloudStatus"]);
                // If the value fails to parse, SyncFlavour keeps the enum's default value and no
                // exception is raised.
                Enum.TryParse(AssignValue("", dr["SyncFlavour"]), out _SyncFlavour);
            }
            catch (IndexOutOfRangeException IOREx)
            {
                // A missing column is reported, not thrown, and fields read before it keep their
                // values.
                MissingColumnError(TContactSync.DatabaseTableName, IOREx.Message);
            }
        }

        #region "Batching"

        /// <summary>
        /// The batch flag is static, so it affects every TContactSync in the process while a
        /// batcher is alive.
        /// </summary>
        public class ContactSyncBatcher : IDisposable
        {
            public ContactSyncBatcher()
            {
                isBatchProcess = true;
            }

            public void Dispose()
            {
                Utilities.ContactSyncHelpers.ClearLastSyncDataForUpdatedContactSyncs();
                isBatchProcess = false;
            }
        }

        /// <summary>
        /// Holds a foreign ID or an address grouping, depending on the list it came from, together
        /// with its contact.
        /// </summary>
        public class ContactSyncHolder
        {
            public int ForeignIDOrGrouping { get; set; }

            public int ContactID { get; set; }

            public ContactSyncHolder(int id, int contact)
            {
                ForeignIDOrGrouping = id;
                ContactID = contact;
            }
        }

        #endregion
    }
}
