/*
 * Declares the four nullable columns of the TMailMergeTableColumn schema as name and SQL type
 * pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class MailMergeTableColumn : Schemas.TableSchemaBase
    {
        public MailMergeTableColumn()
            : base(typeof(TMailMergeTableColumn))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Each read of Columns builds a new array, so a caller that edits the result does
                // not change what later reads return.
                return new string[,]
                {
                    { "[PropertyName]", "[nvarchar](255) NULL" },
                    { "[BaseObject]", "[nvarchar](255) NULL" },
                    { "[DisplayColumn]", "[bit] NULL" },
                    { "[Ordering]", "[int] NULL" },
                };
            }
        }
    }
}
