
/*
 * Run inserts one task row with a fixed subject through a direct SQL insert handed to RunSQL, then
 * reports OK. It is flagged to run against new databases too.
 */
namespace Garrora.Data.DatabaseDataManager.VersionChanges.Certification
{
    public class CertificateTaskChange_SQL : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "75D7B0F5-9F3C-4AAC-99D9-ED4613234FEC";
            }
        }
        public override string FriendlyDescription
        {
            get
            {
                return "Cert Task Change SQL";
            }
        }
        public override bool RunAgainstNewDatabases
        {
            get
            {
                return true;
            }
        }
        public override DataVersionChangeRunResult Run()
        {
            // The row is written without going through TTask, so only Subject is set and the other
            // columns take their database defaults.
            RunSQL(Sql.Format("insert into {0} (Subject) values ('hello task from sql')", TTask.DatabaseTableName));
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }
    }
}
