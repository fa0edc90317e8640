/*
 * Declares the TPrintTemplateCategory schema with a single nullable Description column.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintTemplateCategory :  Schemas.TableSchemaBase
    {
        public PrintTemplateCategory()
            : base(typeof(TPrintTemplateCategory))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Description allows up to 255 characters, and this schema declares no other
                // column.
                return new string[,]
                {
                    { "[Description]", "[nvarchar](255) NULL" }
                   
                };
            }
        }
    }
}
