/*
 * Part of the job class that exposes service-level-agreement data, keeps item ordering numbers,
 * loads the job's fields from a database row, decides whether the current user may change
 * completion, and implements link, search, signature, call and isolation members. Most related
 * objects follow one pattern: a private field paired with a *_CACHED flag, filled on the first get
 * and reloaded only after the flag is reset by a Clear... method or DeCache. Callers therefore see
 * the cached value until they clear the flag. Dispose disposes the child objects already held,
 * then drops its references before handing over to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Garrora;
using Garrora.Attributes;
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.SLA;
using Garrora.Utilities;
using Core;
using Core.Exceptions;

namespace Garrora.Data
	{
	/// <summary>
	///		An object that represents a job.
	/// </summary>
	public partial class TJob : TBase, IIsLinkable, IHasCalls
	,IGenericReferenceNumber
	,ILinkedContractVisit
	,IHasRefrigerantSystems
	,IRemoteCustomerIsolation
	,IObjectWithSLA
	,IObjectWithSLAInstance
	,IQueuedJobList
	,IChksum
	,IHasItemNumber
	,IIsSyncable
	,IHasEquipmentActionLists
	,IHasEquipmentActionListTemplateLinks
	,IMSGraphExportable
	,IHasPCNCalculatedFields
    ,IHasCertificates
    ,IHasPrintTemplateFromTemplate
    ,IMergeableParentObject
	{
		/// <summary>
		/// Read-through to the SLA instance's RequiredEndDateTime, or null when the job has no
		/// instance; reading it goes through ServiceLevelAgreementInstance, so the first read may
		/// load the instance.
		/// </summary>
		[DataMember]
		public DateTime? ServiceLevelAgreementEndDateTime
		{
			get
			{
				return (ServiceLevelAgreementInstance == null) ? (DateTime?)null : ServiceLevelAgreementInstance.RequiredEndDateTime;
			}
			set
			{
				// Do nothing - used because MSGraph requires this to be a property with a getter and setter. The getter is actually providing the intended value.
			}
		}

		/// <summary>
		/// Three-state result for the PCN field: null when there is no SLA instance, otherwise the
		/// instance's Breached value, so a job without an SLA never reads as "No".
		/// </summary>
		[PCNProperty(typeof(bool), displayName: "SLA Breached", propertyName: "SLABreached", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		public bool? SLABreached
		{
			get
			{
				return ServiceLevelAgreementInstance == null ? (bool?)null : ServiceLevelAgreementInstance.Breached;
			}
		}

		/// <summary>
		/// Same shape as SLABreached but reports the instance's TriggerBreached value, null when
		/// there is no instance.
		/// </summary>
		[PCNProperty(typeof(bool), displayName: "SLA Trigger Breached", propertyName: "SLATriggerBreached", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		public bool? SLATriggerBreached
		{
			get
			{
				return ServiceLevelAgreementInstance == null ? (bool?)null : ServiceLevelAgreementInstance.TriggerBreached;
			}
		}

		/// <summary>
		/// Rebuild post serialisation. Now that we have json serialisation/deserialisation,
		/// we have to keep track of the Cached flags ourselves, and set them true
		/// if we reinstate the _SLALinker and _SLAInstance during deserialisation.
		/// </summary>
		public void DeCache()
		{
			// Flags and fields are reset together; clearing only the fields would leave the flags
			// true and each getter would keep returning null instead of reading again through Get
			// or the constructor.
			SLALinker_CACHED = false;
			ServiceLevelAgreement_CACHED = false;
			SLAInstance_CACHED = false;
			_SLALinker = null;
			_ServiceLevelAggreement = null;
			_SLAInstance = null;
		}

		/// <summary>
		/// [Deprecated] The single SLA link for this Job!
		/// 
		/// Use ServiceLevelAgreementInstance instead.
		/// </summary>
		public TServiceLevelAgreementLinker SLALinker
		{
			get
			{
				// The flag is set even when Get returns null, so a job with no linker is not
				// queried again until DeCache or the setter runs.
				if (!SLALinker_CACHED)
				{
					_SLALinker = TServiceLevelAgreementLinker.Get(this);
					SLALinker_CACHED = true;
				}

				return _SLALinker;
			}
			set
			{
				// The change is applied only when propertyChangeChecks returns true. Resetting
				// ServiceLevelAgreement_CACHED makes the next ServiceLevelAgreement read load from
				// the new linker's SLAID. MethodInfo.GetCurrentMethod().Name inside a setter
				// yields "set_SLALinker", and that name is what afterPropertyChanged receives.
				if (propertyChangeChecks(this, -1, value.SLAID, nameof(SLALinker)))
				{
					_SLALinker = value;
					SLALinker_CACHED = true;
					ServiceLevelAgreement_CACHED = false;
					_SLALinker.SomethingChanged = true;
					afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// [Deprecated] The single SLA link for this Job!
		/// 
		/// Use ServiceLevelAgreementInstance instead.
		/// </summary>
		public TServiceLevelAgreement ServiceLevelAgreement
		{
			get
			{
				// Just depends on SLALinker really.
				if (!ServiceLevelAgreement_CACHED && SLALinker != null)
				{
					_ServiceLevelAggreement = new TServiceLevelAgreement(SLALinker.SLAID, eReadOptions.Archived);
					ServiceLevelAgreement_CACHED = true;
				}

				return _ServiceLevelAggreement;
			}
		}

		[ObjectTree("SLA", "", ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TServiceLevelAgreementInstance ServiceLevelAgreementInstance
		{
			get
			{
				// Caches whatever TServiceLevelAgreementInstance.Get returns, including null, so
				// later reads of SLABreached and the end date cost no further lookups.
				if (!SLAInstance_CACHED)
				{
					_SLAInstance = TServiceLevelAgreementInstance.Get(this);
					SLAInstance_CACHED = true;
				}

				return _SLAInstance;
			}
			set
			{
                                // Setting the flag stops the getter from replacing the assigned
                                // instance with a fresh Get; unlike SLALinker, this setter runs no
                                // change checks and raises no afterPropertyChanged.
                                _SLAInstance = value; 
                                SLAInstance_CACHED = true;

			}
		}

		/// <summary>
		/// Same text as FriendlyDescription, for example "Jobsheet 42" for job number 42.
		/// </summary>
		public string SLADescriptor => $"{FriendlyDescription}";

		#region Clone

		/// <summary>
		/// Renumbers the live items to consecutive whole numbers: all times first, then materials,
		/// then misc, each group keeping its own relative order. Example: times at 2.5 and 1 and
		/// one material at 0.5 become time 1, time 2, material 3. Items flagged InMemoryDeleted are
		/// left out and keep their old ItemOrder.
		/// </summary>
		private void NormaliseItemOrder()
		{
			List<TJobItem> tlist = Times_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);

			tlist.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));

			List<TJobItem> mlist = Materials_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			mlist.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));

			List<TJobItem> xlist = Misc_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			xlist.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));

			// One counter runs across all three lists, which is what puts every material after
			// every time item regardless of their earlier values.
			decimal predictedItemOrder = 1;
			foreach (TJobItem prItem in tlist)
			{
				prItem.SetItemOrder(predictedItemOrder);
				predictedItemOrder += 1;
			}

			foreach (TJobItem pmItem in mlist)
			{
				pmItem.SetItemOrder(predictedItemOrder);
				predictedItemOrder += 1;
			}

			foreach (TJobItem pxItem in xlist)
			{
				pxItem.SetItemOrder(predictedItemOrder);
				predictedItemOrder += 1;
			}
		}

		/// <summary>
		/// Returns the midpoint between the item's ItemOrder and the largest ItemOrder below it
		/// among all job items, deleted ones included and ignoreItem skipped. Example: item at 3
		/// with others at 1 and 2 gives 2 + (3 - 2) / 2 = 2.5. Because lowest starts at 0, an item
		/// at 4 with nothing below it gives 2, and orders at or below zero never count as the lower
		/// bound.
		/// </summary>
		private decimal GetNextItemOrderAboveItem(TJobItem item, TJobItem ignoreItem, List<TJobItem> items)
		{
			decimal lowest = 0;

			foreach (TJobItem xi in _JobItems_IncludingDeleted)
			{
				if (xi.ItemOrder < item.ItemOrder)
				{
					if (ignoreItem == null || ignoreItem != xi)
					{
						if (xi.ItemOrder > lowest)
							lowest = xi.ItemOrder;
					}
				}
			}

			return (lowest + ((item.ItemOrder - lowest) / 2));
		}

		/// <summary>
		/// Takes the largest ItemOrder among all items, deleted ones included and ignoreItem
		/// skipped, rounds it up and adds one. Example: max 4.5 gives 5 + 1 = 6; with no items max
		/// stays 0 and the result is 1.
		/// </summary>
		private int GetNextItemOrder(TJobItem ignoreItem)
		{
			decimal max = 0;

			foreach (TJobItem xi in _JobItems_IncludingDeleted)
			{
				if (ignoreItem == null || xi != ignoreItem)
				{
					if (xi.ItemOrder > max)
					{
						max = xi.ItemOrder;
					}
				}
			}
			return Convert.ToInt32(Math.Ceiling(max)) + 1;
		}

		#region LoadData

		/// <summary>
		/// Copies each column into its backing field through AssignValue. Description and
		/// ActualWorkDone come from the *_HTML columns, and the Total and Cost columns go into the
		/// *_Stored fields.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				_LocationCompanyID = AssignValue(_LocationCompanyID, dr["LocationCompanyID"]);
				_LocationAddressID = AssignValue(_LocationAddressID, dr["LocationAddressID"]);
				_InvoiceCompanyID = AssignValue(_InvoiceCompanyID, dr["InvoiceCompanyID"]);
				_JobNumber = AssignValue(_JobNumber, dr["JobNumber"]);
				_Title = AssignValue(_Title, dr["Title"]);
				_Prefix = AssignValue(_Prefix, dr["Prefix"]);
				_OverrideEquipmentActionListLinks = AssignValue(_OverrideEquipmentActionListLinks, dr["OverrideEquipmentActionListLinks"]);
				_Description = AssignValue(_Description, dr["Description_HTML"]);
				_ActualWorkDone = AssignValue(_ActualWorkDone, dr["ActualWorkDone_HTML"]);
				_StartDate = AssignValue(_StartDate, dr["StartDate"]);
				_EndDate = AssignValue(_EndDate, dr["EndDate"]);
				_AllDay = AssignValue(_AllDay, dr["AllDay"]);
				_CallDate = AssignValue(_CallDate, dr["CallDate"]);
				_OrderRef = AssignValue(_OrderRef, dr["OrderRef"]);
				_JobRef = AssignValue(_JobRef, dr["JobRef"]);
				_Complete = AssignValue(_Complete, dr["Complete"]);
				// Keeps a separate copy of Complete exactly as it was read from the row,
				// independent of later changes to _Complete.
				WasCompleteAtLoad = _Complete;
				_CompleteDate = AssignValue(_CompleteDate, dr["CompleteDate"]);
				_CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
				_ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
				_ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
				_TotalStored = AssignValue(_TotalStored, dr["Total"]);
				_TotalCostStored = AssignValue(_TotalCostStored, dr["Cost"]);
				_Callout = AssignValue(_Callout, dr["Callout"]);
				_CalloutTaxCodeID = AssignValue(_CalloutTaxCodeID, dr["CalloutTaxCodeID"]);
				_CalloutTaxRate = AssignValue(_CalloutTaxRate, dr["CalloutTaxRate"]);
				_CalloutTaxAmount = AssignValue(_CalloutTaxAmount, dr["CalloutTaxAmount"]);
				_CalloutTaxAmountNotRounded = AssignValue(_CalloutTaxAmountNotRounded, dr["CalloutTaxAmountNotRounded"]);
				_Carriage = AssignValue(_Carriage, dr["Carriage"]);
				_CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
				_CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
				_CarriageTaxAmount = AssignValue(_CarriageTaxAmount, dr["CarriageTaxAmount"]);
				_CarriageTaxAmountNotRounded = AssignValue(_CarriageTaxAmountNotRounded, dr["CarriageTaxAmountNotRounded"]);
				_StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
				_FaultCodeClassificationID = AssignValue(_FaultCodeClassificationID, dr["FaultCodeClassificationID"]);
				_CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
				_TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
				_IsTriggered = AssignValue(_IsTriggered, dr["IsSLATriggered"]);
				_IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
				_TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);
				_RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
				_ResponsibleContactID = AssignValue(_ResponsibleContactID, dr["ResponsibleContactID"]);
				_CreatedByContactID = AssignValue(_CreatedByContactID, dr["CreatedByContactID"]);
				_ActionListsCompleteStored = AssignValue(_ActionListsCompleteStored, dr["ActionListsCompleteStored"]);
				_CompulsoryActionListsMustBeCompletedInOrderInRemote = AssignValue(_CompulsoryActionListsMustBeCompletedInOrderInRemote, dr["CompulsoryActionListsMustBeCompletedInOrderInRemote"]);
				_WorkToBeDone_Template = AssignValue(_WorkToBeDone_Template, dr["WorkToBeDone_Template_HTML"]);
				_WorkToBeDone_Template_Formatted = AssignValue(_WorkToBeDone_Template_Formatted, dr["WorkToBeDone_Template_Formatted"]);
				_Notes_Template = AssignValue(_Notes_Template, dr["Notes_Template_HTML"]);
				_Notes_Template_Formatted = AssignValue(_Notes_Template_Formatted, dr["Notes_Template_Formatted"]);
				_AutoAllocateStock = AssignValue(_AutoAllocateStock, dr["AutoAllocateStock"]);
				_NewLocationAddressID = AssignValue(_NewLocationAddressID, dr["NewLocationAddressID"]);
				_v3Address = AssignValue(_v3Address, dr["v3Address"]);
				_IsChargeable = AssignValue(_IsChargeable, dr["IsChargeable"]);
				_GroupedView = AssignValue(_GroupedView, dr["GroupedView"]);
				_Cost_INVALIDATED = AssignValue(_Cost_INVALIDATED, dr["Cost_INVALIDATED"]);
				_AutoDespatch = AssignValue(_AutoDespatch, dr["AutoDespatch"]);
				_AddressContactID = AssignValue(_AddressContactID, dr["AddressContactID"]);
				_VehicleID = AssignValue(_VehicleID, dr["VehicleID"]);
				_CreatedFromDocumentID = AssignValue(_CreatedFromDocumentID, dr["CreatedFromDocumentID"]);
                _TemplatePrintTemplateID = AssignValue(_TemplatePrintTemplateID, dr["TemplatePrintTemplateID"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}

		#endregion

		public static bool AllowCompleteChange(TJob job)
		{
			// On the remote flavour, the user who added the job may always complete it, and anyone
			// else needs GarroraRemote2JobsCanCompleteAnyJob. Staff membership is not checked on
			// this path, and job is used without a null check.
			if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Garrora_Remote)
			{
				if (job.AddedUserID == TContext.Current.UserInfo.UserID)
					return true;

				return TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.GarroraRemote2JobsCanCompleteAnyJob);
			}
			else
			{
				// On other flavours CanCompleteAnyJob allows the change outright, while
				// CanCompleteOwnJob allows it only when the user's ContactID matches one of the
				// job's Staff. A null job counts as not staffed, so then only CanCompleteAnyJob
				// can allow it.
				bool allow = false;
				bool iamStaff = false;
				if (job != null)
				{
					iamStaff = job.Staff.Find(o => o.ID == TContext.Current.UserInfo.User.ContactID) != null;
				}

				bool privCanCompleteOwnJob = TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanCompleteOwnJob);

				if (TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.CanCompleteAnyJob))
				{
					allow = true;
				}

				if (privCanCompleteOwnJob && iamStaff)
				{
					allow = true;
				}

				return allow;
			}
		}

		#endregion

        #region IObjectLinkDescription Members

        /// <summary>
        /// The link description members read straight from the job: the item is the job itself, the
        /// date is DateAdded and the number is JobNumber.
        /// </summary>
        public TBase ObjectLinkItem
        {
            get { return this; }
        }

        public string Reference
        {
            // Produces text such as "Job 42" from the plain JobNumber.
            get { return "Job " + JobNumber.ToString(); }
        }

        public DateTime LinkDate
        {
            get { return DateAdded; }
        }

        public string ObjectType
        {
            get { return _objectFriendlyName; }
        }

        public string ObjectTotal
        {
            // TotalNettCalculated is turned into a string with default formatting, not a currency
            // format.
            get { return TotalNettCalculated.ToString(); }
        }

        public int Number
        {
            get { return JobNumber; }
        }

        public string LinkTitle
        {
            get { return Title; }
        }

        #endregion

        #region IHasRateLinks Members

        /// <summary>
        /// Gets a combined list of ratelinks for this job, where the job ratelinks take priority over the passed contact ones
        /// </summary>
        /// <returns></returns>
        public List<TRateLink> GetEffectiveRates(int ContactID)
        {
            // Passes the contact and this job's RateLinks to RateLinkUtils, which builds the
            // combined list.
            return RateLinkUtils.GetEffectiveRates(ContactID, RateLinks);
        }


        #endregion

        #region IIsGenericSearchable Members

        /// <summary>
        /// Runs the given SQL through GetListSQL and upcasts each job into a new list; a query that
        /// matches nothing returns an empty list.
        /// </summary>
        public List<IIsGenericSearchable> GetGenericSearchList(string sql)
        {
            List<TJob> templates = GetListSQL(sql);

            List<IIsGenericSearchable> converted = new List<IIsGenericSearchable>();
            foreach (TJob o in templates)
            {
                converted.Add(o);
            }
            return converted;
        }

        public string SearchTitle
        {
            get { return Title; }
        }

        /// <summary>
        /// Search results date a job by its StartDate, which may be null.
        /// </summary>
        public Nullable<DateTime> SearchDateCreated
        {
            get { return StartDate; }
        }

        public string SearchRef
        {
            get { return FullJobNumber; }
        }

        #endregion

        #region IHasDefaultDate Members

        /// <summary>
        /// Clamps today into the job's date range. Example: a job on the 10th to the 12th gives the
        /// 10th when now is the 5th, the 12th when now is the 15th and the 11th when now is the
        /// 11th. A comparison against a null date is false, so missing dates fall through to
        /// now.Date.
        /// </summary>
        public DateTime GetDefaultDate(DateTime now)
        {
            if (StartDate_Date > now.Date)
            {
                return StartDate_Date.Value;
            }
            if (EndDate_Date < now.Date)
            {
                return EndDate_Date ?? now.Date;
            }
            return now.Date;
        }

        #endregion

        #region Service Incidents

        /// <summary>
        /// Clears the cached flag meaning that the service incidents
        /// will be re-read on the next use.
        /// </summary>
        public void ClearServiceIncidentsCachedFlag()
        {
            ServiceIncidents_CACHED = false;
        }

        /// <summary>
        /// Gets a list of all service incidents this job was created from.
        /// </summary>
        public List<TServiceIncident> ServiceIncidents
        {
            get
            {
                // Rebuilt from scratch on each reload, so incidents whose links were removed drop
                // out once the flag is cleared.
                if (!ServiceIncidents_CACHED)
                {
                    _ServiceIncidents = new List<TServiceIncident>();

                    // The incident may sit on either side of a CreateJobFromServiceIncident link;
                    // Table1 is checked first, and non-positive IDs are skipped.
                    foreach (TLinker link in TLinker.GetList(this, TLinker.eLinkReason.CreateJobFromServiceIncident))
                    {
                        try
                        {
                            if (link.Table1 == TServiceIncident.DatabaseTableName)
                            {
                                if (link.ID1 > 0)
                                {
                                    // Loaded with eReadOptions.Archived so archived records can be
                                    // read, then excluded if ArchivedOrDeleted, so the list only
                                    // holds live incidents.
                                    TServiceIncident serviceIncident = new TServiceIncident(link.ID1, eReadOptions.Archived);
                                    if (!serviceIncident.ArchivedOrDeleted)
                                    {
                                        _ServiceIncidents.Add(serviceIncident);
                                    }
                                }
                            }
                            else if (link.Table2 == TServiceIncident.DatabaseTableName)
                            {
                                if (link.ID2 > 0)
                                {
                                    TServiceIncident serviceIncident = new TServiceIncident(link.ID2, eReadOptions.Archived);
                                    if (!serviceIncident.ArchivedOrDeleted)
                                    {
                                        _ServiceIncidents.Add(serviceIncident);
                                    }
                                }
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                            //Just stop it crashing when it tries to load an archived Service Incident
                        } //catch
                    } //foreach TLinker

                    // Only a RecordNotFoundException is absorbed per link; any other exception
                    // leaves the flag false, so the next read tries the whole list again.
                    ServiceIncidents_CACHED = true;
                }

                return _ServiceIncidents;
            }
        }
        #endregion

        #region Dispose

        public override void Dispose()
        {
            // A second call returns at once when Disposed is already set.
            if(Disposed) return;

            // Each collection is tested through its backing field, so only collections already
            // held are walked.
            if (_RateLinks != null)
            {
                foreach (TRateLink xti in RateLinks) xti.Dispose();
            }

            if (_LocationAddress != null)
            {
                LocationAddress.Dispose();
            }

            if (_ClassificationContainer != null)
            {
                foreach (TClassificationLink bti in ClassificationContainer.ClassificationsIncludingDefaults) bti.Dispose();
            }

            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument xti in _DocumentsIncludingDeleted) xti.Dispose();
            }

            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument xti in _DocumentsNoDataIncludingDeleted) xti.Dispose();
            }

            if (_Equipment != null)
            {
                foreach (TEquipment xti in Equipment) xti.Dispose();
            }

            if (_EquipmentLinksIncludingdeleted != null)
            {
                foreach (TEquipmentLink xti in EquipmentLinks) xti.Dispose();
            }

            if (_FGasItemsIncludingDeleted != null)
            {
                foreach (TFGas xti in FGasItemsIncludingDeleted) xti.Dispose();
            }

            if (_Invoices != null)
            {
                foreach (TInvoice xti in Invoices) xti.Dispose();
            }

            if (_JobAccessAppointment != null)
            {
                foreach (TJobAccess xti in JobAccessAppointment) xti.Dispose();
            }

            if (_JobAccessCarded != null)
            {
                foreach (TJobAccess xti in JobAccessCarded) xti.Dispose();
            }

            if (_Projects != null)
            {
                foreach (TProject xti in Projects) xti.Dispose();
            }

            if (_PurchaseOrders != null)
            {
                foreach (TPurchaseOrder xti in PurchaseOrders) xti.Dispose();
            }

            if (_JobItems_IncludingDeleted != null)
            {
                foreach (TJobItem xti in JobItems_IncludingDeleted) xti.Dispose();
            }

            if (_EngineerPlanningsEntriesIncludingDeleted != null)
            {
                foreach (TEngineerPlanning xti in EngineerPlanningsEntriesIncludingDeleted) xti.Dispose();
            }

            if (_ActionLists != null)
            {
                foreach (TActionList xti in ActionLists) xti.Dispose();
            }

            if (_ItemsGroups_IncludingNONE != null)
            {
                foreach (TItemGroup xti in _ItemsGroups_IncludingNONE) xti.Dispose();
            }

            if (_ItemGroups_IncludingDeleted != null)
            {
                foreach (TItemGroup xti in _ItemGroups_IncludingDeleted) xti.Dispose();
            }

            if (_Jobs != null)
            {
                foreach (TJob xti in _Jobs) xti.Dispose();
            }

            if (_productAllocations != null)
            {
                // Product allocations are only emptied, not disposed item by item.
                _productAllocations.Clear();
            }

            #region custom objects

            // Single related objects are disposed and nulled one by one, which also means a later
            // reference cannot reach a disposed instance through these fields.
            if (_CalloutTaxCode != null) { _CalloutTaxCode.Dispose(); _CalloutTaxCode = null; }
            if (_CarriageTaxCode != null) { _CarriageTaxCode.Dispose(); _CarriageTaxCode = null; }
            if (_CategoryClassification != null) { _CategoryClassification.Dispose(); _CategoryClassification = null; }
            if (_InvoiceCompany != null) { _InvoiceCompany.Dispose(); _InvoiceCompany = null; }
            if (_NoneGroup != null) { _NoneGroup.Dispose(); _NoneGroup = null;}

			#endregion
		
			// The remaining references are dropped, including several that were not disposed
			// above, such as quotes, sales orders and the company objects.
			_ClassificationContainer = null;
            _JobItems_IncludingDeleted = null;
            _EquipmentLinksIncludingdeleted = null;
            _Equipment = null;
            _DocumentsIncludingDeleted = null;
            _FGasItemsIncludingDeleted = null;
            _JobAccessIncludingDeleted = null;
            _JobAccessCarded = null;
            _JobAccessAppointment = null;
            _ItemsGroups_IncludingNONE = null;
            _ItemGroups_IncludingDeleted = null;
            _Jobs = null;
            _NoneGroup = null;
            _linkedContractVisit = null;
            _PurchaseOrders = null;
            _EngineerPlanningsEntriesIncludingDeleted = null;
            _ActionLists = null;
            _ApplicableSLAs = null;
            _ServiceIncidents = null;
            _Quotes = null;
            _Invoices = null;
            _SalesOrders = null;
            _PurchaseOrders = null;
            _RateLinks = null;
            _Projects = null;
            _Company = null;
            _LocationAddress = null;
            _InvoiceCompany = null;
            _PreLoadedDataValues = null;
            _LocationCompany = null;
            _ContractVisitLinks = null;

			if (_v3AddressObject != null) { _v3AddressObject.Dispose(); _v3AddressObject = null; }

			// Text fields are cleared along with the object references before the base class
			// finishes disposal.
			_CreatedByUser = null;
			_TemplateGUID = null;
			_v3Address = null;
			_Title = null;
			_Prefix = null;
			_Description = null;
			_ActualWorkDone = null;
			_OrderRef = null;
			_JobRef = null;


			// Runs last, after this class has released everything it holds.
			base.Dispose();
        }

        #endregion

        #region GetListForSignatures

        /// <summary>
        /// Builds SQL over the signature instance table joined to Job on ForeignID and returns the
        /// jobs signed by the given contact, excluding templates. A date filter is added only when
        /// both Start and End are given.
        /// </summary>
        public static List<ISignatureUseItem> GetListForSignatures(int ContactID, [Optional] Nullable<DateTime> Start, [Optional] Nullable<DateTime> End)
        {
            List<ISignatureUseItem> JobList = new List<ISignatureUseItem>();

            bool filterByDate = false;

            string Start_s = "";
            string End_s = "";
            string sql = "select Job.* from ({0} ";
            sql += "left join Job on Job.ID = {0}.ForeignID) ";
            if (Start.HasValue && End.HasValue)
            {
                Start_s = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(Start.Value);
                End_s = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(End.Value);
                sql += " WHERE (";
                // A job matches if it starts in the range, ends in the range or spans it. Example:
                // for the 1st to the 31st, a job from the 25th to the 5th of the next month
                // matches through its start date.
                sql += "(([StartDate] >= " + Start_s + ") AND ([StartDate] <= " + End_s + ")) ";
                sql += " OR ";
                sql += "(([EndDate] >= " + Start_s + ") AND ([EndDate] <= " + End_s + ")) ";
                sql += " OR ";
                sql += "(([StartDate] < " + Start_s + ") AND ([EndDate] > " + End_s + "))) ";
                filterByDate = true;
            }
            if (!filterByDate)
            {
                // Keeps a WHERE clause in place so the later lines can all begin with And.
                sql += " where 1=1 ";
            }
            sql += " And (Job.IsTemplate = {false} or Job.IsTemplate is Null) ";
            sql += "and {0}.ForeignTable='{1}' and {0}.OwnerID={2} ";
            // Each {!dad} token is expanded per table by Sql.Format here, before the outer format
            // fills {0} with the signature table, {1} with the job table and {2} with the contact
            // ID.
            sql += Sql.Format(" {!dad} ", true, DatabaseTableName);
            sql += Sql.Format(" {!dad} ", true, TSignatureInstance.DatabaseTableName);

            foreach (TJob job in GetListSQL(Sql.Format(sql, TSignatureInstance.DatabaseTableName, DatabaseTableName, ContactID)))
            {
                JobList.Add(job);
            }
            return JobList;
        }

        #region ISignatureUseItem Members

        /// <summary>
        /// Explicit interface members, so these values are reached only through an
        /// ISignatureUseItem reference.
        /// </summary>
        string ISignatureUseItem.DatabaseTableName
        {
            get { return _databaseTableName; }
        }

        string ISignatureUseItem.ItemType
        {
            get { return SiteHistoryItemType; }
        }

        #endregion

        #endregion

        #region IHasEquipment Members

        /// <summary>
        /// Clears the flag that was being used for cacheing the _Equipment collection
        /// </summary>
        public void ClearEquipmentCahcedFlag()
        {
            // The held collection is kept; only the flag is reset, so the next Equipment read
            // loads again.
            Equipment_CACHED = false;
        }

        #endregion

        #region CreateCall

        public List<TCall> Calls
        {
            get
            {
                // Calls are found by this job's table name and ID, and the result is cached until
                // ClearCallCachedFlag or CreateCall resets the flag.
                if (!Calls_CACHED)
                {
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }

        /// <summary>
        /// Clears the cached flag meaning that the calls
        /// will be re-read on the next use.
        /// </summary>
        public void ClearCallCachedFlag()
        {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this job and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // The cache is cleared first so the next Calls read picks up the new call.
            // ForeignTable and ForeignID are set to the same table name and ID that the Calls
            // getter queries by, and the time is the local DateTime.Now.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }

        #endregion

        #region Job IGenericJobSheet

        public string FriendlyDescription
        {
            get { return "Jobsheet " + JobNumber.ToString(); }
        }

        #endregion

        #region RefrigerantSystems

        public List<TRefrigerentSystem> RefrigerantSystems
        {
            get
            {
                // Loaded once per instance; nothing shown here clears this flag.
                if (!RefrigerantSystems_CACHED)
                {
                    _RefrigerantSystems = TRefrigerentSystem.GetList(this);

                    RefrigerantSystems_CACHED = true;
                }

                return _RefrigerantSystems;
            }
        }

        #endregion

        #region IRemoteCustomerIsolation

        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Only the job's own company passes isolation.
            return (companyID == CompanyID);
        }

        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // Returns false when no groupings are given or the job has no location address;
            // reading LocationAddress may load it first.
            if (siteGroupings == null || LocationAddress == null) { return false; }
            return siteGroupings.Contains(LocationAddress.Grouping);
        }

        #endregion

        #region Table creation

        /// <summary>
        /// Both names come from TConst.ObjectMetadata when the type is initialised, so every query
        /// that formats this table name follows that metadata.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TJob)].DatabaseTable;

		public static string FriendlyName = TConst.ObjectMetadata[typeof(TJob)].FriendlyName;

		/// <summary>
		///     Create an index on the supplied connection.
		/// </summary>
		/// <param name="connectionSpec">The connection spec to find the TContext object under.</param>
		internal static void CreateExtraIndex1(string connectionSpec)
        {
            // Index keys cover the archive, delete, draft, template and queue flags, with
            // StartDate and EndDate included so date-range queries over live jobs can be answered
            // from the index.
            string[] aIndexColumns = new[] { "Archived", "Deleted", "__Draft", "IsTemplate", "Queued" };
            string[] aIncludedColumns = new[] { "StartDate", "EndDate" };
            string indexSQL = TSQLBuild.BuildIndexSQL(DatabaseTableName, "StartDateEndDateIndex", aIndexColumns, true, aIncludedColumns);
            // Runs on the context found by connection spec name rather than TContext.Current.
            Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), indexSQL, false);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Carries one tax code each for materials, time and misc items through invoice creation.
        /// </summary>
        public class TJobInvoiceCreationTaxWrapper
        {
            public TTaxCode MatCode { get; set; }
            public TTaxCode TimeCode { get; set; }
            public TTaxCode MiscCode { get; set; }

            public TJobInvoiceCreationTaxWrapper(TTaxCode matCode, TTaxCode timeCode, TTaxCode miscCode)
            {
                MatCode = matCode;
                TimeCode = timeCode;
                MiscCode = miscCode;
            }
        }

        /// <summary>
        /// Event handler signature that passes the job itself as the sender.
        /// </summary>
        public delegate void HTMLSetFailedHandler(TJob sender, EventArgs e);

        /// <summary>
        /// Numbers are explicit, so each grouping keeps the same integer value wherever it is
        /// stored or passed.
        /// </summary>
        public enum eCreateInvoiceGrouping
        {
            unknown = 0,
            seperately = 1,
            singleItem = 2,
            TimeMaterialsMisc = 3,
            materialsOnly = 4,
            noItems = 5,
            BATCH_SingleItem = 6,
        }

        /// <summary>
        /// Values are single bits meant to be combined: All is 15, which is 1 | 2 | 4 | 8, so every
        /// kind of additional data is copied.
        /// </summary>
        public enum eJobCopyAdditionalData
        {
            None = 0,
            Documents = 1,
            EquipmentLinks = 2,
            EngineerPlanningEntries = 4,
            SLAs = 8,
            All = 15,
        }

        /// <summary>
        /// Selects whether a job copy carries its items (0) or leaves them out (1).
        /// </summary>
        public enum eJobCopyMode
        {
            WithItems = 0,
            WithouItems = 1,
        }

        #endregion
    } //class
} //namespace
