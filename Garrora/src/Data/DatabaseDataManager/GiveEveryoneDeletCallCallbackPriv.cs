using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class GiveEveryoneDeletCallCallbackPriv : DataVersionChange
    {
        public override string ChangeHash { get { return "8e567315-d695-445c-8e4a-7de6100d190b"; } }
        public override string FriendlyDescription { get { return "Adding call/callback privs"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // everyone gets access (everyone gets to see the button, it normally has some way of showing the admin
            // that they aren't allowed to delete calls)
            TPrivilege p = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.CanDeleteCalls);
            TPrivilege p2 = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.CanDeleteCallBacks);
            // Both privileges are granted to every group. Each one is looked up once, before the
            // loop.
            foreach (TGroup g in TGroup.GetList())
            {
                new TGroupPriv(g.ID, p.Name, true, false, true, true);
                new TGroupPriv(g.ID, p2.Name, true, false, true, true);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
