/*
 * Maps customer print template rows to objects on the TBase base, in the same pattern as the share
 * session class. Instances come from constructing by ID, which reads the row immediately, or from
 * the static lookups. GetInstanceID finds a row's ID from a sync GUID and Garrora4ID, and the two
 * GetList overloads select by Garrora4ID or by a set of product codes. Loading copies reader
 * columns straight into the fields, and setters pass each change through propertyChangeChecks and
 * afterPropertyChanged. UpdateSpecific writes all nine columns and keeps the ID the save returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>
    /// Record for one customer print template row, keyed to a Garrora4ID and identified across
    /// syncs by OriginSyncGUID plus that ID. Deleting archives the row rather than removing it.
    /// </summary>
    public class GalbeZoCustomerPrintTemplate : TBase
    {
        // static and protected variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPrintTemplate)].DatabaseTable;
        /// <summary>
        /// Read once from this type's metadata entry and returned to the base through
        /// GetObjectFriendlyName.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerPrintTemplate)].FriendlyName;

        int _Garrora4ID;
        string _ProductCode;
        string _CompanyName;
        string _TemplateTitle;
        private byte[] _DocumentPackage;
        private bool _Published;
        private string _RelativePreviewFilePath;
        private string _OriginSyncGUID;
        private string _TemplateType;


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
            // The field changes only when propertyChangeChecks allows it, and the reported name is
            // the accessor's own method name, e.g. set_Garrora4ID, not the bare property name.
            set
            { if (propertyChangeChecks(this, _Garrora4ID, value, nameof(Garrora4ID))) { _Garrora4ID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public string TemplateTitle
        {
            get { return _TemplateTitle; }
            set 
            { 
                if (propertyChangeChecks(this, _TemplateTitle, value, nameof(TemplateTitle)))
                {
                    _TemplateTitle = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string TemplateType
        {
            get { return _TemplateType; }
            set
            {
                if (propertyChangeChecks(this, _TemplateType, value, nameof(TemplateType)))
                {
                    _TemplateType = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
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

        public string ProductCode
        { 
            get { return _ProductCode; }
            set 
            {
                if (propertyChangeChecks(this, _ProductCode, value, nameof(ProductCode))) 
                { 
                    _ProductCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public byte[] DocumentPackage
        { 
            get { return _DocumentPackage; }
            set 
            {
                // The array is stored by reference, so editing its bytes afterwards changes this
                // object's data without passing through the setter.
                if (propertyChangeChecks(this, _DocumentPackage, value, nameof(DocumentPackage))) 
                { 
                    _DocumentPackage = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public bool Published
        { 
            get { return _Published; }
            set 
            {
                if (propertyChangeChecks(this, _Published, value, nameof(Published))) 
                { 
                    _Published = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string RelativePreviewFilePath
        { 
            get { return _RelativePreviewFilePath; }
            set 
            {
                if (propertyChangeChecks(this, _RelativePreviewFilePath, value, nameof(RelativePreviewFilePath))) 
                { 
                    _RelativePreviewFilePath = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        public string OriginSyncGUID
        { 
            get { return _OriginSyncGUID; }
            set 
            {
                if (propertyChangeChecks(this, _OriginSyncGUID, value, nameof(OriginSyncGUID)))
                { 
                    _OriginSyncGUID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                } 
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Passing -1 fails the ItemID &gt; 0 test, giving an unsaved object with no read.
        /// </summary>
        public GalbeZoCustomerPrintTemplate()
            : this(-1)
        {
        }
        public GalbeZoCustomerPrintTemplate(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        {
        }
        public GalbeZoCustomerPrintTemplate(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Locking and history are turned off before the optional read, and only positive IDs
            // trigger ReadDatabase.
            UseLockingForThisObject = false;
            _keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion //constructors

        public static int? GetInstanceID(string syncGUID, int garrora4ID)
        {
            // garrora4ID is written into the text as a bare number and syncGUID as a quoted
            // literal with single quotes doubled. The value from ExecuteGetFirstValue is returned
            // as int?.
            string sqlText = Sql.Format("select ID from {0} where Garrora4ID = {1} and OriginSyncGUID = '{2}' {!dad}", 
                DatabaseTableName,garrora4ID, syncGUID?.Replace("'", "''"));

            return Sql.ExecuteGetFirstValue(sqlText);
        }
        public static List<GalbeZoCustomerPrintTemplate> GetList(int garrora4ID)
        {
            // Returns every row for that Garrora4ID through TBase.GetList, so the list is empty
            // when none match.
            string sqlText = Sql.Format("select * from {0} where Garrora4ID = {1} {!dad}", DatabaseTableName, garrora4ID);
            return GetList<GalbeZoCustomerPrintTemplate>(sqlText);
        }
        public static List<GalbeZoCustomerPrintTemplate> GetList(List<string> productCodes)
        {
            // Each code is quoted with inner single quotes doubled and the results are joined by
            // commas, e.g. AB and O'K give 'AB','O''K'. A null entry becomes '', an empty list
            // leaves the IN list empty, and a null list throws at ConvertAll.
            string sqlText = Sql.Format("select * from {0} where ProductCode in ({1}) {!dad}", DatabaseTableName,
                string.Join(",", productCodes.ConvertAll(code => "'" + code?.Replace("'", "''") + "'")));
            return GetList<GalbeZoCustomerPrintTemplate>(sqlText);
        }

        #region update load and delete
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are set directly, bypassing the setters. A column missing from the reader
                // throws IndexOutOfRangeException at its indexer, so the fields after it keep
                // their earlier values before MissingColumnError is called.
                _Garrora4ID = AssignValue(_Garrora4ID, dr["Garrora4ID"]);
                _CompanyName = AssignValue(_CompanyName, dr["CompanyName"]);
                _ProductCode = AssignValue(_ProductCode, dr["ProductCode"]);
                _DocumentPackage = AssignValue(_DocumentPackage, dr["DocumentPackage" ]);
                _RelativePreviewFilePath = AssignValue(_RelativePreviewFilePath, dr["RelativePreviewFilePath"]);
                _Published = AssignValue(_Published, dr["Published" ]);
                _TemplateTitle = AssignValue(_TemplateTitle, dr["TemplateTitle"]);
                _OriginSyncGUID = AssignValue(_OriginSyncGUID, dr["OriginSyncGUID" ]);
                _TemplateType = AssignValue(_TemplateType, dr["TemplateType" ]);

            }
            catch (IndexOutOfRangeException n)
            {
                MissingColumnError(DatabaseTableName, n.Message);
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // All nine columns are written on every save, with no SomethingChanged check.
            ArrayList alist = new ArrayList();
            int tempVersionNumber = VersionNumber;
            alist.Add(new columnInfo("Garrora4ID", Garrora4ID));
            alist.Add(new columnInfo("CompanyName", CompanyName));
            alist.Add(new columnInfo("ProductCode", ProductCode));
            alist.Add(new columnInfo("DocumentPackage", DocumentPackage));
            alist.Add(new columnInfo("RelativePreviewFilePath", RelativePreviewFilePath));
            alist.Add(new columnInfo("Published" , Published));
            alist.Add(new columnInfo("TemplateTitle" , TemplateTitle));
            alist.Add(new columnInfo("OriginSyncGUID" , OriginSyncGUID));
            alist.Add(new columnInfo("TemplateType" , TemplateType));
            // The version goes through a local passed by ref and is then copied back, and ID takes
            // the value DoUpdate returns.
            ID = DoUpdate(alist, ref tempVersionNumber, isDraft);
            VersionNumber = tempVersionNumber;
        }

        #endregion

    }
}
