/*
 * Declares the table schema for TActionList: its own columns, a sync flag and one extra index.
 * TableSchemaBase.Create turns these into create SQL and then builds the base and extra indexes.
 * The columns include [ForeignID] and [ForeignTable] but no [ForeignGrouping], so on SQL Server
 * the inherited base index is keyed on ForeignID, ForeignTable and the four flag columns.
 */
using System.Collections.Generic;
using Core;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class ActionList : TableSchemaBase {

        /// <summary>
        /// True makes CreateIndexes call TSQLBuild.CreateIndexUsedBySync for this table once all
        /// its indexes have been built.
        /// </summary>
        public override bool IsUsedBySync {
            get {
                return true;
            }
        }

        public ActionList()
            : base(typeof(TActionList)) {

        }

        /// <summary>
        /// Ignores dbType, so SQL Server and Access get the same index. ForeignID sits in the
        /// included-columns slot, which CreateIndexes splits on commas and passes to CreateIndex.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType) {
            return new List<Sql.IndexInfo> {        new Sql.IndexInfo (  "ForeignTable"
                                                                       , "ForeignTable, Archived, Deleted, __Draft, Queued"
                                                                       , "ForeignID"
                                                                       , DatabaseTable
                                                                       , new List<string> { "afb4be41-7787-4a20-b83c-bdb9c7a52501" })  };
        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[IsTemplate]"                , "[bit] NULL" },
                    { "[ShortCode]"                 , "[nvarchar](30) NULL" },
                    { "[Description]"               , "[nvarchar](max) NULL" },
                    { "[Category]"                  , "[nvarchar](50) NULL" },
                    { "[ForeignID]"                 , "[int] NULL" },
                    { "[ForeignTable]"              , "[nvarchar](100) NULL" },
                    { "[TemplateID]"                , "[int] NULL" },
                    { "[IsSalesProcess]"            , "[bit] NULL" },
                    { "[IsCompulsory]"              , "[bit] NULL" },
                    { "[CompulsoryTypeClassificationID]", "[int] NULL" },
                    { "[DisplayOrder]"              , "[int] NULL" },
                };
            }
        }
    }
}
