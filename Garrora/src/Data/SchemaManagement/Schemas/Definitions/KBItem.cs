/*
 * Declares the six columns of the schema built on TKBItem, pairing each bracketed column name with
 * its SQL type.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class KBItem : Schemas.TableSchemaBase
    {
        public KBItem()
            : base(typeof(TKBItem))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Description and Resolution carry the token {HTML} in place of a bracketed SQL
                // type, so those two entries cannot be read as literal type text like the rest.
                return new string[,]
                {
                    { "[Title]", "[nvarchar](100) NULL" },
                    { "[Description]", "{HTML}" },
                    { "[Resolution]", "{HTML}" },
                    { "[KBGroupingID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[ForeignID]", "[int] NULL" },
                };
            }
        }
    }
}
