/*
 * Manages a job's completion state, its status, category and fault-code classifications, carriage
 * and callout charges with their tax, exchange-rate-based native-currency figures, the rate links
 * used for pricing, and stored versus calculated cost and profit totals. Most setters follow one
 * pattern: propertyChangeChecks decides whether the value changed, the backing field is written,
 * and afterPropertyChanged is raised last. Classification objects are loaded lazily and held
 * behind _CACHED flags, which the matching ID setters clear so the next read reloads from the new
 * ID. Setting the status to the "complete" classification can mark the job complete, and
 * Uncomplete undoes this.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.ReportStuff;
using Garrora.SLA;
using Garrora.Utilities;
using Core.Exceptions;

namespace Garrora.Data {
	public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries, IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices, IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance, IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject {
		#region Completion Stuff
		/// <summary>
		/// Reverses completion: clears the completion date, resets the status only when it is the
		/// "complete" classification, then clears the Complete flag. It does nothing if the job is
		/// not complete.
		/// </summary>
		public void Uncomplete() {
			if (Complete) {
				CompleteDate = null;
				// Matches on the lower-cased description, so a classification described as
				// "Complete" or "COMPLETE" also counts.
				TClassification statusComplete = TClassification.GetChildList("Job Status").Find(o => o.Description.ToLower() == "complete");
				if (statusComplete != null && StatusClassificationID == statusComplete.ID) {
					// Only clear the status if it really is complete
					StatusClassificationID = 0;
					StatusClassification = null;
				}

				// Set last, after the date and status are cleared, so handlers reacting to
				// Complete already see the reset values.
				Complete = false;
			}
		}

		/// <summary>
		/// Exposes Complete through a nullable bool type.
		/// </summary>
		public bool? Complete_Null {
			get { return Complete; }
		}

		#region Complete Date
		[PCNProperty(typeof(DateTime), "Complete Date", "CompleteDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[ObjectTree("Complete Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[GarroraReportOptions(true, true, "Complete Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[DataMember]
		public DateTime? CompleteDate {
			get { return _CompleteDate; }
			set {
				// When propertyChangeChecks reports no change, neither the field nor any
				// notification is touched.
				if (propertyChangeChecks(this, _CompleteDate, value, nameof(CompleteDate))) {
					_CompleteDate = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#endregion Completion Stuff

		#region Exchange Rate Stuff
		#region ExchangeRateDate stuff
		[ObjectTree("Exchange Rate Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[GarroraReportOptions(true, false, "Exchange Rate Date")]
		[DataMember]
		public DateTime ExchangeRateDate {
			get { return _ExchangeRateDate; }
			set {
				// Set directly by callers, and also by the ExchangeRate setter, which stamps
				// today's date whenever the rate changes.
				if (propertyChangeChecks(this, _ExchangeRateDate, value, nameof(ExchangeRateDate))) {
					_ExchangeRateDate = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion

		/// <summary>
		/// Works out carriage tax in two stages: an unrounded figure kept to 6 decimals, then the
		/// stored amount at 2 decimals. For example, Carriage 12.345 at CarriageTaxRate 17.5 gives
		/// 216.0375 / 100 = 2.160375, which is kept as the unrounded value, and CarriageTaxAmount
		/// becomes 2.16.
		/// </summary>
		private void RecalcCarriageTax() {
			_CarriageTaxAmountNotRounded = Rounding.Round(Carriage * CarriageTaxRate / 100, 6);
			CarriageTaxAmount = Rounding.Round(_CarriageTaxAmountNotRounded, 2);
		}

		/// <summary>
		/// Same two-stage rounding as carriage tax, applied to the callout charge and its own rate.
		/// Callout 80 at 20 gives 16.000000 unrounded and 16.00 stored.
		/// </summary>
		private void RecalcCalloutTax() {
			_CalloutTaxAmountNotRounded = Rounding.Round(Callout * CalloutTaxRate / 100, 6);
			CalloutTaxAmount = Rounding.Round(_CalloutTaxAmountNotRounded, 2);
		}
		#region Carriage stuff
		[GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eSummaryType.Sum)]
		[DataMember]
		public decimal Carriage {
			get { return _Carriage; }
			set {
				if (propertyChangeChecks(this, _Carriage, value, nameof(Carriage))) {
					_Carriage = value;
					// Tax is recalculated before afterPropertyChanged, so listeners for the
					// Carriage change already see the matching CarriageTaxAmount.
					RecalcCarriageTax();
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree(@"Carriage (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", nameof(CarriageNativeCurrency))]
		[GarroraReportOptions(true, true, @"Carriage (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal CarriageNativeCurrency {
			// Converts from the job's own currency and exchange rate into the default currency,
			// reading the backing field directly. The conversion is redone on every read, and it
			// uses the default currency's current rate rather than a stored one.
			get { return Utils.ConvertBetweenExchangeRates(_Carriage, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		#endregion

		#region Callout stuff
		[ObjectTree("Callout", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[GarroraReportOptions(true, true, "Callout", GarroraReportOptions.eSummaryType.Sum)]
		[DataMember]
		public decimal Callout {
			get { return _Callout; }
			set {
				if (propertyChangeChecks(this, _Callout, value, nameof(Callout))) {
					_Callout = value;
					// Recalculated before the change notification so the callout tax is consistent
					// when listeners run.
					RecalcCalloutTax();
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#endregion Exchange Rate Stuff

		#region Classifications stuff
		#region FaultCode
		[PCNProperty(typeof(int), @"Fault Code", @"FaultCodeClassificationID", DropDownSpec = "JOBSHEET_FAULTCODE_DROPDOWN")]
		[PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
		[DataMember]
		public int FaultCodeClassificationID {
			// Negative stored IDs are reported as 0, so -1 reads as 0, meaning no fault code.
			get { return Math.Max(_FaultCodeClassificationID, 0); }
			set {
				if (propertyChangeChecks(this, _FaultCodeClassificationID, value, nameof(FaultCodeClassificationID))) {
					_FaultCodeClassificationID = value;
					// Clearing the flag makes the next FaultCodeClassification read reload the
					// object for the new ID.
					FaultCodeClassification_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Category
		[PCNProperty(typeof(int), @"Category", @"CategoryClassificationID", DropDownSpec = "JOBSHEET_CATEGORY_DROPDOWN")]
		[PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
		[UserVisible("Job Category", typeof(TClassification))]
		[DataMember]
		public int CategoryClassificationID {
			// Clamps negative stored IDs to 0 in the same way as the fault code.
			get { return Math.Max(_CategoryClassificationID, 0); }
			set {
				if (propertyChangeChecks(this, _CategoryClassificationID, value, MethodInfo.GetCurrentMethod().Name)) {
					_CategoryClassificationID = value;
					// Forces CategoryClassification to reload for the new ID on its next read.
					CategoryClassification_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		#endregion
		#region Status
		[PCNProperty(typeof(int), @"Status", @"StatusClassificationID", DropDownSpec = "JOBSHEET_STATUS_DROPDOWN")]
		[PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
		[UserVisible("Job Status", typeof(TClassification))]
		[DataMember]
		public int StatusClassificationID {
			// Any negative stored ID reads as 0, and values of 0 or more pass through unchanged.
			get {
				if (_StatusClassificationID >= 0) {
					return _StatusClassificationID;
				}

				return 0;
			}
			set {
				if (propertyChangeChecks(this, _StatusClassificationID, value, MethodInfo.GetCurrentMethod().Name)) {
					_StatusClassificationID = value;
					// The "Job Status" child list is searched on every effective change, using the
					// same case-insensitive "complete" match as Uncomplete.
					TClassification statusComplete = TClassification.GetChildList("Job Status").Find(o => o.Description.ToLower() == "complete");
					// Completion is only triggered when DoCompleteProcessing is true and the new
					// ID is the complete status. Moving to any other status leaves Complete as it
					// was, so reverting needs an explicit Uncomplete call.
					if (DoCompleteProcessing && statusComplete != null && statusComplete.ID == value) {
						Complete = true;
					}

					// Invalidated after the completion step, so StatusClassification reloads from
					// the new ID on its next read.
					StatusClassification_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region boilerplate stuff
		public eClassificationTableName ClassificationTable {
			get { return eClassificationTableName.JobSheet; }
		}

		public List<eClassificationTableName> ExtraClassificationTables {
			// A new empty list is returned on each read, so items added to it by a caller are
			// lost.
			get { return new List<eClassificationTableName>(); }
		}

		/// <summary>
		/// Built once from the job's _ID and reused until ClassificationContainer_CACHED is cleared
		/// elsewhere. The setter ignores assigned values, so the container can only be replaced by
		/// rebuilding it.
		/// </summary>
		public TClassificationContainer ClassificationContainer {
			get {
				Utils.DebugGetter(ClassificationContainer_CACHED, _ID, @"TJob.ClassificationContainer");
				if (ClassificationContainer_CACHED) {
					return _ClassificationContainer;
				}

				_ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.JobSheet, _ID);
				ClassificationContainer_CACHED = true;
				return _ClassificationContainer;
			}
			set { }
		}

		public List<TClassificationLink> ClassificationLinks {
			// Reads through ClassificationContainer, so the first access builds the container. The
			// setter discards values.
			get { return ClassificationContainer.Classifications; }
			set { }
		}

		public List<TClassificationLink> ClassificationLinksIncDefaults {
			// Same list source as ClassificationLinks, but including default classifications.
			// Assignments are ignored.
			get { return ClassificationContainer.ClassificationsIncludingDefaults; }
			set { }
		}
		#endregion
		#endregion

		#region Project User Value Stuff

		/// <summary>
		/// Reads a number stored on a classification link rather than on a field of the job. The
		/// link is found by the exact, case-sensitive description "RR_JobOrder", and links without
		/// a classification are treated as having an empty description.
		/// </summary>
		public int? RR_JobOrder {
			get {
				if (ClassificationLinks.Exists(o => (o.Classification?.Description ?? "") == "RR_JobOrder"))
				{
					TClassificationLink rrLink = ClassificationLinks.Find(o => (o.Classification?.Description ?? "") == "RR_JobOrder");

					if (rrLink.UserValueNumber != null)
					{
						// Convert.ToInt32 on a decimal rounds to the nearest integer and sends
						// halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
						return Convert.ToInt32(rrLink.UserValueNumber);
					}
					else
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}
			set {
				// When no "RR_JobOrder" link exists the assignment is dropped silently. No link is
				// created.
				if (ClassificationLinks.Exists(o => (o.Classification?.Description ?? "") == "RR_JobOrder"))
				{
					TClassificationLink rrLink = ClassificationLinks.Find(o => (o.Classification?.Description ?? "") == "RR_JobOrder");

					if (propertyChangeChecks(this, rrLink.UserValueNumber, value, "RR_JobOrder"))
					{
						// The int is widened to decimal and stored on the link, so the value is
						// saved with the link and not with the job row.
						rrLink.UserValueNumber = value != null ? (decimal?)value : null;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Builds a new list with one rate per rate link, in link order. Each entry is the custom
		/// charge-out rate when the link is marked custom, and the standard charge-out rate
		/// otherwise. Reading it triggers the RateLinks logic, including its loading and gap
		/// filling.
		/// </summary>
		public List<TRate> Rates {
			get {
				List<TRate> result = new List<TRate>();
				foreach (TRateLink rateLink in RateLinks) {
					if (rateLink.IsCustomRate) {
						result.Add(rateLink.CustomChargeOutRate);
					} else {
						result.Add(rateLink.ChargeOutRate);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Clearing the flag makes the next RateLinks read reload the links. This applies to the
		/// contract-visit path and the plain job path.
		/// </summary>
		public void ClearRateLinksCacheFlag() {
			RateLinks_CACHED = false;
		}

		/// <summary>
		/// Set as a side effect of reading RateLinks. It records whether the current _RateLinks
		/// came from a contract, and only a RateLinks read updates it.
		/// </summary>
		public bool UsingContractRates { get; set; }

		/// <summary>
		/// Picks the rate link source in priority order: the contract of a linked contract visit,
		/// then the contract attached to the location address (when the UseContractRates setting is
		/// on), and otherwise the job's own links. Job-owned lists are then topped up so that every
		/// work, travel, mileage and callout rate classification has a link.
		/// </summary>
		public List<TRateLink> RateLinks {
			get {
				if (IsLinkedToContractVisit) {
					// The contract-visit path reloads only when the cache flag is clear. Cached
					// reads keep both the list and the UsingContractRates value from the earlier
					// load.
					if (!RateLinks_CACHED) {
						UsingContractRates = false;
						TContractVisit visit = LinkedContractVisit;
						TContract contract = null;

						if (visit != null) {
							try {
								contract = new TContract(visit.ContractID);
								if (contract != null && contract.ID > 0) {
									_RateLinks = TRateLink.GetListByForeignID(TContract.DatabaseTableName, contract.ID, contract);
									UsingContractRates = true;
								}
							} catch (RecordNotFoundException) {
								UsingContractRates = false;
							}
						}

						if (!UsingContractRates) {
							_RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, ID, this);
						}
					}
				} else if (LocationAddress != null && TContractAddressLink.DoesAddressHaveContract(LocationAddress.Grouping) && Settings.JobSheets.Behaviour.UseContractRates) {
					UsingContractRates = false;
					try {
						int contractid = TContractAddressLink.GetContractIDForAddress(LocationAddress.Grouping);
						_RateLinks = TRateLink.GetListByForeignID(TContract.DatabaseTableName, contractid, new TContract(contractid));
						UsingContractRates = true;
					} catch (RecordNotFoundException) {
						UsingContractRates = false;
					}

					if (!UsingContractRates) {
						_RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, ID, this);
					}
				} else if (!RateLinks_CACHED) {
					UsingContractRates = false;
					_RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, ID, this);
				}

				// The four parent classification lists are looked up and merged on every read,
				// even when the rate links come from the cache.
				List<TClassification> desiredClassificationsList = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
				desiredClassificationsList.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
				desiredClassificationsList.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
				desiredClassificationsList.AddRange(TClassification.GetChildList("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));

				// Contract rate lists are returned as loaded. Only job-owned lists get the missing
				// classifications added.
				if (!UsingContractRates) {
					// If we're not using contract rates, then ensure that every desired classification has a rate link.
					// Add them if not.
					List<TClassification> currentClassifications = new List<TClassification>();
					foreach (TRateLink rateLink in _RateLinks) {
						if (rateLink.Classification != null) {
							currentClassifications.Add(rateLink.Classification);
						}
					}

					// A new, unsaved link is added only for classifications whose ID is not
					// already on a loaded link, so a classification with an existing link keeps
					// it. Links without a classification are ignored in the comparison.
					foreach (TClassification c in desiredClassificationsList) {
						if (currentClassifications.Find(o => o.ID == c.ID) == null) {
							TRateLink rl = new TRateLink();
							rl.Classification = c;
							rl.ParentObject = this;
							_RateLinks.Add(rl);
						}
					}
				}

				// Set on every path, including the address-contract path that ignores the flag
				// when reading.
				RateLinks_CACHED = true;
				return _RateLinks;
			}
		}

		#region HTML Set Failed events
		public event HTMLSetFailedHandler OnDescriptionSetFailed {
			// Only the first subscriber is attached. Later subscriptions are ignored while a
			// handler is registered, and a new one can only be attached after that handler is
			// removed.
			add {
				if (_OnDescriptionSetFailed == null) {
					_OnDescriptionSetFailed += value;
				}
			}
			remove { _OnDescriptionSetFailed -= value; }
		}

		public event HTMLSetFailedHandler OnActualWorkDoneSetFailed {
			// Same single-subscriber rule as OnDescriptionSetFailed.
			add {
				if (_OnActualWorkDoneSetFailed == null) {
					_OnActualWorkDoneSetFailed += value;
				}
			}
			remove { _OnActualWorkDoneSetFailed -= value; }
		}

		public event HTMLSetFailedHandler OnNotesSetFailed {
			// Same single-subscriber rule as the other HTML set-failed events.
			add {
				if (_OnNotesSetFailed == null) {
					_OnNotesSetFailed += value;
				}
			}
			remove { _OnNotesSetFailed -= value; }
		}
		#endregion

		public ReportMonthYear StartDate_MonthAndYear {
			get {
				// Passes null into ReportMonthYear when the job has no start date, so reports can
				// group undated jobs.
				return new ReportMonthYear(StartDate != null
																									? StartDate.Value
																									: (DateTime?)null);
			}
		}

		#region Job Status stuff
		[ObjectTree("Status", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[GarroraReportOptions(true, false, "Status")]
		public string StatusDescription {
			get {
				// An empty string stands for both "no status set" and "status record not found".
				if (StatusClassification != null) {
					return StatusClassification.Description;
				}

				return "";
			}
		}

		public TClassification StatusClassification {
			get {
				// Loads the classification once per ID. Archived records are included, so jobs
				// still show a status that has since been archived.
				if (!StatusClassification_CACHED) {
					_StatusClassification = null;

					try {
						_StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
					} catch (RecordNotFoundException) { }

					StatusClassification_CACHED = true;
				}

				return _StatusClassification;
			}
			// Replaces the cached object without changing StatusClassificationID, so the two can
			// differ until the ID is next set.
			set {
				_StatusClassification = value;
				StatusClassification_CACHED = true;
			}
		}
		#endregion Job Status stuff

		#region Job Category stuff
		[GarroraReportOptions(true, false, "Category")]
		[ObjectTree("Category", "", ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string CategoryString {
			get {
				if (CategoryClassification != null) {
					return CategoryClassification.Description;
				}

				return "";
			}
		}

		public TClassification CategoryClassification {
			get {
				if (!CategoryClassification_CACHED) {
					_CategoryClassification = null;

					try {
						// Uses the raw field rather than the clamped property, and includes
						// archived classifications. A missing record is cached as null.
						_CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
					} catch (RecordNotFoundException) { }

					CategoryClassification_CACHED = true;
				}

				return _CategoryClassification;
			}
			// Sets the cached object only. CategoryClassificationID is left unchanged.
			set {
				_CategoryClassification = value;
				CategoryClassification_CACHED = true;
			}
		}
		#endregion Job Category stuff

		#region Job Fault Code stuff
		[GarroraReportOptions(true, false, "Fault Code")]
		[ObjectTree("Fault Code", "", ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string FaultCodeClassificationDescription {
			// Returns an empty string when the fault code is unset or its record was not found.
			get { return FaultCodeClassification != null ? FaultCodeClassification.Description : ""; }
		}

		public TClassification FaultCodeClassification {
			get {
				if (!FaultCodeClassification_CACHED) {
					_FaultCodeClassification = null;

					try {
						// Loaded from the raw stored ID with archived records included. A
						// not-found result is cached as null until the ID changes.
						_FaultCodeClassification = new TClassification(_FaultCodeClassificationID, eReadOptions.Archived);
					} catch (RecordNotFoundException) { }

					FaultCodeClassification_CACHED = true;
				}

				return _FaultCodeClassification;
			}
			// Overrides the cached object without touching FaultCodeClassificationID.
			set {
				_FaultCodeClassification = value;
				FaultCodeClassification_CACHED = true;
			}
		}
		#endregion Job Fault Code stuff

		#region Exchange Rate stuff
		[GarroraReportOptions(true, false, "Exchange Rate")]
		[DataMember]
		public decimal ExchangeRate {
			get { return _ExchangeRate; }
			set {
				if (propertyChangeChecks(this, _ExchangeRate, value, nameof(ExchangeRate))) {
					_ExchangeRate = value;
					// Each effective rate change also stamps ExchangeRateDate with today's date
					// through its setter, so two change notifications are raised: the date's
					// first, then the rate's.
					ExchangeRateDate = DateTime.Today;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion

		#region Profit/Total/Cost stuff
		public decimal TotalStored {
			// Returns the persisted total rather than summing the items. Compare with the
			// calculated totals below.
			get { return _TotalStored; }
		}

		public decimal TotalCost {
			// Returns the persisted cost, which may be stale while Cost_INVALIDATED is true.
			// FixInvalidatedCost refreshes it.
			get { return _TotalCostStored; }
		}


		[DataMember]
		public bool Cost_INVALIDATED {
			get { return _Cost_INVALIDATED; }
			set { }
		}


		/// <summary>
		/// Recalculates the cost once, writes it and a cleared invalidation flag to the database,
		/// then updates the in-memory fields to match. When the cost is not marked invalid it does
		/// nothing.
		/// </summary>
		public void FixInvalidatedCost() {
			if (_Cost_INVALIDATED) {
				decimal tcost = TotalCostCalculated;
				FixInvalidatedCost(ID, VersionNumber, tcost);
				_TotalCostStored = tcost;
				_Cost_INVALIDATED = false;
			}
		}


		/// <summary>
		/// Updates only the row whose ID and VersionNumber both match. When the version differs, no
		/// row is changed and the method gives no sign of it.
		/// </summary>
		public static void FixInvalidatedCost(int id, int version, decimal totalCost) {
			Sql.Execute(
									Sql.Format(
															"update [Job] set [Cost]={0}, [Cost_INVALIDATED]={false} where [ID] = {1} AND [VersionNumber] = {2}",
															totalCost,
															id,
															version));
		}

		[ObjectTree("Profit (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Profit (Native)", nameof(ProfitStoredNativeCurrency))]
		[GarroraReportOptions(true, true, "Profit", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal ProfitStoredNativeCurrency {
			// Profit from stored figures, with both the total and the cost converted to the
			// default currency first. For example, a converted total of 1000 and a converted cost
			// of 600 give 400.
			get { return TotalStoredNativeCurrency - TotalStoredCostNativeCurrency; }
		}

		[ObjectTree("Total (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total (Native)", nameof(TotalStoredNativeCurrency))]
		[GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalStoredNativeCurrency {
			// Converts the stored total with the job's currency and rate into the default
			// currency, in the same way as the carriage figure.
			get { return Utils.ConvertBetweenExchangeRates(_TotalStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		[ObjectTree("Cost (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Cost (Native)", nameof(TotalStoredCostNativeCurrency))]
		[GarroraReportOptions(true, true, "Cost (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalStoredCostNativeCurrency {
			// Converts the stored cost, not the calculated one, so it can lag behind item changes
			// until FixInvalidatedCost runs.
			get { return Utils.ConvertBetweenExchangeRates(_TotalCostStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		public decimal Profit {
			// Unlike ProfitStoredNativeCurrency, this recalculates from the items and stays in the
			// job's own currency.
			get { return TotalNettCalculated - TotalCostCalculated; }
		}

		[ObjectTree("Total Material Cost (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Material Cost (Native)", nameof(TotalMaterialCostCalculatedNativeCurrency))]
		[GarroraReportOptions(true, false, "Total Material Cost (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMaterialCostCalculatedNativeCurrency {
			// Sums material item costs on every read, then converts the sum to the default
			// currency.
			get { return Utils.ConvertBetweenExchangeRates(TotalMaterialCostCalculated, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		[ObjectTree("Total Time Cost (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Time Cost (Native)", nameof(TotalTimesCostCalculatedNativeCurrency))]
		[GarroraReportOptions(true, false, "Total Time Cost (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalTimesCostCalculatedNativeCurrency {
			// Converts the live sum of time item costs to the default currency.
			get { return Utils.ConvertBetweenExchangeRates(TotalTimesCostCalculated, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		[ObjectTree("Total Misc Cost (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Misc Cost (Native)", nameof(TotalMiscCostCalculatedNativeCurrency))]
		[GarroraReportOptions(true, false, "Total Misc Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMiscCostCalculatedNativeCurrency {
			// Converts the live sum of miscellaneous item costs to the default currency.
			get { return Utils.ConvertBetweenExchangeRates(TotalMiscCostCalculated, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}


		/// <summary>
		/// Adds CostTotal over the Materials items. An empty list gives 0, and assignments are
		/// ignored.
		/// </summary>
		public decimal TotalMaterialCostCalculated {
			get {
				decimal result = 0.0m;

				foreach (TJobItem ji in Materials) {
					result += ji.CostTotal;
				}

				return result;
			}
			set { }
		}

		/// <summary>
		/// Adds CostTotal over the Times items, giving 0 when there are none. The setter discards
		/// values.
		/// </summary>
		public decimal TotalTimesCostCalculated {
			get {
				decimal result = 0.0m;

				foreach (TJobItem ji in Times) {
					result += ji.CostTotal;
				}

				return result;
			}
			set { }
		}

		/// <summary>
		/// Adds CostTotal over the Misc items, giving 0 for an empty list. Assigned values are
		/// ignored.
		/// </summary>
		public decimal TotalMiscCostCalculated {
			get {
				decimal result = 0.0m;

				foreach (TJobItem ji in Misc) {
					result += ji.CostTotal;
				}

				return result;
			}
			set { }
		}

		#endregion Profit/Total/Cost stuff
	}
}
