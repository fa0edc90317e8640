/*
 * Describes the sales order table for schema management. The constructor binds it to TSalesOrder.
 * Constraint defines a named key over SONumber and TemplateGUID, and the SQL Server base index is
 * replaced by one built on status flags and SODate. Columns lists every column with its SQL type.
 * Each member builds new objects on every call, so nothing is shared between calls.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SalesOrder : TableSchemaBase
    {
        public SalesOrder()
            : base(typeof(TSalesOrder))
        {
        }

        /// <summary>
        /// Built on DatabaseTable, while the base index below uses StrippedTableName. The key lists
        /// SONumber first and TemplateGUID second.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get
            {
                return new Sql.IndexInfo("C_SONumber", "[SONumber], [TemplateGUID]", "", DatabaseTable, new List<string> {"b4d1fe8b-899d-4336-9863-212f40f4572c"});
            }
        }

        /// <summary>
        /// Replaces the base SQL Server index set with a single BASE_Index. Its key runs Archived,
        /// Deleted, __Draft, then SODate, Queued and IsTemplate. A null StrippedTableName is passed
        /// on as an empty string through the ?? operator.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<Sql.IndexInfo>
            {
                new Sql.IndexInfo("BASE_Index", "Archived, Deleted, __Draft, SODate, Queued, IsTemplate", "", StrippedTableName??"", new List<string> {"2964f3ea-bfba-471e-ab9d-9b37c3564e4e"})      
            };
        }

        public override string[,] Columns
        {
            get
            {
                // SONumber is declared NOT NULL, unlike every other column here, so rows need a
                // value for it. Money columns use decimal(18,2). ExchangeRate and
                // CarriageTaxAmountNotRounded use decimal(22,6), so a value such as 12.345678 fits
                // whole there, while CarriageTaxAmount keeps two places.
                return new string[,] {
                    { "[CompanyID]","[int] NULL" },
                    { "[SOSiteAddressID]","[int] NULL" },
                    { "[SOInvoiceAddressID]","[int] NULL" },
                    { "[DeliveryAddressID]","[int] NULL" },

                    { "[CurrencyID]",  "[int] NULL" },
                    { "[ExchangeRate]",  "[decimal](22,6) NULL" },
                    { "[ExchangeRateDate]", "[datetime] NULL" },

                    { "[SONumber]",  "[int] NOT NULL" },
                    { "[Prefix]",  "[nvarchar](50) NULL" },
                    { "[SODate]",  "[datetime] NULL" },
                    { "[DespatchDate]",  "[datetime] NULL" },
                    { "[OurRef]",  "[nvarchar](200) NULL" },
                    { "[CustomerRef]",  "[nvarchar](200) NULL" },
                    { "[PostedSage]",  "[int] NULL" },
                    { "[PostedSageDate]",  "[datetime] NULL" },
                    { "[Carriage]",  "[decimal](18,2) NULL" },
                    
                    { "[TotalNett]",  "[decimal](18,2) NULL" },
                    { "[TotalTax]",  "[decimal](18,2) NULL" },
                    { "[RoundItemTax]",  "[bit] NULL" },
                    { "[CarriageTaxCodeID]", "[int] NULL" },
                    { "[CarriageTaxRate]",  "[decimal](18,2) NULL" },
                    { "[CarriageTaxAmount]",  "[decimal](18,2) NULL" },
                    { "[CarriageTaxAmountNotRounded]","[decimal](22,6) NULL" },
                    { "[Terms]",  "[int] NULL" },
                    { "[NettMonthly]",  "[bit] NULL" },
                    { "[CategoryClassificationID]",  "[int] NULL" },
                    { "[OrderCancelled]",  "[bit] NULL" },
                    { "[Commissioned]",  "[bit] NULL" },

                    { "[CarriageNominalCode2]",  "[nvarchar](8) NULL" },
                    { "[ResponsibleContactID]",  "[int] NULL" },
                    { "[AutoAllocateStock]",  "[bit] NULL" },

                    { "[v3InvoiceAddress]",  "[nvarchar](255) NULL" },
                    { "[v3DeliveryAddress]",  "[nvarchar](255) NULL" },
                    
                    { "[Sage200CarriageCostCentre]", "[nvarchar](10) NULL"},
                    { "[Sage200CarriageDept]", "[nvarchar](10) NULL"},
                    
                    { "[GroupedView]", "[bit] NULL"},
                    { "[AutoDespatch]", "[bit] NULL"},

                    { "[IsTemplate]","[bit] NULL" },
                    { "[TemplateGUID]","[nvarchar](100) NULL" },
                    { "[TemplateDescription]","[nvarchar](100) NULL" }
                };
            }
        }
    }
}
