/*
 * Describes which purchase invoice data a search may filter on, and turns those filters into SQL
 * joins. TPurchaseInvoiceField holds '|'-separated field strings, each giving a display label, a
 * type tag, a table alias, a column and sometimes a control name; they are grouped into nested
 * classes by the table they need. TPurchaseInvoiceSearch passes criteria built from these strings
 * to the base _GetList. While the query is built, GetJoins matches each criterion's field text
 * against the same aliases, so an alias written in a field constant must equal the prefix and
 * table name joined there. Results come back cast to TPurchaseInvoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Each constant is a '|'-separated string of label, type in parentheses, table alias, column
	/// and an optional fifth part. For example, InvoiceDate reads label Date, type (datetime),
	/// table PurchaseInvoice, column InvoiceDate.
	/// </summary>
	public class TPurchaseInvoiceField
	{
		///=============================
		/// 
		/// Core PurchaseInvoice Fields
		/// 
		///=============================
		private const String PITable = "PurchaseInvoice";
		
		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|" + PITable + "|ID";
		
		[GarroraCanFilter(false, true)]
		public const string CompanyID = "CompanyID|(int)|" + PITable + "|CompanyID";
		
		[GarroraCanFilter]
		public const string InvoiceDate = "Date|(datetime)|" + PITable + "|InvoiceDate";
		
		[GarroraCanFilter]
		public const string DueDate = "Due Date|(datetime)|" + PITable + "|DueDate";
		
		[GarroraCanFilter]
		public const string Title  = "Title|(string)|" + PITable + "|Title";
		
		[GarroraCanFilter]
		public const string InvoiceRef = "Invoice Reference|(string)|" + PITable + "|InvoiceRef";
		
		/// <summary>
		/// Supplier and CompanyID point at the same CompanyID column; this one also carries a fifth
		/// part, SUPPLIER_SELECT_BUTTON.
		/// </summary>
		[GarroraCanFilter]
		public const String CompanyExisting = "Supplier|(int)|" + PITable + "|" 
			+ "CompanyID" + "|" + "SUPPLIER_SELECT_BUTTON";

		[GarroraCanFilter]
		public const String CategoryClassificationID = "Category|(int)|" + PITable 
			+ "|" + "CategoryClassificationID" + "|" + "PURCHASEINVOICE_CATEGORY_DROPDOWN";

		[GarroraCanFilter]
		public const String CreatedByUser = "Created By|(int)|" + PITable  + "|" + "AddedUserID" + "|" + "USER_DROPDOWN";

		[GarroraCanFilter(false, false)]
		public const String PostedAccounts = "Posted to Accounts|(bool)|" + PITable + "|" + "PostedAccounts" + "|" + "BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(false, false)]
		public const String PostedAccountsDate = "Posted Date|(datetime)|" + PITable + "|" + "PostedAccountsDate";

		[GarroraCanFilter]
		public const String RoundItemTax = "Round tax per item|(bool)|" + PITable + "|" + "RoundItemTax" + "|" + "BOOLEAN_YESNO_DROPDOWN";
		
		///=============================
		/// 
		/// PurchaseInvoice Classification Fields
		/// 
		///=============================
		private const String PIClassificationTable = "_PURCHASEINVOICE_CLASSIFICATION_Classification";
		/// <summary>
		/// These aliases contain _PURCHASEINVOICE_ plus either _CLASSIFICATION_Classification or
		/// _CLASSIFICATIONLINK_ClassificationLink. Those are exactly the substrings GetJoins
		/// searches the field text for, so renaming them changes which join is chosen.
		/// </summary>
		private const String PIClassificationLinkTable = "_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink";

		[GarroraCanFilter(true)]
		public const String ClassificationID = "Purchase Invoice|(int)|" + PIClassificationTable + "|ParentClassifications";
		
		/// <summary>
		/// The eClassificationFreeType in each attribute matches the UserValue column and type tag
		/// the field reads: Number goes with UserValueNumber and (decimal), Text with UserValueText
		/// and (string), and so on.
		/// </summary>
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "Purchase Invoice|(decimal)|" + PIClassificationLinkTable + "|UserValueNumber";
		
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "Purchase Invoice|(string)|" + PIClassificationLinkTable + "|UserValueText";
		
		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "Purchase Invoice|(datetime)|" + PIClassificationLinkTable + "|UserValueDateTime";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "Purchase Invoice|(bool)|" + PIClassificationLinkTable + "|UserValueYesNo";

		///=============================
		///
		/// Company Fields
		/// 
		///
		///=============================
		public const String supplierClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
		/// <summary>
		/// Used by the nested Company class. The _COMPANY_ aliases are matched by the company
		/// branches of GetJoins, which reach these tables through the invoice's CompanyID.
		/// </summary>
		public const String supplierClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";

		public class Company
		{
            [GarroraCanFilter(true)]
			public const string SupplierClassificationID = "Supplier|(int)|" + supplierClassificationTable + "|ParentClassifications";

			[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
			public const string SupplierClassificationLinkValueNumber = "Supplier|(decimal)|" + supplierClassificationLinkTable + "|UserValueNumber";

			[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
			public const string SupplierClassificationLinkValueText = "Supplier|(string)|" + supplierClassificationLinkTable + "|UserValueText";

			[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
			public const string SupplierClassificationLinkValueDateTime = "Supplier|(datetime)|" + supplierClassificationLinkTable + "|UserValueDateTime";

			[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
			public const string SupplierClassificationLinkValueYesNo = "Supplier|(bool)|" + supplierClassificationLinkTable + "|UserValueYesNo";
		}
		
        ///=============================
        /// 
        /// Delivery Address Link Fields
        /// 
        ///=============================
        
        private const String VirtualCompanyWholeaddress = "***VIRTUAL_COMPANY_WHOLEADDRESS";

        /// <summary>
        /// _ADDRESS_Address is the alias GetJoins builds from prefix _ADDRESS_ and table Address,
        /// joined on the invoice's DeliveryAddressID.
        /// </summary>
        private const String PIDeliveryAddressTable = "_ADDRESS_Address";
        
        /// <summary>
        /// Membership in this nested class, checked through IsFieldInClass, decides whether
        /// GetJoins adds the delivery address join. A new delivery address field therefore belongs
        /// here rather than in the outer class.
        /// </summary>
        public class DeliveryAddress
        {
            [GarroraCanFilter]
            public const string Grouping = "Delivery Address <use existing>|(int)|" + PIDeliveryAddressTable + "|Grouping" + "|COMPANY_ADDRESS_SELECT_BUTTON";
            
            [GarroraCanFilter]
            public const string DeliveryWholeAddress = "Delivery Address|(string)|" + PIDeliveryAddressTable + "|" + VirtualCompanyWholeaddress;
            
            [GarroraCanFilter]
            public const string DeliveryPostCode = "Delivery Postcode|(string)|" + PIDeliveryAddressTable + "|Postcode";

            [GarroraCanFilter(false, true)]
			public const string ForeignTable = "ForeignTable|(string)|" + PIDeliveryAddressTable + "|ForeignTable"; 

			[GarroraCanFilter(false, true)]
			public const string ForeignID = "ForeignID|(int)|" + PIDeliveryAddressTable + "|ForeignID"; 

        }
        
        ///=============================
		///
		/// Notes Fields
		/// 
		///=============================
		private const String NoteTable = "_NOTE_Note";

        public class Notes
		{
			[GarroraCanFilter]
			public const string NotesText =  "Notes|(text)|" + NoteTable + "|Notes_PlainText";
		}
		
		///=============================
		///
		/// Purchase Invoice Items Fields
		/// 
		///=============================
		private const String PIItemTable = "_ITEMS_PurchaseInvoiceItem";

		/// <summary>
		/// Fields here trigger the join to PurchaseInvoiceItem on PurchaseInvoiceID; that join's
		/// alias, _ITEMS_PurchaseInvoiceItem, matches PIItemTable.
		/// </summary>
		public class Items
		{
                [GarroraCanFilter]
                public const string ProductID = "Product|(int)|" + PIItemTable + "|ProductID" + "|" + "PRODUCT_SELECT_BUTTON";
		}
    }

	/// <summary>
	/// Gives TSearch the table and record type for purchase invoices, and adds the joins their
	/// field strings require.
	/// </summary>
	public class TPurchaseInvoiceSearch : TSearch
	{
		/// 
		/// Preload fields.
		/// 
		protected override String GetPreloadSelect()
		{
			return "";
		}

		/// <summary>
		/// Empty body: nothing is added to either list.
		/// </summary>
		protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{

		}

        /// <summary>
        /// Each call returns a new list naming only the Address table.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address" };
        }

		protected override String GetPrimaryTableName()
		{
			return TPurchaseInvoice.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TPurchaseInvoice);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Wraps one criterion in an AND group so both overloads share the group path.
		/// </summary>
		public System.Collections.Generic.List<Garrora.Data.TPurchaseInvoice> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}

		public System.Collections.Generic.List<Garrora.Data.TPurchaseInvoice> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast<TPurchaseInvoice> throws InvalidCastException if _GetList yields a record of
			// another type; ToList gathers the results into a new list.
			return _GetList(searchCriteriaGroup).Cast<TPurchaseInvoice>().ToList();
		}
		
		/// <summary>
		/// Sorts out any associated data requirements, joins etc, of specified Search Item
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Groups recurse into their children, so criteria nested at any depth add their joins.
			// Each single criterion then takes only the first branch below whose test matches.
			TSearchCriteriaItem csi;
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem si in ((TSearchCriteriaGroup)item).Items)
				{
					GetJoins(si, joinTables, joinOnClauses);
				}
			}

			else if (item is TSearchCriteriaItem)
			{
				csi = (TSearchCriteriaItem)item;

				// Field text is matched by substring. A link value field such as
				// ClassificationLinkValueNumber contains both the entity prefix and the link
				// alias, so it needs only the link table, limited to PurchaseInvoice rows with
				// this invoice's ID.
				if (csi.Field.Contains("_PURCHASEINVOICE_") && csi.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					string classificationLinkTable = "_PURCHASEINVOICE_CLASSIFICATIONLINK_";
					if (AddJoinItem(joinTables, classificationLinkTable, "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "ClassificationLink].[ForeignTable]='PurchaseInvoice'",
							"[" + classificationLinkTable + "ClassificationLink].[ForeignID]=[PurchaseInvoice].[ID]");
					}
				}
				else if (csi.Field.Contains("_PURCHASEINVOICE_") && csi.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// The ParentClassifications field needs the link table and then
					// Classification, both under the prefix _PURCHASEINVOICE_CLASSIFICATION_. The
					// second join and its ON clause sit inside the first join's check, so they are
					// added only when that AddJoinItem returns true.
					string classificationLinkTable = "_PURCHASEINVOICE_CLASSIFICATION_";
					if (AddJoinItem(joinTables, classificationLinkTable, "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "ClassificationLink].[ForeignTable]='PurchaseInvoice'",
							"[" + classificationLinkTable + "ClassificationLink].[ForeignID]=[PurchaseInvoice].[ID]");
						AddJoinItem(joinTables, classificationLinkTable, "Classification");
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "Classification].[ID]=[" + classificationLinkTable + "ClassificationLink].[ClassificationID]");
					}
				}
				else if (csi.Field.Contains("_COMPANY_") && csi.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					// Supplier classifications go through the supplier. First Company is joined,
					// aliased _COMPANY_CLASSIFICATIONLINK_Company, on the invoice's CompanyID;
					// then that company's ClassificationLink rows are joined, giving the
					// _COMPANY_CLASSIFICATIONLINK_ClassificationLink alias used by the Company
					// value fields.
					string classificationTable = "_COMPANY_CLASSIFICATIONLINK_"; 
					if (AddJoinItem(joinTables, classificationTable, "Company", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationTable + "Company].[ID]=[PurchaseInvoice].[CompanyID]");	
						AddJoinItem(joinTables, classificationTable, "ClassificationLink");
						AddOnClauses(joinOnClauses, "[" + classificationTable + "ClassificationLink].[ForeignTable]='Company'",
							         "[" + classificationTable + "ClassificationLink].[ForeignID]=[" + classificationTable + "Company].[ID]");
					}
				}
				else if (csi.Field.Contains("_COMPANY_") && csi.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// Same chain as above plus a third join to Classification, so supplier
					// ClassificationID filters resolve to _COMPANY_CLASSIFICATION_Classification.
					// Each prefix gets its own Company alias, so link and classification filters
					// used together join Company twice.
					string classificationTable = "_COMPANY_CLASSIFICATION_";
					if (AddJoinItem(joinTables, classificationTable, "Company", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationTable + "Company].[ID]=[PurchaseInvoice].[CompanyID]");	

						AddJoinItem(joinTables, classificationTable, "ClassificationLink");
						AddOnClauses(joinOnClauses, "[" + classificationTable + "ClassificationLink].[ForeignTable]='Company'",
							"[" + classificationTable + "ClassificationLink].[ForeignID]=[" + classificationTable + "Company].[ID]");

						AddJoinItem(joinTables, classificationTable, "Classification");
						AddOnClauses(joinOnClauses, "[" + classificationTable + "Classification].[ID]=[" + classificationTable + "ClassificationLink].[ClassificationID]");
					}
				}
				else if (IsFieldInClass(typeof(TPurchaseInvoiceField.DeliveryAddress), csi.Field))
				{
					if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ID]=[PurchaseInvoice].[DeliveryAddressID]");
				}
				else if (IsFieldInClass(typeof(TPurchaseInvoiceField.Notes), csi.Field))
				{
                    // Notes are matched by ForeignID equal to the invoice ID together with a
                    // ForeignTable literal.
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
						AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[PurchaseInvoice].[ID]", "[_NOTE_Note].[ForeignTable]='[PurchaseInvoice]'");
				}
				else if (IsFieldInClass(typeof(TPurchaseInvoiceField.Items), csi.Field))
				{
					// Item fields join every PurchaseInvoiceItem row whose PurchaseInvoiceID
					// equals the invoice's ID.
					if (AddJoinItem(joinTables, "_ITEMS_", "PurchaseInvoiceItem", true))
						AddOnClauses(joinOnClauses, "[_ITEMS_PurchaseInvoiceItem].[PurchaseInvoiceID]=[PurchaseInvoice].[ID]");
				}
			}
		}
        
	}

}
