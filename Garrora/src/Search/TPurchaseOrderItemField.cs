/*
 * Lists the filterable purchase order item fields as pipe-separated constants holding a label, a
 * type in parentheses, a table alias, a column and sometimes a selector key. Item columns are on
 * the outer class and order header columns are in the nested PurchaseOrder class.
 */
namespace Garrora.Search
{
	public class TPurchaseOrderItemField : TSearchableFieldClass
	{
		public const string poItemTable = "PurchaseOrderItem";
		public const string poTable = "_PURCHASEORDER_PurchaseOrder";

		[GarroraCanFilter(false, true)]
		public const string ID = "Item ID|(string)|" + poItemTable + "|ID";
		[GarroraCanFilter]
		public const string Description = "Description|(text)|" + poItemTable + "|Description_PlainText";
		[GarroraCanFilter]
		public const string ProductID = "Product|(int)|" + poItemTable + "|ProductID|PRODUCT_SELECT_BUTTON";
		[GarroraCanFilter]
		public const string PartReference = "Part Ref|(string)|" + poItemTable + "|PartReference";

		/// <summary>
		/// TPurchaseOrderItemSearch.GetJoins tests membership here with IsFieldInClass to add the
		/// order join; the constant StatusID reads column CategoryClassificationID.
		/// </summary>
		public class PurchaseOrder
		{
			[GarroraCanFilter]
			public const string CompanyID = "Supplier|(int)|" + poTable + "|CompanyID|SUPPLIER_SELECT_BUTTON";
			[GarroraCanFilter]
			public const string PONo = "PO No|(int)|" + poTable + "|PONumber";
			[GarroraCanFilter]
			public const string OrderRef = "Order Ref|(string)|" + poTable + "|OrderRef";
			[GarroraCanFilter]
			public const string StatusID = "PO Category|(int)|" + poTable + "|CategoryClassificationID|PURCHASEORDER_CATEGORY_DROPDOWN";
			[GarroraCanFilter]
			public const string StartDate = "PO Date|(datetime)|" + poTable + "|OrderDate";
		}
	}
}
