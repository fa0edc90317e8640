
/*
 * Declares the TPrintDocumentBuilderItem schema, whose rows link a TemplateID and DocumentID with
 * a PrintIndex and an Include bit.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintDocumentBuilderItem :  Schemas.TableSchemaBase
    {
        public PrintDocumentBuilderItem()
            : base(typeof(TPrintDocumentBuilderItem))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // PrintIndex is an int and Include is a nullable bit, so a row can leave its
                // inclusion unset.
                return new string[,]
                {
                    { "[TemplateID]", "[int] NULL" },
                    { "[DocumentID]", "[int] NULL" },
                    { "[PrintIndex]", "[int] NULL" },
                    { "[Include]", "[bit] NULL" }
                };
            }
        }
    }
}
