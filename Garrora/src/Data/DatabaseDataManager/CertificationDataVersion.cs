namespace Garrora.Data.DatabaseDataManager
{
	public class CertificationDataVersion : ApplicationDataVersion
	{
		public override Core.eMajorFlavour Major
		{
			get { return Core.eMajorFlavour.Certification; }
		}

		public override Core.eMinorFlavour Minor
		{
			get { return Core.eMinorFlavour.E2E; }
		}

		public override void Build()
		{
			// These share hashes with the generic set, so a database that matches both applies
			// each change once.
			Add<AddCanChangePasswordPrivToAdminAccount>("1.0.49.0");
			Add<AddCanViewSettingsPrivToAdminAccount>("1.0.49.0");
			Add<ApplyTToolOwner>("1.0.50.0");
		}
	}
}
