/*
 * Maps one bug/wish project row to an entity built on TBase. A constructor given a positive ID
 * reads that row at once, and property setters send each change through the base's change checks
 * and notification. LoadDataSpecific fills the fields from a data reader, and UpdateSpecific
 * writes them back through DoUpdate. GetList runs a select, builds one entity per reader row and
 * always releases the reader in a finally block. Deletion is reported to the base as archiving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
	/// <summary>
	/// Names & descriptors for bug/wish projects
	///
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "ConvertPropertyToExpressionBody")]
	[SuppressMessage("ReSharper", "NotAccessedField.Local")]
	[SuppressMessage("ReSharper", "ConvertToAutoProperty")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible")]
	[SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
	public class TBugProject : TBase
	{
		#region Constructors

		/// <summary>
		/// Creates a new entity of object TBugProject
		/// </summary>
		public TBugProject()
			: this(-1) 
		{ }
		

		/// <summary>
		/// Creates a new entity of object TBugProject and obtains an existing row.
		/// </summary>
		/// <param name="ItemID">The existing row will have this ID.</param>
		public TBugProject(int ItemID)
			: this(ItemID, TBase.eReadOptions.Archived)
		{ }
		

		/// <summary>
		/// Creates a new entity of object TBugProject without specifying an existing row.
		/// </summary>
		/// <param name="opt">Optional: eReadOptions.Any* will treat archived and deleted rows as if they didn't exist.</param>
		public TBugProject(int ItemID, TBase.eReadOptions opt)
			: base(ItemID, opt)
		{
			// This runs after the base constructor and before any read. IDs of zero or below, such
			// as the -1 from the parameterless constructor, skip ReadDatabase and leave a blank
			// entity.
			_keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
		}
		#endregion

		#region Custom

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;

		private string _Title;
		private string _Icon;
		private int _ActiveBugs;
		private int _ActiveWishes;
		private int _InProgress;

		[DatabaseFieldName("Title")]
		public string Title
		{
			get { return _Title; }
			set
			{
				// The value is stored and the change announced only when propertyChangeChecks
				// returns true. Inside a setter, GetCurrentMethod().Name yields the accessor name,
				// here "set_Title".
				if (propertyChangeChecks(this, _Title, value, nameof(Title)))
				{
					_Title = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Icon")]
		public string Icon
		{
			get { return _Icon; }
			set
			{
				if (propertyChangeChecks(this, _Icon, value, nameof(Icon)))
				{
					_Icon = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		/// <summary>
		/// ActiveWishes, ActiveBugs and InProgress have no DatabaseFieldName attribute, yet they
		/// are still read and written by column name in LoadDataSpecific and UpdateSpecific.
		/// </summary>
		public int ActiveWishes
		{
			get { return _ActiveWishes; }
			set
			{
				if (propertyChangeChecks(this, _ActiveWishes, value, nameof(ActiveWishes)))
				{
					_ActiveWishes = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int ActiveBugs
		{
			get { return _ActiveBugs; }
			set
			{
				if (propertyChangeChecks(this, _ActiveBugs, value, nameof(ActiveBugs)))
				{
					_ActiveBugs = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int InProgress
		{
			get { return _InProgress; }
			set
			{
				if (propertyChangeChecks(this, _InProgress, value, nameof(InProgress)))
				{
					_InProgress = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		public static List<TBugProject> GetList()
		{
            
            // The query text goes through Sql.Format before the private overload runs it.
            string sqlText = Sql.Format("select * from BugProject where 1=1 {!dad}");
			return GetList(sqlText);
		}

		private static List<TBugProject> GetList(string sqlText)
		{
			TBugProject newTBugProject = new TBugProject();
			List<TBugProject> li = new List<TBugProject>();

			// A negative limit means no cap. With a limit of 3, the loop breaks right after the
			// third row is added.
			int limitNumberOfRecords = -1;
			DbContainer dbContainer = new DbContainer();

			try
			{
				dbContainer = GetListStart(sqlText);
				// A null reader gives back an empty list, and the finally block still calls
				// GetListEnd.
				if (dbContainer.dataReader == null)
				{
					return li;
				}

				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					// Each entity is created with ID -1, so its constructor does no read, and
					// LoadData fills it from the current reader row.
					newTBugProject = new TBugProject();
					newTBugProject.LoadData(dbContainer.dataReader);
					li.Add(newTBugProject);
					if ((limitNumberOfRecords >= 0) && (count >= limitNumberOfRecords))
					{
						break;
					}

				}
			}
			finally
			{
				// This runs on normal exit, early return or exception. If GetListStart threw, it
				// gets the empty container created earlier.
				GetListEnd(dbContainer);
			}

			return li;
		}

		#endregion

		#region Database methods

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList DataArray = new ArrayList();
			int versionNumber = VersionNumber;

			// A draft save writes all five columns even when nothing changed. Otherwise an
			// unchanged entity makes no database call.
			if (SomethingChanged | isDraft)
			{
				DataArray.Add(new columnInfo("Title", Title));
				DataArray.Add(new columnInfo("Icon", Icon));
				DataArray.Add(new columnInfo("ActiveBugs", ActiveBugs));
				DataArray.Add(new columnInfo("ActiveWishes", ActiveWishes));
				DataArray.Add(new columnInfo("InProgress", InProgress));
				
				// DoUpdate returns the row ID and updates the version by ref, and both are copied
				// back, so a new row gets its ID here.
				ID = DoUpdate(DataArray, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
			}
		}


		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// The fields are set directly instead of through the properties, so loading
				// triggers no change checks or notifications.
				_Title = AssignValue(_Title, dr["Title"]);
				_Icon = AssignValue(_Icon, dr["Icon"]);
				_ActiveBugs = AssignValue(_ActiveBugs, dr["ActiveBugs"]);
				_ActiveWishes = AssignValue(_ActiveWishes, dr["ActiveWishes"]);
				_InProgress = AssignValue(_InProgress, dr["InProgress"]);
			}
			catch (IndexOutOfRangeException exc)
			{
				// An absent column makes the reader indexer throw IndexOutOfRangeException. Fields
				// assigned before that column keep their new values.
				MissingColumnError(DatabaseTableName, exc.Message);
			}
		}

		#endregion

		#region Database statics

		/// <summary>
		/// Both names are looked up by type in TConst.ObjectMetadata during static initialisation
		/// and returned by GetDatabaseTableName and GetObjectFriendlyName.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TBugProject)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TBugProject)].FriendlyName;

		#endregion
	}
}
