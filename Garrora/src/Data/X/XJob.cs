/*
 * Defines the reporting view of a job record. Attributes map properties to stored columns
 * (XField), to joined rows (XForeignKey) and to report columns (GarroraReportOptions). Derived
 * values are worked out the first time they are read and kept in a private value plus a _CACHED
 * flag, so every input a getter reads must be filled before its first read. Money values come in
 * two forms: the job's own currency formatted as text, and an amount converted to the default
 * currency. Notes are loaded by a left join and turned into plain-text columns by BuildNote.
 * Durations are measured from CallDate.
 */
using System;
using Garrora.ReportClasses;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	[System.ComponentModel.TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XJob>))]
	public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
	{
		/// <summary>
		/// Uses the table registered for TJob in TConst.ObjectMetadata, so this view reads from the
		/// same table as TJob.
		/// </summary>
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TJob)].DatabaseTable; } }
		/// <summary>
		/// Returns a fixed pipe-separated descriptor exactly as written.
		/// </summary>
		public override string GetSearchIDFieldName
		{
			get
			{
				return "ID|(int)|Job|ID";
			}
		}
		/// <summary>
		/// Builds a new TJobSearch on every call; no instance is shared between calls.
		/// </summary>
		public override Garrora.Search.TSearch GetSearchObject()
		{
			return new Garrora.Search.TJobSearch();
		}
		public override Type GetTBaseType()
		{
			return typeof(TJob);
		}

		/// <summary>
		/// JobNumber is the number that identifies this job as a document.
		/// </summary>
		public int GetDocumentNumber()
		{
			return JobNumber;
		}
		/// <summary>
		/// Passes JobNumber as a lambda instead of a string literal, so renaming the property is
		/// caught at compile time.
		/// </summary>
		public string GetDocumentNumberPropertyName()
		{
			return GetPropertyName(() => JobNumber);
		}

		public eClassificationTableName ClassificationTable
		{
			get
			{
				return eClassificationTableName.JobSheet;
			}
		}

		/// <summary>
		/// Passes every argument on unchanged to the generic RunReport, with XJob as the type
		/// argument.
		/// </summary>
		public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, System.Collections.Generic.IEnumerable<int> siteGroupings)
		{
			return RunReport<XJob>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// Backing flag for ActiveSLAElasped (the property keeps that spelling). The property has
		/// no setter, so only code inside the class can change it.
		/// </summary>
		private bool _ActiveSLAElapsed;
		public bool ActiveSLAElasped
		{
			get
			{
				return _ActiveSLAElapsed;
			}
		}
		/// <summary>
		/// Backing flag for SLABreached, exposed read-only in the same way as _ActiveSLAElapsed.
		/// </summary>
		private bool _SLABreached;
		public bool SLABreached
		{
			get
			{
				return _SLABreached;
			}
		}

		/// <summary>
		/// JobNumber is a plain column with a private setter. It also supplies the document number
		/// and the MIN and MAX aggregates.
		/// </summary>
		[GarroraReportOptions(true, true, "Job No"), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX), XField("JobNumber")]
		public int JobNumber { get; private set; }

		[XField("IsTemplate")]
		public bool IsTemplate { get; private set; }

		[GarroraReportOptions(true, false, "Prefix"), XGroupable, XField("Prefix")]
		public string Prefix { get; private set; }

		[GarroraReportOptions(true, false, "All Day"), XGroupable, XField("AllDay")]
		public bool AllDay { get; private set; }
		/// <summary>
		/// Returns the whole CallDate, time included. Only the DateOnly display format hides the
		/// time. CallDate_Time works the same way with TimeOnly.
		/// </summary>
		[GarroraReportOptions(true, false, "Call Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[XPropertyDependency("this", "CallDate")]
		public DateTime? CallDate_Date { get { return CallDate; } }
		[GarroraReportOptions(true, false, "Call Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
		[XPropertyDependency("this", "CallDate")]
		public DateTime? CallDate_Time { get { return CallDate; } }
		/// <summary>
		/// Nullable, so a job can have no call date. The duration and response-time properties then
		/// return null.
		/// </summary>
		[GarroraReportOptions(true, true, "Call Date & Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
		[XField("CallDate")]
		public DateTime? CallDate { get; private set; }

		[GarroraReportOptions(true, false, "Chargeable"), XGroupable, XField("IsChargeable")]
		public bool IsChargeable { get; private set; }

		[XField("Carriage")]
		public decimal Carriage { get; private set; }
		[XField("Callout")]
		public decimal Callout { get; private set; }

		/// <summary>
		/// Cache pair for CarriageFormatted. The flag is separate from the string because the
		/// string alone cannot show whether it has been built yet.
		/// </summary>
		private string _CarriageFormatted;
		private bool CarriageFormatted_CACHED;
		[GarroraReportOptions(true, false, "Carriage (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("this", "Currency", "Carriage")]
		public string CarriageFormatted
		{
			get
			{
				// The first read fixes the text. If Currency or Carriage changes afterwards, this
				// keeps returning the old string until CarriageFormatted_CACHED is cleared.
				if (!CarriageFormatted_CACHED)
				{
					// With no currency, the default ToString() of the current culture is used.
					// With a currency, its DisplayFormat is used; for a format such as "N2", 12.5
					// becomes "12.50".
					if (Currency == null)
					{
						_CarriageFormatted = Carriage.ToString();
					}
					else
					{
						_CarriageFormatted = Carriage.ToString(Currency.DisplayFormat);
					}
					CarriageFormatted_CACHED = true;
				}
				return _CarriageFormatted;
			}
		}

		/// <summary>
		/// Cache pair for the Carriage amount converted to the default currency.
		/// </summary>
		private bool CarriageNativeCurrency_CACHED;
		private decimal _CarriageNativeCurrency;
		[GarroraReportOptions(true, false, "Carriage (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "Carriage", "ExchangeRate", "DefaultCurrency", "Currency")]
		public decimal CarriageNativeCurrency
		{
			get
			{
				if (!CarriageNativeCurrency_CACHED)
				{
					// Converts only when both the job currency and the default currency are
					// present. It passes the job's ID and ExchangeRate and the default currency's
					// ID and ExchangeRate to Utils.ConvertBetweenExchangeRates.
					if (Currency != null && DefaultCurrency != null)
					{
						_CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(Carriage, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						// If either currency is null, the raw Carriage amount is treated as
						// already native. The Sum in reports then adds it unconverted.
						_CarriageNativeCurrency = Carriage;
					}
					CarriageNativeCurrency_CACHED = true;
				}
				return _CarriageNativeCurrency;
			}
		}

		/// <summary>
		/// Cache pair for CalloutFormatted, which follows the same rules as CarriageFormatted but
		/// for Callout.
		/// </summary>
		private string _CalloutFormatted;
		private bool CalloutFormatted_CACHED;
		[GarroraReportOptions(true, false, "Callout (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("this", "Currency", "Callout")]
		public string CalloutFormatted
		{
			get
			{
				if (!CalloutFormatted_CACHED)
				{
					if (Currency == null)
					{
						_CalloutFormatted = Callout.ToString();
					}
					else
					{
						_CalloutFormatted = Callout.ToString(Currency.DisplayFormat);
					}
					CalloutFormatted_CACHED = true;
				}
				return _CalloutFormatted;
			}
		}

		/// <summary>
		/// Cache pair for CalloutNativeCurrency, which converts Callout under the same null rules
		/// as CarriageNativeCurrency.
		/// </summary>
		private bool CalloutNativeCurrency_CACHED;
		private decimal _CalloutNativeCurrency;
		[GarroraReportOptions(true, false, "Callout (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "Callout", "ExchangeRate", "DefaultCurrency", "Currency")]
		public decimal CalloutNativeCurrency
		{
			get
			{
				if (!CalloutNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_CalloutNativeCurrency = Utils.ConvertBetweenExchangeRates(Callout, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_CalloutNativeCurrency = Callout;
					}
					CalloutNativeCurrency_CACHED = true;
				}
				return _CalloutNativeCurrency;
			}
		}

		[XField("RoundItemTax")]
		public bool RoundItemTax { get; private set; }

		#region Notes
		/// <summary>
		/// Passed by ref to each of the three BuildNote calls below. Whatever BuildNote records in
		/// it on one call is seen by the next, whichever plain-text property is read first.
		/// </summary>
		private bool Notes_Sorted;
		/// <summary>
		/// Notes has a private setter and is filled through its XPrecachedListProperty attribute,
		/// keyed by ID and "[Job]". It may be null until that happens.
		/// </summary>
		[XPrecachedListProperty("ID", "[Job]")]
		public System.Collections.Generic.List<XNote> Notes
		{
			get
			{
				return _Notes;
			}
			private set
			{
				_Notes = value;
			}
		}
		private System.Collections.Generic.List<XNote> _Notes;

		/// <summary>
		/// Left-joins Note rows whose ForeignID and ForeignTable match this job's ID and the
		/// literal "[Job]". Only active notes are read, and a job with no notes still appears.
		/// </summary>
		[XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active, eXJoinType.LEFT)]
		public System.Collections.Generic.List<XNote> Notes_FORPRELOAD { get; private set; }
		/// <summary>
		/// Returns false in every case. What it contributes is its attribute, which lists the Note
		/// columns read through Notes_FORPRELOAD.
		/// </summary>
		[XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
		public bool Notes_FORPRELOAD_Thing { get { return false; } }

		/// <summary>
		/// Cache pair for the "WorkToBeDone" text that BuildNote builds from Notes. The first read
		/// fixes it, so Notes and UseTimestampOnNotesAndDescription must be set before then.
		/// </summary>
		private string _Description_PlainText;
		private bool Description_PlainText_CACHED;
		[GarroraReportOptions(true, true, "Work To Be Done (Plain Text)"), XPropertyDependency("this", "Notes", "UseTimestampOnNotesAndDescription")]
		public string Description_PlainText
		{
			get
			{
				if (!Description_PlainText_CACHED)
				{
					// The third argument picks which notes are used. The sibling properties pass
					// "ActualWorkDone" and "Notes" with the same list and timestamp setting.
					_Description_PlainText = BuildNote(Notes, UseTimestampOnNotesAndDescription, "WorkToBeDone", ref Notes_Sorted);
					Description_PlainText_CACHED = true;
				}
				return _Description_PlainText;
			}
		}
		private string _ActualWorkDone_PlainText;
		private bool ActualWorkDone_PlainText_CACHED;
		[GarroraReportOptions(true, true, "Actual Work Done (Plain Text)"), XPropertyDependency("this", "Notes", "UseTimestampOnNotesAndDescription")]
		public string ActualWorkDone_PlainText
		{
			get
			{
				if (!ActualWorkDone_PlainText_CACHED)
				{
					// Kept in its own cache, separate from Description_PlainText, even though both
					// read the same Notes list.
					_ActualWorkDone_PlainText = BuildNote(Notes, UseTimestampOnNotesAndDescription, "ActualWorkDone", ref Notes_Sorted);
					ActualWorkDone_PlainText_CACHED = true;
				}
				return _ActualWorkDone_PlainText;
			}
		}
		private string _Notes_PlainText;
		private bool Notes_PlainText_CACHED;
		[GarroraReportOptions(true, true, "Notes (Plain Text)"), XPropertyDependency("this", "Notes", "UseTimestampOnNotesAndDescription")]
		public string Notes_PlainText
		{
			get
			{
				if (!Notes_PlainText_CACHED)
				{
					// Builds the general notes text. Like the two properties above, it shares
					// Notes_Sorted with them.
					_Notes_PlainText = BuildNote(Notes, UseTimestampOnNotesAndDescription, "Notes", ref Notes_Sorted);
					Notes_PlainText_CACHED = true;
				}
				return _Notes_PlainText;
			}
		}
		#endregion

		/// <summary>
		/// Plain key with no attribute. ResponsibleContact is joined by matching it against
		/// Contact.ID.
		/// </summary>
		public int ResponsibleContactID { get; private set; }
		/// <summary>
		/// Left join that reads active and archived contacts, so a job still shows a contact that
		/// has since been archived. A missing contact leaves this null.
		/// </summary>
		[XForeignKey("Contact", "ID", "ResponsibleContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XContact ResponsibleContact { get; private set; }

		/// <summary>
		/// Returns an empty string instead of null when no contact is joined, so grouping and
		/// display never see null here.
		/// </summary>
		[GarroraReportOptions(true, false, "Responsible Contact"), XPropertyDependency("ResponsibleContact", "FullName"), XGroupable]
		public string ResponsibleContactName
		{
			get
			{
				if (ResponsibleContact != null)
				{
					return ResponsibleContact.FullName;
				}
				// Returned for a job with no responsible contact.
				return "";
			}
		}

		[GarroraReportOptions(true, true, "Job Duration (To Complete Date)"), XPropertyDependency("this", "CallDate", "CompleteDate"), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public TimeSpan? JobDuration
		{
			get
			{
				// Both dates must be present and have a year after 1900. Otherwise the result is
				// null; for example, DateTime.MinValue (year 1) in either date gives null instead
				// of a huge span.
				if (CallDate.HasValue && CompleteDate.HasValue && CallDate.Value.Year > 1900 && CompleteDate.Value.Year > 1900)
				{
					TimeSpan _temp = CompleteDate.TrimSeconds().Value.Subtract(CallDate.TrimSeconds().Value);
					// Rebuilds the span from days, hours, minutes and seconds, which drops any
					// part smaller than a second. A difference of 1 day 2 h 30 min 0.5 s becomes
					// 1.02:30:00. If CompleteDate is earlier than CallDate, the result is
					// negative.
					return new TimeSpan(_temp.Days, _temp.Hours, _temp.Minutes, _temp.Seconds);
				}
				return null;
			}
		}
		[GarroraReportOptions(true, true, "Job Duration (To Complete Date) (hours)", GarroraReportOptions.eDisplayFormat.Decimal2), XPropertyDependency("this", "CallDate", "CompleteDate"), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? JobDurationDecimal
		{
			get
			{
				if (CallDate.HasValue && CompleteDate.HasValue && CallDate.Value.Year > 1900 && CompleteDate.Value.Year > 1900)
				{
					// Gives the same difference in hours, converted from double to decimal. 100
					// minutes is 1.6666… hours, which rounds to 1.67 at two places.
					decimal durationHr = Convert.ToDecimal(CompleteDate.TrimSeconds().Value.Subtract(CallDate.TrimSeconds().Value).TotalHours);
					return Utilities.Rounding.Round(durationHr, 2);
				}
				return null;
			}
		}

		[GarroraReportOptions(true, true, "Job Response Time"), XPropertyDependency("this", "CallDate", "StartDate"), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public TimeSpan? JobResponseTime
		{
			get
			{
				// Measures to StartDate instead of CompleteDate, with the same presence and
				// after-1900 checks, so a job not yet started returns null.
				if (CallDate.HasValue && StartDate.HasValue && CallDate.Value.Year > 1900 && StartDate.Value.Year > 1900)
				{
					TimeSpan _temp = StartDate.TrimSeconds().Value.Subtract(CallDate.TrimSeconds().Value);
					return new TimeSpan(_temp.Days, _temp.Hours, _temp.Minutes, _temp.Seconds);
				}
				return null;
			}
		}
		[GarroraReportOptions(true, true, "Job Response Time (hours)", GarroraReportOptions.eDisplayFormat.Decimal2), XPropertyDependency("this", "CallDate", "StartDate"), XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal? JobResponseTimeDecimal
		{
			get
			{
				if (CallDate.HasValue && StartDate.HasValue && CallDate.Value.Year > 1900 && StartDate.Value.Year > 1900)
				{
					// Gives the response time in hours to two places, worked out like
					// JobDurationDecimal; 45 minutes gives 0.75.
					decimal durationHr = Convert.ToDecimal(StartDate.TrimSeconds().Value.Subtract(CallDate.TrimSeconds().Value).TotalHours);
					return Utilities.Rounding.Round(durationHr, 2);
				}
				return null;
			}
		}

		/// <summary>
		/// Each pair below is a cached value and its flag. When the flag is false the value has not
		/// been computed; when it is true the stored value is returned unchanged.
		/// </summary>
		private decimal _JobHoursBookedTotal;
		private bool JobHoursBookedTotal_CACHED;
		private decimal _JobHoursUsedTotal;
		private bool JobHoursUsedTotal_CACHED;

		/// <summary>
		/// Nullable caches can hold null as a finished result. That is why the separate flag, not
		/// the value, marks whether the work has been done.
		/// </summary>
		private Nullable<decimal> _TotalInvoiceValue;
		private bool TotalInvoiceValue_CACHED;
		private Nullable<decimal> _TotalInvoiceValueNettThisMonth;
		private bool TotalInvoiceValueNettThisMonth_CACHED;
		private Nullable<decimal> _TotalInvoiceValueNett;
		private bool TotalInvoiceValueNett_CACHED;

		private Nullable<DateTime> _TargetCloseDate;
		private bool TargetCloseDate_CACHED;

		private string _FullJobNumber;
		private bool FullJobNumber_CACHED;

		private string _TotalGrossStoredFormatted;
		private bool TotalGrossStoredFormatted_CACHED;

		private string _TotalTaxFormatted;
		private bool TotalTaxFormatted_CACHED;

		private bool TotalTaxNativeCurrency_CACHED;
		private decimal _TotalTaxNativeCurrency;

		private decimal _TotalTax;
		private bool TotalTax_CACHED;

		private string _TotalStoredFormatted;
		private bool TotalStoredFormatted_CACHED;

		/// <summary>
		/// Filled from the precached work-hours setting instead of a job column. The same applies
		/// to the end time below.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.Settings_WorkHours_DefaultStartTime)]
		public DateTime Settings_WorkHours_DefaultStartTime { get; private set; }
		[XSpecialPrecachedObject(eXPrecachedSpecialType.Settings_WorkHours_DefaultEndTime)]
		public DateTime Settings_WorkHours_DefaultEndTime { get; private set; }
		/// <summary>
		/// Nullable, and passed as is to BuildNote by all three plain-text note properties.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
		public bool? UseTimestampOnNotesAndDescription { get; private set; }
		private string _InvoiceAddressAddressOneLine;
		private bool InvoiceAddressAddressOneLine_CACHED;
		private string _ContractNumber;
		private bool ContractNumber_CACHED;

		private string _ContractCustomerReference;
		private bool ContractCustomerReference_CACHED;

		private string _ContractLevelClassificationDescription;
		private bool ContractLevelClassificationDescription_CACHED;
		private string _ContractTypeClassificationDescription;
		private bool ContractTypeClassificationDescription_CACHED;
		private Nullable<bool> _ContractSuspended;
		private bool ContractSuspended_CACHED;
		private Nullable<DateTime> _ContractVisitStartDate;
		private bool ContractVisitStartDate_CACHED;
		private Nullable<DateTime> _ContractVisitEndDate;
		private bool ContractVisitEndDate_CACHED;
		/// <summary>
		/// These linker lists are cached the same way as scalar values. Once the flag is set, the
		/// same list instance is returned on each read.
		/// </summary>
		private System.Collections.Generic.List<XVContractVisitLinker> _EffectiveContractVisitLinkers;
		private bool EffectiveContractVisitLinkers_CACHED;
		private System.Collections.Generic.List<XVInvoiceLinker> _EffectiveInvoiceLinkers;
		private bool EffectiveInvoiceLinkers_CACHED;
		private System.Collections.Generic.List<XVProjectLinker> _EffectiveProjectLinkers;
		private bool EffectiveProjectLinkers_CACHED;
		private System.Collections.Generic.List<XVQuoteLinker> _EffectiveQuoteLinkers;
		private bool EffectiveQuoteLinkers_CACHED;
		private System.Collections.Generic.List<XVPOLinker> _EffectivePOLinkers;
		private bool EffectivePOLinkers_CACHED;
		private System.Collections.Generic.List<XVPILinker> _EffectivePILinkers;
		private bool EffectivePILinkers_CACHED;

		private bool TotalStoredNativeCurrency_CACHED;
		private decimal _TotalStoredNativeCurrency;

		private bool TotalGrossStoredNativeCurrency_CACHED;
		private decimal _TotalGrossStoredNativeCurrency;
		private decimal _TotalCost;
		private bool TotalCost_CACHED;

		private string _TotalStoredCostFormatted;
		private bool TotalStoredCostFormatted_CACHED;

		private bool TotalStoredCostNativeCurrency_CACHED;
		private decimal _TotalStoredCostNativeCurrency;

		private decimal _TotalMaterialCostNativeCurrency;
		private bool TotalMaterialCostNativeCurrency_CACHED;

		private decimal _TotalTimeCostNativeCurrency;
		private bool TotalTimeCostNativeCurrency_CACHED;

		private decimal _TotalMiscCostNativeCurrency;
		private bool TotalMiscCostNativeCurrency_CACHED;

		private decimal _TotalMaterialNativeCurrency;
		private bool TotalMaterialNativeCurrency_CACHED;

		private decimal _TotalTimeNativeCurrency;
		private bool TotalTimeNativeCurrency_CACHED;

		private decimal _TotalMiscNativeCurrency;
		private bool TotalMiscNativeCurrency_CACHED;

		private string _TotalMaterialFormatted;
		private bool TotalMaterialFormatted_CACHED;
		private decimal _TotalMaterial;
		private bool TotalMaterial_CACHED;

		private decimal _TotalTravelTime;
		private bool TotalTravelTime_CACHED;

		private string _TotalTimeFormatted;
		private bool TotalTimeFormatted_CACHED;
		private decimal _TotalTime;
		private bool TotalTime_CACHED;

		private string _TotalMiscFormatted;
		private bool TotalMiscFormatted_CACHED;
		private decimal _TotalMisc;
		private bool TotalMisc_CACHED;

		private string _TotalMaterialCostFormatted;
		private bool TotalMaterialCostFormatted_CACHED;
		private decimal _TotalMaterialCost;
		private bool TotalMaterialCost_CACHED;

		private string _TotalTimeCostFormatted;
		private bool TotalTimeCostFormatted_CACHED;
		private decimal _TotalTimeCost;
		private bool TotalTimeCost_CACHED;

		private string _TotalMiscCostFormatted;
		private bool TotalMiscCostFormatted_CACHED;
		private decimal _TotalMiscCost;
		private bool TotalMiscCost_CACHED;

		private string _EquipmentReference;
		private bool EquipmentReference_CACHED;
		private string _EquipmentMake;
		private bool EquipmentMake_CACHED;
		private string _EquipmentModel;
		private bool EquipmentModel_CACHED;
		private Nullable<DateTime> _EquipmentInstallDate;
		private bool EquipmentInstallDate_CACHED;
		private string _EquipmentPlantLocation;
		private bool EquipmentPlantLocation_CACHED;
		private string _EquipmentSerial;
		private bool EquipmentSerial_CACHED;
		private string _EquipmentDescription;
		private bool EquipmentDescription_CACHED;

		private bool EngineerPlanningNames_CACHED;
		private string _EngineerPlanningNames;

		/// <summary>
		/// Some flags in this block are public, unlike the others, so code outside the class can
		/// read them or clear them to force the value to be computed again.
		/// </summary>
		private System.Nullable<decimal> _QuoteCalloutCharge;
		public bool QuoteCalloutCharge_CACHED;
		private System.Nullable<DateTime> _QuoteDate_DateTime;
		public bool QuoteDate_DateTime_CACHED;
		private string _QuoteDate;
		public bool QuoteDate_CACHED;
		private string _QuoteNumber;
		private bool QuoteNumber_CACHED;

		private Nullable<decimal> _QuoteTotalNativeCurrency;
		private bool QuoteTotalNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalMaterialsNativeCurrency;
		private bool QuoteTotalMaterialsNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalMaterialsCostNativeCurrency;
		private bool QuoteTotalMaterialsCostNativeCurrency_CACHED;

		/// <summary>
		/// The Diff_ caches hold non-nullable decimals, so zero is a possible stored result. Only
		/// the public flag shows whether zero was computed or is simply the default.
		/// </summary>
		private decimal _Diff_JobMaterialCost_POCost_NativeCurrency;
		public bool Diff_JobMaterialCost_POCost_NativeCurrency_CACHED;
		private decimal _Diff_JobMaterialCost_PICost_NativeCurrency;
		public bool Diff_JobMaterialCost_PICost_NativeCurrency_CACHED;

		private decimal _Diff_JobMaterialCharge_PICost_NativeCurrency;
		public bool Diff_JobMaterialCharge_PICost_NativeCurrency_CACHED;
		private decimal _Diff_JobMaterialCharge_POCost_NativeCurrency;
		public bool Diff_JobMaterialCharge_POCost_NativeCurrency_CACHED;

		private decimal _Diff_QuoteCharge_InvoiceCharge_NativeCurrency;
		public bool Diff_QuoteCharge_InvoiceCharge_NativeCurrency_CACHED;

		private decimal _Diff_QuoteCharge_JobCharge_NativeCurrency;
		public bool Diff_QuoteCharge_JobCharge_NativeCurrency_CACHED;

		private decimal _Diff_QuoteCharge_JobCost_NativeCurrency;
		public bool Diff_QuoteCharge_JobCost_NativeCurrency_CACHED;

		private decimal _Diff_QuoteHours_JobHoursUsed;
		public bool Diff_QuoteHours_JobHoursUsed_CACHED;
		private decimal _Diff_QuoteHours_JobHoursBooked;
		public bool Diff_QuoteHours_JobHoursBooked_CACHED;

		private decimal _Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency;
		public bool Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency_CACHED;

		private decimal _Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency;
		public bool Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency_CACHED;

		private decimal _Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency;
		public bool Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency_CACHED;

		private Nullable<decimal> _QuoteTotalLabourNativeCurrency;
		private bool QuoteTotalLabourNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalLabourCostNativeCurrency;
		private bool QuoteTotalLabourCostNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalMiscNativeCurrency;
		private bool QuoteTotalMiscNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalMiscCostNativeCurrency;
		private bool QuoteTotalMiscCostNativeCurrency_CACHED;
		private Nullable<decimal> _QuoteTotalCostNativeCurrency;
		private bool QuoteTotalCostNativeCurrency_CACHED;

		private Nullable<decimal> _QuoteTotalHours;
		private bool QuoteTotalHours_CACHED;

		private string _PONumber;
		private bool PONumber_CACHED;
		private Nullable<decimal> _POTotalNativeCurrency;
		private bool POTotalNativeCurrency_CACHED;
		private Nullable<decimal> _LinkedPOItemsTotalNativeCurrency;
		private bool LinkedPOItemsTotalNativeCurrency_CACHED;

		private Nullable<DateTime> _PIDate;
		private bool PIDate_CACHED;
		private string _PIInvoiceRef;
		private bool PIInvoiceRef_CACHED;
		private Nullable<decimal> _PITotalNativeCurrency;
		private bool PITotalNativeCurrency_CACHED;

		private Nullable<decimal> _PCTotalNativeCurrency;
		private bool PCTotalNativeCurrency_CACHED;
		private Nullable<decimal> _PCTotalGrossNativeCurrency;
		private bool PCTotalGrossNativeCurrency_CACHED;
		private Nullable<decimal> _PCTotalTaxNativeCurrency;
		private bool PCTotalTaxNativeCurrency_CACHED;
		private Nullable<decimal> _LinkedPIItemsTotalNativeCurrency;
		private bool LinkedPIItemsTotalNativeCurrency_CACHED;
		private Nullable<decimal> _LinkedPIFromPOItemsTotalNativeCurrency;
		private bool LinkedPIFromPOItemsTotalNativeCurrency_CACHED;

		private string _ProjectNumber;
		private bool ProjectNumber_CACHED;
		/// <summary>
		/// Cached list of invoice IDs. InvoiceNumbers and InvoiceNumber have their own string
		/// caches and are not filled from this field.
		/// </summary>
		private System.Collections.Generic.List<int> _InvoiceIDs;
		private bool InvoiceIDs_CACHED;
		private string _InvoiceNumbers;
		private bool InvoiceNumbers_CACHED;
		private string _InvoiceNumber;
		private bool InvoiceNumber_CACHED;
		private Nullable<DateTime> _InvoiceDate;
		private bool InvoiceDate_CACHED;
		/// <summary>
		/// DocumentsAsString and the printed, emailed and PDF flags each have their own cache flag,
		/// so reading one does not compute the others.
		/// </summary>
		private bool DocumentsAsString_CACHED;
		private string _DocumentsAsString;
		private bool _IsPrinted;
		private bool IsPrinted_CACHED;
		private bool _IsEmailed;
		private bool IsEmailed_CACHED;
		private bool _IsPDF;
		private bool IsPDF_CACHED;

		#region Service Instructions
		/// <summary>
		/// Cache pairs for service-instruction numbers and linker lists, kept on the same pattern
		/// as the other linker caches.
		/// </summary>
		private string _SINumbers;
		private bool SINumbers_CACHED;
		private System.Collections.Generic.List<XVSILinker> _EffectiveSILinkers;
		private bool EffectiveSILinkers_CACHED;
		#endregion
	}
}
