
/*
 * Run widens the FileLocation column of the Document table to a long-text type and picks the
 * statement by the current database type: nvarchar(max) on SQL Server, memo on Access. On any
 * other database type it runs no statement but still reports OK.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class ConvertDocumentFileLocationToNVarCharMAX : DataVersionChange
    {
        #region Properties

        public override string ChangeHash
        {
            get
            {
                return "dc99e3e8-33ed-457d-9fe2-6faee99f112f";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Changing document filelocation to nvarchar(MAX)";
            }
        }

        public override bool RunAgainstNewDatabases
        {
            get
            {
                //you might want to set this to true if its doing something in table data
                return false;
            }
        }
        #endregion

        public override DataVersionChangeRunResult Run()
        {
            //Increase the size of the file location.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                // The column stays nullable, so rows without a file location remain valid after
                // the change.
                Sql.Execute("ALTER TABLE [Document] ALTER COLUMN [FileLocation] nvarchar(max) NULL");
            }
            else if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // memo is the Access long-text type that plays the part of nvarchar(max) here.
                Sql.Execute("ALTER TABLE [Document] ALTER COLUMN [FileLocation] memo NULL");
            }
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }
        
    }
}
