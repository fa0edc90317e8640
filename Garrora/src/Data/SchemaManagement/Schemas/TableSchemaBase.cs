using System.Collections.Generic;
using Core;
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement.Schemas {

    /// <summary>
    /// Schema class specifically for regular tables
    /// </summary>
    public abstract class TableSchemaBase : SchemaBase {

        #region Interfaces/Abstract

        /// <summary>
        /// Each row is one column: index 0 is the bracketed column name, index 1 is its SQL type
        /// and nullability, e.g. "[ForeignID]", "[int] NULL".
        /// </summary>
        public abstract string[,] Columns { get; }

        #endregion

        #region Standard

        /// <summary>
        /// The type passed in must derive from TBase, and its name must contain this schema class's
        /// name, so the ActionList schema pairs with TActionList.
        /// </summary>
        public TableSchemaBase(System.Type t)
            : base(t) {
            if (!t.IsSubclassOf(typeof(TBase))) {
                throw new GarroraDeveloperException("TableSchemaBase must be constucted with a TBase type!");
            }

            // This is a substring test, not an exact match, so any T class whose name merely
            // contains the schema name also passes.
            if (!t.Name.Contains(this.GetType().Name)) {
                throw new GarroraDeveloperException("TableSchemaBase created with suspicious type. TBase class is '" + t.Name + "' but expected T" + this.GetType().Name);
            }
        }

        #endregion

        #region Names

        /// <summary>
        /// Strips the brackets so the name can be used in catalog lookups and index metadata, e.g.
        /// "[ActionList]" becomes "ActionList".
        /// </summary>
        public override string StrippedTableName {
            get {
                return this.DatabaseTable.Replace("[", "").Replace("]", "");
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// Returns the database name and column type
        /// </summary>
        public string[,] ColumnsIncludingStandardColumns {
            // Standard columns come first and the table's own columns follow. For example, 5
            // standard rows plus 11 ActionList rows give 16 rows, with ActionList's first column
            // at row 5.
            get {
                int rows = this.Columns.GetLength(0);
                int standardRows = TBase.standardColumns.GetLength(0);

                var combined = new string[rows + standardRows, 2];

                //concat the standard columns
                for (int i = 0; i < standardRows; i++) {
                    combined[i, 0] = TBase.standardColumns[i, 0];
                    combined[i, 1] = TBase.standardColumns[i, 1];
                }

                for (int i = 0; i < rows; i++) {
                    combined[i + standardRows, 0] = this.Columns[i, 0];
                    combined[i + standardRows, 1] = this.Columns[i, 1];
                }

                return combined;
            }

        }

        #endregion

        #region Constraint/Indexing

        /// <summary>
        /// Returns whether the table is to be included in the 'all tables which are synchronised' list of GUIDS
        /// If set to true - the GUID and all Index GUIDS are added into the list of all sync GUIDs (returned from TBase)
        /// If true, the base indexes (which are calculated from the SchemaBase.Type which is the T class) are all added to all sync guids
        /// If the TableSchema creates extra indexes (using 'GetExtraIndexes') then these names/guids also need to be added to the list returned from TBase
        /// </summary>
        public virtual bool IsUsedBySync {
            // When true, CreateIndexes also calls TSQLBuild.CreateIndexUsedBySync for this table
            // after its indexes are built.
            get {
                return false;
            }
        }

        /// <summary>
        /// Returns a specified index GUID which will be used for nominated key columns.
        /// Uses the 'Sql.IndexInfo' class
        /// </summary>
        /// <remarks>This class may move to the TBase class in future in order better support preventing duplications</remarks>
        public virtual Sql.IndexInfo Constraint {
            // Null means the table has no unique constraint, and BuildCreateSQL receives null for
            // it.
            get {
                return null;
            }
        }

        /// <summary>
        /// Lists all base index GUIDS created by all table schemas for Sync.
        /// </summary>
        public static List<string> allBaseGUIDS {
            get {
                //these MUST all be in all sync NNT

                List<string> l = new List<string>();
                l.AddRange(baseIndexGuids_foreign_id_table_grouping);
                l.AddRange(baseIndexGuids_foreign_id_table);
                l.AddRange(baseIndexGuids);
                l.AddRange(baseIndexGuids_Access);
                l.AddRange(syncGUid_GUidHistoryList);

                return l;
            }
        }

        /// <summary>
        /// This function can be overriden by any tables who dont wish Base indexes to be created
        /// </summary>;
        /// <returns></returns>
        protected virtual List<Sql.IndexInfo> GetSQLServerBaseIndexes() {
            // Column names are compared in lower case and with their brackets, so an entry written
            // as "ForeignID" without brackets is not detected.
            bool foreignID = false;
            bool foreignTable = false;
            bool foreignGrouping = false;

            for (int i = 0; i < this.Columns.GetLength(0); i++) {
                if (this.Columns[i, 0].ToLower() == "[foreignid]") {
                    foreignID = true;
                } else if (this.Columns[i, 0].ToLower() == "[foreigngrouping]") {
                    foreignGrouping = true;
                } else if (this.Columns[i, 0].ToLower() == "[foreigntable]") {
                    foreignTable = true;
                }
            }

            // Each combination of foreign columns has its own GUID list, so changing which columns
            // the index covers also changes which GUID it reports.
            if (foreignID && foreignGrouping && foreignTable) {
                // there isnt a guid for foreignID + foreignGrouping exists but not foreignTable, so will never create this index
                return new List<Sql.IndexInfo> { new Sql.IndexInfo("BASE_Index",
                                                                    "ForeignID, ForeignGrouping, ForeignTable, Archived, Deleted, __Draft, Queued",
                                                                     "",
                                                                    StrippedTableName,
                                                                    baseIndexGuids_foreign_id_table_grouping) };
            } else if (foreignID && foreignTable) {
                return new List<Sql.IndexInfo> { new Sql.IndexInfo("BASE_Index",
                                                                    "ForeignID, ForeignTable, Archived, Deleted, __Draft, Queued",
                                                                    "",
                                                                    StrippedTableName,
                                                                   baseIndexGuids_foreign_id_table) };
            } else {
                return new List<Sql.IndexInfo> { new Sql.IndexInfo("BASE_Index",
                                                                    "Archived, Deleted, __Draft, Queued",
                                                                    "",
                                                                    StrippedTableName,
                                                                    baseIndexGuids) };
            }
        }



        /// <summary>
        /// On SQL Server the Access base-index GUID is merged into BASE_Index's GuidHistory, so an
        /// index created while the database was on Access is still recognised. Because the lists
        /// are static, the GUID is added to the shared list itself, and the Contains check stops it
        /// being added again on later calls.
        /// </summary>
        public List<Sql.IndexInfo> GetBaseIndexes(eDatabaseType dbType) {
            if (dbType == eDatabaseType.SQLServer) {
                var indices = this.GetSQLServerBaseIndexes();

                var baseIndex = indices.Find(o => o.Name == "BASE_Index");

                // A subclass may return no BASE_Index at all, as IndexGUIDHistory does, and then
                // nothing is merged.
                if (baseIndex != null) {
                    foreach (string g in baseIndexGuids_Access) {
                        if (baseIndex.GuidHistory.Contains(g) == false) {
                            baseIndex.GuidHistory.Add(g);
                        }
                    }
                }

                return indices;
            } else {
                // Any database type other than SQL Server gets the plain flag-column index, and
                // subclass overrides of GetSQLServerBaseIndexes are ignored.
                return new List<Sql.IndexInfo> { new Sql.IndexInfo("BASE_Index",
                                                                        "Archived, Deleted, __Draft, Queued",
                                                                            "",
                                                                        StrippedTableName,
                                                                        baseIndexGuids_Access) };
            }
        }

        /// <summary>
        /// This virtual function can be overridden to return extra indexes for a particular table
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public virtual List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType) {
            // A fresh empty list is returned, so callers can append to it without affecting other
            // tables.
            return new List<Sql.IndexInfo>();
        }

        #endregion

        #region skeema

        /// <summary>
        /// The table has to exist before CreateIndexes runs. Index failures are not raised, because
        /// CreateIndex always passes false to Sql.Execute.
        /// </summary>
        public override void Create(string connectionSpec, eMajorFlavour majorFlavour, bool exceptionOnError = true) {
            Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), TSQLBuild.BuildCreateSQL(TContext.FindByConnectionSpecName(connectionSpec), majorFlavour, this.DatabaseTable, this.Columns, this.Constraint), exceptionOnError);
            this.CreateIndexes(connectionSpec);
        }

        private void CreateIndexes(string connectionSpec) {
            List<Sql.IndexInfo> indices = new List<Sql.IndexInfo>();
            eDatabaseType dbType = TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType;

            indices.AddRange(this.GetBaseIndexes(dbType));
            indices.AddRange(this.GetExtraIndexes(dbType));

            // Column lists are split on commas after the names are bracketed, so each IndexInfo
            // column string must be comma-separated.
            foreach (Sql.IndexInfo indexInfo in indices) {
                string[] columnsIncludedInIndex = null;

                // A null or empty IncludedColumns selects the overload of BuildIndexSQL that takes
                // no include list.
                if (string.IsNullOrEmpty(indexInfo.IncludedColumns) == false) {
                    columnsIncludedInIndex = indexInfo.IncludedColumnsWithSquareBrackets.Split(',');
                }

                CreateIndex(connectionSpec, this.DatabaseTable, indexInfo.Name, indexInfo.ColumnsWithSquareBrackets.Split(','), columnsIncludedInIndex);
            }

            if (this.IsUsedBySync) {
                TSQLBuild.CreateIndexUsedBySync(this.DatabaseTable);
            }
        }

        private static void CreateIndex(string connectionSpec, string databaseTableName, string indexName, string[] columns, string[] includeColumns) {
            string sql;

            if (includeColumns != null) {
                sql = TSQLBuild.BuildIndexSQL(databaseTableName, indexName, columns, true, includeColumns);
            } else {
                sql = TSQLBuild.BuildIndexSQL(databaseTableName, indexName, columns);
            }

            Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql, false);
        }

        private void CreateConstraint(string connectionSpec) {
            Sql.IndexInfo constraint = this.Constraint;

            if (constraint == null) {
                return;
            }

            string[] columns = constraint.Columns.Split(',');

            Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), TSQLBuild.BuildConstraintSQL(constraint.Table, constraint.Name, columns));

        }


        /// <summary>
        /// Only SQL Server checks that the table exists first. Any other database issues the drop
        /// blindly, and errors are not raised.
        /// </summary>
        public override void Drop(string connectionSpec) {
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(connectionSpec);

            if (ci.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer) {
                if (TableSchemaBase.tableExists(ci, DatabaseTable)) {
                    Sql.Execute(ci, "drop table " + DatabaseTable, false);
                }
            } else {
                //we've got to assume its there
                Sql.Execute(ci, "drop table " + DatabaseTable, false);
            }
        }

        private static bool tableExists(TContext.TContextInfo ci, string tableName) {
            // Access has no existence check here and is always reported as present.
            if (ci.DbConfig.CurrDb.DatabaseType == eDatabaseType.Access) {
                return true;
            }

            // Single quotes are doubled so the table name stays inside the string literal. The
            // {schema} and {table} placeholders are filled in by Sql.Format.
            string connection = "select count(*) from {schema} where {table}='" + tableName.Replace("[", "").Replace("]", "").Replace("'", "''") + "'";

            connection = Sql.Format(connection);

            int? o = Sql.ExecuteGetFirstValue(ci, connection);

            // A null count compares as false, so a failed lookup is treated as "table absent".
            return o > 0;
        }

        #endregion

        #region Index GUIDs

        /// <summary>
        /// These lists are public and mutable and are shared by every table schema. GetBaseIndexes
        /// adds to them at run time.
        /// </summary>
        public static List<string> baseIndexGuids_foreign_id_table_grouping = new List<string> { "7bb4aecf-7c65-4e61-b46e-2bab81877e2f" };
        public static List<string> baseIndexGuids_foreign_id_table = new List<string> { "e2c647c4-f6a8-42f3-887f-bc0a2bc8a9df" };
        public static List<string> baseIndexGuids = new List<string> { "f90a99e2-5c89-42c2-befc-1a5cae0e17ad" };
        public static List<string> baseIndexGuids_Access = new List<string> { "558656ad-6f1d-49cd-9be0-3ec58101dd3c" };
        public static List<string> syncGUid_GUidHistoryList = new List<string> { "3dbb0ecd-0b71-48bb-8399-e9c480968c1a" };

        #endregion

    }

}
