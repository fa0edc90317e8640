
/*
 * Declares the fifteen nullable columns of the TPrintTemplate schema: descriptive text, a
 * compressed script, category, type and version numbers, a preview path, a sync guid and six bit
 * options.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintTemplate :  Schemas.TableSchemaBase
    {
        public PrintTemplate()
            : base(typeof(TPrintTemplate))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // CompressedScript is varbinary(MAX), as in PrintCustomModule. The six bit columns
                // are nullable, so each can be unset as well as true or false. Category is an int,
                // while Type is text up to 50 characters.
                return new string[,]
                {
                    { "[Category]", "[int] NULL" },
                    { "[Description]", "[nvarchar](255) NULL" },
                    { "[CompressedScript]", "[varbinary](MAX) NULL" },
                    { "[Title]", "[nvarchar](100) NULL" },
                    { "[IsSystemTemplate]", "[bit] NULL" },
                    { "[Type]", "[nvarchar](50) NULL" },
                    { "[IsDefault]", "[bit] NULL" },
                    { "[AllowInRemote]", "[bit] NULL" },
                    { "[TemplateVersion]", "[int] NULL" },
                    { "[IsCertificateTemplate]", "[bit] NULL" },
                    { "[DRC]", "[bit] NULL" },
                    { "[HasImageProcessRun]", "[bit] NULL" },
                    { "[TemplateEditorVersion]", "[int] NULL" },
                    { "[RelativePreviewFilePath]", "[nvarchar](255) NULL" },
                    { "[ServerSyncGUID]", "[nvarchar](100) NULL" },
                };
            }
        }
    }
}
