using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;


namespace Garrora.Data
	{
	/// <summary>
	/// Class to hold the primary key incremental value for a table
	/// A primary key (identity) may not start counting from 1 (the default) it might start for multiple tables with offset amounts for example.
	/// </summary>
	public class DBPKIncrementInfo
		{
		/// <summary>
		/// Sets the starting number of this table which keeps track of the unique ID of rows.
		/// </summary>
		public Int32 CounterStart { get; set; } = 1;


		/// <summary>
		/// Sets the primary key increment amount.  Default is 1.
		/// </summary>
		public Int32 CounterIncrement { get; set; } = 1;

		}

	public class TSQLBuild
		{
		/// <summary>
		/// deleage to return database increment value for any given table
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public delegate DBPKIncrementInfo OnRequestPrimaryKeyIncrementInfoHandler(string tableName);
		
		/// <summary>
		/// When implemented will return the database primary key increment value
		/// </summary>
		public static event OnRequestPrimaryKeyIncrementInfoHandler OnRequestDBPKIncrement;


		public static DBPKIncrementInfo GetIncInfo(string tablename)
			{
			// Without a handler, or if it returns null, the identity starts at 1 and increments by
			// 1.
			var rc = OnRequestDBPKIncrement?.Invoke(tablename);

			// Default minimal required as minimum.
			if (rc == null)
				rc = new DBPKIncrementInfo();

			return rc;
			}

		public static string BuildDropConstraintSql(string constraintName, string table)
			{
			return "ALTER TABLE [" + table + "] DROP CONSTRAINT [" + constraintName + "]";
			}

		/// <summary>
		/// Drops an index
		/// </summary>
		public static string BuildDropIndexSQL(bool isSql, string tableName, string indexName)
			{
			string sql = "";

			if (isSql)
				{
				// The SQL Server form names the table in the index name; the other form uses ON.
				// Both expect the IX_table_index name that BuildIndexSQL makes.
				sql = "DROP INDEX [" + tableName + "].[IX_" + tableName + "_" + indexName + "]";
				}
			else
				{
				sql = "DROP INDEX [IX_" + tableName + "_" + indexName + "] ON [" + tableName + "]";
				}

			return sql;
			}

		/// <summary>
		/// Set up an index based on columns in tableName, for the database type of the current context.
		/// </summary>
		public static string BuildIndexSQL(string tableName, string indexName, string[] indexOn)
			{
			return BuildIndexSQL(TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer, tableName, indexName, indexOn, false, null);
			}


		/// <summary>
		/// Set up an index based on columns in tableName.  isSql = true when using Sql Server, false is access etc.
		/// </summary>
		public static string BuildIndexSQL(bool isSql, string tableName, string indexName, string[] indexOn)
			{
			return BuildIndexSQL(isSql, tableName, indexName, indexOn, false, null);
			}

		public static string BuildIndexSQL(string tableName, string indexName, string[] indexOn, bool useInclude, string[] includes)
			{
			return BuildIndexSQL(TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer, tableName, indexName, indexOn, useInclude, includes);
			}


		static string AddToColumnName(string column, string addition)
			{
			// The suffix goes in before the last ']', so "[Body]" plus "_HTML" becomes
			// "[Body_HTML]"; a name without ']' gives index -1 and Insert throws.
			var index = column.LastIndexOf(']');
			return column.Insert(index, addition);
			}

		/// <summary>
		/// Defines the default index used for sync.
		/// </summary>
		public static void CreateIndexUsedBySync(string table)
			{
			string[] indexCols = { "[SyncGUID]" };
			Sql.Execute(BuildIndexSQL(table, "SyncGUID_Index", indexCols), false);
			}

		/// <summary>
		/// Set up an index based on columns in tableName.  isSql = true when using Sql Server, false is access etc.
		/// </summary>
		public static string BuildIndexSQL(bool isSql, string tableName, string indexName, string[] indexOn, bool useInclude, string[] includes)
			{
			string sql = "";

			if (isSql)
				{
				sql += "Create Nonclustered Index [IX_{0}_{1}] ON {2} ";
				sql += "( ";

				foreach (string col in indexOn)
					{
					sql += col + ", ";
					}

				// Drops the trailing ", " after the last column; an empty indexOn would cut into
				// "( " instead.
				sql = sql.Substring(0, sql.Length - 2);
				sql += ") ";

				// Has include columns ?
				if (useInclude)
					{
					sql += " Include (";
					foreach (string col in includes)
						{
						sql += col + ", ";
						}

					sql = sql.Substring(0, sql.Length - 2);
					sql += ") ";
					}

				sql += ";";

				// {0} is the bare table name for the index name, {2} the table as passed, so
				// "[Orders]" with "Date" gives IX_Orders_Date ON [Orders].
				sql = Sql.Format(sql, tableName.Replace("[", "").Replace("]", ""), indexName, tableName);

				}
			else
				{
				sql += "Create Index [IX_{0}_{1}] ON {2} ";
				sql += "( ";

				foreach (string col in indexOn)
					{
					sql += col + ", ";
					}

				sql = sql.Substring(0, sql.Length - 2);
				sql += ") ";
				sql += ";";

				sql = Sql.Format(sql, tableName.Replace("[", "").Replace("]", ""), indexName, tableName);
				}

			return sql;
			}




		/// <summary>
		/// Set a PRIMARY KEY on the ID column.
		/// </summary>
		public static string BuildPrimaryKeySQL(bool isSql, string tableName)
			{
			string sql = "";

			if (isSql)
				{
				sql = "ALTER TABLE [" + tableName + "] ADD PRIMARY KEY CLUSTERED ([ID] ASC)";
				}
			else
				{
				sql = "ALTER TABLE [" + tableName + "] ADD PRIMARY KEY ([ID])";
				}

			return sql;
			}


		/// <summary>
		/// Creates a constraint which is also unique
		/// </summary>
		public static string BuildConstraintSQL(string tableName, string indexName, string[] indexOn)
			{
			string sql = "";

			sql += "ALTER TABLE [" + tableName + "] ADD CONSTRAINT [" + indexName + "] UNIQUE NONCLUSTERED ";
			sql += "( ";

			foreach (string col in indexOn)
				{
				sql += " [" + col.Trim() + "],";
				}

			// __KeyGUID is always appended, so the named columns only need to be unique per key
			// GUID.
			sql += " [__KeyGUID]";
			sql += ") ";

			sql = Sql.Format(sql);

			return sql;
			}



		/// <summary>
		///  used to build sql for creating various types of tables
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columns"></param>
		/// <param name="constraint"></param>
		/// <returns></returns>
		public static string BuildCreateSQL(TContext.TContextInfo ci, Core.eMajorFlavour majorFlavour, String tableName, string[,] columns, Sql.IndexInfo constraint)
			{
			string sql = "";
			string sqlColumns = "";
			string standardColumnSql = "";
			// Room for 100 output columns; each {HTML} column takes three slots, so 40 input
			// columns with 30 HTML ones would overflow.
			string[,] expandColumns = new string[100, 2];
			var expanded = 0;

			// columns is n rows by 2, so Length / 2 is the row count.
			for (int i = 0; i < columns.Length / 2; i++)
				{
				// Process {NO SEARCH} into TSearchExclusion table.
				if (columns[i, 0].IndexOf("{NO SEARCH}") > 0)
					{
					columns[i,0] = columns[i, 0].Replace("{NO SEARCH}", "");

					// Add an exclusion
					if (TConst.GARRORA4_INIT_RUN)
						{
						// Failing to record a search exclusion is ignored so table creation goes
						// on.
						try
							{
							var excl = new Garrora.Data.TSearchExclusion();
							excl.Add();
							excl.ColumnName = columns[i, 0];
							excl.TableName = tableName;
							excl.Update();
							}
						catch
							{ }
						}
					}

				// Add any required columns
				expandColumns[i + expanded, 0] = columns[i, 0];
				expandColumns[i + expanded, 1] = columns[i, 1];

				// One {HTML} column becomes three ntext columns: _HTML, _PlainText and _Formatted.
				// expanded counts the extra two so later rows shift down.
				if (columns[i, 1] == "{HTML}")
					{
					expandColumns[i + expanded, 0] = AddToColumnName(columns[i, 0], "_HTML");
					expandColumns[i + expanded, 1] = "[ntext] NULL";

					expandColumns[i + expanded + 1, 0] = AddToColumnName(columns[i, 0], "_PlainText");
					expandColumns[i + expanded + 1, 1] = "[ntext] NULL";

					expandColumns[i + expanded + 2, 0] = AddToColumnName(columns[i, 0], "_Formatted");
					expandColumns[i + expanded + 2, 1] = "[ntext] NULL";
					expanded += 2;
					}
				}

			for (int i = 0; i < (columns.Length / 2) + expanded; i++)
				{
				sqlColumns = Sql.ChkDataType(expandColumns[i, 1]);
				standardColumnSql += expandColumns[i, 0] + " " + sqlColumns + ", ";
				}

			switch (ci.DbConfig.CurrDb.DatabaseType)
				{
				case Core.eDatabaseType.SQLServer:
					sql += SqlServer.CreateStart(tableName);
					break;
				case Core.eDatabaseType.Access:
					sql += Access.CreateStart(tableName);
					break;
				case Core.eDatabaseType.None:
					break;
				default:
					System.Diagnostics.Trace.Fail(string.Format("Unhandled DatabaseType {0}", ci.DbConfig.CurrDb.DatabaseType));
					break;
				}

			sql += Sql.Convert(ci.DbConfig, standardColumnSql);

			string constaintName = "";
			string constraintColumnsWithSquareBrackets = "";

			if (constraint != null)
				{
				constaintName = constraint.Name;
				constraintColumnsWithSquareBrackets = constraint.ColumnsWithSquareBrackets;
				}

			// The unique constraint also covers __KeyGUID, as in BuildConstraintSQL.
			if (constraintColumnsWithSquareBrackets != "")
				constraintColumnsWithSquareBrackets = constraintColumnsWithSquareBrackets + ", [__KeyGUID]";

			// always add standard columns
			switch (ci.DbConfig.CurrDb.DatabaseType)
				{
				case Core.eDatabaseType.SQLServer:
					sql += SqlServer.CreateEnd(majorFlavour, constaintName, constraintColumnsWithSquareBrackets);
					break;
				case Core.eDatabaseType.Access:
					sql += Access.CreateEnd(majorFlavour, constaintName, constraintColumnsWithSquareBrackets);
					break;
				case Core.eDatabaseType.None:
					break;
				default:
					System.Diagnostics.Trace.Fail(string.Format("Unhandled DatabaseType {0}", ci.DbConfig.CurrDb.DatabaseType));
					break;
				}

			return sql;
			}

		#region ==== Proper SQL Server =======

		public class SqlServer
			{
			public static string CreateStart(string tableName)
				{
				DBPKIncrementInfo incInfo = TSQLBuild.GetIncInfo(tableName);

				string sql = "CREATE TABLE [dbo]." + tableName + "( " +
					string.Format("[ID] [int] IDENTITY({0},{1}) PRIMARY KEY, ", incInfo.CounterStart, incInfo.CounterIncrement);

				return sql;
				}

			public static string CreateEnd(Core.eMajorFlavour major, string constraintName, string uniqueConstaint)
				{
				string sql = "";

				// always add standard columns
				sql = TBase.standardColumnSQL(major);

				// The Go flavour never gets the unique constraint, even when one is given.
				if (major == Core.eMajorFlavour.Go)
					constraintName = "";

				if (constraintName != "")
					{
					sql = sql + ", CONSTRAINT " + constraintName + " UNIQUE(" + uniqueConstaint + ") ";
					}

				// Closes the column list opened in CreateStart and puts the table on the PRIMARY
				// filegroup.
				sql += ") ON [PRIMARY] ";

				return sql;
				}
			}
		#endregion


		#region ==== Access =======

		public class Access
			{
			public static string CreateStart(string tableName)
				{
				DBPKIncrementInfo incInfo = TSQLBuild.GetIncInfo(tableName);

				string sql = "CREATE TABLE " + tableName + "( " + 
					string.Format("ID counter({0},{1}) PRIMARY KEY, ", incInfo.CounterStart, incInfo.CounterIncrement);

				return sql;
				}

			public static string CreateEnd(Core.eMajorFlavour major, string constraintName, string uniqueConstaint)
				{
				string sql = "";

				// always add standard columns
				sql = TBase.standardColumnSQL(major);

				if (major == Core.eMajorFlavour.Go)
					constraintName = "";

				if (constraintName != "")
					{
					sql = sql + ", CONSTRAINT " + constraintName + " UNIQUE(" + uniqueConstaint + ") ";
					}

				sql += ")  ";

				return sql;
				}
			}

		#endregion


		#region ==== CarrierPigeon =======

		public class CarrierPigeon
			{
			public static string CreateStart(string tableName)
				{
				// Unlike the other two, this ignores the increment handler and declares no primary
				// key on ID.
				string sql = "CREATE TABLE [dbo]." + tableName + "( " +
					"[ID] [int] IDENTITY(1,1) NOT NULL, ";

				return sql;
				}

			public static string CreateEnd(Core.eMajorFlavour major, string constraintName, string uniqueConstaint)
				{
				string sql = "";

				// always add standard columns
				sql = TBase.standardColumnSQL(major);

				if (major == Core.eMajorFlavour.Go)
					constraintName = "";

				if (constraintName != "")
					{
					sql = sql + ", CONSTRAINT " + constraintName + " UNIQUE(" + uniqueConstaint + ") ";
					}

				sql += ")  ";

				return sql;
				}
			}

		#endregion
		}
	}
