using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;

using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// Manages a transaction (SQL or Access).
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Every transaction this class begins uses ReadCommitted.
        /// </summary>
        IsolationLevel transactionMode = IsolationLevel.ReadCommitted;


        #region Constructors and Private Methods

        public Transaction() : this(TContext.Current) { }

        /// <summary>
        /// Explicitly set connection info
        /// </summary>
        public Transaction(TContext.TContextInfo ci)
        {
            _ci = ci;
        }
        #endregion

        #region Properties

        TContext.TContextInfo _ci;
        DbConnection _transactionalConnection;

        /// <summary>
        /// Opens a connection lazily for the configured database type; if opening fails this
        /// returns null and tries again on the next access.
        /// </summary>
        public DbConnection TransactionalConnection
        {
            get
            {
                if (_transactionalConnection == null)
                {
                    TContext.TContextInfo ci;

                    if (_ci == null)
                        ci = TContext.Current;
                    else
                        ci = _ci;

                    if (ci.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
                        _transactionalConnection = new SqlConnection(ci.DbConfig.ConnectionString);
                    else if (ci.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                        _transactionalConnection = new OleDbConnection(ci.DbConfig.ConnectionString);
                    else
                        throw new Core.Exceptions.NotImplementedYet("unimplemented database type");

                    try
                    {

                        _transactionalConnection.Open();
                    }
                    catch (Exception)
                    {
                        _transactionalConnection = null;
                    }
                }
                return _transactionalConnection;
            }

            set { _transactionalConnection = value; }
        }

        /// <summary>
        /// SQLTransaction, needed to run multiple commands on the transactional connection
        /// </summary>
        public DbTransaction dbTransaction;
        /// <summary>
        /// Explicitly start a transaction
        /// </summary>
        public void BeginTransaction()
        {
            // Reads _ci directly, so an instance built with a null context fails here even though
            // the getter would fall back to the current context.
            if (_ci.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
                dbTransaction = (TransactionalConnection as SqlConnection).BeginTransaction(transactionMode);
            else if (_ci.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                dbTransaction = (TransactionalConnection as OleDbConnection).BeginTransaction(transactionMode);
            else
                throw new NotImplementedYet();
        }
        /// <summary>
        /// Explicitly commit a transaction and release the database connection
        /// </summary>
        public void CommitTransaction()
        {
            dbTransaction.Commit();
            // The connection is disposed and the reference cleared; the next access opens a new connection.
            _transactionalConnection.Dispose();
            _transactionalConnection = null;
        }
        /// <summary>
        /// Explicitly roll back a transaction and release the database connection
        /// </summary>
        public void RollbackTransaction()
        {
            dbTransaction.Rollback();
            _transactionalConnection.Dispose();
            _transactionalConnection = null;

        }
        #endregion
    }
}
