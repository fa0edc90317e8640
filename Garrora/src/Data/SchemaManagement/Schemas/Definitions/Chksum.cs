/*
 * Describes a checksum table to the schema layer. The constructor binds it to TChksum, Columns
 * lists each column name with its SQL type text, and one extra index is added over the foreign ID
 * and object pair.
 */
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Chksum : TableSchemaBase
    {

        public Chksum() : base(typeof(TChksum)) { }

        /// <summary>
        /// Returns one extra index on ForeignID then ForeignObject, and the list is the same
        /// whatever dbType is passed. The third argument is empty here.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>
                    {
                        new Sql.IndexInfo("ChksumIndexForeign", "ForeignID, ForeignObject", "", DatabaseTable, new List<string>{"fd8de7b0-72cd-4e94-b817-778c3ec5967d"})
                    };
        }

        public override string[,] Columns
        {
            get
            {
                // Each row pairs a bracketed column name with its SQL type text. Every column is
                // nullable, and each read builds a new array.
                return new string[,]
                {
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignObject]", "[nvarchar](100) NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[Checksum]", "[nvarchar](100) NULL" },
                    { "[Origin]", "[int] NULL" },
                    { "[Debug]", "[nvarchar](max) NULL" }
                };
            }
        }
    }
}
