/*
 * Declares the TPrintDocumentBuilder schema with a single nullable Description column of up to 255
 * characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintDocumentBuilder :  Schemas.TableSchemaBase
    {
        public PrintDocumentBuilder()
            : base(typeof(TPrintDocumentBuilder))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // The array has one row, so Columns.GetLength(0) is 1 for this schema.
                return new string[,]
                {
                    { "[Description]", "[nvarchar](255) NULL" }
                   
                };
            }
        }
    }
}
