/*
 * Copies every table from an Access database into a SQL Server database, replacing the destination
 * rows. The constructor resolves both connection specs and rejects any other pairing. CopyAll
 * lists the source tables and calls CopyTable for each one. CopyTable counts rows, reads the
 * column schema from a data reader, deletes the destination rows, turns on identity insert and
 * issues one parameterized INSERT per source row. Progress goes through status to the optional
 * updateStatusMessages callback, and TSuperBase._accessConnectionCurrentContext holds the source
 * context only while a copy step runs.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

using System.Collections.Generic;

using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
 	/// Carry out the migration (import) from an Access DB to a SQL server database
	/// </summary>
	public class Migration
	{
        #region UpdateStatusMessages delegate

        /// <summary>
        /// Callback signature carrying a message plus two progress pairs: position within the
        /// current table and position across all tables.
        /// </summary>
        public delegate void UpdateStatusMessages(string message, int currentProcessCount, int currentProcessTotal, int totalProcessCount, int totalProcessTotal);

		public UpdateStatusMessages updateStatusMessages = null;


		/// <summary>
		/// Attempt to update the status messages, if anyone 
		/// is listening
		/// </summary>
		public void status(string message, int currentProcessCount, int currentProcessTotal, int totalProcessCount, int totalProcessTotal)
		{
			// Without a subscriber the message is dropped.
			if (updateStatusMessages != null)
			{
				updateStatusMessages(message,currentProcessCount, currentProcessTotal, totalProcessCount, totalProcessTotal);
			}
		}

        #endregion


        #region Constructor

        /// <summary>
        /// Resolves both connection specs to context info. Throws unless the source is Access and
        /// the destination is SQL Server, the only pairing CopyTable handles.
        /// </summary>
        public Migration(String SourceConnectionSpecName, String DestinationConnectionSpecName)
		{
			sourceContextInfo = TContext.FindByConnectionSpecName(SourceConnectionSpecName);
			destinationContextInfo = TContext.FindByConnectionSpecName(DestinationConnectionSpecName);

			if (sourceContextInfo.DbConfig.DatabaseType != Core.eDatabaseType.Access)
				throw new GarroraGeneralException("Migration only works from Access to SQL");

			if (destinationContextInfo.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
				throw new GarroraGeneralException("Migration only works from Access to SQL");

		}
        #endregion

        #region Public Methods

        /// <summary>
        /// Copies each source table in the order GetListOfTables returns them, numbering them from
        /// 1 for progress. The result is true whenever the method returns; a table that throws ends
        /// the whole run.
        /// </summary>
        public bool CopyAll()
		{
            // Actually migrate everything

            bool retVal = true;
			// While this stays true the condition below always holds, so the audit table is copied
			// like the others. Set to false, it skips the table whose name matches
			// TAudit.DatabaseTableName, compared case-insensitively.
			bool reallyReallyAll = true; // If no, exclude massive tables

			// Set for the table listing and cleared in the finally, so a failure leaves no source
			// context behind. CopyTable sets and clears it again for each table.
			TSuperBase._accessConnectionCurrentContext = sourceContextInfo;
			status("Getting list of tables", 0,0,0,0);
			try
			{
				string[] result = Sql.GetListOfTables(sourceContextInfo, false);
				int tableCount = 1;
				foreach (string table in result)
				{

					if (table.ToLower() != TAudit.DatabaseTableName.ToLower() || reallyReallyAll)
						CopyTable(table, tableCount, result.Length);

					++tableCount;
				}
			}
			finally
			{
				TSuperBase._accessConnectionCurrentContext = null;
			}

			return retVal;
		}

		/// <summary>
		/// Replaces the destination table's rows with the source table's rows. Reads the row count
		/// for progress and opens a reader over every column. Then clears the destination, enables
		/// identity insert on a dedicated SQL connection and inserts each row with only its
		/// non-null columns.
		/// </summary>
		private void CopyTable(string tableName, int progressCurrent, int progressTotal)
		{
			String SQL;
			String trgtSQL;
			string trgtSQLTail;

			SqlCommand comm;
			SqlConnection dbConn = null;


			string origMessage = String.Format("Migrating {0}", tableName);

			status(origMessage, 0, 0, progressCurrent, progressTotal);

			if (sourceContextInfo.DbConfig.DatabaseType != Core.eDatabaseType.Access)
				throw new GarroraGeneralException("Migration only works from Access to SQL");


            System.Data.Common.DbConnection accessConnection = null;

			try
			{
				TSuperBase._accessConnectionCurrentContext = sourceContextInfo;


				// first, a count
				SQL = Sql.Format(sourceContextInfo, "select count(*) from {0} ", QuoteName(tableName));
				// The count only scales progress; a null result becomes 0.
				int totCount = Sql.ExecuteGetFirstValue(sourceContextInfo, SQL).GetValueOrDefault();

				// now the actual data
				SQL = Sql.Format(sourceContextInfo, "select * from {0} ", QuoteName(tableName));
                System.Data.Common.DbDataReader sourceDataReader = Sql.ExecuteSQLGetDR(ref accessConnection, sourceContextInfo, SQL);
		

				// Work out the schema
				schema = new List<ColumnInfo>();

				// ColumnInfo keeps each reader ordinal together with its type and name, so
				// parameter @p3 always belongs to reader column 3.
				for (int i = 0; i < sourceDataReader.FieldCount; i++)
				{
					schema.Add(
						new ColumnInfo(i, sourceDataReader.GetFieldType(i), sourceDataReader.GetName(i))
						);

				}
            
				// get rid of the existing data in the table
				try
				{
					// A failing delete is treated as the table being absent from the destination.
					// The table is skipped, and the finally still closes the source connection.
					Sql.Execute(destinationContextInfo, String.Format("delete from {0}", QuoteName(tableName)));
				}
				catch (DbException)
				{
					status(String.Format("Cannot find {0} in Garrora 4", tableName), 0, 0, progressCurrent, progressTotal);
					return;
				}

				// now copy the data in (finally)
				dbConn = new SqlConnection(destinationContextInfo.DbConfig.ConnectionString);
				dbConn.Open();

				// turn on identity insert
				comm = new SqlCommand(String.Format("IF OBJECTPROPERTY(OBJECT_ID(N'{1}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} ON; ", QuoteName(tableName), QuoteName(tableName).Replace("'", "''")));
				comm.Connection = dbConn;
				comm.CommandTimeout = destinationContextInfo.DbConfig.CommandTimeout;
				// Identity insert applies per session, which is why every insert below runs on
				// this same dbConn. The table name appears twice: bracket-quoted for SET, and
				// inside the N'' literal for OBJECT_ID with single quotes doubled, so O'Hara
				// becomes N'[O''Hara]'.
				comm.ExecuteNonQuery();
            

				// Now start the import
				int progress = 0;

				while (sourceDataReader.Read())
				{
					// progress is tested before it is incremented, so status fires on rows 1, 11,
					// 21 and so on.
					if ((progress++ % 10) == 0)
						status(origMessage, progress, totCount, progressCurrent, progressTotal);

					trgtSQL = String.Format("insert into {0} (", QuoteName(tableName));
					trgtSQLTail = ") values (";

					for (int i = 0; i < schema.Count; i++)
					{
						// Null columns are left out of the column list so the destination supplies
						// its own value for them. The parameter pass below applies the same test,
						// so names and parameters line up.
						if (!sourceDataReader[i].Equals(DBNull.Value))
						{
							trgtSQL += String.Format("{0}, ", schema[i].columnName);
							trgtSQLTail += String.Format("{0}, ", schema[i].parameterName);
						}
					}

					// chuck the last ", " off
					trgtSQL = trgtSQL.Substring(0, trgtSQL.Length - 2);
					trgtSQLTail = trgtSQLTail.Substring(0, trgtSQLTail.Length - 2);


					comm = new SqlCommand(trgtSQL + trgtSQLTail + " )");
					comm.Connection = dbConn;
					comm.CommandTimeout = destinationContextInfo.DbConfig.CommandTimeout;



					for (int i = 0; i < schema.Count; i++)
					{
						if (!sourceDataReader[i].Equals(DBNull.Value))
						{
							if (schema[i].type == typeof(DateTime))
							{
								DateTime dtTmp = destinationContextInfo.DbConfig.CurrDb.MinDate ();
								// Dates earlier than the destination's MinDate are raised to
								// MinDate before insert.
								if ( ((DateTime)sourceDataReader[i]) < dtTmp)
								    comm.Parameters.AddWithValue(schema[i].parameterName, dtTmp);
								else
								    comm.Parameters.AddWithValue(schema[i].parameterName, sourceDataReader[i]);

							}
							else if (schema[i].type == typeof(Byte[]))
							{
								// Binary values get an explicit VarBinary parameter sized to the
								// array's length instead of the type AddWithValue would infer.
								SqlParameter p = new SqlParameter(schema[i].parameterName, SqlDbType.VarBinary, ((byte[]) sourceDataReader[i]).Length,  ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current, (byte[]) sourceDataReader[i] );
								comm.Parameters.Add(p);
							}
							else
							{
								comm.Parameters.AddWithValue(schema[i].parameterName, sourceDataReader[i]);
							}
						}
					}

					comm.ExecuteNonQuery();
				}

				// Takes effect only when the table has an identity column, mirroring the ON
				// statement.
				Sql.Execute(destinationContextInfo, String.Format("IF OBJECTPROPERTY(OBJECT_ID(N'{1}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} OFF", QuoteName(tableName), QuoteName(tableName).Replace("'", "''")));
            
			}
			finally
			{
                if (accessConnection != null)
                    accessConnection.Close();

                if (dbConn != null)
                    dbConn.Close();

				TSuperBase._accessConnectionCurrentContext = null;
				// Reported as complete (10 of 10) whether the copy finished, skipped the table or
				// threw.
				status(origMessage, 10, 10, progressCurrent, progressTotal);
			}

		}

		/// <summary>
		/// Bracket-quotes an identifier and doubles any ']' inside it, so a]b becomes [a]]b].
		/// </summary>
		private static string QuoteName(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

        #endregion

        #region Column Info Private Class

        /// <summary>
        /// Per-column metadata taken from the source reader; parameterName and columnName are
        /// rebuilt from the ordinal and name on each access.
        /// </summary>
        private class ColumnInfo
		{
			public int ordinal;
			public String internalColumnName;
			public Type type;

			public String parameterName
			{
				get{ return String.Format("@p{0}", ordinal); }
			}


			public String columnName
			{
				get{ return String.Format("[{0}]", internalColumnName.Replace("]", "]]")); }
			}

			public ColumnInfo(int _ordinal, Type _type, string _columnName)
			{
				ordinal = _ordinal;
				type = _type;
				internalColumnName = _columnName;
			}
            
		}
        #endregion

        private TContext.TContextInfo destinationContextInfo;
        private TContext.TContextInfo sourceContextInfo;
        private List<ColumnInfo> schema;
	}
}
