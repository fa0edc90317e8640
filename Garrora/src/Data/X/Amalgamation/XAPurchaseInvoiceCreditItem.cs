/*
 * Presents purchase invoice items and purchase credit items as a single report row type. Each row
 * works out once which of the two its AmalgamatorItem wraps. Each value getter other than
 * RowTypeString then reads the matching property of that object by name and stores the result in a
 * value field paired with a flag. BuildSearchEngines sets up one search per requested kind, with
 * the required properties and criteria mapped onto that kind's own fields. The
 * XAmalgamationDependency attributes on a column name the source property per kind and agree with
 * the names its getter reads.
 */
using Garrora.Search;
using Garrora.Data.X.Amalgamation.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garrora.Data.X.Amalgamation
{
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XAPurchaseInvoiceCreditItem>))]
	public class XAPurchaseInvoiceCreditItem : XABase
	{
		/// <summary>
		/// Every value field pairs with a _CACHED flag; a getter fills it on first read and never
		/// again, so later changes to AmalgamatorItem are not seen.
		/// </summary>
		private int _ID;
		private bool ID_CACHED = false;
		private XAPurchaseInvoiceCreditItem.eRowType _RowType;
		private bool RowType_CACHED = false;
		private string _RowTypeString;
		private bool RowTypeString_CACHED = false;
		private int _ParentObjectID;
		private bool ParentObjectID_CACHED = false;
		private DateTime? _InvoiceCreditDate;
		private bool InvoiceCreditDate_CACHED = false;
		private string _Description;
		private bool Description_CACHED = false;
		private string _PartReference;
		private bool PartReference_CACHED = false;
		private string _SupplierName;
		private bool SupplierName_CACHED = false;
		private decimal _Quantity;
		private bool Quantity_CACHED = false;
		private string _Ref;
		private bool Ref_CACHED = false;
		private string _TotalNettFormatted;
		private bool TotalNettFormatted_CACHED = false;
		private string _PriceEachFormatted;
		private bool PriceEachFormatted_CACHED = false;

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Unknown covers rows with no wrapped object or one of neither kind; column getters then
		/// skip their switch and keep their default.
		/// </summary>
		public enum eRowType
		{
			Unknown,
			PurchaseInvoiceItem,
			PurchaseCreditItem,
		}

		/// <summary>
		/// Adds an entry only for each kind listed in objectTypes: asking for just credit items
		/// yields one entry, and asking for neither yields an empty list.
		/// </summary>
		public override List<XASearchItem_Base> BuildSearchEngines(List<XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchCriteria)
		{
			List<XASearchItem_Base> results = new List<XASearchItem_Base>();
			if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.PurchaseInvoiceItems))
			{
				List<string> rp = XAmalgamationItemBase.GetSubObjectProperties<XPurchaseInvoiceItem, XAPurchaseInvoiceCreditItem>(requiredProperties);
				// Mapped from this row type's field constants onto the invoice item's fields; the
				// result is null when no criteria were given or none map, and it is passed on as
				// such.
				TSearchCriteriaGroup scg = BuildMappedSearchCriteriaGroup(typeof(XAPurchaseInvoiceCreditItemField), typeof(TPurchaseInvoiceItemField), searchCriteria);
				results.Add(new XASearchItem<XPurchaseInvoiceItem>(scg, rp));
			}
			if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.PurchaseCreditItems))
			{
				List<string> rp = XAmalgamationItemBase.GetSubObjectProperties<XPurchaseCreditItem, XAPurchaseInvoiceCreditItem>(requiredProperties);
				// Mapped separately, so one criterion can survive for credit items while being
				// dropped for invoice items, or the reverse.
				TSearchCriteriaGroup scg = BuildMappedSearchCriteriaGroup(typeof(XAPurchaseInvoiceCreditItemField), typeof(TPurchaseCreditItemField), searchCriteria);
				results.Add(new XASearchItem<XPurchaseCreditItem>(scg, rp));
			}
			return results;
		}

		/// <summary>
		/// Both kinds read the wrapped object's ID; an Unknown row gives 0.
		/// </summary>
		public override int ID
		{
			get
			{
				if (!ID_CACHED)
				{
					_ID = 0;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_ID = AmalgamatorItem.GetValue<int>("ID");
							break;
						case eRowType.PurchaseCreditItem:
							_ID = AmalgamatorItem.GetValue<int>("ID");
							break;
					}
					ID_CACHED = true;
				}
				return _ID;
			}
		}

		/// <summary>
		/// The invoice check runs first, so it wins should both type tests pass.
		/// </summary>
		public eRowType RowType
		{
			get
			{
				if (!RowType_CACHED)
				{
					// A null AmalgamatorItem gives Unknown, and that result is cached as well:
					// reading RowType before AmalgamatorItem is assigned leaves the row Unknown
					// for good and every column at its default.
					_RowType = eRowType.Unknown;
					if (AmalgamatorItem != null)
					{
						if (AmalgamatorItem.IsType(typeof(XPurchaseInvoiceItem)))
						{
							_RowType = eRowType.PurchaseInvoiceItem;
						}
						else if (AmalgamatorItem.IsType(typeof(XPurchaseCreditItem)))
						{
							_RowType = eRowType.PurchaseCreditItem;
						}
					}
					RowType_CACHED = true;
				}
				return _RowType;
			}
		}

		/// <summary>
		/// Needs only RowType, not any source property, so it carries no dependency attributes; it
		/// is the one string column giving "" rather than null for an Unknown row.
		/// </summary>
		[GarroraReportOptions(true, false, "Type (Invoice/Credit Item)")]
		[XGroupable]
		public string RowTypeString
		{
			get
			{
				if (!RowTypeString_CACHED)
				{
					_RowTypeString = "";
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_RowTypeString = "Invoice Item";
							break;
						case eRowType.PurchaseCreditItem:
							_RowTypeString = "Credit Item";
							break;
					}
					RowTypeString_CACHED = true;
				}
				return _RowTypeString;
			}
		}

		/// <summary>
		/// Each kind keeps its parent's ID under a different name, PurchaseInvoiceID or
		/// PurchaseCreditID; an Unknown row gives 0.
		/// </summary>
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "PurchaseInvoiceID" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "PurchaseCreditID" })]
		public int ParentObjectID
		{
			get
			{
				if (!ParentObjectID_CACHED)
				{
					_ParentObjectID = 0;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_ParentObjectID = AmalgamatorItem.GetValue<int>("PurchaseInvoiceID");
							break;
						case eRowType.PurchaseCreditItem:
							_ParentObjectID = AmalgamatorItem.GetValue<int>("PurchaseCreditID");
							break;
					}
					ParentObjectID_CACHED = true;
				}
				return _ParentObjectID;
			}
		}

		/// <summary>
		/// Invoice rows read InvoiceDate and credit rows read CreditDate; an Unknown row gives
		/// null.
		/// </summary>
		[GarroraReportOptions(true, true, "Invoice/Credit Date")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "InvoiceDate" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "CreditDate" })]
		public DateTime? InvoiceCreditDate
		{
			get
			{
				if (!InvoiceCreditDate_CACHED)
				{
					_InvoiceCreditDate = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_InvoiceCreditDate = AmalgamatorItem.GetValue<DateTime?>("InvoiceDate");
							break;
						case eRowType.PurchaseCreditItem:
							_InvoiceCreditDate = AmalgamatorItem.GetValue<DateTime?>("CreditDate");
							break;
					}
					InvoiceCreditDate_CACHED = true;
				}
				return _InvoiceCreditDate;
			}
		}

		/// <summary>
		/// Description, PartReference, SupplierName, Quantity and both formatted money columns read
		/// one same-named property on either kind, so their two switch branches are alike. Adding a
		/// third kind means a new branch here and a new dependency attribute.
		/// </summary>
		[GarroraReportOptions(true, true, "Description")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "Description" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "Description" })]
		public string Description
		{
			get
			{
				if (!Description_CACHED)
				{
					_Description = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_Description = AmalgamatorItem.GetValue<string>("Description");
							break;
						case eRowType.PurchaseCreditItem:
							_Description = AmalgamatorItem.GetValue<string>("Description");
							break;
					}
					Description_CACHED = true;
				}
				return _Description;
			}
		}

		[GarroraReportOptions(true, true, "Part Ref")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "PartReference" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "PartReference" })]
		public string PartReference
		{
			get
			{
				if (!PartReference_CACHED)
				{
					_PartReference = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_PartReference = AmalgamatorItem.GetValue<string>("PartReference");
							break;
						case eRowType.PurchaseCreditItem:
							_PartReference = AmalgamatorItem.GetValue<string>("PartReference");
							break;
					}
					PartReference_CACHED = true;
				}
				return _PartReference;
			}
		}

		/// <summary>
		/// A new or renamed source property needs changing in both the attributes and the two
		/// GetValue calls, which must stay in step.
		/// </summary>
		[GarroraReportOptions(true, true, "Supplier")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "SupplierName" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "SupplierName" })]
		public string SupplierName
		{
			get
			{
				if (!SupplierName_CACHED)
				{
					_SupplierName = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_SupplierName = AmalgamatorItem.GetValue<string>("SupplierName");
							break;
						case eRowType.PurchaseCreditItem:
							_SupplierName = AmalgamatorItem.GetValue<string>("SupplierName");
							break;
					}
					SupplierName_CACHED = true;
				}
				return _SupplierName;
			}
		}

		/// <summary>
		/// Defaults to 0m, not null, for an Unknown row, so this value alone cannot tell such a row
		/// apart from a zero quantity.
		/// </summary>
		[GarroraReportOptions(true, true, "Quantity")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "Quantity" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "Quantity" })]
		public decimal Quantity
		{
			get
			{
				if (!Quantity_CACHED)
				{
					_Quantity = 0m;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_Quantity = AmalgamatorItem.GetValue<decimal>("Quantity");
							break;
						case eRowType.PurchaseCreditItem:
							_Quantity = AmalgamatorItem.GetValue<decimal>("Quantity");
							break;
					}
					Quantity_CACHED = true;
				}
				return _Quantity;
			}
		}

		/// <summary>
		/// Reads InvoiceRef or CreditRef by kind; it is the last of the columns whose source name
		/// differs per kind.
		/// </summary>
		[GarroraReportOptions(true, true, "Invoice/Credit Ref")]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "InvoiceRef" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "CreditRef" })]
		public string Ref
		{
			get
			{
				if (!Ref_CACHED)
				{
					_Ref = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_Ref = AmalgamatorItem.GetValue<string>("InvoiceRef");
							break;
						case eRowType.PurchaseCreditItem:
							_Ref = AmalgamatorItem.GetValue<string>("CreditRef");
							break;
					}
					Ref_CACHED = true;
				}
				return _Ref;
			}
		}

		/// <summary>
		/// Taken as the wrapped object's already formatted text, not a number; the options show it
		/// right-aligned with display format and summary set to None.
		/// </summary>
		[GarroraReportOptions(true, true, "Total Nett",displayFormat: GarroraReportOptions.eDisplayFormat.None,summaryType: GarroraReportOptions.eSummaryType.None,usage: GarroraReportOptions.eUsage.ListsAndReports,alignment: GarroraReportOptions.eAlignment.Right)]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "TotalNettFormatted" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "TotalNettFormatted" })]
		public string TotalNettFormatted
		{
			get
			{
				if (!TotalNettFormatted_CACHED)
				{
					// Null for an Unknown row, like the other formatted column below.
					_TotalNettFormatted = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_TotalNettFormatted = AmalgamatorItem.GetValue<string>("TotalNettFormatted");
							break;
						case eRowType.PurchaseCreditItem:
							_TotalNettFormatted = AmalgamatorItem.GetValue<string>("TotalNettFormatted");
							break;
					}
					TotalNettFormatted_CACHED = true;
				}
				return _TotalNettFormatted;
			}
		}

		/// <summary>
		/// Same pattern as TotalNettFormatted: preformatted text read under one name from either
		/// kind.
		/// </summary>
		[GarroraReportOptions(true, true, "Price Each", displayFormat: GarroraReportOptions.eDisplayFormat.None, summaryType: GarroraReportOptions.eSummaryType.None, usage: GarroraReportOptions.eUsage.ListsAndReports, alignment: GarroraReportOptions.eAlignment.Right)]
		[XGroupable]
		[XAmalgamationDependency(typeof(XPurchaseInvoiceItem), new string[] { "PriceEachFormatted" })]
		[XAmalgamationDependency(typeof(XPurchaseCreditItem), new string[] { "PriceEachFormatted" })]
		public string PriceEachFormatted
		{
			get
			{
				if (!PriceEachFormatted_CACHED)
				{
					_PriceEachFormatted = null;
					switch (RowType)
					{
						case eRowType.PurchaseInvoiceItem:
							_PriceEachFormatted = AmalgamatorItem.GetValue<string>("PriceEachFormatted");
							break;
						case eRowType.PurchaseCreditItem:
							_PriceEachFormatted = AmalgamatorItem.GetValue<string>("PriceEachFormatted");
							break;
					}
					PriceEachFormatted_CACHED = true;
				}
				return _PriceEachFormatted;
			}
		}
	}
}
