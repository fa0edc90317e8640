/*
 * Declares the verified template category table bound to TVerifiedTemplateCategory. It holds
 * category and parent category IDs as strings, a description, a combined description and
 * serialised parent categories.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class VerifiedTemplateCategory : TableSchemaBase
    {
        public VerifiedTemplateCategory()
            : base(typeof(TVerifiedTemplateCategory))
        {
        }

        /// <summary>
        /// Descriptions are capped at 255 characters, and CombinedDescription at 1000.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[CategoryID]" ,"[nvarchar](50) NULL"},
					{ "[ParentCategoryID]" ,"[nvarchar](50) NULL"},
					{ "[Description]" ,"[nvarchar](255) NULL"},
					{ "[CombinedDescription]" ,"[nvarchar](1000) NULL"},
					{ "[SerialisedParentCategories]" ,"[nvarchar](255) NULL"},
                };
    }
}
