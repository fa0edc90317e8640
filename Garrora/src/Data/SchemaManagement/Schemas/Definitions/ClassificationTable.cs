/*
 * Defines the schema for the table that ties a classification to a table name, with a
 * ShowByDefault flag and an Order. IsUsedBySync reports true, and Constraint spans
 * ClassificationID and TableName.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ClassificationTable : TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }

        public ClassificationTable() : base(typeof(TClassificationTable)) { }

        public override IndexInfo Constraint
        {
            get
            {
                // Unlike the other constraints here, this column list is written without brackets.
                // Both names are plain identifiers, so no quoting is needed.
                return new IndexInfo("C_CLASSIFICATION_TABLE", "ClassificationID, TableName", "", DatabaseTable, new List<string> { "78f904ac-54ce-4f24-8606-628b725f7ab4" });
            }
        }


        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[ClassificationID]", "[int] NULL" },
                    { "[TableName]", "[nvarchar](100) NULL" },
                    { "[ShowByDefault]", "[bit] NULL" },
                    { "[Order]", "[int] NULL" }
                };
            }
        }
    }
}
