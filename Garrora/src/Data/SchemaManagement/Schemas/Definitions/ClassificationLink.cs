/*
 * Describes the classification link table. Each row ties a ClassificationID and typed user values
 * to a foreign row named by ForeignID, ForeignGrouping and ForeignTable. The base is given
 * TClassificationLink and IsUsedBySync reports true. Constraint covers four columns, and
 * GetExtraIndexes adds one index on the foreign pair.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ClassificationLink : TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }
        public ClassificationLink() : base(typeof(TClassificationLink)) { }


        public override IndexInfo Constraint
        {
            get
            {
                // Four columns make up the constraint, in the order ForeignID, ForeignGrouping,
                // ForeignTable, Key. Key stays bracketed because KEY is a reserved word in SQL
                // Server.
                return new IndexInfo("C_CLASSIFICATION_LINK", "[ForeignID],[ForeignGrouping],[ForeignTable],[Key]", "", DatabaseTable, new List<string> { "5335c67e-7ddd-40ce-ad85-1a283307e56e" });
            }
        }

        /// <summary>
        /// Adds one index on ForeignID then ForeignTable. It leaves out the ForeignGrouping column
        /// that sits between them in the constraint. The same list is returned for any dbType.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>
                    {
                        new Sql.IndexInfo("ClassificationLinkIndexForeign", "ForeignID, ForeignTable", "", DatabaseTable, new List<string>{ "a8df8cfd-f66f-42d7-8249-3ba9758397bb"})
                    };
        }

        public override string[,] Columns
        {
            get
            {
                // There is one typed value column for each kind of value: text, decimal(18,2),
                // bit, datetime and memo. UserValueMemo appears in two rows, first with the {HTML}
                // token and then with an ntext type. Both rows are returned as they stand.
                return new string[,]
                {
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignGrouping]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[ClassificationID]", "[int] NULL" },
                    { "[UserValueText]", "[nvarchar](200) NULL" },
                    { "[UserValueNumber]", "[decimal](18,2) NULL" },
                    { "[UserValueYesNo]", "[bit] NULL" },
                    { "[UserValueDateTime]", "[datetime] NULL" },
                    { "[UserValueMemo]", "{HTML}" },
                    { "[UserValueMemo]", "[ntext] NULL" },
                    { "[Key]", "[nvarchar](100) NULL" },
                };
            }
        }
    }
}
