/*
 * Declares the TProductLocationQuantity table schema. It replaces the SQL Server base index and
 * supplies a constraint, both on the ProductID and ProductLocationID pair.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class ProductLocationQuantity : TableSchemaBase {
        public ProductLocationQuantity()
            : base(typeof(TProductLocationQuantity)) {
        }

        /// <summary>
        /// Keys on ProductID and ProductLocationID with the flag columns as included columns.
        /// Keeping the name BASE_Index lets GetBaseIndexes find it and append the Access GUID. On
        /// Access, the default flag-only index is used instead.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes() {
            return new List<Sql.IndexInfo>() { new Sql.IndexInfo("BASE_Index"
                                                                , "ProductID, ProductLocationID"
                                                                , "Archived, Deleted, __Draft, Queued"
                                                                , DatabaseTable
                                                                , new List<string> { "ff11aaac-94a1-4117-929b-f9a20afb686a" })
                                                };
        }

        /// <summary>
        /// Create passes this to TSQLBuild.BuildCreateSQL together with the columns; each read
        /// builds a new IndexInfo.
        /// </summary>
        public override Sql.IndexInfo Constraint {
            get {
                return new Sql.IndexInfo("C_PRODUCTLOCATIONQUANTITY_TABLE"
                                , "[ProductID], [ProductLocationID]"
                                , ""
                                , DatabaseTable
                                , new List<string> { "7c57c12f-debb-496b-b6a8-787aad9cb505" });
            }
        }

        public override string[,] Columns {
            get {
                return new string[,]
                {
                    { "[ProductID]", "[int] NULL" },
                    { "[ProductLocationID]", "[int] NULL" },
                    { "[AvailableQuantity]", "[decimal](18,2) NULL" },
                    { "[PhysicalQuantity]", "[decimal](18,2) NULL" },
                    { "[DispatchedQuantity]", "[decimal](18,2) NULL" },
                };
            }
        }
    }
}
