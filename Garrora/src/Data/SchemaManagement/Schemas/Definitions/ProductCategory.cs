
/*
 * Defines the ProductCategory table, bound to TProductCategory, with two nullable columns and
 * IsUsedBySync fixed at true.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductCategory : TableSchemaBase
    {
        #region Constructors
        public override bool IsUsedBySync
        {
            get { return true; }
        }
        public ProductCategory() : base(typeof(TProductCategory))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// ParentID is a nullable int, so the schema itself allows a row with NULL there.
        /// </summary>
        public override string[,] Columns 
        {
            get
            {
                return new string[,] { 
                        { "[ParentID]", "[int] NULL" }, 
                        { "[Description]", "[nvarchar](200) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
