/*
 * Grants the CanCreateCompany privilege with a TGroupPriv on every group, then adds a TUserPriv
 * for each user listed in group 0. Run needs that privilege to be in TPrivilege's list. If it is
 * missing, Find returns null and reading p.Name throws.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class GiveCanAddCompanyPriv : DataVersionChange
    {
        public override string ChangeHash { get { return "7d958064-ffbe-4e07-832e-9dcc2c2de557"; } }
        public override string FriendlyDescription { get { return "Adding Can Add Company priv"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // everyone gets access:
            TPrivilege p = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.CanCreateCompany);
            foreach (TGroup g in TGroup.GetList())
            {
                new TGroupPriv(g.ID, p.Name, true, false, true, true);
            }
            foreach (TUser u in TUser.GetListInGroup(0))  // Give access to default group admin
            {
                // Each user privilege has
                // TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora applied, then is
                // persisted with Add(false) followed by Update.
                TUserPriv up = new TUserPriv(u.ID, p.Name, false);
                up.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                up.Add(false);
                up.Update();
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
