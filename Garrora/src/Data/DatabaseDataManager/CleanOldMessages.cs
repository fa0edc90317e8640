/*
 * Delegates the whole change to TMessageQueue.DailyClean and reports OK once it returns. An
 * exception from DailyClean propagates out of Run, and no result is returned.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class CleanOldMessages : DataVersionChange
    {
        public override string ChangeHash { get { return "3121167c-d9b1-4005-98b7-210dde5659a2"; } }
        public override string FriendlyDescription { get { return "Cleaning message queue table"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            TMessageQueue.DailyClean();
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
