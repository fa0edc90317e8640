
/*
 * Defines a second refrigerant allocation table whose columns are copied row for row from
 * RefrigerentAllocation. The constructor binds the row type through the base class, and Columns
 * returns the name and type pairs. Any column change here has to be mirrored in
 * RefrigerentAllocation by hand, since nothing in code ties the two lists together.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Same columns as RefrigerentAllocation, but this table does not override IsUsedBySync.
    /// </summary>
    public class RefrigerentAllocationIncomming : TableSchemaBase
    {
        #region Constructors

        /// <summary>
        /// Binds this schema to the TRefrigerentAllocationIncomming row type through the base
        /// constructor.
        /// </summary>
        public RefrigerentAllocationIncomming() : base(typeof(TRefrigerentAllocationIncomming))
        { }

        #endregion
        #region Public Methods
        /// <summary>
        /// Origin and destination are each a table name plus an integer ID, so one row can link any
        /// two kinds of record without a declared foreign key.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // Amount is decimal(20,4); TransactionGUID groups rows that belong to one
                // transaction, and Commited marks whether a row is final.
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
