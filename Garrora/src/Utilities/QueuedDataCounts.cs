/*
 * Reports and cleans up rows flagged Queued = 1 in the job-related tables of a SQL Server database
 * reached through TContext.Current.DbConfig. GetUnarchivedData and GetArchivedData return one
 * QueuedDataCounts per job, and ReadData fills each one from an aggregate query.
 * DeleteAllLeftOverQueuedData and the DeleteArchivedQueued methods hard-delete rows in place
 * through DeleteQueuedData. SelectAllLeftOverQueuedData returns (ID, table name) pairs in the
 * shape that BuildQueuedDataTempTable writes into Tmp_QueuedDataCleanUp, and
 * UpdateDeletedFlagFromTemp reads that table back in batches to soft-delete rows. Soft-deleted
 * rows carry a __KeyGUID starting with 'DQ', which UndoDeleteQueuedDateAndReset looks for to
 * reverse them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Garrora.Utilities
{
    /// <summary>
    /// One row of the per-job report: a job's ID and number, plus how many matching queued child
    /// rows each joined table contributed. The static members do the database work, and instances
    /// only carry report rows.
    /// </summary>
    public class QueuedDataCounts
    {
        /// <summary>
        /// Each backing field receives one aliased column of the report query through ReadData, so
        /// a null column leaves the field at 0.
        /// </summary>
        private int _JobID;
        private int _JobNumber;
        private int _JobItemsCount;
        private int _NotesCount;
        private int _SignaturesCount;
        private int _SignatureInstanceCount;
        private int _ActionListCount;
        private int _EquipmentLinksCount;
        private int _EquipmentCount;
        private int _EquipmentNotesCount;
        private int _EquipmentClassificationsCount;
        private int _ClassificationCount;

        public int JobID
        {
            get { return _JobID; }
            set { _JobID = value; }
        }

        public int JobNumber
        {
            get { return _JobNumber; }
            set { _JobNumber = value; }
        }

        public int JobItemsCount
        {
            get { return _JobItemsCount; }
            set { _JobItemsCount = value; }
        }

        public int NotesCount
        {
            get { return _NotesCount; }
            set { _NotesCount = value; }
        }

        public int SignaturesCount
        {
            get { return _SignaturesCount; }
            set { _SignaturesCount = value; }
        }

        public int SignatureInstanceCount
        {
            get { return _SignatureInstanceCount; }
            set { _SignatureInstanceCount = value; }
        }

        public int ActionListCount
        {
            get { return _ActionListCount; }
            set { _ActionListCount = value; }
        }

        public int EquipmentLinksCount
        {
            get { return _EquipmentLinksCount; }
            set { _EquipmentLinksCount = value; }
        }

        public int EquipmentCount
        {
            get { return _EquipmentCount; }
            set { _EquipmentCount = value; }
        }

        public int EquipmentNotesCount
        {
            get { return _EquipmentNotesCount; }
            set { _EquipmentNotesCount = value; }
        }

        /// <summary>
        /// Filled from the column aliased 'EquipmentUserFields', which counts the
        /// ClassificationLink rows tied to the job's equipment (CL2), not the classification links
        /// on the job itself.
        /// </summary>
        public int EquipmentClassificationsCount
        {
            get { return _EquipmentClassificationsCount; }
            set { _EquipmentClassificationsCount = value; }
        }

        /// <summary>
        /// Filled from 'Classifications', the count of ClassificationLink rows whose ForeignID
        /// equals the job ID; that join applies no ForeignTable filter.
        /// </summary>
        public int ClassificationCount
        {
            get { return _ClassificationCount; }
            set { _ClassificationCount = value; }
        }

        /// <summary>
        /// Returns one entry per non-queued, non-archived job that has at least one queued,
        /// non-archived, non-deleted, non-draft child row in any joined table. An empty list means
        /// no job qualified. Rows are read while the connection is open, and errors from opening or
        /// reading reach the caller.
        /// </summary>
        public static List<QueuedDataCounts> GetUnarchivedData()
        {
            // QJ only ever holds Queued = 1 jobs, so the WHERE keeps a job only when no queued Job
            // shares its SyncGUID. Equipment is reached through the job's EquipmentLink rows,
            // either by the link's EquipmentID directly or by PreviouslyAllocatedID with the same
            // OriginatorDBGUID. Equipment notes and classification links then attach to either
            // equipment ID. The HAVING drops jobs where every count is zero.
            var sql = @"Select J.ID as 'JobID', J.JobNumber, COUNT(JI.ID) As 'JobItems', COUNT(N.ID) As 'Notes',  COUNT(S.ID) As 'Signatures',  COUNT(SI.ID) As 'SignatureInstances', COUNT(AL.ID) As 'ActionLists', COUNT(EL.ID) As 'EquipmentLinks', COUNT(e.id) As 'Equipment', COUNT(N2.ID) As 'EquipmentNotes', COUNT(cl2.ID) As 'EquipmentUserFields',  COUNT(CL.ID) As 'Classifications' From job As J
 LEFT Join (Select * From Job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 LEFT Join(Select* From JobItem Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As JI On JI.JobID = J.ID
 LEFT Join(Select* From Note Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As N On N.ForeignID = J.ID
 LEFT Join(Select* From Signature Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As S On S.ForeignID = J.ID
 LEFT Join(Select* From SignatureInstance Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As SI On SI.ForeignID = J.ID
 LEFT Join(Select* From ActionList Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As AL On AL.ForeignID = J.ID
 LEFT Join(Select* From EquipmentLink Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As EL On EL.ForeignID = J.ID
 LEFT Join(Select* From ClassificationLink Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As CL On CL.ForeignID = J.ID
 LEFT Join(Select* From Equipment Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1) As E On E.ID = EL.EquipmentID Or(E.PreviouslyAllocatedID = EL.EquipmentID And e.OriginatorDBGUID = El.OriginatorDBGUID)
 LEFT Join(Select* From Note Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1 And ForeignTable = '[Equipment]') As N2 On N2.ForeignID = E.ID Or N2.ForeignID = e.PreviouslyAllocatedID
 LEFT Join(Select* From ClassificationLink Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1 And ForeignTable = '[Equipment]') As CL2 On CL2.ForeignID = E.ID Or CL2.ForeignID = E.PreviouslyAllocatedID
 Where j.Queued = 0 and J.Archived = 0 And (qj.Queued Is Null Or Qj.Queued = 0)
 Group By J.ID, j.JobNumber
 Having COUNT(JI.ID) > 0 Or COUNT(N.ID) > 0 Or COUNT(S.ID) > 0 Or COUNT(SI.ID) > 0 Or COUNT(AL.ID) > 0 Or COUNT(EL.ID) > 0 Or COUNT(CL.ID) > 0 or COUNT(e.id) > 0 or COUNT(N2.ID) > 0 or COUNT(cl2.ID) > 0";

            QueuedDataCounts data;
            SqlConnection conn = new SqlConnection(TContext.Current.DbConfig.ConnectionString);
            List<QueuedDataCounts> allQueuedData = new List<QueuedDataCounts>();
            SqlCommand getAllQueuedData = new SqlCommand(sql, conn);
            // CommandTimeout is in seconds, so SqlClient aborts the report query after 400
            // seconds.
            getAllQueuedData.CommandTimeout = 400;
            try
            {
                using (conn)
                {
                    conn.Open();
                    SqlDataReader reader = getAllQueuedData.ExecuteReader();
                    // Each result row becomes a new instance filled by ReadData, so the column
                    // aliases in the SQL must match the names ReadData looks up.
                    while (reader.Read())
                    {
                        data = new QueuedDataCounts();
                        data.ReadData(reader);
                        allQueuedData.Add(data);
                    }
                }
                return allQueuedData;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                getAllQueuedData.Dispose();
                conn.Close();
            }
        }

        /// <summary>
        /// Same report shape as GetUnarchivedData, but the job's child rows must be Archived = 1.
        /// The parent job itself must still be non-queued and non-archived.
        /// </summary>
        public static List<QueuedDataCounts> GetArchivedData()
        {
            var sql = @"Select J.ID as 'JobID', J.JobNumber, COUNT(JI.ID) As 'JobItems', COUNT(N.ID) As 'Notes',  COUNT(S.ID) As 'Signatures',  COUNT(SI.ID) As 'SignatureInstances', COUNT(AL.ID) As 'ActionLists', COUNT(EL.ID) As 'EquipmentLinks', COUNT(e.id) As 'Equipment', COUNT(N2.ID) As 'EquipmentNotes', COUNT(cl2.ID) As 'EquipmentUserFields',  COUNT(CL.ID) As 'Classifications' From job As J
 LEFT Join (Select * From Job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 LEFT Join(Select* From JobItem Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As JI On JI.JobID = J.ID
 LEFT Join(Select* From Note Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As N On N.ForeignID = J.ID
 LEFT Join(Select* From Signature Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As S On S.ForeignID = J.ID
 LEFT Join(Select* From SignatureInstance Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As SI On SI.ForeignID = J.ID
 LEFT Join(Select* From ActionList Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As AL On AL.ForeignID = J.ID
 LEFT Join(Select* From EquipmentLink Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As EL On EL.ForeignID = J.ID
 LEFT Join(Select* From ClassificationLink Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As CL On CL.ForeignID = J.ID
 LEFT Join(Select* From Equipment Where Archived = 1 And Deleted = 0 And __Draft = 0 And Queued = 1) As E On E.ID = EL.EquipmentID Or(E.PreviouslyAllocatedID = EL.EquipmentID And e.OriginatorDBGUID = El.OriginatorDBGUID)
 LEFT Join(Select* From Note Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1 And ForeignTable = '[Equipment]') As N2 On N2.ForeignID = E.ID Or N2.ForeignID = e.PreviouslyAllocatedID
 LEFT Join(Select* From ClassificationLink Where Archived = 0 And Deleted = 0 And __Draft = 0 And Queued = 1 And ForeignTable = '[Equipment]') As CL2 On CL2.ForeignID = E.ID Or CL2.ForeignID = E.PreviouslyAllocatedID
 Where j.Queued = 0 and J.Archived = 0 And (qj.Queued Is Null Or Qj.Queued = 0)
 Group By J.ID, j.JobNumber
 Having COUNT(JI.ID) > 0 Or COUNT(N.ID) > 0 Or COUNT(S.ID) > 0 Or COUNT(SI.ID) > 0 Or COUNT(AL.ID) > 0 Or COUNT(EL.ID) > 0 Or COUNT(CL.ID) > 0 or COUNT(e.id) > 0 or COUNT(N2.ID) > 0 or COUNT(cl2.ID) > 0";

            QueuedDataCounts data;
            SqlConnection conn = new SqlConnection(TContext.Current.DbConfig.ConnectionString);
            List<QueuedDataCounts> allQueuedData = new List<QueuedDataCounts>();
            SqlCommand getAllQueuedData = new SqlCommand(sql, conn);
            getAllQueuedData.CommandTimeout = 400;
            try
            {
                using (conn)
                {
                    conn.Open();
                    SqlDataReader reader = getAllQueuedData.ExecuteReader();
                    while (reader.Read())
                    {
                        data = new QueuedDataCounts();
                        data.ReadData(reader);
                        allQueuedData.Add(data);
                    }
                }
                return allQueuedData;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                getAllQueuedData.Dispose();
                conn.Close();
            }
        }

        private static int DeleteQueuedData(string sql, int jobID = 0)
        {
            SqlConnection conn = new SqlConnection(TContext.Current.DbConfig.ConnectionString);
            SqlCommand DeleteData = new SqlCommand(sql, conn);
            // Binding is tied to the text: a statement naming @JobID gets the value, and with
            // jobID 0 and no placeholder no parameter is added.
            if (sql.Contains("@JobID"))
            {
                SqlParameter jobId = new SqlParameter("@JobID", jobID);
                DeleteData.Parameters.Add(jobId);
            }
            // Delete statements get up to 1200 seconds, three times the 400 allowed for the report
            // queries.
            DeleteData.CommandTimeout = 1200;

            try
            {
                using (conn)
                {
                    conn.Open();
                    return DeleteData.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                DeleteData.Dispose();
                conn.Close();
            }
        }

        /// <summary>
        /// Counts the rows still waiting in Tmp_QueuedDataCleanUp. If the table is missing,
        /// ExecuteReader raises a SqlException, which is rethrown.
        /// </summary>
        public static int GetTempTableCount()
        {
            string tmpTableName = "Tmp_QueuedDataCleanUp";
            var sql = $@"Select count(ID) From {tmpTableName}";
            SqlConnection conn = new SqlConnection(TContext.Current.DbConfig.ConnectionString);
            SqlCommand getData = new SqlCommand(sql, conn);
            getData.CommandTimeout = 400;
            try
            {
                using (conn)
                {
                    conn.Open();
                    SqlDataReader reader = getData.ExecuteReader();
                    // The -1 only survives if the reader returns no row. COUNT without GROUP BY
                    // always returns exactly one row, so an existing table yields 0 or more.
                    int count = -1;
                    while (reader.Read())
                    {
                        count = reader.GetInt32(0);
                    }

                    return count;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                getData.Dispose();
                conn.Close();
            }
        }

        /// <summary>
        /// Reads at most 1000 rows of the temp table as tuples. Select * returns id first and then
        /// ForignTable, matching the int and string type arguments.
        /// </summary>
        private static List<Tuple<int, string>> GetTempTableData()
        {
            string tmpTableName = "Tmp_QueuedDataCleanUp";
            // Top 1000 without an ORDER BY caps each batch, and SQL Server decides which 1000 rows
            // come back.
            var sql = $@"Select Top 1000 * From {tmpTableName}";
            try
            {
                return Garrora.Data.Sql.ExecuteSQLGetTuples<int, string>(TContext.Current, sql);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Soft-deletes one batch of up to 1000 staged rows and removes those rows from the temp
        /// table, so emptying the table takes repeated calls. For example, 2500 staged rows need
        /// three calls (1000, 1000, 500), and GetTempTableCount reports how many remain.
        /// </summary>
        public static void UpdateDeletedFlagFromTemp()
        {
            List<Tuple<int, string>> tableData = GetTempTableData();
            // An empty batch returns before the timeouts are captured or changed, so there is
            // nothing to restore.
            if (tableData.Count <= 0) return;
            string tmpTableName = "Tmp_QueuedDataCleanUp";
            // The current timeouts are saved so the finally block can put them back after the loop
            // changes them.
            var origCommandTimeout = TContext.Current.DbConfig.CommandTimeout;
            var origConnectionTimeout = TContext.Current.DbConfig.ConnectionTimeout;
            try
            {
                
                // Groups the batch by table name, issuing one update and one temp-table delete per
                // distinct name. For example, rows (5, Note), (9, Note) and (3, JobItem) give "ID
                // in (5,9)" against Note and "ID in (3)" against JobItem.
                foreach (var name in tableData.Select(t => t.Item2).Distinct().ToList())
                {
                    List<int> ids = tableData.FindAll(t => t.Item2 == name).Select(i => i.Item1).ToList();
                    // The comma list is never empty here, because each name came from at least one
                    // row of the batch.
                    string idString = string.Join(",", ids.Select(n => n.ToString()).ToArray());
                    // Marks rows deleted instead of removing them. The 'DQ' prefix on a fresh
                    // NEWID value in __KeyGUID is what UndoDeleteQueuedDateAndReset matches with
                    // LIKE 'DQ%' to reverse this step. The table name from the temp table is used
                    // directly as the update target.
                    string sql = $@"Update {name} Set Deleted = 1, __KeyGUID = 'DQ'+Convert(nvarchar(100),NewID()), DateModified = GetDate() where ID in ({idString})";
                    // The timeouts are set to 600 and 600 on each pass. The finally block later
                    // passes the saved command and connection timeouts in that same argument
                    // order.
                    Garrora.Data.Sql.ChangeTimeout(TContext.Current,600, 600);
                    Garrora.Data.Sql.Execute(sql);
                    // Removes only the pairs just updated, matching both ID and table name, so the
                    // same ID staged for another table stays queued for that table's own update.
                    // Quotes in the name are doubled to keep it inside the string literal. If the
                    // update throws, this delete never runs and the rows remain for the next call.
                    Garrora.Data.Sql.Execute($@"Delete {tmpTableName} where ID in ({idString}) and ForignTable = '{(name ?? string.Empty).Replace("'", "''")}'");
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs even when an update throws, restoring the timeouts captured before the
                // loop.
                Garrora.Data.Sql.ChangeTimeout(TContext.Current, origCommandTimeout, origConnectionTimeout);
            }
        }

        /// <summary>
        /// Runs a query that returns IDs and tags each ID with TableName, producing the (ID, table)
        /// pairs the other methods pass around.
        /// </summary>
        private static List<Tuple<int, string>> GetQueuedDataForDelete(string sql, string TableName)
        {
            var origConnectionTimeout = TContext.Current.DbConfig.ConnectionTimeout;
            var origCommandTimeout = TContext.Current.DbConfig.CommandTimeout;

            try
            {
                // Both timeouts are raised to 3600 while the query runs and are restored in
                // finally, whether it succeeds or throws.
                Garrora.Data.Sql.ChangeTimeout(TContext.Current, 3600, 3600);
                return Garrora.Data.Sql.ExecuteSQLGetIntList(sql, false).Select(x => new Tuple<int, string>(x, TableName)).ToList();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Garrora.Data.Sql.ChangeTimeout(TContext.Current, origCommandTimeout, origConnectionTimeout);
            }
        }

        /// <summary>
        /// Reverses soft-deletes by finding rows whose __KeyGUID begins with 'DQ' and clearing
        /// Deleted and __KeyGUID. Every table that the clean-up stages is scanned.
        /// </summary>
        public static bool UndoDeleteQueuedDateAndReset()
        {
            // Collects the matching IDs from all tables before updating any, so an error in a
            // later select leaves every row unchanged.
            var queuedData = new List<Tuple<int, string>>();
            foreach (var tableName in new[] { "ProductAllocation", "JobItem", "Note", "Signature", "SignatureInstance", "EquipmentLink", "Equipment", "ClassificationLink", "ActionListItem", "ActionListItemLink", "ActionList" })
            {
                // Only rows still Deleted = 1 with a 'DQ'-prefixed __KeyGUID match, which is the
                // marker written by UpdateDeletedFlagFromTemp. Rows that were hard-deleted have
                // nothing left to restore.
                var sql = $@"Select Distinct ID From {tableName} Where Deleted = 1 And __KeyGUID like 'DQ%'";
                queuedData.AddRange(GetQueuedDataForDelete(sql, tableName));
            }

            foreach (var item in queuedData)
            {
                // Issues one statement per row, so 300 marked rows mean 300 separate updates. A
                // failure partway leaves the earlier rows restored and the later ones still
                // deleted.
                Garrora.Data.Sql.Execute($"Update {item.Item2} Set Deleted = 0 , __KeyGUID = null where ID = {item.Item1}");
            }
            // Returns true whenever the loop completes; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Hard-deletes queued, archived job items and returns the number removed. A jobID of 0 or
        /// less covers every job, and a positive jobID covers one job. The other
        /// DeleteArchivedQueued methods follow the same pattern, matching ForeignID and
        /// ForeignTable '[Job]'.
        /// </summary>
        public static int DeleteArchivedQueuedJobItems(int jobID = 0)
        {
            var sql = $@"Delete JobItem Where Queued = 1 And Archived = 1";
            // For example, jobID 42 appends "And JobID = @JobID" and DeleteQueuedData then binds
            // 42. A jobID of 0 adds no placeholder, so no parameter is bound.
            if (jobID > 0)
            {
                sql += $" And JobID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedNotes(int jobID = 0)
        {
            // Matches only notes whose ForeignTable is '[Job]', so equipment notes are not touched
            // here.
            var sql = $@"Delete Note Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedSigs(int jobID = 0)
        {
            var sql = $@"Delete Signature Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedSigInstances(int jobID = 0)
        {
            var sql = $@"Delete SignatureInstance Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedEquipmentLink(int jobID = 0)
        {
            var sql = $@"Delete EquipmentLink Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedClassificationLink(int jobID = 0)
        {
            var sql = $@"Delete ClassificationLink Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        public static int DeleteArchivedQueuedActionList(int jobID = 0)
        {
            // Only the ActionList rows themselves are removed; ActionListItem and
            // ActionListItemLink rows are not matched by this statement.
            var sql = $@"Delete ActionList Where Queued = 1 And Archived = 1 And ForeignTable = '[Job]'";
            if (jobID > 0)
            {
                sql += $"  And ForeignID = @JobID";
            }
            return DeleteQueuedData(sql, jobID);
        }

        /// <summary>
        /// Hard-deletes queued rows with thirteen statements in a fixed order, writes a per-label
        /// count to the console and records the total in an audit entry. Each statement's joins see
        /// only the rows left by the earlier statements, so moving a step can change what later
        /// steps match.
        /// </summary>
        public static void DeleteAllLeftOverQueuedData()
        {
            // The labels are dictionary keys, so each must be unique. Add throws ArgumentException
            // on a repeated key, after the earlier deletes have already run.
            Dictionary<string, int> tableDelete = new Dictionary<string, int>();
            // J only holds Queued = 0 jobs, so its test always passes. A row is deleted when no
            // queued Job shares the SyncGUID of its non-queued job. That includes rows with no
            // non-queued job at all, since a null SyncGUID matches nothing.
            var sql = $@"Delete JI From JobItem As JI
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = JI.JobID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where JI.Queued = 1 And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("JobItems",DeleteQueuedData(sql));

            // Runs after the job-item delete, so the JobItem join sees only job items that
            // survived it. A queued allocation with no remaining job item gets null J and QJ and
            // is deleted.
            sql = $@"Delete P From ProductAllocation As P
 LEFT Join JobItem As JI On JI.ProductAllocationID = P.ID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = JI.JobID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where P.Queued = 1 And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Product Allocations", DeleteQueuedData(sql));

            sql = $@"Delete N From Note As N
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = N.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where N.Queued = 1 And N.ForeignTable = '[Job]' And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Job Notes", DeleteQueuedData(sql));

            // Equipment notes reach a job through Equipment and EquipmentLink. This runs before
            // the links and equipment below are deleted, so those joins still find them.
            sql = $@"Delete N From Note As N
 LEFT Join Equipment As E On E.ID = N.ForeignID
 LEFT Join EquipmentLink As EL On E.ID = EL.EquipmentID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = EL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where N.Queued = 1 And N.ForeignTable = '[Equipment]' And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Equipment Notes", DeleteQueuedData(sql));

            sql = $@"Delete S from Signature As S
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = S.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where S.Queued = 1 And S.ForeignTable = '[Job]' And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Signatures", DeleteQueuedData(sql));

            sql = $@"Delete SI from SignatureInstance As SI
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = SI.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where SI.Queued = 1 And SI.ForeignTable = '[Job]' And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Signature Instances", DeleteQueuedData(sql));

            sql = $@"Delete EL from EquipmentLink As EL
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = EL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where EL.Queued = 1 And EL.ForeignTable = '[Job]' And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Equipment Links", DeleteQueuedData(sql));

            // Runs after the EquipmentLink delete, so only surviving links can tie queued
            // equipment to a job.
            sql = $@"Delete E from Equipment As E
 LEFT Join EquipmentLink As EL On EL.EquipmentID = E.ID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = EL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where E.Queued = 1 And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Equipment", DeleteQueuedData(sql));

            // Job-level classification links are matched by ForeignTable 'JobSheet', not the
            // '[Job]' value the other job children use.
            sql = $@"Delete CL from ClassificationLink As CL
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = CL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where CL.Queued = 1 And CL.ForeignTable = 'JobSheet' and (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Job User Fields", DeleteQueuedData(sql));

            // Matches ForeignTable 'Equipment' and runs after the Equipment delete. Links whose
            // equipment was just removed find no E, so J and QJ are null and the queued link is
            // deleted.
            sql = $@"Delete CL from ClassificationLink As CL
 LEFT Join Equipment As E On E.ID = CL.ForeignID
 LEFT Join EquipmentLink As EL On E.ID = EL.EquipmentID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = EL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where CL.Queued = 1 And CL.ForeignTable = 'Equipment' and (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Equipment User Fields", DeleteQueuedData(sql));

            // An item links to its list either through its own ID or through PreviouslyAllocatedID
            // with the same OriginatorDBGUID. Items are deleted before links, and links before
            // lists, so each join still finds the rows it walks through.
            sql = $@"Delete ALI from ActionListItem As ALI
 LEFT Join ActionListItemLink As ALIL On (ALIL.ActionListItemID = ALI.PreviouslyAllocatedID And ALIL.OriginatorDBGUID = ALI.OriginatorDBGUID) Or (ALIL.ActionListItemID =  ALI.ID)
 LEFT Join ActionList As AL On AL.ID = ALIL.ActionListID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = AL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where ALI.Queued = 1 And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Action List Items", DeleteQueuedData(sql));

            sql = $@"Delete ALIL from ActionListItemLink As ALIL
 LEFT Join ActionList As AL On AL.ID = ALIL.ActionListID
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = AL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where ALIL.Queued = 1 And (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Action List Item Links", DeleteQueuedData(sql));

            sql = $@"Delete AL From ActionList As AL
 LEFT Join(Select* From Job Where Queued = 0) As J On J.ID = AL.ForeignID
 LEFT Join(Select* From job Where Queued = 1) As QJ On QJ.SyncGUID = J.SyncGUID
 Where AL.Queued = 1 and (qj.Queued Is Null Or qj.Queued = 0) And (j.Queued Is Null Or j.Queued = 0)";
            tableDelete.Add("Action Lists", DeleteQueuedData(sql));

            Console.WriteLine("Data Deleted");


            // Sums the per-label counts returned by DeleteQueuedData; for example, 120 job items
            // and 30 notes with nothing else gives 150.
            int totalDeleted = 0;

            foreach (KeyValuePair<string, int> Items in tableDelete)
            {
                Console.WriteLine("{0} Total Deleted Items - {1}", Items.Key, Items.Value);
                totalDeleted += Items.Value;
            }

            // The audit entry holds only the total, while the console lines give the breakdown.
            Garrora.Data.TAudit.Write(TConst.AuditType.Merge, string.Format("Queued Data Clean Up - Deleted {0} Items", totalDeleted));


        }

        /// <summary>
        /// Read-only counterpart of DeleteAllLeftOverQueuedData. It gathers the IDs of queued rows
        /// for which no queued Job shares the SyncGUID of the resolved non-queued owner, tags them
        /// with their table name and leaves table data untouched. Success sets the
        /// RunQueuedDataCleanUp setting, while failure sets BuildQueuedDataForCleanUp before
        /// rethrowing.
        /// </summary>
        public static List<Tuple<int, string>> SelectAllLeftOverQueuedData()
        {
            try
            {
                List<Tuple<int, string>> queuedData = new List<Tuple<int, string>>();
                // The owner is resolved two ways: a positive JobID matches Job.ID, and a negative
                // one matches a Job's PreviouslyAllocatedID with the same OriginatorDBGUID. For
                // example, JobID -17 from originator G finds the non-queued job with
                // PreviouslyAllocatedID -17 and OriginatorDBGUID G. QJ.Queued Is Null then holds
                // when no queued job shares that SyncGUID, which is also the case when no owner
                // was found. NoLock reads may see uncommitted rows.
                var sql = $@"Select Distinct JI.ID From JobItem As JI With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = JI.JobID And JI.JobID > 0) Or (PreviouslyAllocatedID = JI.JobID And JI.JobID < 0 And JI.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where JI.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "JobItem"));
                // The RIGHT Join keeps every ProductAllocation, even ones without a job item. Such
                // allocations get null J and QJ and are selected when queued. An allocation
                // matching several job items is selected if any one of those rows qualifies, and
                // DISTINCT collapses the result to one ID.
                sql = $@"Select Distinct PA.ID From JobItem As JI With (NoLock)
 RIGHT Join (Select ID, Queued, SyncGUID, PreviouslyAllocatedID, OriginatorDBGUID From ProductAllocation With (NoLock)) As PA On (PA.ID = JI.ProductAllocationID And JI.ProductAllocationID > 0) Or (PA.PreviouslyAllocatedID = JI.ProductAllocationID And PA.OriginatorDBGUID = JI.OriginatorDBGUID And JI.ProductAllocationID < 0)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = JI.JobID And JI.JobID > 0) Or (PreviouslyAllocatedID = JI.JobID And JI.JobID < 0 And JI.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where PA.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ProductAllocation"));
                sql = $@"Select Distinct N.ID From Note As N With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = N.ForeignID And N.ForeignID > 0) Or (PreviouslyAllocatedID = N.ForeignID And N.ForeignID < 0 And N.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where N.ForeignTable = '[Job]' And N.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "Note"));
                // Equipment notes resolve through the equipment rather than a job. A note is kept
                // when no queued Equipment shares the SyncGUID of the non-queued equipment it
                // points at.
                sql = $@"Select Distinct N.ID From Note As N With (NoLock)
 Outer Apply(Select SyncGUID From Equipment With (NoLock) Where Queued = 0 And ((ID = N.ForeignID And N.ForeignID > 0) Or (PreviouslyAllocatedID = N.ForeignID And N.ForeignID < 0 And N.OriginatorDBGUID = OriginatorDBGUID))) As E
Outer Apply (Select ID, Queued From Equipment With (NoLock) Where Queued = 1 and SyncGUID = E.SyncGUID) As QE
 Where N.ForeignTable = '[Equipment]' And N.Queued = 1 And (QE.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "Note"));
                sql = $@"Select Distinct S.ID from Signature As S With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = S.ForeignID And S.ForeignID > 0) Or (PreviouslyAllocatedID = S.ForeignID And S.ForeignID < 0 And S.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where S.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "Signature"));
                sql = $@"Select Distinct SI.ID from SignatureInstance As SI With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = SI.ForeignID And SI.ForeignID > 0) Or (PreviouslyAllocatedID = SI.ForeignID And SI.ForeignID < 0 And SI.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where SI.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "SignatureInstance"));
                sql = $@"Select Distinct EL.ID from EquipmentLink As EL With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = EL.ForeignID And EL.ForeignID > 0) Or (PreviouslyAllocatedID = EL.ForeignID And EL.ForeignID < 0 And EL.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where EL.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "EquipmentLink"));
                // Queued equipment reaches a job through the EquipmentLink rows of the non-queued
                // equipment with the same SyncGUID.
                sql = $@"Select Distinct E.ID From Equipment As E With (NoLock)
 left Join (Select ID, EquipmentID, ForeignID From EquipmentLink With (NoLock)) As EL On EL.EquipmentID = (Select ID From Equipment Where Queued = 0 And SyncGUID = E.SyncGUID)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = EL.ForeignID And EL.ForeignID > 0) Or (PreviouslyAllocatedID = EL.ForeignID And EL.ForeignID < 0))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where E.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "Equipment"));
                sql = $@"Select Distinct CL.ID From ClassificationLink As CL With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = CL.ForeignID And CL.ForeignID > 0) Or (PreviouslyAllocatedID = CL.ForeignID And CL.ForeignID < 0 And CL.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where CL.Queued = 1 And (QJ.Queued Is Null) and CL.ForeignTable = 'JobSheet'";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ClassificationLink"));
                // The step from a classification link to equipment uses the positive ID only. The
                // EquipmentLink and Job steps accept either the positive ID or the negative
                // PreviouslyAllocatedID with a matching OriginatorDBGUID.
                sql = $@"Select Distinct CL.ID From ClassificationLink As CL With (NoLock)
 LEFT Join (Select ID, PreviouslyAllocatedID, OriginatorDBGUID From equipment With (NoLock)) As E On E.ID = CL.ForeignID 
 LEFT Join (Select ID, EquipmentID, ForeignID, OriginatorDBGUID From EquipmentLink With (NoLock)) As EL On ((EL.EquipmentID = E.ID And EL.EquipmentID > 0) Or (EL.EquipmentID = E.PreviouslyAllocatedID And EL.EquipmentID < 0 And EL.OriginatorDBGUID = E.OriginatorDBGUID))
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And ((ID = EL.ForeignID And EL.ForeignID > 0) Or (PreviouslyAllocatedID = EL.ForeignID And EL.ForeignID < 0 And EL.OriginatorDBGUID = OriginatorDBGUID))) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where CL.Queued = 1 And (QJ.Queued Is Null) And CL.ForeignTable = 'Equipment'";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ClassificationLink"));
                // Action list items go through ActionListItemLink and ActionList to a job. Only
                // the final step is limited to a positive ForeignID.
                sql = $@"Select DISTINCT ALI.ID From ActionListItem As ALI With (NoLock)
 Outer apply (Select ID, ActionListItemID, ActionListID, PreviouslyAllocatedID, OriginatorDBGUID From ActionListItemLink With (NoLock) Where ((ActionListItemID = ALI.ID And ActionListItemID > 0) Or (ActionListItemID = ALI.PreviouslyAllocatedID And ActionListItemID < 0 And ALI.OriginatorDBGUID = OriginatorDBGUID))) As ALIL
 Outer Apply (Select ID, ForeignID, PreviouslyAllocatedID, OriginatorDBGUID From ActionList With (NoLock) Where ((ID = ALIL.ActionListID And ALIL.ActionListID > 0) Or (PreviouslyAllocatedID = ALIL.ActionListID And ALIL.ActionListID < 0 And ALIL.OriginatorDBGUID = OriginatorDBGUID))) As AL
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And (ID = AL.ForeignID And AL.ForeignID > 0)) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where ALI.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ActionListItem"));
                sql = $@"Select DISTINCT ALIL.ID From ActionListItemLink As ALIL With (NoLock)
 Outer Apply (Select ID, ForeignID, PreviouslyAllocatedID, OriginatorDBGUID From ActionList With (NoLock) Where ((ID = ALIL.ActionListID And ALIL.ActionListID > 0) Or (PreviouslyAllocatedID = ALIL.ActionListID And ALIL.ActionListID < 0 And ALIL.OriginatorDBGUID = OriginatorDBGUID))) As AL
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And (ID = AL.ForeignID And AL.ForeignID > 0)) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where ALIL.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ActionListItemLink"));
                sql = $@"Select DISTINCT AL.ID From ActionList As AL With (NoLock)
 Outer Apply(Select SyncGUID From Job With (NoLock) Where Queued = 0 And (ID = AL.ForeignID And AL.ForeignID > 0)) As J
 Outer Apply (Select ID, Queued From Job With (NoLock) Where Queued = 1 and SyncGUID = J.SyncGUID) As QJ
 Where AL.Queued = 1 And (QJ.Queued Is Null)";
                queuedData.AddRange(GetQueuedDataForDelete(sql, "ActionList"));
                // Set only after every query has succeeded.
                Settings.Skynet.RunQueuedDataCleanUp = true;
                return queuedData;

            }
            catch (System.Exception e)
            {
                // Set on failure, and the exception is then rethrown so callers still see it.
                Settings.Skynet.BuildQueuedDataForCleanUp = true;
                throw e;
            }
        }

        /// <summary>
        /// Stages the pairs in a new Tmp_QueuedDataCleanUp table and returns its name. If the table
        /// already exists, it throws before touching anything, so an earlier run's rows are never
        /// mixed with a new list. An empty list still creates an empty table.
        /// </summary>
        public static string BuildQueuedDataTempTable(List<Tuple<int, string>> tuple)
        {
            var tmpTableName = "Tmp_QueuedDataCleanUp";
            // create table in table does not exsist
            if (Garrora.Data.Sql.TableExists(tmpTableName))
            {
                throw new Exception("Table Already exsists (clean up will delete autoatically)");
            }

            // The column is spelled ForignTable, matching the spelling UpdateDeletedFlagFromTemp
            // uses in its delete. The id column comes first, so Select * returns the id and then
            // the table name.
            Garrora.Data.Sql.Execute($"create table {tmpTableName} (id int, ForignTable nvarchar(max))");

            foreach (Tuple<int, string> t in tuple)
            {
                // Issues one insert per pair, so 5000 pairs mean 5000 statements. A null table
                // name is stored as an empty string, and quotes are doubled to stay inside the
                // literal. If an insert fails, the table keeps the rows inserted so far, and the
                // next call throws at the existence check.
                Garrora.Data.Sql.Execute($"insert into {tmpTableName} values ({t.Item1}, '{(t.Item2 ?? string.Empty).Replace("'", "''")}')");
            }

            return tmpTableName;
        }

        /// <summary>
        /// Copies one report row into the fields by column alias. The as int? cast turns DBNull, or
        /// any value not boxed as an int, into null, and GetValueOrDefault then gives 0 instead of
        /// throwing. A missing alias still throws from the reader's indexer.
        /// </summary>
        public void ReadData(SqlDataReader reader)
        {
            _JobID = (reader["JobID"] as int?).GetValueOrDefault();
            _JobNumber = (reader["JobNumber"] as int?).GetValueOrDefault();
            _JobItemsCount = (reader["JobItems"] as int?).GetValueOrDefault();
            _NotesCount = (reader["Notes"] as int?).GetValueOrDefault();
            _SignaturesCount = (reader["Signatures"] as int?).GetValueOrDefault();
            _SignatureInstanceCount = (reader["SignatureInstances"] as int?).GetValueOrDefault();
            _ActionListCount = (reader["ActionLists"] as int?).GetValueOrDefault();
            _EquipmentLinksCount = (reader["EquipmentLinks"] as int?).GetValueOrDefault();
            _EquipmentCount = (reader["Equipment"] as int?).GetValueOrDefault();
            _EquipmentNotesCount = (reader["EquipmentNotes"] as int?).GetValueOrDefault();
            _EquipmentClassificationsCount = (reader["EquipmentUserFields"] as int?).GetValueOrDefault();
            _ClassificationCount = (reader["Classifications"] as int?).GetValueOrDefault();
        }
    }
}
