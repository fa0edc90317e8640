/*
 * Lists the data changes for the Certification flavour with the E2ECertificationCore_Solo minor.
 */
namespace Garrora.Data.DatabaseDataManager
{
	public class CertificationDataVersion_GENERIC : ApplicationDataVersion
	{
		public override Core.eMajorFlavour Major
		{
			get { return Core.eMajorFlavour.Certification; }
		}

		public override Core.eMinorFlavour Minor
		{
			get { return Core.eMinorFlavour.E2ECertificationCore_Solo; }
		}

		public override void Build()
		{
			Add<AddCanChangePasswordPrivToAdminAccount>("1.0.49.0");
			Add<AddCanViewSettingsPrivToAdminAccount>("1.0.49.0");
			Add<AddOftecQualification>("1.0.53.0");
			Add<VerifiedTemplatePackIsEnabled>("1.0.55.0");
		}
	}
}
