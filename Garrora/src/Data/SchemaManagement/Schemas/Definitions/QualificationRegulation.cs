/*
 * Declares the qualification regulation table, bound to TQualificationRegulation, as a nullable
 * description and URL of up to 255 characters each.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class QualificationRegulation : TableSchemaBase
    {
        public QualificationRegulation()
            : base(typeof(TQualificationRegulation))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[Description]" ,"[nvarchar](255) NULL"},
					{ "[URL]" ,"[nvarchar](255) NULL"},
                };
    }
}
