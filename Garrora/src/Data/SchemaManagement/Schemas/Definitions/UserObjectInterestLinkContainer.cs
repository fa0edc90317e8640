
/*
 * Declares the user object interest link container table, bound to
 * TUserObjectInterestLinkContainer, as a foreign ID, a foreign table name and a container context
 * string.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class UserObjectInterestLinkContainer : TableSchemaBase
    {

        public UserObjectInterestLinkContainer()
            : base(typeof(TUserObjectInterestLinkContainer))
        {

        }

        public override string[,] Columns => new string[,]
                {
					{ "[ForeignID]","[int] NULL"},
					{ "[ForeignTable]","[nvarchar](50) NULL"},
					{ "[ContainerContext]","[nvarchar](50) NULL"}
                };
    }
}
