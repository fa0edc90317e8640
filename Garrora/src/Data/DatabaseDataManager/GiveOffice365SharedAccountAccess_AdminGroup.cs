/*
 * Grants the shared Office 365 accounts privilege to every group named admin, in any letter case,
 * and leaves all other groups unchanged. The step skips new databases.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class GiveOffice365SharedAccountAccess_AdminGroup : DataVersionChange
    {
        public override string ChangeHash { get { return "b53e01fe-1294-4af7-af78-df315af32b2b"; } }
        public override string FriendlyDescription { get { return "Giving admin group default access to search/send from shared Office 365 accounts"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // The privilege is looked up once, before the loop, and the same name is used for each
            // matching group.
            TPrivilege p = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.Office365CanUseSharedAccounts);
            foreach (TGroup g in TGroup.GetList())
            {
                // The name is compared in lower case, so "Admin" and "ADMIN" both match, and every
                // matching group is granted.
                if (g.Name.ToLower() == "admin")
                {
                    // The TGroupPriv constructor does the grant and the object itself is not kept.
                    // The four flags match those used in the other group privilege steps.
                    new TGroupPriv(g.ID, p.Name, true, false, true, true);
                }
            }
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
