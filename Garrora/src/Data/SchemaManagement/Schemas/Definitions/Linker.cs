/*
 * Defines the schema for TLinker, whose rows each pair a Table1/ID1 reference with a Table2/ID2
 * reference and a Reason. Besides its columns it supplies a constraint over all five of those
 * columns, a SQL Server base index, and two extra indexes led by each side of the pair. It is the
 * only schema in this set that reports itself as used by sync.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Linker : Schemas.TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }

        public Linker()
            : base(typeof(TLinker))
        {
        }

        /// <summary>
        /// A new IndexInfo is built on every read. The third argument is empty here, while the
        /// index definitions below pass a column list in that position.
        /// </summary>
        public override IndexInfo Constraint { get { return new IndexInfo("C_LINKER", "[Table1], [ID1], [Table2], [ID2], [Reason]", "", DatabaseTable, new List<string>() { "d45c40da-5e28-451f-9e52-dc147124419a" }); } }

        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", @"Table1, Table2, Archived, Deleted, __Draft, Queued", "ID1, ID2, Reason", StrippedTableName ?? "", new List<string>() { "57d64d91-9585-44f3-996d-774e54dcd2f6" })
            };
        }
        public override List<IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            // The two indexes mirror each other, one led by Table1/ID1 and the other by
            // Table2/ID2, each followed by Reason and the same four trailing columns. dbType is
            // never read, so every database type gets this same pair.
            return new List<IndexInfo>()
            {
                new IndexInfo("LinkerIndex_1", "Table1, ID1, Reason, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>() { "7ae863b6-e45c-45a4-be0a-95b9d8a5892f" }),
                new IndexInfo("LinkerIndex_2", "Table2, ID2, Reason, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>() { "c9084114-9b9e-4f63-89fe-f955d72b9059" })
            };
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[Table1]", "[nvarchar](50) NULL" },
                    { "[ID1]", "[int] NULL" },
                    { "[Table2]", "[nvarchar](50) NULL" },
                    { "[ID2]", "[int] NULL" },
                    { "[Reason]", "[nvarchar](200) NULL" },
                };
            }
        }
    }
}
