
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Refrigerant types with global warming potential and display order.
    /// </summary>
    public class RefrigerentType : TableSchemaBase
    {
        #region Constructors
        /// <summary>
        /// Returns true, which marks the table as included in sync.
        /// </summary>
        public override bool IsUsedBySync
        {
            get { return true; }
        }
        public RefrigerentType() : base(typeof(TRefrigerentType))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // "[nvarchar](100)" has a space before the length; SQL Server accepts it, but any
                // text comparison against the stored type would see it as different.
                return new string[,] {
                    { "[Description]", "[nvarchar](100) NULL" }, 
                    { "[ItemOrder]", "[int] NULL" }, 
                    { "[Colour]", "[int] NULL" }, 
                    { "[GWP]", "[decimal](18,2) NULL" }, 
                    { "[Show]", "[bit] NULL" }, 
                    { "[IsSystem]", "[bit] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
