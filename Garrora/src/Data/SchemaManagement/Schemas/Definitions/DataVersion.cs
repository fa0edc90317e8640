namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	/// <summary>
	/// NB !!!!!!!!!!
	/// You must delete the version NOT THE WHOLE TABLE
	/// Because it can throw a sql timeout failure !! 
	///  !!!!!!!
	/// Please dont check in databaseversion if you have changed! it will cause a db with all versions
	/// up to the new checkin! Which will cause these tables to fall out of sync!
	/// </summary>
	public class DataVersion : TableSchemaBase
	{
		public DataVersion() : base(typeof(TDataVersion))
		{
		}

		public override string[,] Columns
		{
			get
			{
				// Each row holds one data version number; see the class comment before changing
				// stored versions.
				return new string[,]
				{
					{"[DataVersion]", "[int] NULL" }
				};
			}
		}
	}
}
