/*
 * Defines the ProductLocationLink table, bound to TProductLocationLink, with five nullable columns
 * and a constraint named C_PRODUCTLOCATIONLINK over ProductID and ProductLocationID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductLocationLink : TableSchemaBase
    {
        #region Constructors
        public ProductLocationLink() : base(typeof(TProductLocationLink))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Built anew on each read against DatabaseTable with an empty third text; both key columns
        /// are declared in Columns, so a rename must change both places together.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get
            {
                return new Sql.IndexInfo("C_PRODUCTLOCATIONLINK", "[ProductID], [ProductLocationID]", "", DatabaseTable, new List<string>() { "597ee367-530f-4740-aed5-2bf43bc8d07f" });
            }
        }
        /// <summary>
        /// ReOrderLevel and ReOrderQty keep two decimals, so 7.005 is stored as 7.01.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[ProductID]", "[int] NULL" }, 
                    { "[ProductLocationID]", "[int] NULL" }, 
                    { "[BINRef]", "[nvarchar](50) NULL" }, 
                    { "[ReOrderLevel]", "[decimal](18,2) NULL" }, 
                    { "[ReOrderQty]", "[decimal](18,2) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
