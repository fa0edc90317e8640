using System;
using System.Collections.Generic;

namespace Garrora.Data.DatabaseDataManager
{
	using Core;
	using static Core.Db;
	using Core.Exceptions;

	/// <summary>
	/// A container for data version hash changes in stock code
	/// This contains of a list of changes that need to be run when installing the database for users.
	/// </summary>
	public class DataVersion
	{
		#region Properties
		/// <summary>
		/// The version string is later compared against the running application version to decide
		/// whether these changes apply.
		/// </summary>
		public string ApplicationVersion { get; private set; }
		internal List<DataVersionChange> VersionChanges { get; set; } = new List<DataVersionChange>();

		/// <summary>
		/// Results gather warnings and errors per change instead of throwing, so one failure does
		/// not stop the rest.
		/// </summary>
		internal List<RestructureDatabase.RestructureSingleResult> VersionResults { get; set; } = new List<RestructureDatabase.RestructureSingleResult>();
		#endregion

		private DataVersion()
		{


		}

		/// <param name="appVersion">The version at which the change(s) where put in.</param>
		public DataVersion(string appVersion)
		{
			ApplicationVersion = appVersion;
		}
		#region Exposed API

		/// <summary>
		/// Returns this so that a new version can be built and given its first change in one
		/// expression.
		/// </summary>
		public DataVersion Add(DataVersionChange change)
		{
			VersionChanges.Add(change);
			return this;
		}

		/// <summary>
		/// call this for update only version changes so in the EVENT the database is created later on, these changes
		/// do not run because this code has no knowledge of what changed etc.
		/// </summary>
		public void InsertUpdateOnlyHashes(eMajorFlavour majorFlavour, eMinorFlavour minorFlavour)
		{
			// Only changes that skip new databases are recorded, marked as skipped, so a later run
			// does not apply them to data that never needed them.
			foreach (DataVersionChange v in VersionChanges.FindAll(o => !o.RunAgainstNewDatabases))
			{
				// only saved if it is an update only run.
				TDataVersionHash h = new TDataVersionHash()
				{
					VersionHash = v.ChangeHash,
					Message = v.FriendlyDescription,
					ApplicationVersion = ApplicationVersion,
					ApplicationMajor = majorFlavour.ToString(),
					ApplicationMinor = minorFlavour.ToString(),
					Success = false,
					SkippedAtDatabaseCreate = true // we didnt due to the run setting
				};
				h.Add();
				// The row is saved with Add and then Update before the change runs; the shown code
				// gives no reason for the pair.
				h.Update();
			}
		}

		public void Run(HashSet<string> runHashes, RestructureDatabase.RestructMessageCallback progressCallback)
		{
			foreach (DataVersionChange v in VersionChanges)
			{
				// Only try to run it if it has not been run OK.
				// Incomplete runs are dealt with at hash retrieval.
				if (!runHashes.Contains(v.ChangeHash))
				{
					if (progressCallback != null) { progressCallback(0, RestructureDatabase.eRestructureType.Data, "Updating data version - ", v.FriendlyDescription); }

					try
					{
						// declare
						TDataVersionHash h = new TDataVersionHash()
						{
							VersionHash = v.ChangeHash,
							Message = v.FriendlyDescription,
							ApplicationVersion = ApplicationVersion,
							ApplicationMajor = TContext.Current.ApplicationFlavour.Major.ToString(),
							ApplicationMinor = TContext.Current.ApplicationFlavour.Minor.ToString(),
							Success = false
						};
						// save it, not complete yet
						h.Add();
						// The row is saved as unsuccessful before running, so a crash part way
						// leaves a failed row that is purged and retried on the next run.
						h.Update();

						// Run the hash change
						if (v.Run().Result == DataVersionChangeRunResult.eResult.OK &&
							h.ID > 0)
						{
							// It has ran Ok, set it to complete. 
							Sql.Execute(Sql.Format("update {0} set Success={true} where id = {1}",
								TDataVersionHash.DatabaseTableName,
								h.ID));
							v.Success = true;
						}
					}
					catch (GarroraKeyViolation e)
					{
						// either data already present from another version or the user hit run twice. ooh!
						VersionResults.Add(new RestructureDatabase.RestructureSingleResult(RestructureDatabase.eRestructureResultType.Warning, string.Format("Version change already present in database: {0}", e.Message), Errors.None) { DataVersionReferingTo = v.ChangeHash });
					}
					catch (Exception e)
					{
						// Any other failure is recorded and the loop goes on to the next change.
						VersionResults.Add(new RestructureDatabase.RestructureSingleResult(RestructureDatabase.eRestructureResultType.Error, string.Format("General Error: {0}", e.Message), Errors.None) { DataVersionReferingTo = v.ChangeHash });
					}
				}
			}
		}
		#endregion

	}
}
