/*
 * Declares the table bound to TSynchronizeData, listing nullable columns with their SQL types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SynchronizeData : TableSchemaBase
    {
        public SynchronizeData()
            : base(typeof(TSynchronizeData))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // NewID and OldID sit beside NewGrouping, OldGrouping and a TableName of up to 200
                // characters. ConstraintError and Processed are nullable bits.
                return new string[,] {
                    { "[NewID]",  "[int] NULL" },
                    { "[OldID]",  "[int] NULL" },
                    { "[NewGrouping]",  "[int] NULL" },
                    { "[OldGrouping]",  "[int] NULL" }, 
                    { "[TableName]",  "[nvarchar](200) NULL" }, 
                    { "[ConstraintError]",  "[bit] NULL" }, 
                    { "[Processed]",  "[bit] NULL" }
                };
            }
        }
    }
}
