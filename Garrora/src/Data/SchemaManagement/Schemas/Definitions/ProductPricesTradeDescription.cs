
/*
 * Defines a one-column table layout. The constructor hands the row type to TableSchemaBase, and
 * Columns supplies a single nullable description column.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Named trade price bands that ProductPricesTrade rows reference through DescriptionID.
    /// </summary>
    public class ProductPricesTradeDescription : TableSchemaBase
    {
        #region Constructors
        public ProductPricesTradeDescription() : base(typeof(TProductPricesTradeDescription))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // A new array is built on each read, so a caller that edits it cannot change later
                // results.
                return new string[,] {
                    { "[Description]", "[nvarchar](100) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
