
/*
 * Describes the document table for TDocument, with 20 nullable columns and no index overrides.
 * Among them are a varbinary(MAX) Data column, a FileLocation string and several flag and status
 * columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Document : TableSchemaBase
    {
        public Document() : base(typeof(TDocument))
        {

        }

        /// <summary>
        /// varbinary(MAX) holds up to 2,147,483,647 bytes, the same ceiling as the int
        /// EmbeddedFileSize, so any length that fits Data also fits that count. FileLocation and
        /// Description_Formatted are nvarchar(MAX), which SQL Server does not accept as index key
        /// columns.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[ForeignID]", "[int] NULL" },
                { "[ForeignTable]", "[nvarchar](100) NULL" },
                { "[ForeignGrouping]", "[int] NULL" },
                { "[Filename]", "[nvarchar](200) NULL" },
                { "[Description]", "[nvarchar](200) NULL" },
                { "[Data]", "[varbinary](MAX) NULL" },
                { "[EmbeddedFileSize]", "[int] NULL" },
                { "[FileLocation]", "[nvarchar](MAX) NULL" },
                { "[IsDefault]", "[bit] NULL" },
                { "[IsFolder]", "[bit] NULL" },
                { "[DeletedFromFTP]", "[bit] NULL" },
                { "[DocumentRef]", "[nvarchar](100) NULL" },
                { "[AvailableInRemote]", "[bit] NULL" },
                { "[Reads]", "[int] NULL" },
                { "[DocumentType]", "[int] NULL" },
                { "[CloudStorageStatus]", "[int] NULL" },
                { "[CloudStorageOrigin]", "[int] NULL" },
                { "[StatusClassificationID]", "[int] NULL" },
                { "[Description_Formatted]", "[nvarchar](max) NULL" },
                { "[IncludeInPrint]", "[bit] NULL" }
        };
    }
}
