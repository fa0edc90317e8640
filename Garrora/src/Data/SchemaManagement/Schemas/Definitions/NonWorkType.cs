/*
 * Declares the TNonWorkType schema with three nullable columns: an IsPaid bit, a Description of up
 * to 50 characters and a Colour int.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class NonWorkType : Schemas.TableSchemaBase
    {
        public NonWorkType()
            : base(typeof(TNonWorkType))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Colour is an int column, so a colour has to be written to it as a number, not as
                // text.
                return new string[,]
                {
                    { "[IsPaid]", "[bit] NULL" },
                    { "[Description]", "[nvarchar](50) NULL" },
                    { "[Colour]", "[int] NULL" },
                };
            }
        }
    }
}
