/*
 * Creates a connection and a command for the given SQL, choosing SqlClient or OleDb classes from
 * the configured database type, and releases both on Dispose. The connection is not opened here;
 * callers open it.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using Core;

namespace Garrora.Data_Classes
{
	public class MConenctionInfo : IDisposable
	{
		private DbConnection conn;
		private DbCommand command;
		public DbConnection Connection
		{
			get
			{
				return conn;
			}
		}

		public DbCommand Command
		{
			get
			{
				return command;
			}
		}

		public MConenctionInfo(string sql)
		{
			SetupConnection(sql);
		}

		private void SetupConnection(string sql)
		{
			// For any other database type, both fields stay null.
			if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
			{
				conn = new SqlConnection(TContext.Current.DbConfig.ConnectionString);
				command = new SqlCommand(sql, conn as SqlConnection);
			}
			else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
			{
				conn = new OleDbConnection(TContext.Current.DbConfig.ConnectionString);
				command = new OleDbCommand(sql, conn as OleDbConnection);
			}
		}

		private void CleanupConnection()
		{
			// The command is disposed before its connection is closed and disposed.
			if (command != null)
			{
				command.Dispose();
			}
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
			}
		}
		public void Dispose()
		{
			CleanupConnection();
		}
	}
}
