
/*
 * Declares the user layout table bound to TUserLayout: per-user grid control layouts stored as
 * binary data, with flags, a context, XML text and a layout version.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserLayout : TableSchemaBase
    {

        public UserLayout() : base(typeof(TUserLayout))
        {

        }

        /// <summary>
        /// LayoutData is varbinary(MAX), and FoxyXML uses the non-Unicode text type.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[UserID]","[int] NULL"},
					{ "[GridControl]","[nvarchar](500) NULL"},
					{ "[LayoutData]","[varbinary](MAX) NULL"},
					{ "[IsFoxy]","[bit] NULL"},
					{ "[IsWPFFoxy]","[bit] NULL"},
					{ "[FoxyContext]","[nvarchar](50) NULL"},
					{ "[FoxyXML]","[text] NULL"},
					{ "[LayoutVersion]","[int] NULL"},
                };

    }
}
