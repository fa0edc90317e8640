
/*
 * Defines a three-column table that stores one binary layout blob against a UserID and an item
 * GUID held as text.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Binary layout data saved for each user and item GUID.
    /// </summary>
    public class RemoteLayout : TableSchemaBase
    {
        #region Constructors
        public RemoteLayout() : base(typeof(TRemoteLayout))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // LayoutData is varbinary(MAX), so the bytes are stored as given and must be read
                // back in the same format.
                return new string[,] {
                    { "[UserID]", "[int] NULL" }, 
                    { "[ItemGUID]", "[nvarchar](100) NULL" }, 
                    { "[LayoutData]", "[varbinary](MAX) NULL" } 
                }; 
            }
        }
        #endregion
    }
}
