
/*
 * Defines the table of usage metric rows. It overrides ApplicationTypes to return an empty list in
 * place of the base list. Columns returns nine nullable columns holding a count, text descriptors
 * and one debug flag.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Usage metric rows; ApplicationTypes returns an empty list.
    /// </summary>
    public class RemoteMetric : TableSchemaBase
    {
        #region Constructors
        /// <summary>
        /// Returns an empty list of required database types.
        /// </summary>
        public override System.Collections.Generic.List<eDatabaseTypeRequired> ApplicationTypes
        {
            get
            {
                // A new empty list is built on each read, so any loop over it runs zero times.
                return new System.Collections.Generic.List<eDatabaseTypeRequired>()
                {};
            }
        }
        public RemoteMetric() : base(typeof(TRemoteMetric))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // Version, BuildInfo and Hash are free text of up to 200 characters, not numbers,
                // so comparing versions here is a string comparison.
                return new string[,] {
                    { "[Count]", "[int] NULL"}, 
                    { "[Description]", "[nvarchar](200) NULL" }, 
                    { "[Customer]", "[nvarchar](200) NULL" }, 
                    { "[Version]", "[nvarchar](200) NULL" }, 
                    { "[BuildInfo]", "[nvarchar](200) NULL" }, 
                    { "[Debug]", "[bit] NULL" }, 
                    { "[Hash]", "[nvarchar](200) NULL" }, 
                    { "[MachineName]", "[nvarchar](200) NULL" },
                    { "[WindowsUser]", "[nvarchar](200) NULL" }
                }; 
            }
        }
        #endregion
    }
}
