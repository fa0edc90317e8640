/*
 * Grants the CertCanViewDefaultSettings privilege, through DefaultPrivHelper, to each user whose
 * Contact is null, and reports success by returning OK.
 */
namespace Garrora.Data.DatabaseDataManager
{
	using NorvaRo.Helpers;

	public class AddCanViewSettingsPrivToAdminAccount : DataVersionChange
	{
		public override string ChangeHash
		{
			get { return "68bfe8ec-80f7-4507-9098-fffc3d3367e7"; }
		}

		public override string FriendlyDescription
		{
			get { return "Adding Can view default settings to admin account"; }
		}

		public override bool RunAgainstNewDatabases
		{
			// True keeps InsertUpdateOnlyHashes from pre-recording this hash as skipped, so the
			// change also runs on freshly created databases.
			get { return true; }
		}

		public override DataVersionChangeRunResult Run()
		{
			// We want to add the default privs to any NON - user accounts.
			DefaultPrivHelper.ApplyDefaultPriv(
				TUser.GetList().FindAll(o => o.Contact == null), // non people accounts
				new System.Collections.Generic.List<TConst.ePriv> { TConst.ePriv.CertCanViewDefaultSettings });

			return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
		}
	}
}
