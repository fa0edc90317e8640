/*
 * Describes a lookup table for TDataConversionLookup. It holds an old ID, table and GUID beside a
 * v4ID and v4Table, with one index on OldID, OldTable and v4Table.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class DataConversionLookup : TableSchemaBase
    {
        public DataConversionLookup() : base(typeof(TDataConversionLookup))
        {

        }

        /// <summary>
        /// Returns the same index for every dbType; neither OldGUID nor v4ID is part of it.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("DataConversionIndex", "OldID, OldTable, v4Table", "", DatabaseTable, new List<string>() { "788df48d-2b89-4ff1-9e62-b50046514c55" })
            };
        }

        public override string[,] Columns => new string[,]
        {
                { "[OldID]", "[int] NULL" },
                { "[OldTable]", "[nvarchar](200) NULL" },
                { "[OldGUID]", "[nvarchar](200) NULL" },
                { "[v4ID]", "[int] NULL" },
                { "[v4Table]", "[nvarchar](200) NULL" }
        };
    }
}
