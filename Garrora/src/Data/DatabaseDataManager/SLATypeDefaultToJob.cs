/*
 * Sets the Type of every service level agreement that has none to 'Job' in a single UPDATE. The
 * step runs on existing databases only.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class SLATypeDefaultToJob : DataVersionChange
    {
        public override string ChangeHash { get { return "97008c58-2b79-45f4-ace4-00ddb16c61e8"; } }
        public override string FriendlyDescription { get { return "Defaulting existing service level agreements to type:Job"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Only null or empty types become 'Job'; SLAs that already have a type keep it.
            Sql.Execute(Sql.Format("UPDATE [ServiceLevelAgreement] SET [Type]='Job' WHERE ([Type] is null or [Type]='') {!dad}"));
            // OK is returned whether the update changed many rows or none, because the affected
            // row count is not checked.
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
