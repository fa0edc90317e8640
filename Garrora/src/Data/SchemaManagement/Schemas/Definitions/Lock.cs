/*
 * Defines the TLock table's seven nullable columns and a C_LOCK constraint over TableName and
 * TableID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class Lock : TableSchemaBase
	{
		public Lock() : base(typeof(TLock))
		{
		}

		/// <summary>
		/// Provides an option to add additional constraints (indexes) onto the primary table.
		/// </summary>
		public override Sql.IndexInfo Constraint
		{
			get
			{
				return new Sql.IndexInfo("C_LOCK", "[TableName], [TableID]", "",
					DatabaseTable, new List<string> { "a233d785-9577-436a-80c7-f73e9d2eb1ac" });
			}
		}

		public override string[,] Columns
		{
			get
			{
				// TableName takes up to 100 characters and is the constraint's first column.
				// LockType and KeyInfo are capped at 50 characters, SessionID and LockIdentifier
				// at 200, and VersionNumberLocked is an int.
				return new string[,]
				{
					{"[TableName]", "[nvarchar](100) NULL" },
					{"[TableID]", "[int] NULL" },
					{"[LockType]", "[nvarchar](50) NULL" },
					{"[KeyInfo]", "[nvarchar](50) NULL" },
					{"[VersionNumberLocked]", "[int] NULL" },
					{"[SessionID]", "[nvarchar](200) NULL" },
					{"[LockIdentifier]", "[nvarchar](200) NULL" }
				};
			}
		}
	}

}
