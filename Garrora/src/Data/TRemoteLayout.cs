/*
 * Stores a binary layout per user against an item GUID, read and written through the TBase row
 * machinery with history keeping and locking turned off. The public queries build SQL text and
 * pass it to the private GetList(string). That method opens a reader with GetListStart, loads one
 * TRemoteLayout per row and closes the reader with GetListEnd. Get returns the first match for a
 * user and item. UpdateSpecific writes the three columns through DoUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
    public class TRemoteLayout : TBase
    {
        public const int CURRENT_LAYOUT_VERSION = 1;

        int _UserID = 0;
        string _ItemGUID = "";
        /// <summary>
        /// Raw layout bytes. The field is null until set or loaded, and this class imposes no
        /// format on them.
        /// </summary>
        byte[] _LayoutData = null;

        #region properties
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public int UserID
        {
            get { return _UserID; }
            set
            {
                if (propertyChangeChecks(this, _UserID, value))
                {
                    _UserID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("ItemGUID")]
        public string ItemGUID
        {
            get { return _ItemGUID; }
            set
            {
                if (propertyChangeChecks(this, _ItemGUID, value))
                {
                    _ItemGUID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public byte[] LayoutData
        {
            get { return _LayoutData; }
            set
            {
                if (propertyChangeChecks(this, _LayoutData, value))
                {
                    _LayoutData = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        /// <summary>
        /// Default Constructor for new objects
        /// </summary>
        public TRemoteLayout() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// Constructor for saved objects
        /// </summary>
        /// <param name="ItemID">Required for saved objects.  Use the default constructor for new objects.</param>
        /// <param name="opt">Fetch option.  Specify whether to return data Active or Archived objects.</param>
        public TRemoteLayout(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History and locking are switched off before ReadDatabase runs, so these settings
            // apply to the load and to every later save.
            _keepHistory = false;
            UseLockingForThisObject = false;
            if (ItemID > 0) ReadDatabase();
        }

        /// <summary>
        /// Both Add overloads only forward to the base implementation.
        /// </summary>
        public override void Add()
        {
            base.Add();
        }
        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
        }

        /// <summary>
        /// Return a list of layouts used by a specific user
        /// </summary>
        /// <returns>A list of layouts</returns>
        public static List<TRemoteLayout> GetList(int userID)
        {
            // The user ID fills {0}, and the {!dad} token goes to Sql.Format with the rest of the
            // text, as in every query in this class.
            return GetList(Sql.Format("select * from RemoteLayout where [UserID]={0} {!dad}", userID));
        }
        /// <summary>
        /// Return a list of layouts used by a specific user for a specific item
        /// </summary>
        /// <returns>A list of layouts</returns>
        public static List<TRemoteLayout> GetList(int userID, string ItemGuid)
        {
            // EscapeSqlText doubles each single quote in the GUID, so a value containing a quote
            // stays inside the quoted literal.
            return GetList(Sql.Format("select * from RemoteLayout where [UserID]={0} and [ItemGUID]='{1}' {!dad}", userID, EscapeSqlText(ItemGuid)));
        }
        /// <summary>
        /// Runs the same query as GetList(userID, ItemGuid) and returns the first row, or null when
        /// none matches. The query has no ORDER BY, so with several rows the database's row order
        /// decides which one comes back.
        /// </summary>
        public static TRemoteLayout Get(int userID, string ItemGuid)
        {
            var list = GetList(Sql.Format("select * from RemoteLayout where [UserID]={0} and [ItemGUID]='{1}' {!dad}", userID, EscapeSqlText(ItemGuid)));
            if (list.Count > 0)
                return list[0];
            else
                return null;
        }

        /// <summary>
        /// Return a list of all layouts
        /// </summary>
        /// <returns>A list of layouts</returns>
        public static List<TRemoteLayout> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// A null value stays null through the ?. operator; otherwise each ' becomes ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns an empty list when GetListStart gives no reader. GetListEnd runs in finally
        /// whether the loop finishes, returns early or throws. With maxResults at -1 the break test
        /// never passes, so every row is read.
        /// </summary>
        private static List<TRemoteLayout> GetList(string sqlText)
        {
            TRemoteLayout rl = new TRemoteLayout();
            List<TRemoteLayout> list = new List<TRemoteLayout>();
            TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
            int maxResults = -1; //set to -1 to disable limit

            try
            {
                dbCon = GetListStart(sqlText);
                if (dbCon.dataReader == null) { return list; }

                int readCount = 0;
                while (dbCon.dataReader.Read())
                {
                    readCount++;
                    rl = new TRemoteLayout();
                    rl.LoadData(dbCon.dataReader, false);
                    list.Add(rl);
                    if (maxResults >= 0 && readCount >= maxResults) { break; }
                }
            }
            finally
            {
                GetListEnd(dbCon);
            }
            return list;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes UserID, ItemGUID and LayoutData only when SomethingChanged or isDraft. DoUpdate
        /// returns the row ID and passes back the new version number through ref.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnParameterPairs = new ArrayList();
            int newVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                columnParameterPairs.Add(new columnInfo("UserID", UserID));
                columnParameterPairs.Add(new columnInfo("ItemGUID", ItemGUID));
                columnParameterPairs.Add(new columnInfo("LayoutData", LayoutData));
                
                ID = DoUpdate(columnParameterPairs, ref newVersionNumber, isDraft);
                VersionNumber = newVersionNumber;
            }
        }

        /// <summary>
        /// A missing column stops the load at that column and is reported through
        /// MissingColumnError, while earlier fields keep their loaded values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _ItemGUID = AssignValue(_ItemGUID, dr["ItemGUID"]);
                _LayoutData = AssignValue(_LayoutData, dr["LayoutData"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Looked up in TConst.ObjectMetadata for this type when the class is first initialized,
        /// and returned by the two overrides at the top of the class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRemoteLayout)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRemoteLayout)].FriendlyName;
    }
}
