/*
 * Declares the table bound to TSignatureInstance, listing its columns with their SQL types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SignatureInstance : TableSchemaBase
    {
        public SignatureInstance()
            : base(typeof(TSignatureInstance))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // CheckData is the only varchar column here rather than nvarchar, so it holds
                // non-Unicode text of up to 255 characters.
                return new string[,] {
                    { "[SignatureID]",  "[int] NULL" },
                    { "[OwnerID]",  "[int] NULL" },
                    { "[CheckData]",  "[varchar](255) NULL" },
                    { "[ForeignID]",  "[int] NULL" },
                    { "[ForeignTable]",  "[nvarchar](50) NULL" }, 
                    { "[Locked]", "[bit] NULL" },
                    { "[InstanceDate]", "[datetime] NULL" }
                };
            }
        }
    }
}
