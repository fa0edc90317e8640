/*
 * Describes the sales order item table. The constructor ties it to TSalesOrderItem,
 * GetExtraIndexes adds one index led by SOID, and Columns gives each column name with its SQL
 * type. Both members build new objects on each call.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SalesOrderItem : TableSchemaBase
    {
        public SalesOrderItem()
            : base(typeof(TSalesOrderItem))
        {
        }

        /// <summary>
        /// Returns the same single SOIDIndex whatever dbType is passed. Its key is SOID followed by
        /// the Archived, Deleted, __Draft and Queued flags, on DatabaseTable.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>()
            {
                new Sql.IndexInfo("SOIDIndex", "SOID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string> {"aef64c0a-a8d3-4656-876d-f7d16716ca89"})
            };
        }

        public override string[,] Columns
        {
            get
            {
                // Price and CostEach keep four decimal places with decimal(20,4), Total and
                // TaxAmount keep two, and TaxAmountNotRounded keeps six. Description carries the
                // {HTML} token in place of a bracketed SQL type.
                return new string[,] {
                    { "[SOID]", "[int] NULL" }, 
                    { "[ItemDate]", "[datetime] null"},
                    { "[ItemOrder]",  "[decimal](18,2) NULL" },
                    { "[PartReference]",  "[nvarchar](200) NULL" },
                    { "[Description]",  "{HTML}" },
                    { "[Quantity]",  "[decimal](18,2) NULL" },

                    { "[QuantityDispatched]", "[decimal](18,2) NULL" },
                    { "[UnitOfSale]",  "[int] NULL" },

                    { "[Price]",  "[decimal](20,4) NULL" },
                    { "[Markup]", "[decimal](18,2) NULL" },

                    { "[ProductAllocationID]", "[int] NULL" },
                    { "[Total]",  "[decimal](18,2) NULL" },

                    { "[TaxCodeID]",  "[int] NULL" },
                    { "[TaxRate]",  "[decimal](18,2) NULL" },
                    { "[TaxAmount]",  "[decimal](18,2) NULL" },
                    { "[TaxAmountNotRounded]","[decimal](22,6) NULL" },
                    { "[LocationID]", "[int] NULL" },
                    { "[CostFromPOItem]", "[bit] NULL" },
                    { "[CostEach]", "[decimal](20,4) NULL" },

                    { "[CommissionRate]", "[decimal](18,2) NULL" },

                    { "[SageNominalCode2]","[nvarchar](8) NULL" },
                    { "[AccountsDepartment]","[int] NULL" },

                    { "[SOItemStatusID]","[int] NULL" },
                    { "[StatusClassificationID]","[int] NULL" },

                    { "[Sage200CostCentre]", "[nvarchar](10) NULL"},
                    { "[Sage200Dept]", "[nvarchar](10) NULL"},
                    { "[GroupID]", "[int] NULL"}
                };
            }
        }
    }
}
