/*
 * Reports a column absent from a table and adds it with an ALTER TABLE statement built from Table,
 * ColumnName and FieldData.
 */
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement
{
    public class MissingColumn : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return true; }
        }

        public string Table { get; set; }
        public string ColumnName { get; set; }
        public string FieldData { get; set; }

        public override string BadDatabaseActionTypeString
        {
            get { return "Missing Column"; }
        }

        public override string Message
        {
            get
            {
                return "Column [" + Table + "].[" + ColumnName + "] " + FieldData + " is missing";
            }
        }
                
        public override string UserFriendlyMessage
        {
            get { return "Adding [" + Table + "].[" + ColumnName + "]"; }
        }

        public MissingColumn(string Connection)
            : base(Connection)
        {
        }

        public override void RunAction()
        {
            // The context found from the connection spec name is passed both to Sql.ChkDataType,
            // which adjusts FieldData, and to Sql.Execute.
            TContext.TContextInfo context = TContext.FindByConnectionSpecName(Connection);
            string fieldData = FieldData;
            fieldData = Sql.ChkDataType(context, FieldData);
            // E.g. table Orders, column Note and definition nvarchar(50) give ALTER TABLE [Orders]
            // Add [Note] nvarchar(50) if ChkDataType leaves the definition unchanged.
            string sql = Sql.Format(false, "ALTER TABLE [{0}] Add [{1}] {2}", Table, ColumnName, fieldData);
            try
            {
                Sql.Execute(context, sql);
            }
            catch (DbException dbex)
            {
                // Errors other than TableAlreadyExists are rethrown.
                if (dbex.Error != Core.Db.Errors.TableAlreadyExists)
                {
                    throw;
                }
            }
        }
    }
}
