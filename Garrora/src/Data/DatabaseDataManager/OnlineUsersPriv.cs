/*
 * Looks up the CanViewOnlineUsers privilege and constructs a TGroupPriv for it on each group,
 * passing true, false, true, true. It reports OK when every group is done.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    /// <summary>
    /// Ensures all new 'Online Users' privilege is enabled on all groups
    /// </summary>
    public class OnlineUsersPriv : DataVersionChange
    {
        public override bool RunAgainstNewDatabases => false;
        public override string ChangeHash => "9f1265e8-b91e-4a53-bdf0-6e201105ea86";
        public override string FriendlyDescription => "Creating Can View Online Users Priv";

        public override DataVersionChangeRunResult Run()
        {
            // If the privilege is missing from the list, Find returns null and reading Name inside
            // the loop throws.
            var onlineUsersPriv = TPrivilege.GetList().Find(p => p.Enum == TConst.ePriv.CanViewOnlineUsers);

            TGroup.GetList().ForEach(g => {
                _ = new TGroupPriv(g.ID, onlineUsersPriv.Name, true, false, true, true);
            });
            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
