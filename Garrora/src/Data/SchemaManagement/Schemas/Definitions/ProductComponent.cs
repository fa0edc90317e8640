
/*
 * Defines the ProductComponent table, bound to TProductComponent, as three nullable columns; it
 * adds no constraint and leaves IsUsedBySync to the base class.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductComponent : TableSchemaBase
    {
        #region Constructors
        public ProductComponent() : base(typeof(TProductComponent))
        { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Quantity is decimal(18,2), so 0.125 is stored as 0.13.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,] 
                { 
                        { "[ParentProductID]", "[int] NULL" }
                        , { "[ChildProductID]", "[int] NULL" }
                        , { "[Quantity]", "[decimal](18,2) NULL" }
                }; 
            }
        }
        #endregion
    }
}
