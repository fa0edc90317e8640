/*
 * Describes a table whose rows hold an equipment ID, action list and template IDs, a template
 * GUID, a key, and a ForeignTable and ForeignID pair. It passes its T type to the base
 * constructor. Beyond its columns it adds an extra index led by ForeignTable and the flag columns,
 * and a unique constraint over the equipment ID, template GUID, foreign ID and key.
 */
using System.Collections.Generic;
using Core;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class EquipmentActionListLink : TableSchemaBase {
        public EquipmentActionListLink()
            : base(typeof(TEquipmentActionListLink)) {

        }

        /// <summary>
        /// ForeignID is an included column, so it is stored in the index without being a key.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType) {
            // dbType is never read, so every database type gets the same index.
            return new List<Sql.IndexInfo> {    new Sql.IndexInfo("ForeignTable", 
                                                                "ForeignTable, Archived, Deleted, __Draft, Queued",
                                                                "ForeignID", 
                                                                DatabaseTable,
                                                                new List<string> { "a5a30c4c-f056-4db3-a984-5200cf5496ea" })
                                                };
        }

        /// <summary>
        /// A row must be unique across equipment, template, foreign row and key together.
        /// </summary>
        public override Sql.IndexInfo Constraint {
            get {
                // Rows for equipment 7 and template GUID "A" on foreign ID 3 may differ only by
                // Key, such as "x" and "y". A second row with all four values the same is
                // rejected.
                return new Sql.IndexInfo("C_EAL_LinkTemplate"
                                , "[EquipmentID], [TemplateGUID], [ForeignID], [Key]"
                                , ""
                                , DatabaseTable
                                , new List<string> { "8723552a-e281-4d25-8dd4-617f8d2f5e3d" });
            }
        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[EquipmentID]", "[int] NULL" },
                    { "[ActionListID]", "[int] NULL" },
                    { "[ActionListTemplateID]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[AutoApply]", "[bit] NULL" },
                    { "[IsTemplate]", "[bit] NULL" },
                    { "[TemplateGUID]", "[nvarchar](100) NULL" },
                    { "[Key]", "[nvarchar](100) NULL" }

                };
            }
        }
    }
}
