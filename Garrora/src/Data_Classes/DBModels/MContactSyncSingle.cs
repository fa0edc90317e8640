/*
 * Reads ContactSync link rows for several kinds of foreign records, and archives the links of jobs
 * that are finished or inactive. Each GetList method formats a query with Data.Sql.Format, adds
 * the shared archived-row filter from GetDatabaseTypeSepcificQuery, and maps the result through
 * MDBGetter<MContactSyncSingle>. The two job methods first select matching rows and call
 * ContactSyncHelpers.ConvertCreatedBySystemAddressesToLive for each. Only then do they mark the
 * same IDs archived with one UPDATE.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Garrora.Data_Classes.DBModels
{
    public class MContactSyncSingle : MBase, iIsContactSync
    {
        public int ID { get; set; }
        public string ForeignTable { get; set; }
        public int ForeignIDOrGrouping { get; set; }
        public int ContactID { get; set; }
        public bool Archived { get; set; }
        public string SyncFlavour { get; set; }

        public static List<MContactSyncSingle> GetList()
        {
            // Address links are grouped by ForeignGrouping and get ID 0, while links to other
            // tables keep their own ID and use ForeignID. UNION then drops rows repeated across
            // the two halves, so ForeignIDOrGrouping holds a grouping for address rows and a
            // record ID for the rest.
            var sql = 
                Data.Sql.Format(@"Select 0 as ID, ForeignGrouping as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '[Address]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignGrouping, ForeignTable, ContactID, Archived, SyncFlavour UNION Select ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable <> '[Address]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignID, ForeignTable, ContactID, Archived, SyncFlavour", GetDatabaseTypeSepcificQuery());

            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql);
        }

        public static List<MContactSyncSingle> GetListForJobs()
        {
            // ID is always 0 here and in the other per-table lists. These rows therefore identify
            // a link by table, foreign ID, contact, archived state and flavour rather than by row
            // ID, and grouping collapses repeated links to one row.
            var sql = Data.Sql.Format(@"Select 0 as ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '[Job]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignID, ForeignTable, ContactID, Archived, SyncFlavour", GetDatabaseTypeSepcificQuery());
            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql);
        }

        public static List<MContactSyncSingle> GetListForProducts() 
        {
            var sql = Data.Sql.Format(@"Select 0 as ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '[Product]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignID, ForeignTable, ContactID, Archived, SyncFlavour", GetDatabaseTypeSepcificQuery());
            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql);
        }

        public static List<MContactSyncSingle> GetListForCerts()
        {
            var sql = Data.Sql.Format(@"Select 0 as ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '[CertificateData]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignID, ForeignTable, ContactID, Archived, SyncFlavour", GetDatabaseTypeSepcificQuery());
            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql);
        }

        public static List<MContactSyncSingle> GetListForAddress()
        {
            // Unlike the other per-table lists, address links are keyed by ForeignGrouping, not
            // ForeignID.
            var sql = Data.Sql.Format(@"Select 0 as ID, ForeignGrouping as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '[Address]' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {0} group by ForeignGrouping, ForeignTable, ContactID, Archived, SyncFlavour", GetDatabaseTypeSepcificQuery());
            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql);
        }

        public static List<MContactSyncSingle> GetListForAuxData()
        {
            // The auxiliary data table name is quoted into the ForeignTable match as {0}, so the
            // archived filter moves to {1}.
            var sql = Data.Sql.Format(@"Select 0 as ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where ForeignTable = '{0}' and [Deleted] = {false} and [__Draft] = {false} and ([Queued] is null or [Queued] = {false}) and {1} group by ForeignID, ForeignTable, ContactID, Archived, SyncFlavour", Data.TAuxiliaryData.DatabaseTableName, GetDatabaseTypeSepcificQuery());
            var MDBGetter = new MDBGetter<MContactSyncSingle>();
            return MDBGetter.GetList(sql.ToString());
        }

        /// <summary>
        /// Builds the filter that keeps every non-archived row plus archived rows modified on or
        /// after a fixed cutoff date. Access needs its #...# date literal, while other databases
        /// need a Convert to DateTime2. The {true} and {false} tokens are resolved by
        /// Data.Sql.Format before the text is placed into each caller's query.
        /// </summary>
        private static string GetDatabaseTypeSepcificQuery()
        {
            string date = null;
            var query = new StringBuilder();
            if (TContext.Current.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
                date = "#2020/02/27#";
            }
            else
            {
                date = "Convert(DateTime2, '2020/02/27')";
            }
            query.Append("((Archived = {true} And DateModified >= ");
            query.Append(date);
            query.Append(") Or (Archived = {false}))");
            return Data.Sql.Format(query.ToString());
        }

        public static void SetJobSyncCompleteDays(int days)
        {
            // Selects live ContactSync rows whose job is complete and was completed more than the
            // given number of days ago. The doubled braces survive interpolation as {true},
            // {false} and {1}, which the Data.Sql.Format call below fills. {1} receives days, so
            // days = 30 keeps jobs with CompleteDate before GetDate()-30.
            string wait = $@"select ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where id in ( ";
            wait += $@"select contactsync.ID from contactsync, Job ";
            wait += $@"where contactsync.ForeignTable = '[Job]' ";
            wait += $@"and contactsync.ForeignID = Job.ID ";
            wait += $@"and Job.complete = {{true}} ";
            wait += $@"and Job.CompleteDate < GetDate()-{{1}} ";
            wait += $@"and ContactSync.Archived = {{false}} ";
            wait += $@"and ContactSync.[Deleted] = {{false}} ";
            wait += $@"and ContactSync.[__Draft] = {{false}} ";
            wait += $@") ";
            wait = Data.Sql.Format(wait, TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(DateTime.Now), days);
            var MDBGetter = new MDBGetter<MContactSyncSingle>();

            var list = MDBGetter.GetList(wait).ToList();

            // An empty list skips both the conversions and the UPDATE, which would otherwise be
            // built with an empty IN list.
            if (list.Count() != 0)
            {
                foreach (var item in list)
                {
                    // Each link's system-created addresses are converted before the row is
                    // archived, using the table, ID or grouping, and contact that identified it.
                    Garrora.Utilities.ContactSyncHelpers.ConvertCreatedBySystemAddressesToLive(item.ForeignTable, item.ForeignIDOrGrouping, item.ContactID);
                }

                // The selected IDs become a comma list, for example 7 and 12 give "7, 12", which
                // goes into the IN clause as {1}, while {0} is the modification time.
                string ids = string.Join(", ", list.Select(c => c.ID));
                Data.Sql.Execute(Data.Sql.Format($@"Update [ContactSync] Set [Archived] = {{true}}, [DateModified] = {{0}} where id in ({{1}})", TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(DateTime.Now),ids));
            }
        }

        public static void MarkInactiveJobsAsUnsync(int daysOfInactivity)
        {
            string wait;
            // A job qualifies when its own DateModified and EndDate, and the EndDate of one of its
            // EngineerPlanning rows, are all more than daysOfInactivity days old. Jobs with no
            // planning row never match, and the day count is interpolated straight into the text.
            wait = $@"
                            Select ID, ForeignID as ForeignIDOrGrouping, ForeignTable, ContactID, Archived, SyncFlavour From ContactSync where id in (
                                select cs.id from ContactSync cs, EngineerPlanning ep, Job j
                                where ep.ForeignTable = '[Job]' and ep.ForeignID = j.ID
                                and cs.ForeignTable = '[Job]' and cs.ForeignID = j.ID
                                and j.DateModified < GETDATE()-{daysOfInactivity}
                                and j.EndDate < GETDATE()-{daysOfInactivity}
                                and ep.EndDate < GETDATE()-{daysOfInactivity}
                                and cs.Archived = 0
                            )
                            ";
            wait = Data.Sql.Format(wait);
            
            var MDBGetter = new MDBGetter<MContactSyncSingle>();

            var list = MDBGetter.GetList(wait).ToList();

            if (list.Count() != 0)
            {
                foreach (var item in list)
                {
                    Garrora.Utilities.ContactSyncHelpers.ConvertCreatedBySystemAddressesToLive(item.ForeignTable, item.ForeignIDOrGrouping, item.ContactID);
                }

                // The placeholders here are the other way round from SetJobSyncCompleteDays: {0}
                // is the ID list and {1} the current time. The time is formatted without
                // milliseconds.
                string ids = string.Join(", ", list.Select(c => c.ID));
                Data.Sql.Execute(Data.Sql.Format($@"Update [ContactSync] Set [Archived] = {{true}}, DateModified = {{1}} where id in ({{0}})", ids, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now)));
            }
        }
    }
}
