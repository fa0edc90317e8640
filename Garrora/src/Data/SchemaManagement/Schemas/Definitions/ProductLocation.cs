
/*
 * Defines the ProductLocation table, bound to TProductLocation, as five nullable columns with no
 * constraint or extra index.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductLocation : TableSchemaBase
    {
        #region Constructors
        public ProductLocation() : base(typeof(TProductLocation))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// ForeignID and ForeignTable pair an int with text of up to 100 characters; LocationType
        /// allows at most 20 characters.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[ParentID]", "[int] NULL" }, 
                    { "[Description]", "[nvarchar](200) NULL" }, 
                    { "[ForeignID]", "[int] NULL" }, 
                    { "[ForeignTable]", "[nvarchar](100) NULL" }, 
                    { "[LocationType]", "[nvarchar](20) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
