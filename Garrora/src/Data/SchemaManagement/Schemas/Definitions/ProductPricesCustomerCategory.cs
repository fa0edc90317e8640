/*
 * Defines the ProductPricesCustomerCategory table for TProductPricesCustomerCategory, with four
 * nullable columns and a constraint named C_PRODUCT_PRICES_CUSTOMER_CATEGORY over CustomerID and
 * ProductCategoryID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductPricesCustomerCategory : TableSchemaBase
    {
        #region Constructors
        public ProductPricesCustomerCategory() : base(typeof(TProductPricesCustomerCategory))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a new IndexInfo on each read, built against DatabaseTable with an empty third
        /// text and a one-item identifier list.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get 
            {
                return new Sql.IndexInfo("C_PRODUCT_PRICES_CUSTOMER_CATEGORY", "[CustomerID], [ProductCategoryID]", "", DatabaseTable, new List<string>() { "1fba6d14-ab67-4c3b-80e6-d07b818623a3" });
            }
        }
        /// <summary>
        /// CalcFromBasePrice is a nullable bit, so it holds 0, 1 or NULL.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[CustomerID]", "[int] NULL" }, 
                    { "[ProductCategoryID]", "[int] NULL" }, 
                    { "[Markup]", "[decimal](18,2) NULL" }, 
                    { "[CalcFromBasePrice]", "[bit] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
