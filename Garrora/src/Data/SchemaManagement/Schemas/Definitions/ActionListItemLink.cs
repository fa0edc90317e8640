/*
 * Declares the TActionListItemLink table schema. It is marked for sync and adds one extra index
 * keyed on ActionListID followed by the four flag columns, on top of the flag-only base index.
 */
using System.Collections.Generic;
using Core;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class ActionListItemLink : TableSchemaBase {
        public override bool IsUsedBySync {
            get {
                return true;
            }
        }              

        public ActionListItemLink()
            : base(typeof(TActionListItemLink)) {

        }

        /// <summary>
        /// The empty third argument means no included columns, so CreateIndexes passes null and
        /// CreateIndex takes the plain BuildIndexSQL path. dbType is ignored.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType) {
            return new List<Sql.IndexInfo> {    new Sql.IndexInfo("ActionListID", 
                                                                    "ActionListID, Archived, Deleted, __Draft, Queued",
                                                                     "",
                                                                    DatabaseTable,
                                                                    new List<string> { "bb51d8a9-54b3-4803-8a87-571665779b18" })
                                                };

        }

        /// <summary>
        /// None of these names is [ForeignID] or [ForeignTable], so the inherited base index keeps
        /// only the flag columns.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[ActionListID]", "[int] NULL" },
                    { "[ActionListItemID]", "[int] NULL" },
                    { "[Order]", "[int] NULL" },
                    { "[ParentID]", "[int] NULL" },
                    { "[LinkType]", "[nvarchar](20) NULL" },
                    { "[LinkedActionListID]", "[int] NULL" },
                    { "[QuestionText]", "[nvarchar](200) NULL" },
                };
            }
        }
    }
}
