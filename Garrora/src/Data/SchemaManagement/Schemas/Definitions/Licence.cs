/*
 * Defines the TLicence table's fifteen nullable columns and a constraint over SessionID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class Licence : TableSchemaBase
	{
		public Licence() : base(typeof(TLicence))
		{
		}

		/// <summary>
		/// Provides an option to add additional constraints (indexes) onto the primary table.
		/// </summary>
		public override Sql.IndexInfo Constraint
		{
			get
			{
				// C_LICENCE covers SessionID alone, an nvarchar(200) column, and is built on
				// DatabaseTable with one GUID string in its list.
				return new Sql.IndexInfo("C_LICENCE", "[SessionID]", "",
					DatabaseTable, new List<string> { "909f250d-18b9-4c03-beed-ff12a2a84d06" });
			}
		}

		public override string[,] Columns
		{
			get
			{
				// Application major, minor and version are stored as text of up to 200 characters.
				// ApplicationBits, Pings, TimeError and DotNetVersion are ints, Disable and
				// Postman are bits, and PostmanDate is a datetime.
				return new string[,]
				{
					{"[ApplicationMajor]", "[nvarchar](200) NULL" },
					{"[ApplicationMinor]", "[nvarchar](200) NULL" },
					{"[ApplicationVersion]", "[nvarchar](200) NULL" },
					{"[ApplicationBits]", "[int] NULL" },
					{"[CoreVersion]", "[nvarchar](200) NULL" },
					{"[Disable]", "[bit] NULL" },
					{"[Postman]", "[bit] NULL" },
					{"[PostmanDate]", "[datetime] NULL" },
					{"[Machine]", "[nvarchar](200) NULL" },
					{"[SessionID]", "[nvarchar](200) NULL" },
					{"[IP]", "[nvarchar](200) NULL" },
					{"[ConfigLocation]", "[nvarchar](200) NULL" },
					{"[Pings]", "[int] NULL" },
					{"[TimeError]", "[int] NULL" },
					{"[DotNetVersion]", "[int] NULL" }
				};
			}
		}

	}
}
