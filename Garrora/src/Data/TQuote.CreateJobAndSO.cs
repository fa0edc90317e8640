/*
 * Builds jobs and sales orders from a sales quote, records a customer's remote acceptance or
 * rejection of it, and sums quote totals for companies with matching sales incident items.
 * CreateJob and CreateSO create the target with Add, copy header fields (company, addresses,
 * references, currency, rates), and then add items in one of two ways: every quote item folded
 * into one priced line, or each item copied in group-and-item order. Carriage and callout become
 * either header amounts or separate lines, depending on the include and merge flags. After items
 * are attached, the target is saved with Update, and TLinker records link the quote, and its
 * linked projects, to the new document.
 */
using Garrora.Interfaces;
namespace Garrora.Data {
	using Garrora.Accounting;
	using Settings = Garrora.Settings;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	/// <summary> A Sales Quote</summary>	
	public partial class TQuote : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, Interfaces.IBase, Interfaces.IHasSalesProcess, Interfaces.IHasRates, Interfaces.IHasCostRates, Interfaces.IHasItems, Interfaces.IHasMaterialItems, Interfaces.IHasTimeItems, Interfaces.IHasMiscItems, Interfaces.IHasCurrency, Interfaces.IHasCompany, Interfaces.IHasUserLocationAddress, Interfaces.IHasSalesOrders, Interfaces.IHasJobSheets, Interfaces.IHasInvoices, Interfaces.IObjectLinkDescription, Interfaces.IHasProjects, Interfaces.IHasCalloutCharge, Interfaces.IHasDefaultDate, Interfaces.IHasPurchaseOrders, Interfaces.IHasGroupedItems, Interfaces.IIsGenericSearchable, Interfaces.IPrintable, Interfaces.IHasSalesEnquiries, Interfaces.IHasCalls, Interfaces.IRemoteCustomerIsolation, Interfaces.IRemoteSiteIsolation, Interfaces.IHasItemNumber, Interfaces.IHasEquipmentLinks, Interfaces.IHasEquipment, Interfaces.IHasHistory, Interfaces.ISupportsPropertyChangeNotificationsV2, Interfaces.IHasPCNCalculatedFields, Interfaces.IHasTemplates {

		#region Static methods

		/// <summary>
		/// GetListWithIncidentLink
		/// </summary>
		/// <param name="salesDescription"></param>
		/// <param name="userID"></param>
		/// <returns></returns>
		public static decimal GetListWithIncidentLink(string salesDescription, int userID) {
			string SQL = "";
			string dbType = Sql.Format("{!dad}", true, DatabaseTableName);

			SQL += "SELECT SUM(Quote.Total) as QTotal FROM ";
			SQL += "Quote ";
			// The quote relates to incidents only through the company, and each quote's total is
			// counted once when its company has at least one matching sales incident item.
			SQL += "WHERE EXISTS (SELECT 1 FROM Incident ";
			SQL += "INNER JOIN IncidentItem on IncidentItem.IncidentID = Incident.ID ";
			SQL += "WHERE Incident.CompanyID = Quote.CompanyID and IncidentItem.IncidentType = 'Sales' ";
			// A userID of zero or less leaves out the responsible contact filter, so incident
			// items of every contact count. The {1} placeholder is filled with userID by the
			// Sql.Format call below.
			if (userID > 0) {
			SQL += "and IncidentItem.ResponsibleContactID = {1} ";
			}
			SQL += "and IncidentItem.SalesProcessStatusStored = '{0}' ";
			SQL += "and IncidentItem.SalesArchived = {false} ";
			SQL += "and IncidentItem.OnHold = {false}) ";
			// A NULL IsTemplate is treated as not a template, so only quotes explicitly flagged as
			// templates are left out of the sum.
			SQL += "and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) ";
			SQL += dbType;
			// {0} receives salesDescription, matched against SalesProcessStatusStored, and {1}
			// receives userID when that filter was added.
			SQL = Sql.Format(SQL, salesDescription, userID);
			return Sql.ExecuteSQLGetFirstValueD(SQL);

		}

		/// <summary>
		/// Reads each row of the given query into a new TQuote via LoadData. With maxRecords at -1
		/// the break condition can never hold, so every row is read. If maxRecords were 2, the loop
		/// would stop after the second row.
		/// </summary>
		private static List<TQuote> GetListSQL(string SQL) {
			TQuote quote = new TQuote();
			List<TQuote> list = new List<TQuote>();
			TSuperBase.DbContainer container = null;
			int maxRecords = -1;
			try {
				container = TSuperBase.GetListStart(SQL, (TSuperBase.BeginGetListHandler)null, (List<string>)null, false);
				int count = 0;
				while (container.dataReader.Read()) {
					count++;
					quote = new TQuote();
					quote.LoadData(container.dataReader, false);
					list.Add(quote);
					if (count >= maxRecords && maxRecords >= 0) {
						break;
					}
				}
			}
			finally {
				// Runs in finally, so the reader container is ended even when reading or loading a
				// row throws.
				TSuperBase.GetListEnd(container, (TSuperBase.EndGetListHandler)null);
			}
			return list;
		}
		#endregion Static methods
		#region Instance methods

		#region PublicMethods
		/// <summary>
		/// Stamps the remote accept or reject details on this quote and may change its status
		/// classification. It does not call Update, so saving is left to the caller. A blank user
		/// name or a company ID of zero or less throws before any field is touched.
		/// </summary>
		public void CustomerRemoteAcceptOrReject(int companyID, string userName, bool accepted, string notes) {

			if (string.IsNullOrEmpty(userName)) {
				throw new Exception("User name cannot be blank");
			}

			if (companyID <= 0) {
				throw new Exception("CompanyID must be > 0");
			}

			CustomerRemoteAcceptReject_CompanyID = companyID;
			CustomerRemoteAcceptReject_AcceptRejectTime = DateTime.Now;
			CustomerRemoteAcceptReject_Name = userName;
			CustomerRemoteAcceptReject_Accepted = accepted;
			CustomerRemoteAcceptReject_Notes = notes;

			//handle quote status changes
			if (Settings.CustomerRemote.CustomerQuoteAccept.AcceptStatus > 0) {
				List<TClassification> quoteStatuses = TClassification.GetChildList("Quote Status");

				int newStatusID;

				if (accepted) {
					newStatusID = Settings.CustomerRemote.CustomerQuoteAccept.AcceptStatus;
				}
				else {
					newStatusID = Settings.CustomerRemote.CustomerQuoteAccept.RejectStatus;
				}

				// The configured ID must be one of the "Quote Status" children. Otherwise the
				// status text and QuoteStatusClassificationID keep their previous values.
				if (quoteStatuses.Exists(o => o.ID == newStatusID)) {
					CustomerRemoteAcceptReject_Status = quoteStatuses.Where(o => o.ID == newStatusID).First().Description;
					this.QuoteStatusClassificationID = newStatusID;
				}
			}
		}

		public TJob CreateJob(eCreateJobGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool includeCallout, bool mergeCallout) {
			// Passes only items not flagged InMemoryDeleted.
			return CreateJob(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted), grouping, onlySelected, includeCarriage, mergeCarriage, includeCallout, mergeCallout);
		}

		/// <summary>
		/// Builds and saves a new job from the given quote items. Only the singleItem and
		/// seperately groupings add items. Any other grouping value gives a job with header data
		/// only.
		/// </summary>
		public TJob CreateJob(List<TQuoteItem> soItems, eCreateJobGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool includeCallout, bool mergeCallout) {

			TJob newJob = new TJob();

			TCompany comp = this.Company;
			// With no company, CompanyID and LocationCompanyID stay unset unless the location
			// address supplies a company below.
			if (comp != null) {
				newJob.CompanyID = comp.ID;
				newJob.LocationCompanyID = comp.ID;
			}

			newJob.LocationAddressID = LocationAddressID;
			if (LocationAddress != null) {
				// The location address's company, when present, replaces the quote company as the
				// job's location company.
				if (LocationAddress.CompanyID.HasValue) {
					newJob.LocationCompanyID = LocationAddress.CompanyID.Value;
				}
			}
			// The job is added here and saved by Update near the end, after its items and notes
			// are attached.
			newJob.Add();
			newJob.SomethingChanged = true;
			newJob.JobRef = OurRef;
			newJob.OrderRef = CustRef;
			newJob.Title = Title;
			newJob.StartDate = DateTime.Today;
			newJob.CreatedByContactID = Garrora.Utils.GetContactIDFromUserID(TBase.GetUserInfo().UserID);
			newJob.ApplyCompanyJobNotes(false, null);
			newJob.ApplyLocationAddressJobNotes(false, null);

			if (Settings.Grouping.RetainGrouping_Q_JOB && grouping == eCreateJobGrouping.seperately) {
				newJob.GroupedView = GroupedView;
			}

			TRate.ApplyRates(this, newJob, false);

			newJob.Currency = Currency;
			newJob.ExchangeRate = ExchangeRate;
			newJob.ExchangeRateDate = ExchangeRateDate;


			if (mergeCarriage && includeCarriage) {
				newJob.Carriage = Carriage;
			}
			if (mergeCallout && includeCallout) {
				newJob.Callout = Callout;
			}
			newJob.CarriageTaxCodeID = CarriageTaxCodeID;
			newJob.CalloutTaxCodeID = CalloutTaxCodeID;
			newJob.ResponsibleContactID = this.ResponsibleUserID;
			try {
				// Target values outside the three cases copy no quote notes. Any exception from
				// adding notes is swallowed so that job creation carries on.
				switch ((eQuoteNotesTarget)Settings.Quotes.JobCreation.QuoteNotesTarget) {
					case eQuoteNotesTarget.JobNotes:
						newJob.AddNote_Note(Notes, Notes_Formatted);
						break;
					case eQuoteNotesTarget.JobDescription:
						newJob.AddNote_Description(Notes, Notes_Formatted);
						break;
					case eQuoteNotesTarget.JobWorkDone:
						newJob.AddNote_ActualWorkDone(Notes, Notes_Formatted);
						break;
				}
			}
			catch (Exception) { }
			if (grouping == eCreateJobGrouping.singleItem) {
				// Carriage and callout are passed as unmerged-but-included flags, so they are
				// folded into the single line's price only when they were not already put on the
				// header.
				AddItemsAsSingleItemToExistingJob(soItems, newJob, Settings.Quotes.JobCreation.SingleItemText, true, (!mergeCarriage && includeCarriage), (!mergeCallout && includeCallout));
			}
			else if (grouping == eCreateJobGrouping.seperately) {
				// Sorting a copy leaves the caller's list in its original order. List.Sort is not
				// stable, so items with equal GroupAndItemOrder may come out in any order.
				List<TQuoteItem> sortedSOItems = new List<TQuoteItem>(soItems);
				sortedSOItems.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
				foreach (TQuoteItem soItem in sortedSOItems) {
					AddQuoteItemToJob(soItem, newJob);
				}
				if (!mergeCarriage && includeCarriage) {
					// No check for a zero amount is made here, so a zero-priced carriage or
					// callout line can be added.
					AddCarriageItemToExistingJob(newJob);
				}
				if (!mergeCallout && includeCallout) {
					AddCalloutItemToExistingJob(newJob);
				}
			}
			newJob.Update();
			// Links are made only after Update. Only projects linked to this quote with the
			// ProjectQuote reason get a ProjectJS link to the new job.
			new TLinker(this, newJob, TLinker.eLinkReason.CreateJobFromQuote);
			foreach (TBase o in TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectQuote)) {
				new TLinker(o, newJob, TLinker.eLinkReason.ProjectJS);
			}
			return newJob;
		}

		public void AddCalloutItemToExistingJob(TJob job) {
			AddCalloutItemToExistingJob(job, true);
		}

		/// <summary>
		/// Adds a one-off Material line priced at the quote's Callout amount, with quantity 1 and
		/// markup 0, so the line total equals Callout. For a FullQuoteNumber of "Q-1001", PartRef
		/// becomes "Quote Q-1001". Pass updateJob false to defer the save when several lines are
		/// being added.
		/// </summary>
		public void AddCalloutItemToExistingJob(TJob job, bool updateJob) {
			job.Lock(false);
			job.SomethingChanged = true;
			TJobItem item;
			item = new TJobItem();
			job.AddItem(item, eItemType.Material);
			item.Markup = 0;
			item.ItemDate = QuoteDate;
			item.Quantity = 1;
			item.Price = Callout;
			item.Description = "Callout";
			item.Description_Formatted = "Callout";
			item.PartRef = "Quote " + FullQuoteNumber;
			if (updateJob) {
				job.Update();
			}
			new TLinker(this, job, TLinker.eLinkReason.CreateJobFromQuote);
		}

		public void AddCarriageItemToExistingJob(TJob job) {
			AddCarriageItemToExistingJob(job, true);
		}

		/// <summary>
		/// Same as the callout line, but priced at Carriage. It also links the quote to the job on
		/// every call.
		/// </summary>
		public void AddCarriageItemToExistingJob(TJob job, bool updateJob) {
			job.Lock(false);
			job.SomethingChanged = true;
			TJobItem item;
			item = new TJobItem();
			job.AddItem(item, eItemType.Material);
			item.Markup = 0;
			item.ItemDate = QuoteDate;
			item.Quantity = 1;
			item.Price = Carriage;
			item.Description = "Carriage";
			item.Description_Formatted = "Carriage";
			item.PartRef = "Quote " + FullQuoteNumber;
			if (updateJob) {
				job.Update();
			}
			new TLinker(this, job, TLinker.eLinkReason.CreateJobFromQuote);
		}

		/// <summary>
		/// Copies one quote item onto a new job item. Types other than Time, Material and Misc are
		/// added as Material. All charge-out, cost, travel and mileage rate fields are copied as
		/// they stand.
		/// </summary>
		private void AddQuoteItemToJob(TQuoteItem qItem, TJob job, eCreateJobGrouping grouping) {
			TJobItem item = new TJobItem();
			if (qItem.ItemType == eItemType.Time) {
				job.AddItem(item, eItemType.Time, null, null, false, true);
			}
			else if (qItem.ItemType == eItemType.Material) {
				job.AddItem(item, eItemType.Material, null, null, false, true);
			}
			else if (qItem.ItemType == eItemType.Misc) {
				job.AddItem(item, eItemType.Misc, null, null, false, true);
			}
			else {
				job.AddItem(item, eItemType.Material, null, null, false, true);
			}
			item.TaxCodeID = qItem.TaxCodeID;
			item.Description = qItem.Description;
			item.Description_Formatted = qItem.Description_Formatted;
			item.PartRef = qItem.PartRef;
			item.StartTime = qItem.StartTime;
			item.EndTime = qItem.EndTime;
			item.HoursDurationDecimal = qItem.HoursDurationDecimal;
			item.ChargeOutRate_Description = qItem.ChargeOutRate_Description;
			item.ChargeOutRate_FirstX = qItem.ChargeOutRate_FirstX;
			item.ChargeOutRate_FirstXRate = qItem.ChargeOutRate_FirstXRate;
			item.ChargeOutRate_Rate = qItem.ChargeOutRate_Rate;
			item.CostRate_Description = qItem.CostRate_Description;
			item.CostRate_FirstX = qItem.CostRate_FirstX;
			item.CostRate_FirstXRate = qItem.CostRate_FirstXRate;
			item.CostRate_Rate = qItem.CostRate_Rate;
			item.SetOutwardAndReturnTravelTimes(qItem.OutwardTravelDate, qItem.OutwardTravelStartTime, qItem.OutwardTravelEndTime, qItem.ReturnTravelDate, qItem.ReturnTravelStartTime, qItem.ReturnTravelEndTime);
			item.TravelTimeDecimal = qItem.TravelTimeDecimal;
			item.TravelChargeOutRate_Description = qItem.TravelChargeOutRate_Description;
			item.TravelChargeOutRate_FirstX = qItem.TravelChargeOutRate_FirstX;
			item.TravelChargeOutRate_FirstXRate = qItem.TravelChargeOutRate_FirstXRate;
			item.TravelChargeOutRate_Rate = qItem.TravelChargeOutRate_Rate;
			item.TravelCostRate_Description = qItem.TravelCostRate_Description;
			item.TravelCostRate_FirstX = qItem.TravelCostRate_FirstX;
			item.TravelCostRate_FirstXAsHours = qItem.TravelCostRate_FirstXAsHours;
			item.TravelCostRate_FirstXRate = qItem.TravelCostRate_FirstXRate;
			item.TravelCostRate_Rate = qItem.TravelCostRate_Rate;
			item.Mileage = qItem.Mileage;
			item.MileageChargeOutRate_Description = qItem.MileageChargeOutRate_Description;
			item.MileageChargeOutRate_FirstX = qItem.MileageChargeOutRate_FirstX;
			item.MileageChargeOutRate_FirstXRate = qItem.MileageChargeOutRate_FirstXRate;
			item.MileageChargeOutRate_Rate = qItem.MileageChargeOutRate_Rate;
			item.MileageCostRate_Description = qItem.MileageCostRate_Description;
			item.MileageCostRate_FirstX = qItem.MileageCostRate_FirstX;
			item.MileageCostRate_FirstXRate = qItem.MileageCostRate_FirstXRate;
			item.MileageCostRate_Rate = qItem.MileageCostRate_Rate;
			item.ContactID = qItem.ContactID;
			item.CostEach = qItem.CostEach;
			item.Markup = qItem.Markup;
			item.UnitOfSale = qItem.UnitOfSale;
			item.ItemDate = qItem.ItemDate;
			// Items without a product take the quote quantity directly. Items with a product get a
			// new stock-controlling allocation that holds the quantity and is saved at once.
			// ProductID must have a value whenever Product is set.
			if (qItem.Product == null) {
				item.Quantity = qItem.Quantity;
			}
			else {
				item.ProductAllocation = new TProductAllocation();
				item.ProductAllocation.Add();
				item.ProductAllocation.ParentObject = item;
				item.ProductAllocation.ControlsStock = true;
				item.ProductAllocation.ProductID = qItem.ProductID.Value;
				item.ProductAllocation.Quantity = qItem.Quantity;
				item.ProductAllocation.Update();
				item.ProductAllocationID = item.ProductAllocation.ID;
			}
			// Groups are matched by description. The first item of a group creates it with the
			// quote group's quantity and order, and later items with the same description join it.
			if (Settings.Grouping.RetainGrouping_Q_JOB && qItem.ItemGroup != null && qItem.ItemGroup.Description != null) {  // Carry groups FROM quote (and preserve qty)
				TItemGroup gr = job.ItemGroups.Find(o => o.Description != null && o.Description == qItem.ItemGroup.Description);
				if (gr == null) {
					gr = job.AddItemGroup(false);
					gr.Description = qItem.ItemGroup.Description;
					gr.Qty = qItem.ItemGroup.Qty;
					gr.Order = qItem.ItemGroup.Order;
				}
				item.GroupID = gr.ID;
			}
			else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && qItem.ItemGroup != null && qItem.ItemGroup.Description != null) {  // If all items are inside a group with a quantity, then save the group quantity against each item
				// When groups are not kept, material and misc quantities absorb the group
				// quantity. For example, an item with quantity 3 in a group of quantity 2 becomes
				// quantity 6. ItemGroupQty must have a value here.
				if (qItem.ItemType == eItemType.Material || qItem.ItemType == eItemType.Misc) {
					item.Quantity = item.Quantity * qItem.ItemGroupQty.Value;
				}
			}
			// Price is set after the quantity and grouping steps above.
			item.Price = qItem.Price;
			item.SupplierID = qItem.SupplierID;
			new TLinker(qItem, item, TLinker.eLinkReason.CreateJobFromQuote);
		}

		private void AddQuoteItemToJob(TQuoteItem qItem, TJob job) {
			AddQuoteItemToJob(qItem, job, eCreateJobGrouping.unknown);
		}

		/// <summary>
		/// Collapses the given quote items into one Material line of quantity 1 and markup 0. For
		/// example, item totals of 100 and 50 plus an included carriage of 10 give a price of 160.
		/// </summary>
		public void AddItemsAsSingleItemToExistingJob(List<TQuoteItem> qItems, TJob job, string itemText, bool updateJob, bool includeCarriage, bool includeCallout) {
			job.Lock(true);
			job.SomethingChanged = true;
			decimal price = 0;
			TJobItem item;
			foreach (TQuoteItem qItem in qItems) {
				price += qItem.Total;
			}
			if (includeCarriage) {
				price += Carriage;
			}
			if (includeCallout) {
				price += Callout;
			}

			item = new TJobItem();
			job.AddItem(item, eItemType.Material);
			item.Markup = 0;
			item.ItemDate = QuoteDate;
			item.Quantity = 1;
			item.Price = price;
			item.Description = itemText;
			item.Description_Formatted = itemText;
			item.PartRef = "Quote " + FullQuoteNumber;
			//use the tax code if all items share the same one
			var taxCodesGrouped = qItems.GroupBy(o => o.TaxCodeID);
			// Exactly one distinct tax code among the items is used as is. Mixed codes, or an
			// empty item list, fall through to the default.
			if (taxCodesGrouped.ToList().Count == 1) {
				item.TaxCodeID = taxCodesGrouped.ToList()[0].Key;
			}
			else {
				//more than one tax code used, just use the default code
				int taxCodeToUse = job?.Company?.MaterialsVATCode ?? Settings.Tax.MaterialsTaxCode;
				TTaxCode taxCode = TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);
				if (taxCode != null) {
					item.TaxCodeID = taxCode.ID;

				}
			}
			if (updateJob) {
				job.Update();
			}
			// Every quote item is linked to the same single job item.
			foreach (TQuoteItem qItem in qItems) {
				new TLinker(qItem, item, TLinker.eLinkReason.CreateJobFromQuote);
			}
			new TLinker(this, job, TLinker.eLinkReason.CreateJobFromQuote);
		}

		public TSalesOrder CreateSO(eCreateSOGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool includeCallout) {
			// Passes only items not flagged InMemoryDeleted.
			return CreateSO(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted), grouping, onlySelected, includeCarriage, mergeCarriage, includeCallout);
		}

		/// <summary>
		/// Builds and saves a sales order from the given quote items. Callout has no merge option
		/// here, so it never goes on the header. It is either folded into the single line or added
		/// as its own line.
		/// </summary>
		public TSalesOrder CreateSO(List<TQuoteItem> quoteItems, eCreateSOGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool includeCallout) {
			TSalesOrder so = new TSalesOrder();
			so.Add();
			so.SomethingChanged = true;
			if (Settings.Grouping.RetainGrouping_Q_SO && grouping == eCreateSOGrouping.seperately) {
				so.GroupedView = GroupedView;
			}
			so.Commissioned = this.Commissioned;
			so.SODate = DateTime.Today;
			so.OurRef = OurRef;
			so.CustomerRef = CustRef;
			so.Terms = Terms;
			so.NettMonthly = this.NettMonthly;
			so.DespatchDate = DateTime.Today;
			TCompany comp = this.Company;
			so.ResponsibleContactID = this.ResponsibleUserID;
			if (comp != null) {
				so.CompanyID = comp.ID;
				if (comp.MainAddress != null) {
					// The invoice address comes from the company's main address. The delivery
					// address is the quote's location address.
					so.SOInvoiceAddressID = comp.MainAddress.ID;
				}
			}
			so.DeliveryAddressID = this.LocationAddressID;
			so.Currency = Currency;
			so.ExchangeRate = ExchangeRate;
			so.ExchangeRateDate = ExchangeRateDate;
			if (mergeCarriage && includeCarriage) {
				so.Carriage = Carriage;
				// Sage200 nominal codes apply only when accounts integration is enabled. Xero is
				// chosen by provider alone, and every other case takes the SageL50 carriage
				// nominal.
				if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200) {
					so.CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
					so.Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
					so.Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
				}
				else if (Settings.Accounts.Provider == AccountsProvider.Xero) {
					so.CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
				} else {
					so.CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
				}
			}
			so.CarriageTaxCodeID = CarriageTaxCodeID;
			so.CarriageTaxRate = CarriageTaxRate;
			if (grouping == eCreateSOGrouping.singleItem) {
				AddItemsAsSingleItemToExistingSO(quoteItems, so, Settings.Quotes.SOCreation.SingleItemText, true, (!mergeCarriage && includeCarriage), (includeCallout));
			}
			else if (grouping == eCreateSOGrouping.seperately) {

				List<TQuoteItem> sortedQuoteItems = new List<TQuoteItem>(quoteItems);
				sortedQuoteItems.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
				foreach (TQuoteItem qItem in sortedQuoteItems) {
					AddQuoteItemToSO(qItem, so);
				}
				// Unlike the job path, separate carriage and callout lines are added only when
				// their amount is above zero.
				if (!mergeCarriage && includeCarriage && Carriage > 0) {
					AddCarriageItemToExistingSO(so);
				}
				if (includeCallout && Callout > 0) {
					AddCalloutItemToExistingSO(so);
				}
			}
			so.Update();
			new TLinker(this, so, TLinker.eLinkReason.CreateSOFromQuote);
			// Unlike CreateJob, no link reason filter is given here, so projects linked to this
			// quote by any reason get a ProjectSO link.
			foreach (TBase o in TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this)) {
				new TLinker(o, so, TLinker.eLinkReason.ProjectSO);
			}
			return so;
		}

		public TInvoice CreateInvoice(eCreateInvoiceGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool groupTravel, bool includeCallout, TQuoteInvoiceCreationTaxWrapper taxWrapper) {
			// Passes only items not flagged InMemoryDeleted, together with all the options
			// unchanged, to the overload that takes an item list.
			return CreateInvoice(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted), grouping, onlySelected, includeCarriage, mergeCarriage, groupTravel, includeCallout, taxWrapper);
		}

		#endregion PublicMethods
		#endregion Instance methods
	}
}
