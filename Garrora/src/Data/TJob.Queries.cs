/*
 * Reads jobs from the Job table by building SQL text, expanding placeholder tokens such as {0},
 * {true}, {false} and {!dad} through Sql.Format, and passing the text to GetListSQL, which turns
 * each row into a TJob. Most date-range queries share one overlap test: a job matches when its
 * start falls in the window, its end falls in it, or it starts before and ends after it.
 * GetListSQL can first read per-job engineer planning counts from a second query, then reads the
 * main query, drops repeated job IDs and optionally fills preloaded company and column values.
 * Jobs flagged with an invalid cost are repaired only after the reader is closed. The rest of the
 * file attaches signatures, optionally notifying the signer's contact, and forwards item additions
 * to the TJobItem overloads.
 */
using Garrora.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Data.Common;
using System.Data.SqlClient;
using Garrora.SLA;
using Garrora.MSGraph;
using Settings = Garrora.Settings;
using System.Security;

namespace Garrora.Data {
    // A Job is a task for an engineer to make site to carry out work.
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, Interfaces.IHasCompulsoryActionLists, IHasActionLists, IBase, Interfaces.IHasItemsWithStockAllocation, Interfaces.IHasRates, Interfaces.IHasCostRates, Interfaces.IHasItems, Interfaces.IHasMaterialItems, Interfaces.IHasTimeItems, Interfaces.IHasMiscItems, Interfaces.IHasCurrency, Interfaces.IHasEngineerPlanning, Interfaces.IHasSignatures, Interfaces.IHasProjects, Interfaces.IHasCompany, Interfaces.IHasInvoices, Interfaces.IPrintable, Interfaces.IHasEquipmentLinks, Interfaces.IHasEquipment, Interfaces.IHasSLA, Interfaces.IHasLocationAddress, Interfaces.IHasUserLocationAddress, Interfaces.IObjectLinkDescription, Interfaces.IHasHistory, Interfaces.IHasSalesOrders, Interfaces.IHasPurchaseOrders,
        Interfaces.IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, Garrora.Interfaces.IHasCalloutCharge, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.IHasOutlookEntries, Garrora.Interfaces.IHasDefaultDate, Garrora.Interfaces.IHasServiceIncidents, Garrora.Interfaces.IHasJobSheets, Garrora.Interfaces.IHasGroupedItems, Garrora.Interfaces.ISiteHistoryItem, Garrora.Interfaces.ISignatureUseItem, Garrora.Interfaces.IHasPurchaseInvoices, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IGenericReferenceNumber, Garrora.Interfaces.ILinkedContractVisit,
        Garrora.Interfaces.IHasRefrigerantSystems, Garrora.Interfaces.IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance, Interfaces.IQueuedJobList, IChksum, Interfaces.IHasItemNumber, IIsSyncable, IHasEquipmentActionLists,
        IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates,
        IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject {

        // Holds what GetListSQL needs to repair one job whose cost flag was set when its row was
        // read: the ID, the version number read with the row and the recalculated total cost.
        private class InvalidatedCostDetails {
            public InvalidatedCostDetails(int j, int v, decimal r) {
                jobID = j;
                VersionNumber = v;
                newTotalCost = r;
            }
            /// <summary>
            /// Key of the job to repair; it matches the dictionary key that GetListSQL stores the
            /// entry under.
            /// </summary>
            public int jobID { get; set; }
            /// <summary>
            /// Version read with the row, passed unchanged to FixInvalidatedCost.
            /// </summary>
            public int VersionNumber { get; set; }
            /// <summary>
            /// Taken from TotalCostCalculated while the row was loaded, not from a stored column.
            /// </summary>
            public decimal newTotalCost { get; set; }
        }

        #region Queries 

        public static int? GetJobIDForJobNumber(int jobNumber, bool includeDeleted = false) {
            //Get us an id for the job number
            string sql = "select id from Job where jobNumber = {0}";
            // The {!dad} token is appended only when deleted rows are excluded, so includeDeleted
            // true searches without it.
            if (!includeDeleted) { sql += " {!dad}"; }
            sql = Sql.Format(sql, jobNumber);
            // The result is the first value of the first row as returned by ExecuteGetFirstValue,
            // hence the nullable return type.
            return Sql.ExecuteGetFirstValue(sql);
        }

        public static List<TJob> SyncGetList() {
            // No filter token and no template test, so every row in the table is returned,
            // templates included.
            return GetListSQL(Sql.Format(@"select * from {0} ", DatabaseTableName));
        }

        public static List<TJob> GetArchivedAndDeleted() {
            // Selects rows where either flag is true, the reverse of the {!dad} filter that the
            // other queries append.
            return GetListSQL(Sql.Format(@"select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
        }

        public static List<TJob> GetList() {
            // Same as GetList(null, null, Active): every non-template job, filtered by {!dad}.
            return GetList(null, null, eReadOptions.Active);
        }

        public static List<TJob> GetList(eReadOptions readOptions) {
            // With both IDs null the company and address overload adds no ID filter, so only
            // readOptions decides whether {!dad} is applied.
            return GetList(null, null, readOptions);
        }


        public static List<TJob> GetListInvalidCost() {
            // Templates are not excluded here, unlike most date queries, so a template with the
            // flag set is returned too.
            return GetListSQL(Sql.Format("select * from {0} where [Job].[Cost_INVALIDATED] = {true} {!dad}", DatabaseTableName));
        }

        public static List<TJob> GetActiveJobs() {
            // Active means Complete is false; templates are not excluded.
            return GetListSQL(Sql.Format("select * from {0} where [Job].[Complete] = {false} {!dad}", DatabaseTableName));
        }

        public static List<TJob> GetList(int companyID) {
            // Widens the int to int? and leaves the address unfiltered.
            return GetList(companyID, null);
        }

        public static List<TJob> GetList(int? companyID, int? addressID) {
            // Defaults to Active reads, so the {!dad} filter applies.
            return GetList(companyID, addressID, eReadOptions.Active);
        }

        public static List<TJob> GetUnallocated(DateTime startDate, DateTime endDate) {
            // The token is expanded on its own first so it can be embedded in the subquery on
            // EngineerPlanning as well as on the outer query.
            string dad = Sql.Format("{!dad}");
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string SQL = @"SELECT [Job].* FROM [Job]";
            SQL += " WHERE (";
            // Overlap test, first clause: the job starts inside the window. For a window of day 1
            // to day 10, a job from day 5 to day 20 matches here.
            SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            // Second clause: the job ends inside the window, so a job from day -5 to day 3 matches
            // here.
            SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            // Third clause: the job spans the whole window, so a job from day -5 to day 20 matches
            // here while both ends lie outside it.
            SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
            SQL += ") And (IsTemplate = {false} or IsTemplate is Null) ";
            // Unallocated means no EngineerPlanning row, within that table's {!dad} filter, points
            // at this job ID with ForeignTable '[Job]'.
            SQL += " AND [ID] NOT IN (SELECT [ForeignID] from [EngineerPlanning] where [ForeignTable] = '[Job]' " + dad + ") ";
            SQL += " {!dad} ";
            // The text is passed through Sql.Format twice before running.
            SQL = Sql.Format(Sql.Format(SQL));
            return GetListSQL(SQL);
        }

        public static List<TJob> GetListOfTemplates() {
            // Same selection as GetTemplates, with the table name supplied through {0}.
            string SQL = "select * from {0} where [IsTemplate]={true} {!dad}";
            SQL = Sql.Format(SQL, DatabaseTableName);
            return GetListSQL(SQL);
        }

        // get a list of jobs
        public static List<TJob> GetList(DateTime startDate, DateTime endDate) {
            // Defaults to Active reads, so {!dad} is applied.
            return GetList(startDate, endDate, eReadOptions.Active);
        }

        public string PreloadedCompanyName => _PreloadedCompanyName;

        // get a list of jobs
        public static List<TJob> GetList(int companyID, DateTime startDate, DateTime endDate, eReadOptions readOptions = eReadOptions.Active) {
            // Both bounds are formatted with time, so the window compares full date-time values.
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string SQL = @"SELECT * FROM [Job]";
            SQL += " WHERE (";
            SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
            SQL += ") And (IsTemplate = {false} or IsTemplate is Null) ";
            // The company filter is added after the overlap group's closing bracket, so it applies
            // to all three clauses.
            SQL += " and [CompanyID] = {0}";
            // Other read options skip {!dad}, so rows it would exclude are returned as well.
            if (readOptions == eReadOptions.Active) {
                SQL += " {!dad} ";
            }
            SQL = Sql.Format(SQL, companyID);
            return GetListSQL(SQL);
        }

        public static List<TJob> GetListInclingDeleted(DateTime startDate, DateTime endDate) {
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string SQL = @"SELECT * FROM [Job]";
            SQL += " WHERE (";
            SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
            // Uses the {!queued} and {!draft} tokens instead of {!dad}, so rows that only {!dad}
            // would drop are kept.
            SQL += ") And (IsTemplate = {false} or IsTemplate is Null) {!queued} {!draft} ";
            SQL = Sql.Format(SQL);
            return GetListSQL(SQL);
        }

        // Extra column values keyed by column name, filled by GetListSQL only when company names
        // are preloaded.
        public Dictionary<string, string> PreLoadedDataValues { get => _PreLoadedDataValues; set => _PreLoadedDataValues = value; }
        public static List<TJob> GetList(DateTime startDate, DateTime endDate, List<string> PreLoadFields, bool complete) {
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            // Expanded once for the Job table and appended to the main query in both database
            // branches.
            string SQLNonDeletedAndArchived = Sql.Format(" {!dad}", true, DatabaseTableName);
            string SQL;
            string SQLNonDeletedAndArchivedEP;
            string SQLNakedStatingCountSQL;
            // SQL Server gets its own query text; every other database type takes the else branch.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer) {
                // Company columns are aliased with a _PRELOAD_ prefix so GetListSQL can read them
                // by those names next to the Job columns.
                SQL = "SELECT Job.*, Company.CompanyName as _PRELOAD_COMPANYNAME, Company.Salutation as _PRELOAD_SALUTATION, Company.FirstName as _PRELOAD_FIRSTNAME, Company.SurName as _PRELOAD_LASTNAME, Company.RecordType as _PRELOAD_RECORDTYPE FROM (([Job]";
                SQL += " LEFT JOIN Company on Company.ID = Job.CompanyID) ";
                SQL += " LEFT JOIN Address on Address.ID = Job.LocationAddressID) ";
                SQL += " WHERE (";
                SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
                SQL += ") And (IsTemplate = {false} or IsTemplate is Null) ";
                // With complete false, only jobs whose Complete flag is false are kept.
                if (!complete) {
                    SQL += " AND Complete={false}";
                }
                SQL += SQLNonDeletedAndArchived;
                // Rows come back ordered by start date, and GetListSQL keeps that order when it
                // drops repeated IDs.
                SQL += " ORDER BY [Job].[StartDate] ASC";
                SQLNonDeletedAndArchivedEP = Sql.Format(" {!dad}", true, TEngineerPlanning.DatabaseTableName);
                // The count query groups planning rows per job ID. Its WHERE also tests
                // engineerplanning.ForeignTable, so a job with no planning row has NULL there,
                // fails the test and yields no count row.
                SQLNakedStatingCountSQL = "select Job.ID, Job.StartDate, Job.EndDate, COUNT(engineerplanning.ID) as PlanningCount  from (job left join engineerplanning on engineerplanning.foreignID=Job.ID ) ";
                SQLNakedStatingCountSQL += " WHERE ( engineerplanning.ForeignTable = '[Job]' and (";
                SQLNakedStatingCountSQL += "(([Job].[StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([Job].[StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQLNakedStatingCountSQL += " OR ";
                SQLNakedStatingCountSQL += "(([Job].[EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([Job].[EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQLNakedStatingCountSQL += " OR ";
                SQLNakedStatingCountSQL += "(([Job].[StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([Job].[EndDate] > " + SQLLegacyEndDateWithTime + ")))) ";
                // Only the EngineerPlanning table's filter token is applied to the count query,
                // not the Job one.
                SQLNakedStatingCountSQL += SQLNonDeletedAndArchivedEP;

                SQLNakedStatingCountSQL += " group by Job.ID , Job.StartDate, Job.EndDate";

                SQL = Sql.Format(SQL);
                // Both flags are true: GetListSQL preloads the company name and reads planning
                // counts from the second query.
                return GetListSQL(SQL, true, true, SQLNakedStatingCountSQL, PreLoadFields);
            }
            else {
                // Unlike the SQL Server text, this also selects Address.*, so the reader holds
                // address columns that PreLoadFields can name.
                SQL = "SELECT Job.*,Address.*, Company.CompanyName as _PRELOAD_COMPANYNAME, Company.Salutation as _PRELOAD_SALUTATION, Company.FirstName as _PRELOAD_FIRSTNAME, Company.SurName as _PRELOAD_LASTNAME, Company.RecordType as _PRELOAD_RECORDTYPE FROM (([Job]";
                SQL += " LEFT JOIN Company on Company.ID = Job.CompanyID) ";
                SQL += " LEFT JOIN Address on Address.ID = Job.LocationAddressID) ";
                SQL += " WHERE (";
                SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
                SQL += ") And (IsTemplate = {false} or IsTemplate is Null) ";
                if (!complete) {
                    SQL += " AND Complete={false}";
                }
                SQL += SQLNonDeletedAndArchived;
                SQL += " ORDER BY [Job].[StartDate] ASC";
                string SQLNonDeletedAndArchivedEP2 = Sql.Format(" {!dad}", true, TEngineerPlanning.DatabaseTableName);
                string SQLNonDeletedAndArchivedEPNaked = "select Job.ID, Job.StartDate, Job.EndDate, COUNT(engineerplanning.ID) as PlanningCount  from (job left join engineerplanning on engineerplanning.foreignID=Job.ID ) ";
                SQLNonDeletedAndArchivedEPNaked += " WHERE (  ";
                SQLNonDeletedAndArchivedEPNaked += "(([Job].[StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([Job].[StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQLNonDeletedAndArchivedEPNaked += " OR ";
                SQLNonDeletedAndArchivedEPNaked += "(([Job].[EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([Job].[EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQLNonDeletedAndArchivedEPNaked += " OR ";
                SQLNonDeletedAndArchivedEPNaked += "(([Job].[StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([Job].[EndDate] > " + SQLLegacyEndDateWithTime + "))) ";
                // The ForeignTable test sits after the date group here, but it is ANDed with it as
                // in the SQL Server text, so the rows kept are the same.
                SQLNonDeletedAndArchivedEPNaked += " and engineerplanning.ForeignTable = '[Job]' ";
                SQLNonDeletedAndArchivedEPNaked += SQLNonDeletedAndArchivedEP2;

                SQLNonDeletedAndArchivedEPNaked += " group by Job.ID , Job.StartDate, Job.EndDate";

                SQL = Sql.Format(SQL);
                // The count query's rows are matched to jobs by ID inside GetListSQL.
                return GetListSQL(SQL, true, true, SQLNonDeletedAndArchivedEPNaked, PreLoadFields);
            }
        }

        public static List<TJob> GetList(DateTime startDate, DateTime endDate, eReadOptions readOptions) {
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string SQL = @"SELECT * FROM [Job]";
            SQL += " WHERE (";
            SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")) ";
            SQL += ") And (IsTemplate = {false} or IsTemplate is Null) ";
            // Only Active reads add {!dad}; other options also return rows it would exclude.
            if (readOptions == eReadOptions.Active) {
                SQL += " {!dad} ";
            }
            SQL = Sql.Format(SQL);
            return GetListSQL(SQL);
        }

        // Get the jobs that have been generated from documents only		
        public static List<TJob> GetJobsCreatedFromDocuments() {
            // The > 0 test excludes both zero and NULL document IDs.
            string SQL = "select * from Job where CreatedFromDocumentID > 0 {!dad}";
            SQL = Sql.Format(SQL);
            return GetListSQL(SQL);
        }

        // get a list of jobs
        public static List<TJob> GetTemplates() {
            // Selects only templates, which the date-range queries exclude.
            string SQL = "select * from Job where IsTemplate = {true} {!dad}";
            SQL = Sql.Format(SQL);
            return GetListSQL(SQL);
        }

        // get a list of jobs (company only - for context change).		
        public static List<TJob> GetList(int? companyID, int? addressID, eReadOptions readOptions) {
            // The company and address filters are appended after the always-true 1=1, so each can
            // be added with a leading "and" whatever the other does.
            string SQL = "";
            if (companyID != null || addressID != null) {
                SQL = "select * from job where 1=1 ";

                // The IDs are written into the text directly rather than through a {n}
                // placeholder.
                if (companyID != null) {
                    SQL += "and CompanyID = " + companyID.ToString() + " ";
                }

                if (addressID != null) {
                    SQL += "and LocationAddressID = " + addressID.ToString() + " ";
                }
                SQL += " And  (IsTemplate = {false} or IsTemplate is Null) ";
                if (readOptions == eReadOptions.Active) {
                    SQL += " {!dad} ";
                }
                // Both branches format with the Job table name so the {!dad} token expands for
                // that table.
                SQL = Sql.Format(SQL, true, "[Job]");
            }
            else {
                // With neither ID given, every non-template job is read, optionally filtered by
                // {!dad}.
                SQL = "select * FROM Job WHERE 1=1 And  (IsTemplate = {false} or IsTemplate is Null) ";
                if (readOptions == eReadOptions.Active) {
                    SQL += "{!dad} ";
                }
                SQL = Sql.Format(SQL, true, "[Job]");
            }
            return GetListSQL(SQL);
        }

        /// <summary>
        /// Gets all job(s) that have been created from the document specified by documentID
        /// </summary>
        /// <param name="documentID">ID of document</param>
        /// <returns>Job list</returns>
        public static List<TJob> GetListForDocument(int documentID) {
            // Returns only rows whose CreatedFromDocumentID equals documentID, filtered by {!dad}.
            string SQL = "select * from {0} where CreatedFromDocumentID = {1} {!dad}";
            SQL = Sql.Format(SQL, DatabaseTableName, documentID);
            return GetListSQL(SQL);
        }


        // get a list of jobs for a site
        public static List<TJob> GetList(int? addressID, DateTime? start, DateTime? end) {
            string SQL = "";
            // start and end must both have values: Value is read before addressID is checked, and
            // a null nullable throws InvalidOperationException here.
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
            List<TJob> results = new List<TJob>();
            // With no addressID no query runs and an empty list is returned.
            if (addressID != null) {
                SQL = "select * from {0} where LocationAddressID = {1}";
                SQL += " AND (";
                SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
                SQL += " OR ";
                // The extra closing bracket ends the group opened after LocationAddressID, so the
                // address test applies to all three overlap clauses.
                SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")))";
                SQL += " and (IsTemplate = {false} or IsTemplate is Null)";
                SQL += " {!dad}";
                SQL = Sql.Format(SQL, DatabaseTableName, addressID.Value);
                results = GetListSQL(SQL);
            }

            return results;
        }

        public static List<TJob> GetListByProduct(int productID) {
            string SQL = "";
            // The {!dad} token is expanded separately for each of the three joined tables and
            // appended after the formatted query.
            var jobNotDeleted = Sql.Format("{!dad}", true, DatabaseTableName);
            var itemNotDeleted = Sql.Format("{!dad}", true, TJobItem.DatabaseTableName);
            var allocationNotDeleted = Sql.Format("{!dad}", true, TProductAllocation.DatabaseTableName);

            // A job with several items allocated to the same product yields several joined rows;
            // GetListSQL keeps only the first row for each job ID.
            SQL = "select Job.* FROM (Job INNER JOIN JobItem ON Job.ID = JobItem.JobID) INNER JOIN ProductAllocation";
            SQL += " ON (ProductAllocation.ID = JobItem.ProductAllocationID) WHERE ProductAllocation.ProductID = {0} ";
            SQL = Sql.Format(SQL, true, DatabaseTableName, productID) + " " + jobNotDeleted + " " + itemNotDeleted + " " + allocationNotDeleted;
            return GetListSQL(SQL);
        }


        // Get list of job containch changed LocationAddressID instead of the original
        // This applies only to locations merged or deleted, it is used by data trimmer and merge
        // location to allow changes to the job across all circumstances 
        public static List<TJob> GetListWithNewLocationAddressIDs() {
            string SQL = "";
            // Any non-NULL NewLocationAddressID satisfies the first condition, so zero is included
            // as well.
            SQL = "SELECT * from [Job] WHERE NewLocationAddressID IS NOT NULL OR NewLocationAddressID > 0 {!dad}";
            return GetListSQL(Sql.Format(SQL));
        }

        // get a list of jobs by equipment code
        public static List<TJob> GetListByEquipment(int equipmentID) {
            string SQL = "";
            // Comma join: the WHERE clause links each job to its EquipmentLink rows with
            // ForeignTable '[Job]'.
            SQL += "select job.* from job, equipmentlink ";
            SQL += "where job.id = equipmentlink.foreignId AND equipmentlink.foreignTable='[Job]' ";
            SQL += "and equipmentlink.EquipmentID = {0} and  (job.IsTemplate = {false} or job.IsTemplate is Null) ";
            SQL += "{!dad} ";
            // The link table's token is appended after the formatted job query, so both tables are
            // filtered.
            string SQLNonDeletedAndArchivedEL = Sql.Format("{!dad}", true, TEquipmentLink.DatabaseTableName);
            // A job linked to the same equipment more than once comes back once, because
            // GetListSQL drops repeated IDs.
            return GetListSQL(Sql.Format(SQL, true, "[Job]", equipmentID) + SQLNonDeletedAndArchivedEL);
        }

        public static List<TJob> GetListByEngineerJobDate(int contactID, DateTime fromDate, DateTime toDate) {
            // These bounds use FormatDate, without the time part used by the other date-range
            // queries.
            string SQLStartDate = TContext.Current.DbConfig.CurrDb.FormatDate(fromDate);
            string SQLEndDate = TContext.Current.DbConfig.CurrDb.FormatDate(toDate);

            string SQL = "";
            // One row per matching planning entry; a job planned several times for the contact is
            // returned once after GetListSQL drops repeated IDs.
            SQL += "select job.* from job, engineerplanning ";
            SQL += "where job.id = engineerplanning.foreignId AND engineerplanning.foreignTable='[Job]' ";
            SQL += "and engineerplanning.ContactID = {0} ";
            SQL += " AND (";
            SQL += "(([Job].[StartDate] >= " + SQLStartDate + ") AND ([Job].[StartDate] <= " + SQLEndDate + ")) ";
            SQL += " OR ";
            SQL += "(([Job].[EndDate] >= " + SQLStartDate + ") AND ([Job].[EndDate] <= " + SQLEndDate + ")) ";
            SQL += " OR ";
            SQL += "(([Job].[StartDate] < " + SQLStartDate + ") AND ([Job].[EndDate] > " + SQLEndDate + ")))";

            string SQLNonDeletedAndArchived = Sql.Format("{!dad}", true, DatabaseTableName);
            string SQLNonDeletedAndArchivedEP = Sql.Format("{!dad}", true, TEngineerPlanning.DatabaseTableName);

            SQL = Sql.Format(SQL, contactID);
            // The formatted query is followed by the Job filter and then the EngineerPlanning
            // filter, each expanded for its own table.
            SQL = SQL + " " + SQLNonDeletedAndArchived + " " + SQLNonDeletedAndArchivedEP;

            return GetListSQL(SQL);
        }

        // Get list of jobs related to a specified location
        public static List<TJob> GetListByLocationID(int locationID) {
            // Returns jobs at that address, templates included, filtered by {!dad}.
            return GetListSQL(Sql.Format("SELECT * FROM Job WHERE LocationAddressID = {0} {!dad}", locationID));
        }

        public static List<TJob> GetListByLocation(int addressGrouping) {
            // Matches jobs whose location address has the given Grouping value; the join leaves
            // out jobs whose LocationAddressID has no Address row.
            return GetListSQL(Sql.Format(
            ""
            + "select [job].* from [Job] INNER JOIN [Address] ON [Address].ID = Job.LocationAddressID "
            + "WHERE ([Job].[IsTemplate] IS NULL OR [Job].[IsTemplate]=0) AND [Address].[Grouping] = " + addressGrouping.ToString() + " "
            + "{!dad} "
            , true, DatabaseTableName));
        }

        public static List<TJob> GetListByLocation(int addressGrouping, DateTime startDate, DateTime endDate) {
            string SQLLegacyStartDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string SQLLegacyEndDateWithTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string SQL = "";

            SQL += "select [job].* from [Job] INNER JOIN [Address] ON [Address].ID = Job.LocationAddressID ";
            SQL += "WHERE ([Job].[IsTemplate] IS NULL OR [Job].[IsTemplate]=0) AND [Address].[Grouping] = " + addressGrouping.ToString() + " ";
            SQL += " AND (";
            SQL += "(([StartDate] >= " + SQLLegacyStartDateWithTime + ") AND ([StartDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            SQL += "(([EndDate] >= " + SQLLegacyStartDateWithTime + ") AND ([EndDate] <= " + SQLLegacyEndDateWithTime + ")) ";
            SQL += " OR ";
            // The extra bracket closes the overlap group, so the grouping and template tests apply
            // to all three clauses.
            SQL += "(([StartDate] < " + SQLLegacyStartDateWithTime + ") AND ([EndDate] > " + SQLLegacyEndDateWithTime + ")))";
            SQL += "{!dad} ";
            SQL = Sql.Format(SQL, true, DatabaseTableName);

            return GetListSQL(SQL);

        }

        public List<TSignatureInstance> GetSignatures() {
            // Reads signature instances whose owner is this job's table and ID.
            return TSignatureInstance.GetList(_databaseTableName, _ID);
        }

        public List<TSignatureInstance> Signatures {
            get {
                // Each read of Signatures queries the database again; nothing is cached.
                return GetSignatures();
            }
        }
        #endregion

        // Staff Assignment		
        public void AssignStaff(int staffID) {
            // The nullable times with allDay true mark a whole-day assignment; the timed overload
            // passes allDay false.
            AssignStaff(staffID, null, null, true);
        }

        public void AssignStaff(int staffID, DateTime startDateTime, DateTime endDateTime) {
            AssignStaff(staffID, startDateTime, endDateTime, false);
        }

        private void AssignStaff(int staffID, DateTime? startDateTime, DateTime? endDateTime, bool allDay) {
            TEngineerPlanning EP = new TEngineerPlanning();
            // Every overload ends here, so calling any of them throws NotImplementedYet.
            throw new Core.Exceptions.NotImplementedYet("Need to change this to use ContactLinkID");
        }

        public void AddSignature(TSignature SignatureToAdd) {
            TSignatureInstance instance = new TSignatureInstance();
            // Add is called before the fields are set and Update after, so the instance is written
            // with the signature, owner and this job's ID and table.
            instance.Add();
            instance.SignatureID = SignatureToAdd.ID;
            // The owner is taken from the signature's ForeignID, which is also the contact loaded
            // below for the notice.
            instance.OwnerID = SignatureToAdd.ForeignID;
            instance.ForeignID = this.ID;
            instance.ForeignTable = DatabaseTableName;
            instance.InstanceDate = DateTime.Now;
            instance.Update();

            try {
                TContact contact = new TContact(SignatureToAdd.ForeignID, eReadOptions.Active);

                // A notice goes out only when the contact exists, is not the user applying the
                // signature, and has asked for notices.
                if (contact.ID > 0 && TContext.Current.UserInfo.User.ContactID != contact.ID && contact.NotifyOnSignautreUse) {
                    eMessageTransport mTransportation = eMessageTransport.Unknown;
                    // If the stored text does not parse, TryParse sets the out value to the enum's
                    // default, and any transport without a case below sends nothing.
                    Enum.TryParse<eMessageTransport>(contact.NotifyOnSignatureUseTrasportation, out mTransportation);
                    switch (mTransportation) {

                        case eMessageTransport.SMTP:
                            // With the MSGraph setting on, an SMTP preference is sent through
                            // MSGraph with an empty sender; otherwise the SMTP sender address from
                            // settings is used.
                            if (Settings.MSGraph.SendAutomatedEmailsViaMSGraph) {
                                var sMail = new TMessageQueue(eMessageTransport.MSGraph,
                                contact.EmailAddress,
                                string.Empty,
                                "Your signature has just been applied to job " + this.JobNumber + " by " + TContext.Current.UserInfo.User.DisplayName);

                            }
                            else {
                                var sMail = new TMessageQueue(mTransportation,
                               contact.EmailAddress,
                               Settings.SMTP.FromAddress,
                               "Your signature has just been applied to job " + this.JobNumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                            }
                            break;

                        // Text messages go to the contact's mobile number from the configured
                        // sending number.
                        case eMessageTransport.SMS:
                            //send to mobile number
                            var sMessage = new TMessageQueue(eMessageTransport.SMS,
                            contact.Mobile,
                            Settings.TextMessage.FromNumber,
                            "Your signature has just been applied to job " + this.JobNumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                            break;

                        case eMessageTransport.Internal:
                            // Internal messages are addressed by user ID, so a contact without a
                            // user gets no message.
                            if (contact.User != null) {
                                var iMessage = new TMessageQueue(eInternalMessageType.Message,
                                "",
                                contact.User.ID,
                                "Your signature has just been applied to job " + this.JobNumber + " by " + TContext.Current.UserInfo.User.DisplayName,
                                false);
                            }
                            break;
                    }
                }
            }
            catch (Exception e) {
                throw e;
            }
        }

        // Set by GetListSQL when planning counts are loaded and a count row exists for the job.
        public bool NoEningeerPlanings { get => _noPlannings; set => _noPlannings = value; }
        // Stays 0 when counts were not loaded or no count row matched this job.
        public int PlanningEntriesCount { get; set; }

        public static List<TJob> GetListSQL(string SQL) {
            // Plain read: no company preload, no planning counts.
            return GetListSQL(SQL, false, false, "", null);
        }

        // One row of the count query: a job ID and its number of planning entries.
        private class PlannigCountItem {
            public int count;
            public int jobID;
        }

        // PreLoadFields must be non-null whenever preloadCompanyName is true, because the loop
        // below runs over it outside any try.
        static private List<TJob> GetListSQL(string SQL, bool preloadCompanyName = false, bool loadEngineerPlanningCount = false, string countSQL = "", List<string> PreLoadFields = null) {
            Stopwatch s = new Stopwatch();
            s.Start();
            TJob item = new TJob();
            List<TJob> itemList = new List<TJob>();
            DbContainer o = null;
            int limit = -1;
            HashSet<PlannigCountItem> PlanningCountItems = null;
            // With no database type configured, an empty list comes back and no query runs.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.None) { return itemList; }
            if (loadEngineerPlanningCount) {
                PlanningCountItems = new HashSet<PlannigCountItem>();
                // The count query is read fully and closed before the main query is opened.
                DbContainer planningCounts = GetListStart(countSQL);
                try {
                    while (planningCounts.dataReader.Read()) {
                        PlannigCountItem tu = new PlannigCountItem();
                        tu.count = AssignValue(tu.count, planningCounts.dataReader["PlanningCount"]);
                        tu.jobID = AssignValue(tu.jobID, planningCounts.dataReader["ID"]);
                        PlanningCountItems.Add(tu);
                    }
                }
                finally {
                    GetListEnd(planningCounts);
                }
            }

            // Keyed by job ID, so a job read several times gets one entry, holding the values from
            // its last row.
            Dictionary<int, InvalidatedCostDetails> InvalidatedCostDetailsToFix = new Dictionary<int, InvalidatedCostDetails>(); //Oh boy - we day want to fix jobs that have a bad Cost_Invalidated. Batch them up here to do once we closed this connection.
            List<int> ids = new List<int>();
            DateTime dt = DateTime.Now;
            try {
                o = GetListStart(SQL);
                int RowsRead = 0;
                while (o.dataReader.Read()) {
                    RowsRead++;
                    item = new TJob();
                    item.LoadData(o.dataReader, false);
                    // The cost flag is checked on every row read, including repeated rows that are
                    // dropped later.
                    if (item._Cost_INVALIDATED) {
                        InvalidatedCostDetailsToFix[item.ID] = new InvalidatedCostDetails(item.ID, item.VersionNumber, item.TotalCostCalculated);
                    }
                    if (preloadCompanyName == true) {
                        // Person records are named from salutation, first name and surname; other
                        // records use the company name column.
                        if (AssignValue("", o.dataReader["_PRELOAD_RECORDTYPE"]) == "PERSON") {
                            string fname = "", lname = "", salutation = "";
                            fname = AssignValue(fname, o.dataReader["_PRELOAD_FIRSTNAME"]);
                            lname = AssignValue(lname, o.dataReader["_PRELOAD_LASTNAME"]);
                            salutation = AssignValue(salutation, o.dataReader["_PRELOAD_SALUTATION"]);
                            // Joined with single spaces, so "Mr", "A", "B" gives "Mr A B", and an
                            // empty salutation leaves a leading space.
                            item._PreloadedCompanyName = string.Format("{0} {1} {2}", salutation, fname, lname);
                        }
                        else {
                            item._PreloadedCompanyName = AssignValue(item._PreloadedCompanyName, o.dataReader["_PRELOAD_COMPANYNAME"]);
                        }

                        // Requesting _PRELOAD_COMPANYNAME stores the name built above, not the raw
                        // column, so person records get the joined name.
                        foreach (string PreloadedField in PreLoadFields) {
                            try {
                                if (PreloadedField == "_PRELOAD_COMPANYNAME") {
                                    item.PreLoadedDataValues.Add(PreloadedField, item._PreloadedCompanyName);
                                }
                                else {
                                    item.PreLoadedDataValues.Add(PreloadedField, o.dataReader[PreloadedField].ToString());
                                }
                            }
                            catch { }
                        }
                    }

                    if (loadEngineerPlanningCount == true) {

                        if (PlanningCountItems != null) {
                            // Each row scans all count items for its job ID; a job with no count
                            // row keeps its earlier planning values.
                            PlannigCountItem pigc = PlanningCountItems.Where(x => x.jobID == item.ID).FirstOrDefault();
                            if (pigc != null) {
                                item.PlanningEntriesCount = pigc.count;
                                item.NoEningeerPlanings = pigc.count == 0;
                            }
                        }

                    }

                    // ids is kept sorted so BinarySearch can find repeats. For ids [3, 7] and job
                    // 5 it returns ~1, and Insert at ~(~1) = 1 gives [3, 5, 7].
                    int foundAt = ids.BinarySearch(item.ID);
                    // Only the first row for each job ID is added, so joins that repeat a job
                    // yield one TJob.
                    if (foundAt < 0) {
                        itemList.Add(item);
                        ids.Insert(~foundAt, item.ID);
                    }
                    if (RowsRead >= limit && limit >= 0) { break; }

                }
            }
            finally {
                // Closes the main reader even when a row fails to load, before any cost is fixed.
                GetListEnd(o);
                DateTime dt2 = DateTime.Now;
            }
            if (InvalidatedCostDetailsToFix.Count > 0) {
                foreach (KeyValuePair<int, InvalidatedCostDetails> KVP in InvalidatedCostDetailsToFix) {
                    // Each job is fixed with the version and total cost captured when its row was
                    // read.
                    FixInvalidatedCost(KVP.Key, KVP.Value.VersionNumber, KVP.Value.newTotalCost);
                }
            }
            s.Stop();
            // Elapsed time covers both reads and the cost fixes.
            Console.WriteLine(s.Elapsed);

            return itemList;

        }

        public static List<TSuperBase> GetSearchListSQL(string SQL) {
            List<TSuperBase> itemList = new List<TSuperBase>();
            // Runs through the plain GetListSQL overload, then copies each job into a list of the
            // base type.
            List<TJob> realItemList = GetListSQL(SQL);
            foreach (TJob item in realItemList) {
                itemList.Add(item);
            }
            return itemList;
        }

        public bool AddItem(IItem item, eItemType itemType) {
            // The cast throws InvalidCastException when item is not a TJobItem.
            return AddItem((TJobItem)item, itemType);
        }

        public bool AddItemWithoutDefaults(IItem item, eItemType itemType) {
            // Goes to the six-argument overload with the same cast, passing null, null, true and
            // false.
            return AddItem((TJobItem)item, itemType, null, null, true ,false);
        }

        public bool AddItem(TJobItem item, eItemType itemType) {
            // Uses null for both further arguments of the next overload.
            return AddItem(item, itemType, null, null);
        }

    }
}
