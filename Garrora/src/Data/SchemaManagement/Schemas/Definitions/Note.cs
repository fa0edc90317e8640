/*
 * Describes the note table for TNote, with seven columns, a true IsUsedBySync flag and one index,
 * NoteIndex, on ForeignID then ForeignTable.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Note : TableSchemaBase
    {
        public override bool IsUsedBySync=> true;

        public Note() : base(typeof(TNote))
        {

        }

        /// <summary>
        /// Returns NoteIndex for every dbType, with an empty second column list.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("NoteIndex", "ForeignID, ForeignTable", "", DatabaseTable, new List<string>() { "874608d0-50ff-4ba2-a65c-791027d5a090" }),
            };
        }

        /// <summary>
        /// Notes holds {HTML} rather than a bracketed SQL type. ForeignGrouping and PropertyName
        /// sit beside the ForeignID and ForeignTable pair.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[ForeignID]", "[int] NULL" },
                { "[ForeignGrouping]", "[int] NULL" },
                { "[ForeignTable]", "[nvarchar](100) NULL" },
                { "[PropertyName]", "[nvarchar](100) NULL" },
                { "[Notes]", "{HTML}" },
                { "[NoteType]", "[int] NULL" },
                { "[Title]", "[nvarchar](100) NULL" }
	    };
    }
}
