using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Interfaces;
using static Garrora.Stock.StockDifferenceProcessor;

namespace Garrora.Data
{
	[DataContract]
	public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, Garrora.Interfaces.IHasCompulsoryActionLists, IHasActionLists, Garrora.Interfaces.IBase
												, IHasItemsWithStockAllocation, Garrora.Interfaces.IHasRates, Garrora.Interfaces.IHasCostRates, Garrora.Interfaces.IHasItems, Garrora.Interfaces.IHasMaterialItems, Garrora.Interfaces.IHasTimeItems, Garrora.Interfaces.IHasMiscItems, Garrora.Interfaces.IHasCurrency, Garrora.Interfaces.IHasEngineerPlanning, Garrora.Interfaces.IHasSignatures
												, Garrora.Interfaces.IHasProjects, Garrora.Interfaces.IHasCompany, Garrora.Interfaces.IHasInvoices, Garrora.Interfaces.IPrintable, Garrora.Interfaces.IHasEquipmentLinks, Garrora.Interfaces.IHasEquipment, Garrora.Interfaces.IHasSLA, Garrora.Interfaces.IHasLocationAddress, Garrora.Interfaces.IHasUserLocationAddress, Garrora.Interfaces.IObjectLinkDescription
												, Garrora.Interfaces.IHasHistory, Garrora.Interfaces.IHasSalesOrders, Garrora.Interfaces.IHasPurchaseOrders, Garrora.Interfaces.IHasQuotes
												, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete
												, Garrora.Interfaces.IHasCalloutCharge, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.IHasOutlookEntries, Garrora.Interfaces.IHasDefaultDate, Garrora.Interfaces.IHasServiceIncidents
												, Garrora.Interfaces.IHasJobSheets, Garrora.Interfaces.IHasGroupedItems, Garrora.Interfaces.ISiteHistoryItem, Garrora.Interfaces.ISignatureUseItem, Garrora.Interfaces.IHasPurchaseInvoices, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IGenericReferenceNumber, Garrora.Interfaces.ILinkedContractVisit
												, Garrora.Interfaces.IHasRefrigerantSystems, Garrora.Interfaces.IRemoteCustomerIsolation, Garrora.SLA.IObjectWithSLA, Garrora.SLA.IObjectWithSLAInstance, Garrora.Interfaces.IQueuedJobList, IChksum, Garrora.Interfaces.IHasItemNumber, IIsSyncable, Garrora.Interfaces.IHasEquipmentActionLists
												, Garrora.Interfaces.IHasEquipmentActionListTemplateLinks, Garrora.MSGraph.IMSGraphExportable, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasPCNCalculatedFields, Garrora.Interfaces.IAudit, Garrora.Interfaces.IHasTemplates, Garrora.Interfaces.IHasCertificates
																													, Garrora.Interfaces.IHasPrintTemplateFromTemplate, Garrora.Interfaces.ISupportsOldPCN, Garrora.Interfaces.IMergeableParentObject
		{
		/// <summary>The names of this table's columns, for SQL built from them.</summary>
		public static class TableColumns
		{
			/// <summary>
			/// Each constant's value is the same text as its name, so SQL built from these matches
			/// the column names exactly.
			/// </summary>
			public const string ActualWorkDone = "ActualWorkDone";
			public const string AddedUserID = "AddedUserID";
			public const string CallDate = "CallDate";
			public const string CategoryClassificationID = "CategoryClassificationID";
			public const string CompanyID = "CompanyID";
			public const string Complete = "Complete";
			public const string CompleteDate = "CompleteDate";
			public const string Description = "Description";
			public const string EndDate = "EndDate";
			public const string FaultCodeClassificationID = "FaultCodeClassificationID";
			public const string ID = "ID";
			public const string InvoiceCompanyID = "InvoiceCompanyID";
			public const string IsChargeable = "IsChargeable";
			public const string IsTemplate = "IsTemplate";
			public const string JobNumber = "JobNumber";
			public const string JobRef = "JobRef";
			public const string LocationAddressID = "LocationAddressID";
			public const string LocationCompanyID = "LocationCompanyID";
			public const string OrderRef = "OrderRef";
			public const string Prefix = "Prefix";
			public const string ResponsibleContactID = "ResponsibleContactID";
			public const string StartDate = "StartDate";
			public const string StatusClassificationID = "StatusClassificationID";
			public const string Title = "Title";
		}

			public const string NOTES_DESCRIPTOR = "Notes";
			// The same text as TableColumns.ActualWorkDone.
			public const string DESCRIPTION_WORK_DONE_DESCRIPTIOR = "ActualWorkDone";
			// Its value, "WorkToBeDone", differs from the column constant
			// TableColumns.Description.
			public const string DESCRIPTION_DESCRIPTIOR = "WorkToBeDone";
			// Filled only by the DocumentsNoDataIncludingDeleted getter, which sets
			// Documents_No_Data_CACHED once it has loaded.
			List<TDocument> _DocumentsNoDataIncludingDeleted;
			[GarroraCacheFlag]
			public bool Documents_No_Data_CACHED = false;

        public List<TDocument> DocumentsNoData
        {
            get
            {
                // The first read triggers the load. Each call returns a new list that leaves out
                // documents deleted in memory and those that are archived or deleted, so changes
                // to the returned list do not reach the cache.
                return DocumentsNoDataIncludingDeleted.FindAll(delegate (TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; });
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                // Once the flag is set, later reads return the same list instance without querying
                // again.
                if (Documents_No_Data_CACHED) return _DocumentsNoDataIncludingDeleted;
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // Assigning does not set Documents_No_Data_CACHED, so a list assigned before the first
            // read is replaced by the database load on the next get.
            set
            {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        TOutlookSynchroniserItem.eReminderSetting _ReminderSetting;
			public TOutlookSynchroniserItem.eReminderSetting ReminderSetting
			{
				get { return _ReminderSetting; }
				set { _ReminderSetting = value; }
			}

			bool _IsTemplate;
			// The setter accepts and discards any value, so neither callers nor DataContract
			// deserialization can change IsTemplate through this property.
			[DataMember]
			public bool IsTemplate
			{
				get { return _IsTemplate; }
				set {}
			}

			string _TemplateGUID;
			[DatabaseFieldName("TemplateGUID")]
			[DataMember]
			public string TemplateGUID
			{
				get { return _TemplateGUID; }
				// Assignments are discarded, as with IsTemplate.
				set {}
			}
	
			int _TemplatePrintTemplateID;
	
			int _CompanyID;

			int _LocationCompanyID;

			int _InvoiceCompanyID;

			int _LocationAddressID;

			int _NewLocationAddressID;
			int _AddressContactID;

			int _JobNumber;

			string _Title;

			string _Prefix;

			string _Description;

			string _ActualWorkDone;

            bool _AllDay;
        
			string _OrderRef;

			string _JobRef;

			bool _Complete;

			DateTime? _CompleteDate;

			int _CurrencyID;

			decimal _ExchangeRate;

			DateTime _ExchangeRateDate;

			decimal _Carriage;

			decimal _Callout;

            int _CarriageTaxCodeID;

            int _CalloutTaxCodeID;       

			decimal _TotalCalculated;

			decimal _TotalCostCalculated;

			decimal _TotalStored;

			decimal _TotalCostStored;

			int _StatusClassificationID;

			int _FaultCodeClassificationID;
			int _CategoryClassificationID;
			bool _TravelAtWorkRates;
			bool _ActiveSLAElapsed;
			bool _IsTriggered;

			decimal _CarriageTaxRate;

			decimal _CarriageTaxAmount;

			decimal _CarriageTaxAmountNotRounded;

			decimal _CalloutTaxRate;

			decimal _CalloutTaxAmount;

			decimal _CalloutTaxAmountNotRounded;

			bool _OverrideEquipmentActionListLinks;
			[DataMember]
			public bool OverrideEquipmentActionListLinks
			{
				get { return _OverrideEquipmentActionListLinks; }
				set
				{
					// propertyChangeChecks gets the object, the old value and the new value. Only
					// when it returns true is the field written and a change raised. In a property
					// setter, MethodBase.GetCurrentMethod().Name gives the accessor name, here
					// "set_OverrideEquipmentActionListLinks".
					if (propertyChangeChecks(this, _OverrideEquipmentActionListLinks, value))
					{
						_OverrideEquipmentActionListLinks = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}

			int _VehicleID;
			public int VehicleID
			{
				get { return _VehicleID; }
				set
				{
					if (propertyChangeChecks(this, _VehicleID, value))
					{
						_VehicleID = value;
						// Clearing the flag makes the next Vehicle read build a new TVehicle for
						// the new ID instead of returning the one for the old ID.
						Vehicle_CACHED = false;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}

			int _CreatedFromDocumentID;
			public int CreatedFromDocumentID
			{
				get { return _CreatedFromDocumentID; }
				set
				{
					if (propertyChangeChecks(this, _CreatedFromDocumentID, value))
					{
						_CreatedFromDocumentID = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}

			bool _CompulsoryActionListsMustBeCompletedInOrderInRemote;
			public bool CompulsoryActionListsMustBeCompletedInOrderInRemote
			{
				get { return _CompulsoryActionListsMustBeCompletedInOrderInRemote; }
				set
				{
					if (propertyChangeChecks(this, _CompulsoryActionListsMustBeCompletedInOrderInRemote, value))
					{
						_CompulsoryActionListsMustBeCompletedInOrderInRemote = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}

            // Cleared by the VehicleID setter whenever the ID actually changes.
            [GarroraCacheFlag]
			public bool Vehicle_CACHED = false;

			TVehicle _Vehicle;
			public TVehicle Vehicle
			{
				get {
					if (!Vehicle_CACHED)
					{
						// Built from the current _VehicleID with archived read options. The object
						// is then kept until VehicleID changes or the flag is cleared.
						_Vehicle = new TVehicle(_VehicleID, TBase.eReadOptions.Archived);
						Vehicle_CACHED = true;
					}
				return _Vehicle; }
			}

			bool _RoundItemTax = false;

			int _ResponsibleContactID = 0;

			int? _ActionListsCompleteStored;

			string _WorkToBeDone_Template;

		string _Notes_Template;

		// Uses the same change-check-then-notify pattern as OverrideEquipmentActionListLinks.
		[DataMember]
			public bool GroupedView
			{
				get { return _GroupedView; }
				set
				{
					if (propertyChangeChecks(this, _GroupedView, value))
					{
						_GroupedView = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
			bool _GroupedView;

			[DataMember]
			public bool AutoAllocateStock
			{
				get { return _AutoAllocateStock; }
				set
				{
					if (propertyChangeChecks(this, _AutoAllocateStock, value))
					{
						_AutoAllocateStock = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
            private bool _AutoAllocateStock;
            
            // Unlike AutoAllocateStock above, this has no [DataMember], so DataContract
            // serialization leaves it out.
            public bool AutoDespatch
            {
                get { return _AutoDespatch; }
                set
                {
                    if (propertyChangeChecks(this, _AutoDespatch, value))
                    {
                        _AutoDespatch = value;
                        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            private bool _AutoDespatch;

            // Uses the same change-check-then-notify pattern. It is marked [DataMember], so it is
            // serialized.
            [DataMember]
            public string v3Address
            {
                get { return _v3Address; }
                set
                {
                    if (propertyChangeChecks(this, _v3Address, value))
                    {
                        _v3Address = value;
                        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            string _v3Address;

			public string WorkToBeDone_Template
			{
				get
				{
					return _WorkToBeDone_Template;
				}
				// Changing this does not clear WorkToBeDone_Template_PlainText_CACHED. A plain
				// text that has already been computed stays until that flag is cleared or
				// WorkToBeDone_Template_Formatted is set.
				set
				{
					if(propertyChangeChecks( this, _WorkToBeDone_Template, value))
					{
					_WorkToBeDone_Template = value;
					afterPropertyChanged( System.Reflection.MethodBase.GetCurrentMethod().Name);
					}
				}
			}

			public string WorkToBeDone_Template_Formatted
			{
				get
				{
					return _WorkToBeDone_Template_Formatted;
				}
				set
				{
					if (propertyChangeChecks(this, _WorkToBeDone_Template_Formatted, value))
					{
						_WorkToBeDone_Template_Formatted = value;
						// The plain-text field is written directly here, so a later
						// WorkToBeDone_Template_PlainText read returns this value whenever its
						// flag is already set.
						_WorkToBeDone_Template_PlainText = Garrora.Printing.Parse.MarkdownParser.GetPlainText(_WorkToBeDone_Template_Formatted);
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
			string _WorkToBeDone_Template_Formatted;

			public string Notes_Template_Formatted
			{
				get
				{
					return _Notes_Template_Formatted;
				}
				set
				{
					if (propertyChangeChecks(this, _Notes_Template_Formatted, value))
					{
						_Notes_Template_Formatted = value;
						// Works like WorkToBeDone_Template_Formatted: setting the formatted notes
						// also refreshes the plain-text backing field.
						_Notes_Template_PlainText = Garrora.Printing.Parse.MarkdownParser.GetPlainText(_Notes_Template_Formatted);
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
			string _Notes_Template_Formatted;

		public List<TItemGroup> _ItemGroups_IncludingDeleted;
			[GarroraCacheFlag]
			public bool ItemGroups_IncludingDeleted_CACHED = false;

		[GarroraCacheFlag]
		public bool ItemsGroups_IncludingNONE_CACHED = false;

		TItemGroup _NoneGroup;
		List<TItemGroup> _ItemsGroups_IncludingNONE;

		// Renumbers saved groups so their Order values run 1, 2, 3 and so on in their current
		// order. Groups deleted in memory and groups whose ID is not greater than zero keep their
		// Order unchanged.
		private void NormaliseGroupOrder()
		{
			List<TItemGroup> groups = ItemGroups_IncludingDeleted.FindAll(delegate (TItemGroup o) { return !o.InMemoryDeleted && o.ID > 0; });
			// List.Sort is not stable, so two groups with equal Order may come out in either order
			// before they are renumbered.
			groups.Sort(delegate (TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });
			decimal dec = 1;
			foreach (TItemGroup i in groups)
			{
				// Example: live saved groups with Order 2.5, 0.5 and 7 become 2, 1 and 3.
				i.Order = dec;
				dec++;
			}
		}

		/// <summary>
		/// Adds new ItempGroup
		/// </summary>
		/// <returns>New TItemGroup</returns>
		public TItemGroup AddItemGroup()
		{
			return AddItemGroup(true);
		}

		// The new group is linked to this job through ForeignID and ForeignTable and starts with
		// Qty 1. Reading ItemGroups_IncludingDeleted loads the cached list first when needed, so
		// the new group is added to the loaded list and not overwritten by a later load.
		public TItemGroup AddItemGroup(bool normaliseGroupOrder)
		{
			TItemGroup tItemGroup = new TItemGroup();
			tItemGroup.Add();
			tItemGroup.ParentObject = this;
			tItemGroup.Qty = 1;

			tItemGroup.ForeignID = ID;
			tItemGroup.ForeignTable = DatabaseTableName;

			ItemGroups_IncludingDeleted.Add(tItemGroup);

			// With false, existing Order values are left as they are, and the caller must renumber
			// if a gap-free order is needed.
			if (normaliseGroupOrder)
			{
				NormaliseGroupOrder();
			}

			return tItemGroup;
		}

		/// <summary>
		/// Call this from the ui when a group has been deleted. It correctly sets the items
		/// that belonged to the group beforehand to no group and applies per unit quantity 
		/// for Material items if this option has been set in system preferences
		/// - Called from ui when group is deleted
		/// </summary>
		/// <param name="g"></param>
		public void ClearGroup(TItemGroup g)
		{
			// Only items not deleted in memory are moved. The group object itself is not removed
			// from any list here.
			foreach (TJobItem tji in JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; }))
			{
				if (tji.GroupID == g.ID)
				{
					tji.GroupID = 0;

					if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
					{
						if (tji.ItemType == eItemType.Material || tji.ItemType == eItemType.Misc)
						{
							// Example: a Material item with Quantity 3 in a group with Qty 4
							// becomes Quantity 12. Time items keep their quantity.
							tji.Quantity = tji.Quantity * g.Qty;
						}
					}
				}
			}
		}

		public List<TItemGroup> ItemGroups
		{
			get
			{
				//Non deleted i.e. excluding any internally deleted
				List<TItemGroup> ret = new List<TItemGroup>(ItemGroups_IncludingDeleted.FindAll(delegate (TItemGroup o) { return !o.InMemoryDeleted; }));
				// Sorted by Order only. Groups with ID 0 or below are included here, although
				// NormaliseGroupOrder skips them.
				ret.Sort(delegate (TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });
				return ret;
			}
		}

		public List<TItemGroup> ItemGroups_IncludingDeleted
		{
			get
			{
				if (!ItemGroups_IncludingDeleted_CACHED)
				{
					// There is no setter. The list is replaced only when
					// ItemGroups_IncludingDeleted_CACHED is cleared and the list is read again.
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
				//now make sure that the one we return out contains the items in the ItemsGroups list that havent been deleted
				foreach (TItemGroup ig in ItemGroups)
				{
					// Matching is by ID, so a live group whose ID is already present is not added
					// a second time.
					if (_ItemsGroups_IncludingNONE.Find(delegate (TItemGroup o) { return o.ID == ig.ID; }) == null)
						_ItemsGroups_IncludingNONE.Add(ig);
				}
				//if the group has been deleted remove it here
				List<TItemGroup> deletedgroups = new List<TItemGroup>();
				foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
				{
					if (ig.ID > 0 && ItemGroups.Find(delegate (TItemGroup o) { return o.ID == ig.ID; }) == null)
					{
						deletedgroups.Add(ig);
					}
				}
				foreach (TItemGroup ig in deletedgroups)
				{
					_ItemsGroups_IncludingNONE.Remove(ig);
				}
				if (_NoneGroup == null || !ItemsGroups_IncludingNONE_CACHED)
				{
					_NoneGroup = new TItemGroup();
					_NoneGroup.ID = 0; //imp
					_NoneGroup.Description = "<none>";
					_NoneGroup.ParentObject = this;
				}
				if (_NoneGroup.Items.Count > 0)
				{
					if (_ItemsGroups_IncludingNONE.Find(delegate (TItemGroup o) { return o.ID == 0; }) == null)
						_ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
				}
				else
				{
					_ItemsGroups_IncludingNONE.RemoveAll(delegate (TItemGroup o) { return o.ID == 0; });
				}
				ItemsGroups_IncludingNONE_CACHED = true;
				return _ItemsGroups_IncludingNONE;
			}
		}

		public List<IHasItemGroup> ItemsWithGroup
		{
			get
			{
				List<IHasItemGroup> iiwg = new List<IHasItemGroup>();

				// Returns every job item not deleted in memory, whether or not it belongs to a
				// group, as a new list on each call.
				foreach (TJobItem tji in JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; }))
				{
					iiwg.Add(tji);
				}

				return iiwg;
			}
		}

			[GarroraCacheFlag]
			public bool WorkToBeDone_Template_PlainText_CACHED = false;
			string _WorkToBeDone_Template_PlainText;
			[DataMember]
			public string WorkToBeDone_Template_PlainText
			{
				get
				{
					if (!WorkToBeDone_Template_PlainText_CACHED)
					{
						// GetPlainText gets the raw and formatted template along with refs to the
						// backing field and the flag. The flag is then set true whatever the call
						// did to it, so the computation runs only once until the flag is cleared.
						GetPlainText(WorkToBeDone_Template, WorkToBeDone_Template_Formatted, ref _WorkToBeDone_Template_PlainText, ref WorkToBeDone_Template_PlainText_CACHED);
						WorkToBeDone_Template_PlainText_CACHED = true;
					}
					return _WorkToBeDone_Template_PlainText;
				}
		// The setter discards any value, so the plain text can only come from the getter or from
		// the Formatted setter.
		set{}
			}

			public string Notes_Template
			{
				get
				{
					return _Notes_Template;
				}
				set
				{
					if (propertyChangeChecks(this, _Notes_Template, value))
					{
						_Notes_Template = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
			[GarroraCacheFlag]
			public bool Notes_Template_PlainText_CACHED = false;
			string _Notes_Template_PlainText;
			[Garrora.Attributes.ObjectTree("Notes", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice)]
			public string Notes_Template_PlainText
			{
				get
				{
					if (!Notes_Template_PlainText_CACHED)
					{
						// Works the same way as WorkToBeDone_Template_PlainText, using
						// Notes_Template and Notes_Template_Formatted.
						GetPlainText(Notes_Template, Notes_Template_Formatted, ref _Notes_Template_PlainText, ref Notes_Template_PlainText_CACHED);
						Notes_Template_PlainText_CACHED = true;
					}
					return _Notes_Template_PlainText;
				}
				set{}
			}

			// Nullable, so null can be told apart from a stored zero. The setter discards any
			// value.
			[DataMember]
			public int? ActionListsCompleteStored
			{
				get { return _ActionListsCompleteStored; }
				set {}
			}

			TPrintTemplate _TemplatePrintTemplate;
			public bool TemplatePrintTemplate_CACHED = false;

			[GarroraCacheFlag]
			public bool JobAccessListIncudiungDeleted_CACHED = false;
			List<TJobAccess> _JobAccessIncludingDeleted;

			[GarroraCacheFlag]
			public bool JobAccessCarded_CACHED = false;
			public List<TJobAccess> _JobAccessCarded;
			[GarroraCacheFlag]
			public bool JobAccessAppointment_CACHED = false;
			public List<TJobAccess> _JobAccessAppointment;

			List<TSLA> _ApplicableSLAs;
			public bool ApplicableSLA_CACHED = false;

			bool _UpdatedFromMerge;

			[GarroraCacheFlag]
			public bool ResponsibleContact_CACHED = false;
			private TContact _responsibleContact;

			[GarroraCacheFlag]
			public bool Faults_IncludingDeleted_CACHED = false;
			List<TFault> _Faults_IncludingDeleted;

			[GarroraCacheFlag]
			public bool Repairs_IncludingDeleted_CACHED = false;
			List<TRepair> _Repairs_IncludingDeleted;

		[GarroraCacheFlag]
		public bool Projects_CACHED = false;
		List<TProject> _Projects;

		[GarroraCacheFlag]
		public bool EquipmentLinksIncludingdeleted_CACHED = false;
		List<TEquipmentLink> _EquipmentLinksIncludingdeleted;
		[GarroraCacheFlag]
		public bool EquipmentLinksIncludingQueued_CACHED = false;
		List<TEquipmentLink> _EquipmentLinksIncludingQueued;

			[GarroraCacheFlag]
			public bool EngineerPlanningsEntriesIncludingDeleted_CACHED = false;
			List<TEngineerPlanning> _EngineerPlanningsEntriesIncludingDeleted;

			[GarroraCacheFlag]
			public bool OutlookEntryIDs_CACHED = false;
			List<TOutlookEntry> _OutlookEntryIDs;

			List<TEquipment> _Equipment;
			[GarroraCacheFlag]
			public bool Equipment_CACHED = false;

			int _CreatedByContactID;

			string _CreatedByUser;

			[GarroraCacheFlag]
			public bool CreatedByUser_CACHED = false;

			[GarroraCacheFlag]
			public bool ActionLists_CACHED = false;
			List<TActionList> _ActionLists;
			bool _InternalSetInvoiced = false;

		[GarroraCacheFlag]
		public bool ContractVisitLinks_CACHED = false;

		[GarroraCacheFlag]
		public bool LinkedContractVisit_CACHED = false;
		private TContractVisit _linkedContractVisit = null;


		[GarroraCacheFlag]
		public bool Description_PlainText_CACHED = false;
		string _Description_PlainText;

		[GarroraCacheFlag]
		public bool Description_PlainText_Print_CACHED = false;
		string _Description_PlainText_Print;

		[GarroraCacheFlag]
		public bool ActualWorkDone_PlainText_CACHED = false;
		string _ActualWorkDone_PlainText;
		[GarroraCacheFlag]
		public bool ActualWorkDone_PlainText_Print_CACHED = false;
		string _ActualWorkDone_PlainText_Print;

		System.DateTime _TargetCloseDate;

		[GarroraCacheFlag]
		public bool ClassificationContainer_CACHED = false;
		TClassificationContainer _ClassificationContainer;
		[GarroraCacheFlag]
		public bool RateLinks_CACHED = false;
		List<TRateLink> _RateLinks;

		protected HTMLSetFailedHandler _OnDescriptionSetFailed;
		protected HTMLSetFailedHandler _OnActualWorkDoneSetFailed;
		protected HTMLSetFailedHandler _OnNotesSetFailed;

		[GarroraCacheFlag]
		public bool StatusClassification_CACHED = false;
		TClassification _StatusClassification;
		[GarroraCacheFlag]
		public bool CategoryClassification_CACHED = false;
		TClassification _CategoryClassification;
		[GarroraCacheFlag]
		public bool FaultCodeClassification_CACHED = false;
		TClassification _FaultCodeClassification;

		bool _Cost_INVALIDATED = false;

		TTaxCode _CalloutTaxCode;
		[GarroraCacheFlag]
		public bool CalloutTaxCode_CACHED = false;

		TTaxCode _CarriageTaxCode;
		[GarroraCacheFlag]
		public bool CarriageTaxCode_CACHED = false;

		List<TFGas> _FGasItemsIncludingDeleted = null;
		[GarroraCacheFlag]
		public bool FGasItems_CACHED = false;

		TCurrency _Currency;
		[GarroraCacheFlag]
		public bool Currency_CACHED = false;

		public bool disableCompanyRatesApplication = false;
		TCompany _Company;
		[GarroraCacheFlag]
		public bool Company_CACHED = false;

		TCompany _LocationCompany;
		[GarroraCacheFlag]
		public bool LocationCompany_CACHED = false;

		TCompany _InvoiceCompany;
		[GarroraCacheFlag]
		public bool InvoiceCompany_CACHED = false;

		TContact _AddressContact;
		[GarroraCacheFlag]
		public bool AddressContact_CACHED = false;

		int previousAddressID = 0;
		TAddress _v3AddressObject;
		[GarroraCacheFlag]
		public bool v3AddressObject_CACHED = false;
		TAddress _LocationAddress;
		[GarroraCacheFlag]
		public bool LocationAddress_CACHED = false;

		List<TDocument> _DocumentsIncludingDeleted;
		[GarroraCacheFlag]
		public bool Documents_CACHED = false;

		List<TEquipmentActionListLink> _EquipmentActionListsIncludingDeleted;
		[GarroraCacheFlag]
		public bool EquipmentActionLists_CACHED = false;

		List<TEquipmentActionListLink> _ActionListTemplateLinks_IncludingDeleted;
		[GarroraCacheFlag]
		public bool ActionListTemplateLinks_CACHE = false;

		List<TPurchaseOrder> _PurchaseOrders;
		[GarroraCacheFlag]
		public bool PurchaseOrders_CACHED = false;

		List<TPurchaseInvoice> _PurchaseInvoices;
		[GarroraCacheFlag]
		public bool PurchaseInvoices_CACHED = false;

		List<TJob> _Jobs;
		[GarroraCacheFlag]
		public bool Jobs_CACHED = false;

		List<TInvoice> _Invoices;
		[GarroraCacheFlag]
		public bool Invoices_CACHED = false;

		List<TCertificateData> _Certificates;
		[GarroraCacheFlag]
		public bool Certificates_CACHED = false;

		List<TSalesOrder> _SalesOrders;
		[GarroraCacheFlag]
		public bool SalesOrders_CACHED = false;

		List<TQuote> _Quotes;
		[GarroraCacheFlag]
		public bool Quotes_CACHED = false;
		// Audit entries describe the job by its Title.
		public string AuditDescription { get { return Title; } }

		protected override string GetObjectFriendlyName
		{
			// Lets the base class get this type's friendly name and table name through these
			// overrides.
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		[GarroraCacheFlag]
		public bool JobItems_IncludingDeleted_CACHED = false;
		List<TJobItem> _JobItems_IncludingDeleted;

		System.DateTime _StaffStartDate;
		System.DateTime _StaffEndDate;
		List<TStaff> _Staff;
		[GarroraCacheFlag]
		public bool Staff_CACHED = false;

		public bool IsSendToAll { get; set; }

		public bool disableGraphExport = false;

		public string CloudStorageFolderPath
		{
			get
			{
				// Example: JobNumber 57 and ID 1203 give "Job\Job 57 (1203)\" with a trailing
				// separator. Because the ID is part of the name, two jobs with the same JobNumber
				// still get different folders.
				return string.Format("Job\\Job {0} ({1})\\", JobNumber, ID);
			}
		}

		public bool SelectedForSync { get; set; }

		public int No
		{
			// No and ItemNumber both return the plain JobNumber, while NoAndPrefix returns
			// FullJobNumber.
			get { return JobNumber; }
		}

		public string NoAndPrefix
		{
			get { return FullJobNumber; }
		}

		public string SiteHistoryItemType
		{
			get { return "Job"; }
		}

		public string SiteHistory_WorkToBeDone
		{
			// Site history uses the plain-text forms of the work to be done, the actual work done
			// and the notes, not their formatted forms.
			get { return Description_PlainText; }
		}

		public string SiteHistory_JobActualWorkDone
		{
			get { return ActualWorkDone_PlainText; }
		}

		public string SiteHistory_JobNotes
		{
			get { return Notes_PlainText; }
		}


		string _PreloadedCompanyName;
		List<DifferenceContainer> _productAllocations;
		public bool WasCompleteAtLoad = false;


		List<TServiceIncident> _ServiceIncidents;
		[GarroraCacheFlag]
		public bool ServiceIncidents_CACHED = false;

		[GarroraCacheFlag]
		public bool Calls_CACHED = false;
		List<TCall> _Calls;

		List<TRefrigerentSystem> _RefrigerantSystems;
		[GarroraCacheFlag]
		public bool RefrigerantSystems_CACHED = false;

		TServiceLevelAgreementInstance _SLAInstance = null;
		[GarroraCacheFlag]
		public bool SLAInstance_CACHED = false;

		TServiceLevelAgreementLinker _SLALinker = null;
		[GarroraCacheFlag]
		public bool SLALinker_CACHED = false;

		TServiceLevelAgreement _ServiceLevelAggreement;
		[GarroraCacheFlag]
		public bool ServiceLevelAgreement_CACHED = false;

		public int ItemNumber
		{
			get { return JobNumber; }
		}

		// Its purposes are combined as bit flags, so the property is offered for both
		// Office365Event and PropertyChangeNotificationsV2.
		[Garrora.Attributes.ObjectTree("Garrora Remote URL", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string GarroraRemoteURL
		{
			get
			{
				string actualIP = Settings.Remote2.RemoteURL;
				// An empty or missing Remote URL setting gives an empty string instead of a link.
				if (string.IsNullOrEmpty(actualIP))
					return string.Empty;
				if (!actualIP.ToLower().StartsWith("http://") && !actualIP.ToLower().StartsWith("https://"))
				{
					actualIP = string.Format("http://{0}", actualIP);
				}
				var location = "Jobsheet";
				var action = "ViewJob";

				// Adding the slash only when it is missing avoids a double slash when the setting
				// already ends with "/".
				if (!actualIP.EndsWith("/"))
				{
					actualIP = actualIP + "/";
				}

				// Example: a job with ID 42 gets an address ending in "Jobsheet/ViewJob/42".
				actualIP = actualIP + string.Format("{0}/{1}/{2}", location, action, ID);

				
				// The link text shows JobNumber, not ID. For JobNumber 7 the result is an anchor
				// reading "View Job 7 in Garrora Remote".
				string textForLink = string.Format("View Job {0} in Garrora Remote", JobNumber);
				return "<a href=\"" + actualIP + "\">" + textForLink + "</a>";
			}
		}

		// Offered for JobDetailsToInvoice and PropertyChangeNotificationsV2, where
		// GarroraRemoteURL is offered for Office365Event. It returns the bare address with no
		// anchor markup.
		[Garrora.Attributes.ObjectTree("Garrora Remote URL (Plain Text)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string GarroraRemoteURL_PlainText
		{
			get
			{
				string actualIP = Settings.Remote2.RemoteURL;
				if (string.IsNullOrEmpty(actualIP))
					return string.Empty;
				if (!actualIP.ToLower().StartsWith("http://") && !actualIP.ToLower().StartsWith("https://"))
				{
					actualIP = string.Format("http://{0}", actualIP);
				}
				var location = "Jobsheet";
				var action = "ViewJob";

				if (!actualIP.EndsWith("/"))
				{
					actualIP = actualIP + "/";
				}

				actualIP = actualIP + string.Format("{0}/{1}/{2}", location, action, ID);

				// Returns the same address that GarroraRemoteURL wraps in a link, built by the
				// same steps, so a change to one of the two should be made to the other as well.
				return actualIP;
			}
		}
	}
}
