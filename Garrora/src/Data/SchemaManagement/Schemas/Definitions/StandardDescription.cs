/*
 * Declares the table bound to TStandardDescription, with a Title, an ItemType and a Description.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StandardDescription : TableSchemaBase
    {
        public StandardDescription()
            : base(typeof(TStandardDescription))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Description uses ntext here rather than the {HTML} token.
                return new string[,] { 
                    { "[Title]",  "[nvarchar](200) NULL" },
                    { "[Description]", "[ntext] NULL" }, 
                    { "[ItemType]", "[nvarchar](150) NULL" },

                };
            }
        }
    }
}
