using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class ApplyTToolOwner : DataVersionChange
    {
        public override string ChangeHash { get { return "c3c0040e-65ae-4393-a524-b323c30e2f2b"; } }
        public override string FriendlyDescription { get { return "Applying TTool owner"; } }
        public override bool RunAgainstNewDatabases { get { return true; } }

        public override DataVersionChangeRunResult Run()
        {
            // Every TTool row that matches {!dad} gets OwnerApp set to the running application's
            // flavour, as TTool.Add stamps new tools, stored as its int.
            Sql.Execute(Sql.Format("update {0} set [OwnerApp]={1} where 1=1 {!dad}", TTool.DatabaseTableName, (int)TContext.Current.ApplicationFlavour.Minor));

            return new DataVersionChangeRunResult() { Message = "OK", Result = eResult.OK };
        }
    }
}
