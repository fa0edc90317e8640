/*
 * Fills DocumentType for documents that have none: 1 when Data is null and 0 otherwise. It also
 * resets CloudStorageStatus to 0 on those same rows. Rows that already hold a DocumentType are
 * untouched, so a second run changes nothing.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class DocumentTypeStatusDefaults : DataVersionChange
    {
        public override string ChangeHash { get { return "daa564c3-546d-48b8-b32d-37d400be8e2c"; } }
        public override string FriendlyDescription { get { return "Upgrading document data"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Access gets IIF and every other database gets a CASE expression. Both produce the
            // same values.
            if(TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                Sql.Execute(Sql.Format("UPDATE [Document] SET [DocumentType] = IIF([Data] IS NULL, 1, 0), [CloudStorageStatus]=0 WHERE [DocumentType] IS NULL {!dad}"));
            }
            else
            {
                Sql.Execute(Sql.Format("UPDATE [Document] SET [DocumentType] = (case when [DATA] IS NULL then 1 else 0 end), [CloudStorageStatus]=0 WHERE [DocumentType] IS NULL {!dad}"));
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
