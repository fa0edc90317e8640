using NorvaRo.Helpers;
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class AddCertLoginPrivToAdmin : DataVersionChange
    {
        public override string ChangeHash { get { return "0ab9a4e2-45e4-420c-bc48-f80c6e4722ba"; } }
        public override string FriendlyDescription { get { return "Adding can login to standalone accounts"; } }
        public override bool RunAgainstNewDatabases { get { return true; } }

        /// <summary>
        /// Only users with no Contact get these five privileges. Users linked to a contact are not
        /// touched, and an empty list changes nothing.
        /// </summary>
        public override DataVersionChangeRunResult Run()
        {
            // Give admin priv to everyone who doesn't have an assigned contact type (this is generally an admin user - everyone who we're charging is)
            DefaultPrivHelper.ApplyDefaultPriv(TUser.GetList().FindAll(o => o.Contact == null), new List<TConst.ePriv>()
            {
                TConst.ePriv.CertCanUseOffice,
                TConst.ePriv.CertCanViewDefaultSettings,
                TConst.ePriv.ManageStaff,
                TConst.ePriv.CertCanChangePasswords,
                TConst.ePriv.ManagePrivileges,
            });

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
