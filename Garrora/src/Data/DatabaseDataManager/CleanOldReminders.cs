/*
 * Delegates the whole change to TReminder.DailyClean, passing 100000, and reports OK once it
 * returns. An exception from DailyClean propagates out of Run, and no result is returned.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class CleanOldReminders : DataVersionChange
    {
        public override string ChangeHash { get { return "554935ba-d8b8-43cb-ab38-adb61430bff0"; } }
        public override string FriendlyDescription { get { return "Cleaning reminder table"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            TReminder.DailyClean(100000);
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
