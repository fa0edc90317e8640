
/*
 * Defines the contract product table. Each row ties a ContractID to a ProductID with quantity,
 * prices, cost, currency and tax code. No constraint or index is overridden.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContractProduct : TableSchemaBase
    {

        public ContractProduct() : base(typeof(TContractProduct)) { }

        public override string[,] Columns
        {
            get
            {
                // Qty, PriceEach and CostEach are decimal(18,2), so a quantity of 1.125 is stored
                // as 1.13. Description carries the {HTML} token.
                return new string[,]
                {
                    { "[ContractID]", "[int] NULL" },
                    { "[ProductID]", "[int] NULL" },
                    { "[Qty]", "[decimal](18,2) NULL" },
                    { "[IsCustom]", "[bit] NULL" },
                    { "[Description]", "{HTML}"  },
                    { "[PriceEach]", "[decimal](18,2) NULL" },
                    { "[CostEach]", "[decimal](18,2) NULL" },
                    { "[ProductCode]", "[nvarchar](100) NULL" },
                    { "[CurrencyID]", "[int] NULL" },
                    { "[TaxCode]", "[int] NULL" }
                };
            }
        }
    }
}
