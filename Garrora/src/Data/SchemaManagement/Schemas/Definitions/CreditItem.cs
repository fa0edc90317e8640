
/*
 * Defines the credit item table. Its rows belong to a credit through CreditID and carry quantity,
 * price, markup, tax, DRC, cost and accounts coding for one line. Nothing beyond the constructor
 * and Columns is overridden.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class CreditItem : TableSchemaBase
    {

        public CreditItem() : base(typeof(TCreditItem)) { }


        public override string[,] Columns
        {
            get
            {
                // Price is decimal(20,4), with four places, while Total and TaxAmount keep two. So
                // a price of 0.1234 is kept intact, but a total of 0.1234 is stored as 0.12.
                // ItemOrder is decimal(18,2) rather than int. Description carries the {HTML} token
                // in place of a SQL type.
                return new string[,]
                {
                    { "[CreditID]", "[int] NULL" },
                    { "[ItemDate]", "[datetime] null" },
                    { "[ItemOrder]", "[decimal](18,2) NULL" },
                    { "[PartReference]", "[nvarchar](200) NULL" },
                    { "[Description]", "{HTML}"},
                    { "[Quantity]", "[decimal](18,2) NULL" },
                    { "[QuantityDispatched]", "[decimal](18,2) NULL" },
                    { "[UnitOfSale]", "[int] NULL" },
                    { "[Price]", "[decimal](20,4) NULL" },
                    { "[Markup]", "[decimal](18,2) NULL" },
                    { "[ProductAllocationID]", "[int] NULL" },
                    { "[Total]", "[decimal](18,2) NULL" },
                    { "[TaxCodeID]", "[int] NULL" },
                    { "[TaxRate]", "[decimal](18,2) NULL" },
                    { "[TaxAmount]", "[decimal](18,2) NULL" },
                    { "[TaxAmountNotRounded]", "[decimal](22,6) NULL" },
                    { "[CostFromPOItem]", "[bit] NULL" },
                    { "[CostEach]", "[decimal](18,2) NULL" },
                    { "[SageNominalCode2]", "[nvarchar](8) NULL" },
                    { "[AccountsDepartment]", "[int] NULL" },
                    { "[Sage200CostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200Dept]", "[nvarchar](10) NULL" },
                    { "[GroupID]", "[int] NULL" },
                    { "[Sage50ProjectId]", "[int] NULL" },
                    { "[Sage50ProjectRef]", "[nvarchar](50) NULL" },
                    { "[DRCRate]", "[decimal](18,2) NULL" },
                    { "[DRCAmount]", "[decimal](18,2) NULL" },
                    { "[DRCAmountNotRounded]", "[decimal](22,6) NULL" }
                };
            }
        }
    }
}
