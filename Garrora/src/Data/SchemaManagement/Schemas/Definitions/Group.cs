
/*
 * Describes the table for TGroup with Name, Description and an IsAssignable flag, and sets
 * IsUsedBySync to true.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class Group : TableSchemaBase
	{
		public override bool IsUsedBySync => true;

		public Group() : base(typeof(TGroup))
		{

		}

		public override string[,] Columns => new string[,]
		{
				{ "[Name]",  "[nvarchar](100) NULL" },
				{ "[Description]",  "[nvarchar](100) NULL" },
				{ "[IsAssignable]",  "[bit] NULL" },
		};
	}
}
