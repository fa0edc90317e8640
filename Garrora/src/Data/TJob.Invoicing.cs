/*
 * Turns a job into linked downstream documents: a sales invoice, a quote, a purchase order and a
 * purchase invoice. Each one is created with Add, filled from the job's header fields and
 * settings, saved with Update, and only then linked back to the job with TLinker. Each is also
 * linked to related objects such as projects, contracts or sales orders that are themselves linked
 * to the job. The rest of the code exposes linked collections that are loaded lazily through
 * TLinker and cached behind _CACHED flags, which the Clear methods reset. It also computes SLA
 * timing, storing a breach flag that ActiveSLAElasped reports only after ExecuteSLATime has run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;
using System.Data.Common;


using Garrora;
using Garrora.Accounting;
using Garrora.MSGraph;
using Garrora.Interfaces;
using Garrora.SLA;
using Garrora.Data;
using Garrora.Utilities;

using Core.Exceptions;
using System.Data;


namespace Garrora.Data
{
	public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries, IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices, IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance,IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN , IMergeableParentObject
	{

		/// <summary>
		/// Builds and saves one invoice from this job and the supplied items. Header data comes
		/// first: date, company, references, notes, currency and carriage. The grouping value then
		/// decides whether items become one line, one line per item type, or individual lines. An
		/// optional template-based job details line follows. Linking happens only after Update has
		/// saved the invoice.
		/// </summary>
		public TInvoice CreateInvoice(List<TJobItem> jobItems, eCreateInvoiceGrouping grouping, bool onlySelected, bool includeCallout, bool groupTravel, bool includeCarriage, bool mergeCarriage, TJobInvoiceCreationTaxWrapper taxWrapper,bool batchJobInvoicingMoreThanOneJob)
		{
			// The invoice is put into add mode before any field is set and is flagged as changed.
			TInvoice invoice = new TInvoice();
			invoice.Add();
			invoice.SomethingChanged = true;

			// The job's grouped view is carried over only when the setting is on and items are
			// added individually (seperately or materialsOnly). The collapsed groupings keep the
			// invoice's default view.
			if (Settings.Grouping.RetainGrouping_JOB_INV)
			{
				if (grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly)
				{
					invoice.GroupedView = this.GroupedView;
				}
			}

			// All three conditions must hold to use the completion date. For example, a job marked
			// Complete but with no CompleteDate is still dated today.
			if (Settings.JobSheets.InvoiceCreation.UseJobCompleteDate && Complete && CompleteDate != null)
			{
				invoice.InvoiceDate = CompleteDate.Value;
			}
			else
			{
				invoice.InvoiceDate = DateTime.Today;
			}
			// The dedicated invoice company wins over the job's company. If both are null, the
			// company, address, terms and NettMonthly are left unset.
			TCompany company = InvoiceCompany;
			if (company == null)
			{
				company = Company;
			}
			if (company != null)
			{
				invoice.CompanyID = company.ID;
				// The invoice address is preferred, with the main address as fallback. If neither
				// exists, InvoiceAddressID is not assigned.
				if (company.InvoiceAddress != null)
				{
					invoice.InvoiceAddressID = company.InvoiceAddress.ID;
				}
				else
				{
					if (company.MainAddress != null)
					{
						invoice.InvoiceAddressID = company.MainAddress.ID;
					}
				}

				invoice.Terms = company.Terms;
				invoice.NettMonthly = company.NettMonthly;
			}

			// With CopyRefsTheWRONGWay off, the order reference takes OrderRef and the invoice
			// reference takes JobRef. With it on, the two are swapped, unless CopyJobNoToOurRef is
			// on.
			if (Settings.JobSheets.InvoiceCreation.CopyRefsTheWRONGWay)
			{
				invoice.OrderReference = JobRef;
			}
			else
			{
				invoice.OrderReference = OrderRef;
			}
			// CopyJobNoToOurRef overrides only the invoice reference, which becomes FullJobNumber.
			// The order reference still follows the swap setting above.
			if (Settings.JobSheets.InvoiceCreation.CopyJobNoToOurRef)
			{
				invoice.InvoiceReference = FullJobNumber;
			}
			else
			{
				if (Settings.JobSheets.InvoiceCreation.CopyRefsTheWRONGWay)
				{
					invoice.InvoiceReference = OrderRef;
				}
				else
				{
					invoice.InvoiceReference = JobRef;
				}
			}

			// The delivery address is copied only when the job's location address resolves to an
			// object, not merely when an ID is present.
			if (Settings.JobSheets.InvoiceCreation.CopyLocationToInvoiceDeliveryAddress)
			{
				if (LocationAddress != null)
				{
					invoice.DeliveryAddressID = this.LocationAddressID;
				}
			}
			// In batch mode, each text section is added only when it has content and is preceded
			// by a heading naming the job number. This lets several jobs' text be told apart on
			// one invoice. In single-job mode, the text is appended with no heading and no
			// emptiness check.
			if (Settings.JobSheets.InvoiceCreation.AddJobDescripitonToInvoiceNotes)
			{
				string title;

				if (batchJobInvoicingMoreThanOneJob == true)
				{
					if (Description_PlainText != null && Description_PlainText.Trim() != "")
					{
						// The plain Notes field is HTML, so the heading is a styled div. For job
						// 1234 it reads "Job 1234 description".
						title =  "<div class=\"timestamp\"><span class=\"timestampStyle\">" + "Job " + this.JobNumber + " description" + "</span></div>";
						if (invoice.Notes == "")
						{
							invoice.Notes = title +  StripEDITCommand(this.Description);
						}
						else
						{
							invoice.Notes += title + StripEDITCommand(this.Description);
						}
					}
					if (Description_Formatted != null && Description_Formatted.Length > 0)
					{
						// Formatted notes get a plain text heading ending in Environment.NewLine
						// rather than HTML markup.
						title  = string.Format("Job {0} description{1}", this.JobNumber, Environment.NewLine);
						if (invoice.Notes_Formatted == "")
						{
							invoice.Notes_Formatted = title +StripFormattedCommands( this.Description_Formatted);
						}
						else
						{
							invoice.Notes_Formatted += title + StripFormattedCommands(this.Description_Formatted);
						}
					}
				}
				else
				{
					if (invoice.Notes == "")
					{
						invoice.Notes = StripEDITCommand(this.Description);
					}
					else
					{
						invoice.Notes += StripEDITCommand(this.Description);
					}
                    if (Notes_Formatted == "")
                    {
                        invoice.Notes_Formatted = StripFormattedCommands(this.Description_Formatted);
                    }
                    else
                    {
                        invoice.Notes_Formatted += StripFormattedCommands(this.Description_Formatted);
                    }

                }

			}
			// Follows the same batch/non-batch pattern as the description block, using the job's
			// actual work done text.
			if (Settings.JobSheets.InvoiceCreation.AddJobActualWorkToInvoiceNotes)
			{
				string title;
				if (batchJobInvoicingMoreThanOneJob == true)
				{
					if (ActualWorkDone_PlainText != null && ActualWorkDone_PlainText.Trim() != "")
					{
						title = "<div class=\"timestamp\"><span class=\"timestampStyle\">" + "Job " + this.JobNumber + " actual work done" + "</span></div>"; 
						if (invoice.Notes == "")
						{
							invoice.Notes = title + StripEDITCommand(this.ActualWorkDone);
						}
						else
						{
							invoice.Notes += title + StripEDITCommand(this.ActualWorkDone);
						}
					}
					if (ActualWorkDone_Formatted != null && ActualWorkDone_Formatted.Length > 0)
					{
						title  = string.Format("Job {0} actual work done{1}", this.JobNumber, Environment.NewLine);
						if (invoice.Notes_Formatted == "")
						{
							invoice.Notes_Formatted = title + StripFormattedCommands(this.ActualWorkDone_Formatted);
						}
						else
						{
							invoice.Notes_Formatted += title +StripFormattedCommands( this.ActualWorkDone_Formatted);
						}
					}
				}
				else
				{
					if (invoice.Notes == "")
					{
						invoice.Notes = StripEDITCommand(this.ActualWorkDone);
					}
					else
					{
						invoice.Notes += StripEDITCommand(this.ActualWorkDone);
					}
                    if (invoice.Notes_Formatted == "")
                    {
                        invoice.Notes_Formatted = StripFormattedCommands(this.ActualWorkDone_Formatted);
                    }
                    else
                    {
                        invoice.Notes_Formatted += StripFormattedCommands(this.ActualWorkDone_Formatted);
                    }
                    
				}
			}
			// Notes_CACHED is reset before Notes, Notes_PlainText and Notes_Formatted are read
			// below, so any cached copy of the job's notes is not relied on.
			if (Settings.JobSheets.InvoiceCreation.AddJobNotesToInvoiceNotes)
			{
				this.Notes_CACHED = false;
				string title;
				if (batchJobInvoicingMoreThanOneJob == true)
				{
					if (Notes_PlainText != null && Notes_PlainText.Trim() != "")
					{
                        title = "<div class=\"timestamp\"><span class=\"timestampStyle\">" + "Job " + this.JobNumber + " notes" + "</span></div>";
                        if (invoice.Notes == "")
                        {
                            invoice.Notes = title +  StripEDITCommand(Notes);
                        }
                        else
                        {
                            invoice.Notes = invoice.Notes + title + StripEDITCommand(Notes);
                        }
                    }
					if (Notes_Formatted != null && Notes_Formatted.Length > 0)
					{
						title  = string.Format("Job {0} notes{1}", this.JobNumber, Environment.NewLine);
						if (invoice.Notes_Formatted == "")
						{
							invoice.Notes_Formatted = title +StripFormattedCommands(this.Notes_Formatted);
						}
						else
						{
							invoice.Notes_Formatted += title + StripFormattedCommands(this.Notes_Formatted);
						}
					}	
				}
				else
				{
                    if (invoice.Notes == "")
                    {
                        invoice.Notes = StripEDITCommand(Notes);
                    }
                    else
                    {
                        invoice.Notes += StripEDITCommand(this.Notes);
                    }
                    if (invoice.Notes_Formatted == "")
                    {
                        invoice.Notes_Formatted = StripFormattedCommands(this.Notes_Formatted);
                    }
                    else
                    {
                        invoice.Notes_Formatted += StripFormattedCommands(this.Notes_Formatted);
                    }
				}
			}


			// The invoice takes the job's currency and the exchange rate with its date, so amounts
			// stay in the job's currency.
			invoice.Currency = this.Currency;
			invoice.ExchangeRate = this.ExchangeRate;
			invoice.ExchangeRateDate = this.ExchangeRateDate;
			// Carriage goes on the header only when it is both included and merged, and never for
			// materialsOnly. When it is included but not merged, each grouping branch adds it as a
			// separate line instead.
			if (mergeCarriage && includeCarriage && grouping != eCreateInvoiceGrouping.materialsOnly)
			{
				invoice.Carriage = this.Carriage;
 
			}
			// Sage200 codes, with cost centre and department, are used only when accounts
			// integration is enabled. The Xero test does not check that flag. Every other case
			// falls back to the SageL50 carriage code.
			if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				invoice.CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
				invoice.Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
				invoice.Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
			}
            else if (Settings.Accounts.Provider == AccountsProvider.Xero)
            {
				invoice.CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
			}
            else
            {
                invoice.CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
            }
			invoice.CarriageTaxCodeID = this.CarriageTaxCodeID;

			// The whole job collapses to one line titled by SingleItemText. Its tax code is the
			// company's GeneralVATCode, or Settings.Tax.GeneralTaxCode when there is no company.
			// If no tax code has that code, taxCodeID stays null.
			if (grouping == eCreateInvoiceGrouping.singleItem)
			{
				TTaxCode taxCode = TTaxCode.GetList().Find(o => o.Code == (Company?.GeneralVATCode ?? Settings.Tax.GeneralTaxCode));
				int? taxCodeID = null;
				if (taxCode != null)
				{
					taxCodeID = taxCode.ID;
				}

				// Grouping is singleItem in this branch, so every materialsOnly test passes. The
				// callout is included whenever includeCallout is set, and carriage is a separate
				// line when included but not merged.
				AddItemsAsSingleItemToExistingInvoice(jobItems, invoice, Settings.JobSheets.InvoiceCreation.SingleItemText, (includeCallout && grouping != eCreateInvoiceGrouping.materialsOnly), true, (!mergeCarriage && includeCarriage && grouping != eCreateInvoiceGrouping.materialsOnly), taxCodeID, true);
			}
			else if (grouping == eCreateInvoiceGrouping.TimeMaterialsMisc)
			{
				// Each item type has its own tax code from taxWrapper. A null wrapper or a null
				// code leaves that type's tax code null.
				int? timeTaxCode = null;
				int? miscTaxCode = null;
				int? matTaxCode = null;
				if (taxWrapper != null)
				{
					if (taxWrapper.MatCode != null)
					{
						matTaxCode = taxWrapper.MatCode.ID;
					}

					if (taxWrapper.MiscCode != null)
					{
						miscTaxCode = taxWrapper.MiscCode.ID;
					}

					if (taxWrapper.TimeCode != null)
					{
						timeTaxCode = taxWrapper.TimeCode.ID;
					}
				}

				// Only types that have items get a summary line. For example, a job with time and
				// misc items but no materials yields just "Total labour for job" and "Total misc
				// for job".
				if (jobItems.FindAll(o => o.ItemType == eItemType.Time).Count > 0)
				{
					string title = "Total labour for job";
					AddItemsAsSingleItemToExistingInvoice(jobItems.FindAll(o => o.ItemType == eItemType.Time), invoice, title, false, timeTaxCode);
				}
				if (jobItems.FindAll(o => o.ItemType == eItemType.Material).Count > 0)
				{
					string title = "Total materials for job";
					AddItemsAsSingleItemToExistingInvoice(jobItems.FindAll(o => o.ItemType == eItemType.Material), invoice, title, false, matTaxCode);
				}
				if (jobItems.FindAll(o => o.ItemType == eItemType.Misc).Count > 0)
				{
					string title = "Total misc for job";
					AddItemsAsSingleItemToExistingInvoice(jobItems.FindAll(o => o.ItemType == eItemType.Misc), invoice, title, false, miscTaxCode);
				}
				if (includeCallout)
				{
					// The callout line is dated from the job's CallDate.
					AddCalloutItemToExistingInvoice(invoice, this.CallDate);
				}
				if (!mergeCarriage && includeCarriage)
				{
					AddCarriageItemToExistingInvoice(invoice);
				}
			}
			else if (grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly)
			{


				// Items are added one by one in GroupAndItemOrder order. Sorting a copy leaves the
				// caller's list untouched. materialsOnly keeps material items only and skips the
				// callout and carriage lines below.
				if (grouping == eCreateInvoiceGrouping.materialsOnly)
				{
					List<TJobItem> copy = new List<TJobItem>(jobItems.FindAll(o => o.ItemType == eItemType.Material));
					// List.Sort is not stable, so items sharing a GroupAndItemOrder value may come
					// out in any relative order.
					copy.Sort(delegate(TJobItem a, TJobItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });

					foreach (TJobItem item in copy)
					{
						AddJobItemToInvoice(batchJobInvoicingMoreThanOneJob, item, invoice, groupTravel);
					}
				}
				else
				{
					List<TJobItem> copy = new List<TJobItem>(jobItems);
					copy.Sort(delegate(TJobItem a, TJobItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });

					foreach (TJobItem item in copy)
					{
						AddJobItemToInvoice(batchJobInvoicingMoreThanOneJob, item, invoice, groupTravel);
					}
				}



				if (includeCallout && grouping != eCreateInvoiceGrouping.materialsOnly)
				{
					AddCalloutItemToExistingInvoice(invoice, this.CallDate);
				}
				if (!mergeCarriage && includeCarriage && grouping != eCreateInvoiceGrouping.materialsOnly)
				{
					AddCarriageItemToExistingInvoice(invoice);
				}
			}
			// An extra line is built by rendering a communication template against this job. It is
			// skipped for singleItem grouping and whenever the template ID is zero or negative.
			if (grouping != eCreateInvoiceGrouping.singleItem && Settings.JobSheets.InvoiceCreation.CopyJobDetailsAsInvoiceItem)
			{
				int templateID = Settings.JobSheets.InvoiceCreation.CopyJobDetailsAsInvoiceItem_TemplateID;
				if (templateID > 0)
				{
					TCommunicationTemplate template = new TCommunicationTemplate(templateID, TBase.eReadOptions.Active);
					if (template != null)
					{
						TInvoiceItem newItem = new TInvoiceItem();
						newItem.ItemDate = DateTime.Now;
						// The description is the template body processed for this job, and the
						// part reference carries the order reference.
						newItem.Description = template.ProcessEmailBodyForSending(this);
						newItem.PartRef = OrderRef;
						// Nominal codes are chosen by provider in the same way as the carriage
						// codes above, but using the materials sales codes.
						if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
						{
							newItem.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
							newItem.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
							newItem.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
						}
                        else if (Settings.Accounts.Provider == AccountsProvider.Xero)
                        {
							newItem.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
						}
                        else
                        {
                            newItem.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                        }

						newItem.Quantity = Decimal.One;
						// The tax code comes from the company's GeneralVATCode when a company
						// exists, otherwise from the general setting. It stays unset if no
						// matching tax code is found.
						int taxCodeToUse = Settings.Tax.GeneralTaxCode;
						if (this.Company != null)
						{
							taxCodeToUse = this.Company.GeneralVATCode;
						}
						TTaxCode taxCode = TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);
						if (taxCode != null)
						{
							newItem.TaxCodeID = taxCode.ID;
						}
						// When the position setting is exactly "First" and the invoice already has
						// items, afterItem is the first item by item order. In every other case it
						// stays null. AddItem places the new line using afterItem.
						TInvoiceItem afterItem = null;
						if (Settings.JobSheets.InvoiceCreation.JobDetailsInvoiceItemPosition == "First")
						{
							if (invoice.Items_OrderedByItemOrder.Count>0)
							{
								afterItem = invoice.Items_OrderedByItemOrder[0];
							}
						}
						invoice.AddItem(newItem, afterItem, invoice.Items_OrderedByItemOrder);
					}
				}
			}


            // The invoice is saved before any TLinker is created, so every link refers to the
            // stored invoice.
            invoice.Update();



			// Beyond the direct job link, each project linked through ProjectJS gets a ProjectINV
			// link. Each sales order that created the job gets a CreateInvFromSO link.
			new TLinker(this, invoice, TLinker.eLinkReason.CreateInvFromJob);
			foreach(TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TProject),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.ProjectJS))
			{
				new TLinker(linkedObj, invoice, TLinker.eLinkReason.ProjectINV);
			}

			if (IsLinkedToContractVisit)
			{
				foreach(TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TContractVisit),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.CreateJobFromContractVisit))
				{
					// For contract-visit jobs, the link goes to the visit's contract, read with
					// the Active option, not to the visit itself.
					new TLinker(new TContract(((TContractVisit)linkedObj).ContractID,TBase.eReadOptions.Active), invoice, TLinker.eLinkReason.CreateInvFromContract);
				}
			}

			foreach(TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TSalesOrder),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.CreateJobFromSO))
			{
				new TLinker(linkedObj, invoice, TLinker.eLinkReason.CreateInvFromSO);
			}

			return invoice;

		}

		/// <summary>
		/// Passes only equipment links not marked InMemoryDeleted as the selection.
		/// </summary>
		public TQuote CreateQuote(bool onlySelected)
		{
			return this.CreateQuote(this.EquipmentLinksIncludingdeleted.FindAll(o => o.InMemoryDeleted == false),onlySelected);
		}

		/// <summary>
		/// Builds and saves a quote from the job. It copies company, location, references, rates,
		/// currency and tax codes, duplicates the chosen equipment links onto the quote, then links
		/// the quote to the job and its projects.
		/// </summary>
		public TQuote CreateQuote(System.Collections.Generic.IEnumerable<TEquipmentLink> items,bool onlySelected)
		{
			
			TQuote quote = new TQuote();
			TCompany company = Company;
			if (company != null)
			{
				quote.CompanyID = company.ID;
			}

			// Both the quote address and the location address take the job's location address ID.
			quote.QuoteAddressID = this.LocationAddressID;
			quote.LocationAddressID = this.LocationAddressID;
			if(LocationAddress != null)
			{
				// When the location address belongs to a company, the quote's location address is
				// assigned the job's company.
				if(LocationAddress.CompanyID.HasValue == true && company != null)
				{
				quote.LocationAddress.CompanyID = new  int? (company.ID);
				}
			}
			// Unlike the invoice, the quote receives its company and address fields before Add is
			// called.
			quote.Add();
			quote.SomethingChanged = true;
			// References are copied directly here; the reference-swap settings used for invoices
			// are not consulted.
			quote.OurRef = this.JobRef;
			quote.CustRef = this.OrderRef;
			quote.Title = this.Title;
			quote.RequiredDate = DateTime.Today;
			quote.AddedUserID = TBase.GetUserInfo().UserID;

			if (Settings.Grouping.RetainGrouping_JOB_Q)
			{
				quote.GroupedView = this.GroupedView;
			}

			// TRate.ApplyRates receives the job as source and the quote as target.
			TRate.ApplyRates(this, quote, false);

			quote.Currency = this.Currency;
			quote.ExchangeRate = this.ExchangeRate;
			quote.ExchangeRateDate = this.ExchangeRateDate;
			quote.CarriageTaxCodeID = this.CarriageTaxCodeID;
			quote.CalloutTaxCodeID = this.CalloutTaxCodeID;

			// The quote's responsible user is set from the job's ResponsibleContactID.
			quote.ResponsibleUserID = this.ResponsibleContactID;

			// With onlySelected false, every link in EquipmentLinksIncludingdeleted is copied,
			// including ones marked InMemoryDeleted, and items is not read. With onlySelected
			// true, only the passed items are copied.
			foreach (TEquipmentLink link in ((onlySelected == false) ? this.EquipmentLinksIncludingdeleted : items))
			{

				// Each copied link is saved straight away against quote.ID, which is read after
				// quote.Add() and before quote.Update().
				TEquipmentLink newLink = new TEquipmentLink();
				newLink.Add();
				newLink.EquipmentID = link.EquipmentID;
				newLink.ForeignID = quote.ID;
				newLink.ForeignTable = TQuote.DatabaseTableName;
				newLink.Update();
				quote.EquipmentLinks.Add(newLink);
			}

			quote.Update();

			// Links the job with CreateQuoteFromJob, and each project linked to the job with
			// ProjectQuote.
			new TLinker(this, quote, TLinker.eLinkReason.CreateQuoteFromJob);
			foreach(TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TProject),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.ProjectJS))
			{
				new TLinker(linkedObj, quote, TLinker.eLinkReason.ProjectQuote);
			}
			return quote;
		}

		/// <summary>
		/// Empties hyperlink spans whose text is exactly "Edit" or "Delete", keeping the span tags,
		/// so those action labels are not copied into invoice notes. Any other spacing or casing is
		/// left as is. A null argument throws NullReferenceException.
		/// </summary>
		public static string StripEDITCommand(string s)
		{
			string converted = s.Replace("<span class=\"hyperlink\">Edit</span>", "<span class=\"hyperlink\"></span>");
			converted = converted.Replace("<span class=\"hyperlink\">Delete</span>", "<span class=\"hyperlink\"></span>");
			return converted;
		}

		/// <summary>
		/// Creates and saves a purchase order for the job. It has a blank title, FullJobNumber as
		/// its reference, today's date, the current user's contact as creator and the default
		/// prefix. It is then linked to the job and to the job's projects.
		/// </summary>
		public TPurchaseOrder CreatePO()
		{
			TPurchaseOrder linkedObj = new TPurchaseOrder();
			linkedObj.Add();
			linkedObj.SomethingChanged = true;
			linkedObj.Title = "";
			linkedObj.OurRef = this.FullJobNumber;
			linkedObj.OrderDate = DateTime.Today;
			linkedObj.CreatedByContactID = Utils.GetContactIDFromUser(TBase.GetUserInfo().User);

			linkedObj.Prefix = Settings.PurchaseOrders.Defaults.DefaultPrefix;
			if (Settings.JobSheets.PurchaseOrderCreation.CopyLocationToPODeliveryAddress)
			{
				// The delivery address is taken from the job location when the setting is on.
				linkedObj.DeliveryAddressID = this.LocationAddressID;
			}

			linkedObj.Update();

			new TLinker(this, linkedObj, TLinker.eLinkReason.CreatePOFromJob);
			foreach(TBase projectobj in TLinker.GetListOfLinkedObjects(typeof(TProject),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.ProjectJS))
			{
				try
				{
					new TLinker(projectobj, linkedObj, TLinker.eLinkReason.ProjectPO);
				}
				catch(Core.Exceptions.GarroraKeyViolation)
				{
				//if the link already exists then whatever
				}
			}
			return linkedObj;
		}

		/// <summary>
		/// Creates and saves a purchase invoice dated today, linked to the job and its projects in
		/// the same way as CreatePO. Unlike CreatePO, it sets no reference or prefix.
		/// </summary>
		public TPurchaseInvoice CreatePI()
		{
			TPurchaseInvoice linkedObj = new TPurchaseInvoice();
			linkedObj.Add();
			linkedObj.SomethingChanged = true;
			linkedObj.Title = "";
			linkedObj.InvoiceDate = DateTime.Today;

			// Reuses the purchase order delivery address setting.
			if (Settings.JobSheets.PurchaseOrderCreation.CopyLocationToPODeliveryAddress)
			{
				linkedObj.DeliveryAddressID = this.LocationAddressID;
			}

			linkedObj.Update();

			new TLinker(this, linkedObj, TLinker.eLinkReason.CreatePIFromJob);
			foreach(TBase projectobj in TLinker.GetListOfLinkedObjects(typeof(TProject),TLinker.eLinkDirection.ANY,this,TLinker.eLinkReason.ProjectJS))
			{
				try
				{
					new TLinker(projectobj, linkedObj, TLinker.eLinkReason.ProjectPI);
				}
				catch(Core.Exceptions.GarroraKeyViolation)
				{
				//if the link already exists then whatever
				}
			}
			return linkedObj;
		}

        #region IHasSLA Members
        /// <summary>
        /// Returns the first applicable SLA when HasSLA is true, otherwise null.
        /// </summary>
        public TSLA ActiveSLA
        {
            get
            {
                if (HasSLA)
                {
                    return this.ApplicableSLA[0];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the breach flag stored by the last ExecuteSLATime call, so it is only current
        /// after that method runs.
        /// </summary>
        public bool ActiveSLAElasped
        {
            get
            {
                return _ActiveSLAElapsed;
            }
        }
        #endregion

        /// <summary>
        /// Uses only the first SLA's ResponseTime, with target = CallDate + ResponseTime. For an
        /// open job it returns the time left, or the time overdue, and sets the flag accordingly.
        /// For a complete job it returns CompleteDate minus CallDate. For example, with a 09:00
        /// call and a 4h response: at 11:00 it returns 2h and false; at 15:00 it returns 2h and
        /// true; completed at 14:00 it returns 5h and true.
        /// </summary>
        public TimeSpan ExecuteSLATime()
        {
            if (ApplicableSLA!=null && ApplicableSLA.Count > 0)
            {
                TimeSpan SLAElapsed = TimeSpan.Zero;
                // Without a CallDate, the target is the current time. The later comparison then
                // takes the overdue branch with near-zero elapsed time and sets the flag.
                DateTime SLATarget = DateTime.Now;
                TimeSpan ResponseTime = ApplicableSLA[0].ResponseTime;
                if (Complete==false)
                {
                 
                    if (this.CallDate != null)
                    {
                        SLATarget = ((DateTime)CallDate).Add(ResponseTime);
                    }
                        
                    if (SLATarget > DateTime.Now)
                    {
                        SLAElapsed = SLATarget.Subtract(DateTime.Now);
                        _ActiveSLAElapsed = false;
                    }
                    else
                    {
                        SLAElapsed = DateTime.Now.Subtract(SLATarget);
                        _ActiveSLAElapsed = true;
                    }
                }
                else
                {
                    // A complete job missing either date returns zero and leaves the flag
                    // unchanged.
                    if (CompleteDate != null)
                    {
                        if (CallDate!=null)
                        {
                            if ((DateTime)CompleteDate > ((DateTime)CallDate).Add(ResponseTime))
                            {
                                _ActiveSLAElapsed = true;
                            }
                            else
                            {
                                _ActiveSLAElapsed = false;
                            }
                            SLAElapsed = ((DateTime)CompleteDate).Subtract((DateTime)CallDate);
                           
                        }
                      
                    }    
                }
                return SLAElapsed;

            }
            else
            {
                // With no applicable SLA, zero is returned and the flag is not touched.
                return new TimeSpan(0,0,0);
            }

        }

		#region IHAsPurchaseOrders Members
		/// <summary>
		/// Resetting the flag makes the next PurchaseOrders read rebuild the list from TLinker.
		/// </summary>
		public void ClearPurchaseOrdersCachedFlag()
		{
			this.PurchaseOrders_CACHED = false;
		}

		public TLinker.eLinkReason LinkToPOReason
		{
			get
			{
				return TLinker.eLinkReason.CreatePOFromJob;
			}
		}


        /// <summary>
        /// On the first read after a reset, all purchase orders linked in either direction for any
        /// reason are loaded. Entries of other types are skipped by the type test, and the list is
        /// cached.
        /// </summary>
        public System.Collections.Generic.List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (this.PurchaseOrders_CACHED == false)
                {
                    System.Collections.Generic.List<TBase> PurchaseOrders = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    this._PurchaseOrders = new System.Collections.Generic.List<TPurchaseOrder>();
                    foreach (TBase po in PurchaseOrders)
                    {
                        if (po is TPurchaseOrder)
                        {
                            this._PurchaseOrders.Add((TPurchaseOrder)po);
                        }
                    }
                    this.PurchaseOrders_CACHED = true;
                }
                return _PurchaseOrders;
            }
        }
		/// <summary>
		/// Resetting the flag makes the next PurchaseInvoices read rebuild the list from TLinker.
		/// </summary>
		public void ClearPurchaseInvoicesCachedFlag()
		{
			this.PurchaseInvoices_CACHED = false;
		}
		/// <summary>
		/// Loads and caches linked purchase invoices, following the same pattern as PurchaseOrders.
		/// </summary>
		public System.Collections.Generic.List<TPurchaseInvoice> PurchaseInvoices
		{
			get
			{
				if (this.PurchaseInvoices_CACHED == false)
				{
					System.Collections.Generic.List<TBase> PurchaseInvoices = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoice), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
					this._PurchaseInvoices = new System.Collections.Generic.List<TPurchaseInvoice>();
					foreach (TBase po in PurchaseInvoices)
					{
						if (po is TPurchaseInvoice)
						{
							this._PurchaseInvoices.Add((TPurchaseInvoice)po);
						}
					}
					this.PurchaseInvoices_CACHED = true;
				}
				return _PurchaseInvoices;
			}
		}
		#endregion

		#region IHasJobSheets Members
		/// <summary>
		/// Resetting the flag makes the next Jobs read reload linked jobs.
		/// </summary>
		public void ClearJobsheetsFlag()
		{
			this.Jobs_CACHED = false;
		}

		/// <summary>
		/// Loads linked jobs using the lookup without a link reason. Every result is cast directly
		/// to TJob, with no type test.
		/// </summary>
		public System.Collections.Generic.List<TJob> Jobs
		{
			get
			{
				if (this.Jobs_CACHED == false)
				{
					System.Collections.Generic.List<TBase> Jobs = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
					this._Jobs = new System.Collections.Generic.List<TJob>();
					foreach (TBase p in Jobs)
					{
						this._Jobs.Add((TJob)p);
					}
					this.Jobs_CACHED = true;
				}
				return _Jobs;
			}
		}
		#endregion

		#region IHasInvoices Members

		/// <summary>
		/// Resetting the flag makes the next Invoices read reload linked invoices.
		/// </summary>
		public void ClearInvoicesCachedFlag()
		{
			this.Invoices_CACHED = false;
		}

		/// <summary>
		/// Loads and caches linked invoices, casting every result directly to TInvoice.
		/// </summary>
		public System.Collections.Generic.List<TInvoice> Invoices
		{
			get 
			{ 
				if(this.Invoices_CACHED==false)
				{
					System.Collections.Generic.List<TBase> Invoices = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this);
					this._Invoices = new System.Collections.Generic.List<TInvoice>();
					foreach (TBase p in Invoices)
					{
						this._Invoices.Add((TInvoice)p);
					}
					this.Invoices_CACHED = true;
				}
				return _Invoices;
			}
		}

        /// <summary>
        /// Returns the certificate with the latest DateModified. The count check avoids First
        /// throwing on an empty list by returning null instead.
        /// </summary>
        public TCertificateData MostRecentCertificate
        {
            get
            {
                if (Certificates.Count>0)
                {
                    return Certificates?.OrderByDescending(c => c.DateModified)?.First();
                }
                return null;
            }
        }


        /// <summary>
        /// Loads and caches linked certificates on first read after Certificates_CACHED is cleared.
        /// </summary>
        public System.Collections.Generic.List<TCertificateData> Certificates
		{
			get 
			{ 
				if(this.Certificates_CACHED==false)
				{
					System.Collections.Generic.List<TBase> Certificates = TLinker.GetListOfLinkedObjects(typeof(TCertificateData), TLinker.eLinkDirection.ANY, this);
					this._Certificates = new System.Collections.Generic.List<TCertificateData>();
					foreach (TBase p in Certificates)
					{
						this._Certificates.Add((TCertificateData)p);
					}
					this.Certificates_CACHED = true;
				}
				return _Certificates;
			}
		}
		#endregion

		#region IHasSalesOrders Members

		/// <summary>
		/// Resetting the flag makes the next SalesOrders read reload linked sales orders.
		/// </summary>
		public void ClearSalesOrdersCachedFlag()
		{
			this.SalesOrders_CACHED = false;
		}

		/// <summary>
		/// Loads and caches linked sales orders, casting every result directly to TSalesOrder.
		/// </summary>
		public System.Collections.Generic.List<TSalesOrder> SalesOrders
		{
			get 
			{ 
				if(this.SalesOrders_CACHED==false)
				{
					System.Collections.Generic.List<TBase> SalesOrders = TLinker.GetListOfLinkedObjects(typeof(TSalesOrder), TLinker.eLinkDirection.ANY, this);
					this._SalesOrders = new System.Collections.Generic.List<TSalesOrder>();
					foreach (TBase p in SalesOrders)
					{
						this._SalesOrders.Add((TSalesOrder)p);
					}
					this.SalesOrders_CACHED = true;
				}
				return _SalesOrders;
			}
		}
		#endregion

		#region IHasQuotes Members

		/// <summary>
		/// Resets Quotes_CACHED so linked quotes are reloaded on their next read.
		/// </summary>
		public void ClearQuotesCachedFlag()
		{
			this.Quotes_CACHED = false;
		}

		#endregion
	}
}
