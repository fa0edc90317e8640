/*
 * Reports a table that is absent and creates it from its TableSchemaBase, which is fixed at
 * construction and can't be replaced from outside afterwards.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement
{
    public class MissingTable : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return true; }
        }

        public TableSchemaBase TableSchema { get; private set; }

        public override string BadDatabaseActionTypeString
        {
            get { return "Missing Table"; }
        }

        public override string Message
        {
            get
            {
                return "Missing table " + TableSchema.DatabaseTable;
            }
        }

        public override string UserFriendlyMessage
        {
            get { return "Adding table " + TableSchema.DatabaseTable; }
        }

        public MissingTable(TableSchemaBase schema, string Connection)
            : base(Connection)
        {
            TableSchema = schema;
        }

        public override void RunAction()
        {
            try
            {
                // Creation uses the major part of the current context's application flavour.
                TableSchema.Create(Connection, TContext.Current.ApplicationFlavour.Major, true);
            }
            catch (DbException dbex)
            {
                // An already-exists error is swallowed only when its message names this table, as
                // its stripped name in single quotes compared case-insensitively; for table Orders
                // the lowered message must contain 'orders'.
                if (dbex.Error != Core.Db.Errors.TableAlreadyExists
                    || !dbex.Message.ToLower().Contains("'" + TableSchema.StrippedTableName.ToLower() + "'"))
                {
                    throw;
                }
            }
        }
    }
}
