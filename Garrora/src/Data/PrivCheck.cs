using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// The check that follows a saved privilege change (a group's or a user's privilege, a user's
    /// group): the user making the change must hold the privilege concerned, so no one hands on a
    /// privilege they lack. With no signed-in user (start-up, the defaults set-up) nothing is checked.
    /// </summary>
    public static class PrivCheck
    {
        public static void Check(TBase original, TConst.ePriv privilege)
        {
            TUser accessor = TContext.Current.UserInfo?.User;
            if (accessor == null)
                return;

            if (!accessor.HasPrivilege(privilege))
                throw new GarroraMissingPrivilegeException(string.Format("{0} may not change {1}: the privilege {2} is not held.", accessor.UserName, original, privilege));
        }
    }
}
