/*
 * Maps one customer print share session row to an object on the TBase persistence base. The two
 * overrides hand the table and friendly names from TConst.ObjectMetadata back to that base. A
 * caller either constructs with a positive ID, which reads the row at once, or uses Get or
 * GetShare, which keep a result only when exactly one row matches. LoadDataSpecific copies reader
 * columns straight into the backing fields, while the setters pass every change through
 * propertyChangeChecks and afterPropertyChanged. UpdateSpecific writes every column back and takes
 * the ID the save returns, and deletion archives the row.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

namespace Garrora.Data
{
    public class GalbeZoCustomerPrintShareSession : TBase
    {
        // static and protected variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPrintShareSession)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPrintShareSession)].FriendlyName;

        int _Garrora4ID;
        string _RequestedProductCode;
        string _CompanyName;
        string _ServerPin;
        string _ContactEmail;
        string _AssignedAgent;
        string _ClientHash;
        string _TemplateGUID;
        /// <summary>
        /// LoadDataSpecific reads the Status column as an int and casts it to this enum, so these
        /// numbers are what saved rows hold; renumbering a member would change what existing rows
        /// mean.
        /// </summary>
        public enum eShareStatus
        {
            Pending = 0,
            Active = 1,
            Complete = 2,
            Abandoned = 3,
            All = 4,
        }
        eShareStatus _Status;
        private byte[] _InitialDocumentPackage;



        // overriding some base methods
        #region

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

        #endregion

        // accessors
        #region
        public int Garrora4ID
        {
            get { return _Garrora4ID; }
            // Every setter here follows one pattern: the field is written and the change reported
            // only when propertyChangeChecks returns true. GetCurrentMethod().Name inside a setter
            // yields the accessor's name, here set_Garrora4ID, not the bare name that nameof
            // gives.
            set
            { if (propertyChangeChecks(this, _Garrora4ID, value, nameof(Garrora4ID))) { _Garrora4ID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                if (propertyChangeChecks(this, _CompanyName, value, nameof(CompanyName)))
                {
                    _CompanyName = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string RequestedProductCode
        {
            get { return _RequestedProductCode; }
            set
            {
                if (propertyChangeChecks(this, _RequestedProductCode, value, nameof(RequestedProductCode)))
                {
                    _RequestedProductCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ServerPin
        { 
            get { return _ServerPin; }
            set 
            {
                if (propertyChangeChecks(this, _ServerPin, value, nameof(ServerPin))) 
                { 
                    _ServerPin = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string ContactEmail
        { 
            get { return _ContactEmail; }
            set
            {
                if (propertyChangeChecks(this, _ContactEmail, value, nameof(ContactEmail)))
                { 
                    _ContactEmail = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string AssignedAgent
        { 
            get { return _AssignedAgent; }
            set
            {
                if (propertyChangeChecks(this, _AssignedAgent, value, nameof(AssignedAgent))) 
                { 
                    _AssignedAgent = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public eShareStatus Status
        {
            get { return _Status; }
            set
            {
                if (propertyChangeChecks(this, _Status, value, nameof(Status))) 
                { 
                    _Status = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public byte[] InitialDocumentPackage
        {
            get { return _InitialDocumentPackage; }
            set
            {
                // The array is kept by reference, so changing its bytes after assignment alters
                // this object's data without going through the setter.
                if (propertyChangeChecks(this, _InitialDocumentPackage, value, nameof(InitialDocumentPackage)))
                { 
                    _InitialDocumentPackage = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string ClientHash
        { 
            get { return _ClientHash; }
            set 
            {
                if (propertyChangeChecks(this, _ClientHash, value, nameof(ClientHash))) 
                { 
                    _ClientHash = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string TemplateGUID
        { 
            get { return _TemplateGUID; }
            set 
            {
                if (propertyChangeChecks(this, _TemplateGUID, value, nameof(TemplateGUID))) 
                { 
                    _TemplateGUID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Passing -1 fails the ItemID &gt; 0 test below, so this yields an unsaved object with no
        /// database read.
        /// </summary>
        public GalbeZoCustomerPrintShareSession()
            : this(-1)
        {
        }
        /// <summary>
        /// Reads with eReadOptions.Archived when no option is given.
        /// </summary>
        public GalbeZoCustomerPrintShareSession(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        {
        }
        public GalbeZoCustomerPrintShareSession(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Locking and history are switched off before the optional read, and zero or negative
            // IDs skip the read.
            UseLockingForThisObject = false;
            _keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion //constructors

        #region static methods

        public static GalbeZoCustomerPrintShareSession Get(string syncguid, string pin)
        {
            // Each string becomes a quoted literal with single quotes doubled, e.g. a pin of 12'3
            // is written as '12''3'.
            string sqlText = Sql.Format("Select * from {0} where ServerPin='{1}' and SyncGuid='{2}' {!dad}", DatabaseTableName, pin?.Replace("'", "''"), syncguid?.Replace("'", "''"));

            List<GalbeZoCustomerPrintShareSession> list = TBase.GetList<GalbeZoCustomerPrintShareSession>(sqlText);
            // Zero matches and more than one match both return null, so a duplicated pin and sync
            // GUID pair cannot be told apart from no match.
            if (list.Count == 1)
            {
                return list[0];
            }
            return null;
        }

        public static GalbeZoCustomerPrintShareSession GetShare(string pin, string templateGUID)
        {
            // Same lookup as Get, matched on the template GUID instead of the sync GUID, with the
            // same single-row rule.
            string sqlText = Sql.Format("Select * from {0} where ServerPin='{1}' and TemplateGUID='{2}' {!dad}", DatabaseTableName, pin?.Replace("'", "''"), templateGUID?.Replace("'", "''"));

            List<GalbeZoCustomerPrintShareSession> list = TBase.GetList<GalbeZoCustomerPrintShareSession>(sqlText);
            if (list.Count == 1)
            {
                return list[0];
            }
            return null;
        }
        #endregion

        #region update load and delete
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are assigned directly, so propertyChangeChecks and afterPropertyChanged
                // are not called while loading. A column missing from the reader throws
                // IndexOutOfRangeException at its indexer: fields before it keep the loaded values
                // and those after it keep their earlier ones.
                _Garrora4ID = AssignValue(_Garrora4ID, dr["Garrora4ID"]);
                _CompanyName = AssignValue(_CompanyName, dr["CompanyName"]);
                _RequestedProductCode = AssignValue(_RequestedProductCode, dr["RequestedProductCode"]);
                _ServerPin = AssignValue(_ServerPin, dr["ServerPin"]);
                _ContactEmail = AssignValue(_ContactEmail, dr["ContactEmail"]);
                _AssignedAgent = AssignValue(_AssignedAgent, dr["AssignedAgent"]);
                // The current status goes in as an int and the result is cast back, because the
                // column is read as a number.
                _Status = (eShareStatus)AssignValue((int)_Status, dr["Status"]);
                _InitialDocumentPackage = AssignValue(_InitialDocumentPackage, dr["InitialDocumentPackage"]);
                _ClientHash = AssignValue(_ClientHash, dr["ClientHash"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);

            }
            catch (IndexOutOfRangeException n)
            {
                MissingColumnError(DatabaseTableName, n.Message);
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // There is no SomethingChanged check here, so all ten columns are written on every
            // save.
            ArrayList alist = new ArrayList();
            int tempVersionNumber = VersionNumber;
            alist.Add(new columnInfo("Garrora4ID", Garrora4ID));
            alist.Add(new columnInfo("CompanyName", CompanyName));
            alist.Add(new columnInfo("RequestedProductCode", RequestedProductCode));
            alist.Add(new columnInfo("ServerPin", ServerPin));
            alist.Add(new columnInfo("ContactEmail", ContactEmail));
            alist.Add(new columnInfo("AssignedAgent", AssignedAgent));
            alist.Add(new columnInfo("Status", Status));
            alist.Add(new columnInfo("InitialDocumentPackage", InitialDocumentPackage));
            alist.Add(new columnInfo("ClientHash", ClientHash));
            alist.Add(new columnInfo("TemplateGUID", TemplateGUID));
            // The version goes through a local copy passed by ref and is then written back, and ID
            // takes whatever DoUpdate returns, so an object built with -1 holds its saved row's ID
            // afterwards.
            ID = DoUpdate(alist, ref tempVersionNumber, isDraft);
            VersionNumber = tempVersionNumber;
        }

        #endregion

    }
}
