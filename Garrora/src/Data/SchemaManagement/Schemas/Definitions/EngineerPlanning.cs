/*
 * Describes the planning table for TEngineerPlanning: nine columns, a replacement SQL Server base
 * index, one extra index and a true IsUsedBySync flag.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class EngineerPlanning : TableSchemaBase
    {
        public override bool IsUsedBySync => true;

        public EngineerPlanning() : base(typeof(TEngineerPlanning))
        {

        }

        /// <summary>
        /// Keys ForeignTable together with the Archived, Deleted, __Draft and Queued flags, and
        /// lists StartDate and EndDate second. The table argument falls back to an empty string
        /// when StrippedTableName is null.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "ForeignTable, Archived, Deleted, __Draft, Queued", "StartDate, EndDate", StrippedTableName??"", new List<string>() { "8ae3b185-f1b0-4feb-8d08-d50c227ed432" })
            };
        }

        /// <summary>
        /// ForeignIDForeignTableIndex puts ForeignID ahead of the same five keys and has no second
        /// list. It is returned for every dbType, built against DatabaseTable.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("ForeignIDForeignTableIndex", "ForeignID, ForeignTable, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>() { "0e143161-4c0b-438e-968d-8531d83cb630" })
            };
        }

        public override string[,] Columns => new string[,]
        {
                { "[ForeignID]", "[int] NULL" },
                { "[ForeignTable]", "[nvarchar](100) NULL" },
                { "[ContactID]", "[int] NULL" },
                { "[CompanyID]", "[int] NULL" },
                { "[StartDate]", "[datetime] NULL" },
                { "[EndDate]", "[datetime] NULL" },
                { "[AllDay]", "[bit] NULL" },
                { "[SyncNotify]", "[bit] NULL" },
                { "[CloudStatus]", "[nvarchar](100) NULL" },
        };
    }
}
