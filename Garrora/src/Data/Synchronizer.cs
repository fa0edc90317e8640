/*
 * Copies every synchronizable record type between two database connections in both directions,
 * then rewrites foreign-key columns so they point at the IDs the copied rows were given.
 * SynchronizeDatabase runs syncEngine each way per type, which loads both sides through
 * GenericGetList, pairs rows by SyncGUID and picks a direction from the version GUIDs. copyObject
 * performs each copy and records the old-to-new ID mapping in SynchronizeData through logThis, and
 * cleanForeignIDs later reads that mapping. The steps share the global
 * TContext.Current.DbConfig.CurrentConnectionSpec, so every Sql call acts on whichever connection
 * was set last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Core.Exceptions;

namespace Garrora.Data {
    public class Synchronizer {

        /// <summary>
        /// sourceA and sourceB are connection spec names that are later assigned to
        /// CurrentConnectionSpec; syncOption decides what happens when both sides changed a row.
        /// </summary>
        public Synchronizer(string sourceA, string sourceB, eSyncOption syncOption)
        {
            _sourceA = sourceA;
            _sourceB = sourceB;
            _syncOption = syncOption;
        }

        /// <summary>
        /// All types are copied before any foreign ID is remapped, so the SynchronizeData mapping
        /// is complete when cleanForeignIDs reads it. Otherwise a reference to a row of a type
        /// handled later would find no newid. Only types whose direct base type is TBase and whose
        /// metadata is set to Allow take part.
        /// </summary>
        public void SynchronizeDatabase() {

            foreach (KeyValuePair<Type, TConst.ObjectDescription> kvp in TConst.ObjectMetadata) {
                if (kvp.Key.BaseType == typeof(TBase) && kvp.Value.Synchronization == TConst.eSynchronization.Allow) {
                    BidirectionallySynchronizeObject(kvp.Key);
                }
            }


            //fix the foriegn ids
            foreach (KeyValuePair<Type, TConst.ObjectDescription> kvp in TConst.ObjectMetadata) {
                if (kvp.Key.BaseType == typeof(TBase) && kvp.Value.Synchronization == TConst.eSynchronization.Allow) {
                    // Both connections are cleaned because copies go both ways, and each copy's
                    // mapping is logged on the side it was written to.
                    cleanForeignIDs(_sourceA, kvp.Value.DatabaseTable);
                    cleanForeignIDs(_sourceB, kvp.Value.DatabaseTable);
                }
            }
                        
        }

        /// <summary>
        /// The A-to-B pass copies rows that exist only in A and resolves changed pairs; the B-to-A
        /// pass then picks up rows that exist only in B.
        /// </summary>
        public void BidirectionallySynchronizeObject(Type t) {
            syncEngine(t, _sourceA, _sourceB, _syncOption);
            syncEngine(t, _sourceB, _sourceA, _syncOption);
        }


        /// <summary>
        /// The current connection is set first because the invoked list method reads through it. A
        /// parameterless SyncGetList is preferred and a parameterless GetList is the fallback; the
        /// result is cast item by item to TBase, and a null or non-enumerable result gives an empty
        /// list.
        /// </summary>
        private List<TBase> GenericGetList(Type baseObject, string databaseConnection) {
            List<TBase> list = new List<TBase>();

            TContext.Current.DbConfig.CurrentConnectionSpec = databaseConnection;

            MethodInfo rMethodInfo = null;
            MethodInfo[] methodInfos = baseObject.GetMethods();

            bool foundOne = false;
            string methodName = "SyncGetList";

            foreach (MethodInfo methodInfo in methodInfos.Where((System.Reflection.MethodInfo m) => { return m.Name == methodName; })) {
                if (methodInfo.GetParameters().Length == 0) {
                    rMethodInfo = methodInfo;
                    foundOne = true;
                    break;
                }
            }

            if (!foundOne) {
                methodName = "GetList";
                foreach (MethodInfo methodInfo in methodInfos.Where((System.Reflection.MethodInfo m) => { return m.Name == methodName; })) {
                    if (methodInfo.GetParameters().Length == 0) {
                        rMethodInfo = methodInfo;
                        foundOne = true;
                        break;
                    }
                }
            }

            Console.WriteLine("using: " + methodName);

            if (rMethodInfo != null) {
                try {
                    object s = rMethodInfo.Invoke(baseObject, null);
                    if (s != null) {
                        if (s is System.Collections.IEnumerable) {
                            list.AddRange(((System.Collections.IEnumerable)s).Cast<TBase>());
                        }
                    }
                } catch (TargetInvocationException e){
                    // A DbException whose message contains "Invalid object name" means the table
                    // is missing on this side, so an empty list is returned. Any other inner
                    // exception is rethrown unwrapped, and the type check is exact, so subclasses
                    // of DbException are rethrown as well.
                    bool @throw = true;
                    if (e.InnerException.GetType() == typeof(DbException)) {
                        if (((DbException)e.InnerException).Message.Contains("Invalid object name")) {
                            @throw = false;//ignore it - there's no table to sync
                        }
                    }

                    if (@throw) {
                        throw e.InnerException;
                    }
                }
            } else {
                // This is reached only when neither name has a zero-parameter overload.
                throw new Core.Exceptions.Synchronizer("Unable to synchronize. Couldn't find zero parameter GetList in " + baseObject.ToString());
            }


            return list;
        }
        /// <summary>
        /// Describes one column that references another table's ID. When LookupValueOf is true, the
        /// referenced table varies per row and is read from the column named in
        /// ForeignTableLookupColumn.
        /// </summary>
        private class ForeignLinkyStuff {
            public string Table;
            public string Column;

            public bool LookupValueOf;
            public string ForeignTable;
            public string ForeignTableLookupColumn = "";
            public string ForeignColumn;
        } 

        /// <summary>
        /// Returns null unless the lowercased column ends in "id", does not end in "guid", and is
        /// not exactly "id" or "v3id". The text before the final "id" names the table, with a few
        /// aliases. For example, "CustomerID" becomes prefix "customer" and ForeignTable
        /// "[customer]", while "AddedUserID" maps to "[User]". Column is stored lowercased.
        /// </summary>
        private ForeignLinkyStuff GetForeignInfo(string table, string column) {
            ForeignLinkyStuff result = null;
            column = column.ToLower();
            if (column.EndsWith("id")) {
                if (!column.EndsWith("guid")) {
                    if (column.Equals("v3id") == false && column.Equals("id") == false) {
                        result = new ForeignLinkyStuff();

                        // EndsWith has already confirmed the suffix, so LastIndexOf finds that
                        // final "id".
                        string t = column.Substring(0, column.LastIndexOf("id"));
                        switch (t) {
                            case "foreign":
                                // "ForeignID" has no fixed target table; the placeholder stands
                                // in, and the real table name comes from each row's ForeignTable
                                // column.
                                t = "{FOREIGN}";
                                result.ForeignTableLookupColumn = "ForeignTable";
                                result.LookupValueOf = true;
                                break;
                            case "addeduser":
                                t = "User";
                                break;
                            case "modifieduser":
                                t = "User";
                                break;
                            case "invoicecompany":
                                t = "Company";
                                break;
                            case "po":
                                t = "PurchaseOrder";
                                break;
                            case "poitem":
                                t = "PurchaseOrderItem";
                                break;
                            default:
                                break;
                        }

                        result.ForeignTable = "[" + t + "]";
                        result.ForeignColumn = "ID";
                        result.Table = table;
                        result.Column = column;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Offsets old groupings past the current maximum so copied groupings cannot collide with
        /// existing ones. For example, if max(grouping) is 7 the offset is 8, and OldGrouping 3
        /// gets NewGrouping 11.
        /// </summary>
        private void updateGroupings(string dbConnectionName, string tableName) {
            int? max = Sql.ExecuteGetFirstValue(Sql.Format("select max(grouping) from {0} ", tableName));

            // SQL MAX ignores nulls, so this branch covers an empty table or a table whose
            // groupings are all null.
            if (max.HasValue == false) {
                Console.WriteLine(String.Format("{0} has only null groupings", tableName));
            } else {

                max = max + 1;

                Sql.Execute(Sql.Format("update [SynchronizeData] set [NewGrouping] = [OldGrouping] + {0} where TableName = '{1}' ", max, tableName));

                // Only rows with a positive SyncStatus, the copied ones, have their grouping
                // looked up.
                int[] groupings = Sql.ExecuteSQLGetInts(Sql.Format("select [grouping] from {0} where [grouping] is not null and SyncStatus > 0 ", tableName));

                foreach (int g in groupings) {

                    int? newGrouping = Sql.ExecuteGetFirstValue(Sql.Format("select NewGrouping from [SynchronizeData] where [OldGrouping] = {0} and TableName = '{1}' ", g, tableName));

                    if (newGrouping.HasValue) {
                        Sql.Format("update {0} set [grouping] = {1} where WHATEVERE... ", tableName, newGrouping);
                    }
                }
            }
        }

        /// <summary>
        /// One distinct referenced ID together with the table name whose SynchronizeData rows apply
        /// to it. Foreign is true when that name came from a row's lookup column rather than from
        /// the column name.
        /// </summary>
        private class TableAndID {
            public int ID;
            public string TableName;
            public bool Foreign;

            public TableAndID(int id, string tableName, bool foreign) {
                ID = id;
                TableName = tableName;
                Foreign = foreign;
            }
        }
        /// <summary>
        /// For each column GetForeignInfo recognises, collects the distinct positive IDs referenced
        /// by rows whose syncstatus is non-zero and not null. Each ID is looked up in
        /// SynchronizeData by table name and oldID, and matching rows get the newid.
        /// </summary>
        private void cleanForeignIDs(string dbConnectionName, string tableName) {

            TContext.Current.DbConfig.CurrentConnectionSpec = dbConnectionName;

            Console.WriteLine("Need to sort out IDs for: " + tableName);
            string sql = "";

            string[] columns = Sql.GetListOfColumns(tableName);
            foreach (string column in columns) {
                ForeignLinkyStuff i = GetForeignInfo(tableName, column);

                if (i != null) {

                    List<TableAndID> tableAndIDs = new List<TableAndID>();

                    //need to sort
                    if (i.LookupValueOf) {
                        // Grouping by both columns gives distinct pairs of referenced ID and
                        // referenced table name.
                        sql = "";
                        sql += "select {1}, {2} from {0} ";
                        sql += "where (syncstatus <> 0 and syncstatus is not null) ";
                        sql += "and {1} > 0 ";
                        sql += "group by {1}, {2} ";
                        sql = Sql.Format(sql, i.Table, i.Column, i.ForeignTableLookupColumn);


                        List<string[]> multiResults = Sql.ExecuteSQLGet2Strings(sql);

                        for (int k = 0; k < multiResults.Count; k++) {
                            // The first column is the ID converted to int; the second is the table
                            // name exactly as stored in the row.
                            tableAndIDs.Add(new TableAndID(Convert.ToInt32(multiResults[k][0]), multiResults[k][1], true));
                        }


                    } else {
                        sql = "";
                        sql += "select {1} from {0} ";
                        sql += "where (syncstatus <> 0 and syncstatus is not null) ";
                        sql += "and {1} > 0 ";
                        sql += "group by {1} ";
                        sql = Sql.Format(sql, i.Table, i.Column);


                        int[] idList = Sql.ExecuteSQLGetInts(sql);
                        foreach (int id in idList) {
                            tableAndIDs.Add(new TableAndID(id, i.ForeignTable, false));
                        }
                    }

                    // Marking rewritten rows -STAGE2 stops chained remaps within one column. For
                    // example, with mappings 5→9 and 9→12, a row changed from 5 to 9 would
                    // otherwise match the 9→12 update and end at 12.
                    foreach (TableAndID j in tableAndIDs) {
                        sql = "select newid from [SynchronizeData] where [TableName] = '{0}' and oldID = {1} ";
                        sql = Sql.Format(sql, j.TableName, j.ID);

                        // When there is no mapping, the reference is left unchanged.
                        int? idToUpdate = Sql.ExecuteGetFirstValue(sql);

                        if (idToUpdate.HasValue) {

                            if (j.Foreign) {
                                // Only rows with SyncStatus above zero are changed. Matched rows
                                // are marked with -STAGE2 until this column is done, then set to STAGE2.
                                sql = "update {0} set {1} = {2}, SyncStatus = {7} where {3} = {4} and {5} = '{6}' and syncStatus > 0 ";
                                sql = Sql.Format(sql, i.Table, i.Column, idToUpdate, i.Column, j.ID, i.ForeignTableLookupColumn, j.TableName, -STAGE2);
                            } else {
                                sql = "update {0} set {1} = {2}, SyncStatus = {5} where {3} = {4} and syncStatus > 0 ";
                                sql = Sql.Format(sql, i.Table, i.Column, idToUpdate, i.Column, j.ID, -STAGE2);
                            }
                            Console.WriteLine(sql);

                            Sql.Execute(sql);

                            // Marks the mapping entry as used so it can be told apart from entries
                            // that matched nothing.
                            sql = "update [SynchronizeData] set processed = {true} where [TableName] = '{0}' and oldID = {1} ";
                            sql = Sql.Format(sql, j.TableName, j.ID);
                            Console.WriteLine(sql);
                            Sql.Execute(sql);
                        }
                    }
                    // After the column is done, marked rows go back to the positive STAGE2, so the
                    // next column's updates, which require syncStatus > 0, include them again.
                    Sql.Execute(Sql.Format("update {0} set SyncStatus = {1} where SyncStatus = {2} ", i.Table, STAGE2, -STAGE2));
                }
            }
        }


        /// <summary>
        /// syncEngine handles only NoIdea, which throws, and NewestWins; any other value reaches
        /// its default branch and throws.
        /// </summary>
        public enum eSyncOption {
            NoIdea,
            NewestWins,
            SourceWins,
            DestinationWins
        }

        private eSyncOption _syncOption;

        private string _sourceA;
        private string _sourceB;

        bool skip = false;



        /// <summary>
        /// SyncStatus values: the source row is set to PROCESSED, the destination copy to
        /// COPIED_NOT_PROCESSED, and STAGE2 marks rows whose foreign IDs have been remapped. The
        /// negative of STAGE2 is a transient marker inside cleanForeignIDs.
        /// </summary>
        private const int PROCESSED = 0;
        private const int COPIED_NOT_PROCESSED = 1;
        private const int STAGE2 = 2;

        
        /// <summary>
        /// Syncs one direction for one type. Types whose direct base type is not TBase are ignored,
        /// and B is loaded only when A has rows. Each A row is matched to a B row by SyncGUID with
        /// a linear search. An unmatched row is copied to B, matched rows with equal version GUIDs
        /// are left alone, and differing pairs are resolved against the shared previous version.
        /// </summary>
        void syncEngine(Type t , string sourceA, string sourceB, eSyncOption syncOption) {
            if (t.BaseType != typeof(TBase)) {return;}

            List<TBase> listA = GenericGetList(t, sourceA);

            if (listA.Count > 0) {
                List<TBase> listB = GenericGetList(t, sourceB);

                foreach (TBase objectA in listA) {

                    TBase objectB = listB.Find((TBase o) => { return o.SyncGUID == objectA.SyncGUID; });

                    if (objectB != null) {
                        //have to do something
                        if (objectA.SyncVersionGUID != objectB.SyncVersionGUID) {
                            Console.WriteLine("  VersionGUIDs are DIFFERENT");
                            // The original is the version both sides recorded when copyObject
                            // last copied the record; without one, both count as changed.
                            string g = objectA.SyncPreviousVersionGUID == objectB.SyncPreviousVersionGUID ? objectA.SyncPreviousVersionGUID ?? "" : "";

                            //either one of them is different to original - which one ?
                            string a = objectA.SyncVersionGUID;
                            string b = objectB.SyncVersionGUID;
                            // For example, with shared previous version v1, A at v2 and B at v1,
                            // only A changed, so A is copied to B.
                            if (a != g && b == g) {
                                Console.WriteLine("   A has changed, B hasn't, so A -> B");
                                copyObject(objectA, sourceA, sourceB);
                            } else if (a == g && b != g) {
                                Console.WriteLine("   B has changed, A hasn't, so B -> A");
                                copyObject(objectB, sourceB, sourceA);
                            } else if (a != g && b != g) {
                                Console.WriteLine("   A *and* B have changed - Dunno what to do...");

                                // Both sides changed since the shared version. Under NewestWins
                                // the later DateModified is copied over, and equal dates throw.
                                switch (syncOption) {
                                    case eSyncOption.NoIdea:
                                        throw new Core.Exceptions.Synchronizer("SYNC ERROR");
                                    case eSyncOption.NewestWins:
                                        if (objectA.DateModified > objectB.DateModified) {
                                            Console.WriteLine("   A is newer, copying to B");
                                            copyObject(objectA, sourceA, sourceB);
                                        } else if (objectB.DateModified > objectA.DateModified) {
                                            Console.WriteLine("   B is newer, copying to A");
                                            copyObject(objectB, sourceB, sourceA);
                                        } else {
                                            throw new Core.Exceptions.Synchronizer("Arrgghhh, there's the same");
                                        }
                                        break;
                                    default:
                                        throw new Core.Exceptions.Synchronizer("Don't know what to do with this SyncOption");
                                }



                            }
                        }
                    } else {
                        //add it
                        copyObject(objectA, sourceA, sourceB);
                    }

                    if (skip) {
                        skip = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the source row first, so it records its current version as
        /// SyncPreviousVersionGUID with status PROCESSED. It then switches to the destination, adds
        /// the same object there, and updates it with status COPIED_NOT_PROCESSED. Any earlier
        /// destination row with the same SyncGUID is deleted only after that update succeeds, so a
        /// failed copy keeps the old row.
        /// </summary>
        private void copyObject(TBase sourceObject, string sourceConnection, string destinationConnection) {

            TContext.Current.DbConfig.CurrentConnectionSpec = sourceConnection;

            sourceObject.UseLockingForThisObject = false;//locking is a bitch - and there's no need to use it in this weird case
            sourceObject.SomethingChanged = true;//bodge to force update
            sourceObject.UseSpecifiedGUIDsEvenOnAdd = true;


            sourceObject.AvoidDoingAdditionalProcessingInUpdateSpecific = true;

            // Both rows record the version they share now, so the next sync can tell which side
            // changed since.
            sourceObject.SyncPreviousVersionGUID = sourceObject.SyncVersionGUID;

            sourceObject.SyncStatus = PROCESSED;
            sourceObject.Update();

            // Captured before Add, which gives the object its destination ID.
            int oldID = sourceObject.ID;
            int oldGrouping = sourceObject.Grouping;


            //add it
            TContext.Current.DbConfig.CurrentConnectionSpec = destinationConnection;

            // Looked up before Add because afterwards the new row would match the same SyncGUID
            // too.
            int? couldThereBeAnExisingOne = Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where SyncGUID = '{1}'", sourceObject._databaseTableName, sourceObject.SyncGUID));

            sourceObject.UseLockingForThisObject = false;
            sourceObject.UseSpecifiedGUIDsEvenOnAdd = true;

            sourceObject.AvoidDoingAdditionalProcessingInUpdateSpecific = true;

            sourceObject.Add();

            // Set after Add so the following Update writes it to the destination row.
            sourceObject.SyncStatus = COPIED_NOT_PROCESSED;


            bool processed = false;

            bool constraintError = false;

            try {
                sourceObject.Update();

                processed = true;
            } catch (GarroraKeyViolation) {

                // On a key violation the update is retried with AddKeyGUIDOnUpdate, and the fact
                // is recorded in the log entry.
                sourceObject.AddKeyGUIDOnUpdate = true;

                constraintError = true;

                try {

                    sourceObject.Update();
                    processed = true;
                } catch (GarroraKeyViolation) {
                    Console.WriteLine("Bugger - This shouldn't happen");
                }
            }

            // The mapping is logged even if neither update succeeded. sourceObject.ID is now the
            // destination ID.
            logThis(oldID, oldGrouping, sourceObject.ID, sourceObject._databaseTableName, constraintError);


            if (processed == true && couldThereBeAnExisingOne.HasValue == true) {
                Sql.Execute(Sql.Format("delete from {0} where id = {1}", sourceObject._databaseTableName, couldThereBeAnExisingOne.Value));
            }
        }


        /// <summary>
        /// Writes to the current connection, which copyObject has left on the destination, so each
        /// side's SynchronizeData lists the rows copied into it. The row is added first and then
        /// updated with the values.
        /// </summary>
        private void logThis(int oldID, int oldGrouping, int newID, string tableName, bool constraintError) {
            TSynchronizeData sdA = new TSynchronizeData(); 
            sdA.Add();
            sdA.OldID = oldID;
            sdA.NewID = newID;

            sdA.OldGrouping = oldGrouping;
            sdA.TableName = tableName;
            sdA.ConstraintError = constraintError;
            sdA.Update();
        }
    }
}
