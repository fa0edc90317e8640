/*
 * Loads a job's own columns from a data reader and builds the date-range search criteria that job
 * lists and binding lists are fetched with. LoadDataSpecific copies each reader column whose field
 * name it recognises into the matching property. The main BuildDateRangeSearchCriteriaGroup ANDs
 * together an optional date window, an optional completion filter and an optional status-based
 * remote-hide filter. The customer overload puts a company filter in front of that group. The
 * GetList and GetXBindingList wrappers pass the built group straight to the inherited fetchers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Interfaces;
using Garrora.Search;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	public partial class XJob : XBase, IXClassifications, IHasCloudStatus, IXPreloadNotes, IPrintable, INumberedDocument
	{
		/// <summary>
		/// Chooses which date columns the window tests and which status flag hides jobs. None uses
		/// the job's own dates and adds no hide filter. Engineer uses the engineer-planning dates
		/// and the RemoteHideForEngineer flag. Customer uses the job dates and
		/// RemoteHideForCustomer.
		/// </summary>
		public enum eRemoteHideMode
		{
			None,
			Engineer,
			Customer
		}

		/// <summary>
		/// Only fields listed in nonXBaseFieldItems are read, by ordinal, so a query that selected
		/// fewer columns leaves the other properties at their current values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{ 
			foreach (FieldItem item in nonXBaseFieldItems) 
			{ 
				switch (item.FieldName)
				{
					case "JobNumber":
						// Each case passes the property's current value and the raw column value
						// to XAssignValue, and its result replaces the property.
						this.JobNumber = XAssignValue(JobNumber, dr[item.Ordinal]);
						break;
					case "Prefix":
						this.Prefix = XAssignValue(Prefix, dr[item.Ordinal]);
						break;
					case "Title":
						this.Title = XAssignValue(Title, dr[item.Ordinal]);
						break;
					case "AllDay":
						this.AllDay = XAssignValue(AllDay, dr[item.Ordinal]);
						break;
					case "Complete":
						this.Complete = XAssignValue(Complete, dr[item.Ordinal]);
						break;
					case "CompleteDate":
						this.CompleteDate = XAssignValue(CompleteDate, dr[item.Ordinal]);
						break;
					case "StartDate":
						this.StartDate = XAssignValue(StartDate, dr[item.Ordinal]);
						break;
					case "EndDate":
						this.EndDate = XAssignValue(EndDate, dr[item.Ordinal]);
						break;
					case "CallDate":
						this.CallDate = XAssignValue(CallDate, dr[item.Ordinal]);
						break;
					case "OrderRef":
						this.OrderRef = XAssignValue(OrderRef, dr[item.Ordinal]);
						break;
					case "JobRef":
						this.JobRef = XAssignValue(JobRef, dr[item.Ordinal]);
						break;
					case "StatusClassificationID":
						this.StatusClassificationID = XAssignValue(StatusClassificationID, dr[item.Ordinal]);
						break;
					case "FaultCodeClassificationID":
						this.FaultCodeClassificationID = XAssignValue(FaultCodeClassificationID, dr[item.Ordinal]);
						break;
					case "CategoryClassificationID":
						this.CategoryClassificationID = XAssignValue(CategoryClassificationID, dr[item.Ordinal]);
						break;
					case "CurrencyID":
						this.CurrencyID = XAssignValue(CurrencyID, dr[item.Ordinal]);
						break;
					case "Total":
						// The Total column lands in TotalStored, not in a property named Total.
						this.TotalStored = XAssignValue(TotalStored, dr[item.Ordinal]);
						break;
					case "Cost":
						this.Cost = XAssignValue(Cost, dr[item.Ordinal]);
						break;
					case "ExchangeRate":
						this.ExchangeRate = XAssignValue(ExchangeRate, dr[item.Ordinal]);
						break;
					case "ExchangeRateDate":
						this.ExchangeRateDate = XAssignValue(ExchangeRateDate, dr[item.Ordinal]);
						break;
					case "ActionListsCompleteStored":
						this.ActionListsCompleteStored = XAssignValue(ActionListsCompleteStored, dr[item.Ordinal]);
						break;
					case "CreatedFromDocumentID":
						this.CreatedFromDocumentID = XAssignValue(CreatedFromDocumentID, dr[item.Ordinal]);
						break;
					case "IsChargeable":
						this.IsChargeable = XAssignValue(IsChargeable, dr[item.Ordinal]);
						break;
					case "ResponsibleContactID":
						this.ResponsibleContactID = XAssignValue(ResponsibleContactID, dr[item.Ordinal]);
						break;
					case "CreatedByContactID":
						this.CreatedByContactID = XAssignValue(CreatedByContactID, dr[item.Ordinal]);
						break;
					case "Callout":
						this.Callout = XAssignValue(Callout, dr[item.Ordinal]);
						break;
					case "Carriage":
						this.Carriage = XAssignValue(Carriage, dr[item.Ordinal]);
						break;
					case "RoundItemTax":
						this.RoundItemTax = XAssignValue(RoundItemTax, dr[item.Ordinal]);
						break;
					case "CarriageTaxAmount":
						this.CarriageTaxAmount = XAssignValue(CarriageTaxAmount, dr[item.Ordinal]);
						break;
					case "CalloutTaxAmount":
						this.CalloutTaxAmount = XAssignValue(CalloutTaxAmount, dr[item.Ordinal]);
						break;
					case "CarriageTaxAmountNotRounded":
						this.CarriageTaxAmountNotRounded = XAssignValue(CarriageTaxAmountNotRounded, dr[item.Ordinal]);
						break;
					case "CalloutTaxAmountNotRounded":
						this.CalloutTaxAmountNotRounded = XAssignValue(CalloutTaxAmountNotRounded, dr[item.Ordinal]);
						break;
					case "CompanyID":
						this.CompanyID = XAssignValue(CompanyID, dr[item.Ordinal]);
						break;
					case "InvoiceCompanyID":
						this.InvoiceCompanyID = XAssignValue(InvoiceCompanyID, dr[item.Ordinal]);
						break;
					case "LocationCompanyID":
						this.LocationCompanyID = XAssignValue(LocationCompanyID, dr[item.Ordinal]);
						break;
					case "IsTemplate":
						this.IsTemplate = XAssignValue(IsTemplate, dr[item.Ordinal]);
						break;
				}
			}
		}

		/// <summary>
		/// showAll true skips the date window and complete null skips the completion filter; the
		/// result is one AND group whose items are the chosen filters.
		/// </summary>
		public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, bool? complete, eRemoteHideMode remoteHideMode = eRemoteHideMode.None)
		{
			TSearchCriteriaGroup jobCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

			if (!showAll)
			{
				// A job matches the window if any of these OR'd alternatives holds: its start is
				// in range, its end is in range, or it spans the whole range.
				TSearchCriteriaGroup dateCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				if (remoteHideMode == eRemoteHideMode.Engineer)
				{
					dateCriteria.Items.Add(new TSearchCriteriaItem("Engineer Start Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|StartDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date)); 
					dateCriteria.Items.Add(new TSearchCriteriaItem("Engineer End Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|EndDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
				}
				else
				{
					// Both bounds use .Date, so times of day are dropped; a from time of 14:00 on
					// day 10 becomes midnight of day 10.
					dateCriteria.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
					dateCriteria.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));					
				}

				// Catches jobs that begin before the window and end after it, which neither
				// BETWEEN item matches; for example, a job from day 1 to day 20 against a window
				// from day 5 to day 10.
				var dateCrossOverCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				if (remoteHideMode == eRemoteHideMode.Engineer)
				{
					dateCrossOverCriteria.Items.Add(new TSearchCriteriaItem("Engineer Start Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
					dateCrossOverCriteria.Items.Add(new TSearchCriteriaItem("Engineer End Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|EndDate", eSearchOperator.MORE_THAN, toDate.Date));
				}
				else
				{
					dateCrossOverCriteria.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
					dateCrossOverCriteria.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.MORE_THAN, toDate.Date));
				}

				dateCriteria.Items.Add(dateCrossOverCriteria);

				// With this setting on, three more alternatives admit jobs that lack dates: a
				// start before the window with no end, no start with an end after the window, and
				// no dates at all. A job with one date missing and the other inside the window
				// already matches a BETWEEN item.
				if (Settings.General.ShowNullDatesInGrids)
				{
					var startNullCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
					if (remoteHideMode == eRemoteHideMode.Engineer)
					{
						startNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer Start Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
						startNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer End Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|EndDate", eSearchOperator.IS, null));
					}
					else
					{
						startNullCriteria.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
						startNullCriteria.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.IS, null));
					}
					dateCriteria.Items.Add(startNullCriteria);

					var endNullCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
					if (remoteHideMode == eRemoteHideMode.Engineer)
					{
						endNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer Start Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|StartDate", eSearchOperator.IS, null));
						endNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer End Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|EndDate", eSearchOperator.MORE_THAN, toDate.Date));
					}
					else
					{
						endNullCriteria.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.IS, null));
						endNullCriteria.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.MORE_THAN, toDate.Date));
					}
					dateCriteria.Items.Add(endNullCriteria);

					var allNullCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
					if (remoteHideMode == eRemoteHideMode.Engineer)
					{
						allNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer Start Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|StartDate", eSearchOperator.IS, null));
						allNullCriteria.Items.Add(new TSearchCriteriaItem("Engineer End Date|(datetime)|_ENGINEERPLANNING_EngineerPlanning|EndDate", eSearchOperator.IS, null));
					}
					else
					{
						allNullCriteria.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.IS, null));
						allNullCriteria.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.IS, null));
					}
					dateCriteria.Items.Add(allNullCriteria);
				}

				// The whole OR group becomes a single AND term, so it narrows the other filters
				// rather than widening them.
				jobCriteria.Items.Add(dateCriteria);
			}

			if (complete != null)
			{
				// Added only when complete has a value, so null returns both complete and open
				// jobs.
				jobCriteria.Items.Add(new TSearchCriteriaItem("Complete|(bool)|Job|Complete|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, complete.Value));
			}

			if (remoteHideMode != eRemoteHideMode.None)
			{
				// Any mode other than Customer (here only Engineer) reads the engineer flag; the
				// caption repeats the field name as both label and column.
				var field = remoteHideMode == eRemoteHideMode.Customer ? "RemoteHideForCustomer" : "RemoteHideForEngineer";
				var caption = field + "|(bool)|_STATUS_Classification|" + field;

				// Either a null status classification ID or a false hide flag lets the job
				// through.
				var remoteHideCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				remoteHideCriteriaGroup.Items.Add(new TSearchCriteriaItem("ID|(bool)|_STATUS_Classification|ID", eSearchOperator.IS, null));
				remoteHideCriteriaGroup.Items.Add(new TSearchCriteriaItem(caption, eSearchOperator.EQUALS, false));

				jobCriteria.Items.Add(remoteHideCriteriaGroup);
			}

			// Reached only with showAll true, complete null and mode None; the empty AND group
			// then gets a MAGIC_ALL item instead.
			if (jobCriteria.Items.Count == 0)
			{
				//check for magic all
				jobCriteria.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
			}

			return jobCriteria;
		}

		/// <summary>
		/// Both branches add the same CompanyID filter. When showAll is false, the main overload's
		/// date group is nested as another AND term, with complete null and the default None mode,
		/// so no completion or hide filter applies.
		/// </summary>
		public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, int custid)
		{
			var jobCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			if (showAll)
			{
				jobCriteria.Items.Add(new TSearchCriteriaItem("Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON",
					eSearchOperator.EQUALS, custid));
			}
			else
			{
				jobCriteria.Items.Add(new TSearchCriteriaItem("Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON",
					eSearchOperator.EQUALS, custid));
				jobCriteria.Items.Add(BuildDateRangeSearchCriteriaGroup(false, fromDate, toDate, null));
			}

			return jobCriteria;
		}

		public List<XJob> GetList(bool showAll, DateTime fromDate, DateTime toDate, bool? complete, List<string> requiredProperties, eRemoteHideMode remoteHideMode)
		{
			// Only this wrapper forwards complete and remoteHideMode; the binding-list wrappers
			// below use complete null and mode None.
			return GetList<XJob>(requiredProperties, BuildDateRangeSearchCriteriaGroup(showAll, fromDate, toDate, complete, remoteHideMode), "", null);
		}

		public XBindingList<XJob> GetXBindingList(bool showAll, DateTime fromDate, DateTime toDate, List<string> requiredProperties)
		{
			return GetXBindingList<XJob>(requiredProperties, BuildDateRangeSearchCriteriaGroup(showAll, fromDate, toDate, null), null, null);
		}

		public XBindingList<XJob> GetXBindingList(int customerID, bool showAll, DateTime fromDate, DateTime toDate, List<string> requiredProperties)
		{
			// Filters by customer through the int overload, which adds the CompanyID term whatever
			// showAll is.
			return GetXBindingList<XJob>(requiredProperties, BuildDateRangeSearchCriteriaGroup(showAll, fromDate, toDate, customerID), null, null);
		}
	}
}
