/*
 * Defines the TGlobalSetting table as Section, Key, Value and Description, with a constraint over
 * Section and Key and a replacement SQL Server base index.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class GlobalSetting : TableSchemaBase
	{
		public GlobalSetting() : base(typeof(TGlobalSetting))
		{
		}

		/// <summary>
		/// Provides an option to add additional constraints (indexes) onto the primary table.
		/// </summary>
		public override Sql.IndexInfo Constraint
		{
			get
			{
				return new Sql.IndexInfo("C_GLOBAL_SETTING", "[Section], [Key]", "",
					DatabaseTable, new List<string> { "cd2477b6-b401-4185-bb3a-615a83f2536d" });
			}
		}

		protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
		{
			// Unlike Constraint, this index is built on StrippedTableName, or an empty string when
			// that is null. Its columns start with Section and Key, then add Archived, Deleted,
			// __Draft and Queued, which Columns does not list.
			return new List<Sql.IndexInfo>
			{
				new Sql.IndexInfo("BASE_Index", "Section, Key, Archived, Deleted, __Draft, Queued", "", StrippedTableName??"",
					new List<string> { "6514049c-08ee-4235-ac07-a022451a46da" })
			};
		}

		public override string[,] Columns
		{
			get
			{
				return new string[,]
				{
					{"[Section]", "[nvarchar](100) NULL" },
					{"[Key]", "[nvarchar](100) NULL" },
					{"[Value]", "[nvarchar](MAX) NULL" },
					{"[Description]", "[nvarchar](200) NULL" }
				};
			}
		}
	}
}
