
/*
 * Describes the table for TImportMappingColumn: an ImportMappingID, nvarchar(max) UserColumn and
 * GarroraColumn, a Position, and ValueConversions text.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ImportMappingColumn : TableSchemaBase
    {
        public ImportMappingColumn() : base(typeof(TImportMappingColumn))
        {

        }

        /// <summary>
        /// ValueConversions is ntext, which SQL Server cannot use as an index key or compare with
        /// =.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[ImportMappingID]", "[int] NULL" },
                { "[UserColumn]", "[nvarchar](max) NULL" },
                { "[GarroraColumn]", "[nvarchar](max) NULL" },
                { "[Position]", "[int] NULL" },
                { "[ValueConversions]", "[ntext] NULL" }
        };
    }
}
