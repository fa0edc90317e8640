using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using Core.Exceptions;

namespace Garrora.Data
{

	/// <summary>
	/// When KeepHistory attribute is true this class provides persistent storage in the database
	/// and optimistic concurrency checking.  Optimistic concurrency checks the data to be updated
	/// has not been updated or deleted since it was read.  If it has it will raise an exception.
	/// When KeepHistory attribute is false it is always updated and deleted regardless, this is
	/// suitable for transient objects, those who are not important enough to keep all previous versions.
	/// A combined record is kept in a generic history table and individual change items are created
	/// in mirror versions of the original tables.
	/// </summary>
	public class TAuditSQL : TBase
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TAuditSQL)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TAuditSQL)].FriendlyName;

		private string _Action = "";
		private string _Table = "";
		private int _TableID = 0;
		private string _User = "";
		private string _Machine = "";
		private string _Description = "";

		#region	Object Framework

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion

		#region	Field Properties

		public string Action
		{
			get { return this._Action; }
			set
			{
				if (propertyChangeChecks(this, this._Action, value, "Action"))
				{
					this._Action = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public string Table
		{
			get { return this._Table; }
			set
			{
				if (propertyChangeChecks(this, this._Table, value, "Table"))
				{
					this._Table = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public int TableID
		{
			get { return this._TableID; }
			set
			{
				if (propertyChangeChecks(this, this._TableID, value, "TableID"))
				{
					this._TableID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		public string User
		{
			get { return this._User; }
			set
			{
				if (propertyChangeChecks(this, this._User, value, "User"))
				{
					this._User = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public string Machine
		{
			get { return this._Machine; }
			set
			{
				if (propertyChangeChecks(this, this._Machine, value, "Machine"))
				{
					this._Machine = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public string Description
		{
			get { return this._Description; }
			set
			{
				if (propertyChangeChecks(this, this._Description, value, "Description"))
				{
					this._Description = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}


		#endregion

		#region	Constructors

		public TAuditSQL() : this(-1, eReadOptions.none) { }
		public TAuditSQL(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is not kept for audit rows, so saves and deletes skip the concurrency check.
			_keepHistory = false;

			if (ItemID > 0) ReadDatabase();
		}

		#endregion

		#region	Collections Members

		public static List<TAuditSQL> GetList()
		{
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}

		static List<TAuditSQL> GetList(string sqlText)
		{
			var tmp = new TAuditSQL();    // used to access non-static definitions
			List<TAuditSQL> lst = new List<TAuditSQL>();
			var dbc = new DbContainer();
			// -1 means every row is read.
			int maxRecordsToGet = -1;
			try
			{
				dbc = TSuperBase.GetListStart(sqlText, delegate (TGetListArgs f) { return; });

				if (dbc.dataReader == null) return lst;

				int No = 0;
				while (dbc.dataReader.Read())
				{
					No++;
					tmp = new TAuditSQL();
					tmp.LoadData(dbc.dataReader);
					lst.Add(tmp);
					if (maxRecordsToGet >= 0 && No >= maxRecordsToGet) break;
				}
			}
			finally { TSuperBase.GetListEnd(dbc, delegate { }); }

			// Ordered by Description with a culture-sensitive compare rather than by database
			// order; a null Description throws here, though loaded rows default to an empty
			// string.
			lst.Sort((a,b)=> { return a.Description.CompareTo(b.Description); });

			return lst;
		}
		#endregion

		#region	Delete Members

		protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

		#endregion

		#region	Update Members

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();
			int localVersionNumber = VersionNumber;

			// Nothing is written unless a property changed or the save is a draft.
			if (this.SomethingChanged | isDraft)
			{
				cols.Add(new TBase.columnInfo("Action", Action));
				cols.Add(new TBase.columnInfo("Table", Table));
				cols.Add(new TBase.columnInfo("TableID", TableID));
				cols.Add(new TBase.columnInfo("User", User));
				cols.Add(new TBase.columnInfo("Machine", Machine));
				cols.Add(new TBase.columnInfo("Description", Description));

				// The returned ID and version number are kept so a later save targets the same row
				// and version.
				ID = DoUpdate(cols, ref localVersionNumber, isDraft);
				VersionNumber = localVersionNumber;
			}
		}

		#endregion

		#region	Load Data member

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_Action = TBase.AssignValue(_Action, dr["Action"]);
				_Table = TBase.AssignValue(_Table, dr["Table"]);
				_TableID = TBase.AssignValue(_TableID, dr["TableID"]);
				_User = TBase.AssignValue(_User, dr["User"]);
				_Machine = TBase.AssignValue(_Machine, dr["Machine"]);
				_Description = TBase.AssignValue(_Description, dr["Description"]);
			}
			catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
		}

		#endregion
	}
}
