/*
 * Sets every day flag, Monday through Sunday, to true on every StaffFurlough row. There is no
 * WHERE clause, so existing furlough records count for all seven days.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class FurloughUpdateOldRecords : DataVersionChange
    {
        public override string ChangeHash { get { return "773c7821-da8d-4cc9-babb-1e705e66573f"; } }
        public override string FriendlyDescription { get { return "Updating existing furlough records"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Rows that already had some days set to false are overwritten as well.
            Sql.Execute(Sql.Format("UPDATE [StaffFurlough] SET [Monday]={true}, [Tuesday]={true}, [Wednesday]={true}, [Thursday]={true}, [Friday]={true}, [Saturday]={true}, [Sunday]={true}"));
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
