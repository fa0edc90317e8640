/*
 * Defines the TAuditSQL table as six nullable pairs of name and SQL type, with Action and Table
 * capped at 50 characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class AuditSQL : TableSchemaBase
	{
		public AuditSQL() : base(typeof(TAuditSQL))
		{
		}

		public override string[,] Columns
		{
			get
			{
				return new string[,]
				{
					{"[Action]", "[nvarchar](50) NULL" },
					{"[Table]", "[nvarchar](50) NULL" },
					{"[TableID]", "[int] NULL" },
					{"[User]", "[nvarchar](200) NULL" },
					{"[Machine]", "[nvarchar](200) NULL" },
					{"[Description]", "[nvarchar](200) NULL" }
				};
			}
		}
	}

}
