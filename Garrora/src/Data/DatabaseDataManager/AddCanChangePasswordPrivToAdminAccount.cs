/*
 * Grants the CertCanChangePasswords privilege, through DefaultPrivHelper, to each user whose
 * Contact is null, as a one-off data version change.
 */
namespace Garrora.Data.DatabaseDataManager
{
	using NorvaRo.Helpers;

	public class AddCanChangePasswordPrivToAdminAccount : DataVersionChange
	{
		public override string ChangeHash
		{
			get { return "d6999234-36ac-45c3-9da0-472f51bfedb2"; }
		}

		public override string FriendlyDescription
		{
			get { return "Adding Can change password priv to admin account"; }
		}

		public override bool RunAgainstNewDatabases
		{
			get { return true; }
		}

		public override DataVersionChangeRunResult Run()
		{
			// We want to add the default privs to any NON - user accounts.
			DefaultPrivHelper.ApplyDefaultPriv(
				TUser.GetList().FindAll(o => o.Contact == null), // non people accounts
				new System.Collections.Generic.List<TConst.ePriv> { TConst.ePriv.CertCanChangePasswords });

			// Returning OK makes DataVersion.Run mark the stored hash as successful; a thrown
			// exception leaves it unsuccessful, so the row is purged and the change is retried at
			// the next restructure.
			return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
		}
	}
}
