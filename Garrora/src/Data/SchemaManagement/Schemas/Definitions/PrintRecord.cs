/*
 * Defines the TPrintRecord schema: five nullable columns for a PrintRecordType, a
 * ForeignID/ForeignTable pair and optional contact and company IDs, plus two index definitions.
 * The SQL Server base index and the extra PrintRecordForeignIndex share the same key columns, led
 * by ForeignID and ForeignTable.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintRecord :  Schemas.TableSchemaBase
    {
        public PrintRecord()
            : base(typeof(TPrintRecord))
        {
        }

        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "ForeignID, ForeignTable, Archived, Deleted, __Draft, Queued", "PrintRecordType", StrippedTableName ?? "", new List<string>() { "61286e19-ec13-479b-a877-6d7ab4cb8aa2" })
            };
        }

        public override List<IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("PrintRecordForeignIndex", "ForeignID, ForeignTable, Archived, Deleted, __Draft, Queued", "ID, PrintRecordType, OptionalContactID, OptionalCompanyID, DateAdded, DateModified, AddedUserID, ModifiedUserID, Demo, VersionNumber, Grouping, CurrentVersion, v3ID, v3Table, __KeyGUID, __DraftDate", DatabaseTable, new List<string>() { "4ff5ccc0-6a1d-413c-9649-0d269b0deb7a" })
            };
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[PrintRecordType]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](50) NULL" },
                    { "[OptionalContactID]", "[int] NULL" },
                    { "[OptionalCompanyID]", "[int] NULL" }
                   
                };
            }
        }
    }
}
