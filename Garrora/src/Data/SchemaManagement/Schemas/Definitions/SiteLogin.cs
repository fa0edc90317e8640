/*
 * Declares the site login table, bound to TSiteLogin, as two nullable int columns: an address
 * grouping and a user ID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SiteLogin : TableSchemaBase
    {
        public SiteLogin()
            : base(typeof(TSiteLogin))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[AddressGrouping]" ,"[int] NULL"},
					{ "[UserID]" ,"[int] NULL"},
                };
    }
}
