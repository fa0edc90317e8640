using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleRecord table in the database.</summary>
    public partial class TVehicleRecord
    {
        /// <summary>
        /// -1 means a new, unsaved record; no database read happens.
        /// </summary>
        public TVehicleRecord() : this(-1, eReadOptions.none) { }

        public TVehicleRecord(System.Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Changes to these rows are not copied into History Tracking.
            _keepHistory = false; // stop this object from being put into the History Tracking if updated
            // Only positive IDs are read; 0 or negative leaves default field values.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public override TBase Root
        {
            get { return FindRoot(typeof(TVehicle)); }
        }

        /// <summary>Get an unsorted list of all VehicleRecords.</summary>
        public static List<TVehicleRecord> GetList()
        {
            // "where 1=1" lets the {!dad} placeholder append its condition with a leading AND.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TVehicleRecord> GetList(Int32 VehicleID)
        {
            return GetList(Sql.Format("select * from {0} where [VehicleID] = {1} {!dad}", DatabaseTableName, VehicleID));
        }
        /// <summary>Get an unsorted list of all VehicleRecords. (Using SQL defined in the calling function)</summary>
        private static List<TVehicleRecord> GetList(string sqlText)
        {
            // This first instance is never added; each row gets its own new object in the loop.
            var columnList = new TVehicleRecord();

            var vehiclerecordList = new List<TVehicleRecord>();

            // Acquire a data reader using the sql given
            TSuperBase.DbContainer dbTempConnection = new TSuperBase.DbContainer();
            // -1 disables the row limit, so all rows are read.
            int maxRow = -1;

            try
            {
                dbTempConnection = GetListStart(sqlText);


                // A null reader yields an empty list rather than an error.
                if (dbTempConnection.dataReader == null) return vehiclerecordList;


                //- Fetch all of the records into the data structure.
                int nRecords = 0;

                while (dbTempConnection.dataReader.Read())
                {
                    nRecords++;


                    //- Create a new entry for the list
                    columnList = new TVehicleRecord();

                    columnList.LoadData(dbTempConnection.dataReader);


                    //- Add to list
                    vehiclerecordList.Add(columnList);


                    // Stops once maxRow rows are read when a limit is set.
                    if (maxRow >= 0 && nRecords >= maxRow) break;
                }
            }
            finally
            {
                // Runs even if LoadData throws, so the connection is always released.
                GetListEnd(dbTempConnection);
            }
            return vehiclerecordList;
        }
    }
}
