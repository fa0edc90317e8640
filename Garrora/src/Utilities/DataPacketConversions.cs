/*
 * Two groups of static helpers over the data layer. RateLinkUtils builds the rate links that apply
 * for a contact, drops archived ones, orders them by rate type and classification, and prices a
 * duration against one link's charge or cost rate. DateUpdater reads the lists of twenty entity
 * types and moves each property marked GarroraDemoDate into the current month and year. It then
 * saves the records that changed and reports progress table by table through an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Utilities
{
	public class RateLinkUtils
	{
		/// <summary>
		/// Each side, charge and cost, comes from exactly one source. That source is the contact's
		/// own rate links when the matching engineer-rate setting is on, and existingRateLinks
		/// otherwise. With both settings on, existingRateLinks is ignored; with both off, the
		/// contact is never read.
		/// </summary>
		public static List<TRateLink> GetEffectiveRates(int ContactID, List<TRateLink> existingRateLinks)
		{
			var rateLinks = new List<TRateLink>();

			if(Settings.Rates.Settings.ChargeUseEngineerRate || Settings.Rates.Settings.CostUseEngineerRate)
				try
				{
					// A missing contact is swallowed below, so the contact's side contributes
					// nothing.
					var contact = new TContact(ContactID, TBase.eReadOptions.Any_USE_WITH_CARE);
					TRate.AddEffectiveRate(rateLinks, contact.RateLinks,
						Settings.Rates.Settings.ChargeUseEngineerRate, Settings.Rates.Settings.CostUseEngineerRate);
				}
				catch(Core.Exceptions.RecordNotFoundException) { }

			// The flags are negated so this call fills only the sides the contact did not supply.
			if(!Settings.Rates.Settings.ChargeUseEngineerRate || !Settings.Rates.Settings.CostUseEngineerRate)
				TRate.AddEffectiveRate(rateLinks, existingRateLinks, !Settings.Rates.Settings.ChargeUseEngineerRate, !Settings.Rates.Settings.CostUseEngineerRate);

			// remove any archived rates
			for(var i = rateLinks.Count - 1; 0 <= i; i--)
			{
				// Walking backwards lets RemoveAt run without shifting entries not yet visited. A
				// link is removed if either of its rates is archived; null entries are kept.
				var removeMe = false;
				TRateLink item = rateLinks[i];
				if(item != null)
				{
					if(item.CostRate != null && item.CostRate.Archived)
						removeMe = true;
					if(item.ChargeOutRate != null && item.ChargeOutRate.Archived)
						removeMe = true;
				}

				if(removeMe)
					rateLinks.RemoveAt(i);
			}

			return RateLinkUtils.OrderedRates(rateLinks);
		}

		/// <summary>
		/// Concatenates work, travel, mileage and callout rates in that order, each group sorted by
		/// classification order. OrderBy is stable, so ties keep their input order. Links of any
		/// other rate type are left out, and a null list gives null.
		/// </summary>
		public static List<TRateLink> OrderedRates(List<TRateLink> rates)
		{
			if(rates != null)
			{
				return rates.Where(rl => rl.RateType == TRate.eRateType.WorkRate).OrderBy(rl => rl.Classification.Order).Concat(
						rates.Where(rl => rl.RateType == TRate.eRateType.TravelRate).OrderBy(rl => rl.Classification.Order)).Concat(
						rates.Where(rl => rl.RateType == TRate.eRateType.MileageRate).OrderBy(rl => rl.Classification.Order)).Concat(
						rates.Where(rl => rl.RateType == TRate.eRateType.CalloutCharge).OrderBy(rl => rl.Classification.Order)
					).ToList();
			}

			return null;
		}

		/// <summary>
		/// The first FirstX units are billed as one block priced FirstXRate, prorated when duration
		/// is shorter. Every unit beyond the block is billed at Rate. Example: FirstX 1, FirstXRate
		/// 60, Rate 40 and duration 2.5 give 60*1/1 + 40*1.5 = 120; duration 0.5 gives 60*0.5/1 =
		/// 30.
		/// </summary>
		public static decimal GetRateTotal(TRateLink link, decimal duration, decimal? markup, bool isCharge)
		{
			decimal result = 0M;

			if(isCharge)
			{
				decimal invoicedUnits = duration - link.EffectiveChargeOutRate.FirstX;

				if(invoicedUnits < 0M)
					invoicedUnits = 0M;

				decimal unitsForFirstX = link.EffectiveChargeOutRate.FirstX;

				if(duration < link.EffectiveChargeOutRate.FirstX)
					unitsForFirstX = duration;

				// A zero FirstX skips the block term, which would otherwise divide by zero.
				if(link.EffectiveChargeOutRate.FirstX == 0)
					result = Rounding.Round(link.EffectiveChargeOutRate.Rate * invoicedUnits);
				else
					result = Rounding.Round(link.EffectiveChargeOutRate.FirstXRate * unitsForFirstX / link.EffectiveChargeOutRate.FirstX + link.EffectiveChargeOutRate.Rate * invoicedUnits);
			}
			else
			{
				decimal invoicedUnits = duration - link.EffectiveCostRate.FirstX;

				if(invoicedUnits < 0M)
					invoicedUnits = 0M;

				decimal unitsForFirstX = link.EffectiveCostRate.FirstX;

				if(duration < link.EffectiveCostRate.FirstX)
					unitsForFirstX = duration;

				if(link.EffectiveCostRate.FirstX == 0)
					result = Rounding.Round(link.EffectiveCostRate.Rate * invoicedUnits);
				else
					result = Rounding.Round(link.EffectiveCostRate.FirstXRate * unitsForFirstX / link.EffectiveCostRate.FirstX + link.EffectiveCostRate.Rate * invoicedUnits);
			}

			// Markup is a percentage added after rounding, so 10 turns 120 into 132 and the sum is
			// not rounded again.
			if(markup != null)
				result += result * ((decimal)markup / 100M);

			return result;
		}
	}

	/// <summary>
	/// Sets the dates within the database to their new current values - effectively making today seem more recent
	/// </summary>
	public static class DateUpdater
	{
		#region Private Variables

		/// <summary>
		/// Captured once when the type is first used, so a run that crosses a month end keeps the
		/// starting month and year.
		/// </summary>
		private static readonly int TodaysMonth = DateTime.Now.Month;
		private static readonly int TodaysYear = DateTime.Now.Year;
		private const int MonthsInYear = 12;

		#endregion

		#region Public Delegates

		/// <summary>
		/// Called to report to the main form on what exactly is being worked on
		/// </summary>
		/// <param name="text">The text to display in a label</param>
		public delegate void UpdateDemoDateStatusDelegate(string text);

		#endregion

		#region Public Methods

		/// <summary>
		/// Work through the database and change dates to new current dates
		/// </summary>
		/// <param name="status">Callback to update the GUI with the current table being worked on</param>
		public static void UpdateDemoDates(UpdateDemoDateStatusDelegate status)
		{
			// Every list is read before the first record is saved; the tables are then updated one
			// by one in the order below.
			List<TJob> jobs = TJob.GetList();
			List<TInvoice> invoices = TInvoice.GetList();
			List<TSalesOrder> salesOrders = TSalesOrder.GetList();
			List<TContract> contracts = TContract.GetList();
			List<TQuote> quotes = TQuote.GetList();
			List<TPurchaseOrder> purchaseOrders = TPurchaseOrder.GetList();
			List<TPurchaseInvoice> purchaseInvoices = TPurchaseInvoice.GetList();
			List<TProject> projects = TProject.GetList();
			List<TCredit> credits = TCredit.GetList();
			List<TPurchaseCredit> purchaseCredits = TPurchaseCredit.GetList();
			List<TServiceIncident> serviceIncidents = TServiceIncident.GetList();
			List<TContractVisit> contractVisits = TContractVisit.GetList();
			List<TIncidentItem> incidentItems = TIncidentItem.GetList();
			List<TJobItem> jobItems = TJobItem.GetList();
			List<TInvoiceItem> invoiceItems = TInvoiceItem.GetList();
			List<TCreditItem> creditItems = TCreditItem.GetList();
			List<TQuoteItem> quoteItems = TQuoteItem.GetList();
			List<TSalesOrderItem> salesorderItems = TSalesOrderItem.GetList();
			List<TDiary> diaries = TDiary.GetList();
			List<TEngineerPlanning> engineerPlanning = TEngineerPlanning.GetList();

			// status may be null; each label is sent just before its table is processed.
			if(status != null) status("Job Sheets");
			Update(jobs);
			if(status != null) status("Invoices");
			Update(invoices);
			if(status != null) status("Sales Orders");
			Update(salesOrders);
			if(status != null) status("Contracts");
			Update(contracts);
			if(status != null) status("Quotes");
			Update(quotes);
			if(status != null) status("Purchase Orders");
			Update(purchaseOrders);
			if(status != null) status("Purchase Invoices");
			Update(purchaseInvoices);
			if(status != null) status("Projects");
			Update(projects);
			if(status != null) status("Sales Credits");
			Update(credits);
			if(status != null) status("Purchase Credits");
			Update(purchaseCredits);
			if(status != null) status("Service Incidents");
			Update(serviceIncidents);
			if(status != null) status("Contract Visits");
			Update(contractVisits);
			if(status != null) status("Incident Items");
			Update(incidentItems);
			if(status != null) status("Job Items");
			Update(jobItems);
			if(status != null) status("Invoice Items");
			Update(invoiceItems);
			if(status != null) status("Sales Credit Items");
			Update(creditItems);
			if(status != null) status("Quote Items");
			Update(quoteItems);
			if(status != null) status("Sales Order Items");
			Update(salesorderItems);
			if(status != null) status("Diary");
			Update(diaries);
			if(status != null) status("Engineer Planning");
			Update(engineerPlanning);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// monthsToAdd reduces to TodaysMonth - date.Month and yearsToAdd to TodaysYear -
		/// date.Year, so the result lands in the current month and year. It keeps the time of day
		/// and the day of month, which AddYears and AddMonths clamp to the target month's length.
		/// Example: with today in month 5, a date in month 3 gets (12-3)-(12-5) = 2 months added.
		/// </summary>
		private static DateTime GetNewDate(DateTime date)
		{
			int monthsToAdd = (MonthsInYear - date.Month) - (MonthsInYear - TodaysMonth);
			int yearsToAdd = TodaysYear - date.Year;

			date = date.AddYears(yearsToAdd);
			date = date.AddMonths(monthsToAdd);

			return date;
		}

		/// <summary>
		/// Only properties marked GarroraDemoDate are shifted.
		/// </summary>
		private static void Update<T>(IEnumerable<T> baseObjects)
			where T: TBase
		{
			// Attributes are looked up on the static type T, inherited ones included; properties
			// that exist only on a subclass of T are not seen.
			var propertyInfos = typeof(T).GetProperties().Where(o => o.GetCustomAttributes(typeof(GarroraDemoDate), true).Length > 0).ToArray();

			foreach(var baseObject in baseObjects)
			{
				baseObject.UsePrivilegesForThisObject = false;
				baseObject.UseLockingForThisObject = false;

				foreach(var propertyInfo in propertyInfos)
				{
					DateTime? oldDate;

					try
					{
						// Reads the value as a nullable date; the catch retries the read with a
						// plain DateTime cast. A null value leaves the property untouched.
						oldDate = (DateTime?)propertyInfo.GetValue(baseObject, null);
					}
					catch
					{
						oldDate = (DateTime)propertyInfo.GetValue(baseObject, null);
					}

					if(oldDate != null)
					{
						var newDate = GetNewDate((DateTime)oldDate);

						propertyInfo.SetValue(baseObject, newDate, null);
					}
				}

				// Only changed objects are saved. A validation or not-found failure cancels that
				// object's edits and moves on; any other exception ends the whole run.
				if(baseObject.SomethingChanged)
				{
					try
					{
						baseObject.Update();
					}
					catch(Core.Exceptions.GarroraValidationException)
					{
						baseObject.Cancel();
					}
					catch(Core.Exceptions.RecordNotFoundException)
					{
						baseObject.Cancel();
					}
				}
			}
		}

		#endregion
	}
}
