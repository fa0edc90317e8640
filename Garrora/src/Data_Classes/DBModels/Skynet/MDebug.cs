/*
 * Reads debug log rows for one database GUID, optionally narrowed to one originator database GUID.
 * Rows come back either as the newest N or by ID range. The Top methods sort by ID descending, so
 * the latest entries come first. The minID methods return only IDs above minID, so a caller can
 * continue from the highest ID it already has. GetListIDRange returns an inclusive ID window
 * ordered by DateAdded.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data_Classes.DBModels.Skynet
{
    public class MDebug : MBase
    {
        // ───────────────────────────────────────────────────────────────────────────

        public long ID { get; set; }
        public DateTime DateAdded { get; set; }
        public string FileName { get; set; }
        public string MethodName { get; set; }
        public string Message { get; set; }
        public string _SKYNET_DatabaseGUID { get; set; }
        public string OriginatorDBGUID { get; set; }
        public string SyncGUID { get; set; }

        public static List<MDebug> GetListTop(string databaseGUID, int top)
        {
            // {1} receives top, so for top = 50 the query reads "select top 50 … order by id desc"
            // and returns the 50 highest IDs for the GUID.
            string q = Garrora.Data.Sql.Format("select top {1} ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID " +
                "from {0} where _SKYNET_DatabaseGUID = '{2}' {!dad} order by id desc", TDebug.DatabaseTableName, top, databaseGUID);
            MDBGetter<MDebug> g = new MDBGetter<MDebug>();
            return g.GetList(q);
        }

        public static List<MDebug> GetList(string databaseGUID, long minID)
        {
            // The comparison is strict, so passing the last ID already read excludes it; minID 120
            // starts at 121. No ORDER BY is given, so row order is left to the database.
            string q = Garrora.Data.Sql.Format("select ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID " +
                "from {0} where id > {1} and _SKYNET_DatabaseGUID = '{2}' {!dad}",
            TDebug.DatabaseTableName, minID, databaseGUID);
            MDBGetter<MDebug> g = new MDBGetter<MDebug>();
            return g.GetList(q);
        }

        public static List<MDebug> GetList(string databaseGUID, string originatorDBGUID, long minID)
        {
            // Same as the previous overload with an extra OriginatorDBGUID filter, so only entries
            // from that originator after minID are returned.
            string q = Garrora.Data.Sql.Format("select ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID " +
                "from {0} where id > {1} and _SKYNET_DatabaseGUID = '{2}' and OriginatorDBGUID = '{3}' {!dad}",
                TDebug.DatabaseTableName, minID, databaseGUID, originatorDBGUID);
            MDBGetter<MDebug> g = new MDBGetter<MDebug>();
            return g.GetList(q);
        }

        public static List<MDebug> GetListTop(string databaseGUID, string originatorDBGUID, int top)
        {
            // Newest-first like the other Top query, but limited to one originator; top 20 gives
            // that originator's 20 highest IDs.
            string q = Garrora.Data.Sql.Format("select top {1} ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID " +
                "from {0} where _SKYNET_DatabaseGUID = '{2}' and OriginatorDBGUID = '{3}' {!dad} order by id desc",
                TDebug.DatabaseTableName, top, databaseGUID, originatorDBGUID);
            MDBGetter<MDebug> g = new MDBGetter<MDebug>();
            return g.GetList(q);
        }

        public static List<MDebug> GetListIDRange(string databaseGUID, string originatorDBGUID, long startID, long lastID)
        {
            string q = "";
            // With an originator GUID the query filters on it. With a null or empty one it instead
            // keeps only rows whose filename is 'garrora4'.
            if (!string.IsNullOrEmpty(originatorDBGUID))
            {
                // Both bounds are inclusive, so startID 10 and lastID 12 return IDs 10, 11 and 12,
                // sorted by DateAdded rather than ID. Unlike the other methods, this query names
                // the Debug table directly and has no {!dad} token.
                q = Garrora.Data.Sql.Format("select ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID from Debug " +
               "where _SKYNET_DatabaseGUID = '{0}' and originatorDBGUID = '{1}' and Id >= {2} and Id <= {3} order by DateAdded asc",
                databaseGUID, originatorDBGUID, startID, lastID);
            }
            else
            {
                q = Garrora.Data.Sql.Format("select ID, DateAdded, Filename, MethodName, Message, _SKYNET_DatabaseGUID, OriginatorDBGUID, SyncGUID from Debug " +
               "where _SKYNET_DatabaseGUID = '{0}' and filename = 'garrora4' and Id >= {1} and Id <= {2} order by DateAdded asc",
                databaseGUID,  startID, lastID);
            }
            MDBGetter<MDebug> g = new MDBGetter<MDebug>();
            return g.GetList(q);
        }
    }
}
