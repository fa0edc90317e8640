/*
 * Maps one row of the BugProjectLookup table to an object that holds a title, a project ID and one
 * of four lookup kinds, and builds lists of such rows for a lookup kind, optionally narrowed to
 * one project. A constructor given a positive ID loads the row through ReadDatabase, which ends in
 * LoadDataSpecific. Saving goes through UpdateSpecific, which writes the lookup kind as its enum
 * name. Both list overloads share one private reader loop that makes a fresh object per row. The
 * owning project's title is fetched on first read and kept until the public flag is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace Garrora.Data
{
	/// <summary>
	/// Generated Class for BugProjectLookup
	/// </summary>
	public class TBugProjectLookup : TBase
	{
		// For convenience, copy these static strings and paste them into the code
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TBugProjectLookup)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TBugProjectLookup)].FriendlyName;

		/// <summary>
		/// The numbers are not what is stored: the kind is written and queried by its name, e.g.
		/// Status is saved as "Status". Renaming a member therefore changes the stored text, and
		/// rows saved under the old name stop matching.
		/// </summary>
		public enum eLookupType
        {
			Module = 0,
			Type = 1,
			Version = 2,
			Status = 3
        }

        #region Properties
        string _Title;
		int _ProjectID;
		eLookupType _LookupType;
		/// <summary>
		/// Set once the project title has been read; setting it back to false makes the next
		/// ProjecTitle read load the project again.
		/// </summary>
		public bool ProjectTitle_CAHCED;

		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }	
		[DatabaseFieldName("Title")]
		public string Title 
		{ 
			get { return _Title; } 
			set { if(propertyChangeChecks(this, _Title, value, MethodBase.GetCurrentMethod().Name))
				 {_Title = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public int ProjectID 
		{ 
			get { return _ProjectID; } 
			set { if(propertyChangeChecks(this, _ProjectID, value, MethodBase.GetCurrentMethod().Name))
				 {_ProjectID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public eLookupType LookupType
		{
			get { return _LookupType; }
			set { if(propertyChangeChecks(this, _LookupType, value, MethodBase.GetCurrentMethod().Name))
				{ _LookupType = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		#endregion
		#region Constructors
		public TBugProjectLookup() : this(-1)  //Blank constructor  
		{
		}
		string _projectTitle = string.Empty;
		/// <summary>
		/// Reads the project named by ProjectID on first access and returns the kept title
		/// afterwards. Changing ProjectID alone does not clear the flag, so the earlier title is
		/// returned until ProjectTitle_CAHCED is reset.
		/// </summary>
		public string ProjecTitle
        {
			get
            {
				if (ProjectTitle_CAHCED == false)
                {
					TBugProject project = new TBugProject(ProjectID, eReadOptions.Archived);
					_projectTitle = project.Title;
					ProjectTitle_CAHCED = true; 
				}
				return _projectTitle;
			}
        }
		public TBugProjectLookup(int ItemID) : this(ItemID,eReadOptions.Archived)     //Constructor based on ID
		{
		} 

		public TBugProjectLookup(int ItemID, eReadOptions opt) : base(ItemID,opt)     //Constructor based on ID
		{
			_keepHistory = false;             //History will not be kept for this data type
			// An ID of zero or below, such as the -1 from the blank constructor, gives an unsaved
			// object with no database read.
			if (ItemID > 0)
			{
				ReadDatabase();		//Load the data based on the ID
			}
		}
		#endregion
		#region GetList
		public static List<TBugProjectLookup> GetList(eLookupType lookupType,int projectID)
		{
			return GetList(Sql.Format("select * from BugProjectLookup where [LookupType] = '{0}' and [ProjectID] = {1} {!dad}", lookupType.ToString(), projectID));
		}
		
		public static List<TBugProjectLookup> GetList(TBugProjectLookup.eLookupType lookupType)
		{
			return GetList(Sql.Format("select * from BugProjectLookup where [LookupType] = '{0}'  {!dad}",  lookupType.ToString()));
		}

		/// <summary>
		/// Backs both public GetList overloads. With maxrows at -1 the limit test never passes, so
		/// every returned row becomes an object. A null reader yields an empty list, and the
		/// finally block still calls GetListEnd.
		/// </summary>
		private static List<TBugProjectLookup> GetList(string sqlText)
		{
			TBugProjectLookup temp = new TBugProjectLookup();
			List<TBugProjectLookup> returnList = new List<TBugProjectLookup>();

			DbContainer objDbContainer = new DbContainer();

			int maxrows = -1;                //no sensible enforced max row number
 
			// Open the database connection and execute the sql statement
			try
			{
				objDbContainer = GetListStart(sqlText);

				//If the data object is no good then just return the empty last
				if (objDbContainer.dataReader == null) return returnList;

				int rowCount = 0;
				while (objDbContainer.dataReader.Read() == true)
				{
					rowCount++;
					temp = new TBugProjectLookup();
					temp.LoadData(objDbContainer.dataReader);

					returnList.Add(temp);

					if (maxrows > 0 && rowCount >= maxrows)                //if we were called with a negative number then fetch all rows
					{
						break;
					}
				}
			}
			finally
			{
				GetListEnd(objDbContainer);
			}
			//---------------------------------------
			return returnList;

		}
		#endregion

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList arParms = new ArrayList();
			int temp = VersionNumber;
			// Nothing is written when no property changed, unless a draft is being saved. DoUpdate
			// returns the row ID and passes the new version number back through temp.
			if (SomethingChanged || isDraft)
			{
				arParms.Add(new columnInfo("Title", Title));
				arParms.Add(new columnInfo("LookupType", _LookupType.ToString()));
				arParms.Add(new columnInfo("ProjectID", ProjectID));
				ID = DoUpdate(arParms, ref temp, isDraft);
				VersionNumber = temp;
			}
		}
		#region LoadDataSpecific
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			string enumString = string.Empty;
			try
			{
				//Load your data here
				_Title = AssignValue(_Title, dr["Title"]);
				_ProjectID = AssignValue(_ProjectID, dr["ProjectID"]);
				enumString = AssignValue(enumString, dr["LookupType"]);
				// Matching ignores case, so "status" loads as Status; any other text leaves
				// _LookupType as it was, which for a fresh object is Module.
				switch(enumString.ToUpper())
                {
					case "MODULE":
						_LookupType = eLookupType.Module;
						break;
					case "TYPE":
						_LookupType = eLookupType.Type;
						break;
					case "VERSION":
						_LookupType = eLookupType.Version;
						break;
					case "STATUS":
						_LookupType = eLookupType.Status;
						break;
				}
			}
			catch (IndexOutOfRangeException e)
			{
				// Reached when a named column is absent, since the reader's indexer then throws;
				// fields read after it keep their previous values.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
		#endregion

	}
}
