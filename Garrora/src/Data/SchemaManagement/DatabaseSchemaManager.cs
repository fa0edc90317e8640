/*
 * Compares a list of expected schema definitions with the live database and records each mismatch
 * as an issue object, then can run those issues' repair actions. Validate picks a SQL Server or
 * Access schema reader from the connection's configured database type. It checks views first, then
 * tables (columns and primary keys only for tables that exist, a missing-table issue otherwise),
 * then indexes and constraints, appending everything to DataBaseActions. The index pass reads that
 * list to skip tables already flagged missing, so the step order inside Validate matters. Fix runs
 * Validate once if it has not yet run, marks which issues to repair, and runs them grouped by
 * issue type in a fixed order.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Garrora.Data.SchemaManagement
{
    public class DatabaseSchemaManager
    {
        /// <summary>
        /// Issues in the order Validate found them. Validate appends without clearing, so a second
        /// call adds a second set of entries. Fix and the filtered properties below all read from
        /// this list.
        /// </summary>
        public List<SchemaIssueBase> DataBaseActions { get; set; } = new List<SchemaIssueBase>();
        private List<SchemaBase> SchemaItems { get; set; } = new List<SchemaBase>();

        /// <summary>
        /// Set in a finally block, so a Validate that throws still counts as run and Fix will not
        /// validate again.
        /// </summary>
        private bool ValidationRun = false;
        /// <summary>
        /// Loads the schemas for this database type and application type, and keeps the application
        /// type in DBType for the index checks. The other constructor leaves DBType at its default
        /// enum value.
        /// </summary>
        public DatabaseSchemaManager(eDatabaseType databaseType, eDatabaseTypeRequired appType)
        {
            DBType = appType;
            foreach (var schema in ApplicationSchemas.GetAppSchema(databaseType, appType))
            {
                Add(schema);
            }
        }

        public DatabaseSchemaManager(List<SchemaBase> schemaItemsToCheck)
        {
            foreach (var schema in schemaItemsToCheck)
            {
                Add(schema);
            }
        }

        /// <summary>
        /// Passed as the application type to index checking; set from the application type by the
        /// first constructor.
        /// </summary>
        public eDatabaseTypeRequired DBType { get; set; }

        /// <summary>
        /// Counts every issue, fixable or not.
        /// </summary>
        public int ActionCount
        {
            get
            {
                return DataBaseActions.Count;
            }
        }

        /// <summary>
        /// Selected fixable issues whose FixWasSuccess is still false. FixStarted is not checked,
        /// so this also includes issues that have not been attempted yet.
        /// </summary>
        public List<SchemaIssueBase> FixErrors
        {
            get
            {
                return DataBaseActions.FindAll(o => o.IsFixable && o.SelectedForFix && o.FixWasSuccess == false);
            }
        }

        public List<SchemaIssueBase> FixedSuccessfully
        {
            get
            {
                return DataBaseActions.FindAll(o => o.IsFixable && o.SelectedForFix && o.FixWasSuccess);
            }
        }

        public void Add(SchemaBase schemaitem)
        {
            SchemaItems.Add(schemaitem);
        }

        /// <summary>
        /// With an empty connectionName, the current context's connection spec is used. The
        /// database type is read from the context registered under that name, and any type other
        /// than SQLServer is handled as Access.
        /// </summary>
        public void Validate(string connectionName = "", Action<SchemaIssueBase> validateFeedback = null)
        {
            if (string.IsNullOrEmpty(connectionName))
                connectionName = TContext.Current.DbConfig.CurrentConnectionSpec;

            var savedContext = TContext.FindByConnectionSpecName(connectionName);

            bool isSql = savedContext.DbConfig.DatabaseType == eDatabaseType.SQLServer;

            SchemaInfoBase schemaInfo;

            if (isSql)
            {
                schemaInfo = new SqlSchemaInfo(connectionName);
            }
            else
            {
                schemaInfo = new AccessSchemaInfo(connectionName);
            }

            try
            {
                // Views are checked before tables. Names are compared case-insensitively after
                // square brackets are removed from the expected name.
                foreach (SchemaBase item in SchemaItems.FindAll(o => o is XViewSchemaBase))
                {
                    if (isSql == false)
                    {
                        //We have to do this one at a time
                        string view1Name = (item.DatabaseTable.Replace("[", "").Replace("]", "") + "1").ToLower();

                        if (schemaInfo.TablesAndViews.Exists(o => o.Item2 == SchemaInfoBase.eTableOrView.View && o.Item1.ToLower() == view1Name) == false)
                        {
                            DataBaseActions.Add(new MissingView(item as XViewSchemaBase, connectionName)
                            {
                                AccessViewNumber = 1
                            });
                        }

                        string view2Name = (item.DatabaseTable.Replace("[", "").Replace("]", "") + "2").ToLower();

                        if (schemaInfo.TablesAndViews.Exists(o => o.Item2 == SchemaInfoBase.eTableOrView.View && o.Item1.ToLower() == view2Name) == false)
                        {
                            DataBaseActions.Add(new MissingView(item as XViewSchemaBase, connectionName)
                            {
                                AccessViewNumber = 2
                            });
                        }
                    }
                    else
                    {
                        // On SQL Server a single view with the stripped table name is expected.
                        string vname = item.DatabaseTable.Replace("[", "").Replace("]", "").ToLower();
                        if (schemaInfo.TablesAndViews.Exists(o => o.Item2 == SchemaInfoBase.eTableOrView.View && o.Item1.ToLower() == vname) == false)
                        {
                            DataBaseActions.Add(new MissingView(item as XViewSchemaBase, connectionName));
                        }
                    }
                }

                // Columns and primary keys are checked only when the table exists. These
                // MissingTable entries must be added before CheckIndexesAndConstraints runs,
                // because that method reads them to skip the indexes of absent tables.
                foreach (SchemaBase tableSchema in SchemaItems.FindAll(o => o is TableSchemaBase))
                {
                    if (schemaInfo.TablesAndViews.Exists(o => o.Item2 == SchemaInfoBase.eTableOrView.Table && o.Item1.ToLower() == tableSchema.DatabaseTable.ToLower().Replace("[", "").Replace("]", "")))
                    {
                        CheckColumns(tableSchema as TableSchemaBase, isSql, schemaInfo, connectionName);
                        CheckMissingPrimaryKeys(tableSchema as TableSchemaBase, schemaInfo, isSql, connectionName);
                    }
                    else
                    {
                        DataBaseActions.Add(new MissingTable(tableSchema as TableSchemaBase, connectionName));
                    }
                }

                // On the Desktop flavour, index checks are skipped when RunInfo reports a
                // DirectClient touch. Every other flavour always runs them.
                if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Desktop)
                {
                    if (!RunInfo.HaveIBeenTouchedBy(eMajorFlavour.DirectClient))
                    {
                        CheckIndexesAndConstraints(connectionName, DBType, schemaInfo, TContext.FindByConnectionSpecName(connectionName).DbConfig.DatabaseType, SchemaItems);
                    }
                }
                else
                {
                    CheckIndexesAndConstraints(connectionName, DBType, schemaInfo, TContext.FindByConnectionSpecName(connectionName).DbConfig.DatabaseType, SchemaItems);
                }

            }
            finally
            {
                // Set even on failure, so a later Fix works with whatever issues were collected
                // before the exception.
                ValidationRun = true;
            }
        }
        /// <summary>
        /// AutoFix overwrites every SelectedForFix flag. FixSelected keeps the flags the caller has
        /// already set on the issues.
        /// </summary>
        public void AutoFix(Action<SchemaIssueBase> fixIssueFeedback = null)
        {
            Fix(true, fixIssueFeedback);
        }

        public void FixSelected(Action<SchemaIssueBase> fixIssueFeedback = null)
        {
            Fix(false, fixIssueFeedback);
        }

        /// <summary>
        /// Runs Validate with its defaults (current connection, no feedback) if validation has not
        /// run yet.
        /// </summary>
        private void Fix(bool forceFix = false, Action<SchemaIssueBase> fixIssueFeedback = null)
        {
            if (ValidationRun == false)
            {
                Validate();
            }

            if (forceFix)
            {
                // If reading Overridden throws on any issue, the catch loop selects every fixable
                // issue regardless of Overridden. This overwrites the choices the first loop had
                // already made.
                try
                {
                    foreach (SchemaIssueBase action in DataBaseActions)
                    {
                        action.SelectedForFix = action.IsFixable && action.Overridden == false;
                    }
                }
                catch
                {
                    foreach (SchemaIssueBase action in DataBaseActions)
                    {
                        action.SelectedForFix = action.IsFixable;
                    }
                }
            }

            // Issue types are run in this order: columns, tables, views, primary keys, bad
            // indexes, then missing indexes. Only selected issues that are one of these six types
            // or derive from them are run.
            FixProblemType<MissingColumn>(fixIssueFeedback);
            FixProblemType<MissingTable>(fixIssueFeedback);
            FixProblemType<MissingView>(fixIssueFeedback);
            FixProblemType<MissingPK>(fixIssueFeedback);
            FixProblemType<BadIndexOrConstraint>(fixIssueFeedback);
            FixProblemType<MissingConstraintOrIndex>(fixIssueFeedback);

            // This test reads the current context's database type, which can differ from the
            // connection Validate used. It clears the shared Access connection, waits three
            // seconds and forces a garbage collection.
            if(TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                TSuperBase.accessConnection = null;
                Thread.Sleep(3000);
                GC.Collect();
            }
        }

        /// <summary>
        /// Iterates a snapshot taken by FindAll. Feedback fires before each attempt and again after
        /// success or failure. An exception is stored on that issue and the loop moves on to the
        /// next one. FixWasSuccess is set only after RunAction returns normally.
        /// </summary>
        private void FixProblemType<T>(Action<SchemaIssueBase> fixIssueFeedback) where T : SchemaIssueBase
        {
            foreach (var issueAction in DataBaseActions.FindAll(o => o.IsFixable && o.SelectedForFix && o is T))
            {
                try
                {
                    fixIssueFeedback?.Invoke(issueAction);
                    issueAction.FixStarted = true;
                    issueAction.RunAction();
                    issueAction.FixWasSuccess = true;
                    fixIssueFeedback?.Invoke(issueAction);
                }
                catch (Exception ex)
                {
                    issueAction.FixErrorMessage = ex.Message;
                    issueAction.FixException = ex;
                    fixIssueFeedback?.Invoke(issueAction);
                }
            }
        }

        /// <summary>
        /// Removes square brackets and the {NO SEARCH} marker. For example, "[Name]{NO SEARCH}"
        /// becomes "Name".
        /// </summary>
        private string GetStrippedColumnName(string columnName)
        {
            return columnName.Replace("[", "").Replace("]", "").Replace("{NO SEARCH}", "");
        }

        /// <summary>
        /// Removes only square brackets.
        /// </summary>
        private string GetStrippedTableName(string columnName)
        {
            return columnName.Replace("[", "").Replace("]", "");
        }

        /// <summary>
        /// SQL Server takes columns from the schema reader's pre-read Columns, keyed by
        /// StrippedTableName. Access queries the columns of each table separately through
        /// Sql.GetListOfColumnsAndTypes.
        /// </summary>
        private void CheckColumns(TableSchemaBase tableSchema, bool isSql, SchemaInfoBase schemaInfo, string connection)
        {
            List<Sql.DataColumnInfo> tableColumns;

            if (isSql)
            {
                tableColumns = schemaInfo.Columns[tableSchema.StrippedTableName];
            }
            else
            {
                tableColumns = Sql.GetListOfColumnsAndTypes(tableSchema.DatabaseTable);
            }

            // ColumnsIncludingStandardColumns is a two-column array of name and type, so Length /
            // 2 is the row count. For example, 10 elements give 5 rows.
            for (int i = 0; i < tableSchema.ColumnsIncludingStandardColumns.Length / 2; i++)
            {
                string columnName = tableSchema.ColumnsIncludingStandardColumns[i, 0];

                string columnType = tableSchema.ColumnsIncludingStandardColumns[i, 1];
                string strippedColumnName = GetStrippedColumnName(columnName);

                // An {HTML} type expands into three ntext columns. For example, "Body" is checked
                // as Body_HTML, Body_PlainText and Body_Formatted.
                if (tableSchema.ColumnsIncludingStandardColumns[i, 1] == "{HTML}")
                {

                    CheckColumn(connection, tableColumns, strippedColumnName + "_HTML", "[ntext] NULL", tableSchema, isSql);
                    CheckColumn(connection, tableColumns, strippedColumnName + "_PlainText", "[ntext] NULL", tableSchema, isSql);
                    CheckColumn(connection, tableColumns, strippedColumnName + "_Formatted", "[ntext] NULL", tableSchema, isSql);
                }
                else
                {
                    CheckColumn(connection, tableColumns, strippedColumnName, columnType, tableSchema, isSql);

                }
            }
        }

        /// <summary>
        /// Turns the expected type into the form the engine reports, then matches it against four
        /// renderings of the actual column.
        /// </summary>
        private void CheckColumn(string connection, List<Sql.DataColumnInfo> tableColumns, string strippedColumnName, string columnType, TableSchemaBase tableSchema, bool isSql)
        {
            // An ntext NULL type is treated as nvarchar(MAX) NULL on both engines.
            if (columnType.ToLower() == "[ntext] null")
            {
                columnType = "[nvarchar](MAX) NULL";
            }
            string strlen;

            //For Access, map the expected column type onto what Access reports: text becomes nvarchar,
            //nvarchar lengths over 255 become MAX, nullability is dropped and varbinary(max) becomes oleobject.
            if (!isSql)
            {
                if (columnType.ToLower().Contains("[text] null"))
                {
                    columnType = "[nvarchar](MAX) NULL";
                }
                if ((columnType.ToLower().Contains("varchar")) && (!columnType.ToLower().Contains("nvarchar")))
                {
                    columnType = columnType.ToLower().Replace("varchar", "nvarchar");
                }
                if (columnType.ToLower().Contains("nvarchar"))
                {
                    // Takes the text between the first "(" and the first ")". For example,
                    // "[varchar](300) NULL" becomes "[nvarchar](300) null", which gives "300".
                    // Because 300 is over 255, it is replaced with "[nvarchar](MAX) NULL", and the
                    // null removal below leaves "[nvarchar](max) ". Convert.ToInt16 throws if the
                    // text is not a number or is above 32767.
                    strlen = columnType.Substring(columnType.IndexOf("(") + 1, columnType.IndexOf(")") - columnType.IndexOf("(") - 1);
                    if (strlen.ToLower() != "max")
                    {
                        //over 255 then make it max
                        if (Convert.ToInt16(strlen) > 255)
                        {
                            columnType = "[nvarchar](MAX) NULL";
                        }
                    }
                }
                // "not null" must be removed before "null". Otherwise "[int] not null" would be
                // left as "[int] not ".
                if (columnType.ToLower().Contains("not null"))
                {
                    columnType = columnType.ToLower().Replace("not null", "");
                }
                if (columnType.ToLower().Contains("null"))
                {
                    columnType = columnType.ToLower().Replace("null", "");
                }
                // Runs after null has been removed, so "[varbinary](max) null" still matches here
                // and becomes "oleobject".
                if (columnType.ToLower().Contains("[varbinary](max)"))
                {
                    columnType = "oleobject";
                }
            }

            // Column names are matched case-insensitively. A missing column records the normalized
            // type, which is the Access form when the database is Access.
            if (tableColumns.Find(o => o.Name.ToLower() == strippedColumnName.ToLower()) == null)
            {
                DataBaseActions.Add(new MissingColumn(connection)
                {
                    ColumnName = strippedColumnName,
                    Table = tableSchema.DatabaseTable.Replace("[", "").Replace("]", ""),
                    FieldData = columnType
                });
            }
            else
            {
                Sql.DataColumnInfo found = tableColumns.Find(o => o.Name.ToLower() == strippedColumnName.ToLower());

                // The column matches if any of the four flag combinations equals the trimmed
                // expected type, ignoring case. The third argument is true for Access. A mismatch
                // reports the (true, false) rendering as the actual type.
                var cType1 = found.AsGarroraSchemaType(true, false, !isSql);
                var cType2 = found.AsGarroraSchemaType(false, false, !isSql);
                var cType3 = found.AsGarroraSchemaType(true, true, !isSql);
                var cType4 = found.AsGarroraSchemaType(false, true, !isSql);
                if ((cType1.ToLower() != columnType.Trim().ToLower()) && (cType2.ToLower() != columnType.Trim().ToLower()) && (cType3.ToLower() != columnType.Trim().ToLower()) && (cType4.ToLower() != columnType.Trim().ToLower()))
                {
                    DataBaseActions.Add(new ColumnWrongType(connection)
                    {
                        Table = tableSchema.DatabaseTable.Replace("[", "").Replace("]", ""),
                        Column = strippedColumnName,
                        ActualType = found.AsGarroraSchemaType(true, false, !isSql),
                        ExpectedType = columnType
                    });
                }
            }

        }

        /// <summary>
        /// The first pass checks each expected index by generated name and column lists. The second
        /// pass flags indexes the database has but the schema does not expect.
        /// </summary>
        private void CheckIndexesAndConstraints(string connectionName, eDatabaseTypeRequired appType, SchemaInfoBase schemaInfo, eDatabaseType dbType, List<SchemaBase> schemaItems)
        {
            List<Sql.IndexInfo> actualIndexes = schemaInfo.Indexes;
            List<Sql.IndexInfo> expectedIndexes = ExpectedIndexes(appType, dbType, schemaItems);

            foreach (var item in expectedIndexes)
            {
                //dont check indexes if table is missing
                if (DataBaseActions.Exists(o => o is MissingTable && (o as MissingTable).TableSchema.StrippedTableName == item.Table) == false)
                {
                    // Existence is tested by generated name on the same table, matching the
                    // lookup below.
                    if (actualIndexes.Exists(o => o.Table == item.Table && o.Name == item.GetGeneratedName()) == false)
                    {
                        DataBaseActions.Add(new MissingConstraintOrIndex(connectionName)
                        {
                            IndexOrConstraint = item
                        });
                    }
                    else
                    {
                        Sql.IndexInfo indexInfo = actualIndexes.Find(o => o.Table == item.Table && o.Name == item.GetGeneratedName());
                        // Column lists are split on commas and compared trimmed and
                        // case-insensitively. For example, an index named "C_X" with Columns "A"
                        // is expected to hold "A, __KeyGUID".
                        var columns = indexInfo.Columns.Split(',');
                        var expectedColumns = item.Columns;

                        if (item.Name.StartsWith("C_"))
                        {
                            expectedColumns += ", __KeyGUID";
                        }

                        List<BadIndexOrConstraint.eBadReason> reasons = new List<BadIndexOrConstraint.eBadReason>();

                        string missingColumns = "";
                        string missingIncludedColumns = "";

                        int unexpectedExtraColumns = 0;
                        int unexpectedExtraIncludedColumns = 0;

                        string[] expectedColumnSplit = expectedColumns.Split(',');
                        List<string> existingColumns = columns.ToList<string>();

                        foreach (var expectedColumn in expectedColumnSplit)
                        {
                            if (!existingColumns.Exists(o => o.ToLower().Trim() == expectedColumn.ToLower().Trim()))
                            {
                                if (!reasons.Contains(BadIndexOrConstraint.eBadReason.MissingColumn))
                                {
                                    reasons.Add(BadIndexOrConstraint.eBadReason.MissingColumn);
                                }

                                if (string.IsNullOrEmpty(missingColumns))
                                {
                                    missingColumns = missingColumns + expectedColumn.Trim();
                                }
                                else
                                {
                                    missingColumns = missingColumns + ", " + expectedColumn.Trim();
                                }
                            }
                        }

                        // For example, actual columns "A,B,C" against expected "A,B" record 1
                        // extra column.
                        if (string.IsNullOrEmpty(missingColumns))
                        {
                            //only check for extras if none missing
                            if (columns.Length > expectedColumnSplit.Length)
                            {
                                if (!reasons.Contains(BadIndexOrConstraint.eBadReason.UnexpectedExtraColumns))
                                {
                                    reasons.Add(BadIndexOrConstraint.eBadReason.UnexpectedExtraColumns);
                                }

                                unexpectedExtraColumns = columns.Length - expectedColumnSplit.Length;
                            }
                        }

                        //Added for identifying included columns on an index
                        if (dbType == eDatabaseType.SQLServer)
                        {
                            // These start as empty arrays because "".Split(',') returns one empty
                            // element, which would otherwise count as an included column.
                            string[] columnsIncluded = new string[] { };
                            if (!string.IsNullOrEmpty(indexInfo.IncludedColumns))
                            {
                                columnsIncluded = indexInfo.IncludedColumns.Split(',');
                            }

                            string[] expectedIncludedColumns = new string[] { };
                            if (!string.IsNullOrEmpty(item.IncludedColumns))
                            {
                                expectedIncludedColumns = item.IncludedColumns.Split(',');
                            }

                            List<string> existingIncludedColumns = columnsIncluded.ToList<string>();

                            foreach (var expectedColumn in expectedIncludedColumns)
                            {
                                if (!existingIncludedColumns.Exists(o => o.ToLower().Trim() == expectedColumn.ToLower().Trim()))
                                {
                                    if (!reasons.Contains(BadIndexOrConstraint.eBadReason.MissingIncludeColumn))
                                    {
                                        reasons.Add(BadIndexOrConstraint.eBadReason.MissingIncludeColumn);
                                    }

                                    if (string.IsNullOrEmpty(missingIncludedColumns))
                                    {
                                        missingIncludedColumns = missingIncludedColumns + expectedColumn.Trim();
                                    }
                                    else
                                    {
                                        missingIncludedColumns = missingIncludedColumns + ", " + expectedColumn.Trim();
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(missingIncludedColumns))
                            {
                                // Any length difference is flagged, and the count is actual minus
                                // expected.
                                if (columnsIncluded.Length != expectedIncludedColumns.Length)
                                {
                                    if (!reasons.Contains(BadIndexOrConstraint.eBadReason.UnexpectedExtraIncudedColumns))
                                    {
                                        reasons.Add(BadIndexOrConstraint.eBadReason.UnexpectedExtraIncudedColumns);
                                    }

                                    unexpectedExtraIncludedColumns = columnsIncluded.Length - expectedIncludedColumns.Length;
                                }
                            }
                        }


                        // The reasons list decides only whether an issue is added. It is not
                        // stored on the issue.
                        if (reasons.Count > 0)
                        {
                            DataBaseActions.Add(new BadIndexOrConstraint(connectionName)
                            {
                                IndexOrConstraint = item,
                                MissingColumns = missingColumns,
                                MissingIncludedColumns = missingIncludedColumns,
                                ExtraColumns = unexpectedExtraColumns,
                                ExtraIncludedColumns = unexpectedExtraIncludedColumns
                            });
                        }
                    }
                }
            }

            // Index names are skipped by primary-key prefix: "Index_" or "PrimaryKey" on Access,
            // "PK_" otherwise. This StartsWith is case-sensitive, unlike the one in
            // CheckMissingPrimaryKeys. Only tables whose name matches a schema item's
            // StrippedTableName exactly are checked. Expected indexes are matched by generated
            // name alone, not by table.
            foreach (Sql.IndexInfo currentIndex in actualIndexes)
            {
                List<string> checkPrimaryKey = new List<string>();

                if (dbType == eDatabaseType.Access)
                {
                    checkPrimaryKey.Add("Index_");
                    checkPrimaryKey.Add("PrimaryKey");
                }
                else
                {
                    checkPrimaryKey.Add("PK_");
                }

                //don't check primary keys or indexes for a table that Garrora does not control.
                if (checkPrimaryKey.Exists(o => currentIndex.Name.StartsWith(o)) == false)
                {
                    if (schemaItems.Exists(o => o.StrippedTableName == currentIndex.Table) == true)
                    {
                        if (expectedIndexes.Exists(o => o.GetGeneratedName() == currentIndex.Name) == false)
                        {
                            DataBaseActions.Add(new UnexpectedIndex(connectionName)
                            {
                                Index = currentIndex.Name,
                                Table = currentIndex.Table
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each table schema's base indexes, extra indexes and constraint, and checks the
        /// GUID history of all of them. It returns them in this order: base, sync, extra,
        /// constraints.
        /// </summary>
        private List<Sql.IndexInfo> ExpectedIndexes(eDatabaseTypeRequired dBType, eDatabaseType dbType, List<SchemaBase> schemaItems)
        {
            var tableSchemaItems = schemaItems.FindAll(o => o is TableSchemaBase);
            List<Sql.IndexInfo> baseIndexes = new List<Sql.IndexInfo>();
            List<Sql.IndexInfo> extraIndexes = new List<Sql.IndexInfo>();
            List<Sql.IndexInfo> allIndexes = new List<Sql.IndexInfo>();

            foreach (TableSchemaBase tableSchema in tableSchemaItems)
            {
                baseIndexes.AddRange(tableSchema.GetBaseIndexes(dbType));
                extraIndexes.AddRange(tableSchema.GetExtraIndexes(dbType));
                if (tableSchema.Constraint != null)
                {
                    allIndexes.Add(tableSchema.Constraint);
                }
            }

            allIndexes.AddRange(baseIndexes);
            allIndexes.AddRange(extraIndexes);

            //This is a check guid by guid to see if a guid is used in 2 places.
            Dictionary<string, GUIDCheck> guidHistoryDic = new Dictionary<string, GUIDCheck>();
            foreach (var index in allIndexes)
            {
                // One index with an empty or blank GUID history throws and ends the whole Validate
                // call.
                if (index.GuidHistory == null || index.GuidHistory.Count == 0 || index.GuidHistory.Exists(o => string.IsNullOrEmpty(o)))
                {
                    throw new GarroraDeveloperException("index/constraint " + index.Name + " on table [" + index.Table + "] has bad guid setup.  Each index should have a list of one or more guids, no blanks");
                }

                foreach (string guid in index.GuidHistory)
                {
                    // GUIDs found in any of the four shared TableSchemaBase lists are exempt from
                    // the uniqueness check. Every other GUID may appear only once across all
                    // indexes and constraints, compared case-insensitively.
                    if (TableSchemaBase.baseIndexGuids_foreign_id_table_grouping.Exists(o => o.ToLower() == guid.ToLower()))
                    {
                        continue;
                    }
                    else if (TableSchemaBase.baseIndexGuids_foreign_id_table.Exists(o => o.ToLower() == guid.ToLower()))
                    {
                        continue;
                    }
                    else if (TableSchemaBase.baseIndexGuids.Exists(o => o.ToLower() == guid.ToLower()))
                    {
                        continue;
                    }
                    else if (TableSchemaBase.baseIndexGuids_Access.Exists(o => o.ToLower() == guid.ToLower()))
                    {
                        continue;
                    }
                    else
                    {
                        // The first sighting records where the GUID appears. A second sighting
                        // throws and lists both places.
                        if (!guidHistoryDic.ContainsKey(guid.ToLower()))
                        {
                            guidHistoryDic.Add(guid.ToLower(), new GUIDCheck()
                            {
                                IndexesAndConstraints = new List<string>() { $"[{index.Table}].${index.Name}" }
                            });
                        }
                        else
                        {
                            guidHistoryDic[guid.ToLower()].IndexesAndConstraints.Add($"[{index.Table}].${index.Name}");
                            throw new GarroraDeveloperException("Duplicated schema index/constraint guid " + guid + " " + string.Join(", ", guidHistoryDic[guid.ToLower()].IndexesAndConstraints));
                        }
                    }
                }
            }

            List<Sql.IndexInfo> expectedIndexes = new List<Sql.IndexInfo>();

            expectedIndexes.AddRange(baseIndexes);

            foreach (TableSchemaBase tableSchema in tableSchemaItems)
            {
                if (tableSchema.IsUsedBySync)
                {
                    // Each table with IsUsedBySync also expects a SyncGUID_Index on its SyncGUID
                    // column, with no included columns and the shared sync GUID history. These
                    // entries are added after the GUID check, so that check never sees them.
                    expectedIndexes.Add(new Sql.IndexInfo("SyncGUID_Index", "SyncGUID", "", tableSchema.DatabaseTable.Replace("[", "").Replace("]", ""), TableSchemaBase.syncGUid_GUidHistoryList));
                }
            }
 
            expectedIndexes.AddRange(extraIndexes);

            foreach (TableSchemaBase tableSchema in tableSchemaItems)
            {
                var constraint = tableSchema.Constraint;


                if (constraint != null)
                {
                    expectedIndexes.Add(constraint);
                }
            }
            return expectedIndexes;
        }

        /// <summary>
        /// Primary keys are found by a case-insensitive name prefix on the stripped table: "pk_" on
        /// SQL Server, "index_" or "primarykey" on Access.
        /// </summary>
        private void CheckMissingPrimaryKeys(TableSchemaBase tableSchema, SchemaInfoBase schemaInfo, bool isSql, string connection)
        {
            string table = GetStrippedTableName(tableSchema.DatabaseTable);

            bool PKFound;

            if (isSql)
            {
                PKFound = schemaInfo.Indexes.Exists(o => (o.Name.ToLower().StartsWith("pk_") && o.Table.ToLower() == table.ToLower()));
            }
            else
            {
                PKFound = schemaInfo.Indexes.Exists(o => ((o.Name.ToLower().StartsWith("index_") || o.Name.ToLower().StartsWith("primarykey")) && o.Table.ToLower() == table.ToLower()));
            }
            if (PKFound == false)
            {
                DataBaseActions.Add(new MissingPK(connection)
                {
                    Table = tableSchema.DatabaseTable.Replace("[", "").Replace("]", "")
                });
            }
        }
        /// <summary>
        /// Collects the table-and-name labels that share one GUID, for the duplicate error message.
        /// </summary>
        private class GUIDCheck
        {
            public string GUID { get; set; }
            public List<string> IndexesAndConstraints { get; set; }
        }

    }
}
