
/*
 * Defines the communication template table's schema by passing TCommunicationTemplate to the base
 * and listing each column's SQL type text. It adds no constraint or extra index of its own.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class CommunicationTemplate : TableSchemaBase
    {

        public CommunicationTemplate() : base(typeof(TCommunicationTemplate)) { }


        public override string[,] Columns
        {
            get
            {
                // MessageBody carries the {HTML} token in place of a SQL type, while every other
                // row gives an explicit nullable type. DocumentIDs and PrintTemplateIDs are
                // strings of up to 255 characters, not integer columns.
                return new string[,]
                {
                    { "[MessageBody]", "{HTML}" },
                    { "[ModuleType]", "[nvarchar](50) NULL" },
                    { "[Title]", "[nvarchar](255) NULL" },
                    { "[Subject]", "[nvarchar](200) NULL" },
                    { "[FromAddress]", "[nvarchar](200) NULL" },
                    { "[CommunicationType]", "[int] NULL" },
                    { "[Office365EventType]", "[nvarchar](50) NULL" },
                    { "[IsObjectTreeFormat]", "[bit] NULL" },
                    { "[PCNBaseType]", "[nvarchar](150) NULL" },
                    { "[PCNContext]", "[nvarchar](200) NULL" },
                    { "[DocumentIDs]", "[nvarchar](255) NULL" },
                    { "[PrintTemplateIDs]", "[nvarchar](255) NULL" }
                };
            }
        }
    }
}
