/*
 * Reports a table without its primary key and adds one using SQL built by
 * TSQLBuild.BuildPrimaryKeySQL.
 */
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement
{
    public class MissingPK : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return true; }
        }

        public string Table { get; set; }

        public override string BadDatabaseActionTypeString
        {
            get { return "Missing Primary Key"; }
        }

        public override string Message
        {
            get { return "[" + Table + "] is missing it's Primary Key"; }
        }

        public override string UserFriendlyMessage
        {
            get { return "Adding primary key to [" + Table + "]"; }
        }

        public MissingPK(string Connection)
            : base(Connection)
        {
        }

        public override void RunAction()
        {
            try
            {
                // The context looked up from the connection spec name is used twice: its database
                // type sets the builder's flag, true only for SQLServer, and it runs the
                // statement.
                var context = TContext.FindByConnectionSpecName(Connection);
                Sql.Execute(context,
                    TSQLBuild.BuildPrimaryKeySQL(context.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer, Table));
            }
            catch (DbException dbex)
            {
                // A TableAlreadyExists error is swallowed; others are rethrown.
                if (dbex.Error != Core.Db.Errors.TableAlreadyExists)
                {
                    throw;
                }
            }
        }
    }
}
