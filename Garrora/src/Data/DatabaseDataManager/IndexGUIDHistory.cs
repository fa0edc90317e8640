/*
 * Run records the latest GUID of each index or constraint that has a GUID history, for every table
 * schema of the standard application on the current database type. It loads the existing history
 * rows once. It then walks the schemas and, for each table, gathers base indexes, extra indexes,
 * the table constraint and, for sync tables, a SyncGUID index. It inserts one row for each
 * name-and-GUID pair that is not already stored. Existing rows are only compared against, never
 * changed, so a repeat run over unchanged schemas adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.SchemaManagement;

namespace Garrora.Data.DatabaseDataManager
{
    public class IndexGUIDHistory : DataVersionChange
    {
        #region Properties

        public override string ChangeHash
        {
            get
            {
                return "01042711-6d34-401c-9636-65ab4a2f6293";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Adding index guid history table entries";
            }
        }

        public override bool RunAgainstNewDatabases
        {
            get
            {
                return true;
            }
        }
        #endregion

        public override DataVersionChangeRunResult Run()
        {           
            // This list is loaded before the loop and not refreshed, so the check below compares
            // only against rows that existed when the run began.
            List<TIndexGUIDHistory> indexHistoryLines = TBase.GetList<TIndexGUIDHistory>(Sql.Format("SELECT * FROM {0} WHERE 1=1 {!dad}", TIndexGUIDHistory.DatabaseTableName));

            foreach (SchemaBase schemaBase in ApplicationSchemas.GetAppSchema(TContext.Current.DbConfig.DatabaseType, eDatabaseTypeRequired.StandardApplication))
            {
                // Schema entries that are not table schemas are skipped.
                TableSchemaBase tsb = schemaBase as TableSchemaBase;

                if (tsb != null)
                {                   
                    List<Sql.IndexInfo> listIndexes = new List<Sql.IndexInfo>();
                    // The base and extra index lists are both fetched for the same current
                    // database type.
                    listIndexes.AddRange(tsb.GetBaseIndexes(TContext.Current.DbConfig.DatabaseType));
                    listIndexes.AddRange(tsb.GetExtraIndexes(TContext.Current.DbConfig.DatabaseType));

                    if (tsb.Constraint != null)
                    {
                        listIndexes.Add(tsb.Constraint);                        
                    }

                    if (tsb.IsUsedBySync)
                    {                       
                        // Brackets are stripped from the table name so the saved name is clean.
                        // For example, "[Document]" yields IX_Document_SyncGUID_Index.
                        listIndexes.Add(new Sql.IndexInfo("SyncGUID_Index", "SyncGUID", "", tsb.DatabaseTable.Replace("[","").Replace("]",""), TableSchemaBase.syncGUid_GUidHistoryList));                        
                    }

                    // Entries with an empty GUID history are never recorded.
                    foreach (Sql.IndexInfo ii in listIndexes.FindAll(o => o.GuidHistory.Count > 0))
                    {
                        string indexOrConstraintNameToSave;

                        // Names starting with C_ are stored as they are. Every other name gets the
                        // IX_ prefix and the table name.
                        if (ii.Name.StartsWith("C_"))
                        {
                            indexOrConstraintNameToSave = ii.Name;
                        }
                        else
                        {
                            indexOrConstraintNameToSave = "IX_" + ii.Table + "_" + ii.Name;
                        }

                        // Only the last GUID in the history is compared and saved; earlier GUIDs
                        // are never written.
                        if (!indexHistoryLines.Exists(o => o.GUID == ii.GuidHistory.Last() && o.IndexOrConstraintName == indexOrConstraintNameToSave))
                        {
                            TIndexGUIDHistory newHistoryLine = new TIndexGUIDHistory();
                            // Notifications, change checks and locking are switched off for this
                            // row. The GUID and name are set between Add and Update, and Update
                            // saves them.
                            newHistoryLine.DisablePropertyChangeNotifications = true;
                            newHistoryLine.DisablePropertyChangeChecks = true;
                            newHistoryLine.UseLockingForThisObject = false;                            
                            newHistoryLine.Notify = false;
                            newHistoryLine.Add();
                            newHistoryLine.GUID = ii.GuidHistory.Last();
                            newHistoryLine.IndexOrConstraintName = indexOrConstraintNameToSave;
                            newHistoryLine.Update();
                        }
                    }                    
                }
            }

            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }        
    }
}
