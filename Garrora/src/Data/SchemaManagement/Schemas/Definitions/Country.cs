
/*
 * Defines the country table's schema with two nullable columns: a Description of up to 100
 * characters and a Code of at most three characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Country : TableSchemaBase
    {

        public Country() : base(typeof(TCountry)) { }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[Description]", "[nvarchar](100) NULL" },
                    { "[Code]", "[nvarchar](3) NULL" }
                };
            }
        }
    }
}
