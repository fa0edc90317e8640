/*
 * Declares the tool record table bound to TToolRecord, with a ToolID, an
 * ActionTypeClassificationID and two datetime columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ToolRecord : TableSchemaBase
    {
        public ToolRecord()
            : base(typeof(TToolRecord))
        {
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                    { "[ToolID]",  "[int] NULL" },
                    { "[ActionTypeClassificationID]",  "[int] NULL" },
                    { "[RecordDate]",  "[datetime] NULL" },
                    { "[ActionDate]",  "[datetime] NULL" }
                };
            }
        }
    }
}
