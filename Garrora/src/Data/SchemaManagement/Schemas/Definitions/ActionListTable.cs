/*
 * Describes one table for TActionListTable through the base constructor: three nullable columns,
 * and a Constraint named C_ACTIONLIST_TABLE over ActionListID and TableName.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ActionListTable : TableSchemaBase
    {
        public ActionListTable() : base(typeof(TActionListTable))
        {

        }

        /// <summary>
        /// The expression body builds a new IndexInfo on every read, so changing one result does
        /// not change the next.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_ACTIONLIST_TABLE", "[ActionListID], [TableName]", "", DatabaseTable, new List<string>() { "f753e48e-0c36-4f79-8152-b393f010bfe3" });

        public override string[,] Columns => new string[,]
        {
                { "[ActionListID]",  "[int] NULL" },
                { "[TableName]",  "[nvarchar](100) NULL" },
                { "[ShowByDefault]",  "[bit] NULL" },
        };
    }
}
