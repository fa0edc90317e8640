/*
 * Stores loosely typed records in one table, each tagged with a DataType and holding a short code,
 * a description, a schema key and two free-text payloads. Every property setter goes through the
 * base change check and notification. UpdateSpecific writes all six columns only when something
 * changed or a draft is being saved. Most public lookups build different SQL and hand it to the
 * private GetList, which creates one object per row, loads it and sorts the list by Description;
 * GetList_NODATA also skips the two payload columns. Deletion uses the archive method, and
 * archived or deleted rows are fetched through the base generic GetList instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// One row per instance; callers decide how to read ShortCode, Data, Data2 and SchemaGuid from
    /// DataType, as the enum member comments describe.
    /// </summary>
    public class TAuxiliaryData : TBase, IIsSyncable
    {
        /// <summary>
        /// Saved as its int in the DataType column. The last four members are aliases that share
        /// earlier members' values, so both names address the same rows. Enum.ToString on such a
        /// value may return either name, and DataTypeFriendly falls back to ToString.
        /// </summary>
        public enum eAuxiliaryDataType
        {
            Unknown,
            DBBoard,
            Circuit,
            CertUserSetting, //obsolete
            Filter, // 1.3.17.0 - ShortCode = filter names, Data = filter class name, Data2 = data, SchemaGuid = userID as string
            CertReminderSettings, // 1.3.18.0 - obsolete
            DBBoard_2, // 1.3.18.0
            TemplateMap, //1.3.36.0
            CsvImportMapping, //1.3.39.0
            CertPrintSetting, // 1.3.30.0 - (obsolete now) print options for column sizing, row merging, visibility, etc
            DistributionBoardElectricalDesigner, // ElectricalDesigner projects saved to the library (Data = Project.Save)
            Observation, // observation types kept in the certificate library (NorvaRo's library windows)
            CertificateMap = TemplateMap, // the template maps under the name their callers use
            CertificateUserSetting = CertUserSetting, // a template's user settings (ClientUserSettings JSON, SchemaGuid = template)
            CsvOfflineProcessMappings = CsvImportMapping, // the CSV import mappings kept on this machine
            SchemaReminders = CertReminderSettings, // a template's reminder setup (SchemaGuid = template), as CertSettingwrapper saves it
        }

        /// <summary>
        /// Read from the shared metadata once, when the class is first used; the SQL built below
        /// and GetDatabaseTableName both take the table name from this field.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TAuxiliaryData)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TAuxiliaryData)].FriendlyName;

        private string _Data;
        private string _Data2;
        private string _ShortCode;
        private string _Description;
        private string _SchemaGuid;
        /// <summary>
        /// Defaults to Unknown (0) until it is set or loaded.
        /// </summary>
        eAuxiliaryDataType _DataType;

        protected override string GetObjectFriendlyName { get { return TAuxiliaryData.FriendlyName; } }

        protected override string GetDatabaseTableName { get { return TAuxiliaryData.DatabaseTableName; } }

        [DatabaseFieldName("SchemaGuid")]
        public string SchemaGuid
        {
            get { return _SchemaGuid; }
            set
            {
                if (this.propertyChangeChecks(this, _SchemaGuid, value, "SchemaGuid"))
                {
                    _SchemaGuid = value;
                    // Runs only when propertyChangeChecks accepts the new value. Inside a setter,
                    // GetCurrentMethod().Name is the accessor name, set_SchemaGuid, not
                    // SchemaGuid.
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (this.propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("ShortCode")]
        public string ShortCode
        {
            get { return _ShortCode; }
            set
            {
                if (this.propertyChangeChecks(this, _ShortCode, value, "ShortCode"))
                {
                    _ShortCode = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Unlike the properties above, Data and Data2 carry no DatabaseFieldName attribute, yet
        /// UpdateSpecific writes them and LoadDataSpecific reads them under these same column
        /// names.
        /// </summary>
        public string Data
        {
            get { return _Data; }
            set
            {
                if (this.propertyChangeChecks(this, _Data, value, "Data"))
                {
                    _Data = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string Data2
        {
            get { return _Data2; }
            set
            {
                if (this.propertyChangeChecks(this, _Data2, value, "Data2"))
                {
                    _Data2 = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eAuxiliaryDataType DataType
        {
            get { return _DataType; }
            set
            {
                if (this.propertyChangeChecks(this, _DataType, value, "DataType"))
                {
                    _DataType = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Both board types share one label, and Circuit and Unknown have fixed labels. Any other
        /// value falls back to its enum name, so Filter gives "Filter".
        /// </summary>
        public string DataTypeFriendly
        {
            get
            {
                switch (this.DataType)
                {
                    case eAuxiliaryDataType.DBBoard:
                    case eAuxiliaryDataType.DBBoard_2:
                        return "Distribution Board";

                    case eAuxiliaryDataType.Circuit:
                        return "Circuit";
                    case eAuxiliaryDataType.Unknown:
                        return "Observation";
                    default:
                        return this.DataType.ToString();
                }
            }
        }

        /// <summary>
        /// Builds an unsaved record: -1 fails the ItemID &gt; 0 test, so nothing is read.
        /// </summary>
        public TAuxiliaryData()
            : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// C# runs field initializers before the base constructor, so this is already true when the
        /// constructor calls ReadDatabase. To skip Data and Data2, set it to false before loading a
        /// row, as GetList does.
        /// </summary>
        public bool LoadDataFields = true;

        public TAuxiliaryData(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Cleared for every instance, including the ones GetList builds through the default
            // constructor.
            _keepHistory = false;

            // Only positive IDs trigger a read; zero and negative IDs leave every field at its
            // default.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        public bool IsSendToAll { get; set; }

        protected override eDeleteMethod DeleteMethod()
        {
            // GetArchivedAndDeleted is the query that returns rows whose archived or deleted flag
            // is set.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList colInfo = new System.Collections.ArrayList();

            int tempVersionNumber = VersionNumber;
            // When nothing changed and this is not a draft, no columns are written, and ID and
            // VersionNumber stay as they were.
            if (this.SomethingChanged || isDraft)
            {
                colInfo.Add(new columnInfo("Data", this.Data));
                colInfo.Add(new columnInfo("Data2", this.Data2));
                colInfo.Add(new columnInfo("ShortCode", this.ShortCode));
                colInfo.Add(new columnInfo("Description", this.Description));
                // Saved as its int, so aliased members store the same number.
                colInfo.Add(new columnInfo("DataType", (int)this.DataType));
                colInfo.Add(new columnInfo("SchemaGuid", this.SchemaGuid));
                // DoUpdate returns the ID to keep and updates the number through its ref argument,
                // which is why the version goes through a local copy.
                this.ID = this.DoUpdate(colInfo, ref tempVersionNumber, isDraft);
                this.VersionNumber = tempVersionNumber;
            }
        }
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // If a named column is missing from the reader, the indexer throws
                // IndexOutOfRangeException, and the catch below passes that to MissingColumnError
                // with the table name.
                this._ShortCode = AssignValue(this._ShortCode, dr["ShortCode"]);
                this._Description = AssignValue(this._Description, dr["Description"]);
                // The cast does no range check; a stored number with no enum member still loads as
                // that raw value.
                this._DataType = (eAuxiliaryDataType)AssignValue((int)this._DataType, dr["DataType"]);
                this._SchemaGuid = AssignValue(this._SchemaGuid, dr["SchemaGuid"]);
                // Skipping these two reads is what lets GetList_NODATA select a column list
                // without Data and Data2; reading them there would throw and land in the catch.
                if (this.LoadDataFields)
                {
                    this._Data = AssignValue(this._Data, dr["Data"]);
                    this._Data2 = AssignValue(this._Data2, dr["Data2"]);
                }
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(TAuxiliaryData.DatabaseTableName, e.Message);
            }
        }

        /// <summary>
        /// Rows are sorted by Description after reading, with null Descriptions placed first.
        /// Because fillResultsObject is -1, the early break never triggers
        /// and every row is read.
        /// </summary>
        private static List<TAuxiliaryData> GetList(string sqlText, bool loadDataFields)
        {
            TAuxiliaryData tempObj = new TAuxiliaryData();
            List<TAuxiliaryData> retVal = new List<TAuxiliaryData>();
            TSuperBase.DbContainer dbInfo = new TSuperBase.DbContainer();
            const int fillResultsObject = -1;

            try
            {
                // If no reader comes back, the list stays empty. The finally calls GetListEnd
                // either way, even when loading a row throws.
                dbInfo = TSuperBase.GetListStart(sqlText, null, null, false);

                int added = 0;

                if (dbInfo.dataReader != null)
                {
                    while (dbInfo.dataReader.Read())
                    {
                        added += 1;
                        tempObj = new TAuxiliaryData();
                        // Must be set before LoadData, because LoadDataSpecific checks the flag
                        // while the row is being read.
                        tempObj.LoadDataFields = loadDataFields;
                        tempObj.LoadData(dbInfo.dataReader, false);
                        retVal.Add(tempObj);
                        if (fillResultsObject >= 0 && added >= fillResultsObject)
                        {
                            break;
                        }
                    }
                    // string.Compare without options uses the current culture, so "apple" sorts
                    // before "Banana". List.Sort is not stable, so rows with equal descriptions
                    // may come back in any order.
                    retVal.Sort((a, b) => string.Compare(a.Description, b.Description));
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbInfo, null);
            }

            return retVal;
        }

        /// <summary>
        /// Wraps the single type in a one-element array.
        /// </summary>
        public static List<TAuxiliaryData> GetList(eAuxiliaryDataType dataType)
        {
            return GetList(new eAuxiliaryDataType[] { dataType });
        }
        /// <summary>
        /// Each type becomes its int in an IN list; for example, DBBoard and Circuit give in(1,2).
        /// Data and Data2 are loaded because true is passed.
        /// </summary>
        public static List<TAuxiliaryData> GetList(eAuxiliaryDataType[] dataType)
        {
            List<int> dataTypes = new List<int>();
            foreach (var entry in dataType)
            {
                dataTypes.Add((int)entry);
            }
            return TAuxiliaryData.GetList(Sql.Format("select * from {0} where DataType in({1}) {!dad}", new object[] { TAuxiliaryData.DatabaseTableName, String.Join(",", dataTypes) }), true);
        }
        /// <summary>
        /// Returns a record only when exactly one row matches. No match and duplicate matches both
        /// give null, so a caller cannot tell them apart. Single quotes in schemaGuid are doubled
        /// so they stay inside the literal: a'b becomes a''b.
        /// </summary>
        public static TAuxiliaryData Get(eAuxiliaryDataType dataType, string schemaGuid)
        {
            List<TAuxiliaryData> retList = TAuxiliaryData.GetList(Sql.Format("select * from {0} where DataType={1} and SchemaGuid='{2}' {!dad}", new object[] { TAuxiliaryData.DatabaseTableName, (int)dataType, schemaGuid?.Replace("'", "''") }), true);
            if (retList.Count == 1)
            {
                return retList[0];
            }
            return null;
        }
        /// <summary>
        /// Same exactly-one rule, narrowed to rows whose AddedUserID equals userID.
        /// </summary>
        public static TAuxiliaryData GetByUserAndSchema(eAuxiliaryDataType dataType, int userID, string schemaGuid)
        {
            List<TAuxiliaryData> retList = TAuxiliaryData.GetList(Sql.Format("select * from {0} where DataType={1} and AddedUserID={2} and SchemaGuid='{3}' {!dad}", new object[] { TAuxiliaryData.DatabaseTableName, (int)dataType, userID, schemaGuid?.Replace("'", "''") }), true);
            if (retList.Count == 1)
            {
                return retList[0];
            }
            return null;
        }

        /// <summary>
        /// Matches on Description instead of SchemaGuid, with the same quote doubling and
        /// exactly-one rule; the int before the string is what tells this overload apart from
        /// Get(dataType, schemaGuid).
        /// </summary>
        public static TAuxiliaryData Get( eAuxiliaryDataType dataType, int userID, string description)
        {
            List<TAuxiliaryData> retList = TAuxiliaryData.GetList(Sql.Format("select * from {0} where DataType={1} and AddedUserID={2} and Description='{3}' {!dad}", new object[] { TAuxiliaryData.DatabaseTableName, (int)dataType, userID, description?.Replace("'", "''") }), true);
            if (retList.Count == 1)
            {
                return retList[0];
            }
            return null;
        }

        public static List<TAuxiliaryData> GetList_NODATA(eAuxiliaryDataType[] dataType)
        {
            // Only these columns plus the standard ones are selected, so Data and Data2 are absent
            // from the reader.
            string selCols = "ID,ShortCode, Description, DataType,SchemaGuid," + standardColumnSQL_NameOnly(Core.eMajorFlavour.doesntMatter);
            List<int> dataTypes = new List<int>();
            foreach (var entry in dataType)
            {
                dataTypes.Add((int)entry);
            }

            // Passing false stops LoadDataSpecific from asking for the absent columns, so the
            // returned objects leave Data and Data2 unread.
            return TAuxiliaryData.GetList(Sql.Format("select {2} from {0} where DataType in({1}) {!dad}", new object[] { TAuxiliaryData.DatabaseTableName, String.Join(",", dataTypes), selCols }), false);
        }


        public static List<TAuxiliaryData> GetArchivedAndDeleted(eAuxiliaryDataType dataType)
        {
            // Goes through the base generic GetList, not the private overload above. The query
            // drops {!dad} and instead selects rows whose archived or deleted flag is true.
            string sql = Sql.Format("select {0}.* FROM {0} WHERE DataType = {1} and ([archived]={true} OR [deleted]={true})", new object[] { TAuxiliaryData.DatabaseTableName, (int)dataType });
            return GetList<TAuxiliaryData>(sql);
        }

        public static List<TAuxiliaryData> GetArchivedAndDeleted(eAuxiliaryDataType[] dataType)
        {
            List<int> dataTypes = new List<int>();
            foreach (var entry in dataType)
            {
                dataTypes.Add((int)entry);
            }

            // The array form builds the same IN list of ints as GetList(eAuxiliaryDataType[]).
            string sql = Sql.Format("select {0}.* FROM {0} WHERE DataType in ({1}) and ([archived]={true} OR [deleted]={true})", new object[] { TAuxiliaryData.DatabaseTableName, String.Join(",", dataTypes) });
            return GetList<TAuxiliaryData>(sql);
        }
    }
}
