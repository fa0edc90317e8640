
/*
 * Defines a five-column table with a ProjectID column plus description, name, reference and status
 * text, all nullable.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Projects kept for Sage 50, linked by ProjectID.
    /// </summary>
    public class Sage50Project : TableSchemaBase
    {
        #region Constructors
        public Sage50Project() : base(typeof(TSage50Project))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // Ref and Status are limited to nvarchar(50), while Description and Name allow 255
                // characters; longer values will not fit.
                return new string[,] {
                    { "[ProjectID]", "[int] NULL" }, 
                    { "[Description]", "[nvarchar](255) NULL" }, 
                    { "[Name]", "[nvarchar](255) NULL" }, 
                    { "[Ref]", "[nvarchar](50) NULL" }, 
                    { "[Status]", "[nvarchar](50) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
