using System.Collections.Generic;

namespace Garrora.Data.DatabaseDataManager
{
	using Core;

	/// <summary>
	/// Run a data version change, this contains all the version changes for a product.
	///
	/// This should be called after a new empty DB is installed. So we can install things like
	/// Parts
	/// Audit Levels
	///  etc
	///
	/// Or from a restructure call after the database has been restructured.
	///
	/// Common restructure actions that happen after a new database are.
	///  -- Add table (the table is empty!)
	///  -- Add User (there are users already! you'll put a user in the wrong table)
	///  -- Move data from a to b ( there is no data).
	///      --Btw/ adding a column usually will have a default so you need to update it afterwards the 'Add table' btw.
	///
	/// If you want something in for a release version (major version load) that has to be set in a specific way!
	/// For example you add audit levels, create a demo database for a new major version, then changes audit levels 
	/// before release, this version needs to be updated to the latest minor version load. by hand in the incremental 
	/// versions folder.
	/// </summary>
	public class DataVersionManager
	{
		#region Properties
		/// <summary>
		/// One entry per application type; AddApplication ignores a type that is already present.
		/// </summary>
		private List<ApplicationDataVersion> Applications { get; set; } = new List<ApplicationDataVersion>();
		private HashSet<string> PreviouslyRunHashes { get; set; }
		#endregion

		public DataVersionManager()
		{
			// Note add your application version here.
			// These are classes that contain all the version changes for an application and major/ minor version combo.
			AddApplication<Garrora4DataVersion>();
			// Several registrations can match one flavour; the minor check below picks which ones
			// run.
			AddApplication<CertificationDataVersion>();
			AddApplication<CertificationDataVersion_GENERIC>();
			AddApplication<CertificationDataVersion_Shared>();
			AddApplication<GarroraRemoteDataVersion>();
		}

		void AddApplication<T>() where T : ApplicationDataVersion, new()
		{
			// This check stops a type added twice from running its changes twice.
			if (Applications.Find(o => o.GetType() == typeof(T)) == null)
			{
				Applications.Add(new T());
			}
		}

		#region Exposed API
		/// <summary>
		/// Run any version changes to the currently open database.
		/// </summary>
		/// <option name="progressCallback">Used at the front end to show progress</option>
		/// <option name="completeFeedbackCallback">A message is shown of all errors at the end.</option>
		public void Run(RestructureDatabase.RestructMessageCallback progressCallback, RestructureDatabase.RestructFeedbackForm completeFeedbackCallback)
		{
			// get previously run
			PreviouslyRunHashes = GetRunHashes();

			// Run any applicable ApplicationDataVersions.
			List<RestructureDatabase.RestructureSingleResult> errors = new List<RestructureDatabase.RestructureSingleResult>();
			foreach (ApplicationDataVersion a in Applications)
			{
				// A set matches when its major flavour equals the current one and its minor either
				// matches or is zero, so a zero minor applies to every minor of that major.
				if (a.Major == TContext.Current.ApplicationFlavour.Major &&
					(a.Minor == TContext.Current.ApplicationFlavour.Minor || a.Minor == 0))
				{
					// Build fills the version list and must come before Validate and Run, since a
					// new instance has no versions.
					a.Build();
					a.Validate();
					a.Run(PreviouslyRunHashes, progressCallback);
					errors.AddRange(a.GetErrors());
				}
			}
			// output the errors.
			if (errors.Count > 0)
			{
				// The feedback callback is only called when there are errors, and it is not
				// checked for null.
				completeFeedbackCallback(errors);
			}
		}

		/// <summary>
		/// Used to add all the changes that should have run against a demo database . e.g. since
		/// demo data has been created for a major version the temp hashes need adding to the data version
		/// when it is first distributed.
		/// </summary>
		public void InsertHashesForUpdateOnlyChanges(eMajorFlavour majorFlavour, eMinorFlavour minorFlavour)
		{
			foreach (ApplicationDataVersion a in Applications)
			{
				if (a.Major == majorFlavour &&
					(a.Minor == minorFlavour || a.Minor == 0))
				{
					// Same matching rule as Run, but applied to the given flavours rather than the
					// current context.
					a.Build(); // call the build, as construction just sets up the application flavours.
					a.Validate();
					a.InsertHashesForUpdateOnlyChanges(majorFlavour, minorFlavour);
				}
			}
		}

		HashSet<string> GetRunHashes()
		{
			// Purge before reading, so that unsuccessful rows are not counted as already run.
			PurgeIncompleteHashes();
			// Rows that failed but were marked skipped at create survive the purge and count as
			// run; blank hashes are left out.
			return new HashSet<string>(Sql.ExecuteSQLGetStringList(Sql.Format("select VersionHash from {0} where VersionHash is not null and len(VersionHash) > 0 {!dad}",
				TDataVersionHash.DatabaseTableName), 1));
		}

		void PurgeIncompleteHashes()
		{
			// Only rows that both failed and were not skipped at create are deleted, so skipped
			// hashes are kept.
			Sql.Execute(Sql.Format("delete from {0} where Success = {false} and SkippedAtDatabaseCreate = {false} and (VersionHash is not null and len(VersionHash) > 0) ",
				TDataVersionHash.DatabaseTableName));
		}

		/// <summary>
		/// Setting version changes to be run again at restructure from front end.
		/// HashSet<string> {GUID} toReset
		/// </summary>
		public static bool ResetVersion(string guid)
		{
			// Clearing both flags lets the next purge delete the row, so the change runs again;
			// quotes are doubled to escape them in SQL.
			return Sql.Execute(Sql.Format("update {0} set Success = {false}, SkippedAtDatabaseCreate = {false} where VersionHash='{1}' ",
				TDataVersionHash.DatabaseTableName, guid?.Replace("'", "''")));
		}

		#endregion


	}

	public abstract class ApplicationDataVersion
	{
		#region DevCall
		/// <summary>
		/// A list of all the data version for the application, this should be append only.
		/// You should add new changes using the Add() call.
		/// </summary>
		protected List<DataVersion> Versions { get; set; } = new List<DataVersion>();

		public abstract eMajorFlavour Major { get; }
		public abstract eMinorFlavour Minor { get; }
		public abstract void Build();

		/// <option name="Version">Version at which this change is to run, typically the next Build version.</option>
		protected void Add<T>(string Version) where T : DataVersionChange, new()
		{
			// Changes with the same version string share one DataVersion and keep the order in
			// which they were added.
			DataVersion d = Versions.Find(o => o.ApplicationVersion == Version);
			if (d != null)
			{
				// add hash to existing data version change
				d.Add(new T());
			}
			else
			{
				// create a new data version with change and add
				Versions.Add(new DataVersion(Version).Add(new T()));
			}
		}
		#endregion
		/// <summary>
		/// Built once per instance from the running application version.
		/// </summary>
		private VersionInfo.ApplicationVersionInfo _CurrentVersion;
		/// <summary>
		/// The version that this application is at now., Lazily populated.
		/// </summary>
		private VersionInfo.ApplicationVersionInfo CurrentVersion
		{
			get
			{
				if (_CurrentVersion == null)
				{
					_CurrentVersion = new VersionInfo.ApplicationVersionInfo(TContext.Current.ApplicationVersion);
				}
				return _CurrentVersion;
			}
		}


		internal List<RestructureDatabase.RestructureSingleResult> GetErrors()
		{
			List<RestructureDatabase.RestructureSingleResult> errors = new List<RestructureDatabase.RestructureSingleResult>();
			foreach (DataVersion v in Versions)
			{
				errors.AddRange(v.VersionResults);
			}
			return errors;
		}

		public void Run(HashSet<string> previouslyRunhashes, RestructureDatabase.RestructMessageCallback progressCallback)
		{
			// Loop through all versions, lesser than or equal to the current version.
			// Note: This can not be passed in a as parameter since it is evaluated when the DataVersionChange instances are created.
			foreach (DataVersion v in Versions)
			{
				// Only versions at or below the running version are run, so changes for a newer
				// build wait until that build.
				if (new VersionInfo.ApplicationVersionInfo(v.ApplicationVersion) <= CurrentVersion)
				{
					v.Run(previouslyRunhashes, progressCallback);
				}
			}
		}

		/// <summary>
		/// Inserting hashes for update only changes.
		/// </summary>
		public void InsertHashesForUpdateOnlyChanges(eMajorFlavour majorFlavour, eMinorFlavour minorFlavour)
		{
			// just insert the hashes of update only changes
			foreach (DataVersion v in Versions)
			{
				if (new VersionInfo.ApplicationVersionInfo(v.ApplicationVersion) <= CurrentVersion)
				{
					v.InsertUpdateOnlyHashes(majorFlavour, minorFlavour);
				}
			}
		}

		/// <summary>
		/// Dont forget to call build
		/// </summary>
		internal void Validate()
		{
			// The set of hashes is built here but the result is not used.
			HashSet<string> hashes = new HashSet<string>();
			foreach (DataVersion d in Versions)
			{
				foreach (DataVersionChange c in d.VersionChanges)
				{
					hashes.Add(c.ChangeHash);
				}
			}
		}
	}
}
