
/*
 * Run creates one task with a fixed subject, saves it through Add followed by Update, and reports
 * OK. It is also flagged to run against new databases. There is no exception handling, so a failed
 * save propagates.
 */
namespace Garrora.Data.DatabaseDataManager.VersionChanges.Certification
{
    public class CertificateTaskChange : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "A5AD49A0-EC8F-4F29-9DC9-8DFE706A096";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Cert Task Change Object";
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
            TTask task = new TTask();
            task.Subject = "hello from object";
            // Add followed by Update, the same sequence IndexGUIDHistory uses for its rows.
            task.Add();
            task.Update();
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }
    }    
}
