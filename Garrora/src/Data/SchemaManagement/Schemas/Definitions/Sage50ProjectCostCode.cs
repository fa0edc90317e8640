
/*
 * Defines a three-column cost code table with a CostCodeID column, shaped like Sage50Project
 * without Name and Status.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Project cost codes kept for Sage 50.
    /// </summary>
    public class Sage50ProjectCostCode : TableSchemaBase
    {
        #region Constructors
        public Sage50ProjectCostCode() : base(typeof(TSage50ProjectCostCode))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // Ref keeps the same nvarchar(50) limit as Sage50Project.Ref, so references copied
                // between the two tables fit.
                return new string[,] {
                    { "[CostCodeID]", "[int] NULL" }, 
                    { "[Description]", "[nvarchar](255) NULL" }, 
                    { "[Ref]", "[nvarchar](50) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
