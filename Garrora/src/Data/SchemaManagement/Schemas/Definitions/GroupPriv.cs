/*
 * Describes the table for TGroupPriv, pairing a GroupID with a PrivName of up to 100 characters.
 * IsUsedBySync is true, and a Constraint named C_GROUP_PRIV covers both columns.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GroupPriv : TableSchemaBase
    {
        public override bool IsUsedBySync => true;

        public GroupPriv() : base(typeof(TGroupPriv))
        {
        }
        public override IndexInfo Constraint => new IndexInfo("C_GROUP_PRIV", "[GroupID], [PrivName]", "", DatabaseTable, new List<string>() { "b633c38b-4f3e-4aa4-ac3f-1ba95c9fef02" });

        public override string[,] Columns => new string[,]
        {
                { "[GroupID]",  "[int] NULL" },
                {"[PrivName]",  "[nvarchar](100) NULL" },
        };
    }
}
