
/*
 * Defines the RefrigerentAllocation table for TRefrigerentAllocation as seventeen nullable columns
 * and reports true for IsUsedBySync.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class RefrigerentAllocation : TableSchemaBase
    {
        #region Constructors
        public override bool IsUsedBySync
        {
            get { return true; }
        }
        public RefrigerentAllocation() : base(typeof(TRefrigerentAllocation))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Amount keeps four decimals, so 1.23456 is stored as 1.2346. OriginTable and
        /// DestinationTable each pair text of up to 150 characters with an int, and
        /// LocationForeignTable allows 200. TransactionGUID is text of up to 200 characters, not a
        /// uniqueidentifier. AllocationNotes is ntext, which SQL Server does not accept as an index
        /// key column.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                        { "[Amount]", "[decimal](20,4) NULL" }, 
                        { "[OriginTable]", "[nvarchar](150) NULL" }, 
                        { "[OriginID]", "[int] NULL" }, 
                        { "[DestinationTable]", "[nvarchar](150) NULL" }, 
                        { "[DestinationID]", "[int] NULL" }, 
                        { "[TransactionGUID]", "[nvarchar](200) NULL" }, 
                        { "[TransactionType]", "[int] NULL" }, 
                        { "[TransactionGroupingType]", "[int] NULL" }, 
                        { "[CorrectionReason]", "[int] NULL" }, 
                        { "[AllocationNotes]", "[ntext] NULL" }, 
                        { "[AllocationDate]", "[datetime] NULL" }, 
                        { "[Commited]", "[bit] NULL" }, 
                        { "[EngineerID]", "[int] NULL" }, 
                        { "[LocationID]", "[int] NULL" }, 
                        { "[LocationForeignTable]", "[nvarchar](200) NULL" }, 
                        { "[RefrigerentTypeID]", "[int] NULL" }, 
                        { "[JobID]", "[int] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
