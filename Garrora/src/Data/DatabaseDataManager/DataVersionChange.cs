namespace Garrora.Data.DatabaseDataManager
{

	/// <summary>
	/// A single data change, identified by a hash that is stored once it has run, so it runs only
	/// once per database.
	/// </summary>
	public abstract class DataVersionChange
	{
		/// <summary>
		/// A new version hash like a GUID, this should be unique from every other version change in any database.
		/// You can generate one by running VS command line utility : guidgen
		/// </summary>
		public abstract string ChangeHash { get; }
		/// <summary>
		/// A user friendly description of the specific data version - will appear to the user during restructure
		/// date installs.
		/// </summary>
		public abstract string FriendlyDescription { get; }
		/// <summary>
		/// if this is true changes will be run against the DB each time the restructure it called
		///
		/// useful for the unusual instance where updates need to be run to all the databases even if they were complete from the start. 
		/// </summary>
		public abstract bool RunAgainstNewDatabases { get; }

		// this flag gets set if it has been run successfully.
		// this is a non persistent flag so is set by the DataVersion manager.
		public bool Success { get; set; }

		/// <summary>
		/// Perform the version change.
		/// </summary>
		/// <returns>The outcome of the change.</returns>
		public abstract DataVersionChangeRunResult Run();

		protected void RunSQL(string sql)
		{
			// Runs the SQL through the shared helper; the second argument's meaning is not shown
			// here.
			Sql.Execute(sql, true);
		}
	}

	public class DataVersionChangeRunResult
	{
		public enum eResult
		{
			Unknown,
			OK,
			Error
		}
		/// <summary>
		/// Unknown is the default, so a change must set OK for its hash to be marked successful.
		/// </summary>
		public eResult Result { get; set; }
		public string Message { get; set; }
	}
}
