namespace Garrora.Data.DatabaseDataManager
{
	public class GarroraRemoteDataVersion : ApplicationDataVersion
	{
		public override Core.eMajorFlavour Major
		{
			get { return Core.eMajorFlavour.GarroraRemote; }
		}

		public override Core.eMinorFlavour Minor
		{
			get { return Core.eMinorFlavour.Shared; }
		}

		public override void Build()
		{
			// The same change classes and hashes appear in other applications under different
			// versions; the hash alone decides whether a change has already run in a database.
			Add<DefaultActionListDisplayOrdersToIds>("6.1.17.0");
			Add<AddStandardCompulsoryActionListCategories>("6.1.17.0");
			Add<InsertHistoricalRefrigerantSystemActionListCompletePercents>("6.1.17.22");
			Add<ConvertDocumentFileLocationToNVarCharMAX>("6.4.10.0");
			Add<CommunicationTemplateHTMLFields>("6.4.10.0");
		}
	}
}
