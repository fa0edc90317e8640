/*
 * Derives read-only job figures for lists and reports: hours booked and used, invoiced totals net
 * of credits, SLA values and date parts for grouping. Most computed values are worked out on first
 * read, stored in a backing field and marked with a _CACHED flag, so later reads return the stored
 * value without walking the related collections again. The three invoice totals walk the job's
 * effective invoice linkers and subtract credits raised against those invoices. Before adding an
 * invoice or credit they ask CustomValueRegistered, and they pass each amount they use to
 * RegisterCustomTotalValue. The SLA properties read from one linked SLA instance and fall back to
 * fixed defaults when the job has none.
 */
using System;
using System.Drawing;

using Garrora.Utilities;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
    {
        #region Item/Activity Hours

        #region JobHoursBookedTotal - [COMPLEX] // GROUPABLE

        /// <summary>
        /// Total hours booked to the job across all engineer planning entries, rounded to two
        /// decimals. The dependency attributes list the two work-hours settings on the job and the
        /// AllDay, StartDate and EndDate fields of each planning entry, which are the only inputs
        /// the getter reads.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM
          )]
        [GarroraReportOptions(true, false, "Hours Booked to Job"
          , GarroraReportOptions.eDisplayFormat.None
          , GarroraReportOptions.eSummaryType.Sum
          , GarroraReportOptions.eUsage.ListsAndReports
        )]
        [XPropertyDependency("this", new String[] { "Settings_WorkHours_DefaultStartTime", "Settings_WorkHours_DefaultEndTime" })]
        [XPropertyDependency("EngineerPlanning", new String[] { "AllDay", "StartDate", "EndDate" })]
        public Decimal JobHoursBookedTotal
        {
            get
            {
                // The first read computes and stores the total; after the flag is set, changes to
                // EngineerPlanning or the work-hours settings are not seen until the flag is set
                // back to false.
                if (this.JobHoursBookedTotal_CACHED == false)
                {
                    // A new Decimal is zero, so a job with no planning collection or an empty one
                    // reports 0 hours.
                    Decimal _Total = new Decimal();

                    if (this.EngineerPlanning != null)
                    {
                        foreach (XEngineerPlanning EPlan in this.EngineerPlanning)
                        {
                            // An all-day entry counts one standard working day from the settings,
                            // not the entry's own dates; with a default start of 08:30 and end of
                            // 17:00 it adds 8.5 hours whatever span the entry covers.
                            if (EPlan.AllDay)
                            {
                                TimeSpan Time = this.Settings_WorkHours_DefaultEndTime.Subtract
                                  (
                                    this.Settings_WorkHours_DefaultStartTime
                                  );

                                _Total = _Total + Convert.ToDecimal(Time.TotalHours);
                            }
                            else
                            {
                                // A timed entry adds its own span; 09:00 to 11:15 adds 2.25 hours,
                                // so together with the all-day entry above the running total
                                // becomes 10.75.
                                TimeSpan Time = EPlan.EndDate.Subtract(EPlan.StartDate);
                                _Total = _Total + Convert.ToDecimal(Time.TotalHours);
                            }
                        }
                    }

                    // Rounding happens once on the finished sum, not on each entry, so small
                    // fractions from many entries add up before the result is cut to two places.
                    this._JobHoursBookedTotal = Rounding.Round(_Total, 2);

                    this.JobHoursBookedTotal_CACHED = true;
                }

                return this._JobHoursBookedTotal;
            }
        }

        #endregion

        #region JobHoursUsedTotal - [COMPLEX] // GROUPABLE

        /// <summary>
        /// Hours actually worked on the job, taken from its job items rather than from the planning
        /// entries. The dependency attribute names HoursDurationDecimal and ItemType on JobItems,
        /// the two fields the filter and the sum use.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM
          )]
        [GarroraReportOptions(true, false, "Hours Used on Job"
          , GarroraReportOptions.eDisplayFormat.None
          , GarroraReportOptions.eSummaryType.Sum
          , GarroraReportOptions.eUsage.ListsAndReports
        )]
        [XPropertyDependency("JobItems", new String[] { "HoursDurationDecimal", "ItemType" })]
        public Decimal JobHoursUsedTotal
        {
            get
            {
                if (this.JobHoursUsedTotal_CACHED == false)
                {
                    // The backing field is reset before summing because it is also the running
                    // total; without this a second computation after the cache flag is cleared
                    // would add onto the old result.
                    this._JobHoursUsedTotal = 0;

                    if (this.JobItems != null)
                    {
                        // Only items whose ItemType is exactly "TIME" count; the == comparison is
                        // case-sensitive, so "Time" or "time " are left out. A null JobItems
                        // leaves the total at 0.
                        foreach (XJobItem JobItem in this.JobItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            // Unlike JobHoursBookedTotal this sum is not rounded, so it keeps
                            // whatever precision the items carry.
                            this._JobHoursUsedTotal = this._JobHoursUsedTotal + JobItem.HoursDurationDecimal;
                        }
                    }

                    this.JobHoursUsedTotal_CACHED = true;
                }

                return this._JobHoursUsedTotal;
            }
        }

        #endregion

        #endregion

        #region Invoiced Amounts

        #region TotalInvoiceValue - [COMPLEX] - Currency(Gross)

        /// <summary>
        /// Gross value of the job's invoices in native currency, less the gross value of credits
        /// raised against those invoices. The dependency attributes name the InvoiceLinkers
        /// relation for SQL Server and InvoiceLinkers1 and InvoiceLinkers2 for Access, with the
        /// gross, invoice ID and credit fields each linker must supply.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM
          )]
        [GarroraReportOptions(true, false, "Total Invoice Value (Gross - Native Currency)"
          , GarroraReportOptions.eDisplayFormat.Money
          , GarroraReportOptions.eSummaryType.Custom
          , GarroraReportOptions.eUsage.ListsAndReports
        )]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new String[] { "TotalGrossStoredNativeCurrency", "InvoiceID", "TotalCreditGrossNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new String[] { "TotalGrossStoredNativeCurrency", "InvoiceID", "TotalCreditGrossNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new String[] { "TotalGrossStoredNativeCurrency", "InvoiceID", "TotalCreditGrossNativeCurrency" })]
        public Decimal? TotalInvoiceValue
        {
            get
            {
                if (this.TotalInvoiceValue_CACHED == false)
                {
                    // Starting at null lets the result tell a job with no stored amounts (null)
                    // apart from one whose invoices and credits cancel out (0).
                    this._TotalInvoiceValue = null;

                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker Linker in this.EffectiveInvoiceLinkers)
                        {
                            // An invoice adds to the total only when its linker carries a stored
                            // gross amount; linkers with no amount are passed over, though their
                            // credits are still looked at below.
                            if (Linker.TotalGrossStoredNativeCurrency != null)
                            {
                                Int32 TargetID = Linker.InvoiceID;
                                String TargetCustomPropertyName = "TotalInvoiceValue";

                                // The invoice is only counted when CustomValueRegistered reports
                                // nothing for this property name, the XInvoice type and this
                                // invoice ID; RegisterCustomTotalValue below is then given the
                                // same name and ID.
                                if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XInvoice), TargetID) == false)
                                {
                                    Decimal _Amount = Linker.TotalGrossStoredNativeCurrency.Value;

                                    // The null test is needed because adding a Decimal to a null
                                    // Decimal? gives null in C#, so the first amount has to be
                                    // assigned rather than added.
                                    if (this._TotalInvoiceValue != null)
                                    {
                                        this._TotalInvoiceValue = this._TotalInvoiceValue + _Amount;
                                    }
                                    else
                                    {
                                        this._TotalInvoiceValue = _Amount;
                                    }

                                    // The invoice amount is passed on as a positive figure
                                    // together with the job and invoice types, after it has
                                    // already been added to the running total.
                                    this.RegisterCustomTotalValue
                                    (
                                        TargetCustomPropertyName,
                                        TargetID,
                                        _Amount,
                                        typeof(XJob),
                                        typeof(XInvoice)
                                    );
                                }
                            }

                            // The credit step depends only on the linker's credit total being
                            // non-null, not on the invoice step above, so a job whose only amounts
                            // are credits ends up negative: a 200 credit with no stored invoice
                            // gross gives -200.
                            if (Linker.TotalCreditGrossNativeCurrency != null)
                            {
                                if (Linker.Invoice.EffectiveCreditLinkers != null)
                                {
                                    // Every effective credit linker of the linked invoice is
                                    // walked, each checked by credit ID, so the amount subtracted
                                    // comes from the credit linkers and not from the invoice
                                    // linker's own credit total.
                                    foreach (XVCreditLinker CreditLinker in Linker.Invoice.EffectiveCreditLinkers)
                                    {
                                        if (CreditLinker.TotalGrossStoredNativeCurrency != null)
                                        {
                                            Int32 TargetID = CreditLinker.CreditID;
                                            String TargetCustomPropertyName = "TotalInvoiceValue";

                                            if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XCredit), TargetID) == false)
                                            {
                                                Decimal _Amount = CreditLinker.TotalGrossStoredNativeCurrency.Value;

                                                if (this._TotalInvoiceValue != null)
                                                {
                                                    // Example: an invoice of 1000 gross followed by a
                                                    // credit of 200 gross leaves 800.
                                                    this._TotalInvoiceValue = this._TotalInvoiceValue - _Amount;
                                                }
                                                else
                                                {
                                                    this._TotalInvoiceValue = -_Amount;
                                                }

                                                // The credit is passed on as a negative amount with
                                                // the XCredit type, matching how it was taken off
                                                // the running total.
                                                this.RegisterCustomTotalValue
                                                (
                                                  TargetCustomPropertyName,
                                                  TargetID,
                                                  -_Amount,
                                                  typeof(XJob),
                                                  typeof(XCredit)
                                                );
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Set only after every linker and credit has been processed, so a getter that
                    // stops partway leaves the flag false.
                    this.TotalInvoiceValue_CACHED = true;
                }

                return this._TotalInvoiceValue;
            }
        }

        #endregion

        #region TotalInvoiceValue_ThisMonth - [COMPLEX] - Currency(Nett)

        /// <summary>
        /// Net value of invoices dated in the current calendar month, less net credits also dated
        /// in the current month. The dependency attributes add InvoiceDate and CreditMaxDate to the
        /// linker fields used by TotalInvoiceValueNett.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM
          )]
        [GarroraReportOptions(true, false, "Total Invoice Value this month (Nett - Native Currency)"
          , GarroraReportOptions.eDisplayFormat.Money
          , GarroraReportOptions.eSummaryType.Custom
          , GarroraReportOptions.eUsage.ListsAndReports
        )]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency", "InvoiceDate", "CreditMaxDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency", "InvoiceDate", "CreditMaxDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency", "InvoiceDate", "CreditMaxDate" })]
        public Decimal? TotalInvoiceValueNettThisMonth
        {
            get
            {
                if (this.TotalInvoiceValueNettThisMonth_CACHED == false)
                {
                    // Null until some amount is found, for the same reason as TotalInvoiceValue:
                    // null means nothing this month, 0 means amounts that cancel.
                    this._TotalInvoiceValueNettThisMonth = null;

                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker Linker in this.EffectiveInvoiceLinkers)
                        {
                            // An invoice with no date never counts. Year and month are both
                            // compared with today's date, so March of last year is left out;
                            // because the result is cached, the month is the one in effect when
                            // the cache was filled.
                            if (Linker.InvoiceDate.HasValue)
                            {
                                if (Linker.InvoiceDate.Value.Year == DateTime.Today.Year) // - [EXPENSIVE]
                                {
                                    if (Linker.InvoiceDate.Value.Month == DateTime.Today.Month) // - [EXPENSIVE]
                                    {
                                        if (Linker.TotalNettStoredNativeCurrency != null)
                                        {
                                            Int32 TargetID = Linker.InvoiceID;
                                            // This total passes its own property name to
                                            // CustomValueRegistered and RegisterCustomTotalValue,
                                            // so its checks use a different name from
                                            // TotalInvoiceValue and TotalInvoiceValueNett.
                                            String TargetCustomPropertyName = "TotalInvoiceValueNettThisMonth";

                                            if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XInvoice), TargetID) == false)
                                            {
                                                Decimal _Amount = Linker.TotalNettStoredNativeCurrency.Value;

                                                if (this._TotalInvoiceValueNettThisMonth != null)
                                                {
                                                    this._TotalInvoiceValueNettThisMonth = this._TotalInvoiceValueNettThisMonth + _Amount;
                                                }
                                                else
                                                {
                                                    this._TotalInvoiceValueNettThisMonth = _Amount;
                                                }

                                                this.RegisterCustomTotalValue
                                                (
                                                    TargetCustomPropertyName,
                                                    TargetID,
                                                    _Amount,
                                                    typeof(XJob),
                                                    typeof(XInvoice)
                                                );
                                            }
                                        }

                                        // Credits are only reached for invoices that already
                                        // passed the current-month test, and each credit must also
                                        // be dated in the current month itself: a 500 invoice from
                                        // this month with a 100 credit this month gives 400, but a
                                        // credit dated last month is ignored.
                                        if (Linker.TotalCreditNettNativeCurrency != null)
                                        {
                                            if (Linker.Invoice.EffectiveCreditLinkers != null)
                                            {
                                                foreach (XVCreditLinker CreditLinker in Linker.Invoice.EffectiveCreditLinkers)
                                                {
                                                    if (CreditLinker.CreditDate.HasValue)
                                                    {
                                                        if (CreditLinker.CreditDate.Value.Year == DateTime.Today.Year) // - [EXPENSIVE]
                                                        {
                                                            if (CreditLinker.CreditDate.Value.Month == DateTime.Today.Month) // - [EXPENSIVE]
                                                            {
                                                                if (CreditLinker.TotalNettStoredNativeCurrency != null)
                                                                {
                                                                    Int32 TargetID = CreditLinker.CreditID;
                                                                    String TargetCustomPropertyName = "TotalInvoiceValueNettThisMonth";

                                                                    if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XCredit), TargetID) == false)
                                                                    {
                                                                        // The credit's net amount is taken from its own
                                                                        // credit linker, not from the invoice linker's
                                                                        // credit total, which only decides whether the
                                                                        // credit linkers are walked at all.
                                                                        Decimal _Amount = CreditLinker.TotalNettStoredNativeCurrency.Value;

                                                                        if (this._TotalInvoiceValueNettThisMonth != null)
                                                                        {
                                                                            this._TotalInvoiceValueNettThisMonth = this._TotalInvoiceValueNettThisMonth - _Amount;
                                                                        }
                                                                        else
                                                                        {
                                                                            // With no invoice amount counted yet, a qualifying
                                                                            // credit makes the monthly total negative.
                                                                            this._TotalInvoiceValueNettThisMonth = -_Amount;
                                                                        }

                                                                        this.RegisterCustomTotalValue
                                                                        (
                                                                            TargetCustomPropertyName,
                                                                            TargetID,
                                                                            -_Amount,
                                                                            typeof(XJob),
                                                                            typeof(XCredit)
                                                                        );
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    this.TotalInvoiceValueNettThisMonth_CACHED = true;
                }

                return this._TotalInvoiceValueNettThisMonth;
            }
        }

        #endregion

        #region TotalInvoiceValue - [COMPLEX] - Currency(Nett)

        /// <summary>
        /// Net counterpart of TotalInvoiceValue: same walk over invoice linkers and their credits,
        /// using net stored amounts and its own property name, with no date filter.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX
          , Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM
          )]
        [GarroraReportOptions(true, false, "Total Invoice Value (Nett - Native Currency)"
          , GarroraReportOptions.eDisplayFormat.Money
          , GarroraReportOptions.eSummaryType.Custom
          , GarroraReportOptions.eUsage.ListsAndReports
        )]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new String[] { "TotalNettStoredNativeCurrency", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        public Decimal? TotalInvoiceValueNett
        {
            get
            {
                if (this.TotalInvoiceValueNett_CACHED == false)
                {
                    // Reset to null on each computation so the null-versus-zero meaning described
                    // for the gross total also holds here.
                    this._TotalInvoiceValueNett = null;

                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker Linker in this.EffectiveInvoiceLinkers)
                        {
                            if (Linker.TotalNettStoredNativeCurrency != null)
                            {
                                Int32 TargetID = Linker.InvoiceID;
                                String TargetCustomPropertyName = "TotalInvoiceValueNett";

                                if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XInvoice), TargetID) == false)
                                {
                                    Decimal _Amount = Linker.TotalNettStoredNativeCurrency.Value;

                                    if (this._TotalInvoiceValueNett != null)
                                    {
                                        this._TotalInvoiceValueNett = this._TotalInvoiceValueNett + _Amount;
                                    }
                                    else
                                    {
                                        // First amount found is assigned, since adding to a null
                                        // Decimal? would leave it null.
                                        this._TotalInvoiceValueNett = _Amount;
                                    }

                                    this.RegisterCustomTotalValue
                                    (
                                        TargetCustomPropertyName,
                                        TargetID,
                                        _Amount,
                                        typeof(XJob),
                                        typeof(XInvoice)
                                    );
                                }
                            }

                            // As with the gross total, credits are examined whenever the linker's
                            // net credit total is present, even if the invoice's own net amount
                            // was null and not added.
                            if (Linker.TotalCreditNettNativeCurrency != null)
                            {
                                if (Linker.Invoice.EffectiveCreditLinkers != null)
                                {
                                    foreach (XVCreditLinker CreditLinker in Linker.Invoice.EffectiveCreditLinkers)
                                    {
                                        if (CreditLinker.TotalNettStoredNativeCurrency != null)
                                        {
                                            Int32 TargetID = CreditLinker.CreditID;
                                            String TargetCustomPropertyName = "TotalInvoiceValueNett";

                                            if (this.CustomValueRegistered(TargetCustomPropertyName, typeof(XCredit), TargetID) == false)
                                            {
                                                Decimal _Amount = CreditLinker.TotalNettStoredNativeCurrency.Value;

                                                if (this._TotalInvoiceValueNett != null)
                                                {
                                                    this._TotalInvoiceValueNett = this._TotalInvoiceValueNett - _Amount;
                                                }
                                                else
                                                {
                                                    // Example: a credit of 150 net with no invoice
                                                    // counted yet gives -150; a later 600 invoice would
                                                    // then bring the total to 450.
                                                    this._TotalInvoiceValueNett = -_Amount;
                                                }

                                                this.RegisterCustomTotalValue
                                                (
                                                    TargetCustomPropertyName,
                                                    TargetID,
                                                    -_Amount,
                                                    typeof(XJob),
                                                    typeof(XCredit)
                                                );
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    this.TotalInvoiceValueNett_CACHED = true;
                }

                return this._TotalInvoiceValueNett;
            }
        }

        #endregion

        #region DatabaseType - [INDEX] - [ENUM] // PARENT CHILD INFO

        /// <summary>
        /// Database backend this job belongs to, filled through the special precached-object
        /// mechanism and only settable from within the assembly.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DatabaseType)]
        public Core.eDatabaseType DatabaseType { get; internal set; }

        #endregion

        #endregion

        #region SLA Integration

        #region ServiceLevelAgreementColour - [COMPLEX]

        /// <summary>
        /// Display colour of the linked SLA instance, or Color.Empty when the job has no SLA, which
        /// callers can test for instead of a null.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "ServiceLevelAgreementDisplayColour" })]
        public Color ServiceLevelAgreementColour
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null) { return Color.Empty; }

                return this.ServiceLevelAgreementInstance.ServiceLevelAgreementDisplayColour;
            }
        }

        #endregion ServiceLevelAgreementColour

        #region ServiceLevelAgreementInstance

        /// <summary>
        /// Links the job to its SLA instance by pairing the pipe-separated columns in order: the
        /// instance's ForeignID with this job's ID, and its ForeignTable with the literal text
        /// [Job]. Only the foreign-key machinery sets it.
        /// </summary>
        [XForeignKey
        (
          "ServiceLevelAgreementInstance",
          "ForeignID|ForeignTable",
          "ID|#LITERAL_STRING#[Job]"
        )]
        public XServiceLevelAgreementInstance ServiceLevelAgreementInstance { get; private set; }

        #endregion

        #region ServiceLevelAgreememntIntsanceDisplayStatus - [REFERENCE/COMPLEX]

        /// <summary>
        /// Display status of the SLA, falling back to eDisplayStatus.None when no instance is
        /// linked.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "DisplayStatus" })]
        public XServiceLevelAgreementInstance.eDisplayStatus ServiceLevelAgreememntIntsanceDisplayStatus
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null)
                {
                    return XServiceLevelAgreementInstance.eDisplayStatus.None;
                }

                return this.ServiceLevelAgreementInstance.DisplayStatus;
            }
        }

        #endregion

        #region ServiceLevelAgreememntIntsanceTitle - [REFERENCE/COMPLEX]

        /// <summary>
        /// SLA title for reports; an empty string rather than null when the job has no SLA.
        /// </summary>
        [GarroraReportOptions(true, false, "SLA Title")]
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "ServiceLevelAgreementTitle" })]
        public String ServiceLevelAgreememntIntsanceTitle
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null)
                {
                    return "";
                }

                return this.ServiceLevelAgreementInstance.ServiceLevelAgreementTitle;
            }
        }

        #endregion

        #region SLAActive - [REFERENCE/COMPLEX]

        /// <summary>
        /// False when no SLA is linked, so a missing SLA reads the same as an inactive one.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "IsActive" })]
        public Boolean SLAActive
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null) { return false; }

                return this.ServiceLevelAgreementInstance.IsActive;
            }
        }

        #endregion

        #region SLAStartDateTime - [REFERENCE/COMPLEX]

        /// <summary>
        /// SLA start time, read straight from the instance.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "StartDateTime" })]
        public DateTime SLAStartDateTime
        {
            get
            {
                // With no SLA the current clock time is returned, so the value changes from one
                // read to the next and is never cached.
                if (this.ServiceLevelAgreementInstance == null) { return DateTime.Now; }

                return this.ServiceLevelAgreementInstance.StartDateTime;
            }
        }

        #endregion

        #region SLAResponseTime - [REFERENCE/COMPLEX]

        /// <summary>
        /// Response time taken from the instance's EffectiveResponseTime, or 0 when no SLA is
        /// linked.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "ResponseTime" })]
        public Int32 SLAResponseTime
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null) { return 0; }

                return this.ServiceLevelAgreementInstance.EffectiveResponseTime;
            }
        }

        #endregion

        #region ResponseTime - [REFERENCE/COMPLEX] // PROPERTY NOT COLUMN

        /// <summary>
        /// Formatted time remaining on the SLA, computed by the instance; it returns null with no
        /// SLA, unlike the title, which returns an empty string. The dependency attribute lists the
        /// instance fields the formatting relies on, including the weekend exclusion settings.
        /// </summary>
        [GarroraReportOptions(true, false, "SLA (Resposnse Time)")]
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] {"ResponseTime", "IsActive", "StartDateTime"
          , "EndDateTime", "ServiceLevelAgreememntIntsanceDisplayStatus", "TriggerTime"
          , "ExcludeWeekends", "WeekendStartDay", "WeekendEndDay", "WeekendStartTime", "WeekendEndTime"
        })]
        public String ResponseTime
        {
            get
            {
                if (this.ServiceLevelAgreementInstance == null) { return null; }

                return this.ServiceLevelAgreementInstance.FormattedTimeRemaining;
            }
        }

        #endregion

        #region ApplicableSLAs - [REFERENCE/COMPLEX] // GROUPABLE PROPERTY NOT COLUMN

        /// <summary>
        /// Groupable flag that is true only when an SLA instance is linked to the job.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Has SLA")]
        public Boolean HasSLA
        {
            get
            {
                return (this.ServiceLevelAgreementInstance != null);
            }
        }

        #endregion

        #region ResponseTimeLeft - Experimental - NOT PERSISTED PROPERTY

        /// <summary>
        /// Passes ResponseTime straight through under a second report caption; its dependency
        /// attribute points at ResponseTime on the same job.
        /// </summary>
        [GarroraReportOptions(true, false, "Response Time Remaining")]
        [XPropertyDependency("this", new String[] { "ResponseTime" })]
        public String ResponseTimeLeft
        {
            get
            {
                return this.ResponseTime;
            }
        }

        #endregion

        #region TargetCloseDate - [COMPLEX - HAVING ALREADY BEEN PERSISTED]

        /// <summary>
        /// Deadline for the job: the SLA start plus the SLA response time in minutes. The
        /// attributes allow MIN and MAX aggregation and restrict it to SQL Server.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
                            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, true, "Target Close Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [XLimitDatabaseTypes(new Core.eDatabaseType[] { Core.eDatabaseType.SQLServer })]
        [XPropertyDependency("this", new String[] { "CallDate", "LocationAddressGrouping" })]
        [XPropertyDependency("ApplicableSLAs", new String[] { "ResponseTime" })]
        public DateTime? TargetCloseDate
        {
            get
            {
                if (this.TargetCloseDate_CACHED == false)
                {
                    // With no SLA instance the getter leaves the backing field unassigned before
                    // caching and returns it as it stands.
                    if (this.ServiceLevelAgreementInstance != null)
                    {
                        DateTime _Start = this.ServiceLevelAgreementInstance.StartDateTime;
                        // ResponseTime is added as minutes: a start of 09:00 with a response time
                        // of 240 gives a target of 13:00 on the same day.
                        this._TargetCloseDate = _Start.AddMinutes(this.ServiceLevelAgreementInstance.ResponseTime);

                    }

                    this.TargetCloseDate_CACHED = true;
                }

                return this._TargetCloseDate;
            }
        }

        #endregion

        #region FullJobNumber - [COMPLEX] - NOT COLUMN

        /// <summary>
        /// Job number with its prefix, for display and reports; cached on first read like the
        /// computed totals.
        /// </summary>
        [GarroraReportOptions(true, false, "Job No (full)")]
        [XPropertyDependency("this", new System.String[] { "JobNumber", "Prefix" })]
        public String FullJobNumber
        {
            get
            {
                if (FullJobNumber_CACHED == false)
                {
                    // String concatenation treats a null Prefix as empty, so prefix "JB" with
                    // number 42 gives "JB42", while a null prefix gives "42".
                    _FullJobNumber = Prefix + JobNumber.ToString();
                    FullJobNumber_CACHED = true;
                }

                return _FullJobNumber;
            }
        }

        #endregion

        #region Year/Month[s] - [COMPLEX]

        #region StartDate

        /// <summary>
        /// Year part of the start date for grouping in reports; null when there is no start date,
        /// which keeps undated jobs in their own group.
        /// </summary>
        [XPropertyDependency("this", new String[] { "StartDate" })]
        [GarroraReportOptions(true, false, "Start Year", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? StartDateYear
        {
            get
            {
                if (this.StartDate == null) { return null; }

                return this.StartDate.Value.Year;
            }
        }

        /// <summary>
        /// Month number of the start date, 1 to 12, or null when the job has no start date.
        /// </summary>
        [XPropertyDependency("this", new String[] { "StartDate" })]
        [GarroraReportOptions(true, false, "Start Month No", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? StartDateMonthNumber
        {
            get
            {
                if (this.StartDate == null) { return null; }

                return this.StartDate.Value.Month;
            }
        }

        /// <summary>
        /// Month label for grouping by start month; empty string when there is no start date.
        /// </summary>
        [XPropertyDependency("this", new String[] { "StartDate" })]
        [GarroraReportOptions(true, false, "Start Month Name", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public String StartDateMonthName
        {
            get
            {
                if (this.StartDate == null) { return ""; }

                // The two-digit month before the name makes text order match calendar order, and
                // the invariant culture keeps the abbreviation the same for every user: March
                // gives "__MONTH03_Mar", October "__MONTH10_Oct".
                return "__MONTH" + this.StartDate.Value.Month.ToString("00") + "_" + this.StartDate.Value.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region EndDate

        /// <summary>
        /// Year of the end date, or null when there is none.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EndDate" })]
        [GarroraReportOptions(true, false, "End Year", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? EndDateYear
        {
            get
            {
                if (this.EndDate == null) { return null; }

                return this.EndDate.Value.Year;
            }
        }

        /// <summary>
        /// Month number of the end date, 1 to 12, or null when there is none.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EndDate" })]
        [GarroraReportOptions(true, false, "End Month No", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? EndDateMonthNumber
        {
            get
            {
                if (this.EndDate == null) { return null; }

                return this.EndDate.Value.Month;
            }
        }

        /// <summary>
        /// End-month label in the same "__MONTHnn_Mmm" form as the start month, so the two group
        /// and sort alike; empty when there is no end date.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EndDate" })]
        [GarroraReportOptions(true, false, "End Month Name", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public String EndDateMonthName
        {
            get
            {
                if (this.EndDate == null) { return ""; }

                return "__MONTH" + this.EndDate.Value.Month.ToString("00") + "_" + this.EndDate.Value.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region CallDate

        /// <summary>
        /// Year the job was called in, or null when no call date is set.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CallDate" })]
        [GarroraReportOptions(true, false, "Call Year", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? CallDateYear
        {
            get
            {
                if (this.CallDate == null) { return null; }

                return this.CallDate.Value.Year;
            }
        }

        /// <summary>
        /// Month number of the call date, 1 to 12, or null when no call date is set.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CallDate" })]
        [GarroraReportOptions(true, false, "Call Month No", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? CallDateMonthNumber
        {
            get
            {
                if (this.CallDate == null) { return null; }

                return this.CallDate.Value.Month;
            }
        }

        /// <summary>
        /// Call-month label in the padded "__MONTHnn_Mmm" form, such as "__MONTH01_Jan"; empty when
        /// no call date is set.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CallDate" })]
        [GarroraReportOptions(true, false, "Call Month Name", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public String CallDateMonthName
        {
            get
            {
                if (this.CallDate == null) { return ""; }

                return "__MONTH" + this.CallDate.Value.Month.ToString("00") + "_" + this.CallDate.Value.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region CompleteDate

        /// <summary>
        /// Year the job was completed, or null for a job with no completion date.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CompleteDate" })]
        [GarroraReportOptions(true, false, "Complete Year", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? CompleteDateYear
        {
            get
            {
                if (this.CompleteDate == null) { return null; }

                return this.CompleteDate.Value.Year;
            }
        }

        /// <summary>
        /// Month number of the completion date, 1 to 12, or null when there is none.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CompleteDate" })]
        [GarroraReportOptions(true, false, "Complete Month No", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public Int32? CompleteDateMonthNumber
        {
            get
            {
                if (this.CompleteDate == null) { return null; }

                return this.CompleteDate.Value.Month;
            }
        }

        /// <summary>
        /// Completion-month label in the same padded form as the other month names; empty for a job
        /// with no completion date.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CompleteDate" })]
        [GarroraReportOptions(true, false, "Complete Month Name", GarroraReportOptions.eUsage.ReportsOnly)]
        [XGroupable]
        public String CompleteDateMonthName
        {
            get
            {
                if (this.CompleteDate == null) { return ""; }

                return "__MONTH" + this.CompleteDate.Value.Month.ToString("00") + "_" + this.CompleteDate.Value.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #endregion

        #region StartDate/EndDate

        /// <summary>
        /// Stored start date of the job, mapped to the StartDate column and only set by the class
        /// itself; null when none is recorded.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
                    Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, true, "Start Date")]
        [XField("StartDate")]
        [XGroupable]
        public DateTime? StartDate { get; private set; }

        /// <summary>
        /// Stored end date of the job, mapped to the EndDate column; null when none is recorded.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
                     Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, true, "End Date")]
        [XField("EndDate")]
        [XGroupable]
        public DateTime? EndDate { get; private set; }

        #endregion

        #region StartDate_Time/EndDate_Time - [COMPLEX]

        /// <summary>
        /// Time of day of the job's start, for display and MIN/MAX aggregation as a time only.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
                      Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency("this", new String[] { "StartDate", "AllDay" })]
        [GarroraReportOptions(true, false, "Start Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public DateTime? StartDate_Time
        {
            get
            {
                // All-day jobs have no meaningful start time, so they report null even when
                // StartDate is set.
                if (this.AllDay == true) { return null; }

                if (this.StartDate == null) { return null; }

                // The date is replaced by 1 January of year 1 and seconds are dropped, so values
                // from different days compare only by hour and minute: a start at 14:37:52 becomes
                // 14:37.
                return new DateTime(1, 1, 1, this.StartDate.Value.Hour, this.StartDate.Value.Minute, 0);
            }
        }

        #endregion

        #endregion
    }
}
