/*
 * Holds rules for which table and column pairs a search should skip, stored as rows in a database
 * table. ShouldSearchThis reads every rule through GetList and copies each into an ExclusionPair.
 * It rejects a table and column when any single rule matches both of them. A pattern containing
 * '*' is used as a wildcard; any other pattern must match exactly. InsertDefaults seeds rules that
 * exclude whole tables, or named columns in every table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Garrora.Data
{
	public class TSearchExclusion : TBase
	{
		/// <summary>
		/// Holds just the two pattern strings of a rule, apart from the database object, so
		/// matching needs no further reads.
		/// </summary>
		public class ExclusionPair
		{
			public string TableName;
			public string ColumnName;
			
			public ExclusionPair(string t, string c)
			{
				TableName = t;
				ColumnName = c;
			}
		}
		
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSearchExclusion)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TSearchExclusion)].FriendlyName;

		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
		
		string _TableName;
		[DatabaseFieldName("TableName")]
		public string TableName { get { return _TableName; } set { if (propertyChangeChecks(this,_TableName, value, "TableName")) { _TableName = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

		string _ColumnName;
		[DatabaseFieldName("ColumnName")]
		public string ColumnName { get { return _ColumnName; } set { if (propertyChangeChecks(this,_ColumnName, value, "ColumnName")) { _ColumnName = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
		
	
		public TSearchExclusion() : this(-1, eReadOptions.none)
		{
		}
		
		public TSearchExclusion(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			
			if (ItemID > 0)
				ReadDatabase();
		}
		
		/// <summary>
		/// Each '*' becomes "(.+)", which needs at least one character, and the square brackets are
		/// escaped so bracketed names match literally. For example, "[*ID]" becomes "\[(.+)ID\]",
		/// which matches "[UserID]" but not "[ID]". The regex is not anchored, so the pattern may
		/// match anywhere inside lookfor. A pattern without '*' uses a case-sensitive equality
		/// test.
		/// </summary>
		static bool matches(string s, string lookfor)
		{
			bool isMatch = false;
			
			if (s.Contains('*'))
			{
				var r = new Regex(s.Replace("*", "(.+)").Replace("[", "\\[").Replace("]", "\\]"));
				isMatch = r.IsMatch(lookfor);
			}
			else
				isMatch = (s == lookfor);
			
			return isMatch;
		}
		
		/// <summary>
		/// An empty list includes everything. The loop does not stop at the first hit, so any
		/// matching pair makes the result false.
		/// </summary>
		static bool shouldThisResultBeIncluded(string tableName, string columnName, List<ExclusionPair> ExclusionPairs)
		{
			bool include = true;
			foreach (var epair in ExclusionPairs)
				if (matches(epair.TableName, tableName) && matches(epair.ColumnName, columnName))
					include = false;
			return include;
		}
		
		/// <summary>
		/// Reloads every exclusion row from the database on each call.
		/// </summary>
		public static bool ShouldSearchThis(string tableName, string columnName)
		{
			var eps = GetExclusionPairs();
			return shouldThisResultBeIncluded(tableName, columnName, eps);
		}
		
		public static List<ExclusionPair> GetExclusionPairs()
		{
			var ret = new List<ExclusionPair>();
			foreach (var item in GetList())
				ret.Add(new ExclusionPair(item.TableName, item.ColumnName));
			return ret;
		}
		
		public static List<TSearchExclusion> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}
		
		static List<TSearchExclusion> GetList(string sqlText)
		{
			TSearchExclusion _item = new TSearchExclusion();
			List<TSearchExclusion> list = new List<TSearchExclusion>();
			TSuperBase.DbContainer dbcont = new TSuperBase.DbContainer();

			// The value -1 means no limit, so the break below never fires and all rows are read.
			int maxRows = -1;

			try
			{
				dbcont = TSuperBase.GetListStart(sqlText, null, null, false);

				// The empty list returned here still passes through the finally block, so
				// GetListEnd always runs.
				if (dbcont.dataReader == null)
					return list;

				int cnt = 0;

				while (dbcont.dataReader.Read())
				{
					cnt++;

					_item = new TSearchExclusion();
					_item.LoadData(dbcont.dataReader);
					list.Add(_item);

					if (maxRows >= 0 && cnt >= maxRows) break;
				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbcont);
			}

			return list;
		}
		
		protected override TBase.eDeleteMethod DeleteMethod()
		{ 
			return eDeleteMethod.Archive; 
		}
		
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList columns = new ArrayList();
			int iVersionNumber = VersionNumber;

			// Writes nothing unless a property changed or a draft is being saved. DoUpdate returns
			// the row ID and passes the new version number back through iVersionNumber.
			if (SomethingChanged || isDraft)
			{
				columns.Add(new columnInfo("TableName", TableName));
				columns.Add(new columnInfo("ColumnName", ColumnName));

				ID = DoUpdate(columns, ref iVersionNumber, isDraft);
				VersionNumber = iVersionNumber;
			}
		}
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_TableName = AssignValue(_TableName, dr["TableName"]);
				_ColumnName = AssignValue(_ColumnName, dr["ColumnName"]);
			}
			catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}
		
		public static void InsertDefaults()
		{
			NeverSearchTable(TAudit.DatabaseTableName);
			NeverSearchTable(TDebug.DatabaseTableName);
			NeverSearchTable(TDataVersion.DatabaseTableName);
			NeverSearchTable(TLock.DatabaseTableName);
			NeverSearchTable(TSearchExclusion.DatabaseTableName);
			
			// Column patterns keep their brackets to suit the escaping in matches. "[__*]"
			// excludes any column whose name starts with two underscores.
			NeverSearchColumn("[*ID]");
			NeverSearchColumn("[__*]");
			NeverSearchColumn("[*_HTML]");
			NeverSearchColumn("[v3Table]");
			NeverSearchColumn("[ForeignTable]");
			
			// This shouldn't appear in the search results because it may be what led you to find
			// the row in the first place.

			NeverSearchColumn("[TableName]");
		}
		
		static void NeverSearchTable(string tableName)
		{
			TSearchExclusion se = new TSearchExclusion();
			se.Add();
			se.TableName = tableName;
			// "[*]" matches any bracketed column name, so every column of this table is skipped.
			se.ColumnName = "[*]";
			se.Update();
		}
		
		static void NeverSearchColumn(string columnName)
		{
			TSearchExclusion se = new TSearchExclusion();
			se.Add();
			// "[*]" lets the column rule apply to every table.
			se.TableName = "[*]";
			se.ColumnName = columnName;
			se.Update();
		}
	}
}
