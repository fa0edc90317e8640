/*
 * Defines the TDebug table's columns and an extra DateAdded index.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	using Core;

	public class Debug : TableSchemaBase
	{
		public Debug() : base(typeof(TDebug))
		{
		}

		public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
		{
			// Returned for every dbType; DateAdded is not one of the Columns below.
			return new List<Sql.IndexInfo>
			{
				new Sql.IndexInfo("DateAdded", "DateAdded", "",
					DatabaseTable, new List<string> { "821dea76-a6fa-4e1a-ad13-efbe19eb30b7" })
			};
		}

		public override string[,] Columns
		{
			get
			{
				// Message is ntext, so long text is not cut at a fixed length, unlike Filename,
				// which is capped at 50 characters.
				return new string[,]
				{
					{"[Filename]", "[nvarchar](50) NULL" },
					{"[LineNumber]", "[int] NULL" },
					{"[MethodName]", "[nvarchar](200) NULL" },
					{"[Message]", "[ntext] NULL" },
					{"[MachineName]", "[nvarchar](200) NULL" },
					{"[ApplicationVersion]", "[nvarchar](200) NULL" },
					{"[CoreVersion]", "[nvarchar](200) NULL" },
					{"[DebugLevel]", "[int] NULL" }
				};
			}
		}
	}
}
