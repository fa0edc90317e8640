
/*
 * Declares the TPrintCustomModule schema: a compressed script alongside a module title, version
 * number and type.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PrintCustomModule :  Schemas.TableSchemaBase
    {
        public PrintCustomModule()
            : base(typeof(TPrintCustomModule))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // CompressedScript is varbinary(MAX), so it holds raw bytes of any length rather
                // than text. ModuleVersion is a plain int.
                return new string[,]
                {
                    { "[CompressedScript]", "[varbinary](MAX) NULL" },
                    { "[ModuleTitle]", "[nvarchar](255) NULL" },
                    { "[ModuleVersion]", "[int] NULL" },
                    { "[ModuleType]", "[nvarchar](255) NULL" }
                };
            }
        }
    }
}
