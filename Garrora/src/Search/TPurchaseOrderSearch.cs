/*
 * Lists the purchase order data a search can filter on and turns those filters into SQL joins for
 * TSearch. PurchaseOrderField holds '|'-separated field strings whose third part is a table alias,
 * grouped into nested classes by the joined table they need. PurchaseOrderSearch names the
 * PurchaseOrder table and the TPurchaseOrder type for the base query. Its GetJoins reads each
 * criterion's field text to decide which aliases to join. The alias GetJoins builds from a prefix
 * and table name must equal the alias written in the field constants, or the join and the field
 * will name different tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
    
    /// <summary>
    /// Every constant reads label, (type), table, column, with an optional fifth part. PONumber,
    /// for instance, is label PO Number, type (int), table PurchaseOrder, column PONumber.
    /// </summary>
    public class PurchaseOrderField : TSearchableFieldClass

    {
        ///=============================
        /// 
        /// Core Purchase Order Fields
        /// 
        ///=============================
        private const String VirtualCompanyWholeaddress = "***VIRTUAL_COMPANY_WHOLEADDRESS";
        private const String POTable = "PurchaseOrder";
		private const String POAddressTable = "_POADDRESS_Address";

        [GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|" + POTable + "|ID";

        [GarroraCanFilter]
		public const string PONumber = "PO Number|(int)|" + POTable + "|PONumber";

        [GarroraCanFilter]
		public const string Prefix = "Prefix|(string)|" + POTable + "|Prefix";

        [GarroraCanFilter]
		public const string Title = "Title|(string)|" + POTable + "|Title";

        [GarroraCanFilter]
		public const string OurRef = "Our Ref|(string)|" + POTable + "|OurRef";

        [GarroraCanFilter]
		public const string SupplierRef = "Supplier Ref|(string)|" + POTable + "|SupplierRef";

        [GarroraCanFilter]
		public const string OrderPlaced = "Order Placed|(bool)|" + POTable + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
		public const string OrderDate = "Order Date|(datetime)|" + POTable + "|" + "OrderDate";

        [GarroraCanFilter]
		public const String SupplierID = "Supplier|(int)|" + POTable + "|CompanyID|" + "CUSTOMER_SELECT_BUTTON";

        [GarroraCanFilter(false, false)]
		public const String CategoryID = "Category|(int)|" + POTable + "|CategoryClassificationID" + 
                                         "|PURCHASEORDER_CATEGORY_DROPDOWN";

        [GarroraCanFilter(false, false)]
		public const String CreatedBy = "Created By|(int)|" + POTable + "|CreatedByContactID|" + 
                                           "STAFF_MEMBERS_DROPDOWN";

        [GarroraCanFilter(false, false)]
		public const String PostedAccounts = "Posted to Accounts|(bool)|" +
                                                POTable + "|PostedAccounts" + "|" + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(false, false)]
		public const String PostedAccountsDate = "Posted Date|(datetime)|" +
                                                    POTable + "|PostedAccountsDate";
        
        ///=============================
        /// 
        /// Purchase Order Classification Fields
        /// 
        ///=============================
        [GarroraCanFilter(true)]
		public const String ClassificationID = "PurchaseOrder|(int)|" + POClassificationTable + "|ParentClassifications";

		/// <summary>
		/// These classification constants concatenate POClassificationTable and
		/// POClassificationLinkTable, which are declared further down; C# resolves constants
		/// regardless of declaration order. Each eClassificationFreeType matches the UserValue
		/// column and type tag of its field.
		/// </summary>
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "PurchaseOrder|(decimal)|" + POClassificationLinkTable + "|UserValueNumber";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "PurchaseOrder|(string)|" + POClassificationLinkTable + "|UserValueText";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "PurchaseOrder|(datetime)|" + POClassificationLinkTable + "|UserValueDateTime";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "PurchaseOrder|(bool)|" + POClassificationLinkTable + "|UserValueYesNo";

        ///=============================
        /// 
        /// Purchase Order Address (not the delivery address) Link Fields
        /// 
        ///=============================
		public class POAddress
		{
			/// <summary>
			/// Order address fields use the alias _POADDRESS_Address from POAddressTable, which
			/// GetJoins joins on the order's AddressGrouping. Having a second Address alias lets
			/// these filters and the delivery address filters apply to separately joined rows.
			/// </summary>
			[GarroraCanFilter]
			public const string Grouping = "Address <use existing>|(int)|" + POAddressTable + "|Grouping" + "|" + "COMPANY_ADDRESS_SELECT_BUTTON";

			/// <summary>
			/// Despite the Delivery names, these members belong to POAddress and use the
			/// _POADDRESS_ alias. The column part is the private VirtualCompanyWholeaddress
			/// constant of the enclosing class.
			/// </summary>
			[GarroraCanFilter]
			public const string DeliveryWholeAddress = "Address|(string)|" + POAddressTable + "|" + VirtualCompanyWholeaddress;

			[GarroraCanFilter]
			public const string DeliveryPostCode = "Postcode|(string)|" + POAddressTable + "|Postcode";

			[GarroraCanFilter(false, true)]
			public const string ForeignTable = "ForeignTable|(string)|" + POAddressTable + "|ForeignTable"; 

			[GarroraCanFilter(false, true)]
			public const string ForeignID = "ForeignID|(int)|" + POAddressTable + "|ForeignID"; 
		};
        
        ///=============================
        /// 
        /// Delivery Address Link Fields
        /// 
        ///=============================
        private const String PODeliveryAddressTable = "_ADDRESS_Address";
        /// <summary>
        /// Delivery address fields use the alias _ADDRESS_Address and are joined on
        /// DeliveryAddressID; membership in this nested class, checked by IsFieldInClass, selects
        /// that join.
        /// </summary>
        public class DeliveryAddress
        {
            [GarroraCanFilter]
            public const string Grouping = "Delivery Address <use existing>|(int)|" + PODeliveryAddressTable + "|Grouping" + "|" + "COMPANY_ADDRESS_SELECT_BUTTON";
            
            [GarroraCanFilter]
            public const string DeliveryWholeAddress = "Delivery Address|(string)|" + PODeliveryAddressTable + "|" + VirtualCompanyWholeaddress;
            
            [GarroraCanFilter]
            public const string DeliveryPostCode = "Delivery Postcode|(string)|" + PODeliveryAddressTable + "|Postcode";

			[GarroraCanFilter(false, true)]
			public const string ForeignTable = "ForeignTable|(string)|" + PODeliveryAddressTable + "|ForeignTable"; 

			[GarroraCanFilter(false, true)]
			public const string ForeignID = "ForeignID|(int)|" + PODeliveryAddressTable + "|ForeignID"; 

        }
        
        ///=============================
        /// 
        /// Classification fields.
        /// 
        ///=============================
        private const String POClassificationTable = "_PURCHASEORDER_CLASSIFICATION_Classification";
        /// <summary>
        /// The entity part _PURCHASEORDER_ and the table parts _CLASSIFICATION_Classification or
        /// _CLASSIFICATIONLINK_ClassificationLink are the substrings GetJoins looks for, so these
        /// names and those checks must change together.
        /// </summary>
        private const String POClassificationLinkTable = "_PURCHASEORDER_CLASSIFICATIONLINK_ClassificationLink";

        ///=============================
        /// Notes fields.
        /// 
        ///=============================
        private const String NoteTable = "_NOTE_Note";
        
        public class Notes
        {
            [GarroraCanFilter]
            public const string NotesText = "Notes|(text)|" + NoteTable + "|" + "Notes_PlainText";
			
        }

        ///=============================
        /// Purchase Order Items fields.
        /// 
        ///=============================
        private const String poItemsTable = "_POITEM_PurchaseOrderItem";

        /// <summary>
        /// Item fields join PurchaseOrderItem under the alias _POITEM_PurchaseOrderItem, matching
        /// poItemsTable, on PurchaseOrderID. An order with several items is matched once per joined
        /// item row.
        /// </summary>
        public class Items
        {
			[GarroraCanFilter(false, true)]
			public const string ID = "Item ID|(string)|" + poItemsTable + "|ID";

			[GarroraCanFilter]
			public const string Description = "Item Description|(text)|" + poItemsTable + "|Description_PlainText";
			
			[GarroraCanFilter]
			public const string ItemStartDate = "Item Date|(string)|" + poItemsTable + "|ItemDate";

			[GarroraCanFilter]
			public const string PartReference = "Part Ref|(string)|" + poItemsTable + "|PartReference";

        }

    }

	/// <summary>
	/// Supplies TSearch with the purchase order table, result type and joins, and exposes typed
	/// GetList overloads.
	/// </summary>
	public class PurchaseOrderSearch : TSearch
	{
		/// 
		/// Preload fields.
		/// 
		protected override String GetPreloadSelect()
		{
			return "";
		}

		/// <summary>
		/// Empty body: no preload joins are added.
		/// </summary>
		protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{

		}

        /// <summary>
        /// Each call returns a new list naming only Address.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
           return new  List<string>() { "Address" };
        }

		protected override String GetPrimaryTableName()
		{
			return TPurchaseOrder.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TPurchaseOrder);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// A lone criterion becomes a one-item AND group and follows the group overload.
		/// </summary>
		public System.Collections.Generic.List<Garrora.Data.TPurchaseOrder> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}

		public System.Collections.Generic.List<Garrora.Data.TPurchaseOrder> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast<TPurchaseOrder> throws InvalidCastException on any record of another type, so
			// _GetList must yield only purchase orders for this search.
			return _GetList(searchCriteriaGroup).Cast<TPurchaseOrder>().ToList();
		}
		
		/// <summary>
		/// Sorts out any associated data requirements, joins etc, of specified Search Item
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Nested groups recurse, collecting joins from criteria at any depth into the shared
			// lists. For each criterion, only the first branch whose test matches adds joins.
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

				// Link value fields, for example ClassificationLinkValueText with alias
				// _PURCHASEORDER_CLASSIFICATIONLINK_ClassificationLink, need just that table,
				// limited to PurchaseOrder rows with this order's ID.
				if (csi.Field.Contains("_PURCHASEORDER_") && csi.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					string classificationLinkTable = "_PURCHASEORDER_CLASSIFICATIONLINK_";
					if (AddJoinItem(joinTables, classificationLinkTable, "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "ClassificationLink].[ForeignTable]='PurchaseOrder'",
						"[" + classificationLinkTable + "ClassificationLink].[ForeignID]=[PurchaseOrder].[ID]");
					}
				}

				else if (csi.Field.Contains("_PURCHASEORDER_") && csi.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// ClassificationID uses the alias
					// _PURCHASEORDER_CLASSIFICATION_Classification, reached through a link join
					// under the same prefix. The Classification join is added only inside the
					// first join's check.
					string classificationLinkTable = "_PURCHASEORDER_CLASSIFICATION_";
					if (AddJoinItem(joinTables, classificationLinkTable, "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "ClassificationLink].[ForeignTable]='PurchaseOrder'",
							"[" + classificationLinkTable + "ClassificationLink].[ForeignID]=[PurchaseOrder].[ID]");
						AddJoinItem(joinTables, classificationLinkTable, "Classification");
						AddOnClauses(joinOnClauses, "[" + classificationLinkTable + "Classification].[ID]=[" + classificationLinkTable + "ClassificationLink].[ClassificationID]");
					}
				}
				else if (IsFieldInClass(typeof(PurchaseOrderField.DeliveryAddress), csi.Field))
				{
					if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ID]=[PurchaseOrder].[DeliveryAddressID]");
				}
				else if (IsFieldInClass(typeof(PurchaseOrderField.POAddress), csi.Field))
				{
					// Order address rows are matched on AddressGrouping, not on an address ID
					// column as in the delivery branch.
					if (AddJoinItem(joinTables, "_POADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, "[_POADDRESS_Address].[ID]=[PurchaseOrder].[AddressGrouping]");
				}
				else if (IsFieldInClass(typeof(PurchaseOrderField.Notes), csi.Field))
				{
					// Notes link back by ForeignID plus a ForeignTable literal.
					if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
						AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[PurchaseOrder].[ID]",
							"[_NOTE_Note].[ForeignTable]='[PurchaseOrder]'");
				}
				else if (IsFieldInClass(typeof(PurchaseOrderField.Items), csi.Field))
				{
					// Prefix _POITEM_ plus PurchaseOrderItem gives _POITEM_PurchaseOrderItem, the
					// table part of every Items field.
					if (AddJoinItem(joinTables, "_POITEM_", "PurchaseOrderItem", true))
						AddOnClauses(joinOnClauses, "[_POITEM_PurchaseOrderItem].[PurchaseOrderID]=[PurchaseOrder].[ID]");

				}
			}
		}
	}
}
