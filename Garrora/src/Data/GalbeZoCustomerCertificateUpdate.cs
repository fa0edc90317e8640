/*
 * Maps one row of the table named in TConst.ObjectMetadata for this type, linking a
 * GarroraCustomer ID and a product code to an update channel, a running-version range, a download
 * count, an application flavour and a Features bitmask. Property setters pass every write through
 * the base class's propertyChangeChecks and afterPropertyChanged. UpdateSpecific writes the
 * columns back and LoadDataSpecific reads them, with ApplicationFlavour stored as its enum name.
 * The static Get overloads build SQL that joins GarroraCustomer and all go through the private
 * GetList, which also fills CustomerName from that join. SetFeature and HasFeature treat each
 * eFeature ordinal as a bit position in Features.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using static Garrora.Data.TSuperBase;

namespace Garrora.Data
{
    public class GalbeZoCustomerCertificateUpdate : TBase
    {
        /// <summary>
        /// Both static names are looked up in TConst.ObjectMetadata once, when the class is first
        /// used, and are then returned by the overridden GetDatabaseTableName and
        /// GetObjectFriendlyName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateUpdate)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateUpdate)].FriendlyName;

        #region Feature enums

        /// <summary>
        /// Each member's ordinal is a bit position in Features: Sync4 is bit 0 (value 1),
        /// CloudCertificates is bit 1 (value 2) and ShowCloudNumberingSetup is bit 2 (value 4). New
        /// members must go at the end, because reordering them changes what stored Features values
        /// mean.
        /// </summary>
        public enum eFeature
        {
            Sync4,
            CloudCertificates,
            ShowCloudNumberingSetup
        } 
        #endregion

        #region Private Fields
        private int _UpdateChannel;
        private int _GarroraCustomerID;
        private Core.eMinorFlavour _ApplicationFlavour;
        private string _ProductCode;
        /// <summary>
        /// Bitmask of eFeature flags, saved and loaded as a plain int; for example 5 means Sync4
        /// plus ShowCloudNumberingSetup.
        /// </summary>
        private int _Features;
        /// <summary>
        /// Filled only by GetList when readCustomerName is set, from the joined
        /// GarroraCustomer.CompanyName.
        /// </summary>
        internal string _CustomerName;
        private int _DownloadCount;
        private string _RunningVersion;
        private string _MinRunningVersion;
        private string _MaxRunningVersion;       
        #endregion

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        #region Public Properties

        public int GarroraCustomerID
        {
            get
            {
                return _GarroraCustomerID;
            }
            set
            {
                // propertyChangeChecks is given the property name through nameof, but
                // afterPropertyChanged gets the accessor name from reflection, which is
                // "set_GarroraCustomerID" here; every setter in this class follows the same
                // pattern.
                if (propertyChangeChecks(this, _GarroraCustomerID, value, nameof(GarroraCustomerID)))
                {
                    _GarroraCustomerID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        
        public int UpdateChannel
        {
            get
            {
                return _UpdateChannel;
            }
            set
            {
                if (propertyChangeChecks(this, _UpdateChannel, value, nameof(UpdateChannel)))
                {
                    _UpdateChannel = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public Core.eMinorFlavour ApplicationFlavour
        {
            get { return _ApplicationFlavour; }
            set
            {
                if (propertyChangeChecks(this, _ApplicationFlavour, value, nameof(ApplicationFlavour)))
                {
                    _ApplicationFlavour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ProductCode
        {
            get
            {
                return _ProductCode;
            }
            set
            {
                if (propertyChangeChecks(this, _ProductCode, value, nameof(ProductCode)))
                {
                    _ProductCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int Features
        {
            get { return _Features; }
            set
            {
                if (propertyChangeChecks(this, _Features, value, nameof(Features)))
                {
                    _Features = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int DownloadCount
        {
            get { return _DownloadCount; }
            set
            {
                if (propertyChangeChecks(this, _DownloadCount, value, nameof(DownloadCount)))
                {
                    _DownloadCount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read-only, because the value comes only from the GarroraCustomer join in GetList and
        /// UpdateSpecific never writes it.
        /// </summary>
        public string CustomerName
        {
            get { return _CustomerName; }
        }

        public string RunningVersion
        {
            get { return _RunningVersion; }
            set
            {
                if (propertyChangeChecks(this, _RunningVersion, value, nameof(RunningVersion)))
                {
                    _RunningVersion = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string MinRunningVersion
        {
            get { return _MinRunningVersion; }
            set
            {
                if (propertyChangeChecks(this, _MinRunningVersion, value, nameof(MinRunningVersion)))
                {
                    _MinRunningVersion = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string MaxRunningVersion
        {
            get { return _MaxRunningVersion; }
            set
            {
                if (propertyChangeChecks(this, _MaxRunningVersion, value, nameof(MaxRunningVersion)))
                {
                    _MaxRunningVersion = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Passing -1 keeps the other constructor from reading the database, so a new, unsaved
        /// object starts with default field values.
        /// </summary>
        public GalbeZoCustomerCertificateUpdate()
            : this(-1, eReadOptions.none)
        {
        }
        public GalbeZoCustomerCertificateUpdate(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Turns off history keeping for this type before any read takes place.
            _keepHistory = false;
            // Only a positive ID triggers a load; zero or a negative ID leaves the object empty.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Changes _Features directly rather than through the Features setter, so
        /// propertyChangeChecks and afterPropertyChanged are not called for this change.
        /// </summary>
        public void SetFeature(eFeature feature, bool on)
        {
            if (on)
            {
                _Features |= (1 << (int)feature);
            }
            else
            {
                _Features &= ~(1 << (int)feature);
            }
        }

        /// <summary>
        /// Works on a raw bit index and returns the new mask without touching any object; for
        /// example, SetFeature(1, true, 5) gives 7, and SetFeature(0, false, 7) gives 6.
        /// </summary>
        public static int SetFeature(int feature, bool on, int features)
        {
            if (on)
            {
                // C# masks an int shift count to its low five bits, so a feature index of 33 acts
                // on bit 1.
                features |= (1 << feature);
            }
            else
            {
                features &= ~(1 << feature);
            }
            return features;
        }

        /// <summary>
        /// Example: with Features = 6, CloudCertificates tests 6 &amp; 2 = 2 and returns true,
        /// while Sync4 tests 6 &amp; 1 = 0 and returns false.
        /// </summary>
        public bool HasFeature(eFeature feature)
        {
            return (_Features & (1 << (int)feature)) != 0;
        }

        public static bool HasFeature(eFeature feature, int features)
        {
            return (features & (1 << (int)feature)) != 0;
        }

        /// <summary>
        /// Takes a raw bit index, as stored values do, so a caller that holds only an int can test
        /// bits without an eFeature.
        /// </summary>
        public static bool HasFeature(int feature, int features)
        {
            return (features & (1 << feature)) != 0;
        }
        #endregion
        #region Database Methods

        public static List<GalbeZoCustomerCertificateUpdate> GetList()
        {
            // The inner join drops rows whose customer has no GarroraCustomer row.
            return GetList(Sql.Format("select {0}.*, GarroraCustomer.CompanyName as [CompanyName] from {0} inner join GarroraCustomer on (GarroraCustomer.ID = {0}.GarroraCustomerID) {!dad} ",true, DatabaseTableName, DatabaseTableName),true);
        }
        public static GalbeZoCustomerCertificateUpdate Get(string productCode, int garroraCusotmerID)
        {
            // Single quotes in productCode are doubled so the code stays one SQL string literal,
            // for example AB'C becomes AB''C; a null code makes the ?. yield null. The first
            // matching row is returned, or null when there is none.
            List<GalbeZoCustomerCertificateUpdate> objList = GetList(Sql.Format("select {0}.*, GarroraCustomer.CompanyName as [CompanyName] from {0} inner join GarroraCustomer on (GarroraCustomer.ID = {0}.GarroraCustomerID) where {0}.ProductCode ='{1}' and {0}.GarroraCustomerID={2} {!dad}", true, DatabaseTableName,  DatabaseTableName, productCode?.Replace("'", "''"), garroraCusotmerID),true);
            if (objList.Count > 0)
            {
                return objList[0];
            }
            return null;
        }

        public static GalbeZoCustomerCertificateUpdate Get(int garroraCusotmerID)
        {
            // The query has no order by, so when a customer has several rows, which one comes
            // first is up to the database.
            List<GalbeZoCustomerCertificateUpdate> objList = GetList(Sql.Format("select {0}.*, GarroraCustomer.CompanyName as [CompanyName] from {0} inner join GarroraCustomer on (GarroraCustomer.ID = {0}.GarroraCustomerID) where {0}.GarroraCustomerID={1} {!dad}", true, DatabaseTableName, DatabaseTableName, garroraCusotmerID), true);
            if (objList.Count > 0)
            {
                return objList[0];
            }
            return null;
        }

        public static GalbeZoCustomerCertificateUpdate Get(string productCode)
        {
            // An exception thrown while building or running the query is caught, so the caller
            // gets null both for a failure and for no match.
            try
            {
                List<GalbeZoCustomerCertificateUpdate> objList = GetList(Sql.Format("select {0}.*, GarroraCustomer.CompanyName as [CompanyName] from {0} inner join GarroraCustomer on (GarroraCustomer.ID = {0}.GarroraCustomerID) where {0}.ProductCode ='{1}'  {!dad}", true, DatabaseTableName, DatabaseTableName, productCode?.Replace("'", "''")), true);
                if (objList.Count > 0)
                {
                    return objList[0];
                }
            }
            catch (Exception)
            {
                
                
            }
            return null;
        }

        public static GalbeZoCustomerCertificateUpdate Get(List<string> productCodes)
        {
            try
            {

                // Each code is quoted and has its single quotes doubled; for example ["A", "B'C"]
                // becomes 'A','B''C' after the Join below.
                List<string> productCodesInString = new List<string>();
                foreach (string productCode in productCodes)
                {
                    productCodesInString.Add(String.Format("'{0}'", productCode?.Replace("'", "''")));

                }
                string productCodeString = String.Join(",", productCodesInString);
                // The ##in## marker is replaced after Sql.Format has run, so the quoted list is
                // never processed by it. Because of "order by id desc", the row with the highest
                // ID among the matches is returned.
                List<GalbeZoCustomerCertificateUpdate> objList = GetList(Sql.Format(
                    "select {0}.*, GarroraCustomer.CompanyName as [CompanyName] from {0} inner join GarroraCustomer on (GarroraCustomer.ID = {0}.GarroraCustomerID) where {0}.ProductCode in (##in##) {!dad} order by id desc", true, DatabaseTableName,
                    DatabaseTableName).Replace("##in##", productCodeString),true);
                // An empty list produces "in ()", which SQL Server rejects, and a null list throws
                // in the foreach; both are caught below, and the method returns null.
                if (objList.Count > 0)
                {
                    return objList[0];
                }
            }
            catch (Exception)
            {
                
                
            }
            return null;
        }

        /// <summary>
        /// Runs sqlText through the base GetListStart and GetListEnd pair and builds one object for
        /// each row. Set readCustomerName only for queries that select the CompanyName alias.
        /// </summary>
        private static List<GalbeZoCustomerCertificateUpdate> GetList(string sqlText, bool readCustomerName = false)
        {
            GalbeZoCustomerCertificateUpdate objNew = new GalbeZoCustomerCertificateUpdate();

            List<GalbeZoCustomerCertificateUpdate> objList = new List<GalbeZoCustomerCertificateUpdate>();
            DbContainer dbCont = new DbContainer();
            int limitResult = -1;
            try
            {
                dbCont = GetListStart(sqlText, null);
                // A null reader from GetListStart gives an empty list, and the finally block still
                // calls GetListEnd.
                if (dbCont.dataReader == null)
                {
                    return objList;
                }
                int hitCount = 0;
                while (dbCont.dataReader.Read())
                {
                    hitCount++;
                    objNew = new GalbeZoCustomerCertificateUpdate();
                    // The object is filled straight from the current reader row, not through
                    // ReadDatabase, so each row costs no extra query.
                    objNew.LoadData(dbCont.dataReader, false);
                    if (readCustomerName)
                    {
                        // CompanyName exists only in queries that join GarroraCustomer; a plain
                        // select must pass false.
                        objNew._CustomerName = AssignValue(objNew._CustomerName, dbCont.dataReader["CompanyName"]);
                    }
                    objList.Add(objNew);
                    if (limitResult >= 0 && hitCount >= limitResult)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on a normal end, on the early return above and on an exception, so the
                // container opened by GetListStart is always passed to GetListEnd.
                GetListEnd(dbCont);
            }
            return objList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            int vn = VersionNumber;
            // Nothing is written unless a tracked property changed or a draft is being saved, so
            // an unchanged object keeps its ID and VersionNumber.
            if (SomethingChanged || isDraft)
            {
                cols.Add(new columnInfo("GarroraCustomerID", GarroraCustomerID));
                cols.Add(new columnInfo("UpdateChannel", UpdateChannel));
                cols.Add(new columnInfo("ProductCode", ProductCode));
                cols.Add(new columnInfo("Features", Features));
                // Stored as the enum name, which is what LoadDataSpecific parses back with
                // Enum.TryParse.
                cols.Add(new columnInfo("ApplicationFlavour", ApplicationFlavour.ToString()));
                cols.Add(new columnInfo("DownloadCount", DownloadCount));
                cols.Add(new columnInfo("RunningVersion", RunningVersion));
                cols.Add(new columnInfo("MinRunningVersion", MinRunningVersion));
                cols.Add(new columnInfo("MaxRunningVersion", MaxRunningVersion));
               
                // DoUpdate returns the row ID and updates the version number through the ref
                // argument; copying vn back keeps the object in step with the stored row.
                ID = DoUpdate(cols, ref vn, isDraft);
                VersionNumber = vn;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Columns are read by name; a missing column throws IndexOutOfRangeException,
                // which stops the later assignments and is sent to MissingColumnError.
                _GarroraCustomerID = AssignValue(_GarroraCustomerID, dr["GarroraCustomerID"]);
                _UpdateChannel = AssignValue(_UpdateChannel, dr["UpdateChannel"]);
                _ProductCode = AssignValue(_ProductCode, dr["ProductCode"]);
                _Features = AssignValue(_Features, dr["Features"]);
                _DownloadCount = AssignValue(_DownloadCount, dr["DownloadCount"]);
                _RunningVersion = AssignValue(_RunningVersion, dr["RunningVersion"]);
                _MinRunningVersion = AssignValue(_MinRunningVersion, dr["MinRunningVersion"]);
                _MaxRunningVersion = AssignValue(_MaxRunningVersion, dr["MaxRunningVersion"]);
				
                string strApplicationFlavour = string.Empty;
                try
                {
                    // The inner catch takes any error from this column, including a missing one,
                    // so it never reaches MissingColumnError.
                    strApplicationFlavour = AssignValue(strApplicationFlavour, dr["ApplicationFlavour"]);
                    // If the text is empty or not a known name, TryParse sets _ApplicationFlavour
                    // to the enum's default value.
                    Enum.TryParse(strApplicationFlavour, out _ApplicationFlavour);
                }
                catch
                {
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        #endregion
    }
}
