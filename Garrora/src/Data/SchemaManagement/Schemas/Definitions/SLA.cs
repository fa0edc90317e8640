/*
 * Declares the table tied to TSLA: the constructor hands that type to TableSchemaBase, and Columns
 * returns each column name next to its bracketed SQL type, with every column nullable.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SLA : TableSchemaBase
    {
        public SLA()
            : base(typeof(TSLA))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // A new array is built on every get, so changing a returned array does not change
                // what later reads return.
                return new string[,] {
                    { "[ContractID]", "[int] NULL" },
                    { "[Title]", "[nvarchar](200) NULL" },
                    { "[ForignTable]", "[nvarchar](100) NULL" },
                    { "[ForignProperty]", "[nvarchar](100) NULL" },
                    { "[ForeignPropertyValue]", "[nvarchar](100) NULL" },
                    { "[SLAType]", "[int] NULL" },
                    { "[SLAValue]", "[nvarchar](100) NULL" },
                    { "[TriggerValue]", "[nvarchar](100) NULL" } 
                };
            }
        }
    }
}
