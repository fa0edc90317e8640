/*
 * Holds one job line loaded from the database and turns it into report and list columns.
 * LoadDataSpecific copies the line's own columns into private-setter properties.
 * BuildResultSpecific attaches the related records: the job, engineer contact, supplier, preferred
 * location, product allocation, job notes, and the purchase-order, purchase-invoice and invoice
 * linker lists. Nearly every other member is a read-only value computed from those two sources.
 * These include pass-throughs to the job with empty fallbacks, amounts formatted in the job's
 * currency or converted to the default currency, and tiered work, travel and mileage totals.
 * Several values are cached behind _CACHED flags on first read and never reset within this class,
 * so loading has to finish before they are first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Garrora.Data.X.Interfaces;
using Garrora.Search;
using Garrora.ReportClasses;
using Garrora.Utilities;

using Core;

namespace Garrora.Data.X
{
	/// <summary>
	/// Every stored column is exposed through a property whose setter is private and is assigned
	/// only in LoadDataSpecific. Related records come through foreign-key properties read in
	/// BuildResultSpecific. Everything else is derived on read from those two sets, so adding a
	/// stored value means adding both the property and its case in LoadDataSpecific.
	/// </summary>
	public class XJobItem : XBase, IXItemHasStockAllocations, IXPreloadNotes
	{
		public bool UsingStoredCostTotal = false;

		#region XRunReport
		/// <summary>
		/// Forwards every argument unchanged to the generic RunReport overload, supplying XJobItem
		/// as the type argument so report rows are built as instances of this class rather than of
		/// the base type.
		/// </summary>
		public override IList RunReport(ReportClasses.TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XJobItem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}
		#endregion
		#region Fields needed by framework to work - CANNOT BE REMOVED
		/// <summary>
		/// The table name is not written here but taken from the metadata registered under
		/// typeof(TJobItem), so changing that metadata entry changes which table this class reads.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TJobItem)].DatabaseTable;
			}
		}
		/// <summary>
		/// Returns a new TJobItemSearch on every call, so no search state is shared between
		/// callers.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return new TJobItemSearch();
		}
		#endregion
		#region Classification

		/// <summary>
		/// Exposes the job's classification container on the item. It is null whenever Job is not
		/// loaded, which can happen because Job is joined with a LEFT join and the NONE_UseWithCare
		/// read option.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.JobSheet, "Jobsheet")]
		[XPropertyDependency("Job", "ClassificationContainer")]
		public TClassificationContainer JobClassificationContainer
		{
			get
			{
				if (Job != null)
				{
					return Job.ClassificationContainer;
				}
				return null;
			}
		}
		#endregion
	
	

		#region New property names for WorkTimes
		/// <summary>
		/// The start time is returned only when ItemType is exactly "TIME" (the comparison is
		/// case-sensitive). Every other type, including a null ItemType, yields null, so material
		/// and misc rows show a blank instead of whatever StartTime was loaded.
		/// </summary>
		[GarroraReportOptions(true, false, "Start Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
		[XPropertyDependency("this", "ItemType", "StartTime")]
		public DateTime? StartTime_Display
		{
			get
			{
				if (ItemType != "TIME")
					return null;
				return StartTime;
			}
		}
		/// <summary>
		/// Follows the same rule as StartTime_Display: EndTime is surfaced only for "TIME" lines
		/// and is null for all other item types.
		/// </summary>
		[GarroraReportOptions(true, false, "End Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
		[XPropertyDependency("this", "ItemType", "EndTime")]
	 
	     public DateTime? EndTime_Display
		{
			get
			{
				if (ItemType != "TIME")
					return null;
				return EndTime;
			}
		}
		#endregion
		#region Job/Property pass through properties
		#region Item Stuff
		/// <summary>
		/// Filled from the PartRef column by its case in LoadDataSpecific. Nothing else in this
		/// class assigns it.
		/// </summary>
		[GarroraReportOptions(true, true, "Part Ref")]
		[XGroupable]
		[XField("PartRef")]
		public string PartRef{ get; private set;}

		/// <summary>
		/// Backing store for Notes. The precache attribute keys the list on JobID together with the
		/// literal "[Job]", the same pair Notes_FORPRELOAD joins on, so the list carries the notes
		/// attached to the parent job rather than to this line.
		/// </summary>
		private List<XNote> _Notes = default(List<XNote>);
		[XPrecachedListProperty("JobID", "[Job]")]
		public List<XNote> Notes
		{
			get { return _Notes; }
			private set { _Notes = value; }
		}
		/// <summary>
		/// Left-joins the Note table where the note's ForeignID equals this line's JobID and its
		/// ForeignTable equals the literal [Job], reading only active notes. BuildResultSpecific
		/// reads this list by its property name, so the two must stay in step.
		/// </summary>
		[XForeignKey("Note", "ForeignID|ForeignTable", "JobID|#LITERAL_STRING#[Job]", eXReadOption.Active, eXJoinType.LEFT, "")]
		public List<XNote> Notes_FORPRELOAD{ get; private set; }
		/// <summary>
		/// The value is a constant false. What this property contributes is its dependency
		/// attribute, which names the note columns ForeignID, Notes_PlainText, PropertyName,
		/// DateAdded and CreatedByUserName as needed through Notes_FORPRELOAD.
		/// </summary>
		[XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
		public bool Notes_FORPRELOAD_Thing { get { return false; } }

		/// <summary>
		/// Shared by the three plain-text note properties and passed by reference to
		/// XBase.BuildNote. Whatever BuildNote records in it on the first call is therefore seen by
		/// the later calls for the other two note kinds on the same instance.
		/// </summary>
		private bool Notes_Sorted = false;
		/// <summary>
		/// Cached result for JobDescription_PlainText, built once per instance together with the
		/// flag below.
		/// </summary>
		private string _JobDescription_PlainText = default(string);
		private bool JobDescription_PlainText_CACHED = false;
		[GarroraReportOptions(true, true, "Job Work To Be Done (Plain Text)")]
		[XPropertyDependency("this", "Notes", "JobID")]
		[XPropertyDependency("Job", "UseTimestampOnNotesAndDescription")]
		public string JobDescription_PlainText
		{
			get
			{
				// The text is built on the first read and then served from the cache. Later
				// changes to Notes or Job on this instance are not reflected, because the flag is
				// never cleared in this class.
				if (JobDescription_PlainText_CACHED == false)
				{
					// Without a loaded job the text is left empty.
					_JobDescription_PlainText = Job == null ? "" : XBase.BuildNote(Notes, Job.UseTimestampOnNotesAndDescription, "WorkToBeDone", ref Notes_Sorted);
					JobDescription_PlainText_CACHED = true;
				}
				return _JobDescription_PlainText;
			}
		}

		/// <summary>
		/// Cached result and flag for the actual-work-done text. It uses the same pattern as the
		/// description but passes the "ActualWorkDone" key to BuildNote.
		/// </summary>
		private string _JobActualWorkDone_PlainText = default(string);
		private bool JobActualWorkDone_PlainText_CACHED = false;
		[GarroraReportOptions(true, true, "Job Actual Work Done (Plain Text)")]
		[XPropertyDependency("this", "Notes", "JobID")]
		[XPropertyDependency("Job", "UseTimestampOnNotesAndDescription")]
		public string JobActualWorkDone_PlainText
		{
			get
			{
				// When Job is null, an empty string is cached and the flag is set, so a Job
				// attached later would not change the result.
				if (JobActualWorkDone_PlainText_CACHED == false)
				{
					_JobActualWorkDone_PlainText = Job == null ? "" : XBase.BuildNote(Notes, Job.UseTimestampOnNotesAndDescription, "ActualWorkDone", ref Notes_Sorted);
					JobActualWorkDone_PlainText_CACHED = true;
				}
				return _JobActualWorkDone_PlainText;
			}
		}

		/// <summary>
		/// Cached result and flag for the general job notes text, built through BuildNote with the
		/// "Notes" key.
		/// </summary>
		private string _JobNotes_PlainText = default(string);
		private bool JobNotes_PlainText_CACHED = false;
		[GarroraReportOptions(true, true, "Job Notes (Plain Text)")]
		[XPropertyDependency("this", "Notes", "JobID")]
		[XPropertyDependency("Job", "UseTimestampOnNotesAndDescription")]
		public string JobNotes_PlainText
		{
			get
			{
				// Same first-read cache as the two properties above. All three read the shared
				// Notes list and the job's UseTimestampOnNotesAndDescription setting, differing
				// only in the key string passed to BuildNote.
				if (JobNotes_PlainText_CACHED == false)
				{
					_JobNotes_PlainText = Job == null ? "" : XBase.BuildNote(Notes, Job.UseTimestampOnNotesAndDescription, "Notes", ref Notes_Sorted);
					JobNotes_PlainText_CACHED = true;
				}
				return _JobNotes_PlainText;
			}
		}

		/// <summary>
		/// The Job foreign key matches on ID = JobID, and the note join matches ForeignID against
		/// JobID as well, so this value links the line to both its job and the job's notes.
		/// </summary>
		[XField("JobID")]
		public int JobID { get; private set; }

		/// <summary>
		/// Matched against the IDs in Job.ItemGroups by ItemGroupQty and ItemGroupName to find the
		/// group this line belongs to.
		/// </summary>
		[XField("GroupID")]
		public int GroupID { get; private set; }

		/// <summary>
		/// "TIME" lines get an empty string. Other lines use the job currency's DisplayFormat when
		/// both Job and Job.Currency are loaded, and otherwise the default decimal ToString.
		/// </summary>
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "Price")]
		[GarroraReportOptions(true, false, "Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string PriceFormatted
		{
			get
			{
				string fl = "";

				if (this.ItemType == "TIME")
				{
					return fl;
				}
				if (Job != null && Job.Currency != null)
				{
					fl = Price.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = Price.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Formats Total minus CostTotal, for example 200 - 150 = 50. The unformatted difference is
		/// computed first and replaced when a job currency format is available. Unlike
		/// PriceFormatted there is no ItemType check, so "TIME" lines show a profit as well.
		/// </summary>
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "Total", "CostTotal")]
		[GarroraReportOptions(true, false, "Profit", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string ProfitFormatted
		{
			get
			{
				string fl = "";
				fl = (Total - CostTotal).ToString();
				if (Job != null && Job.Currency != null)
				{
					fl = (Total - CostTotal).ToString(Job.Currency.DisplayFormat);
				}
				return fl;
			}
		}



		/// <summary>
		/// Converts Total minus CostTotal with the job's CurrencyID and ExchangeRate as the first
		/// pair and the default currency's ID and ExchangeRate as the second. Without a job, the
		/// raw difference is returned. DefaultCurrency has to be populated whenever Job is, since
		/// its members are read in that branch.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "Total", "CostTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Profit (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal ProfitNativeCurrency
		{
			get
			{
				decimal dd = (Total - CostTotal);
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(Total - CostTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}
		/// <summary>
		/// Returns an empty string when Total is zero so the division below is never by zero.
		/// Otherwise, for example, Total 200 and CostTotal 150 give (50 / 200) * 100 = 25, passed
		/// through Rounding.Round with 2 and suffixed with "%". A cost above the total gives a
		/// negative margin.
		/// </summary>
		[GarroraReportOptions(true, false, "Profit Margin (%)", GarroraReportOptions.eDisplayFormat.Percent)]
		[XPropertyDependency("this", "Total", "CostTotal")]
		public string ProfitMarginPercent
		{
			get
			{
				string dd = "";
				if (Total == 0)
				{
					return dd;
				}
				dd = Rounding.Round((((Total - CostTotal) / Total) * 100), 2).ToString() + "%";
				return dd;
			}
		}


		/// <summary>
		/// Base amount for MarkupAmount and DiscountAmount, and shown by PriceFormatted for
		/// non-"TIME" lines.
		/// </summary>
		[XField("Price")]
		public decimal Price { get; private set; }

		/// <summary>
		/// Treated as a signed percentage by the properties below. A positive value is a markup and
		/// a negative value a discount, so 25 means +25% and -10 means a 10% discount.
		/// </summary>
		[XField("Markup")]
		public decimal Markup { get; private set; }

		/// <summary>
		/// Divides a positive Markup by 100 so the Percent display format receives a fraction: 25
		/// becomes 0.25. Zero or negative markups return null, leaving discounts to
		/// DiscountPercentFormatted.
		/// </summary>
		[XPropertyDependency("this", "Markup")]
		[GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal? MarkupPercentFormatted
		{
			get
			{
				if (Markup > 0)
					return Markup / 100;
				else
					return null;
			}
		}
		/// <summary>
		/// Built from a negative Markup by negating it and dividing by 100, so -10 becomes 0.10.
		/// Any Markup of zero or above returns null.
		/// </summary>
		[XPropertyDependency("this", "Discount")]
		[GarroraReportOptions(true, false, "Discount", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal? DiscountPercentFormatted
		{
			get
			{
				if (Markup < 0)
					return -Markup / 100;
				else
					return null;
			}
		}


		/// <summary>
		/// Only "MATERIAL" lines get a formatted markup amount. Every other type gets an empty
		/// string, and the job currency format is used when available.
		/// </summary>
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "MarkupAmount", "ItemType")]
		[GarroraReportOptions(true, false, "Markup Amount", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string MarkupAmountFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "MATERIAL")
				{
					return fl;
				}
				if (Job != null && Job.Currency != null)
				{
					fl = MarkupAmount.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = MarkupAmount.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Mirrors MarkupAmountFormatted for the discount amount: "MATERIAL" lines only, job
		/// currency format when available, default ToString otherwise.
		/// </summary>
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "DiscountAmount", "ItemType")]
		[GarroraReportOptions(true, false, "Discount Amount", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string DiscountAmountFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "MATERIAL")
				{
					return fl;
				}
				if (Job != null && Job.Currency != null)
				{
					fl = DiscountAmount.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = DiscountAmount.ToString();
				}
				return fl;
			}
		}




		/// <summary>
		/// Price times Markup divided by 100, passed through Rounding.Round. For example, Price 80
		/// and Markup 25 give 20. Zero or negative Markup returns 0, so at most one of MarkupAmount
		/// and DiscountAmount is non-zero.
		/// </summary>
		[XPropertyDependency("this", "Price", "Markup")]
		public decimal MarkupAmount
		{
			get
			{
				if (Markup > 0)
				{
					return (Rounding.Round((Price * Markup) / 100));
				}
				return 0;
			}
		}
		/// <summary>
		/// Uses the negated Markup so the result is positive: Price 80 and Markup -10 give 80 * 10
		/// / 100 = 8 before rounding. Zero or positive Markup returns 0.
		/// </summary>
		[XPropertyDependency("this", "Price", "Markup")]
		public decimal DiscountAmount
		{
			get
			{
				if (Markup < 0)
				{
					return (Rounding.Round((Price * -Markup) / 100));
				}
				return 0;
			}
		}
		


		/// <summary>
		/// Blank for "TIME" lines. Otherwise CostEach is formatted with the job currency's
		/// DisplayFormat, or with the default ToString when no job currency is loaded.
		/// </summary>
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "CostEach", "ItemType")]
		[GarroraReportOptions(true, false, "Cost Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string CostEachFormatted
		{
			get
			{
				string fl = "";

				if (this.ItemType == "TIME")
				{
					return fl;
				}
				if (Job != null && Job.Currency != null)
				{
					fl = CostEach.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = CostEach.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Converts only when Job, Job.Currency and DefaultCurrency are all present, and passes
		/// Job.Currency.ID rather than Job.CurrencyID as the source currency. If any of the three
		/// is missing, CostEach is returned unconverted.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate")]
		[XPropertyDependency("this", "CostEach", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Cost Each (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal CostEachNativeCurrency
		{
			get
			{
				if (Job != null && Job.Currency != null && DefaultCurrency != null)
				{
					return Utils.ConvertBetweenExchangeRates(CostEach, Job.Currency.ID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return CostEach;
			}
		}

		/// <summary>
		/// Loaded from the CostEach column. CostEachFormatted and CostEachNativeCurrency both
		/// derive from it.
		/// </summary>
		[XField("CostEach")]
		public decimal CostEach { get; private set; }

		/// <summary>
		/// Non-"TIME" lines return null, so only time lines supply a value to this hours column and
		/// to the aggregates declared on it.
		/// </summary>
		[XPropertyDependency("this", "HoursDurationDecimal", "ItemType")]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, true, "Hours")]
		public decimal? HoursDurationDecimal_Display
		{
			get
			{
				if (ItemType != "TIME")
					return null;
				return HoursDurationDecimal;
			}
		}
		/// <summary>
		/// Hours for the line. This is the input split into first-tier and normal-tier durations
		/// for both the work charge-out and the work cost totals.
		/// </summary>
		[XField("HoursDurationDecimal")]
		public decimal HoursDurationDecimal { get; private set; }
		#endregion
		#region Job
		/// <summary>
		/// Passes the job's formatted callout through, or an empty string when no job is loaded.
		/// </summary>
		[XPropertyDependency("Job", "CalloutFormatted")]
		[GarroraReportOptions(true, false, "Job Callout", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string JobCalloutFormatted
		{
			get
			{
				if (Job != null)
				{
					return Job.CalloutFormatted;
				}
				return "";
			}
		}

		/// <summary>
		/// Returns null rather than zero when no job is loaded, so a missing job can be told apart
		/// from a zero callout.
		/// </summary>
		[XPropertyDependency("Job", "CalloutNativeCurrency")]
		[GarroraReportOptions(true, false, "Job Callout (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal? JobCalloutNativeCurrency
		{
			get
			{
				if (Job != null)
				{
					return Job.CalloutNativeCurrency;
				}
				return null;
			}
		}

		#endregion

		#region New versions of old properties
		/// <summary>
		/// Total is treated as a job-currency amount and converted to the default currency using
		/// the job's CurrencyID and ExchangeRate. Without a job, Total is returned as is. Every
		/// other *NativeCurrency total below follows this same pattern.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "Total", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal TotalNativeCurrency
		{
			get
			{
				decimal dd = Total;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(Total, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}


		#region Direct Compatibility PROPERTIES
		/// <summary>
		/// Formats Total for every item type, with the job currency's DisplayFormat when Job and
		/// Job.Currency are loaded and the default ToString otherwise.
		/// </summary>
		[XPropertyDependency("this", "Total")]
		[XPropertyDependency("Job", "Currency")]
		[GarroraReportOptions(true, false, "Total (Job Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string TotalFormatted
		{
			get
			{
				if (Job != null && Job.Currency != null)
				{
					return Total.ToString(Job.Currency.DisplayFormat);
				}
				return Total.ToString();
			}
		}
		/// <summary>
		/// Treated as an amount in the job's currency, since the native-currency properties convert
		/// it from Job.CurrencyID.
		/// </summary>
		[XField("Total")]
		public decimal Total { get; private set; }
		/// <summary>
		/// On "MATERIAL" lines, a true value lets CostTotal replace the stored cost with the sum of
		/// the linked purchase-order items that pass validation.
		/// </summary>
		[XField("CostFromPOItem")]
		public bool CostFromPOItem { get; private set; }
		/// <summary>
		/// Joined with a LEFT join on ID = JobID. The pass-throughs below check it before use and
		/// fall back to "", 0, false or null.
		/// </summary>
		[XForeignKey("Job", "ID", "JobID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public XJob Job { get; private set; } //USE WITH CARE, MAY BE NULL

		/// <summary>
		/// Returns 0 when no job is loaded, which cannot be told apart from a job actually numbered
		/// 0.
		/// </summary>
		[XPropertyDependency("Job", "JobNumber")]
		[GarroraReportOptions(true, true, "Job Number")]
		[XGroupable]
		public int JobNumber
		{
			get
			{
				if (Job != null)
				{
					return Job.JobNumber;
				}
				return 0;
			}
		}
		/// <summary>
		/// Empty string when no job is loaded. Otherwise it is whatever Job.FullJobNumber holds.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Number (prefixed)")]
		[XPropertyDependency("Job", "FullJobNumber")]
		[XGroupable]
		public string FullJobNumber
		{
			get
			{
				if (Job != null)
				{
					return Job.FullJobNumber;
				}
				return "";
			}
		}
		[XPropertyDependency("Job", "Prefix")]
		[GarroraReportOptions(true, false, "Job Prefix")]
		[XGroupable]
		public string JobPrefix
		{
			get
			{
				if (Job != null)
				{
					return Job.Prefix;
				}
				return "";
			}
		}
		[XPropertyDependency("Job", "CompanyName")]
		[GarroraReportOptions(true, false, "Customer")]
		[XGroupable]
		public string CompanyName
		{
			get
			{
				if (Job != null)
				{
					return Job.CompanyName;
				}
				return "";
			}
		}
		/// <summary>
		/// Like the other string pass-throughs in this region, it returns "" when Job is null and
		/// otherwise Job's value, which may itself be null.
		/// </summary>
		[XGroupable]
		[XPropertyDependency("Job", "Title")]
		[GarroraReportOptions(true, false, "Job Title")]
		public string JobTitle
		{
			get
			{
				if (Job == null)
					return "";
				return Job.Title;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "JobRef")]
		[GarroraReportOptions(true, false, "Our Ref")]
		public string OurRef
		{
			get
			{
				if (Job == null)
					return "";
				return Job.JobRef;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "OrderRef")]
		[GarroraReportOptions(true, false, "Cust Ref")]
		public string OrderRef
		{
			get
			{
				if (Job == null)
					return "";
				return Job.OrderRef;
			}
		}

		/// <summary>
		/// Reads the job's one-line address directly. Unlike the town, county and postcode
		/// properties, there is no extra check on Job.LocationAddress.
		/// </summary>
		[XPropertyDependency("Job", "LocationAddressOneLine")]
		[GarroraReportOptions(true, false, "Location Address")]
		public string LocationAddressText
		{
			get
			{
				if (Job == null)
					return "";
				return Job.LocationAddressOneLine;
			}
		}

		[XPropertyDependency("Job", "LocationAddressDescription")]
		[GarroraReportOptions(true, false, "Location Address Description")]
		public string LocationAddressDescription
		{
			get
			{
				if (Job == null)
					return "";
				return Job.LocationAddressDescription;
			}
		}

		/// <summary>
		/// Town, county and postcode also return "" when Job.LocationAddress is null, guarding
		/// before the job-level pass-through is read.
		/// </summary>
		[XPropertyDependency("Job", "LocationAddressTown")]
		[GarroraReportOptions(true, false, "Location Address Town")]
		public string LocationAddressTown
		{
			get
			{
				if (Job == null || Job.LocationAddress == null)
					return "";
				return Job.LocationAddressTown;
			}
		}

		[XPropertyDependency("Job", "LocationAddressCounty")]
		[GarroraReportOptions(true, false, "Location Address County")]
		public string LocationAddressCounty
		{
			get
			{
				if (Job == null || Job.LocationAddress == null)
					return "";
				return Job.LocationAddressCounty;
			}
		}

		[XPropertyDependency("Job", "LocationAddressPostcode")]
		[GarroraReportOptions(true, false, "Location Address Postcode")]
		public string LocationAddressPostcode
		{
			get
			{
				if (Job == null || Job.LocationAddress == null)
					return "";
				return Job.LocationAddressPostcode;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "LocationCompanyName")]
		[GarroraReportOptions(true, false, "Location Company")]
		public string LocationCompanyName
		{
			get
			{
				if (Job == null)
					return "";
				return Job.LocationCompanyName;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "LocationAddressReference")]
		[GarroraReportOptions(true, false, "Site Ref")]
		public string JobSiteReference
		{
			get
			{
				if (Job == null)
					return "";
				return Job.LocationAddressReference;
			}
		}

		[XPropertyDependency("Job", "InvoiceCompanyName")]
		[XGroupable]
		[GarroraReportOptions(true, false, "Invoice Company")]
		public string InvoiceCompanyName
		{
			get
			{
				if (Job == null)
					return "";
				return Job.InvoiceCompanyName;
			} 
		}

		/// <summary>
		/// Passes the job's invoice number text through. This is separate from Invoiced below,
		/// which is worked out per line from the invoice linkers.
		/// </summary>
		[XPropertyDependency("Job", "InvoiceNumber")]
		[XGroupable]
		[GarroraReportOptions(true, false, "Invoice Number/s")]
		public string InvoiceNumber
		{
			get
			{
				if (Job != null)
					return Job.InvoiceNumber;
				return "";
			}
		}
		/// <summary>
		/// Returns Job.CallDate, or null when either the job or its call date is missing. The
		/// nested checks are equivalent to a single null-propagating read.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Call Date/Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[XPropertyDependency("Job", "CallDate")]
		public DateTime? JobCallDate
		{
			get
			{
				if (Job != null)
				{
					if (Job.CallDate != null)
					{
						return Job.CallDate;
					}
					return null;
				}
				return null;
			}
		}
		/// <summary>
		/// Drops the time of day with .Date, so a call at 14:35 yields midnight of the same day.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Call Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[XPropertyDependency("Job", "CallDate")]
		public DateTime? JobCallDateOnly
		{
			get
			{
				if (Job != null)
				{
					if (Job.CallDate != null)
					{
						return Job.CallDate.Value.Date;
					}
					return null;
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the full call date and time unchanged. Only the TimeOnly display format in its
		/// report options limits the output to the time.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Call Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
		[XPropertyDependency("Job", "CallDate")]
		public DateTime? JobCallTimeOnly
		{
			get
			{
				if (Job != null)
				{
					if (Job.CallDate != null)
					{
						return Job.CallDate.Value;
					}
					return null;
				}
				return null;
			}
		}
		/// <summary>
		/// Non-nullable, so an unset value is DateTime's default. It is read by
		/// JobCallEngineerStartDiff for every item type, but StartTime_Display shows it only for
		/// "TIME" lines.
		/// </summary>
		[XField("StartTime")]
		public DateTime StartTime { get; private set; }
		[XField("EndTime")]
		public DateTime EndTime { get; private set; }
		
		/// <summary>
		/// StartTime minus the job's call date. With no call date, or if anything throws, it
		/// returns a zero span, so those two cases look the same in a report.
		/// </summary>
		[GarroraReportOptions(true, false, "Duration between Call and engineer start time")]
		[XPropertyDependency("this", "JobCallDate")]
		[XPropertyDependency("this", "StartTime")]
		public TimeSpan JobCallEngineerStartDiff
		{
			get
			{
				try
				{
					if (JobCallDate != null)
					{
						TimeSpan tsStart = StartTime - JobCallDate.Value;
						// Rebuilding the span from days, hours, minutes and seconds drops the
						// fractional second, so 1:30:15.750 becomes 1:30:15. A start before the
						// call keeps all components negative and stays a negative span.
						TimeSpan ts1 = new TimeSpan(tsStart.Days, tsStart.Hours, tsStart.Minutes, tsStart.Seconds);

						return ts1;
					}
					return new TimeSpan(0, 0, 0);
				}
				catch
				{
					return new TimeSpan(0, 0, 0);
				}
			}
		}
		




		[XGroupable]
		[XPropertyDependency("Job", "CategoryString")]
		[GarroraReportOptions(true, false, "Job Category")]
		public string JobCategory
		{
			get
			{
				if (Job == null)
					return "";
				return Job.CategoryString;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "FaultCodeClassificationDescription")]
		[GarroraReportOptions(true, false, "Job Fault Code")]
		public string JobFaultCode
		{
			get
			{
				if (Job == null)
					return "";
				return Job.FaultCodeClassificationDescription;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "StatusDescription")]
		[GarroraReportOptions(true, false, "Job Status")]
		public string JobStatus
		{
			get
			{
				if (Job == null)
					return "";
				return Job.StatusDescription;
			}
		}
		/// <summary>
		/// Key for the precached StatusClassification object. This status belongs to the line
		/// itself and is independent of the job's status.
		/// </summary>
		[XField("StatusClassificationID")]
		public int StatusClassificationID { get; private set; }
		[XPrecachedObjectProperty("StatusClassificationID", "")]
		public XClassification StatusClassification { get; private set; }

		/// <summary>
		/// The line's own status description, or "" when no classification was found for
		/// StatusClassificationID. JobStatus above reports the job's status instead.
		/// </summary>
		[XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
		[GarroraReportOptions(true, false, "Status")]
		[XGroupable]
		public string StatusClassificationDescription
		{
			get
			{
				if (StatusClassification != null)
					return StatusClassification.Description;
				return "";
			}
		}



		/// <summary>
		/// Nullable so that a missing job (null) can be told apart from a job that is not invoiced
		/// (false).
		/// </summary>
		[XGroupable]
		[XPropertyDependency("Job", "Invoiced")]
		[GarroraReportOptions(true, false, "Job Invoiced")]
		public bool? JobInvoiced
		{
			get
			{
				if (Job != null)
				{
					return Job.Invoiced;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns false when no job is loaded, the same as for a job that is not complete.
		/// </summary>
		[XGroupable]
		[XPropertyDependency("Job", "Complete")]
		[GarroraReportOptions(true, false, "Job Complete")]
		public bool JobComplete
		{
			get
			{
				if (Job == null)
					return false;
				return Job.Complete;
			}
		}
		[XPropertyDependency("Job", "CompleteDate")]
		[GarroraReportOptions(true, false, "Job Complete Date")]
		public DateTime? JobCompleteDate
		{
			get
			{
				if (Job == null)
					return null;
				return Job.CompleteDate;
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "AccountManager")]
		[GarroraReportOptions(true, false, "Account Manager")]
		public string AccountManager
		{
			get
			{
				if (Job != null)
				{
					return Job.AccountManager;
				}
				return "";
			}
		}

		#endregion
		#region Item
		/// <summary>
		/// The line's own quantity. EffectiveQuantity prefers the allocation's quantity over it
		/// whenever a ProductAllocation is joined.
		/// </summary>
		[XField("Quantity")]
		public decimal Quantity { get; private set; }

		/// <summary>
		/// Only "MATERIAL" lines get a value. A UnitOfSale of zero or less is shown as 1, so 0
		/// gives 1 while 12 stays 12.
		/// </summary>
		[XPropertyDependency("this", "ItemType", "UnitOfSale")]
		[GarroraReportOptions(true, false, "Unit of sale")]
		public int? UnitOfSaleForDisplay
		{
			get
			{
				if (ItemType != "MATERIAL")
					return null;
				return UnitOfSale <= 0 ? 1 : UnitOfSale;
			}
		}

		
		/// <summary>
		/// Converts TaxAmount from the job currency to the default currency when a job is loaded,
		/// and otherwise returns it unconverted.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "TaxAmount", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Tax Amount (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		
		public decimal TaxAmountNativeCurrency
		{
			get
			{
				decimal dd = TaxAmount;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(TaxAmount, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}
		/// <summary>
		/// Formats TaxAmount for every item type, using the job currency format when Job and
		/// Job.Currency are present.
		/// </summary>
		[XPropertyDependency("this", "TaxAmount")]
		[XPropertyDependency("Job", "Currency")]
		[GarroraReportOptions(true, false, "Tax Amount", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string TaxAmountFormatted
		{
			get
			{
				if (Job != null && Job.Currency != null)
				{
					return TaxAmount.ToString(Job.Currency.DisplayFormat);
				}
				return TaxAmount.ToString();
			}
		}


		[XField("UnitOfSale")]
		public int UnitOfSale { get; private set; }


		/// <summary>
		/// Null for non-"TIME" lines, so only time lines contribute travel time to this column and
		/// its aggregates.
		/// </summary>
		[XPropertyDependency("this", "ItemType", "TravelTime")]
		[GarroraReportOptions(true, false, "Travel Time")]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					  PropertyContainer.eAggregateFunctionType.MIN,
					  PropertyContainer.eAggregateFunctionType.MAX,
					  PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? TravelTimeDisplay
		{
			get
			{
				if (ItemType != "TIME")
					return null;
				return TravelTime;
			}
		}
		[XField("TravelTime")]
		public decimal TravelTime { get; private set; }
		[GarroraReportOptions(true, true, "Description")]
		[XField("Description_PlainText")]
		public string Description_PlainText { get; private set; }

		/// <summary>
		/// "TIME" lines have no quantity here. Otherwise a joined ProductAllocation's Quantity
		/// overrides the line's own Quantity, which is used only when there is no allocation.
		/// </summary>
		[GarroraReportOptions(true, true, "Qty")]
		[XPropertyDependency("this", "Quantity", "ItemType")]
		[XPropertyDependency("ProductAllocation", "Quantity")]
		public decimal? EffectiveQuantity
		{
			get
			{
				if (this.ItemType == "TIME")
				{
					return null;
				}
				if (this.ProductAllocation == null)
				{
					return Quantity;
				}
				return this.ProductAllocation.Quantity;
			}
		}

		/// <summary>
		/// Counts the merged purchase-order item linkers, or 0 when none were loaded. The
		/// dependency attributes request POItemLinkers for SQL Server and POItemLinkers1 and
		/// POItemLinkers2 for Access.
		/// </summary>
		[XPropertyDependency(eDatabaseType.SQLServer, "POItemLinkers", "ID", "POID")]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers1", "ID", "POID")]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers2", "ID", "POID")]
		public int POItemCount
		{
			get
			{
				if (this.EffectivePOItemLinkers != null)
				{
					return this.EffectivePOItemLinkers.Count;
				}
				return 0;
			}
		}
		/// <summary>
		/// Sums each linker's TotalNativeCurrency, counting a null value as 0. When Job and
		/// DefaultCurrency are both present, each amount is converted with the default currency as
		/// the first pair and the job currency as the second, the reverse of the native-currency
		/// properties. A null or empty list gives 0.
		/// </summary>
		private decimal CalcPOItemsInJobCurrency(List<XVPOItemLinker> validPOItemLinkers)
		{
			decimal res = 0;
			if (validPOItemLinkers != null)
			{
				foreach (var poi in validPOItemLinkers)
				{
					decimal amt = poi.TotalNativeCurrency.HasValue ? poi.TotalNativeCurrency.Value : 0;
					if (this.Job != null && this.DefaultCurrency != null)
					{
						amt = Utils.ConvertBetweenExchangeRates(amt, 
							this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate, this.Job.CurrencyID, this.Job.ExchangeRate);
					}
					res = res + amt;
				}
			}
			return res;
		}


		/// <summary>
		/// Finds the job item group whose ID equals GroupID. List.Find returns the first match or
		/// null, and a missing group gives a null quantity. The result is cached on first read.
		/// </summary>
		[XPropertyDependency("this", "GroupID")]
		[XPropertyDependency("Job", "ItemGroups_Qty")]
		public decimal? ItemGroupQty
		{
			get
			{
				if (this.ItemGroupQty_CACHED == false)
				{
					this._ItemGroupQty = null;
					XItemGroup itemGroup = null;
					if (this.Job != null && this.Job.ItemGroups != null)
					{
						itemGroup = this.Job.ItemGroups.Find(o => o.ID == this.GroupID);
					}
					
					this._ItemGroupQty = itemGroup == null ? (decimal?)null : itemGroup.Qty;
					
					this.ItemGroupQty_CACHED = true;
				}
				return this._ItemGroupQty;
			}
		}

		private decimal? _ItemGroupQty = default(decimal?);
		private bool ItemGroupQty_CACHED = false;

		/// <summary>
		/// Same lookup as ItemGroupQty, but yields string.Empty instead of null when the job, its
		/// groups or a matching group is missing. It is cached after the first read.
		/// </summary>
		[XPropertyDependency("this", "GroupID")]
		[XPropertyDependency("Job", "ItemGroups_Description")]
		[XGroupable]
		[GarroraReportOptions(true, false, "Group")]
		public string ItemGroupName
		{
			get
			{
				if (this.ItemGroupName_CACHED == false)
				{
					this._ItemGroupName = null;
					XItemGroup itemGroup = null;
					if (this.Job != null && this.Job.ItemGroups != null)
					{
						itemGroup = this.Job.ItemGroups.Find(o => o.ID == this.GroupID);
					}
					
					this._ItemGroupName = itemGroup == null ? string.Empty : itemGroup.Description;

					this.ItemGroupName_CACHED = true;
				}
				return this._ItemGroupName;
			}
		}

		private string _ItemGroupName = default(string);
		private bool ItemGroupName_CACHED = false;


		/// <summary>
		/// The line's own date, loaded from the ItemDate column and distinct from the job's call or
		/// complete dates.
		/// </summary>
		[GarroraReportOptions(true, false, "Item Date")]
		[XField("ItemDate")]
		public DateTime ItemDate { get; private set; }


		/// <summary>
		/// CostTotal lists this property among its dependencies, which is how the job's
		/// POLinkers_POID ends up requested whenever CostTotal is.
		/// </summary>
		[XPropertyDependency("Job", "POLinkers_POID")]
		public int JobPOLinkers_POID
		{
			get
			{
				//Just used as a trigger
				return 0;
			}
		}

		/// <summary>
		/// Work cost tier values, read as the formulas below use them. CostRate_FirstX is the size
		/// of the first tier in hours, CostRate_FirstXRate is the amount for that whole tier, and
		/// CostRate_Rate is the per-hour amount beyond it.
		/// </summary>
		[XField("CostRate_FirstXRate")]
		public decimal CostRate_FirstXRate { get; private set; }
		[XField("CostRate_FirstX")]
		public decimal CostRate_FirstX { get; private set; }
		[XField("CostRate_Rate")]
		public decimal CostRate_Rate { get; private set; }


		/// <summary>
		/// Travel cost tiers, using the same first-tier size, first-tier amount and normal per-unit
		/// rate pattern, applied to TravelTime.
		/// </summary>
		[XField("TravelCostRate_FirstXRate")]
		public decimal TravelCostRate_FirstXRate { get; private set; }
		[XField("TravelCostRate_FirstX")]
		public decimal TravelCostRate_FirstX { get; private set; }
		[XField("TravelCostRate_Rate")]
		public decimal TravelCostRate_Rate { get; private set; }

		/// <summary>
		/// Amount for the whole first MileageCostRate_FirstX units of Mileage, divided by that
		/// threshold in MileageCostTotal.
		/// </summary>
		[XField("MileageCostRate_FirstXRate")]
		public decimal MileageCostRate_FirstXRate { get; private set; }

		/// <summary>
		/// Mileage for the line. It is split into first-tier and normal-tier parts separately
		/// against the cost and charge-out thresholds.
		/// </summary>
		[XField("Mileage")]
		public decimal Mileage { get; private set; }

		/// <summary>
		/// Null for non-"TIME" lines, so mileage appears only on time lines.
		/// </summary>
		[XPropertyDependency("this", "ItemType", "Mileage")]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Mileage", GarroraReportOptions.eSummaryType.Sum)]
		public decimal? MileageDisplay
		{
			get
			{
				if (ItemType != "TIME")
					return null;
				return Mileage;
			}
		}		
		/// <summary>
		/// The smaller of Mileage and MileageChargeOutRate_FirstX. With a threshold of 50, mileage
		/// 30 gives 30 and mileage 80 gives 50.
		/// </summary>
		[XPropertyDependency("this", "Mileage", "MileageCostRate_FirstX")]
		public decimal MileageAtFirstRate
		{
			get
			{
				decimal dec = MileageChargeOutRate_FirstX;
				if (Mileage < MileageChargeOutRate_FirstX)
				{
					dec = Mileage;
				}
				return dec;
			}
		}
		/// <summary>
		/// The smaller of Mileage and MileageCostRate_FirstX, so the first-tier part never exceeds
		/// the cost threshold.
		/// </summary>
		[XPropertyDependency("this", "Mileage", "MileageCostRate_FirstX")]
		public decimal MileageCostAtFirstRate
		{
			get
			{
				decimal dec = MileageCostRate_FirstX;
				if (Mileage < MileageCostRate_FirstX)
				{
					dec = Mileage;
				}
				return dec;
			}

		}

		[XField("MileageChargeOutRate_FirstX")]
		public decimal MileageChargeOutRate_FirstX { get; private set; }
		[XField("MileageCostRate_FirstX")]
		public decimal MileageCostRate_FirstX { get; private set; }

		[XField("MileageCostRate_Rate")]
		public decimal MileageCostRate_Rate { get; private set; }
		[XField("MileageChargeOutRate_Rate")]
		public decimal MileageChargeOutRate_Rate { get; private set; }

		/// <summary>
		/// Mileage above MileageCostRate_FirstX, clamped at 0. With a threshold of 50, mileage 80
		/// gives 30 and mileage 30 gives 0. Together with MileageCostAtFirstRate it adds back up to
		/// Mileage.
		/// </summary>
		[XPropertyDependency("this", "Mileage", "MileageCostRate_FirstX")]
		public decimal MileageCostAtNormalRate
		{
			get
			{
				decimal dec = Mileage - MileageCostRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return (dec);
			}
		}

		/// <summary>
		/// Mileage above the charge-out threshold, clamped at 0. It pairs with MileageAtFirstRate
		/// in MileageChargeOutTotal.
		/// </summary>
		[XPropertyDependency("this", "Mileage", "MileageChargeOutRate_FirstX")]
		public decimal MileageAtNormalRate
		{
			get
			{
				decimal dec = Mileage - MileageChargeOutRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return (dec);
			}
		}











		

		/// <summary>
		/// Hours above ChargeOutRate_FirstX, clamped at 0. This is the same computation as
		/// WorkChargeOutDurationAtNormalRate.
		/// </summary>
		[XPropertyDependency("this", "HoursDurationDecimal", "ChargeOutRate_FirstX")]
		public decimal WorkDurationAtNormalRate
		{
			get
			{
				decimal dec = HoursDurationDecimal - ChargeOutRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return (dec);
			}
		}

		/// <summary>
		/// The smaller of the hours and ChargeOutRate_FirstX. This is the same computation as
		/// WorkChargeOutDurationAtFirstRate.
		/// </summary>
		[XPropertyDependency("this", "HoursDurationDecimal", "ChargeOutRate_FirstX")]
		public decimal WorkDurationAtFirstRate
		{
			get
			{
				decimal dec = ChargeOutRate_FirstX;
				if (HoursDurationDecimal < ChargeOutRate_FirstX)
				{
					dec = HoursDurationDecimal;
				}
				return (dec);
			}

		}


		/// <summary>
		/// Work charge-out tier values: FirstXRate is the amount for the whole first
		/// ChargeOutRate_FirstX hours, and Rate is the per-hour amount after them.
		/// </summary>
		[XField("ChargeOutRate_FirstXRate")]
		public decimal ChargeOutRate_FirstXRate { get; private set; }

		[XField("ChargeOutRate_Rate")]
		public decimal ChargeOutRate_Rate { get; private set; }

		[XField("ChargeOutRate_FirstX")]
		public decimal ChargeOutRate_FirstX { get; private set; }

		/// <summary>
		/// Travel time above TravelChargeOutRate_FirstX, clamped at 0. With a threshold of 1,
		/// travel time 2.5 gives 1.5 and travel time 0.5 gives 0.
		/// </summary>
		[XPropertyDependency("this", "TravelChargeOutRate_FirstX", "TravelTime")]
		public decimal TravelChargeOutDurationAtNormalRate
		{
			get
			{
				decimal dec = TravelTime - TravelChargeOutRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return dec;
			}
		}

		/// <summary>
		/// The smaller of TravelTime and TravelChargeOutRate_FirstX, so 0.5 with a threshold of 1
		/// stays 0.5.
		/// </summary>
		[XPropertyDependency("this", "TravelChargeOutRate_FirstX", "TravelTime")]
		public decimal TravelChargeOutDurationAtFirstRate
		{
			get
			{
				decimal dec = TravelChargeOutRate_FirstX;
				if (TravelTime < TravelChargeOutRate_FirstX)
				{
					dec = TravelTime;
				}
				return dec;
			}
		}

		/// <summary>
		/// Hours beyond the first charge-out tier, clamped at 0. This is the normal-rate input to
		/// WorkChargeOutTotal.
		/// </summary>
		[XPropertyDependency("this", "ChargeOutRate_FirstX", "HoursDurationDecimal")]
		public decimal WorkChargeOutDurationAtNormalRate
		{
			get
			{
				decimal dec = HoursDurationDecimal - ChargeOutRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return (dec);
			}
		}

		/// <summary>
		/// Hours above CostRate_FirstX, clamped at 0. With hours 3 and a threshold of 1 this gives
		/// 2.
		/// </summary>
		[XPropertyDependency("this", "CostRate_FirstX", "HoursDurationDecimal")]
		public decimal WorkCostDurationAtNormalRate
		{
			get
			{
				decimal dec = HoursDurationDecimal - CostRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return (dec);
			}
		}

		/// <summary>
		/// The smaller of the hours and CostRate_FirstX. With hours 3 and a threshold of 1 this
		/// gives 1, and with hours 0.5 it gives 0.5.
		/// </summary>
		[XPropertyDependency("this", "CostRate_FirstX", "HoursDurationDecimal")]
		public decimal WorkCostDurationAtFirstRate
		{
			get
			{
				decimal dec = CostRate_FirstX;
				if (this.HoursDurationDecimal < CostRate_FirstX)
				{
					dec = this.HoursDurationDecimal;
				}
				return (dec);
			}
		}
		/// <summary>
		/// The first-tier input to WorkChargeOutTotal: the hours, capped at ChargeOutRate_FirstX.
		/// </summary>
		[XPropertyDependency("this", "ChargeOutRate_FirstX", "HoursDurationDecimal")]
		public decimal WorkChargeOutDurationAtFirstRate
		{
			get
			{
				decimal dec = ChargeOutRate_FirstX;
				if (HoursDurationDecimal < ChargeOutRate_FirstX)
				{
					dec = HoursDurationDecimal;
				}
				return (dec);
			}
		}
		/// <summary>
		/// Travel time above TravelCostRate_FirstX, clamped at 0. This is the normal-rate input to
		/// TravelCostTotal.
		/// </summary>
		[XPropertyDependency("this", "TravelTime", "TravelCostRate_FirstX")]
		public decimal TravelCostDurationAtNormalRate
		{
			get
			{
				decimal dec = TravelTime - TravelCostRate_FirstX;
				if (dec < 0)
				{
					dec = 0;
				}

				return dec;
			}
		}

		/// <summary>
		/// Travel time capped at TravelCostRate_FirstX. This is the first-tier input to
		/// TravelCostTotal.
		/// </summary>
		[XPropertyDependency("this", "TravelCostRate_FirstX", "TravelTime")]
		public decimal TravelCostDurationAtFirstRate
		{
			get
			{
				decimal dec = TravelCostRate_FirstX;
				if (TravelTime < TravelCostRate_FirstX)
				{
					dec = TravelTime;
				}
				return dec;
			}
		}


		/// <summary>
		/// Shown only for "TIME" lines, using the job currency format when available. Other types
		/// get an empty string.
		/// </summary>
		[GarroraReportOptions(true, false, "Work Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "WorkChargeOutTotal", "ItemType")]
		public string WorkTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}
				
				if (Job != null && Job.Currency != null)
				{
					fl = WorkChargeOutTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = WorkChargeOutTotal.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Converts WorkChargeOutTotal to the default currency when a job is loaded, using the same
		/// argument order as TotalNativeCurrency.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "WorkChargeOutTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Work Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal WorkTotalNativeCurrency
		{
			get
			{
				decimal dd = WorkChargeOutTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(WorkChargeOutTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}

		/// <summary>
		/// With FirstX 2, FirstXRate 60, Rate 40 and 3.5 hours, the first tier is 2 hours and the
		/// normal tier 1.5, giving 60 * 2 / 2 + 40 * 1.5 = 120 before rounding. With 1 hour only
		/// the first tier counts and it is pro-rated: 60 * 1 / 2 = 30. A zero FirstX takes the
		/// first branch, which avoids dividing by zero and charges all hours at Rate.
		/// </summary>
		[XPropertyDependency("this", "ChargeOutRate_FirstXRate", "WorkChargeOutDurationAtFirstRate", 
			"ChargeOutRate_FirstX", "ChargeOutRate_Rate", "WorkChargeOutDurationAtNormalRate")]
		public decimal WorkChargeOutTotal
		{
			get
			{
				if (ChargeOutRate_FirstX == 0)
					return Rounding.Round(this.ChargeOutRate_Rate * this.WorkChargeOutDurationAtNormalRate);
				else
					return Rounding.Round(
						   ((this.ChargeOutRate_FirstXRate * this.WorkChargeOutDurationAtFirstRate) / ChargeOutRate_FirstX) +
									(this.ChargeOutRate_Rate * this.WorkChargeOutDurationAtNormalRate));
			}
		}

		/// <summary>
		/// Shown only for "TIME" lines. It formats TravelChargeOutTotal in the job currency when
		/// available.
		/// </summary>
		[GarroraReportOptions(true, false, "Travel Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "TravelChargeOutTotal", "ItemType")]
		public string TravelTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}
				
				if (Job != null && Job.Currency != null)
				{
					fl = TravelChargeOutTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = TravelChargeOutTotal.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Converts TravelChargeOutTotal to the default currency when Job is loaded, and otherwise
		/// returns it unconverted.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "TravelChargeOutTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Travel Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal TravelChargeOutTotalNativeCurrency
		{
			get
			{
				decimal dd = TravelChargeOutTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(TravelChargeOutTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}

		/// <summary>
		/// Travel time 0.5 with FirstX 1, FirstXRate 30 and Rate 25 gives 30 * 0.5 / 1 + 25 * 0 =
		/// 15, so a partial first tier is pro-rated. A zero FirstX charges all travel time at Rate.
		/// </summary>
		[XPropertyDependency("this", new string[] {"TravelChargeOutRate_FirstXRate", "TravelChargeOutDurationAtFirstRate", 
			"TravelChargeOutRate_FirstX", "TravelChargeOutRate_Rate", "TravelChargeOutDurationAtNormalRate"})]
		
		public decimal TravelChargeOutTotal
		{
			get
			{
				if (TravelChargeOutRate_FirstX == 0)
					return Rounding.Round(this.TravelChargeOutRate_Rate * this.TravelChargeOutDurationAtNormalRate);
				else
					return Rounding.Round(
						((this.TravelChargeOutRate_FirstXRate * this.TravelChargeOutDurationAtFirstRate) / TravelChargeOutRate_FirstX) +
									(this.TravelChargeOutRate_Rate * this.TravelChargeOutDurationAtNormalRate));
			}
		}


		/// <summary>
		/// Converts WorkCostTotal to the default currency when Job is loaded, and otherwise returns
		/// it unconverted.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "WorkCostTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Work Total Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal WorkCostTotalNativeCurrency
		{
			get
			{
				decimal dd = WorkCostTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(WorkCostTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}
		/// <summary>
		/// Shown only for "TIME" lines, formatted in the job currency when available.
		/// </summary>
		[GarroraReportOptions(true, false, "Work Total (cost)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "WorkCostTotal", "ItemType")]
		public string WorkCostTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}
				
				if (Job != null && Job.Currency != null)
				{
					fl = WorkCostTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = WorkCostTotal.ToString();
				}
				return fl;
			}
		}
		/// <summary>
		/// Hours 3 with CostRate_FirstX 1, FirstXRate 20 and Rate 15 give 20 * 1 / 1 + 15 * 2 = 50
		/// before rounding. A zero CostRate_FirstX skips the first tier entirely and costs every
		/// hour at CostRate_Rate.
		/// </summary>
		[XPropertyDependency("this", "CostRate_FirstXRate", "WorkCostDurationAtFirstRate", "CostRate_FirstX", "CostRate_Rate", "WorkCostDurationAtNormalRate")]
		public decimal WorkCostTotal
		{
			get
			{
				if (CostRate_FirstX == 0)
					return Rounding.Round(this.CostRate_Rate * this.WorkCostDurationAtNormalRate);
				else
					return Rounding.Round(
						   ((this.CostRate_FirstXRate * this.WorkCostDurationAtFirstRate) / CostRate_FirstX) +
									(this.CostRate_Rate * this.WorkCostDurationAtNormalRate));
			}
		}


		/// <summary>
		/// Shown only for "TIME" lines, formatted in the job currency when available.
		/// </summary>
		[GarroraReportOptions(true, false, "Travel Total (cost)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]																											 
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "TravelCostTotal", "ItemType")]
		public string TravelCostTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}
				
				if (Job != null && Job.Currency != null)
				{
					fl = TravelCostTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = TravelCostTotal.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Same two-tier formula as WorkCostTotal, applied to TravelTime: the first-tier amount is
		/// pro-rated by the share of the threshold used, and the remainder is costed at
		/// TravelCostRate_Rate.
		/// </summary>
		[XPropertyDependency("this", "TravelCostRate_FirstXRate", "TravelCostDurationAtFirstRate", "TravelCostRate_FirstX", "TravelCostRate_Rate", "TravelCostDurationAtNormalRate")]
		public decimal TravelCostTotal
		{
			get
			{
				if (TravelCostRate_FirstX == 0)
					return Rounding.Round(this.TravelCostRate_Rate * this.TravelCostDurationAtNormalRate);
				else
					return Rounding.Round(
						   ((this.TravelCostRate_FirstXRate * this.TravelCostDurationAtFirstRate) / TravelCostRate_FirstX) +
									(this.TravelCostRate_Rate * this.TravelCostDurationAtNormalRate));
			}
		}
		/// <summary>
		/// Converts TravelCostTotal to the default currency when a job is loaded.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "TravelCostTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Travel Total Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal TravelCostTotalNativeCurrency
		{
			get
			{
				decimal dd = TravelCostTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(TravelCostTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}

		/// <summary>
		/// Shown only for "TIME" lines, formatted in the job currency when available.
		/// </summary>
		[GarroraReportOptions(true, false, "Mileage Total (cost)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]                                                                                                                                        																		  
		[XPropertyDependency("this", "MileageCostTotal", "ItemType")]
		public string MileageCostTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}

				if (Job != null && Job.Currency != null)
				{
					fl = MileageCostTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = MileageCostTotal.ToString();
				}
				return fl;
			}
		}
		/// <summary>
		/// Mileage 80 with threshold 50, first-tier amount 20 and rate 0.3 gives 20 * 50 / 50 + 0.3
		/// * 30 = 29 before rounding. A zero threshold costs all mileage at MileageCostRate_Rate.
		/// </summary>
		[XPropertyDependency("this", "MileageCostRate_FirstXRate", "MileageCostAtFirstRate", "MileageCostRate_FirstX", "MileageCostRate_Rate", "MileageCostAtNormalRate")]
		public decimal MileageCostTotal
		{
			get
			{
				if (MileageCostRate_FirstX == 0)
					return Rounding.Round(this.MileageCostRate_Rate * this.MileageCostAtNormalRate);
				else
					return Rounding.Round(
						   ((this.MileageCostRate_FirstXRate * this.MileageCostAtFirstRate) / MileageCostRate_FirstX) +
									(this.MileageCostRate_Rate * this.MileageCostAtNormalRate));
			}
		}

		/// <summary>
		/// Converts MileageCostTotal to the default currency when Job is loaded, and otherwise
		/// returns it unconverted.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "MileageCostTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Mileage Total Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal MileageCostTotalNativeCurrency
		{
			get
			{
				decimal dd = MileageCostTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(MileageCostTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}

		/// <summary>
		/// Shown only for "TIME" lines, formatted in the job currency when available.
		/// </summary>
		[GarroraReportOptions(true, false, "Mileage Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "MileageChargeOutTotal", "ItemType")]
		public string MileageChargeOutTotalFormatted
		{
			get
			{
				string fl = "";
				if (this.ItemType != "TIME")
				{
					return fl;
				}

				if (Job != null && Job.Currency != null)
				{
					fl = MileageChargeOutTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = MileageChargeOutTotal.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Uses the charge-out threshold and rates with MileageAtFirstRate and MileageAtNormalRate.
		/// The formula is the same two-tier, pro-rated one as MileageCostTotal.
		/// </summary>
		[XPropertyDependency("this", "MileageChargeOutRate_FirstXRate", "MileageAtFirstRate", "MileageChargeOutRate_FirstX", "MileageChargeOutRate_Rate", "MileageAtNormalRate")]
		public decimal MileageChargeOutTotal
		{
			get
			{
				if (MileageChargeOutRate_FirstX == 0)
					return Rounding.Round(this.MileageChargeOutRate_Rate * this.MileageAtNormalRate);
				else
					return Rounding.Round(
						   ((this.MileageChargeOutRate_FirstXRate * this.MileageAtFirstRate) / MileageChargeOutRate_FirstX) +
									(this.MileageChargeOutRate_Rate * this.MileageAtNormalRate));
			}
		}
		/// <summary>
		/// Converts MileageChargeOutTotal to the default currency when a job is loaded.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "MileageChargeOutTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Mileage Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal MileageChargeOutTotalNativeCurrency
		{
			get
			{
				decimal dd = MileageChargeOutTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(MileageChargeOutTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}



		/// <summary>
		/// The stored CostTotal column lands here, leaving the name CostTotal free for the computed
		/// property below that may override it.
		/// </summary>
		[XField("CostTotal")]
		public decimal CostTotalFromDB { get; private set; }

		/// <summary>
		/// Only "TIME" lines get text here. Every other item type returns an empty string, even
		/// though CostTotal has a value for them.
		/// </summary>
		[GarroraReportOptions(true, false, "Cost Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Job", "Currency")]
		[XPropertyDependency("this", "CostTotal", "ItemType")]
		public string CostTotalFormatted
		{
			get
			{
				string fl = "";

				if (this.ItemType != "TIME")
				{
					return fl;
				}

				if (Job != null && Job.Currency != null)
				{
					fl = CostTotal.ToString(Job.Currency.DisplayFormat);
				}
				else
				{
					fl = CostTotal.ToString();
				}
				return fl;
			}
		}

		/// <summary>
		/// Converts the computed CostTotal, not the stored one, to the default currency when Job is
		/// loaded.
		/// </summary>
		[XPropertyDependency("Job", "Currency", "ExchangeRate", "CurrencyID")]
		[XPropertyDependency("this", "CostTotal", "DefaultCurrency")]
		[GarroraReportOptions(true, false, "Cost Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG,
					 PropertyContainer.eAggregateFunctionType.MIN,
					 PropertyContainer.eAggregateFunctionType.MAX,
					 PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal CostTotalNativeCurrency
		{
			get
			{
				decimal dd = CostTotal;
				if (Job != null)
				{
					dd = Utils.ConvertBetweenExchangeRates(CostTotal, Job.CurrencyID, Job.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
				}
				return dd;
			}
		}


		/// <summary>
		/// Cache for CostTotal. The flag is public, unlike the other _CACHED flags in this class.
		/// </summary>
		private decimal _CostTotal = default(decimal);
		public bool CostTotal_CACHED = false;

		/// <summary>
		/// "TIME" and "MISC" lines take the stored cost. "MATERIAL" lines take it too, unless
		/// CostFromPOItem is set and valid purchase-order item linkers exist. "EXPENSES" and
		/// unknown types match no branch and keep _CostTotal at its default of 0. The dependency
		/// attributes request the linker list matching each database type.
		/// </summary>
		[XPropertyDependency("this", "ItemType", "CostTotalFromDB", "CostFromPOItem", "JobPOLinkers_POID", "DefaultCurrency")]
		[XPropertyDependency("Job", 
			new string[] { "CurrencyID", "ExchangeRate" })]
		[XPropertyDependency(eDatabaseType.SQLServer, "POItemLinkers",
							 new string[] { "TotalNativeCurrency", "POID" })]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers1",
							 new string[] { "TotalNativeCurrency", "POID" })]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers2",
							 new string[] { "TotalNativeCurrency", "POID" })]
		public decimal CostTotal
		{
			get
			{
				if (CostTotal_CACHED == false)
				{
					//First get actual cost on line.
					if (this.ItemType == "TIME")
					{
						this._CostTotal = this.CostTotalFromDB;

					}
					else if (this.ItemType == "MISC")
					{
						this._CostTotal = this.CostTotalFromDB;
					}
					else if (this.ItemType == "MATERIAL")
					{
						this._CostTotal = CostTotalFromDB;

						//This product line may have an override cost from the associated PO Items
						if (this.CostFromPOItem == true)
						{
							// A linker counts only if its POID is non-null and that POID appears
							// among the job's EffectivePOLinkers. If Job or either linker list is
							// missing, the list stays empty and the stored cost is kept.
							List<XVPOItemLinker> validPOItemLinkers = new List<XVPOItemLinker>();

							if (this.EffectivePOItemLinkers != null && this.Job != null && this.Job.EffectivePOLinkers != null)
							{
								foreach (XVPOItemLinker poi in this.EffectivePOItemLinkers.FindAll(o => o.POID != null))
								{
									//Only count if PO is valid


									if ((this.Job.EffectivePOLinkers.Exists(o=>o.POID == poi.POID.Value)))
									{
										validPOItemLinkers.Add(poi);
									}
								}
							}
							
							// For example, a stored cost of 40 and valid linkers totalling 55 in
							// native currency yield 55 converted into the job currency, not 95.
							if (validPOItemLinkers.Count > 0)
							{
								//We have Purchase Order Item overrides - count those
								//but don't use base cost for those lines so don't add.
								this._CostTotal = CalcPOItemsInJobCurrency
									(validPOItemLinkers);
							}
						}
						return this._CostTotal;
					}
					this.CostTotal_CACHED = true;
				}
				return this._CostTotal;
			}
		}
		

		/// <summary>
		/// Compared case-sensitively against "TIME", "MISC", "EXPENSES" and "MATERIAL" throughout
		/// this class. Any other value, including null, matches none of the type-specific branches.
		/// </summary>
		[XField("ItemType")]
		public string ItemType { get; private set; }


		/// <summary>
		/// "EXPENSES" and "MISC" both display as "Misc". Any other value shows as "Unknown
		/// (value)", and a null ItemType gives "Unknown ()" because concatenating null adds
		/// nothing.
		/// </summary>
		[XGroupable]
		[XPropertyDependency("this", "ItemType")]
		[GarroraReportOptions(true, true, "Item Type")]
		public string ItemTypeString
		{
			get
			{
				switch (this.ItemType)
				{
					case "TIME":
						return "Time";
					case "MISC":
						return "Misc";
					case "EXPENSES":
						return "Misc";
					case "MATERIAL":
						return "Material";
					default:
						return "Unknown (" + this.ItemType + ")";
				}
			}
		}

		/// <summary>
		/// Tax for the line in the job currency. It is converted by TaxAmountNativeCurrency and
		/// formatted by TaxAmountFormatted.
		/// </summary>
		[XField("TaxAmount")]
		public decimal TaxAmount { get; private set; }
		[XField("TaxAmountNotRounded")]
		public decimal TaxAmountNotRounded { get; private set; }

		/// <summary>
		/// Target currency for every *NativeCurrency conversion, and the source currency when
		/// CalcPOItemsInJobCurrency converts linker totals into the job currency.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
		public TCurrency DefaultCurrency { get; private set; }
	

		private List<XVPOItemLinker> _EffectivePOItemLinkers = default(List<XVPOItemLinker>);
		private bool EffectivePOItemLinkers_CACHED = false;
		/// <summary>
		/// Null when all three source lists are null. Otherwise it is one new list holding
		/// POItemLinkers, then POItemLinkers1, then POItemLinkers2, in that order and without
		/// removing duplicates. For example, null, two entries and one entry give three entries.
		/// The result is cached on first read.
		/// </summary>
		public List<XVPOItemLinker> EffectivePOItemLinkers
		{
			get
			{
				if (this.EffectivePOItemLinkers_CACHED == false)
				{
					this._EffectivePOItemLinkers = null;
					if (this.POItemLinkers != null 
						|| this.POItemLinkers1 != null
						|| this.POItemLinkers2 != null)
					{
						this._EffectivePOItemLinkers = new List<XVPOItemLinker>();
						if (this.POItemLinkers != null)
						{
							this._EffectivePOItemLinkers.AddRange(this.POItemLinkers);
						}
						if (this.POItemLinkers1 != null)
						{
							this._EffectivePOItemLinkers.AddRange(this.POItemLinkers1);
						}
						if (this.POItemLinkers2 != null)
						{
							this._EffectivePOItemLinkers.AddRange(this.POItemLinkers2);
						}
					}
					
					
					this.EffectivePOItemLinkers_CACHED = true;
				}
				return this._EffectivePOItemLinkers;
			}
		}
		
		/// <summary>
		/// All three join a linker view where ForeignTable is the literal [JobItem] and ForeignID
		/// is this line's ID. The dependency attributes above tie the first to SQL Server and the
		/// other two to Access.
		/// </summary>
		[XForeignKey("VPOItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOItemLinker> POItemLinkers { get; private set; }
		[XForeignKey("VPOItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOItemLinker> POItemLinkers1 { get; private set; }
		[XForeignKey("VPOItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOItemLinker> POItemLinkers2 { get; private set; }

		private List<XVPIItemLinker> _EffectivePIItemLinkers = default(List<XVPIItemLinker>);
		private bool EffectivePIItemLinkers_CACHED = false;
		/// <summary>
		/// Merges the three purchase-invoice linker lists in the same order and with the same null
		/// rules as EffectivePOItemLinkers, and is cached after the first read.
		/// </summary>
		public List<XVPIItemLinker> EffectivePIItemLinkers
		{
			get
			{
				if (this.EffectivePIItemLinkers_CACHED == false)
				{
					this._EffectivePIItemLinkers = null;
					if (this.PIItemLinkers != null
						|| this.PIItemLinkers1 != null
						|| this.PIItemLinkers2 != null)
					{
						this._EffectivePIItemLinkers = new List<XVPIItemLinker>();
						if (this.PIItemLinkers != null)
						{
							this._EffectivePIItemLinkers.AddRange(this.PIItemLinkers);
						}
						if (this.PIItemLinkers1 != null)
						{
							this._EffectivePIItemLinkers.AddRange(this.PIItemLinkers1);
						}
						if (this.PIItemLinkers2 != null)
						{
							this._EffectivePIItemLinkers.AddRange(this.PIItemLinkers2);
						}
					}
					this.EffectivePIItemLinkers_CACHED = true;
				}
				return this._EffectivePIItemLinkers;
			}
		}

		/// <summary>
		/// Purchase-invoice linker joins, matching ForeignTable [JobItem] and ForeignID against
		/// this line's ID like the purchase-order joins.
		/// </summary>
		[XForeignKey("VPIItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPIItemLinker> PIItemLinkers { get; private set; }
		[XForeignKey("VPIItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPIItemLinker> PIItemLinkers1 { get; private set; }
		[XForeignKey("VPIItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPIItemLinker> PIItemLinkers2 { get; private set; }

		//Package Product Items
		[XPropertyDependency("ProductAllocation", "ProductPackageDescription")]
		[GarroraReportOptions(true, false, "Package Description")]
		public string ProductPackageDescription
		{
			// Empty when no ProductAllocation is joined. Otherwise it is the allocation's package
			// description.
			get
			{
				string t = "";
				if (this.ProductAllocation != null)
				{
					t = this.ProductAllocation.ProductPackageDescription;
				}
				return t;
			}
		}

		/// <summary>
		/// Left-joined on ProductAllocationID with only active allocations read. It supplies the
		/// effective quantity, allocated and dispatched quantities, serial numbers and BIN refs.
		/// </summary>
		[XForeignKey("ProductAllocation", "ID", "ProductAllocationID", eXReadOption.Active, eXJoinType.LEFT, "")]
		public XProductAllocation ProductAllocation { get; private set; }

		/// <summary>
		/// Unlike EffectiveQuantity, there is no ItemType check and no fallback to Quantity: it is
		/// simply null when no allocation is joined.
		/// </summary>
		[XPropertyDependency("ProductAllocation", "Quantity")]
		public decimal? ProductAllocationQuantity
		{
			get
			{
				if (ProductAllocation != null)
					return ProductAllocation.Quantity;
				else
					return null;
			}
		}

		/// <summary>
		/// Null for "TIME" lines and for lines without an allocation. Otherwise it is the
		/// allocation's stock allocation quantity.
		/// </summary>
		[XPropertyDependency("this", "ItemType")]
		[XPropertyDependency("ProductAllocation", "StockAllocationQuantity")]
		[GarroraReportOptions(true, false, "Allocated Qty")]
		public decimal? StockAllocationQuantity
		{
			get
			{
				if (this.ItemType == "TIME")
				{
					return null;
				} 
				if (ProductAllocation == null)
				{
					return null;
				}
				else
				{
					return ProductAllocation.StockAllocationQuantity;
				}
			}
		}

		/// <summary>
		/// Same rules as StockAllocationQuantity, returning the allocation's dispatched quantity
		/// instead.
		/// </summary>
		[XPropertyDependency("this", "ItemType")]
		[XPropertyDependency("ProductAllocation", "StockDispatchedQuantity")]
		[GarroraReportOptions(true, false, "Dispatched Qty")]
		public decimal? DispatchedQuantity
		{
			get
			{
				if (this.ItemType == "TIME")
				{
					return null;
				} 
				if (ProductAllocation == null)
				{
					return null;
				}
				else
				{
					return ProductAllocation.StockDispatchedQuantity;
				}

			}
		}
		/// <summary>
		/// The supplier's display name, or string.Empty when no supplier is joined.
		/// </summary>
		[XPropertyDependency("Supplier", "DisplayName")]
		[GarroraReportOptions(true, false, "Supplier")]
		[XGroupable]
		public string SupplierName
		{
			get
			{
				if (Supplier != null)
				{
					return Supplier.DisplayName;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Read with ActiveAndArchived, so archived supplier companies still resolve for older
		/// lines.
		/// </summary>
		[XForeignKey("Company", "ID", "SupplierID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XCompany Supplier { get; private set; }
	
		[XPropertyDependency("ProductAllocation", "SerialNumbersCombined")]
		[GarroraReportOptions(true, false, "Serial No/s")]
		public string SerialNos
		{
			get
			{
				if (ProductAllocation != null)
					return ProductAllocation.SerialNumbersCombined;
				else
					return "";
			}
		}
		[XPropertyDependency("ProductAllocation", "BINRefsCombined")]
		[GarroraReportOptions(true, false, "BIN Refs")]
		public string BINRefs
		{
			get
			{
				if (ProductAllocation != null)
					return ProductAllocation.BINRefsCombined;
				else
					return "";
			}
		}

		/// <summary>
		/// Joined on LocationID with archived locations included. PreferredLocationDescription
		/// returns "" when it is null.
		/// </summary>
		[XForeignKey("ProductLocation", "ID", "LocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XProductLocation PreferredLocation { get; private set; }

		[XPropertyDependency("PreferredLocation", "Description")]
		[GarroraReportOptions(true, false, "Preferred Location")]
		public string PreferredLocationDescription
		{
			get
			{
				if (this.PreferredLocation == null)
				{
					return "";
				}
				return this.PreferredLocation.Description;
			}
		}
		/// <summary>
		/// Rate descriptions are loaded as plain columns alongside the numeric tier values they
		/// describe.
		/// </summary>
		[GarroraReportOptions(true, false, "Chargeout Rate Description")]
		[XField("ChargeOutRate_Description")]
		public string ChargeOutRate_Description{ get; private set; }

		[GarroraReportOptions(true, false, "Cost Rate Description")]
		[XField("CostRate_Description")]
		public string CostRate_Description{ get; private set; }

		[GarroraReportOptions(true, false, "Travel Chargeout Rate Description")]
		[XField("TravelChargeOutRate_Description")]
		public string TravelChargeOutRate_Description{ get; private set; }

		[XField("TravelChargeOutRate_FirstX")]
		public decimal TravelChargeOutRate_FirstX { get; private set; }

		[XField("TravelChargeOutRate_Rate")]
		public decimal TravelChargeOutRate_Rate { get; private set; }

		[XField("TravelChargeOutRate_FirstXRate")]
		public decimal TravelChargeOutRate_FirstXRate { get; private set; }

		[XField("MileageChargeOutRate_FirstXRate")]
		public decimal MileageChargeOutRate_FirstXRate { get; private set; }

		[GarroraReportOptions(true, false, "Travel Cost Rate Description")]
		[XField("TravelCostRate_Description")]
		public string TravelCostRate_Description{ get; private set; }

		[GarroraReportOptions(true, false, "Mileage Chargeout Rate Description")]
		[XField("MileageChargeOutRate_Description")]
		public string MileageChargeOutRate_Description { get; private set; }

		[GarroraReportOptions(true, false, "Mileage Cost Rate Description")]
		[XField("MileageCostRate_Description")]
		public string MileageCostRate_Description { get; private set; }


		/// <summary>
		/// Invoice item linker joins matching ForeignTable [JobItem] and ForeignID against this
		/// line's ID. The Invoiced dependency attributes assign the first to SQL Server and the
		/// other two to Access.
		/// </summary>
		[XForeignKey("VInvoiceItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker>InvoiceItemLinkers { get; private set; }
		[XForeignKey("VInvoiceItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker> InvoiceItemLinkers1 { get; private set; }
		[XForeignKey("VInvoiceItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker> InvoiceItemLinkers2 { get; private set; }




		private List<XVInvoiceItemLinker> _EffectiveInvoiceItemLinkers = default(List<XVInvoiceItemLinker>);
		private bool EffectiveInvoiceItemLinkers_CACHED = false;
		/// <summary>
		/// Merges the three invoice linker lists in order, returning null only when all three are
		/// null, and caches the result for Invoiced.
		/// </summary>
		public List<XVInvoiceItemLinker> EffectiveInvoiceItemLinkers
		{
			get
			{
				if (this.EffectiveInvoiceItemLinkers_CACHED == false)
				{
					this._EffectiveInvoiceItemLinkers = null;
					if (this.InvoiceItemLinkers != null
						|| this.InvoiceItemLinkers1 != null
						|| this.InvoiceItemLinkers2 != null)
					{
						this._EffectiveInvoiceItemLinkers = new List<XVInvoiceItemLinker>();
						if (this.InvoiceItemLinkers != null)
						{
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers);
						}
						if (this.InvoiceItemLinkers1 != null)
						{
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers1);
						}
						if (this.InvoiceItemLinkers2 != null)
						{
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers2);
						}
					}
					this.EffectiveInvoiceItemLinkers_CACHED = true;
				}
				return this._EffectiveInvoiceItemLinkers;
			}
		}
		/// <summary>
		/// Cache for Invoiced, computed once per instance.
		/// </summary>
		private bool _Invoiced = false;
		private bool Invoiced_CACHED = false;

		/// <summary>
		/// True as soon as one of the line's invoice linkers refers to an invoice that is also
		/// linked to the job and has an InvoiceNumber above 0. If the job, its invoice linkers or
		/// this line's linkers are missing, it stays false.
		/// </summary>
		[XPropertyDependency(eDatabaseType.SQLServer, "InvoiceItemLinkers", "InvoiceNumber", "InvoiceID")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers1", "InvoiceNumber", "InvoiceID")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers2", "InvoiceNumber", "InvoiceID")]
		[GarroraReportOptions(true, false, "Invoiced")]
		[XPropertyDependency("Job", 
			new string[] { "InvoiceIDs", "InvoiceNumbers" })]
		public bool Invoiced
		{
			
			get
			{
				if (this.Invoiced_CACHED == false)
				{
					this._Invoiced = false;
					if (this.EffectiveInvoiceItemLinkers != null)
					{
						foreach (XVInvoiceItemLinker itemlinker in this.EffectiveInvoiceItemLinkers)
						{
							if (this.Job != null
								&& this.Job.EffectiveInvoiceLinkers != null
								&& this.Job.EffectiveInvoiceLinkers.Exists(o=>o.InvoiceID == itemlinker.InvoiceID))
							{
								// Find uses the same predicate that Exists just confirmed, so it
								// always returns a linker here. An InvoiceNumber of 0 or less does
								// not count as invoiced.
								if (this.Job.EffectiveInvoiceLinkers.Find(o => o.InvoiceID == itemlinker.InvoiceID).InvoiceNumber > 0)
								{
									this._Invoiced = true;
									break;
								}
							}
						}
					}
					this.Invoiced_CACHED = true;
				}
				return this._Invoiced;
			}

		}
		[XPropertyDependency(eDatabaseType.SQLServer, "POItemLinkers", "FullPONumber")]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers1", "FullPONumber")]
		[XPropertyDependency(eDatabaseType.Access, "POItemLinkers2", "FullPONumber")]
		[GarroraReportOptions(true, false, "Purchase Order Number/s")]
		public string FullPONumber
		{
			// Collects distinct, non-empty FullPONumber values from the merged linkers in
			// first-seen order. For example, PO-1, PO-1 and PO-2 become PO-1 and PO-2.
			get
			{
				List<string> fullPONumbers = new List<string>();

				if (EffectivePOItemLinkers != null)
				{
					foreach (XVPOItemLinker POItemLinker in EffectivePOItemLinkers)
					{
						// A linker whose FullPONumber read throws RecordNotFoundException is
						// skipped, so one missing record does not fail the whole column.
						try
						{
							if (String.IsNullOrEmpty(POItemLinker.FullPONumber) == false && !fullPONumbers.Contains(POItemLinker.FullPONumber))
							{
								fullPONumbers.Add(POItemLinker.FullPONumber);
							}
						}
						catch (global::Core.Exceptions.RecordNotFoundException)
						{
							//this record has been removed?!
						}
					}
				}

				// No numbers give "" and one number is returned alone. Two or more are joined with
				// MULTIPLE_SEPARATOR between neighbours, with no leading or trailing separator.
				switch (fullPONumbers.Count)
				{
					case 0:
						return "";
					case 1:
						return fullPONumbers[0];
					default:
						string poItemsConnected = "";
						foreach (string s in fullPONumbers)
						{
							if (poItemsConnected == "")
							{
								poItemsConnected = s;
							}
							else
							{
								poItemsConnected = poItemsConnected + MULTIPLE_SEPARATOR + s;
							}
						}
						return poItemsConnected;
				}

			}
		}
		/// <summary>
		/// The contact joined on ContactID, with archived contacts included. It supplies
		/// EngineerName for this line.
		/// </summary>
		[XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XContact Contact { get; private set; }

		/// <summary>
		/// The single engineer on this line, from Contact. JobEngineers below gives the job's
		/// planned engineers instead.
		/// </summary>
		[GarroraReportOptions(true, false, "Engineer")]
		[XGroupable]
		[XPropertyDependency("Contact","FullName")]
		public string EngineerName
		{
			get
			{
				if (Contact != null)
				{
					return this.Contact.FullName;
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// The job's engineer planning names, or string.Empty when no job is loaded.
		/// </summary>
		[XPropertyDependency("Job", "EngineerPlanningNames")]
		[GarroraReportOptions(true, false, "Job Engineers")]
		[XGroupable]
		public string JobEngineers
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.EngineerPlanningNames;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Attaches each related record or list by property name. Every string here must match a
		/// foreign-key property declared above, so renaming one of those properties requires
		/// updating its string too.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			this.ReadSingleton<XJobItem, XJob>(path, stuff, "Job", true);
			this.ReadSingleton<XJobItem, XContact>(path, stuff, "Contact", true);
			this.ReadList<XJobItem, XVPOItemLinker>(path, stuff, "POItemLinkers", true);
			this.ReadList<XJobItem, XVPOItemLinker>(path, stuff, "POItemLinkers1", true);
			this.ReadList<XJobItem, XVPOItemLinker>(path, stuff, "POItemLinkers2", true);
			this.ReadList<XJobItem, XVPIItemLinker>(path, stuff, "PIItemLinkers", true);
			this.ReadList<XJobItem, XVPIItemLinker>(path, stuff, "PIItemLinkers1", true);
			this.ReadList<XJobItem, XVPIItemLinker>(path, stuff, "PIItemLinkers2", true);
			this.ReadList<XJobItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers", true);
			this.ReadList<XJobItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers1", true);
			this.ReadList<XJobItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers2", true);
			this.ReadSingleton<XJobItem, XProductAllocation>(path, stuff, "ProductAllocation", true);
			this.ReadSingleton<XJobItem, XCompany>(path, stuff, "Supplier", true);
			this.ReadSingleton<XJobItem, XProductLocation>(path, stuff, "PreferredLocation", true);
			this.ReadList<XJobItem, XNote>(path, stuff, "Notes_FORPRELOAD", true);

		}
		/// <summary>
		/// Assigns each loaded column to the property of the same name, reading the reader value at
		/// the field's ordinal and passing the current value to XAssignValue. A field name with no
		/// case here is skipped by this method.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
		{
			//Dynamically Cache all non-property joined columns
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "JobID":
						JobID = XAssignValue(this.JobID, dr[fi.Ordinal]);
						break;

					case "HoursDurationDecimal":
						HoursDurationDecimal = XAssignValue(this.HoursDurationDecimal, dr[fi.Ordinal]);
						break;

					case "Total":
						Total = XAssignValue(this.Total, dr[fi.Ordinal]);
						break;

					case "ChargeOutRate_FirstX":
						this.ChargeOutRate_FirstX = XAssignValue(this.ChargeOutRate_FirstX, dr[fi.Ordinal]);
						break;

					case "Mileage":
						this.Mileage = XAssignValue(this.Mileage, dr[fi.Ordinal]);
						break;

					case "CostRate_FirstXRate":
						this.CostRate_FirstXRate = XAssignValue(this.CostRate_FirstXRate, dr[fi.Ordinal]);
						break;

					case "CostRate_FirstX":
						this.CostRate_FirstX = XAssignValue(this.CostRate_FirstX, dr[fi.Ordinal]);
						break;

					case "CostRate_Rate":
						this.CostRate_Rate = XAssignValue(this.CostRate_Rate, dr[fi.Ordinal]);
						break;

					case "TravelCostRate_FirstXRate":
						this.TravelCostRate_FirstXRate = XAssignValue(this.TravelCostRate_FirstXRate, dr[fi.Ordinal]);
						break;

					case "TravelCostRate_FirstX":
						this.TravelCostRate_FirstX = XAssignValue(this.TravelCostRate_FirstX, dr[fi.Ordinal]);
						break;

					case "TravelCostRate_Rate":
						this.TravelCostRate_Rate = XAssignValue(this.TravelCostRate_Rate, dr[fi.Ordinal]);
						break;

					case "MileageCostRate_FirstXRate":
						this.MileageCostRate_FirstXRate = XAssignValue(this.MileageCostRate_FirstXRate, dr[fi.Ordinal]);
						break;

					case "MileageCostRate_FirstX":
						this.MileageCostRate_FirstX = XAssignValue(this.MileageCostRate_FirstX, dr[fi.Ordinal]);
						break;

					case "MileageCostRate_Rate":
						this.MileageCostRate_Rate = XAssignValue(this.MileageCostRate_Rate, dr[fi.Ordinal]);
						break;

					// The stored column goes to CostTotalFromDB, because CostTotal itself is
					// computed and may be replaced by purchase-order item costs.
					case "CostTotal":
						this.CostTotalFromDB = XAssignValue(this.CostTotalFromDB, dr[fi.Ordinal]);
						break;

					case "ItemType":
						this.ItemType = XAssignValue(this.ItemType, dr[fi.Ordinal]);
						break;

					case "TaxAmount":
						this.TaxAmount = XAssignValue(this.TaxAmount, dr[fi.Ordinal]);
						break;

					case "TaxAmountNotRounded":
						this.TaxAmountNotRounded = XAssignValue(this.TaxAmountNotRounded, dr[fi.Ordinal]);
						break;

					case "CostFromPOItem":
						this.CostFromPOItem = XAssignValue(this.CostFromPOItem, dr[fi.Ordinal]);
						break;

					case "Quantity":
						this.Quantity = XAssignValue(this.Quantity, dr[fi.Ordinal]);
						break;

					case "UnitOfSale":
						this.UnitOfSale = XAssignValue(this.UnitOfSale, dr[fi.Ordinal]);
						break;

					case "CostEach":
						this.CostEach = XAssignValue(this.CostEach, dr[fi.Ordinal]);
						break;

					case "GroupID":
						this.GroupID = XAssignValue(this.GroupID, dr[fi.Ordinal]);
						break;

					case "TravelTime":
						this.TravelTime = XAssignValue(this.TravelTime, dr[fi.Ordinal]);
						break;

					case "Description_PlainText":
						this.Description_PlainText = XAssignValue(this.Description_PlainText, dr[fi.Ordinal]);
						break;

					case "StartTime":
						this.StartTime = XAssignValue(this.StartTime, dr[fi.Ordinal]);
						break;

					case "EndTime":
						this.EndTime = XAssignValue(this.EndTime, dr[fi.Ordinal]);
						break;
						case "PartRef" :
					   this.PartRef=  XAssignValue(this.PartRef, dr[fi.Ordinal]);
					   break;
					case "ChargeOutRate_Description":
						this.ChargeOutRate_Description = XAssignValue(this.ChargeOutRate_Description, dr[fi.Ordinal]);
						break;

					case "CostRate_Description":
						this.CostRate_Description = XAssignValue(this.CostRate_Description, dr[fi.Ordinal]);
						break;

					case "TravelChargeOutRate_Description":
						this.TravelChargeOutRate_Description = XAssignValue(this.TravelChargeOutRate_Description, dr[fi.Ordinal]);
						break;

					case "TravelCostRate_Description":
						this.TravelCostRate_Description = XAssignValue(this.TravelCostRate_Description, dr[fi.Ordinal]);
						break;

					case "ChargeOutRate_Rate":
						ChargeOutRate_Rate = XAssignValue(ChargeOutRate_Rate, dr[fi.Ordinal]);
						break;

					case "ChargeOutRate_FirstXRate":
						ChargeOutRate_FirstXRate = XAssignValue(ChargeOutRate_FirstXRate, dr[fi.Ordinal]);
						break;


					case "TravelChargeOutRate_Rate":
						TravelChargeOutRate_Rate = XAssignValue(TravelChargeOutRate_Rate, dr[fi.Ordinal]);
						break;

					case "TravelChargeOutRate_FirstX":
						TravelChargeOutRate_FirstX = XAssignValue(TravelChargeOutRate_FirstX, dr[fi.Ordinal]);
						break;

					case "TravelChargeOutRate_FirstXRate":
						TravelChargeOutRate_FirstXRate = XAssignValue(TravelChargeOutRate_FirstXRate, dr[fi.Ordinal]);
						break;

					case "MileageChargeOutRate_FirstX":
						MileageChargeOutRate_FirstX = XAssignValue(MileageChargeOutRate_FirstX, dr[fi.Ordinal]);
						break;

					case "MileageChargeOutRate_Rate":
						MileageChargeOutRate_Rate = XAssignValue(MileageChargeOutRate_Rate, dr[fi.Ordinal]);
						break;

					case "MileageChargeOutRate_FirstXRate":
						MileageChargeOutRate_FirstXRate = XAssignValue(MileageChargeOutRate_FirstXRate, dr[fi.Ordinal]);
						break;

					case "MileageChargeOutRate_Description":
						this.MileageChargeOutRate_Description = XAssignValue(this.MileageChargeOutRate_Description, dr[fi.Ordinal]);
						break;

					case "MileageCostRate_Description":
						this.MileageCostRate_Description = XAssignValue(this.MileageCostRate_Description, dr[fi.Ordinal]);
						break;

					case "ItemDate":
						ItemDate = XAssignValue(this.ItemDate, dr[fi.Ordinal]);
						break;

					case "Price":
						Price = XAssignValue(this.Price, dr[fi.Ordinal]);
						break;

					case "Markup":
						Markup = XAssignValue(this.Markup, dr[fi.Ordinal]);
						break;

					case "StatusClassificationID":
						StatusClassificationID = XAssignValue(this.StatusClassificationID, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
