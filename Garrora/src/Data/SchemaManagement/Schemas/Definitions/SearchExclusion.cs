
/*
 * Declares a two-column table of TableName and ColumnName pairs bound to TSearchExclusion, with no
 * constraint or extra index declared here.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Table and column pairs listed here are excluded from search.
    /// </summary>
    public class SearchExclusion : TableSchemaBase
    {
        #region Constructors

        public SearchExclusion() : base(typeof(TSearchExclusion))
        { }

        #endregion
        #region Public Methods

        public override string[,] Columns
        {
            get
            {
                // Both names allow 200 characters and NULL, so a row may leave either one empty.
                return new string[,] 
                {
                    { "[TableName]", "[nvarchar](200) NULL" } 
                    , { "[ColumnName]", "[nvarchar](200) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
