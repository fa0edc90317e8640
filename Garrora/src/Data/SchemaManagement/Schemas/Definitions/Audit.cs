/*
 * Defines the audit table for TAudit as pairs of column name and SQL type, plus one extra index.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	using Core;

	public class Audit : TableSchemaBase
	{
		public Audit() : base(typeof(TAudit))
		{
		}

		/// <summary>
		/// Give the messages an index for efficiency.
		/// </summary>
		public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
		{
			// The same DateAdded index is returned whatever dbType is. DateAdded is not in Columns
			// below, and the index is tagged with a single GUID string.
			return new List<Sql.IndexInfo>
			{
				new Sql.IndexInfo("DateAdded", "DateAdded", "",
					DatabaseTable, new List<string> { "994bf3ba-835b-44c2-8096-0f3a18320291" })
			};
		}

		public override string[,] Columns
		{
			get
			{
				// Most text columns are nvarchar(200). Object and Table are limited to 50
				// characters, and every column allows NULL.
				return new string[,]
				{
					{"[Message]", "[nvarchar](200) NULL" },
					{"[Level]", "[nvarchar](200) NULL" },
					{"[Location]", "[nvarchar](200) NULL" },
					{"[MachineName]", "[nvarchar](200) NULL" },
					{"[Application]", "[nvarchar](200) NULL" },
					{"[ApplicationVersion]", "[nvarchar](200) NULL" },
					{"[CoreVersion]", "[nvarchar](200) NULL" },
					{"[IP]", "[nvarchar](200) NULL" },
					{"[Object]", "[nvarchar](50) NULL" },
					{"[Table]", "[nvarchar](50) NULL" },
					{"[TableID]", "[int] NULL" },
					{"[SessionID]", "[nvarchar](200) NULL" },
					{"[Description]", "[nvarchar](200) NULL" },
					// GDPR changes
					{"[LocalDateTime]", "[Datetime] NULL" },
					{"[Anonymised]", "[bit] NULL" },
					{"[AnonymisedDate]", "[datetime] NULL" },
					// User specific items.
					{"[Data1]", "[nvarchar](200) NULL" },
					{"[Data2]", "[nvarchar](200) NULL" },
					{"[Data3]", "[nvarchar](200) NULL" },
				};
			}
		}
	}
}
