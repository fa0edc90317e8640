/*
 * Defines the Product table for schema management as a TableSchemaBase subclass tied to TProduct.
 * Its members only return fixed data: the column names with their SQL type text, a constraint over
 * ProductCode and ProductCodeKey, and one SQL Server base index. It also reports true for
 * IsUsedBySync. Each read or call builds new objects, so callers share no state and may change
 * what they receive.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Product : TableSchemaBase
    {
        #region Constructors
        public override bool IsUsedBySync
        {
            get { return true; }
        }
        /// <summary>
        /// Hands the TProduct type to TableSchemaBase; the class holds no fields, so construction
        /// does nothing more.
        /// </summary>
        public Product() : base(typeof(TProduct))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Builds a new IndexInfo named C_PRODUCT on every read, against DatabaseTable, with an
        /// empty third text and a one-item list holding a fixed identifier string.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get 
            {
                // Both listed columns must keep the names used in Columns; renaming either there
                // without changing this text leaves the constraint naming a column the table
                // lacks.
                return new Sql.IndexInfo("C_PRODUCT", "[ProductCode], [ProductCodeKey]", "", DatabaseTable, new List<string>() { "4a372fb0-72d6-4631-88bc-69ade2fb8017" });
            }
        }

        /// <summary>
        /// Supplies the single base index, BASE_Index. The table name comes from StrippedTableName,
        /// and a null value becomes an empty string instead of reaching IndexInfo as null. Unlike
        /// the constraint, this column list is unbracketed.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<Garrora.Data.Sql.IndexInfo>()
            {
                new Sql.IndexInfo("BASE_Index", "ProductCategoryID, Archived, Deleted, __Draft, Queued", "", StrippedTableName ?? "", new List<string>() { "e60af487-758d-465d-b25c-214a67129341" })
            };
        }
        /// <summary>
        /// Each row pairs a bracketed column name with its SQL type text, and every column is NULL.
        /// Worked case: decimal(20,4) keeps 4 decimals, so 12.34567 is stored as 12.3457, and
        /// decimal(22,6) on LastCostExchangeRate turns 1.1234567 into 1.123457. The nvarchar(8)
        /// nominal code columns take at most 8 characters.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] 
                {
                    { "[ProductCategoryID]", "[int] NULL" }, 
                    { "[CurrencyID]", "[int] NULL" }, 
                    { "[Description]", "[nvarchar](200) NULL" }, 
                    { "[PackageDescription]", "[nvarchar](200) NULL" }, 
                    { "[SupplierRef]", "[nvarchar](200) NULL" }, 
                    { "[PhysicalQuantity]", "[decimal](18,2) NULL" }, 
                    { "[AvailableQuantity]", "[decimal](18,2) NULL" }, 
                    { "[DispatchedQuantity]", "[decimal](18,2) NULL" }, 
                    { "[ProductCode]", "[nvarchar](100) NULL" }, 
                    { "[TaxCodeID]", "[int] NULL" }, 
                    { "[WeightValue]", "[decimal](18,2) NULL" }, 
                    { "[WeightUnit]", "[nvarchar](20) NULL" }, 
                    { "[UnitOfSale]", "[int] NULL" }, 
                    { "[ProductType]", "[nvarchar](20) NULL" }, 
                    { "[BasePrice]", "[decimal](20,4) NULL" }, 
                    { "[Markup]", "[decimal](18,2) NULL" }, 
                    { "[Discount]", "[decimal](18,2) NULL" }, 
                    { "[FixedSellingPrice]", "[bit] NULL" }, 
                    { "[SellPrice]", "[decimal](20,4) NULL" }, 
                    { "[CommissionRate]", "[decimal](18,2) NULL" }, 
                    { "[Barcode]", "[nvarchar](50) NULL" }, 
                    { "[SageDescription]", "[nvarchar](255) NULL" }, 
                    { "[SageDepartment]", "[int] NULL" }, 
                    { "[QBListID]", "[nvarchar](50) NULL" },
                    { "[SalesNominalCode2]", "[nvarchar](8) NULL" }, 
                    { "[PurchaseNominalCode2]", "[nvarchar](8) NULL" }, 
                    { "[AccountsDepartment]", "[int] NULL" }, 
                    { "[ManufacturersRef]", "[nvarchar](50) NULL" }, 
                    { "[LastCostCurrencyID]", "[int] NULL" }, 
                    { "[LastCost]", "[decimal](20,4) NULL" }, 
                    { "[LastCostCurrencyFormat]", "[nvarchar](50) NULL" }, 
                    { "[LastCostExchangeRate]", "[decimal](22,6) NULL" }, 
                    { "[LastCostPOID]", "[int] NULL" }, 
                    { "[LastCostPODate]", "[datetime] NULL" }, 
                    { "[AutoUpdateLastCost]", "[bit] NULL" },
                    { "[Sage200SalesCostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200SalesDept]", "[nvarchar](10) NULL" },
                    { "[Sage200PurchaseCostCentre]", "[nvarchar](10) NULL" },
                    { "[Sage200PurchaseDept]", "[nvarchar](10) NULL" },
                    { "[LastCostUnitOfPurchase]", "[int] NULL" },
                    { "[ProductCodeKey]", "[nvarchar](50) NULL" }
                }; 
            }
        }
        #endregion
    }
}
