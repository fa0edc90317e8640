/*
 * Presents invoice items and credit items as one kind of report and search row. Each instance
 * wraps an AmalgamatorItem, and RowType decides once whether it is an invoice item, a credit item
 * or neither. Every other property getter branches on RowType, reads the column for that source
 * through GetValue, and stores the result behind its own cached flag, so the wrapped item is read
 * at most once per property. BuildSearchEngines creates a separate engine for each requested
 * source, with the combined search criteria mapped onto that source's field class. RunReport
 * passes this type to the generic report runner. For credit rows, TotalNativeCurrency and
 * SellEachNativeCurrency are negated.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Collections;
using Garrora.Data.X.Amalgamation.Search;
using Garrora.Search;

namespace Garrora.Data.X.Amalgamation
{
	/// <summary>
	/// The provider is parameterised with this class, so its attributes drive how reports and
	/// search see the properties below.
	/// </summary>
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XAInvoiceCreditItem>))]
	public class XAInvoiceCreditItem : XABase
	{
		/// <summary>
		/// Unknown is the value when there is no AmalgamatorItem or it is neither an invoice nor a
		/// credit item. Every getter then returns its default.
		/// </summary>
		public enum eRowType
		{
			/// <summary>
			/// Unknown is the first member, so it is also default(eRowType). An uninitialised
			/// _RowType therefore already reads as Unknown.
			/// </summary>
			Unknown,
			/// <summary>
			/// Chosen when AmalgamatorItem.IsType(typeof(XInvoiceItem)) is true.
			/// </summary>
			InvoiceItem,
			/// <summary>
			/// Chosen only when the item is not an invoice item and IsType(typeof(XCreditItem)) is
			/// true.
			/// </summary>
			CreditItem
		}

		/// <summary>
		/// Hashing is delegated to the base class, so no property of this class, not even RowType
		/// or ID, feeds into the hash.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// This passes its own type as the row type so the generic runner builds
		/// XAInvoiceCreditItem rows.
		/// </summary>
		public override IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			// The non-generic override only forwards its arguments unchanged. Every filter, such
			// as customer, user, contact and site groupings, is applied by the generic RunReport.
			return RunReport<XAInvoiceCreditItem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// This builds one search engine for each requested source type. If neither InvoiceItems
		/// nor CreditItems is requested, the list is returned empty.
		/// </summary>
		public override List<XASearchItem_Base> BuildSearchEngines(List<XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, TSearchCriteriaGroup searchCriteria)
		{
			// An empty list is a valid result. Engines are added in a fixed order: the
			// invoice-item engine first, then the credit-item engine.
			var result = new List<XASearchItem_Base>();
			// Each source type is checked once with Contains. Listing InvoiceItems twice in
			// objectTypes still yields a single invoice engine.
			if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.InvoiceItems))
			{
				// The properties needed from the invoice-item source are worked out from
				// requiredProperties, with XInvoiceItem as the source type and this class as the
				// combined type.
				var subObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XInvoiceItem, XAInvoiceCreditItem>(requiredProperties);
				// Criteria written against the combined fields are mapped onto invoice-item
				// fields, because the engine queries the source type.
				var mappedSearchCriteria = BuildMappedSearchCriteriaGroup(typeof(XAInvoiceCreditItemField), typeof(TInvoiceItemField), searchCriteria);
				// The engine receives the criteria already mapped onto TInvoiceItemField, not the
				// caller's original group.
				result.Add(new XASearchItem<XInvoiceItem>(mappedSearchCriteria, subObjectProperties));
			}
			// This is a separate if, not an else. When both types are requested the result holds
			// two engines, one for each source.
			if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.CreditItems))
			{
				// The credit-side property list is computed on its own, because credit items can
				// need other columns than invoice items for the same combined property.
				var subObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XCreditItem, XAInvoiceCreditItem>(requiredProperties);
				// The same criteria are mapped separately onto credit-item fields, since the two
				// sources name some columns differently, such as InvoiceDate and CreditDate.
				var mappedSearchCriteria = BuildMappedSearchCriteriaGroup(typeof(XAInvoiceCreditItemField), typeof(TCreditItemField), searchCriteria);
				// The credit engine is typed on XCreditItem, so its rows are credit items that
				// RowType later classifies as CreditItem.
				result.Add(new XASearchItem<XCreditItem>(mappedSearchCriteria, subObjectProperties));
			}
			// Each engine is returned with its own mapped criteria. Combining their rows is left
			// to the caller.
			return result;
		}

		/// <summary>
		/// Backing value and flag for ID. Every property below uses the same pair of a value field
		/// and a _CACHED flag.
		/// </summary>
		private int _ID;
		/// <summary>
		/// False until the getter first runs, which is when the value is worked out.
		/// </summary>
		private bool ID_CACHED = false;
		/// <summary>
		/// Both row types read the same "ID" column. Because the IDs come from two sources, pair ID
		/// with RowType to tell rows apart.
		/// </summary>
		public override int ID
		{
			// The getter calls RowType, so it also triggers row classification on first use.
			get
			{
				// Like every getter here, this computes once and then returns the stored value. It
				// assumes AmalgamatorItem does not change after first use.
				if (!ID_CACHED)
				{
					// Reset first so that an Unknown row caches and returns 0.
					_ID = 0;
					// The two branches read the same column. They are kept separate to match the
					// shape of the other getters, where the column names differ.
					if (RowType == eRowType.InvoiceItem)
					{
						_ID = AmalgamatorItem.GetValue<int>("ID");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_ID = AmalgamatorItem.GetValue<int>("ID");
					}
					// The flag is set even for Unknown rows, so a 0 result is cached and not
					// recomputed.
					ID_CACHED = true;
				}
				return _ID;
			}
		}
		/// <summary>
		/// Cached classification. Every other getter depends on it, so it must be correct before
		/// any property is read.
		/// </summary>
		private eRowType _RowType;
		/// <summary>
		/// Once this flag is set, later changes to AmalgamatorItem are not reflected in RowType or
		/// in anything derived from it.
		/// </summary>
		private bool RowType_CACHED = false;
		public eRowType RowType
		{
			get
			{
				if (!RowType_CACHED)
				{
					// Starts as Unknown, so a null item, or an item of neither type, ends here.
					_RowType = eRowType.Unknown;
					// A null AmalgamatorItem leaves the type as Unknown instead of throwing.
					if (AmalgamatorItem != null)
					{
						// Invoice is tested before credit, so an item matching both would be
						// classed as an invoice item.
						if (AmalgamatorItem.IsType(typeof(XInvoiceItem)))
						{
							_RowType = eRowType.InvoiceItem;
						}
						else if (AmalgamatorItem.IsType(typeof(XCreditItem)))
						{
							_RowType = eRowType.CreditItem;
						}
					}
					// The flag is set whatever the outcome. A row first seen with a null
					// AmalgamatorItem stays Unknown for its lifetime.
					RowType_CACHED = true;
				}
				// Every other getter checks this value before it reads from AmalgamatorItem.
				// Unknown rows never touch the item.
				return _RowType;
			}
		}
		/// <summary>
		/// Display text for RowType. Like RowType, it is cached for the lifetime of the row.
		/// </summary>
		private string _RowTypeString;
		private bool RowTypeString_CACHED = false;
		/// <summary>
		/// Exposed to reports under the label "Type (Invoice/Credit Item)" and marked groupable, so
		/// a report can split totals by source.
		/// </summary>
		[GarroraReportOptions(true, false, "Type (Invoice/Credit Item)")]
		[XGroupable]
		public string RowTypeString
		{
			get
			{
				if (!RowTypeString_CACHED)
				{
					// Unknown rows yield an empty string here, not null, so grouping puts them
					// under a blank label.
					_RowTypeString = "";
					// The two labels are fixed English strings. They are the values that grouping
					// sees, so renaming them changes the group keys.
					if (RowType == eRowType.InvoiceItem)
					{
						_RowTypeString = "Invoice Item";
					}
					else if (RowType == eRowType.CreditItem)
					{
						_RowTypeString = "Credit Item";
					}
					RowTypeString_CACHED = true;
				}
				return _RowTypeString;
			}

		}
		/// <summary>
		/// Backing value for the parent document's ID. Its meaning depends on RowType.
		/// </summary>
		private int _ParentObjectID;
		private bool ParentObjectID_CACHED = false;
		/// <summary>
		/// Each XAmalgamationDependency names the source column for that type. Those names must
		/// match the strings passed to GetValue in the getter.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceID" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CreditID" })]
		[XGroupable]
		public int ParentObjectID
		{
			get
			{
				if (!ParentObjectID_CACHED)
				{
					// Unknown rows return 0, the same default as ID.
					_ParentObjectID = 0;
					if (RowType == eRowType.InvoiceItem)
					{
						// The parent is the invoice for invoice rows and the credit for credit
						// rows. Read this value together with RowType.
						_ParentObjectID = AmalgamatorItem.GetValue<int>("InvoiceID");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows read CreditID, which is the column named in the XCreditItem
						// dependency above.
						_ParentObjectID = AmalgamatorItem.GetValue<int>("CreditID");
					}
					ParentObjectID_CACHED = true;
				}
				return _ParentObjectID;
			}
		}
		/// <summary>
		/// Nullable, so Unknown rows, and rows whose source date is null, both return null.
		/// </summary>
		private DateTime? _InvoiceCreditDate;
		private bool InvoiceCreditDate_CACHED = false;
		/// <summary>
		/// The two dependencies name different columns, InvoiceDate and CreditDate. Each must match
		/// the column its getter branch reads.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceDate" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CreditDate" })]
		[GarroraReportOptions(true, true, "Invoice/Credit Date")]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
		[XGroupable]
		public DateTime? InvoiceCreditDate
		{
			get
			{
				if (!InvoiceCreditDate_CACHED)
				{
					// Null stays the result for Unknown rows.
					_InvoiceCreditDate = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// Read as DateTime?, so a missing invoice date passes through as null
						// rather than throwing.
						_InvoiceCreditDate = AmalgamatorItem.GetValue<DateTime?>("InvoiceDate");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows supply their CreditDate, so one column orders and groups
						// both kinds of line by document date.
						_InvoiceCreditDate = AmalgamatorItem.GetValue<DateTime?>("CreditDate");
					}
					InvoiceCreditDate_CACHED = true;
				}
				return _InvoiceCreditDate;
			}
		}
		/// <summary>
		/// Both sources use a column called FinancialYear, and both dependencies name it.
		/// </summary>
		private string _FinancialYear;
		private bool FinancialYear_CACHED = false;
		[GarroraReportOptions(true, false, "Financial Year")]
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "FinancialYear" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "FinancialYear" })]
		[XGroupable]
		public string FinancialYear
		{
			get
			{
				if (!FinancialYear_CACHED)
				{
					// String columns in this class use one of two defaults. This one uses null,
					// while the address columns use an empty string.
					_FinancialYear = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_FinancialYear = AmalgamatorItem.GetValue<string>("FinancialYear");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_FinancialYear = AmalgamatorItem.GetValue<string>("FinancialYear");
					}
					FinancialYear_CACHED = true;
				}
				return _FinancialYear;
			}
		}
		/// <summary>
		/// Nullable number of the parent invoice or credit.
		/// </summary>
		private int? _Number;
		private bool Number_CACHED = false;
		[GarroraReportOptions(true, true, "Invoice/Credit No")]
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceNumber" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CreditNumber" })]
		[XGroupable]
		public int? Number
		{
			get
			{
				if (!Number_CACHED)
				{
					// Unknown rows return null.
					_Number = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// Read as int?, so a null InvoiceNumber is kept as null.
						_Number = AmalgamatorItem.GetValue<int?>("InvoiceNumber");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Invoice and credit numbers share this column. The same number can appear
						// once for each type.
						_Number = AmalgamatorItem.GetValue<int?>("CreditNumber");
					}
					Number_CACHED = true;
				}
				return _Number;
			}
		}
		
		/// <summary>
		/// The delivery address text comes from a column with a different name for each source.
		/// </summary>
		private string _DeliveryAddress;
		private bool DeliveryAddress_CACHED = false;
		[GarroraReportOptions(true, false, "Delivery Address")]
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceDeliveryAddress" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CreditDeliveryAddress" })]
		[XGroupable]
		public string DeliveryAddress
		{
			get
			{
				if (!DeliveryAddress_CACHED)
				{
					// Unknown rows default to an empty string here. Most other string columns
					// default to null.
					_DeliveryAddress = "";
					if (RowType == eRowType.InvoiceItem)
					{
						// The empty-string default is replaced by whatever GetValue returns for
						// InvoiceDeliveryAddress.
						_DeliveryAddress = AmalgamatorItem.GetValue<string>("InvoiceDeliveryAddress");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows read CreditDeliveryAddress, matching the XCreditItem
						// dependency.
						_DeliveryAddress = AmalgamatorItem.GetValue<string>("CreditDeliveryAddress");
					}
					DeliveryAddress_CACHED = true;
				}
				return _DeliveryAddress;
			}
		}
		/// <summary>
		/// Description of the delivery address. Like DeliveryAddress, it has a different column
		/// name for each source.
		/// </summary>
		private string _DeliveryAddressDesc;
		private bool DeliveryAddressDesc_CACHED = false;
		[GarroraReportOptions(true, false, "Delivery Address Desc")]
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceDeliveryAddressDesc" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CreditDeliveryAddressDesc" })]
		[XGroupable]
		public string DeliveryAddressDesc
		{
			get
			{
				if (!DeliveryAddressDesc_CACHED)
				{
					// Empty-string default for Unknown rows, the same as the other address
					// properties.
					_DeliveryAddressDesc = "";
					if (RowType == eRowType.InvoiceItem)
					{
						_DeliveryAddressDesc = AmalgamatorItem.GetValue<string>("InvoiceDeliveryAddressDesc");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Read from CreditDeliveryAddressDesc for credit rows.
						_DeliveryAddressDesc = AmalgamatorItem.GetValue<string>("CreditDeliveryAddressDesc");
					}
					DeliveryAddressDesc_CACHED = true;
				}
				return _DeliveryAddressDesc;
			}
		}
		/// <summary>
		/// Invoicing address. Unlike the delivery address, both sources read the same column.
		/// </summary>
		private string _Address;
		private bool Address_CACHED = false;
		/// <summary>
		/// Credit items read InvoiceAddress too, matching the dependency declared for XCreditItem.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceAddress" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "InvoiceAddress" })]
		[GarroraReportOptions(true, false, "Address")]
		[XGroupable]
		public string Address
		{
			get
			{
				if (!Address_CACHED)
				{
					// Unknown rows give an empty string.
					_Address = "";
					if (RowType == eRowType.InvoiceItem)
					{
						_Address = AmalgamatorItem.GetValue<string>("InvoiceAddress");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_Address = AmalgamatorItem.GetValue<string>("InvoiceAddress");
					}
					Address_CACHED = true;
				}
				return _Address;
			}
		}
		/// <summary>
		/// Description of the invoicing address.
		/// </summary>
		private string _AddressDesc;
		private bool AddressDesc_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceAddressDesc" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "InvoiceAddressDesc" })]
		[GarroraReportOptions(true, false, "Address Desc")]
		[XGroupable]
		public string AddressDesc
		{
			get
			{
				if (!AddressDesc_CACHED)
				{
					// The empty-string default matches Address.
					_AddressDesc = "";
					if (RowType == eRowType.InvoiceItem)
					{
						_AddressDesc = AmalgamatorItem.GetValue<string>("InvoiceAddressDesc");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows read InvoiceAddressDesc, as the XCreditItem dependency
						// declares.
						_AddressDesc = AmalgamatorItem.GetValue<string>("InvoiceAddressDesc");
					}
					AddressDesc_CACHED = true;
				}
				return _AddressDesc;
			}
		}
		/// <summary>
		/// Declared as int? so that Unknown rows can be null, although both sources read the column
		/// as a plain int.
		/// </summary>
		private int? _AccountsDepartment;
		private bool AccountsDepartment_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "AccountsDepartment" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "AccountsDepartment" })]
		[GarroraReportOptions(true, true, "Accounts Dept")]
		[XGroupable]
		public int? AccountsDepartment
		{
			get
			{
				if (!AccountsDepartment_CACHED)
				{
					// Null is kept only when RowType is Unknown.
					_AccountsDepartment = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// The column is read as a non-nullable int. Invoice and credit rows
						// therefore never give null here, and only Unknown rows do.
						_AccountsDepartment = AmalgamatorItem.GetValue<int>("AccountsDepartment");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Same non-nullable read as the invoice branch, widened to int? by
						// assignment.
						_AccountsDepartment = AmalgamatorItem.GetValue<int>("AccountsDepartment");
					}
					AccountsDepartment_CACHED = true;
				}
				return _AccountsDepartment;
			}
		}
		/// <summary>
		/// Plain-text description of the line, read from Description_PlainText for both sources.
		/// </summary>
		private string _Description;
		private bool Description_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "Description_PlainText" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "Description_PlainText" })]
		[GarroraReportOptions(true, true, "Description")]
		[XGroupable]
		public string Description
		{
			get
			{
				if (!Description_CACHED)
				{
					// Unknown rows return null.
					_Description = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_Description = AmalgamatorItem.GetValue<string>("Description_PlainText");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_Description = AmalgamatorItem.GetValue<string>("Description_PlainText");
					}
					Description_CACHED = true;
				}
				return _Description;
			}
		}
		/// <summary>
		/// Account manager text from the same column for both sources.
		/// </summary>
		private string _AccountManager;
		private bool AccountManager_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "AccountManager" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "AccountManager" })]
		[GarroraReportOptions(true, false, "AccountManager")]
		[XGroupable]
		public string AccountManager
		{
			get
			{
				if (!AccountManager_CACHED)
				{
					// Default of null for Unknown rows.
					_AccountManager = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_AccountManager = AmalgamatorItem.GetValue<string>("AccountManager");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_AccountManager = AmalgamatorItem.GetValue<string>("AccountManager");
					}
					AccountManager_CACHED = true;
				}
				return _AccountManager;
			}
		}
		/// <summary>
		/// Part reference, read from the same PartReference column for both sources.
		/// </summary>
		private string _PartReference;
		private bool PartReference_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "PartReference" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "PartReference" })]
		[GarroraReportOptions(true, true, "Part Ref")]
		[XGroupable]
		public string PartReference
		{
			get
			{
				if (!PartReference_CACHED)
				{
					// Default of null for Unknown rows.
					_PartReference = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_PartReference = AmalgamatorItem.GetValue<string>("PartReference");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_PartReference = AmalgamatorItem.GetValue<string>("PartReference");
					}
					PartReference_CACHED = true;
				}
				return _PartReference;
			}
		}
		/// <summary>
		/// The "Customer" report column reads the source's CompanyName.
		/// </summary>
		private string _CustomerName;
		private bool CustomerName_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyName" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyName" })]
		[GarroraReportOptions(true, true, "Customer")]
		[XGroupable]
		public string CustomerName
		{
			get
			{
				if (!CustomerName_CACHED)
				{
					// Default of null for Unknown rows.
					_CustomerName = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CustomerName = AmalgamatorItem.GetValue<string>("CompanyName");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CustomerName = AmalgamatorItem.GetValue<string>("CompanyName");
					}
					CustomerName_CACHED = true;
				}
				return _CustomerName;
			}
		}
		/// <summary>
		/// Name of the customer's invoice contact, read from CompanyInvoiceContact.
		/// </summary>
		private string _CompanyInvoiceContact;
		private bool CompanyInvoiceContact_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyInvoiceContact" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyInvoiceContact" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact")]
		[XGroupable]
		public string CompanyInvoiceContact
		{
			get
			{
				if (!CompanyInvoiceContact_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyInvoiceContact = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyInvoiceContact = AmalgamatorItem.GetValue<string>("CompanyInvoiceContact");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyInvoiceContact = AmalgamatorItem.GetValue<string>("CompanyInvoiceContact");
					}
					CompanyInvoiceContact_CACHED = true;
				}
				return _CompanyInvoiceContact;
			}
		}
		/// <summary>
		/// Name of the customer's main contact, read from CompanyMainContact.
		/// </summary>
		private string _CompanyMainContact;
		private bool CompanyMainContact_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyMainContact" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyMainContact" })]
		[GarroraReportOptions(true, false, "Customer Main Contact")]
		[XGroupable]
		public string CompanyMainContact
		{
			get
			{
				if (!CompanyMainContact_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyMainContact = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyMainContact = AmalgamatorItem.GetValue<string>("CompanyMainContact");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyMainContact = AmalgamatorItem.GetValue<string>("CompanyMainContact");
					}
					CompanyMainContact_CACHED = true;
				}
				return _CompanyMainContact;
			}
		}
		/// <summary>
		/// The property name is longer than its source column, CompanyInvoiceContactTelNo. The
		/// dependencies must use the column name.
		/// </summary>
		private string _CompanyInvoiceContactTelephoneNumber;
		private bool CompanyInvoiceContactTelephoneNumber_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyInvoiceContactTelNo" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyInvoiceContactTelNo" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact Tel No")]
		[XGroupable]
		public string CompanyInvoiceContactTelephoneNumber
		{
			get
			{
				if (!CompanyInvoiceContactTelephoneNumber_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyInvoiceContactTelephoneNumber = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyInvoiceContactTelephoneNumber = AmalgamatorItem.GetValue<string>("CompanyInvoiceContactTelNo");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyInvoiceContactTelephoneNumber = AmalgamatorItem.GetValue<string>("CompanyInvoiceContactTelNo");
					}
					CompanyInvoiceContactTelephoneNumber_CACHED = true;
				}
				return _CompanyInvoiceContactTelephoneNumber;
			}
		}
		/// <summary>
		/// Reads CompanyMainContactTelNo, which is again shorter than the property name.
		/// </summary>
		private string _CompanyMainContactTelephoneNumber;
		private bool CompanyMainContactTelephoneNumber_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyMainContactTelNo" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyMainContactTelNo" })]
		[GarroraReportOptions(true, false, "Customer Main Contact Tel No")]
		[XGroupable]
		public string CompanyMainContactTelephoneNumber
		{
			get
			{
				if (!CompanyMainContactTelephoneNumber_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyMainContactTelephoneNumber = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyMainContactTelephoneNumber = AmalgamatorItem.GetValue<string>("CompanyMainContactTelNo");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyMainContactTelephoneNumber = AmalgamatorItem.GetValue<string>("CompanyMainContactTelNo");
					}
					CompanyMainContactTelephoneNumber_CACHED = true;
				}
				return _CompanyMainContactTelephoneNumber;
			}
		}
		/// <summary>
		/// Invoice contact's email, from CompanyInvoiceContactEmail.
		/// </summary>
		private string _CompanyInvoiceContactEmail;
		private bool CompanyInvoiceContactEmail_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyInvoiceContactEmail" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyInvoiceContactEmail" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact Email")]
		[XGroupable]
		public string CompanyInvoiceContactEmail
		{
			get
			{
				if (!CompanyInvoiceContactEmail_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyInvoiceContactEmail = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyInvoiceContactEmail = AmalgamatorItem.GetValue<string>("CompanyInvoiceContactEmail");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyInvoiceContactEmail = AmalgamatorItem.GetValue<string>("CompanyInvoiceContactEmail");
					}
					CompanyInvoiceContactEmail_CACHED = true;
				}
				return _CompanyInvoiceContactEmail;
			}
		}
		/// <summary>
		/// Main contact's email, from CompanyMainContactEmail.
		/// </summary>
		private string _CompanyMainContactEmail;
		private bool CompanyMainContactEmail_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CompanyMainContactEmail" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "CompanyMainContactEmail" })]
		[GarroraReportOptions(true, false, "Customer Main Contact Email")]
		[XGroupable]
		public string CompanyMainContactEmail
		{
			get
			{
				if (!CompanyMainContactEmail_CACHED)
				{
					// Default of null for Unknown rows.
					_CompanyMainContactEmail = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_CompanyMainContactEmail = AmalgamatorItem.GetValue<string>("CompanyMainContactEmail");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_CompanyMainContactEmail = AmalgamatorItem.GetValue<string>("CompanyMainContactEmail");
					}
					CompanyMainContactEmail_CACHED = true;
				}
				return _CompanyMainContactEmail;
			}
		}
		/// <summary>
		/// Not nullable, so every row, including an Unknown one, has a numeric quantity.
		/// </summary>
		private decimal _Quantity;
		private bool Quantity_CACHED = false;
		/// <summary>
		/// Quantity is not negated for credit rows, unlike the money columns. An invoice for 5 and
		/// a credit for 2 therefore sum to 7, not 3.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "EffectiveQuantity" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "EffectiveQuantity" })]
		[GarroraReportOptions(true, true, "Quantity")]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		[XGroupable]
		public decimal Quantity
		{
			get
			{
				if (!Quantity_CACHED)
				{
					// Unknown rows report 0, not null, so they add nothing to a SUM of quantities.
					_Quantity = 0;
					if (RowType == eRowType.InvoiceItem)
					{
						// The source column is EffectiveQuantity, not a raw quantity column.
						_Quantity = AmalgamatorItem.GetValue<decimal>("EffectiveQuantity");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows keep the stored sign, unlike the money columns.
						_Quantity = AmalgamatorItem.GetValue<decimal>("EffectiveQuantity");
					}
					Quantity_CACHED = true;
				}
				return _Quantity;
			}
		}
		/// <summary>
		/// The customer's order reference, shown under the label "Cust Ref".
		/// </summary>
		private string _OrderRef;
		private bool OrderRef_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "OrderReference" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "OrderReference" })]
		[GarroraReportOptions(true, false, "Cust Ref")]
		[XGroupable]
		public string OrderRef
		{
			get
			{
				if (!OrderRef_CACHED)
				{
					// Default of null for Unknown rows.
					_OrderRef = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_OrderRef = AmalgamatorItem.GetValue<string>("OrderReference");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_OrderRef = AmalgamatorItem.GetValue<string>("OrderReference");
					}
					OrderRef_CACHED = true;
				}
				return _OrderRef;
			}
		}
		/// <summary>
		/// Shown as "Our Ref". Both sources read InvoiceReference.
		/// </summary>
		private string _OurRef;
		private bool OurRef_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "InvoiceReference" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "InvoiceReference" })]
		[GarroraReportOptions(true, false, "Our Ref")]
		[XGroupable]
		public string OurRef
		{
			get
			{
				if (!OurRef_CACHED)
				{
					// Default of null for Unknown rows.
					_OurRef = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_OurRef = AmalgamatorItem.GetValue<string>("InvoiceReference");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit rows also read InvoiceReference, as the XCreditItem dependency
						// declares.
						_OurRef = AmalgamatorItem.GetValue<string>("InvoiceReference");
					}
					OurRef_CACHED = true;
				}
				return _OurRef;
			}
		}
		/// <summary>
		/// Product category of the line, from the same column for both sources.
		/// </summary>
		private string _ProductCategory;
		private bool ProductCategory_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "ProductCategory" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "ProductCategory" })]
		[GarroraReportOptions(true, false, "Product Category")]
		[XGroupable]
		public string ProductCategory
		{
			get
			{
				if (!ProductCategory_CACHED)
				{
					// Default of null for Unknown rows.
					_ProductCategory = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_ProductCategory = AmalgamatorItem.GetValue<string>("ProductCategory");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_ProductCategory = AmalgamatorItem.GetValue<string>("ProductCategory");
					}
					ProductCategory_CACHED = true;
				}
				return _ProductCategory;
			}
		}
		/// <summary>
		/// Product code of the line, read from ProductCode for both sources.
		/// </summary>
		private string _ProductCode;
		private bool ProductCode_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "ProductCode" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "ProductCode" })]
		[GarroraReportOptions(true, false, "Product Code")]
		[XGroupable]
		public string ProductCode
		{
			get
			{
				if (!ProductCode_CACHED)
				{
					// Default of null for Unknown rows.
					_ProductCode = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_ProductCode = AmalgamatorItem.GetValue<string>("ProductCode");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_ProductCode = AmalgamatorItem.GetValue<string>("ProductCode");
					}
					ProductCode_CACHED = true;
				}
				return _ProductCode;
			}
		}
		/// <summary>
		/// Product description, kept apart from the line's own Description.
		/// </summary>
		private string _ProductDescription;
		private bool ProductDescription_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "ProductDescription" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "ProductDescription" })]
		[GarroraReportOptions(true, false, "Product Desc")]
		[XGroupable]
		public string ProductDescription
		{
			get
			{
				if (!ProductDescription_CACHED)
				{
					// Default of null for Unknown rows.
					_ProductDescription = null;
					if (RowType == eRowType.InvoiceItem)
					{
						_ProductDescription = AmalgamatorItem.GetValue<string>("ProductDescription");
					}
					else if (RowType == eRowType.CreditItem)
					{
						_ProductDescription = AmalgamatorItem.GetValue<string>("ProductDescription");
					}
					ProductDescription_CACHED = true;
				}
				return _ProductDescription;
			}
		}
		/// <summary>
		/// Nullable, so that rows without a reverse charge can be blank.
		/// </summary>
		private decimal? _DRCAmountNativeCurrency;
		public bool DRCAmountNativeCurrency_CACHED = false;
		/// <summary>
		/// The dependencies must keep naming DRCAmountNativeCurrency for both types, because the
		/// getter reads that column from each.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "DRCAmountNativeCurrency" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "DRCAmountNativeCurrency" })]
		[GarroraReportOptions(true, false, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? DRCAmountNativeCurrency
		{
			get
			{
				if (!DRCAmountNativeCurrency_CACHED)
				{
					// Null for Unknown rows and, after the checks below, for zero amounts.
					_DRCAmountNativeCurrency = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// Read as decimal?, so a null source value also stays null.
						_DRCAmountNativeCurrency = AmalgamatorItem.GetValue<decimal?>("DRCAmountNativeCurrency");
						// A zero reverse-charge amount is reported as null, so rows without a
						// reverse charge show as blank rather than 0.
						if (_DRCAmountNativeCurrency == 0)
						{
							_DRCAmountNativeCurrency = null;
						}
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit amounts are not negated. An invoice DRC of 50 and a credit DRC of
						// 20 sum to 70.
						_DRCAmountNativeCurrency = AmalgamatorItem.GetValue<decimal?>("DRCAmountNativeCurrency");
						// Credit rows get the same zero-to-null rule as invoice rows. This amount
						// keeps its sign, unlike TotalNativeCurrency.
						if (_DRCAmountNativeCurrency == 0)
						{
							_DRCAmountNativeCurrency = null;
						}
					}
				}
				// The returned value has had zero replaced by null for both source types.
				return _DRCAmountNativeCurrency;
			}
		}
		/// <summary>
		/// The rate is a display value and has no aggregate functions declared.
		/// </summary>
		private decimal? _DRCRate;
		public bool DRCRate_CACHED = false;
		/// <summary>
		/// Only XInvoiceItem is listed here because the getter never reads a rate from a credit
		/// item.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "DRCRateForDisplay" })]
		[GarroraReportOptions(true, false, "Domestic Reverse Charge Rate", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal? DRCRate
		{
			get
			{
				if (!DRCRate_CACHED)
				{
					// Credit and Unknown rows keep this null.
					_DRCRate = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// The rate is read only for invoice items. Credit and unknown rows always
						// return null, and a zero rate is also shown as null.
						_DRCRate = AmalgamatorItem.GetValue<decimal?>("DRCRateForDisplay");
						// A zero rate becomes null, in the same way as the DRC amount.
						if (_DRCRate == 0)
						{
							_DRCRate = null;
						}
					}
				}
				return _DRCRate;
			}
		}
		/// <summary>
		/// The line total in native currency. It is signed by row type, so sums net out.
		/// </summary>
		private decimal? _TotalNativeCurrency;
		private bool TotalNativeCurrency_CACHED = false;
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "TotalNativeCurrency" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "TotalNativeCurrency" })]
		[GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? TotalNativeCurrency
		{
			get
			{
				if (!TotalNativeCurrency_CACHED)
				{
					// Only Unknown rows keep this null.
					_TotalNativeCurrency = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// GetValue<decimal> is non-nullable, so invoice and credit rows always
						// have a total. Null is returned only when RowType is Unknown.
						_TotalNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalNativeCurrency");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit totals are negated so that summing a mixed list nets credits
						// against invoices. For example, an invoice line of 100 and a credit line
						// of 30 sum to 70 rather than 130.
						_TotalNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalNativeCurrency");
					}
					// The cached value already carries the credit sign. Later reads do not negate
					// it again.
					TotalNativeCurrency_CACHED = true;
				}
				return _TotalNativeCurrency;
			}
		}
		/// <summary>
		/// Declared nullable so that credit rows and Unknown rows can have no cost.
		/// </summary>
		private decimal? _CostTotalNativeCurrency;
		private bool CostTotalNativeCurrency_CACHED = false;
		/// <summary>
		/// There is no XCreditItem dependency because the getter never reads cost from a credit
		/// item.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "CostTotalNativeCurrency" })]
		[GarroraReportOptions(true, true, "Cost Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? CostTotalNativeCurrency
		{
			get
			{
				if (!CostTotalNativeCurrency_CACHED)
				{
					// Credit and Unknown rows keep null.
					_CostTotalNativeCurrency = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// Cost is read only for invoice items, and the dependency lists only
						// XInvoiceItem. Credit rows return null here, so cost aggregates cover
						// invoice lines only.
						_CostTotalNativeCurrency = AmalgamatorItem.GetValue<decimal>("CostTotalNativeCurrency");
					}
					// Set for all row types, so a null cost is cached as well.
					CostTotalNativeCurrency_CACHED = true;
				}
				return _CostTotalNativeCurrency;
			}
		}
		/// <summary>
		/// Unit sell price. Its sign follows the same rule as TotalNativeCurrency.
		/// </summary>
		private decimal? _SellEachNativeCurrency;
		private bool SellEachNativeCurrency_CACHED = false;
		/// <summary>
		/// Summing a per-unit price gives a net of prices, not a revenue figure.
		/// TotalNativeCurrency holds the line value.
		/// </summary>
		[XAmalgamationDependency(typeof(XInvoiceItem), new[] { "SellEachNativeCurrency" })]
		[XAmalgamationDependency(typeof(XCreditItem), new[] { "SellEachNativeCurrency" })]
		[GarroraReportOptions(true, true, "Price Each (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		public decimal? SellEachNativeCurrency
		{
			get
			{
				if (!SellEachNativeCurrency_CACHED)
				{
					// Only Unknown rows keep this null.
					_SellEachNativeCurrency = null;
					if (RowType == eRowType.InvoiceItem)
					{
						// Invoice prices are kept with their stored sign.
						_SellEachNativeCurrency = AmalgamatorItem.GetValue<decimal>("SellEachNativeCurrency");
					}
					else if (RowType == eRowType.CreditItem)
					{
						// Credit prices are negated in the same way as TotalNativeCurrency. A
						// credit at 12.50 each appears as -12.50.
						_SellEachNativeCurrency = -AmalgamatorItem.GetValue<decimal>("SellEachNativeCurrency");
					}
					// The negated credit value is cached, so reading it again returns the same
					// signed figure.
					SellEachNativeCurrency_CACHED = true;
				}
				return _SellEachNativeCurrency;
			}
		}
	}

}
