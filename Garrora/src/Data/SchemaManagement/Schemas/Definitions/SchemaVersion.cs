namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	/// <summary>
	/// NB !!!!!!!!!!
	/// You must delete the version NOT THE WHOLE TABLE
	/// Because it can throw a sql timeout failure !! 
	/// </summary>
	public class SchemaVersion : TableSchemaBase
	{
		public SchemaVersion() : base(typeof(TSchemaVersion))
		{
		}

		public override string[,] Columns
		{
			get
			{
				// The class comment asks that one version row be deleted rather than the whole
				// table, to avoid a SQL timeout.
				return new string[,]
				{
					{"[SchemaVersion]", "[int] NULL" },
					{"[Description]", "[nvarchar](250) NULL" }
				};
			}
		}
	}
}
