/*
 * Stores verified templates whose schema is held as a byte blob, together with a short code,
 * description, type, version, GUID and publishing flags. Queries either fetch every column or
 * build an explicit column list that leaves out [SchemaData]. LoadTemplateData tells each loaded
 * object whether to read the blob or only SchemaDataLength, and the two must agree, because
 * reading a column the query did not select fails. All list queries funnel into a private GetList
 * that logs progress through TSuperBase.DBGCallback and loads each row with LoadData, and saving
 * writes the blob only when it is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
namespace Garrora.Data
{
    public class TVerifiedTemplate : TBase
    {
        #region Enums, Delegates, Consts
        /// <summary>
        /// All (-1) serves as a query value: GetList and GetListIncludingDeleted treat it as no
        /// TemplateType filter. Certificate and Print are stored as 0 and 1.
        /// </summary>
        public enum eTemplateType { All = -1, Certificate = 0, Print = 1 };
        public delegate void DebugCallback(string debugMessage);
        #endregion
        #region Variables
        private byte[] _SchemaData;
        private string _ShortCode;
        private string _Description;
        private int _SchemaVersion;
        private string _SchemaGUID;
        private eTemplateType _TemplateType;
        private bool _CheckedOut;
        private string _BaseColourHex;
        private bool _Published;
        private string _CategoryID;
        /// <summary>
        /// Filled from its own column, so the length can be known even when the blob itself was not
        /// loaded.
        /// </summary>
        private int _SchemaDataLength;
        private bool _Favourite;
        private string _PackGuid;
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
        #region PROPERTIES (partially implented from TSuperBase)
        /// <summary>
        /// The attribute gives the database column name for this property.
        /// </summary>
        [DatabaseFieldName("Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                // As with every setter here, the value is stored only when propertyChangeChecks
                // accepts it, and afterPropertyChanged then receives the accessor name, in this
                // case set_Description.
                const string me = propertyPrefix + "Description"; if (propertyChangeChecks(this, _Description, value, me)) { _Description = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        [DatabaseFieldName("ShortCode")]
        public string ShortCode
        {
            get { return _ShortCode; }
            set
            {
                const string me = propertyPrefix + "ShortCode"; if (propertyChangeChecks(this, _ShortCode, value, me)) { _ShortCode = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public byte[] SchemaData
        {
            get { return _SchemaData; }
            set
            {
                const string me = propertyPrefix + "SchemaData"; if (propertyChangeChecks(this, _SchemaData, value, me)) { _SchemaData = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public int SchemaVersion
        {
            get { return _SchemaVersion; }
            set
            {
                const string me = propertyPrefix + "SchemaVersion"; if (propertyChangeChecks(this, _SchemaVersion, value, me)) { _SchemaVersion = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string SchemaGUID
        {
            get { return _SchemaGUID; }
            set
            {
                const string me = propertyPrefix + "SchemaGUID"; if (propertyChangeChecks(this, _SchemaGUID, value, me)) { _SchemaGUID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public eTemplateType TemplateType
        {
            get { return _TemplateType; }
            set
            {
                const string me = propertyPrefix + "TemplateType"; if (propertyChangeChecks(this, _TemplateType, value, me)) { _TemplateType = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        [DatabaseFieldName("BaseColourHex")]
        public string BaseColourHex
        {
            get { return _BaseColourHex; }
            set
            {
                const string me = propertyPrefix + "BaseColourHex"; if (propertyChangeChecks(this, _BaseColourHex, value, me)) { _BaseColourHex = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        public bool Favourite
        {
            get { return _Favourite; }
            set
            {
                const string me = propertyPrefix + "Favourite"; if (propertyChangeChecks(this, _Favourite, value, me)) { _Favourite = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public bool CheckedOut
        {
            get { return _CheckedOut; }
            set
            {
                const string me = propertyPrefix + "CheckedOut"; if (propertyChangeChecks(this, _CheckedOut, value, me)) { _CheckedOut = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public bool Published
        {
            get { return _Published; }
            set
            {
                const string me = propertyPrefix + "Published"; if (propertyChangeChecks(this, _Published, value, me)) { _Published = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string CategoryID
        {
            get { return _CategoryID; }
            set
            {
                const string me = propertyPrefix + "CategoryID"; if (propertyChangeChecks(this, _CategoryID, value, me)) { _CategoryID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Loaded from the SchemaDataLength column rather than computed from SchemaData, so setting
        /// SchemaData does not change it, and UpdateSpecific does not write it.
        /// </summary>
        public int SchemaDataLength
        {
            get { return _SchemaDataLength; }
            set
            {
                const string me = propertyPrefix + "SchemaDataLength"; if (propertyChangeChecks(this, _SchemaDataLength, value, me)) { _SchemaDataLength = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string PackGuid
        {
            get { return _PackGuid; }
            set
            {
                const string me = propertyPrefix + "PackGuid"; if (propertyChangeChecks(this, _PackGuid, value, me)) { _PackGuid = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        /// <summary>
        /// Decodes the blob as UTF-8 text. Encoding.GetString throws ArgumentNullException when
        /// given null, which is the state of an object loaded without data unless ClearSchemaData
        /// has run.
        /// </summary>
        public string SchemaDataString
        {
            get
            {
                return System.Text.Encoding.UTF8.GetString(_SchemaData);
            }
        }
        /// <summary>
        /// For example, ShortCode ABC and Description Award give ABC - Award.
        /// </summary>
        public string ShortCodeAndDescription
        {
            get
            {
                return string.Format("{0} - {1}", ShortCode, Description);
            }
        }
        /// <summary>
        /// Resolved once from TConst.ObjectMetadata when the class initializes.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVerifiedTemplate)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TVerifiedTemplate)].FriendlyName;
        #endregion
        /// <summary>
        /// Passing -1 creates an unsaved template; the two-argument constructor loads with data
        /// included.
        /// </summary>
        public TVerifiedTemplate() : this(-1, eReadOptions.none) { }
        public TVerifiedTemplate(int ItemID, eReadOptions opt) : this(ItemID, opt, true) { }

        private const int BUFFER = 64 * 1024; // 64 KB
        /// <summary>
        /// Defaults to true, and decides in LoadDataSpecific whether the SchemaData blob or only
        /// SchemaDataLength is read.
        /// </summary>
        private bool LoadTemplateData { get; set; } = true;
        public TVerifiedTemplate(int ItemID, eReadOptions opt, bool includeData) : base(ItemID, opt)
        {
            // The flag is set before ReadDatabase, so the load sees it.
            LoadTemplateData = includeData;
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }


        /// <summary>
        /// Sets the SchemaData to an empty array.
        /// </summary>
        public void ClearSchemaData()
        {
            // Writes the field directly, bypassing propertyChangeChecks and afterPropertyChanged,
            // so no change is reported. Afterwards SchemaDataString returns an empty string, and a
            // save sends an empty blob because the array is non-null.
            _SchemaData = new byte[] { };
        }

        public override string ToString()
        {
            // Uses the enum name; for example, a Print template with short code ABC gives Print -
            // ABC.
            return string.Format("{0} - {1}", _TemplateType, _ShortCode);
        }

        /// <summary>
        /// Returns the first template with this SchemaGUID, or null when none matches.
        /// </summary>
        public static TVerifiedTemplate GetTemplate(string SchemaGUID, bool includeData = true)
        {
            // Single quotes are doubled before the GUID is placed inside a quoted SQL literal.
            SchemaGUID = SchemaGUID?.Replace("'", "''");
            if (includeData)
            {
                // With data included, every column is selected, so LoadDataSpecific can read
                // SchemaData.
                var list = GetList(Sql.Format("Select * from {0} where SchemaGUID = '{1}' {!dad}", DatabaseTableName, SchemaGUID), includeData);
                if (list.Count > 0)
                    return list[0];
                return null;
            }
            else
            {
                var sqlText = "Select ID, ";
                // Without data, the explicit column list leaves out [SchemaData]. This matches
                // LoadTemplateData false, which reads SchemaDataLength instead.
                string columns = GetSQLColumns(includeData);
                var list = GetList(Sql.Format(sqlText + columns + " from {0} where SchemaGUID = '{1}' {!dad}", DatabaseTableName, SchemaGUID), includeData);
                if (list.Count > 0)
                    return list[0];
                return null;
            }
        }
        /// <summary>
        /// If is a Request from Version 5.6+, looks at the new Versioned VerifiedTemplates
        /// If request is from Versions 5.5 and below, it looks in the old VerifiedTemplates
        /// </summary>
        /// <param name="SchemaGUID"></param>
        /// <returns></returns>
        public static TVerifiedTemplate GetTemplate_FromWebservice(bool isRequestVersioned, string SchemaGUID, bool includeData = true)
        {
            // Versioned requests read this class's table, and others read the fixed legacy table;
            // the rest mirrors GetTemplate.
            string tableName = isRequestVersioned ? DatabaseTableName : "[VerifiedTemplate_Version55AndBelow]";
            SchemaGUID = SchemaGUID?.Replace("'", "''");

            if (includeData)
            {
                var list = GetList(Sql.Format("Select * from {0} where SchemaGUID = '{1}' {!dad}", tableName, SchemaGUID), includeData);
                if (list.Count > 0)
                    return list[0];
                return null;
            }
            else
            {
                var sqlText = "Select ID, ";
                string columns = GetSQLColumns(includeData);
                var list = GetList(Sql.Format(sqlText + columns + " from {0} where SchemaGUID = '{1}' {!dad}", tableName, SchemaGUID), includeData);
                if (list.Count > 0)
                    return list[0];
                return null;
            }
        }

        public static List<TVerifiedTemplate> GetList()
        {
            // Lists every row with all columns except the blob and without the {!dad} token, so
            // the loaded objects have LoadTemplateData false.
            return GetList(Sql.Format("select ID, " + GetSQLColumns(false) + " from {0}", DatabaseTableName), false);
        }

        /// <summary>
        /// Gets all published templates of the given type
        /// </summary>
        /// <param name="type">The template type</param>
        /// <param name="onlyPublished">If true, only return Published==true templates</param>
        /// <param name="includeData">Whether to include the [SchemaData] column with templateData </param>
        /// <returns></returns>
        public static List<TVerifiedTemplate> GetList(int type, bool onlyPublished, bool includeData = true)
        {
            // When onlyPublished is false, the condition accepts true, false and NULL, so it
            // matches every Published value while keeping the same WHERE clause shape.
            var publishedCondition = onlyPublished ? Sql.Format(" Published = {true} ") : Sql.Format("(Published = {true} or (Published =  {false} or Published is NULL))");

            var sqlText = "Select ID, ";
            string columns = GetSQLColumns(includeData);
            sqlText += columns;
            // eTemplateType.All (-1) drops the type filter. Any other number, such as 1 for Print,
            // adds TemplateType=1.
            if (type == (int)eTemplateType.All)
            {
                sqlText += Sql.Format(" from {0} where {1} {!dad}", DatabaseTableName, publishedCondition);
            }
            else
            {
                sqlText += Sql.Format(" from {0} where TemplateType={1} and {2} {!dad}", DatabaseTableName, type, publishedCondition);
            }
            // includeData is passed on so each object reads the same columns that the select list
            // contains.
            return GetList(sqlText, includeData);
        }

        /// <summary>
        /// Returns SQL string of columns of Verified_Template to be included in select statement. 
        /// </summary>
        /// <param name="includeDataColumn">include column of binary data [schemaData]?</param>
        /// <returns></returns>
        private static string GetSQLColumns(bool includeDataColumn)
        {
            // Builds a comma-separated column list: each TBase standard column, then each column
            // SchemaCache reports for this type. For example, standard columns A and B followed by
            // schema columns X and Y give A, B, X, Y. Callers put this list after Select ID, so ID
            // always comes first.
            string sqlColumns = "";
            var standardColumns = TBase.standardColumns;
            // standardColumns is a two-dimensional array, and only index 0 of its second dimension
            // is read as the name.
            for (int i = standardColumns.GetLowerBound(0); i <= standardColumns.GetUpperBound(0); i++)
            {
                string columnName = standardColumns[i, 0];
                sqlColumns += columnName + ", ";
            }

            string[,] allColumns = Garrora.Data.SchemaManagement.Schemas.SchemaCache.GetColumns(typeof(TVerifiedTemplate));
            for (int i = allColumns.GetLowerBound(0); i <= allColumns.GetUpperBound(0); i++)
            {
                string colName = allColumns[i, 0];
                // [SchemaData] is matched in its bracketed form and skipped only when the blob is
                // not wanted.
                if (includeDataColumn || colName != "[SchemaData]")
                {
                    sqlColumns += colName;
                    // A separator follows every column except the one at the array's last index.
                    if (i < allColumns.GetUpperBound(0))
                    {
                        sqlColumns += ", ";
                    }
                }
            }

            return sqlColumns;
        }
        /// <summary>
        /// Gets all published templates of the given type
        /// </summary>
        /// <param name="type">The template type</param>
        /// <param name="onlyPublished">If true, only return Published==true templates</param>
        /// <param name="includeData">Set to false to reduce memory footprint and speed up the query</param>
        /// <returns></returns>
        public static List<TVerifiedTemplate> GetListIncludingDeleted(int type, bool onlyPublished, bool includeData = true)
        {
            // Applies the same filters as GetList(int, bool, bool), but selects * and omits the
            // {!dad} token. Because * always includes SchemaData, includeData only chooses what
            // each object reads.
            var publishedCondition = onlyPublished ? Sql.Format(" Published = {true} ") : Sql.Format("(Published = {true} or (Published =  {false} or Published is NULL))");
            string sqlText;
            if (type == (int)eTemplateType.All)
            {
                sqlText = Sql.Format("select * from {0} where {1}", DatabaseTableName, publishedCondition);
            }
            else
            {
                sqlText = Sql.Format("select * from {0} where TemplateType={1} and {2}", DatabaseTableName, type, publishedCondition);
            }
            return GetList(sqlText, includeData);
        }

        /// <summary>
        /// Runs the given query and loads the templates it returns
        /// </summary>
        /// <param name="sqlText"></param>
        /// <param name="includeData">Set to false to reduce memory footprint and speed up the query</param>
        /// <returns></returns>
        private static List<TVerifiedTemplate> GetList(string sqlText, bool includeData = true)
        {
            // The first instance is a placeholder that each row replaces.
            TVerifiedTemplate thisItem = new TVerifiedTemplate();
            List<TVerifiedTemplate> theseItems = new List<TVerifiedTemplate>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // A value of -1 disables the row limit, so every row is read.
            int maxItems = -1;
            try
            {
                // The SQL text, the database name and progress messages go to DBGCallback when one
                // is set.
                TSuperBase.DBGCallback?.Invoke(sqlText);

                dbc = TSuperBase.GetListStart(sqlText);
                TSuperBase.DBGCallback?.Invoke(dbc.connection.Database);


                // A null reader returns an empty list after logging.
                if (dbc.dataReader == null)
                {
                    TSuperBase.DBGCallback?.Invoke("Datareader is null");
                    return theseItems;
                }
                TSuperBase.DBGCallback?.Invoke("Entering Read");

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;
                    thisItem = new TVerifiedTemplate();
                    // Set before LoadData so LoadDataSpecific reads the columns this query
                    // selected.
                    thisItem.LoadTemplateData = includeData;

                    thisItem.LoadData(dbc.dataReader);
                    theseItems.Add(thisItem);

                    if (maxItems >= 0 && count >= maxItems)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown with throw, which keeps the original stack
                // trace.
                TSuperBase.DBGCallback?.Invoke(ex.ToString());
                throw;
            }
            finally
            {
                // GetListEnd runs on every exit path, including the early return and the rethrow.
                TSuperBase.GetListEnd(dbc);
            }

            return theseItems;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deletion is reported to TBase as archiving.
            return eDeleteMethod.Archive;
        }

        private byte[] Compress(byte[] raw)
        {
            // Returns the bytes unchanged; UpdateSpecific passes SchemaData through it before
            // saving.
            return raw;
        }

        private byte[] Decompress(byte[] compressed)
        {
            // Returns the bytes unchanged; LoadDataSpecific passes the loaded blob through it,
            // mirroring Compress.
            return compressed;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList arrayList = new ArrayList();
            int iVersionNumber = VersionNumber;
            // Nothing is written for an unchanged, non-draft template, so ID and VersionNumber
            // remain as they are.
            if (SomethingChanged || isDraft)
            {
                // The blob is added only when present, so an object loaded without data leaves
                // SchemaData out of the column list.
                if (SchemaData != null) arrayList.Add(new columnInfo("SchemaData", Compress(SchemaData)));
                arrayList.Add(new columnInfo("ShortCode", ShortCode));
                arrayList.Add(new columnInfo("Description", Description));
                arrayList.Add(new columnInfo("SchemaVersion", SchemaVersion));
                arrayList.Add(new columnInfo("SchemaGUID", SchemaGUID));
                // Stored as its number, which LoadDataSpecific casts back to eTemplateType.
                arrayList.Add(new columnInfo("TemplateType", (int)TemplateType));
                arrayList.Add(new columnInfo("BaseColourHex", BaseColourHex));
                arrayList.Add(new columnInfo("CheckedOut", CheckedOut));
                arrayList.Add(new columnInfo("CategoryID", CategoryID));
                arrayList.Add(new columnInfo("Published", Published));
                arrayList.Add(new columnInfo("Favourite", Favourite));
                arrayList.Add(new columnInfo("PackGuid", PackGuid));

                // DoUpdate returns the row ID and updates the version through the local copy.
                ID = DoUpdate(arrayList, ref iVersionNumber, isDraft);
                VersionNumber = iVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // The blob is read only when the query selected it; asking the reader for a column
                // it lacks would throw IndexOutOfRangeException and end the load early.
                if (LoadTemplateData)
                {
                    _SchemaData = Decompress(AssignValue(_SchemaData, dr["SchemaData"]));
                }
                else
                {
                    // Without data, only the length column is read.
                    _SchemaDataLength = AssignValue(_SchemaDataLength, dr["SchemaDataLength"]);
                }
                _ShortCode = AssignValue(_ShortCode, dr["ShortCode"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _SchemaVersion = AssignValue(_SchemaVersion, dr["SchemaVersion"]);
                _SchemaGUID = AssignValue(_SchemaGUID, dr["SchemaGUID"]);
                _BaseColourHex = AssignValue(_BaseColourHex, dr["BaseColourHex"]);
                _CheckedOut = AssignValue(_CheckedOut, dr["CheckedOut"]);
                _CategoryID = AssignValue(_CategoryID, dr["CategoryID"]);
                _Published = AssignValue(_Published, dr["Published"]);
                // Read as an int and cast. A stored number other than 0 or 1 still casts, because
                // C# enum casts do not check range.
                _TemplateType = (eTemplateType)AssignValue((int)_TemplateType, dr["TemplateType"]);
                _Favourite = AssignValue(_Favourite, dr["Favourite"]);
                _PackGuid = AssignValue(_PackGuid, dr["PackGuid"]);
                // SchemaDataLength is read again here for both branches, so it ends with the
                // column's value either way.
                _SchemaDataLength = AssignValue(_SchemaDataLength, dr["SchemaDataLength"]);
            }
            catch (IndexOutOfRangeException exception)
            {
                // A missing column stops the load at that column and is reported through
                // MissingColumnError rather than rethrown.
                MissingColumnError(TVerifiedTemplate.DatabaseTableName, exception.Message);
            }

        }

    }
}
