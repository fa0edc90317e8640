
/*
 * Describes the table for TImportMapping with a Category, an nvarchar(max) MappingName and an
 * ObjectType. The two short fields are capped at 50 characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ImportMapping : TableSchemaBase
    {
        public ImportMapping() : base(typeof(TImportMapping))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[Category]", "[nvarchar](50) NULL" },
                { "[MappingName]", "[nvarchar](max) NULL" },
                { "[ObjectType]", "[nvarchar](50) NULL" }
        };
    }
}
