/*
 * Lists the data changes for the Garrora4 flavour. Add creates one DataVersion per distinct
 * version string, in order of first appearance, and later entries with the same string join that
 * group. Run order therefore follows first appearance, not version number.
 */
namespace Garrora.Data.DatabaseDataManager
{
	public class Garrora4DataVersion : ApplicationDataVersion
	{
		public override Core.eMajorFlavour Major
		{
			get { return Core.eMajorFlavour.Garrora4; }
		}

		public override Core.eMinorFlavour Minor
		{
			get { return Core.eMinorFlavour.None; }
		}

		public override void Build()
		{
			Add<FurloughUpdateOldRecords>("4.2.332.0");
			Add<CleanOldReminders>("4.2.332.0");
			Add<CleanOldMessages>("4.2.332.0");
			Add<CleanMessageQueueAndReminders338>("4.2.338.0");

			Add<DRCTaxCodes>("4.2.335.0");
			Add<DefaultActionListDisplayOrdersToIds>("4.2.334.0");
			Add<AddStandardCompulsoryActionListCategories>("4.2.334.0");
			Add<InsertHistoricalRefrigerantSystemActionListCompletePercents>("4.2.335.14");
			Add<DRCInvoiceTemplate>("4.2.335.14");
			Add<DocumentTypeStatusDefaults>("4.2.336.0");
			Add<GiveOffice365SharedAccountAccess_AdminGroup>("4.2.335.25");
			Add<CleanJobTemplateTimeItems>("4.2.336.10");
			Add<SLATypeDefaultToJob>("4.2.337.0");
			Add<OrderRateLabels>("4.2.338.0");
			Add<IndexGUIDHistory>("4.2.338.0");
			Add<QuoteWithEquipmentTemplate>("4.2.338.0");
			Add<DRCCreditNoteTemplate>("4.2.338.0");
			Add<GiveEveryoneDeletCallCallbackPriv>("4.2.338.0");
			Add<DocumentIncludeInPrint>("4.2.339.0");
			Add<OnlineUsersPriv>("4.2.339.37");
			Add<ConvertDocumentFileLocationToNVarCharMAX>("4.2.339.37");
			Add<QBO_AES>("4.2.339.46");
			Add<CommunicationTemplateHTMLFields>("4.2.342.0");
			Add<InsertContactTypesDefaults>("4.2.342.0");
			Add<PropertyChangeDecimalColumn>("4.2.342.0");
			Add<GiveCanTakeCustomerOffHoldPriv>("4.2.340.0");
			Add<GiveCanAddCompanyPriv>("4.2.342.0");
		}
	}
}
