/*
 * Declares the tax code table bound to TTaxCode. Constraint names a key on Code, and Columns lists
 * name and SQL type pairs grouped by the inline comments. Both members build new objects on every
 * call.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class TaxCode : TableSchemaBase
    {
        public TaxCode()
            : base(typeof(TTaxCode))
        {
        }

        public override Sql.IndexInfo Constraint
        {
            get
            {
                // The constraint covers Code alone, which is an int column in Columns.
                return new Sql.IndexInfo("C_TaxCode", "[Code]", "", DatabaseTable, new List<string> {"cad31200-7a96-43a6-be98-2e178b5bd614"});
            }
        }


        public override string[,] Columns
        {
            get
            {
                // The external identifiers under the QB, Xero and QBO comments are all stored as
                // nvarchar text. TaxRate and DRCRate both use decimal(18,2), so a rate such as
                // 20.00 keeps two places.
                return new string[,]
                {
                    { "[Code]",  "[int] NULL" },
                    { "[Description]",  "[nvarchar](50) NULL" },
                    { "[TaxRate]",  "[decimal](18,2) NULL" },
                    { "[InUse]",  "[bit] NULL" },

                    // QB 
                    { "[QBListID]", "[nvarchar](50) NULL" },
                    { "[QBDescription]", "[nvarchar](50) NULL" },

                    // Xero
                    { "[XeroTaxTypeSales]",  "[nvarchar](30) NULL" },
                    { "[XeroTaxTypeDescriptionSales]",  "[nvarchar](50) NULL" },
                    { "[XeroTaxTypePurchases]",  "[nvarchar](30) NULL" },
                    { "[XeroTaxTypeDescriptionPurchases]",   "[nvarchar](50) NULL" },

                    // QBO
                    { "[QBOSalesTaxCodeID]",   "[nvarchar](50) NULL" },
                    { "[QBOSalesTaxRateID]",   "[nvarchar](50) NULL" },
                    { "[QBOPurchaseTaxCodeID]",   "[nvarchar](50) NULL" },
                    { "[QBOPurchaseTaxRateID]",   "[nvarchar](50) NULL" },

                    { "[DRC]",   "[bit] NULL" },
                    { "[DRCRate]",   "[decimal](18,2) NULL" },
                };
            }
        }
    }
}
