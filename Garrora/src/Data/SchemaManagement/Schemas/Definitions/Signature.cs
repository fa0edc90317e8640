/*
 * Declares the signature table bound to TSignature, with Columns returning name and SQL type
 * pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Signature : TableSchemaBase
    {
        public Signature()
            : base(typeof(TSignature))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // SignatureData is varbinary(MAX) for raw bytes. Latitude and Longitude keep six
                // decimal places with decimal(18,6), enough for a value such as 51.507351.
                return new string[,] {
                    { "[SignatureName]",  "[nvarchar](200) NULL" },
                    { "[SignatureDate]",  "[datetime] NULL" },
                    { "[SignatureData]",  "[varbinary](MAX) NULL" },
                    { "[ForeignID]",  "[int] NULL" },
                    { "[ForeignTable]",  "[nvarchar](50) NULL" }, 
                    { "[IsFromRemote]",  "[bit] NULL" }, 
                    { "[Latitude]",  "[decimal](18,6) NULL" }, 
                    { "[Longitude]",  "[decimal](18,6) NULL" }
                };
            }
        }
    }
}
