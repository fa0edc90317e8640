/*
 * Base class for conversions that read a source table described by field mappings.
 * GenerateSourceReader turns the mappings into a select list, adds an optional filter on
 * ForeignDataColumn and any extra SQL, then opens a connection from SetUpConnection and returns a
 * reader bound to that connection. SetUpConnection picks an OleDb or SQL connection from the
 * static SourceConnection spec. This spec is shared across the whole class hierarchy and must be
 * set before any reader is built.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using static Garrora.Data.ConversionBase;

namespace WelviMex.DataConversion
{
	public abstract class JSONConversionBase
	{
		// ***********************************
		// *** Static Methods and Variables
		// ***********************************

		protected static IConnectionSpec SourceConnection { get; set; }


		// ***********************************
		// *** non Static Stuffs
		// ***********************************

		public abstract List<MapBase> GetSpecificMap();
		/// <summary>
		/// Used as the FROM table of the generated select.
		/// </summary>
		public abstract string SourceTable { get; }
		/// <summary>
		/// An empty value turns off the foreign ID filter even when a foreignID is given.
		/// </summary>
		public abstract string ForeignDataColumn { get; }

		/// <summary>
		/// Builds and runs a select of the mapped source fields, optionally filtered on
		/// ForeignDataColumn. The caller owns the returned reader; closing it closes the connection opened for it.
		/// </summary>
		public DbDataReader GenerateSourceReader(List<MapBase> mappings, int? foreignID = null, string additionalSQL = "")
		{
			try
			{
				string fieldMappings = "";
				// Only FieldMapping and DynamicFieldMapping add columns; other mapping types are
				// skipped, as are dynamic mappings with no source field.
				foreach (MapBase mapping in mappings)
				{
					if (mapping is FieldMapping)
					{
						FieldMapping fieldmapping = mapping as FieldMapping;
						fieldMappings += (fieldmapping.SourceField + ", ");
					}
					else if (mapping is DynamicFieldMapping)
					{
						DynamicFieldMapping fieldmapping = mapping as DynamicFieldMapping;
						if (!string.IsNullOrEmpty(fieldmapping.SourceField))
						{
							fieldMappings += (fieldmapping.SourceField + ", ");
						}
					}
				}
				// Removes the trailing ", ", so that "ID, Title, " becomes "ID, Title".
				fieldMappings = fieldMappings.TrimEnd();
				fieldMappings = fieldMappings.TrimEnd(',');

				string sql;
				sql = "Select " + fieldMappings;
				sql += " From " + SourceTable;
				// The filter is added only for a positive foreignID with a column set; for
				// example, foreignID 12 and column ClientID give " Where ClientID = 12", while
				// null or 0 adds nothing.
				if (foreignID != null && foreignID.Value > 0 && !string.IsNullOrEmpty(ForeignDataColumn))
				{
					sql += (string.Format(" Where {0} = {1}", ForeignDataColumn, foreignID));
				}
				if (!string.IsNullOrEmpty(additionalSQL))
				{
					sql += (" " + additionalSQL);
				}

				DbConnection con = SetUpConnection(eTarget.Source);
				con.Open();
				try
				{
					DbCommand cmd = con.CreateCommand();
					cmd.CommandText = sql;
					cmd.CommandType = System.Data.CommandType.Text;
					// CloseConnection ties the connection's lifetime to the reader, so closing the
					// reader also closes the connection.
					return cmd.ExecuteReader(CommandBehavior.CloseConnection);
				}
				catch
				{
					// No reader will own the connection if creating or running the command fails,
					// so it is closed here before the exception is rethrown.
					con.Close();
					throw;
				}
			}
			catch (DbException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns null for an empty connection string and for connection types other than Access
		/// and SQL, so callers must be prepared for null.
		/// </summary>
		public DbConnection SetUpConnection(eTarget target)
		{
			eConnectionType connectionType;
			string connectionString;

			if (target == eTarget.Source)
			{
				connectionType = SourceConnection.ConnectionType;
				connectionString = SourceConnection.ConnectionString;
			}
			else
			{
				// Any target other than Source gets an empty connection string, so this method
				// returns null for it.
				connectionType = eConnectionType.Access;
				connectionString = "";
			}

			try
			{
				if (!string.IsNullOrEmpty(connectionString))
				{
					switch (connectionType)
					{
						case eConnectionType.Access:
							return new OleDbConnection(connectionString);
						case eConnectionType.SQL:
							return new SqlConnection(connectionString);
						default:
							return null;
					}
				}
				return null;
			}
			catch (SqlException ex)
			{
				throw ex;
			}
			catch (OleDbException ex)
			{
				throw ex;
			}
		}
	}
}
