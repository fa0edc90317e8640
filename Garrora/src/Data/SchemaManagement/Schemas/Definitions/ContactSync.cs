
/*
 * Defines the contact sync table. It records a ContactID against a foreign row and object,
 * together with local and cloud status text and a SyncFlavour. Only the constructor and Columns
 * are overridden.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContactSync : TableSchemaBase
    {
        public ContactSync() : base(typeof(TContactSync)) { }

        public override string[,] Columns
        {
            get
            {
                // Status and CloudStatus are stored as text of up to 100 characters, not integers.
                return new string[,] {
                    { "[ContactID]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignGrouping]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[ForeignObject]", "[nvarchar](100) NULL" },
                    { "[Status]", "[nvarchar](100) NULL" },
                    { "[CloudStatus]", "[nvarchar](100) NULL" },
                    { "[SyncFlavour]", "[nvarchar](255) NULL" }
                };
            }
        }
    }
}
