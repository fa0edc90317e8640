using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleHistory table in the database.</summary>
    public partial class TVehicleHistory
    {
        /// <summary>
        /// -1 marks an unsaved row; no database read.
        /// </summary>
        public TVehicleHistory() : this(-1, eReadOptions.none) { }

        public TVehicleHistory(System.Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Edits to driver history are not themselves history-tracked.
            _keepHistory = false; // stop this object from being put into the History Tracking if updated
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>Get an unsorted list of all VehicleHistorys.</summary>
        public static List<TVehicleHistory> GetList()
        {
            // "where 1=1" gives {!dad} a clause to append to with AND.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }
        public static List<TVehicleHistory> GetList(int vehicleID)
        {
            // vehicleID is passed as a format argument rather than concatenated.
            return GetList(Sql.Format("SELECT * FROM {0} WHERE VehicleID = {1} {!dad}", DatabaseTableName, vehicleID));
        }
        /// <summary>Get an unsorted list of all VehicleHistorys. (Using SQL defined in the calling function)</summary>
        private static List<TVehicleHistory> GetList(string sqlText)
        {
            // Placeholder only; the loop creates a fresh object per row.
            var columnList = new TVehicleHistory();

            var vehiclehistoryList = new List<TVehicleHistory>();

            // Acquire a data reader using the sql given
            TSuperBase.DbContainer dbTempConnection = new TSuperBase.DbContainer();
            // -1 means no row limit.
            int maxRow = -1;

            try
            {
                dbTempConnection = GetListStart(sqlText);

                // Null reader returns an empty list.
                if (dbTempConnection.dataReader == null) return vehiclehistoryList;

                //- Fetch all of the records into the data structure.
                int nRecords = 0;

                while (dbTempConnection.dataReader.Read())
                {
                    nRecords++;
                    //- Create a new entry for the list
                    columnList = new TVehicleHistory();

                    columnList.LoadData(dbTempConnection.dataReader);

                    //- Add to list
                    vehiclehistoryList.Add(columnList);

                    // Inactive while maxRow is -1.
                    if (maxRow >= 0 && nRecords >= maxRow) break;
                }
            }
            finally
            {
                // Releases the connection even when loading a row throws.
                GetListEnd(dbTempConnection);
            }
            return vehiclehistoryList;
        }
    }
}
