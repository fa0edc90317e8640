/*
 * Stores one saved layout per user and screen as a database row: the owning user, a grid control
 * name or a context string, raw layout bytes, XML, two flags and a layout version. Reads and
 * writes go through the TBase persistence base. Every property setter routes changes through
 * propertyChangeChecks and afterPropertyChanged, and UpdateSpecific writes columns only when
 * SomethingChanged is set or a draft is requested. The static finders build SQL with Sql.Format
 * and pass it to the private GetList, which turns each row into an object through LoadData. Add
 * stamps the current layout version before handing off to the base Add.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Garrora.Data
{
    public class TUserLayout : TBase
    {
        /// <summary>
        /// Both Add overloads write this value into LayoutVersion, so every newly added layout
        /// records it. Rows read from the database keep whatever version they were saved with.
        /// </summary>
        public const int CURRENT_LAYOUT_VERSION = 1;

		#region Fields

		
        /// <summary>
        /// LoadDataSpecific assigns these backing fields directly, which skips the
        /// propertyChangeChecks and afterPropertyChanged calls that the setters make.
        /// </summary>
        private Int32 _UserID;
        private String _GridControl;
        private Byte[] _LayoutData;
        private Boolean _IsFoxy;
        private Boolean _IsWPFFoxy;
        private String _FoxyContext;
        private String _FoxyXML;
        private Int32 _LayoutVersion;

		#endregion

		#region Properties
		
        /// <summary>
        /// Resolved once when the type is initialised, from TConst.ObjectMetadata keyed by this
        /// type. It is used by GetList(), by MissingColumnError and by the GetDatabaseTableName
        /// override.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUserLayout)].DatabaseTable ;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUserLayout)].FriendlyName ;
		
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

        /// <summary>
        /// This is the UserID that was used to create this layout, no other user should be able to apply this layout.
        /// This is because we want to let users work with different layouts altered to their needs, but want to avoid users causing problems by
        /// putting a layout that would make it difficult to use for any other user.
        /// </summary>
        public int UserID
        {
            // The field is assigned and afterPropertyChanged is called only when
            // propertyChangeChecks returns true. Inside a setter, GetCurrentMethod().Name yields
            // the accessor name, for example "set_UserID" rather than "UserID".
            set
            {
                if (propertyChangeChecks(this, _UserID, value, "UserID"))
                {
                    _UserID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _UserID; }
        }
                
        [DatabaseFieldName("GridControl")]
        public String GridControl
        {
            set
            {
                if (propertyChangeChecks(this, _GridControl, value, "GridControl"))
                {
                    _GridControl = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _GridControl; }
        }
                
        /// <summary>
        /// The setter stores the array reference it is given, not a copy, so the caller and this
        /// object share the same bytes.
        /// </summary>
        public Byte[] LayoutData
        {
            set
            {
                if (propertyChangeChecks(this, _LayoutData, value, "LayoutData"))
                {
                    _LayoutData = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _LayoutData; }
        }
                
        public Boolean IsFoxy
        {
            set
            {
                if (propertyChangeChecks(this, _IsFoxy, value, "IsFoxy"))
                {
                    _IsFoxy = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _IsFoxy; }
        }

        public Boolean IsWPFFoxy
        {
            set
            {
                if (propertyChangeChecks(this, _IsWPFFoxy, value, "IsWPFFoxy"))
                {
                    _IsWPFFoxy = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _IsWPFFoxy; }
        }

        public String FoxyContext
        {
            set
            {
                if (propertyChangeChecks(this, _FoxyContext, value, "FoxyContext"))
                {
                    _FoxyContext = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _FoxyContext; }
        }
                
        public String FoxyXML
        {
            set
            {
                if (propertyChangeChecks(this, _FoxyXML, value, "FoxyXML"))
                {
                    _FoxyXML = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _FoxyXML; }
        }

        /// <summary>
        /// This is the version of the layout (benign for data grids).
        /// You can code for this version but other non-current versions might try applying even if not appropriate.
        /// </summary>
        public int LayoutVersion
        {
            set
            {
                if (propertyChangeChecks(this, _LayoutVersion, value, "LayoutVersion"))
                {
                    _LayoutVersion = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _LayoutVersion; }
        }

        #endregion
                
        #region ReferencedProperties
		#endregion


        #region Constructors

        /// <summary>
        /// Passing -1 means no database read happens. The two-argument constructor reads the row
        /// only when ItemID &gt; 0. Both constructors turn off history and locking for this type.
        /// </summary>
        public TUserLayout() : this(-1, eReadOptions.none) { }
        public TUserLayout(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            UseLockingForThisObject = false;
            if (ItemID > 0) { ReadDatabase(); }
        }

        /// <summary>
        /// The version is set through the property setter, so it is registered like any other
        /// change before base.Add runs.
        /// </summary>
        public override void Add()
        {
            LayoutVersion = CURRENT_LAYOUT_VERSION;
            base.Add();
        }

        public override void Add(bool CreateDraft)
        {
            LayoutVersion = CURRENT_LAYOUT_VERSION;
            base.Add(CreateDraft);
        }

        /// <summary>
        /// Matches on context, user and the IsWPFFoxy flag; Sql.Format expands the {true} and
        /// {!dad} tokens. The query has no ORDER BY, so when several rows match, the first one the
        /// reader yields is returned. Returns null when there is no match.
        /// </summary>
        public static TUserLayout GetWPFFoxyLayout(String foxyContext, int userID)
        {
            List<TUserLayout> list = GetList(Sql.Format("select * from UserLayout where [FoxyContext]='{0}' and [UserID]={1} and [IsWPFFoxy]={true} {!dad}", foxyContext, userID));
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Works like GetWPFFoxyLayout but tests IsFoxy instead. A row with both flags set would be
        /// returned by both finders.
        /// </summary>
        public static TUserLayout GetFoxyLayout(String foxyContext, int userID)
        {
            List<TUserLayout> list = GetList(Sql.Format("select * from UserLayout where [FoxyContext]='{0}' and [UserID]={1} and [IsFoxy]={true} {!dad}", foxyContext, userID));
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Matches on grid control name and user, and excludes rows whose IsFoxy is true. IsWPFFoxy
        /// is not tested.
        /// </summary>
        public static TUserLayout GetLayout(String gridControlName, int userID)
        {
            List<TUserLayout> list = GetList(Sql.Format("select * from UserLayout where [GridControl]='{0}' and [UserID]={1} and [IsFoxy]={false} {!dad}", gridControlName, userID));
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Returns every row for the user. Unlike the other queries, this one does not append the
        /// {!dad} token.
        /// </summary>
        public static List<TUserLayout> GetList(int userID)
        {
            return GetList(Sql.Format("select * from UserLayout where [UserID]={0}", userID));
        }

        /// <summary>
        /// Uses the metadata table name rather than the literal UserLayout that the other finders
        /// use.
        /// </summary>
        public static List<TUserLayout> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Opens a reader with GetListStart and returns an empty list if no reader comes back. Each
        /// row becomes a fresh object filled by LoadData. iLimitReturnedRowsTo is -1, so the
        /// row-limit test never breaks the loop. The finally block runs GetListEnd on every exit,
        /// including the early return and any exception.
        /// </summary>
        private static List<TUserLayout> GetList(
            string sqlText)
        {
            TUserLayout aTUserLayout = new TUserLayout();
            List<TUserLayout> returnList = new List<TUserLayout>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int iLimitReturnedRowsTo = -1;

            int iRecordsReturned = 0;
            try
            {
                dbc = GetListStart(sqlText, null);
                if (dbc.dataReader == null)
                {
                    return returnList;
                }
                while (dbc.dataReader.Read())
                {
                    iRecordsReturned++;
                    aTUserLayout = new TUserLayout();
                    aTUserLayout.LoadData(dbc.dataReader);
                    returnList.Add(aTUserLayout);
                    if (iLimitReturnedRowsTo >= 0 && iRecordsReturned >= iLimitReturnedRowsTo)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return returnList;
        }

        
        #endregion

        #region CRUD

        /// <summary>
        /// Tells the base class that deleting a layout uses the Archive method.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// When SomethingChanged or isDraft is true, all eight columns are sent to DoUpdate.
        /// DoUpdate returns the row ID and updates the version by ref, and both are written back.
        /// Otherwise no write happens, and ID and VersionNumber stay unchanged.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList fields = new ArrayList();
            int localVersion = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                fields.Add(new columnInfo("UserID", UserID));
                fields.Add(new columnInfo("GridControl", GridControl));
                fields.Add(new columnInfo("LayoutData", LayoutData));
                fields.Add(new columnInfo("IsFoxy", IsFoxy));
                fields.Add(new columnInfo("IsWPFFoxy", IsWPFFoxy));
                fields.Add(new columnInfo("FoxyContext", FoxyContext));
                fields.Add(new columnInfo("FoxyXML", FoxyXML));
                fields.Add(new columnInfo("LayoutVersion", LayoutVersion));
                ID = DoUpdate(fields, ref localVersion, isDraft);
                VersionNumber = localVersion;
            }
        }

        /// <summary>
        /// AssignValue receives the current field value together with the column value. Reading a
        /// missing column by name throws IndexOutOfRangeException. Fields read before that column
        /// keep their new values, later ones keep their old values, and MissingColumnError is told
        /// the table and message.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _UserID = AssignValue(_UserID,dr["UserID"]);
                _GridControl = AssignValue(_GridControl,dr["GridControl"]);
                _LayoutData = AssignValue(_LayoutData,dr["LayoutData"]);
                _IsFoxy = AssignValue(_IsFoxy,dr["IsFoxy"]);
                _IsWPFFoxy = AssignValue(_IsWPFFoxy,dr["IsWPFFoxy"]);
                _FoxyContext = AssignValue(_FoxyContext,dr["FoxyContext"]);
                _FoxyXML = AssignValue(_FoxyXML,dr["FoxyXML"]);
                _LayoutVersion = AssignValue(_LayoutVersion,dr["LayoutVersion"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        
        #endregion
    }
}
