namespace Garrora.Data.DatabaseDataManager
{
	public class CertificationDataVersion_Shared : ApplicationDataVersion
	{
		public override Core.eMajorFlavour Major
		{
			get { return Core.eMajorFlavour.Certification; }
		}

		public override Core.eMinorFlavour Minor
		{
			get { return Core.eMinorFlavour.Shared; }
		}

		public override void Build()
		{
			// The Shared minor is a specific minor value, not zero, so it matches only databases
			// with that minor.
			Add<AddCertificationGroup>("1.0.50.0");
			Add<AddCertLoginPrivToAdmin>("1.0.50.0");
			Add<IndexGUIDHistory>("1.0.55.0");

			Add<DocumentIncludeInPrint>("1.0.56.0");
			Add<ConvertDocumentFileLocationToNVarCharMAX>("1.0.56.0");
			Add<OnlineUsersPriv>("1.0.58.0");

		}
	}

}
