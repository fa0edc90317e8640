using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class GiveCanTakeCustomerOffHoldPriv : DataVersionChange
    {
        public override string ChangeHash { get { return "35b9fe97-9fd6-44a1-a35d-4a727e41b565"; } }
        public override string FriendlyDescription { get { return "Adding CanTakeCustomerOnOrOffHold priv"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // everyone gets access (they can probably see the company list, then see that the button
            // doesn't work on some so let's make the button work for everyone)
            TPrivilege p = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.CanTakeCustomeOnOrOffHold);
            // Every group gets the privilege, so the control works for all users who can reach it.
            foreach (TGroup g in TGroup.GetList())
            {
                new TGroupPriv(g.ID, p.Name, true, false, true, true);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
