
/*
 * Describes a table of twelve nullable columns for TActionRecipient through the base constructor.
 * It overrides neither Constraint nor GetExtraIndexes.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ActionRecipient : TableSchemaBase
    {
        public ActionRecipient() : base(typeof(TActionRecipient))
        {

        }

        /// <summary>
        /// Each row pairs a bracketed column name with its SQL type text. The three nvarchar(255)
        /// recipient fields and InternalLookUpRecipient take at most 255 characters each.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[ActionID]",  "[int] NULL" },
                { "[ContactID]",  "[int] NULL" },
                { "[ContactItemID]",  "[int] NULL" },
                { "[UserID]",  "[int] NULL" },
                { "[GroupID]",  "[int] NULL" },
                { "[RecipientSiteOrCompany]",  "[nvarchar](255) NULL" },
                { "[RecipientDisplayName]",  "[nvarchar](255) NULL" },
                { "[RecipientCustomContactInfo]",  "[nvarchar](255) NULL" },
                { "[UseCustomRecipent]",  "[bit] NULL" },
                { "[InternalLookUpRecipient]",  "[nvarchar](255) NULL" },
                { "[MSTeamsWebHookID]",  "[int] NULL" },
                { "[ContactTypeID]",  "[int] NULL" },
        };
    }
}
