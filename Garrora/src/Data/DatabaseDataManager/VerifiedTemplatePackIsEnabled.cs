/*
 * Sets IsEnabled to true on every row of the verified template pack table in one unconditional
 * update, including packs that had been switched off. It reports OK once the update completes.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class VerifiedTemplatePackIsEnabled : DataVersionChange
    {
        public override string ChangeHash { get { return "8d4bf045-8875-4cbe-b514-b9ecc81102d4"; } }
        public override string FriendlyDescription { get { return "Setting Cert Packs to active"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Find and update
            Sql.Execute(Sql.Format("update {0} set IsEnabled = {true}", TVerifiedTemplatePack.DatabaseTableName));

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
