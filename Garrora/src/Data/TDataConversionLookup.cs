/*
 * Stores mappings from a row in an old table to a row in a v4 table, each with ids, table names
 * and an optional old GUID. Static Add writes a mapping row directly with SQL. The GetList
 * overloads build a select statement and pass it to one private reader loop, which creates an
 * object for each row through LoadData. Saves go through the base class, which calls
 * UpdateSpecific for the column list, and reads call LoadDataSpecific for the same five columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Garrora.Data;
namespace Garrora.Data
{
	/// <summary>
	/// Summary description for TDataConversionLookup.
	/// </summary>
	public class TDataConversionLookup : TBase
	{
		public TDataConversionLookup() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>
		/// An ItemID of zero or less, such as the -1 from the parameterless constructor, skips the
		/// read and leaves an unsaved object with default fields.
		/// </summary>
		public TDataConversionLookup(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;

			if (ItemID > 0)
				ReadDatabase();
		}

		public static void Add(int v3id, string v3table, int v4id, string v4table)
		{
			Add(v3id, v3table, v4id, v4table, "");
		}

		/// <summary>
		/// Mappings with v3id zero or less are skipped without a write. v4table must be non-null
		/// and non-empty because of the Substring check. A name such as Contact is stored as
		/// [Contact], while [Contact] is kept as is.
		/// </summary>
		public static void Add(int v3id, string v3table, int v4id, string v4table, string v3GUID)
		{
			if (v3id > 0)
			{
				if (v4table.Substring(0, 1) != "[")
					v4table = "[" + v4table + "]";

				Sql.Execute(String.Format("insert into [DataConversionLookup] (oldid, oldtable, OldGUID, v4id, v4table) values ({0}, '{1}', '{2}', {3}, '{4}')", v3id, EscapeSqlString(v3table), EscapeSqlString(v3GUID), v4id, EscapeSqlString(v4table)));
			}
		}

		/// <summary>
		/// Doubles single quotes so a value fits inside a quoted SQL literal, e.g. it's becomes
		/// it''s. Null stays null, which String.Format then writes as an empty literal.
		/// </summary>
		private static string EscapeSqlString(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		#region GetList
		public static List<TDataConversionLookup> GetListForOldTable(string oldTable)
		{
			string sqlText = Sql.Format("select * from {0} where [oldTable]='{1}'", DatabaseTableName, EscapeSqlString(oldTable));
			return GetList(sqlText);
		}

		public static List<TDataConversionLookup> GetList()
		{
			string sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
			return GetList(sqlText);
		}
		/// <summary>
		/// Opens a reader through GetListStart and releases it in GetListEnd in the finally block,
		/// even when a row fails to load. A null reader yields an empty list. With maxRows at -1
		/// every row is read; a non-negative value would stop after that many rows.
		/// </summary>
		private static List<TDataConversionLookup> GetList(string sqlText)
		{
			TDataConversionLookup tmp = new TDataConversionLookup();
			List<TDataConversionLookup> l = new List<TDataConversionLookup>();

			TSuperBase.DbContainer db = new TSuperBase.DbContainer();
			int maxRows = -1;

			try
			{
				db = TSuperBase.GetListStart(sqlText);

				if (db.dataReader == null)
					return l;

				int iCount = 0;
				while (db.dataReader.Read())
				{
					iCount++;
					tmp = new TDataConversionLookup();
					tmp.LoadData(db.dataReader, false);
					l.Add(tmp);

					if (maxRows >= 0 && iCount >= maxRows)
						break;
				}
			}
			finally
			{
				TSuperBase.GetListEnd(db);
			}
			return l;
		}

		#endregion


		#region Delete code
		protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }
		#endregion

		#region Update
		/// <summary>
		/// Writes only when a property changed or a draft is being saved. DoUpdate returns the row
		/// ID and hands back the new version through the ref argument.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();

			int newVersion = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				cols.Add(new columnInfo("OldID", OldID));
				cols.Add(new columnInfo("OldTable", OldTable));
				cols.Add(new columnInfo("v4ID", v4ID));
				cols.Add(new columnInfo("v4Table", v4Table));
				cols.Add(new columnInfo("OldGUID", OldGUID));
				ID = DoUpdate(cols, ref newVersion, isDraft);
				VersionNumber = newVersion;
			}
		}
		#endregion

		#region Read
		/// <summary>
		/// A column absent from the reader raises IndexOutOfRangeException, which is reported
		/// through MissingColumnError. Fields read before the missing column keep their new values.
		/// </summary>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				_OldID = AssignValue(_OldID, dr["OldID"]);
				_OldTable = AssignValue(_OldTable, dr["OldTable"]);
				_v4ID = AssignValue(_v4ID, dr["v4ID"]);
				_v4Table = AssignValue(_v4Table, dr["v4Table"]);
				_OldGUID = AssignValue(_OldGUID, dr["OldGUID"]);
			}
			catch (System.IndexOutOfRangeException indexEx)
			{
				TBase.MissingColumnError(DatabaseTableName, indexEx.Message);
			}
		}
		#endregion
		#region database const definitions
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDataConversionLookup)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TDataConversionLookup)].FriendlyName;
		#endregion

		private int _OldID;
		private string _OldTable;
		private int _v4ID;
		private string _v4Table;
		private string _OldGUID;

		#region public properties

		public int OldID
		{
			get { return _OldID; }
			set
			{
				if (propertyChangeChecks(this, _OldID, value, "OldID"))
				{
					_OldID = value;
					// Inside a setter, GetCurrentMethod().Name is the accessor name, so
					// afterPropertyChanged receives set_OldID rather than OldID. The other setters
					// follow the same pattern.
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public string OldTable
		{
			get { return _OldTable; }
			set
			{
				if (propertyChangeChecks(this, _OldTable, value, "OldTable"))
				{
					_OldTable = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string OldGUID
		{
			get { return _OldGUID; }
			set
			{
				if (propertyChangeChecks(this, _OldGUID, value, "OldGUID"))
				{
					_OldGUID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int v4ID
		{
			get { return _v4ID; }
			set
			{
				if (propertyChangeChecks(this, _v4ID, value, "v4ID"))
				{
					_v4ID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public string v4Table
		{
			get { return _v4Table; }
			set
			{
				if (propertyChangeChecks(this, _v4Table, value, "v4Table"))
				{
					_v4Table = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#endregion
		#region Public Navigation Properties


	

		#endregion

		#region IHasNotes Members

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion
	}
}
