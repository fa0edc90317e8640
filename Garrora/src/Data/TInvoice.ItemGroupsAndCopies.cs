/*
 * Extends the invoice entity with its item groups, attached document lists, category lookup and
 * creator lookup, plus the routines that build a credit note, a copy or a template from an
 * invoice. Most collection and lookup properties load on first read, keep the result in a backing
 * field and set a matching _CACHED flag. Setters that change a key, such as the category ID or a
 * v3 address, clear that flag so the next read rebuilds. Item groups live in
 * ItemGroups_IncludingDeleted, and the group views and NormaliseGroupOrder all derive from that
 * one list. CreateCredit and CreateCopy create the new record first, copy header fields, add lines
 * one at a time with regrouping and stock allocation, and call Update at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Garrora.Accounting.Interfaces;
using Garrora.Attributes;
using Core.Exceptions;
using Garrora.Interfaces;
using Garrora.SpellChecker;

namespace Garrora.Data
{
	public partial class TInvoice : TBase, IAccountingInvoiceObject, IHasItemsWithStockAllocation, IIsLinkable, IHasItems, IHasMaterialItems, IHasCurrency, IHasNotes,
	IHasCredits, IHasCompany, IHasJobSheets, IPrintable, IHasContact, IHasUserDeliveryAddress, IHasProjects, IObjectLinkDescription, IHasClassifications, IHasSalesOrders,
	IHasQuotes, INetworkNotifyOnDelete, IHasPurchaseOrders, IIsGenericSearchable, ISalesInvoiceOrCredit, IHasGroupedItems, IHasUserInvoiceAddress, IHasContracts,
	IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasDocuments, IHasItemNumber, ISupportsPropertyChangeNotificationsV2, IHasTemplates, ISupportsOldPCN
	{
		#region Column Properties

		[DatabaseFieldName("Sage200CarriageDept")]
		public string Sage200CarriageDept
		{
			get { return this._Sage200CarriageDept; }
			// Every setter in this file uses the same pattern. The value is stored and a
			// notification raised only when propertyChangeChecks returns true. Inside an accessor,
			// GetCurrentMethod().Name yields the accessor's name, for example
			// "set_Sage200CarriageDept", and that is what afterPropertyChanged receives.
			set { if (this.propertyChangeChecks(_Sage200CarriageDept, value)) { _Sage200CarriageDept = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public Boolean AutoAllocateStock
		{
			get { return this._AutoAllocateStock; }
			set { if (this.propertyChangeChecks(_AutoAllocateStock, value)) { _AutoAllocateStock = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public Boolean AutoDespatch
		{
			get { return this._AutoDespatch; }
			set { if (this.propertyChangeChecks(_AutoDespatch, value)) { _AutoDespatch = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		public String v3InvoiceAddress
		{
			get { return this._v3InvoiceAddress; }
			// Clearing v3InvoiceAddressObject_CACHED forces the address object built from this
			// string to be rebuilt on its next read, so it cannot go stale.
			set { if (this.propertyChangeChecks(_v3InvoiceAddress, value)) { _v3InvoiceAddress = value; v3InvoiceAddressObject_CACHED = false; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public String v3DeliveryAddress
		{
			get { return this._v3DeliveryAddress; }
			// Clearing v3DeliveryAddressObject_CACHED works the same way for the delivery address
			// object.
			set { if (this.propertyChangeChecks(_v3DeliveryAddress, value)) { _v3DeliveryAddress = value; v3DeliveryAddressObject_CACHED = false; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		public Boolean GroupedView
		{
			get { return this._GroupedView; }
			set { if (this.propertyChangeChecks(_GroupedView, value)) { _GroupedView = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		#endregion

		#region PCN Properties

		[ObjectTree("IsOverdue", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(Boolean), "Overdue", "IsOverdue", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		[GarroraReportOptions(true, false, "Overdue")]
		public bool IsOverdue
		{
			// The comparison uses the current local time, so the result can change between reads
			// without any field changing. A paid invoice is never overdue.
			get { return this.DueByDate < System.DateTime.Now && !this.Paid; }
		}

		public string SalesInvoiceOrCredit_Type
		{
			// Constant discriminator for ISalesInvoiceOrCredit.
			get { return "Invoice"; }
		}
		#endregion

		/// <summary>
		/// Renumbers the live, saved groups to consecutive orders starting at 1 while keeping their
		/// relative order. For example, orders 5, 2.5 and 10 become 2, 1 and 3. Groups marked
		/// deleted in memory, and groups whose ID is not positive, keep their current Order.
		/// </summary>
		private void NormaliseGroupOrder()
		{
			List<TItemGroup> groups = ItemGroups_IncludingDeleted.FindAll(
				delegate (TItemGroup o) { return o.InMemoryDeleted == false && o.ID > 0; });

			groups.Sort(delegate (TItemGroup a, TItemGroup b) { return (a.Order.CompareTo(b.Order)); });

			decimal newOrder = 1;

			foreach (TItemGroup g in groups)
			{
				g.Order = newOrder;
				newOrder++;
			}
		}

		public TItemGroup AddItemGroup()
		{
			return AddItemGroup(true);
		}

		/// <summary>
		/// Passing false skips renumbering. AddInvoiceItemToCredit relies on this so that the Order
		/// it copies from the invoice group is not overwritten.
		/// </summary>
		public TItemGroup AddItemGroup(Boolean normaliseGroupOrder)
		{
			TItemGroup newItemGroup = new TItemGroup();
			newItemGroup.Add();
			// ParentObject, ForeignID and ForeignTable tie the new group to this invoice's record
			// and table.
			newItemGroup.ParentObject = this;
			newItemGroup.Qty = 1;
			newItemGroup.ForeignID = this.ID;
			newItemGroup.ForeignTable = DatabaseTableName;

			// The group is appended to the cached list, so this getter runs first and loads the
			// list from the database if it has not been loaded yet.
			this.ItemGroups_IncludingDeleted.Add(newItemGroup);

			if(normaliseGroupOrder)
				NormaliseGroupOrder();

			return newItemGroup;
		}

		/// <summary>
		/// Detaches every line in the group by setting its GroupID to 0. The group itself is not
		/// removed here.
		/// </summary>
		public void ClearGroup(TItemGroup g)
		{
			foreach (TInvoiceItem item in this.Items)
			{
				if (item.GroupID == g.ID)
				{
					item.GroupID = 0;
					if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
					{
						// Folds the group multiplier into the line quantity so the total is
						// unchanged once the group is gone. For example, a quantity of 3 in a
						// group with Qty 2 becomes 6.
						item.Quantity = item.Quantity * g.Qty;
					}
				}
			}
		}

		public List<TItemGroup> ItemGroups
		{
			get
			{
				// Builds a new sorted list on each read. Sorting it does not reorder
				// ItemGroups_IncludingDeleted, and each read costs a filter and a sort.
				List<TItemGroup> itemGroups = new List<TItemGroup>(ItemGroups_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false));
				itemGroups.Sort((a, b) => (a.Order.CompareTo(b.Order)));
				return itemGroups;
			}
		}

		#region Documents
		public List<TDocument> DocumentsNoData
		{
			get
			{
				// Unlike Documents, this also drops documents flagged ArchivedOrDeleted.
				return this.DocumentsNoDataIncludingDeleted.FindAll(o => o.InMemoryDeleted == false && o.ArchivedOrDeleted == false);
			}
		}

		public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				// This view has its own cache flag, separate from Documents_CACHED.
				if (Documents_No_Data_CACHED) return _DocumentsNoDataIncludingDeleted;

				// This call differs from DocumentsIncludingDeleted only in its fourth argument,
				// false.
				_DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, this._databaseTableName, this, false);
				Documents_No_Data_CACHED = true;
				return _DocumentsNoDataIncludingDeleted;
			}
			// The setter replaces the list but leaves Documents_No_Data_CACHED as it is.
			set { _DocumentsNoDataIncludingDeleted = value; }
		}

		public List<TDocument> Documents
		{
			get
			{
				return this.DocumentsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, this._ID, "TInvoice.DocumentsIncludingDeleted");

				// Loaded once. Later reads return the same list instance until Documents_CACHED is
				// cleared elsewhere.
				if (Documents_CACHED) return _DocumentsIncludingDeleted;

				_DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);

				Documents_CACHED = true;
				return _DocumentsIncludingDeleted;
			}
			set { _DocumentsIncludingDeleted = value; }
		}

		public string CloudStorageFolderPath
		{
			// The verbatim string keeps the backslashes literal. For example, reference "A1" with
			// ID 42 gives Invoice\Invoice Ref A1 (42)\, including the trailing separator.
			get { return String.Format(@"Invoice\Invoice Ref {0} ({1})\", this.InvoiceReference, this.ID); }
		}
		#endregion
		/// <summary>
		/// This is the single source list for all group views. It includes groups deleted in
		/// memory, and AddItemGroup appends to it.
		/// </summary>
		public List<TItemGroup> ItemGroups_IncludingDeleted
		{
			get
			{
				if (!ItemGroups_IncludingDeleted_CACHED)
				{
					_ItemGroups_IncludingDeleted = TItemGroup.GetList(ID, DatabaseTableName, this);
					ItemGroups_IncludingDeleted_CACHED = true;
				}
				return _ItemGroups_IncludingDeleted;
			}
		}

		public List<TItemGroup> ItemsGroups_IncludingNONE
		{
			get
			{
				if (_ItemsGroups_IncludingNONE == null || !ItemsGroups_IncludingNONE_CACHED)
				{
					_ItemsGroups_IncludingNONE = new List<TItemGroup>();
				}

				foreach (TItemGroup ig in ItemGroups)
				{
					// Groups are matched by ID, so a group already in the list is not added twice.
					if (_ItemsGroups_IncludingNONE.Find(o => o.ID == ig.ID) == null)
						_ItemsGroups_IncludingNONE.Add(ig);
				}

				//remove deleted ones
				List<TItemGroup> tbd = new List<TItemGroup>();
				foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
				{
					if (ig.ID > 0)
					{
						if (ItemGroups.Find(o => o.ID == ig.ID) == null)
						{
							tbd.Add(ig);
						}
					}
				}

				foreach (TItemGroup ig in tbd)
				{
					_ItemsGroups_IncludingNONE.Remove(ig);
				}

				//add new one for sorting as first group - used for items which are not in a group
				if (_NoneGroup == null || !ItemsGroups_IncludingNONE_CACHED)
				{
					// The pseudo-group has ID 0, the same value ClearGroup gives to ungrouped
					// lines, and it is never added to ItemGroups_IncludingDeleted.
					_NoneGroup = new TItemGroup();
					_NoneGroup.ID = 0;
					_NoneGroup.Description = "<none>";
					_NoneGroup.ParentObject = this;
				}

                if (_NoneGroup.Items.Count > 0)
                {
                    if (_ItemsGroups_IncludingNONE.Find(o => o.ID == 0) == null)
                    {
                        _ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
                    }
                }
                else
                {
                    _ItemsGroups_IncludingNONE.RemoveAll(o => o.ID == 0);
                }

                ItemsGroups_IncludingNONE_CACHED = true;
				return _ItemsGroups_IncludingNONE;
			}
		}

		public List<IHasItemGroup> ItemsWithGroup
		{
			get
			{
				// Copies the invoice lines into a list typed as IHasItemGroup. Because it is a new
				// list, changes to it do not affect Items.
				List<IHasItemGroup> all = new List<IHasItemGroup>();

				foreach (TInvoiceItem item in Items)
				{
					all.Add(item);
				}

				return all;
			}
		}

		public TClassificationContainer ClassificationContainer
		{
			get
			{
				Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TInvoice.ClassificationContainer");

				// Built once per invoice. The container is keyed by the ID held at first read.
				if (ClassificationContainer_CACHED) return _ClassificationContainer;

				_ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Invoice, _ID);

				ClassificationContainer_CACHED = true;

				return _ClassificationContainer;
			}
		}

		public eClassificationTableName ClassificationTable
		{
			get { return eClassificationTableName.Invoice; }
		}

		public List<eClassificationTableName> ExtraClassificationTables
		{
			get { return new List<eClassificationTableName>(); }
		}

		public string CustomerAccountCode
		{
			get
			{
				// Returns an empty string, not null, when the invoice has no company.
				string accountCode = "";
				if(Company != null)
				{
					accountCode = Company.CustomerAccountCode;
				}

				return accountCode;
			}
		}

		[DatabaseFieldName("CarriageNominalCode2")]
		public string CarriageNominalCode
		{
			get { return this._CarriageNominalCode; }
			set { if (this.propertyChangeChecks(_CarriageNominalCode, value)) { _CarriageNominalCode = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		[PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
		public List<int> ProductIDs
		{
			// Product IDs of the current lines, skipping lines with no product or an ID of 0 or
			// below. Duplicates stay, so two lines for product 7 give [7, 7].
			get { return (from i in this.Items select i.ProductID).Where(id => id != null && id.Value > 0).Cast<int>().ToList();}
		}

		/// <summary>
		/// A template is a copy made through AddAsTemplate. See CreateCopy.
		/// </summary>
		public TInvoice MakeTemplate()
		{
			return CreateCopy(true);
		}

		public TCredit CreateCredit(bool includeCarriage, bool onlySelected, List<TInvoiceItem> invoiceItems)
		{
			TCredit editingCredit = new TCredit();
			editingCredit.Add();
			// The grouped-view flag is copied only when the grouping setting asks for it.
			// Otherwise the credit keeps the value Add gave it.
			editingCredit.SomethingChanged = true;

			if (Settings.Grouping.RetainGrouping_INV_CREDIT)
			{
				editingCredit.GroupedView = GroupedView;
			}

			editingCredit.CompanyID = this.CompanyID;
			// The credit keeps the invoice's own address IDs, whereas CreateCopy takes fresh ones
			// from the company.
			editingCredit.CreditAddressID = this.InvoiceAddressID;
			editingCredit.DeliveryAddressID = this.DeliveryAddressID;

			//copy carriage only when requested
			if (includeCarriage)
			{
				editingCredit.Carriage = this.Carriage;
				editingCredit.CarriageTaxCodeID = this.CarriageTaxCodeID;
				editingCredit.CarriageNominalCode = this.CarriageNominalCode;
				editingCredit.Sage200CarriageCostCentre = this.Sage200CarriageCostCentre;
				editingCredit.Sage200CarriageDept = this.Sage200CarriageDept;
				editingCredit.CarriageTaxAmount = this.CarriageTaxAmount;
				editingCredit.CarriageTaxAmountNotRounded = this.CarriageTaxAmountNotRounded;
			}

			//set before adding items so they are not added in the default currency
			editingCredit.Currency = this.Currency;
			editingCredit.RoundItemTax = this.RoundItemTax;

			// When onlySelected is true, invoiceItems is used as given and is not filtered for
			// deleted lines.
			if (!onlySelected)
			{
				//add all items
				List<TInvoiceItem> Source = Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);

				foreach (TInvoiceItem item in Source)
				{
					TCreditItem newItem = new TCreditItem();
					// Each line is attached to the credit before its fields are filled, because
					// AddInvoiceItemToCredit looks up the credit's groups through
					// creditItem.Credit.
					editingCredit.AddItem(newItem, null, null, false);

					AddInvoiceItemToCredit(newItem, item);
				}
			}
			else
			{
				//just selected ones
				foreach (TInvoiceItem item in invoiceItems)
				{
					TCreditItem newItem = new TCreditItem();
					editingCredit.AddItem(newItem, null, null, false);

					AddInvoiceItemToCredit(newItem, item);
				}
			}

			// Links the invoice to the credit. Update is then called once, after every line and
			// link is in place.
			new TLinker(this, editingCredit, TLinker.eLinkReason.CreateCreditFromInvoice);

			editingCredit.Update();

			return editingCredit;
		}

		/// <summary>
		/// Copies one invoice line onto a credit line that is already attached to a credit,
		/// regroups it or flattens its group quantity according to settings, and links the two
		/// lines.
		/// </summary>
		private void AddInvoiceItemToCredit(TCreditItem creditItem, TInvoiceItem item)
		{
			creditItem.Description = item.Description;
			creditItem.Description_Formatted = item.Description_Formatted;
			creditItem.TaxCodeID = item.TaxCodeID;
			creditItem.PartRef = item.PartRef;
			creditItem.Price = item.Price;
			creditItem.CostEach = item.CostEach;
			creditItem.Markup = item.Markup;
			creditItem.UnitOfSale = item.UnitOfSale;
			creditItem.ItemOrder = item.ItemOrder;
			creditItem.SageNominalCode = item.SageNominalCode;
			creditItem.Sage200CostCentre = item.Sage200CostCentre;
			creditItem.Sage200Dept = item.Sage200Dept;
			creditItem.Sage50ProjectId = item.Sage50ProjectId;
			creditItem.Sage50ProjectRef = item.Sage50ProjectRef;
			creditItem.AccountsDepartment = item.AccountsDepartment;

			if (item.ProductAllocation == null)
			{
				// Only lines without a stock allocation get a plain quantity. Allocated lines
				// carry their quantity on the new allocation instead.
				creditItem.Quantity = item.Quantity;
			}
			else
			{
				creditItem.ProductAllocation = new TProductAllocation();
				creditItem.ProductAllocation.Add();
				creditItem.ProductAllocation.ParentObject = creditItem;
				// The credit's allocation is created with ControlsStock set to false, whereas
				// CreateCopy sets true.
				creditItem.ProductAllocation.ControlsStock = false;
				creditItem.ProductAllocation.ProductID = item.ProductAllocation.ProductID;
				creditItem.ProductAllocation.Quantity = item.ProductAllocation.Quantity;
				creditItem.ProductAllocation.Update();
				// The ID is taken from the allocation just made for the credit line.
				creditItem.ProductAllocationID = creditItem.ProductAllocation.ID;
			}

			// Groups are matched by description, not ID. Invoice lines from one group therefore
			// share one credit group, and lines from different groups with the same description
			// are merged into a single group.
			if (Settings.Grouping.RetainGrouping_INV_CREDIT && item.ItemGroup != null && item.ItemGroup.Description != null)
			{
				//check if group with same description exists
				TItemGroup gNew = creditItem.Credit.ItemGroups.Find(delegate (TItemGroup o)
				{
					return o.Description != null && o.Description == item.ItemGroup.Description;
				});

				//if not create a new one:
				if (gNew == null)
				{
					// The new group takes its Qty and Order from the invoice group. Renumbering is
					// skipped so that Order survives.
					gNew = creditItem.Credit.AddItemGroup(false);
					gNew.Description = item.ItemGroup.Description;
					gNew.Qty = item.ItemGroup.Qty;
					gNew.Order = item.ItemGroup.Order;
				}

				//set the group id
				creditItem.GroupID = gNew.ID;
			}
			else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && item.ItemGroup != null && item.ItemGroup.Description != null)
			{
				//flatten out the groups: multiply the item quantity by the group quantity
				creditItem.Quantity = creditItem.Quantity * item.ItemGroupQty.Value;
			}
			// Links each invoice line to its credit line, in addition to the link CreateCredit
			// makes between the two documents.
			new TLinker(item, creditItem, TLinker.eLinkReason.CreateCreditFromInvoice);
		}

		public TInvoice CreateCopy()
		{
			return CreateCopy(false);
		}

		public TInvoice CreateCopy(Boolean createAsTemplate)
		{
			TInvoice newInvoice = new TInvoice();

			// Only the way the record is created differs. All copying below is the same for
			// templates and ordinary copies.
			if (createAsTemplate)
			{
				newInvoice.AddAsTemplate();
			}
			else
			{
				newInvoice.Add();
			}
			
			newInvoice.SomethingChanged = true;
			newInvoice.CompanyID = this.CompanyID;
			// Addresses come from the company's current records, not from this invoice. The
			// invoice address falls back to the main address, and an address with no match is left
			// as Add set it.
			if (this.Company != null)
			{
				//the company's addresses may have been deleted
				if (this.Company.InvoiceAddress != null)
				{
					newInvoice.InvoiceAddressID = this.Company.InvoiceAddress.ID;
				}
				else if (this.Company.MainAddress != null)
				{
					newInvoice.InvoiceAddressID = this.Company.MainAddress.ID;
				}

				if (this.Company.MainAddress != null)
				{
					newInvoice.DeliveryAddressID = this.Company.MainAddress.ID;
				}
			}

			newInvoice.Carriage = this.Carriage;
			newInvoice.CarriageTaxCodeID = this.CarriageTaxCodeID;
			newInvoice.CarriageNominalCode = this.CarriageNominalCode;
			newInvoice.CarriageTaxAmount = this.CarriageTaxAmount;
			newInvoice.CarriageTaxAmountNotRounded = this.CarriageTaxAmountNotRounded;
			newInvoice.Prefix = this.Prefix;
			newInvoice.Currency = this.Currency;
			newInvoice.RoundItemTax = this.RoundItemTax;
			newInvoice.Terms = this.Terms;
			newInvoice.NettMonthly = this.NettMonthly;
			newInvoice.InvoiceCategoryClassificationID = this.InvoiceCategoryClassificationID;
			newInvoice.InvoiceReference = this.InvoiceReference;
			newInvoice.OrderReference = this.OrderReference;
			newInvoice.Commissioned = this.Commissioned;
			newInvoice.AccountsDescription = this.AccountsDescription;
			newInvoice.Notes = this.Notes;
			newInvoice.GroupedView = this.GroupedView;

			Dictionary<int, int> oldNewGroupMapping = new Dictionary<int, int>();
			// Groups are copied in ItemGroups order. Each AddItemGroup() call renumbers the new
			// invoice's groups, and the source Order value is not copied.
			foreach (TItemGroup oldGroup in this.ItemGroups)
			{
				TItemGroup newGroup = newInvoice.AddItemGroup();
				newGroup.Qty = oldGroup.Qty;
				newGroup.Description = oldGroup.Description;

				// Maps each old group ID to its new group's ID so that copied lines can be
				// regrouped.
				oldNewGroupMapping.Add(oldGroup.ID, newGroup.ID);
			}

			List<TInvoiceItem> Source = this.Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);

			foreach (TInvoiceItem item in Source)
			{
				TInvoiceItem newItem = new TInvoiceItem();
				newInvoice.AddItem(newItem);

				// Lines with no group, or whose group is not in the mapping, such as a group
				// deleted in memory, keep the GroupID that AddItem gave them.
				if (item.GroupID > 0 && oldNewGroupMapping.ContainsKey(item.GroupID))
				{
					newItem.GroupID = oldNewGroupMapping[item.GroupID];
				}

				//add the copied properties
				newItem.ItemOrder = item.ItemOrder;
				// The line date is reset to the day of copying rather than copied from the source
				// line.
				newItem.ItemDate = DateTime.Today;
				newItem.Description = item.Description;
				newItem.TaxCodeID = item.TaxCodeID;
				newItem.PartRef = item.PartRef;

				// In "latest from product" mode the product's current sales nominal code wins when
				// it is set. Otherwise the line's own code is used. In any other mode the nominal
				// code is not copied at all.
				if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem && item.Product != null && !string.IsNullOrEmpty(item.Product.SalesNominalCode))
				{
					newItem.SageNominalCode = item.Product.SalesNominalCode;
				}
				else if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem || Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyFromItem)
				{
					newItem.SageNominalCode = item.SageNominalCode;
				}

				newItem.Price = item.Price;
				newItem.CostEach = item.CostEach;
				newItem.Markup = item.Markup;
				newItem.UnitOfSale = item.UnitOfSale;
				newItem.ItemOrder = item.ItemOrder;
				newItem.CommissionRate = item.CommissionRate;

				if (item.ProductAllocation == null)
				{
					newItem.Quantity = item.Quantity;
				}
				else
				{
					newItem.ProductAllocation = new TProductAllocation();
					newItem.ProductAllocation.Add();
					newItem.ProductAllocation.ParentObject = newItem;
					// Unlike the credit path, the copied allocation is created with ControlsStock
					// set to true.
					newItem.ProductAllocation.ControlsStock = true;
					newItem.ProductAllocation.ProductID = item.ProductAllocation.ProductID;
					newItem.ProductAllocation.Quantity = item.ProductAllocation.Quantity;
					newItem.ProductAllocation.Update();
					newItem.ProductAllocationID = newItem.ProductAllocation.ID;
				}
			}

			newInvoice.Update();

			return newInvoice;
		}

		/// <summary>
		/// Does not use this instance. It looks up a record by invoice number, with the deleted and
		/// archived placeholders filled in by Sql.Format, and returns 0 when no row matches.
		/// </summary>
		public int GetID(int invoiceNo)
		{
			int? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [Invoice] where [InvoiceNumber] = {0} {!deleted} {!archived}", invoiceNo));

			if (id == null)
			{
				return 0;
			}
			else
			{
				// When several rows match, the first value the query returns is used.
				return (int)id;
			}
		}

		#region New Access and Accounting Package Control Properties
		[ObjectTree("Posted To Accounts", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(Boolean), "Posted To Accounts", "PostedAccounts")]
		[GarroraReportOptions(true, false)]
		public bool PostedAccounts
		{
			get { return this._PostedAccounts; }
			set { if (this.propertyChangeChecks(_PostedAccounts, value)) { _PostedAccounts = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		[ObjectTree("Posted To Accounts Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[PCNProperty(typeof(DateTime), "Posted To Accounts Date", "PostedAccountsDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[GarroraReportOptions(true, false)]
		public DateTime? PostedAccountsDate
		{
			get { return this._PostedAccountsDate; }
			set { if (this.propertyChangeChecks(_PostedAccountsDate, value)) { _PostedAccountsDate = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		[ObjectTree("Accounts Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Spellcheck(SpellcheckAttribute.eTextFieldType.Plain, false)]
		public String AccountsDescription
		{
			get { return this._AccountsDescription; }
			set { if (this.propertyChangeChecks(_AccountsDescription, value)) { _AccountsDescription = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		public bool IsTemplate
		{
			get { return this._IsTemplate; }
		}
		#endregion

		#region Category Classification
		//this is so sorting in the grid properly uses the Description of the linked classification first
		[PCNProperty(typeof(int), "Category", "InvoiceCategoryClassificationID", DropDownSpec = "INVOICE_CATEGORY_DROPDOWN")]
		[PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
		public int InvoiceCategoryClassificationID
		{
			get { return this._InvoiceCategoryClassificationID; }
			// Clearing the cache flag makes InvoiceCategoryClassification reload with the new ID
			// on its next read.
			set { if (this.propertyChangeChecks(_InvoiceCategoryClassificationID, value)) { _InvoiceCategoryClassificationID = value; this.InvoiceCategoryClassification_CACHED = false; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		[ObjectTree("Category", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string InvoiceCategoryText
		{
			get
			{
				// Returns an empty string rather than null when there is no category.
				if (InvoiceCategoryClassification == null)
				{
					return "";
				}
				else
				{
					return InvoiceCategoryClassification.Description;
				}
			}
		}

		public Color? CategoryColour
		{
			get
			{
				if (InvoiceCategoryClassification != null)
				{
					return InvoiceCategoryClassification.DisplayColour;
				}

				// Null means there is no category, so no colour is applied.
				return null;
			}
		}

		[GarroraReportOptions(true, false, "Category")]
		public TClassification InvoiceCategoryClassification
		{
			get
			{
				// A null result is cached as well, so a missing category is not looked up again
				// until the ID changes.
				if (InvoiceCategoryClassification_CACHED) return _InvoiceCategoryClassification;

				_InvoiceCategoryClassification = null;

				try
				{
					// An ID of 0 or below means no category. Archived classifications can still be
					// read.
					if (_InvoiceCategoryClassificationID > 0)
						_InvoiceCategoryClassification = new TClassification(_InvoiceCategoryClassificationID, TBase.eReadOptions.Archived);
				}
				catch (RecordNotFoundException)
				{
				}

				// A RecordNotFoundException leaves the result null, and that null is cached in the
				// same way.
				InvoiceCategoryClassification_CACHED = true;
				return _InvoiceCategoryClassification;
			}
		}
		#endregion

		#region Templates
		//simple properties
		[DatabaseFieldName("TemplateDescription")]
		public string TemplateDescription
		{
			get
			{
				// Reads never return null. A stored null comes back as an empty string.
				if (_TemplateDescription == null) return "";
				return _TemplateDescription;
			}
			set
			{
				if (this.propertyChangeChecks(_TemplateDescription, value)) { _TemplateDescription = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
			}
		}

		[DatabaseFieldName("TemplateGUID")]
		public string TemplateGUID
		{
			get { return this._TemplateGUID; }
		}
		#endregion

		[GarroraReportOptions(true, false, "Created By")]
		public string CreatedByUserName
		{
			get
			{
				if (this.CreatedByUser == null)
				{
					return "";
				}
				else
				{
					return this.CreatedByUser.DisplayName;
				}
			}
		}

		public TUser CreatedByUser
		{
			get
			{
				if (!CreatedByUser_CACHED)
				{
					// Loaded once from AddedUserID with the Any_USE_WITH_CARE read option, then
					// cached.
					_CreatedByUser = new TUser(this.AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);
					this.CreatedByUser_CACHED = true;
				}

				return _CreatedByUser;
			}
		}

		public int CreatedFromRecurringItemID
		{
			get { return this._CreatedFromRecurringItemID; }
			set { if (this.propertyChangeChecks(_CreatedFromRecurringItemID, value)) { _CreatedFromRecurringItemID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public DateTime RecurringOccurrenceDate
		{
			get { return this._RecurringOccurrenceDate; }
			set { if (this.propertyChangeChecks(_RecurringOccurrenceDate, value)) { _RecurringOccurrenceDate = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		#region Custom Properties
		public int Number
		{
			// Alias for InvoiceNumber. Its setter goes through InvoiceNumber, so the change checks
			// and notification still apply.
			get { return this.InvoiceNumber; }
			set
			{
				InvoiceNumber = value;
			}
		}

		[ObjectTree("Invoice Number And Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public String NumberAndPrefix
		{
			get
			{
				// Delegates to FullInvoiceNumber.
				return FullInvoiceNumber;
			}
		}

		[ObjectTree("Invoice Number", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[GarroraObjectNumber()]
		[GarroraReportOptions(true, true, "Inv No")]
		public int InvoiceNumber
		{
			get
			{
				return _InvoiceNumber;
			}
			set
			{
				if (this.propertyChangeChecks(_InvoiceNumber, value)) { _InvoiceNumber = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
			}
		}

		public DateTime InvoiceCreditDate
		{
			get
			{
				// Lets invoices and credits share one date property name.
				return this.InvoiceDate;
			}
		}
		#endregion
	}

}
