/*
 * Represents one project row for lists and reports. Attributes on its properties tell the data
 * layer which columns to read and which related records to join. LoadDataSpecific copies the plain
 * columns, and BuildResultSpecific attaches the joined records and linker lists. Most report
 * columns are computed from those lists on first read and cached on the instance, so loading must
 * finish before any of them is read. Actual sell totals come from invoice and credit linkers,
 * actual costs from the linkers chosen by CostSetting, and estimates from job costing items.
 * BuildList queries once per cost mode, so each query joins only that mode's linker columns.
 */
#pragma warning disable CS0108

using Garrora.Interfaces;
using System;
using System.Collections.Generic;
using Core;
using Garrora.ReportClasses;
using Core.Exceptions;
using System.Data.Common;
using System.Drawing;
using Garrora.Search;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// Besides the data-layer base, the class takes part in printing, note preloading,
    /// classifications and document numbering. GetDocumentNumber and GetDocumentNumberPropertyName
    /// both point at ProjectNumber, and ClassificationTable reports the Project classification
    /// table.
    /// </summary>
    public class XProject : XBase, IPrintable, IXPreloadNotes, IXClassifications, INumberedDocument
    {
        /// <summary>
        /// The table name is looked up in TConst.ObjectMetadata under TProject, not XProject, so
        /// this class and TProject resolve to the same metadata entry and database table.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TProject)].DatabaseTable; } }

        /// <summary>
        /// Project searches use a TProjectSearch, and each call returns a new instance, so callers
        /// can change the result without affecting later calls.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TProjectSearch();
        }

        /// <summary>
        /// Returns TProject as the matching base type. LoadTProject uses the same type for the
        /// per-project read that Original-style cost modes depend on.
        /// </summary>
        public override System.Type GetTBaseType()
        {
            return typeof(TProject);
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                // The search ID is given as a pipe-separated descriptor of field, type, table and
                // column, in the same form used by the CostSetting criteria below.
                return "ID|(int)|Project|ID";
            }
        }

        /// <summary>
        /// Passes every argument unchanged to the generic RunReport, with XProject as the type
        /// argument.
        /// </summary>
        public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XProject>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// The project number doubles as the document number, so numbering and the Project Number
        /// report column read the same field.
        /// </summary>
        public int GetDocumentNumber()
        {
            return this.ProjectNumber;
        }

        /// <summary>
        /// GetPropertyName takes a lambda rather than a literal string, so a rename of
        /// ProjectNumber is carried through here by the compiler.
        /// </summary>
        public string GetDocumentNumberPropertyName()
        {
            return XBase.GetPropertyName<int>(() => this.ProjectNumber);
        }

        /// <summary>
        /// Joins the Contact table on its ID against this row's ResponsibleUserID. The LEFT join
        /// leaves the property null when no contact matches, and archived contacts are still
        /// included.
        /// </summary>
        [XForeignKey("Contact", "ID", "ResponsibleUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact ResponsibleUser { get; private set; }

        /// <summary>
        /// Only FullName is requested on the joined contact. An unmatched contact gives an empty
        /// string rather than null.
        /// </summary>
        [XPropertyDependency("ResponsibleUser", new string[] { "FullName" })]
        [GarroraReportOptions(true, false, "Responsible User")]
        [XGroupable]
        public String ResponsibleUserFullName { get { return this.ResponsibleUser == null ? "" : this.ResponsibleUser.FullName; } }

        /// <summary>
        /// Reads DisplayName from the user joined through CreatedByUser, declared below, and
        /// returns string.Empty when no user row was joined.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        public string CreatedByUserText
        {
            get
            {
                return this.CreatedByUser == null ? string.Empty : this.CreatedByUser.DisplayName;
            }
        }

        /// <summary>
        /// Joins the User table by the AddedUserID column. The creating user is therefore a User
        /// record, while the responsible person above is a Contact record.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// Passed by reference into BuildNote together with Notes, so BuildNote can change it
        /// between calls. Nothing else in this class reads it.
        /// </summary>
        private bool Notes_Sorted = false;
        /// <summary>
        /// _ProjectNotes and its flag hold the built note text. The flag is set after the first
        /// build even when the text comes back empty.
        /// </summary>
        private string _ProjectNotes;
        private bool ProjectNotes_CACHED = false;
        [GarroraReportOptions(true, false, "Notes")]
        [XPropertyDependency("this", new String[] { "Notes" })]
        public string ProjectNotes_PlainText
        {
            get
            {
                // The note text is built once. Later changes to Notes are not reflected.
                if (!ProjectNotes_CACHED)
                {
                    _ProjectNotes = BuildNote(this.Notes, false, "", ref Notes_Sorted);

                    ProjectNotes_CACHED = true;
                }
                return _ProjectNotes;
            }
        }

        /// <summary>
        /// Backing list for Notes. It starts null, and the XPrecachedListProperty attribute on
        /// Notes keys it by this row's ID and the [Project] table name.
        /// </summary>
        private List<XNote> _Notes = null;
        [XPrecachedListProperty("ID", "[Project]")]
        public List<XNote> Notes
        {
            get 
            { 
                return this._Notes;
            }
            private set
            {
                this._Notes = value;
            }
        }

        /// <summary>
        /// Joins active Note rows whose ForeignID equals this ID and whose ForeignTable is the
        /// literal text [Project]. BuildResultSpecific reads this list by name, and the
        /// dependency-only property below asks for the note columns it needs.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Project]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// This is a dependency-only property that forces note columns to preload. Its value is
        /// never used.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new String[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
        public bool Notes_FORPRELOAD_Thing {
            get {
                return false;
            }
        }

        /// <summary>
        /// Cached result and flag for IsPrinted. Both start false, so an instance that has not read
        /// its print records reports not printed.
        /// </summary>
        private bool _IsPrinted = false;
        private bool IsPrinted_CACHED = false;
        [XPropertyDependency("PrintRecords", new String[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable]
        public bool IsPrinted
        {
            get
            {
                // The lookup runs once per instance. Null PrintRecords leave it false, and the
                // false result is cached.
                if (!IsPrinted_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // List.Find returns the first matching record or null. A single Printed
                        // record among any number of other records therefore makes the result
                        // true.
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == Printing.PrintEngine.TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// Only records of type PdfAndEmailed count as emailed. A plain Pdf record leaves this
        /// false.
        /// </summary>
        private bool _IsEmailed = false;
        private bool IsEmailed_CACHED = false;
        [XPropertyDependency("PrintRecords", new String[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        _IsEmailed = PrintRecords.Find(o => o.PrintRecordType == Printing.PrintEngine.TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// IsPDF is broader than IsEmailed. An emailed PDF sets both flags true, while a plain Pdf
        /// record sets only this one.
        /// </summary>
        private bool _IsPDF = false;
        private bool IsPDF_CACHED = false;
        [XPropertyDependency("PrintRecords", new String[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "PDF")]
        [XGroupable]
        public bool IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // Both PDF and PDF_AND_EMAIL records count as PDF.
                        _IsPDF = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Pdf || o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        /// <summary>
        /// Joins active print records on ForeignID and the literal table name [Project]. While the
        /// list is null, all three print flags report false and cache that result.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Project]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Cached native-currency sell total and its flag. Null here means no linker had a stored
        /// amount, which is different from a total of zero.
        /// </summary>
        private decimal? _SellTotalNettNativeCurrency = null;
        private bool SellTotalNettNativeCurrency_CACHED = false;
        /// <summary>
        /// The native margin is sell minus cost, both in native currency. For example, a sell total
        /// of 2000 and a native cost of 1500 give 500. Report aggregates offer average, minimum,
        /// maximum and sum over projects.
        /// </summary>
        [XPropertyDependency("this", new String[] { "SellTotalNettNativeCurrency", "CostsTotalNativeCurrenty" })]
        [GarroraReportOptions(true, true, "Actual Margin (Native Currency)", GarroraReportOptions.eDisplayFormat.Money)]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        public decimal? ActualMarginNativeCurrency
        {
            get
            {
                // The actual margin is only given for the Job, PO and PI modes, or when
                // AllowTProject lets the other modes load their cached cost. Otherwise the cost
                // would be the placeholder 0, so null is returned.
                if (!(new List<Settings.Projects.eProjectCostMode>() {
                    Settings.Projects.eProjectCostMode.Job,
                    Settings.Projects.eProjectCostMode.PO,
                    Settings.Projects.eProjectCostMode.PI }.Contains(this.CostSetting) || this.AllowTProject))
                    return null;
                // Both sides must have a value. A project with no invoices shows no margin, rather
                // than a margin equal to minus the cost.
                if (this.CostsTotalNativeCurrenty.HasValue && this.SellTotalNettNativeCurrency.HasValue)
                    return this.SellTotalNettNativeCurrency.Value - this.CostsTotalNativeCurrenty.Value;
                return null;
            }
        }

        /// <summary>
        /// Formats ActualMarginProjectCurrency with the project currency's DisplayFormat. It falls
        /// back to the default ToString when Currency was not joined, and gives an empty string
        /// when no margin exists.
        /// </summary>
        [GarroraReportOptions(true, false, "Actual Margin (Project Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "ActualMarginProjectCurrency" })]
        public string ActualMarginProjectCurrencyFormatted
        {
            get
            {
                if (this.ActualMarginProjectCurrency != null)
                {
                    if (Currency == null)
                    {
                        return this.ActualMarginProjectCurrency.Value.ToString();
                    }
                    return this.ActualMarginProjectCurrency.Value.ToString(this.Currency.DisplayFormat);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The project-currency margin subtracts CostsTotal from the project-currency sell total.
        /// In the Job, PO and PI modes, CostsTotal is converted into this project's CurrencyID and
        /// ExchangeRate, so both sides use one currency.
        /// </summary>
        [XPropertyDependency("this", new String[] { "SellTotalNettProjectCurrency", "CostsTotal" })]
        public decimal? ActualMarginProjectCurrency
        {
            get
            {
                // This uses the same mode gate as ActualMarginNativeCurrency, so both currencies
                // agree on when a margin exists.
                if (!(new List<Settings.Projects.eProjectCostMode>() {
                    Settings.Projects.eProjectCostMode.Job,
                    Settings.Projects.eProjectCostMode.PO,
                    Settings.Projects.eProjectCostMode.PI }.Contains(this.CostSetting) || this.AllowTProject))
                    return null;
                // On these nullable decimals, != null is the same test as HasValue in the native
                // version. When either side is missing, the margin is null.
                if (this.CostsTotal != null && this.SellTotalNettProjectCurrency != null)
                    return this.SellTotalNettProjectCurrency.Value - this.CostsTotal.Value;
                return null;
            }
        }

        /// <summary>
        /// The percentage is a fraction of sell rather than a whole number. A sell total of 2000
        /// and a margin of 500 give 0.25. Sum is not offered as an aggregate here.
        /// </summary>
        [GarroraReportOptions(true, true, "Actual Margin %", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new String[] { "SellTotalNettProjectCurrency", "ActualMarginProjectCurrency" })]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX})]
        public decimal? ActualMarginPercent
        {
            get
            {
                // A null or zero sell total gives null to avoid dividing by zero.
                if (this.SellTotalNettProjectCurrency == null || this.SellTotalNettProjectCurrency == 0)
                    return null;
                // Rounding to 4 places keeps two decimals of a percentage. For example, 500 / 1500
                // = 0.333333 becomes 0.3333.
                if (this.ActualMarginProjectCurrency != null)
                    return Garrora.Utilities.Rounding.Round(this.ActualMarginProjectCurrency.Value / this.SellTotalNettProjectCurrency.Value, 4);
                return null;
            }
        }

        /// <summary>
        /// SQL Server fetches invoice data through the single InvoiceLinkers list, while Access
        /// fetches it through InvoiceLinkers1 and InvoiceLinkers2. Each dependency names the linker
        /// and credit columns this getter reads, and EffectiveInvoiceLinkers merges whichever lists
        /// were filled.
        /// </summary>
        [GarroraReportOptions(true, true, "Actual Sell Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money)]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [XPropertyDependency("this", new String[] { "DefaultCurrency" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", new String[] { "TotalNettStoredNativeCurrency", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", new String[] { "TotalNettStoredNativeCurrency", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", new String[] { "TotalNettStoredNativeCurrency", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNettNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers.Invoice.CreditLinkers", new String[] { "TotalNettStoredNativeCurrency", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1.Invoice.CreditLinkers", new String[] { "TotalNettStoredNativeCurrency", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2.Invoice.CreditLinkers", new String[] { "TotalNettStoredNativeCurrency", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        public decimal? SellTotalNettNativeCurrency
        {
            get
            {
                // The total is built once per instance. Later reads return the stored value even
                // if the linker lists change afterwards.
                if (!SellTotalNettNativeCurrency_CACHED)
                {
                    // The total stays null, not 0, when no linker has a stored value. The margin
                    // properties use that null to show a blank instead of a zero.
                    _SellTotalNettNativeCurrency = null;
                    // With no linker lists at all, the total stays null and the flag is still set
                    // below.
                    if (EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker link in EffectiveInvoiceLinkers)
                        {
                            // A linker without a stored amount adds nothing to the sell total. Its
                            // credits are still examined in the block after this one.
                            if (link.TotalNettStoredNativeCurrency != null)
                            {
                                int invoiceID = link.InvoiceID;
                                // An invoice can reach this project through more than one linker
                                // list (InvoiceLinkers, InvoiceLinkers1, InvoiceLinkers2). The
                                // registration check makes sure each invoice ID is added only
                                // once. For example, an invoice of 500 seen twice still adds 500,
                                // not 1000.
                                if (!this.CustomValueRegistered("SellTotalNettNativeCurrency", typeof(XInvoice), invoiceID))
                                {
                                    // The first counted amount replaces null instead of being
                                    // added to it, because adding anything to a null decimal?
                                    // gives null.
                                    if (_SellTotalNettNativeCurrency != null)
                                        _SellTotalNettNativeCurrency = _SellTotalNettNativeCurrency + link.TotalNettStoredNativeCurrency;
                                    else
                                        _SellTotalNettNativeCurrency = link.TotalNettStoredNativeCurrency;

                                    // The key name, the invoice ID and the counted amount are
                                    // registered together with the owning and source types.
                                    // Registering after the addition is what makes the check above
                                    // skip any later linker for the same invoice.
                                    RegisterCustomTotalValue("SellTotalNettNativeCurrency", invoiceID, link.TotalNettStoredNativeCurrency.Value, typeof(XProject), typeof(XInvoice), "");
                                }
                            }

                            // Credits are found only through invoices that carry a credit total.
                            // Each credit is subtracted from the sell total, so with an invoice of
                            // 1000 and a credit of 200 the result is 800.
                            if (link.TotalCreditNettNativeCurrency != null && link.Invoice.EffectiveCreditLinkers != null)
                            {
                                // The linker's credit total only acts as a gate. The amounts
                                // subtracted come from the linked invoice's own credit linkers.
                                foreach (XVCreditLinker credLink in link.Invoice.EffectiveCreditLinkers)
                                {
                                    if (credLink.TotalNettStoredNativeCurrency != null)
                                    {
                                        int creditID = credLink.CreditID;
                                        // Credits are deduplicated by credit ID in the same way,
                                        // so a credit shared by two linked invoices is subtracted
                                        // only once.
                                        if (!this.CustomValueRegistered("SellTotalNettNativeCurrency", typeof(XCredit), creditID))
                                        {
                                            // The stored credit is positive and is subtracted
                                            // here. If no invoice amount has been counted yet, the
                                            // total starts negative: a single credit of 200 gives
                                            // -200.
                                            decimal num3 = credLink.TotalNettStoredNativeCurrency.Value;
                                            if (_SellTotalNettNativeCurrency != null)
                                                _SellTotalNettNativeCurrency = _SellTotalNettNativeCurrency - num3;
                                            else
                                                _SellTotalNettNativeCurrency = -num3;

                                            // The negated amount is what gets registered, so the
                                            // registry holds each credit as a reduction of the
                                            // sell total.
                                            RegisterCustomTotalValue("SellTotalNettNativeCurrency", creditID, -num3, typeof(XProject), typeof(XCredit), "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    SellTotalNettNativeCurrency_CACHED = true;
                }

                return _SellTotalNettNativeCurrency;
            }
        }

        /// <summary>
        /// Uses the same formatting rule as the margin column: DisplayFormat when Currency is
        /// joined, plain ToString otherwise, and an empty string when the total is null.
        /// </summary>
        [GarroraReportOptions(true, false, "Actual Sell Total (Project Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "SellTotalNettProjectCurrency", "Currency" })]
        public string SellTotalNettProjectCurrencyFormatted
        {
            get
            {
                if (this.SellTotalNettProjectCurrency != null)
                {
                    if (Currency == null)
                    {
                        return this.SellTotalNettProjectCurrency.Value.ToString();
                    }
                    return this.SellTotalNettProjectCurrency.Value.ToString(this.Currency.DisplayFormat);
                }
                return string.Empty;
            }
        }

        private decimal? _SellTotalNettProjectCurrency = null;
        private bool SellTotalNettProjectCurrency_CACHED = false;
        /// <summary>
        /// This dependency set mirrors the native total but asks for the stored project-side
        /// columns. It also asks for this row's ExchangeRate and CurrencyID, which the conversion
        /// below needs.
        /// </summary>
        [XPropertyDependency("this", new String[] { "ExchangeRate", "CurrencyID" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", new String[] { "TotalNettStored", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNett" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", new String[] { "TotalNettStored", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNett" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", new String[] { "TotalNettStored", "InvoiceCurrencyID", "InvoiceExchangeRate", "InvoiceID", "TotalCreditNett" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers.Invoice.CreditLinkers", new String[] { "TotalNettStored", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1.Invoice.CreditLinkers", new String[] { "TotalNettStored", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2.Invoice.CreditLinkers", new String[] { "TotalNettStored", "CreditCurrencyID", "CreditExchangeRate", "CreditID" })]
        public decimal? SellTotalNettProjectCurrency
        {
            get
            {
                // Built once per instance under its own registration key. Computing the native
                // total first therefore does not stop this one from counting the same invoices.
                if (!SellTotalNettProjectCurrency_CACHED)
                {
                    _SellTotalNettProjectCurrency = null;
                    if (EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker link in EffectiveInvoiceLinkers)
                        {
                            // Only linkers with a stored project-side amount are counted. The
                            // credit block below runs either way.
                            if (link.TotalNettStored != null)
                            {
                                int invoiceID = link.InvoiceID;
                                if (!this.CustomValueRegistered("SellTotalNettProjectCurrency", typeof(XInvoice), invoiceID))
                                {
                                    decimal num;
                                    // The unconverted stored amount is the starting value, and it
                                    // is kept when the invoice has no exchange rate.
                                    num = link.TotalNettStored.Value;
                                    // Only invoices with a stored exchange rate are converted.
                                    // Without one, the amount is taken as already in project
                                    // currency. A zero rate on either side is replaced by 1 so the
                                    // conversion never divides by zero.
                                    if (link.InvoiceExchangeRate != null)
                                        num = Garrora.Utils.ConvertBetweenExchangeRates(link.TotalNettStored.Value, link.InvoiceCurrencyID, link.InvoiceExchangeRate.Value != 0 ? link.InvoiceExchangeRate.Value : 1m, this.CurrencyID, this.ExchangeRate != 0 ? this.ExchangeRate : 1);
                                    // As in the native total, the first counted amount replaces
                                    // null rather than being added to it.
                                    if (_SellTotalNettProjectCurrency != null)
                                        _SellTotalNettProjectCurrency = _SellTotalNettProjectCurrency + num;
                                    else
                                        _SellTotalNettProjectCurrency = num;

                                    // This registers the converted invoice amount, under its own
                                    // key, separate from the native-currency total.
                                    RegisterCustomTotalValue("SellTotalNettProjectCurrency", invoiceID, num, typeof(XProject), typeof(XInvoice), "");
                                }
                            }

                            // Credits are reached through the linked invoice's own credit linkers
                            // and are deduplicated by credit ID under this total's key.
                            if (link.TotalCreditNett != null && link.Invoice.EffectiveCreditLinkers != null)
                            {
                                foreach (XVCreditLinker credLink in link.Invoice.EffectiveCreditLinkers)
                                {
                                    if (credLink.TotalNettStored != null)
                                    {
                                        int creditID = credLink.CreditID;
                                        if (!this.CustomValueRegistered("SellTotalNettProjectCurrency", typeof(XCredit), creditID))
                                        {
                                            decimal num3;
                                            // Starts from the stored credit amount, which is kept
                                            // when the credit has no exchange rate.
                                            num3 = credLink.TotalNettStored.Value;
                                            // Credits follow the same rule as invoices: convert
                                            // only when a credit rate exists, and treat a zero
                                            // rate as 1.
                                            if (credLink.CreditExchangeRate != null)
                                                num3 = Garrora.Utils.ConvertBetweenExchangeRates(credLink.TotalNettStored.Value, credLink.CreditCurrencyID, credLink.CreditExchangeRate.Value != 0 ? credLink.CreditExchangeRate.Value : 1m, this.CurrencyID, this.ExchangeRate != 0 ? this.ExchangeRate : 1);
                                            
                                            // The converted credit is subtracted. If no invoice
                                            // has been counted yet, a converted credit of 80
                                            // leaves the total at -80.
                                            if (_SellTotalNettProjectCurrency != null)
                                                _SellTotalNettProjectCurrency = _SellTotalNettProjectCurrency - num3;
                                            else
                                                _SellTotalNettProjectCurrency = -num3;

                                            // The registered credit value is the converted amount,
                                            // negated.
                                            RegisterCustomTotalValue("SellTotalNettProjectCurrency", creditID, -num3, typeof(XProject), typeof(XCredit), "");
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // The flag is set even when nothing was counted, so a project with no linkers
                    // returns null without scanning again.
                    SellTotalNettProjectCurrency_CACHED = true;
                }

                return _SellTotalNettProjectCurrency;
            }
        }

        /// <summary>
        /// CostSetting keeps an explicit backing field because LoadDataSpecific passes it as an out
        /// argument to Enum.TryParse, and a property cannot be passed that way. It defaults to
        /// Original for rows that never load the column.
        /// </summary>
        private Garrora.Settings.Projects.eProjectCostMode _CostSetting = Garrora.Settings.Projects.eProjectCostMode.Original;
        [XField("CostSetting")]
        public Settings.Projects.eProjectCostMode CostSetting { get { return _CostSetting; } private set { _CostSetting = value; } }

        /// <summary>
        /// Marked for the DefaultCurrency special precache. The native-currency conversions below
        /// skip conversion and return the project-currency figure when it is null.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Converts CostsTotal from this project's CurrencyID and ExchangeRate to the default
        /// currency's ID and rate. It is null whenever CostsTotal is null, including a mode that
        /// the switch in CostsTotal does not handle.
        /// </summary>
        [GarroraReportOptions(true, false, "Actual Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new String[] { "DefaultCurrency", "CostsTotal", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        public decimal? CostsTotalNativeCurrenty
        {
            get
            {
                if (this.CostsTotal != null)
                {
                    // The conversion needs a default currency and a non-zero project rate.
                    // Otherwise the project-currency cost is returned unchanged as the native
                    // figure.
                    if (this.DefaultCurrency != null && this.ExchangeRate != 0)
                    {
                        return Garrora.Utils.ConvertBetweenExchangeRates(this.CostsTotal.Value, this.CurrencyID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        return this.CostsTotal;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Shows CostsTotal in the project's own display format. An empty string means no cost was
        /// computed.
        /// </summary>
        [GarroraReportOptions(true, false, "Actual Cost (Project Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "CostsTotal" })]
        public string CostsTotalFormatted
        {
            get
            {
                if (this.CostsTotal != null)
                {
                    if (Currency == null)
                    {
                        return this.CostsTotal.Value.ToString();
                    }
                    return this.CostsTotal.Value.ToString(this.Currency.DisplayFormat);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The getter always returns true. The property exists so that a query requesting it also
        /// loads each job linker's total cost, currency and rate through the dependency attributes,
        /// which Job mode sums. getProjects adds its name only when Job mode is requested.
        /// </summary>
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobTotalCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobTotalCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobTotalCost", "JobCurrencyID", "JobExchangeRate" })]
        public bool COST_PROPERTIES_JOBS
        {
            get { return true; }
        }

        /// <summary>
        /// Marker for PO mode. Besides the purchase order totals, it pulls AlwaysAddJobLabourToCost
        /// and the job time cost columns, because PO mode can add job labour on top.
        /// </summary>
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", new String[] { "POTotal", "POCurrencyID", "POExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", new String[] { "POTotal", "POCurrencyID", "POExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", new String[] { "POTotal", "POCurrencyID", "POExchangeRate" })]
        [XPropertyDependency("this", new String[] { "AlwaysAddJobLabourToCost" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        public bool COST_PROPERTIES_PURCHASEORDERS
        {
            get { return true; }
        }

        /// <summary>
        /// Marker for PI mode. It pulls the purchase invoice totals, the credit column that gates
        /// purchase credits, and the same job labour columns as the PO marker.
        /// </summary>
        [XPropertyDependency(eDatabaseType.SQLServer, "PILinkers", new String[] { "PITotal", "PICurrencyID", "PIExchangeRate", "PITotalCreditNettNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "PILinkers1", new String[] { "PITotal", "PICurrencyID", "PIExchangeRate", "PITotalCreditNettNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "PILinkers2", new String[] { "PITotal", "PICurrencyID", "PIExchangeRate", "PITotalCreditNettNativeCurrency" })]
        [XPropertyDependency("this", new String[] { "AlwaysAddJobLabourToCost" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobTotalTimeCost", "JobCurrencyID", "JobExchangeRate" })]
        public bool COST_PROPERTIES_PURCHASEINVOICES
        {
            get { return true; }
        }


        /// <summary>
        /// False by default, so Original-style cost modes read 0 until something sets it. BuildList
        /// sets it after loading when cost columns are requested and slow calculations are not
        /// delayed.
        /// </summary>
        public bool AllowTProject { get; set; } = false;
        /// <summary>
        /// This flag is public, so code outside the class can see whether TProject has been loaded.
        /// Clearing it makes the next LoadTProject call read again.
        /// </summary>
        public bool tProject_CACHED = false;
        /// <summary>
        /// Holds the loaded TProject. It is null when loading was not allowed, has not happened
        /// yet, or found no record.
        /// </summary>
        private TProject tProject = null;
        private void LoadTProject()
        {
            // This loads at most once per instance. AllowTProject must be set before the first
            // cost read, because a read made while it is false caches a cost of 0.
            if (this.AllowTProject && !this.tProject_CACHED)
            {
                // Cleared before the read, so a not-found record leaves null rather than an
                // earlier value.
                this.tProject = null;

                // Only RecordNotFoundException is swallowed. Any other exception from the read
                // reaches the caller and leaves the cached flag false, so a later call tries
                // again.
                try
                {
                    // This is a separate per-project read, which is the slow path BuildList defers
                    // when delaySlowCostCalculations is true.
                    this.tProject = new TProject(this.ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {
                    //do nothing
                }

                // A missing record is cached as null too, so it is not queried again.
                this.tProject_CACHED = true;
            }
        }

        /// <summary>
        /// Cached cost and its flag. The flag is public, so outside code can read it, or clear it
        /// to make the next read recompute from CostSetting.
        /// </summary>
        private decimal? _CostsTotal = null;
        public bool CostsTotal_CACHED = false;
        [XPropertyDependency("this", new String[] { "CostSetting", "CurrencyID", "ExchangeRate" })]
        public decimal? CostsTotal
        {
            get
            {
                if (!this.CostsTotal_CACHED)
                {
                    // Job, PO and PI totals start from 0 and are never null. A project in those
                    // modes with no linkers therefore shows a cost of 0, and its actual margin
                    // equals its sell total: a sell total of 1200 with no jobs gives a margin of
                    // 1200.
                    decimal result = 0;
                    // Each cost mode sums a different linked source. The result is cached after
                    // the first read, so CostSetting, CurrencyID and ExchangeRate must be loaded
                    // before this is first read.
                    switch (this.CostSetting)
                    {
                        // Original and the JC or item-linked modes read a precomputed figure from
                        // TProject. When AllowTProject is false, LoadTProject loads nothing and
                        // the cost is 0.
                        case Settings.Projects.eProjectCostMode.Original:
                            this.LoadTProject();
                            // CostsTotalCachedForSpeed is the stored figure on the TProject
                            // record. When the record was not loaded or not found, the cost is 0,
                            // not null.
                            this._CostsTotal = this.tProject != null ? this.tProject.CostsTotalCachedForSpeed : 0;
                            break;

                        // Job mode sums each job's total cost, converting it into this project's
                        // currency where the job has a currency and a rate.
                        case Settings.Projects.eProjectCostMode.Job:

                            if (this.EffectiveJobLinkers != null)
                            {
                                foreach (XVJobLinker link in this.EffectiveJobLinkers)
                                {
                                    if (link.JobTotalCost != null)
                                    {
                                        // A job is converted only when it has both a currency and
                                        // a non-zero rate. Otherwise its cost is added as if it
                                        // were already in project currency.
                                        if (link.JobCurrencyID != null && link.JobExchangeRate != null && link.JobExchangeRate.Value != 0)
                                        {
                                            // Converts from the job's currency and rate to this
                                            // project's CurrencyID and ExchangeRate. This
                                            // project's rate is passed exactly as stored.
                                            result += Garrora.Utils.ConvertBetweenExchangeRates(link.JobTotalCost.Value, link.JobCurrencyID.Value, link.JobExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                        }
                                        else
                                        {
                                            result += link.JobTotalCost.Value;
                                        }
                                    }
                                }
                            }
                            this._CostsTotal = result;
                            break;

                        // PO mode sums purchase order totals, converting each one with its own
                        // currency and rate under the same rule as Job mode.
                        case Settings.Projects.eProjectCostMode.PO:
                            if (this.EffectivePOLinkers != null)
                            {
                                foreach (XVPOLinker link in this.EffectivePOLinkers)
                                {
                                    if (link.POTotal != null)
                                    {
                                        if (link.POCurrencyID != null && link.POExchangeRate != null && link.POExchangeRate.Value != 0)
                                        {
                                            result += Garrora.Utils.ConvertBetweenExchangeRates(link.POTotal.Value, link.POCurrencyID.Value, link.POExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                        }
                                        else
                                        {
                                            result += link.POTotal.Value;
                                        }
                                    }
                                }
                            }
                            // In PO mode, job labour time cost is added on top of purchase order
                            // totals only when AlwaysAddJobLabourToCost is set. Other job costs
                            // are not added here.
                            if (this.AlwaysAddJobLabourToCost && this.EffectiveJobLinkers != null)
                            {
                                // For example, purchase orders totalling 700 plus job labour of
                                // 150 give 850 when AlwaysAddJobLabourToCost is set, and 700 when
                                // it is not.
                                foreach (XVJobLinker link2 in this.EffectiveJobLinkers)
                                {
                                    if (link2.JobTotalTimeCost != null)
                                    {
                                        if (link2.JobCurrencyID != null && link2.JobExchangeRate != null && link2.JobExchangeRate.Value != 0)
                                        {
                                            result += Garrora.Utils.ConvertBetweenExchangeRates(link2.JobTotalTimeCost.Value, link2.JobCurrencyID.Value, link2.JobExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                        }
                                        else
                                        {
                                            result += link2.JobTotalTimeCost.Value;
                                        }
                                    }
                                }
                            }
                            this._CostsTotal = result;
                            break;
                         
                        // PI mode sums purchase invoice totals, subtracts each linked invoice's
                        // purchase credits, and then adds job labour if the setting asks for it.
                        case Settings.Projects.eProjectCostMode.PI:
                            if (this.EffectivePILinkers != null)
                            {
                                foreach (XVPILinker link in this.EffectivePILinkers)
                                {
                                    // A purchase invoice without a total adds nothing, but its
                                    // credits are still considered below.
                                    if (link.PITotal != null)
                                    {
                                        if (link.PICurrencyID != null && link.PIExchangeRate != null && link.PIExchangeRate.Value != 0)
                                        {
                                            result += Garrora.Utils.ConvertBetweenExchangeRates(link.PITotal.Value, link.PICurrencyID.Value, link.PIExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                        }
                                        else
                                        {
                                            result += link.PITotal.Value;
                                        }
                                    }

                                    // Purchase credits are reached through each linked purchase
                                    // invoice and reduce the cost. For example, a PI of 300 with a
                                    // credit of 50 adds 250.
                                    if (link.PITotalCreditNettNativeCurrency != null && link.PurchaseInvoice.EffectivePurchaseCreditLinkers != null)
                                    {
                                        // Each purchase credit linker found on the linked purchase
                                        // invoice is subtracted as it is met, with no registration
                                        // check in this loop.
                                        foreach (XVPurchaseCreditLinker pcLink in link.PurchaseInvoice.EffectivePurchaseCreditLinkers)
                                        {
                                            if (pcLink.PCTotal != null)
                                            {
                                                // Purchase credits use the same conversion rule as
                                                // the totals: a credit needs both a currency and a
                                                // non-zero rate to be converted.
                                                if (pcLink.PCCurrencyID != null && pcLink.PCExchangeRate != null && pcLink.PCExchangeRate.Value != 0)
                                                {
                                                    result -= Garrora.Utils.ConvertBetweenExchangeRates(pcLink.PCTotal.Value, pcLink.PCCurrencyID.Value, pcLink.PCExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                                }
                                                else
                                                {
                                                    result -= pcLink.PCTotal.Value; // no need for nativecurrency version, this already handled by ExchangeRate... PCCurrencyID etc. will all be of the PI anyway for this custom collection
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // PI mode adds job labour under the same rule as PO mode.
                            if (this.AlwaysAddJobLabourToCost && this.EffectiveJobLinkers != null)
                            {
                                // This is the same labour loop as in PO mode, and it runs after
                                // the purchase invoices and credits have been counted.
                                foreach (XVJobLinker link2 in this.EffectiveJobLinkers)
                                {
                                    if (link2.JobTotalTimeCost != null)
                                    {
                                        if (link2.JobCurrencyID != null && link2.JobExchangeRate != null && link2.JobExchangeRate.Value != 0)
                                        {
                                            result += Garrora.Utils.ConvertBetweenExchangeRates(link2.JobTotalTimeCost.Value, link2.JobCurrencyID.Value, link2.JobExchangeRate.Value, this.CurrencyID, this.ExchangeRate);
                                        }
                                        else
                                        {
                                            result += link2.JobTotalTimeCost.Value;
                                        }
                                    }
                                }
                            }
                            this._CostsTotal = result;
                            break;

                        // These item-linked modes share Original's path: they read TProject's
                        // stored cost rather than summing linkers. BuildList fetches them in the
                        // same query as Original for this reason.
                        case Settings.Projects.eProjectCostMode.JC_JobItems:
                        case Settings.Projects.eProjectCostMode.JC_POItems:
                        case Settings.Projects.eProjectCostMode.JC_PIItems:
                        case Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob:
                        case Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob:
                            this.LoadTProject();
                            this._CostsTotal = this.tProject != null ? this.tProject.CostsTotalCachedForSpeed : 0;
                            break;
                    }
                    
                    // The cached flag is set even for a mode not listed in the switch. In that
                    // case the total stays null.
                    this.CostsTotal_CACHED = true;
                }
                return _CostsTotal;
            }
        }


        /// <summary>
        /// Sums hours used across job linkers with no currency conversion. For example, 3.5 and 4
        /// hours give 7.5. The result is null when no job reports hours.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Labour (Hours)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobHoursUsedTotal" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobHoursUsedTotal" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobHoursUsedTotal" })]
        public decimal? JobSheetLabourHours 
        {
            get 
            {
                if (!this.JobSheetLabourHours_CACHED)
                {
                    // Reset to null, so an instance with no job hours reports null rather than 0.
                    this._JobSheetLabourHours = null;
                    if (this.EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker link in this.EffectiveJobLinkers)
                        {
                            if (link.JobHoursUsedTotal != null)
                            {
                                if (this._JobSheetLabourHours != null)
                                    this._JobSheetLabourHours = this._JobSheetLabourHours + link.JobHoursUsedTotal;
                                else
                                    this._JobSheetLabourHours = link.JobHoursUsedTotal;
                            }
                        }
                    }
                    this.JobSheetLabourHours_CACHED = true;
                }
                return _JobSheetLabourHours;
            }
        }

        private decimal? _JobSheetLabourHours = null;
        private bool JobSheetLabourHours_CACHED = false;




        /// <summary>
        /// Sums each job's native-currency material cost as stored, with no conversion. It stays
        /// null when no job has a value.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Material Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobTotalMaterialCostNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobTotalMaterialCostNativeCurrency" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobTotalMaterialCostNativeCurrency" })]
        public decimal? JobSheetMaterialCostNativeCurrency
        {
            get
            {
                if (!this.JobSheetMaterialCostNativeCurrency_CACHED)
                {
                    this._JobSheetMaterialCostNativeCurrency = null;
                    if (this.EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker link in this.EffectiveJobLinkers)
                        {
                            if (link.JobTotalMaterialCostNativeCurrency != null)
                            {
                                if (this._JobSheetMaterialCostNativeCurrency != null)
                                    this._JobSheetMaterialCostNativeCurrency = this._JobSheetMaterialCostNativeCurrency + link.JobTotalMaterialCostNativeCurrency;
                                else
                                    this._JobSheetMaterialCostNativeCurrency = link.JobTotalMaterialCostNativeCurrency;
                            }
                        }
                    }
                    this.JobSheetMaterialCostNativeCurrency_CACHED = true;
                }
                return _JobSheetMaterialCostNativeCurrency;
            }
        }

        private decimal? _JobSheetMaterialCostNativeCurrency = null;
        private bool JobSheetMaterialCostNativeCurrency_CACHED = false;

        /// <summary>
        /// Formats the converted material cost. An empty string means no job had a material cost.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Material Cost (Project Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "JobSheetMaterialCostProjectCurrency" })]
        public string JobSheetMaterialCostProjectCurrencyFormatted
        {
            get
            {
                if (this.JobSheetMaterialCostProjectCurrency != null)
                {
                    if (Currency == null)
                    {
                        return this.JobSheetMaterialCostProjectCurrency.Value.ToString();
                    }
                    return this.JobSheetMaterialCostProjectCurrency.Value.ToString(this.Currency.DisplayFormat);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the native version, this converts every job's material cost into this project's
        /// currency and rate before summing.
        /// </summary>
        [XPropertyDependency("this", new String[] { "CurrencyID", "ExchangeRate" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new String[] { "JobTotalMaterialCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new String[] { "JobTotalMaterialCost", "JobCurrencyID", "JobExchangeRate" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new String[] { "JobTotalMaterialCost", "JobCurrencyID", "JobExchangeRate" })]
        public decimal? JobSheetMaterialCostProjectCurrency
        {
            get
            {
                if (!this.JobSheetMaterialCostProjectCurrency_CACHED)
                {
                    this._JobSheetMaterialCostProjectCurrency = null;
                    if (this.EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker link in this.EffectiveJobLinkers)
                        {
                            if (link.JobTotalMaterialCost != null)
                            {
                                //if has another conversion rate, convert value to target currency/exchange rate
                                decimal value = link.JobTotalMaterialCost.Value;
                                // Unlike the cost modes, this always converts. A missing job rate
                                // is treated as 1 and a missing job currency as ID 0.
                                decimal jobExchangeRate = link.JobExchangeRate.HasValue && link.JobExchangeRate.Value != 0 ? link.JobExchangeRate.Value : 1;
                                value = Garrora.Utils.ConvertBetweenExchangeRates(value, link.JobCurrencyID ?? 0, jobExchangeRate, this.CurrencyID, this.ExchangeRate);

                                if (this._JobSheetMaterialCostProjectCurrency != null)
                                    this._JobSheetMaterialCostProjectCurrency = this._JobSheetMaterialCostProjectCurrency + value;
                                else
                                    this._JobSheetMaterialCostProjectCurrency = value;
                            }
                        }
                    }

                    this.JobSheetMaterialCostProjectCurrency_CACHED = true;
                }
                return _JobSheetMaterialCostProjectCurrency;
            }
        }



        private decimal? _JobSheetMaterialCostProjectCurrency = null;
        private bool JobSheetMaterialCostProjectCurrency_CACHED = false;

        /// <summary>
        /// Backing fields for the six estimate properties below. None has an initializer, so each
        /// value starts at 0 and each flag at false.
        /// </summary>
        private decimal _EstimatedLabourCharge;
        private bool EstimatedLabourCharge_CACHED;
        private decimal _EstimatedMaterialCharge;
        private bool EstimatedMaterialCharge_CACHED;
        private decimal _EstimatedMiscCharge;
        private bool EstimatedMiscCharge_CACHED;
        private decimal _EstimatedLabourCost;
        private bool EstimatedLabourCost_CACHED;
        private decimal _EstimatedMaterialCost;
        private bool EstimatedMaterialCost_CACHED;
        private decimal _EstimatedMiscCost;
        private bool EstimatedMiscCost_CACHED;

        /// <summary>
        /// Sums Total over job costing items whose ItemType is exactly TIME, using case-sensitive
        /// string equality. For example, items of 100 and 250 give 350, and a null list gives 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Estimated Labour Charge", GarroraReportOptions.eDisplayFormat.Money)]
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "Total" })]
        public decimal EstimatedLabourCharge
        {
            get
            {
                if (!this.EstimatedLabourCharge_CACHED)
                {
                    // Reset to 0 before summing, so a run of the loop never adds onto an earlier
                    // result.
                    this._EstimatedLabourCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem o in this.JobCostingItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            this._EstimatedLabourCharge += o.Total;
                        }
                    }
                }
                return this._EstimatedLabourCharge;
            }
        }

        /// <summary>
        /// Applies the same rule to ItemType MATERIAL. Items of any other type are ignored.
        /// </summary>
        [GarroraReportOptions(true, false, "Estimated Material Charge", GarroraReportOptions.eDisplayFormat.Money)]
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "Total" })]
        public decimal EstimatedMaterialCharge
        {
            get
            {
                if (!this.EstimatedMaterialCharge_CACHED)
                {
                    this._EstimatedMaterialCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem item in this.JobCostingItems.FindAll(o => o.ItemType == "MATERIAL"))
                        {
                            this._EstimatedMaterialCharge += item.Total;
                        }
                    }

                }
                return this._EstimatedMaterialCharge;
            }
        }

        /// <summary>
        /// Applies the same rule to ItemType MISC. Together with TIME and MATERIAL, these make up
        /// EstimatedTotalChargeBeforeMarkup.
        /// </summary>
        [GarroraReportOptions(true, false, "Estimated Misc Charge", GarroraReportOptions.eDisplayFormat.Money)]
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "Total" })]
        public decimal EstimatedMiscCharge
        {
            get
            {
                if (!this.EstimatedMiscCharge_CACHED)
                {
                    this._EstimatedMiscCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem item in this.JobCostingItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            this._EstimatedMiscCharge += item.Total;
                        }
                    }

                }
                return this._EstimatedMiscCharge;
            }
        }


        /// <summary>
        /// Contribution is held as a whole percentage, so dividing by 100 gives the fraction used
        /// by the Percent display: 15 becomes 0.15.
        /// </summary>
        [GarroraReportOptions(true, false, "Contribution", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new String[] { "Contribution" })]
        public decimal ContributionForDisplay { get { return this.Contribution / 100; } }

        /// <summary>
        /// Stored contribution percentage. ContributionValue applies it to the estimated charge
        /// before markup.
        /// </summary>
        [XField("Contribution")]
        public decimal Contribution { get; private set; }

        /// <summary>
        /// Stored markup percentage. MarkupValue applies it to the same pre-markup charge as
        /// Contribution.
        /// </summary>
        [XField("OverallMarkup")]
        public decimal OverallMarkup { get; private set; }

        /// <summary>
        /// ContributionValue is not nullable, so this column always shows a number, which is 0 when
        /// nothing was estimated.
        /// </summary>
        [GarroraReportOptions(true, false, "Contribution Value", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "ContributionValue" })]
        public string ContributionValueFormatted
        {
            get
            {
                return (Currency == null ? this.ContributionValue.ToString() : this.ContributionValue.ToString(this.Currency.DisplayFormat));
            }
        }


        /// <summary>
        /// With a pre-markup charge of 1000 and a Contribution of 12.5, this gives 1000 times 12.5
        /// / 100 = 125.00, rounded to 2 places.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedTotalChargeBeforeMarkup", "Contribution" })]
        public decimal ContributionValue { get { return Garrora.Utilities.Rounding.Round(this.EstimatedTotalChargeBeforeMarkup * this.Contribution / 100, 2); } }

        /// <summary>
        /// Adds the three estimated charges. For example, labour 600, material 300 and misc 100
        /// give 1000.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedLabourCharge", "EstimatedMaterialCharge", "EstimatedMiscCharge" })]
        public decimal EstimatedTotalChargeBeforeMarkup { get { return this.EstimatedLabourCharge + this.EstimatedMaterialCharge + this.EstimatedMiscCharge; } }

        /// <summary>
        /// Formats MarkupValue with the project currency's DisplayFormat, or with the default
        /// ToString when Currency was not joined.
        /// </summary>
        [XPropertyDependency("this", new String[] { "Currency", "MarkupValue" })]
        [GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string MarkupValueFormatted
        {
            get
            {
                return (Currency == null ? this.MarkupValue.ToString() : this.MarkupValue.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Markup is applied to the pre-markup charge, not to the charge plus contribution. A
        /// charge of 1000 with an OverallMarkup of 5 gives 50.00, whatever Contribution is.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedTotalChargeBeforeMarkup", "OverallMarkup" })]
        public decimal MarkupValue { get { return Garrora.Utilities.Rounding.Round(this.EstimatedTotalChargeBeforeMarkup * this.OverallMarkup / 100, 2); } }


        /// <summary>
        /// Formats EstimatedTotalCharge for display in the project's own currency. It never returns
        /// an empty string.
        /// </summary>
        [GarroraReportOptions(true, true, "Estimated Charge (Project Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "EstimatedTotalCharge", "Currency" })]
        public string EstimatedTotalChargeFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedTotalCharge.ToString() : this.EstimatedTotalCharge.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Takes the source currency from Currency.ID rather than CurrencyID, so the joined
        /// currency object must be present for any conversion to happen.
        /// </summary>
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [GarroraReportOptions(true, true, "Estimated Charge (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new String[] { "Currency", "ExchangeRate", "EstimatedTotalCharge" })]
        public decimal EstimatedTotalChargeNativeCurrency
        {
            get
            {
                // Conversion to native currency needs both the project currency and the default
                // currency. If either is missing, the project-currency figure is returned
                // unchanged.
                if (Currency != null && DefaultCurrency != null)
                {
                    return Garrora.Utils.ConvertBetweenExchangeRates(this.EstimatedTotalCharge, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                }
                else
                {
                    return this.EstimatedTotalCharge;
                }
            }
            
        }

        /// <summary>
        /// Adds contribution and markup on top of the summed estimates: 1000 + 125 + 50 = 1175. The
        /// stored TotalEstimatedCharge column is not read here.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedTotalChargeBeforeMarkup", "ContributionValue", "MarkupValue" })]
        public decimal EstimatedTotalCharge { get { return this.EstimatedTotalChargeBeforeMarkup + this.ContributionValue + this.MarkupValue; } }

        /// <summary>
        /// Formats EstimatedTotalCost in the project's display format. It never returns an empty
        /// string.
        /// </summary>
        [GarroraReportOptions(true, true, "Estimated Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "EstimatedTotalCost" })]
        public string EstimatedTotalCostFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedTotalCost.ToString() : this.EstimatedTotalCost.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Converts the estimated cost to the default currency in the same way as the estimated
        /// charge, and returns it unchanged when either currency is missing.
        /// </summary>
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [GarroraReportOptions(true, true, "Estimated Total Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new String[] { "Currency", "ExchangeRate", "EstimatedTotalCost" })]
        public decimal EstimatedTotalCostNativeCurrency
        {
            get
            {
                if (Currency != null && DefaultCurrency != null)
                {
                    return Garrora.Utils.ConvertBetweenExchangeRates(EstimatedTotalCost, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                }
                else
                {
                    return this.EstimatedTotalCost;
                }
            }
        }


        /// <summary>
        /// Adds the three estimated costs, each drawn from the CostTotal of job costing items
        /// rather than their Total. For example, 500, 300 and 100 give 900.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedLabourCost", "EstimatedMaterialCost", "EstimatedMiscCost" })]
        public decimal EstimatedTotalCost { get { return this.EstimatedLabourCost + EstimatedMaterialCost + EstimatedMiscCost; } }

        [GarroraReportOptions(true, false, "Estimated Labour Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "EstimatedLabourCost" })]
        public string EstimatedLabourCostFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedLabourCost.ToString() : this.EstimatedLabourCost.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Sums CostTotal over TIME items and caches the result after the first read, so later
        /// changes to JobCostingItems are not picked up.
        /// </summary>
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "CostTotal" })]
        public decimal EstimatedLabourCost
        {
            get
            {
                if (!this.EstimatedLabourCost_CACHED)
                {
                    this._EstimatedLabourCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem o in this.JobCostingItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            this._EstimatedLabourCost += o.CostTotal;
                        }
                    }
                    this.EstimatedLabourCost_CACHED = true;
                }
                return this._EstimatedLabourCost;
            }
        }

        [GarroraReportOptions(true, false, "Estimated Material Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "EstimatedMaterialCost" })]
        public string EstimatedMaterialCostFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedMaterialCost.ToString() : this.EstimatedMaterialCost.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Sums CostTotal over MATERIAL items and caches it on first read, like the labour cost.
        /// </summary>
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "CostTotal" })]
        public decimal EstimatedMaterialCost
        {
            get
            {
                if (!this.EstimatedMaterialCost_CACHED)
                {
                    this._EstimatedMaterialCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem item in this.JobCostingItems.FindAll(o => o.ItemType == "MATERIAL"))
                        {
                            this._EstimatedMaterialCost += item.CostTotal;
                        }
                    }
                    this.EstimatedMaterialCost_CACHED = true;
                }
                return this._EstimatedMaterialCost;
            }
        }

        [GarroraReportOptions(true, false, "Estimated Misc Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "EstimatedMiscCost" })]
        public string EstimatedMiscCostFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedMiscCost.ToString() : this.EstimatedMiscCost.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Sums CostTotal over MISC items and caches it on first read.
        /// </summary>
        [XPropertyDependency("JobCostingItems", new String[] { "ItemType", "CostTotal" })]
        public decimal EstimatedMiscCost
        {
            get
            {
                if (!this.EstimatedMiscCost_CACHED)
                {
                    this._EstimatedMiscCharge = 0;

                    if (this.JobCostingItems != null)
                    {
                        foreach (XJobCostingItem item in this.JobCostingItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            this._EstimatedMiscCost += item.CostTotal;
                        }
                    }

                    this.EstimatedMiscCost_CACHED = true;
                }
                return this._EstimatedMiscCost;
            }
        }

        /// <summary>
        /// Formats EstimatedMargin in the project's display format. A negative margin is shown with
        /// whatever sign the format gives.
        /// </summary>
        [GarroraReportOptions(true, false, "Estimated Margin (Project Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", new String[] { "Currency", "EstimatedMargin" })]
        public string EstimatedMarginFormatted
        {
            get
            {
                return (Currency == null ? this.EstimatedMargin.ToString() : this.EstimatedMargin.ToString(this.Currency.DisplayFormat));
            }
        }

        /// <summary>
        /// Charge minus cost in project currency. With a charge of 1175 and a cost of 900, the
        /// margin is 275. It goes negative when costs exceed charges.
        /// </summary>
        [XPropertyDependency("this", new String[] { "EstimatedTotalCharge", "EstimatedTotalCost" })]
        public decimal EstimatedMargin { get { return EstimatedTotalCharge - EstimatedTotalCost; } }

        /// <summary>
        /// Converts EstimatedMargin to the default currency, or returns it unchanged when either
        /// currency object is missing.
        /// </summary>
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM})]
        [GarroraReportOptions(true, false, "Estimated Margin (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new String[] { "EstimatedMargin", "ExchangeRate", "DefaultCurrency", "Currency" })]
        public decimal EstimatedMarginNativeCurrency
        {
            get
            {
                if (Currency != null && DefaultCurrency != null)
                {
                    return Garrora.Utils.ConvertBetweenExchangeRates(EstimatedMargin, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                }
                else
                {
                    return this.EstimatedMargin;
                }
            }
            
        }

        /// <summary>
        /// With a margin of 275 and a charge of 1175, this gives 0.234042, rounded to 0.2340.
        /// </summary>
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX})]
        [GarroraReportOptions(true, false, "Estimated Margin (Percent)", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new String[] { "EstimatedTotalCharge", "EstimatedMargin" })]
        public decimal? EstimatedMarginPercent
        {
            get
            {
                // A zero estimated charge gives null to avoid dividing by zero. Otherwise the
                // result is a fraction rounded to 4 places.
                if (this.EstimatedTotalCharge == 0)
                {
                    return null;
                }
                return Garrora.Utilities.Rounding.Round(EstimatedMargin / EstimatedTotalCharge, 4);
            }
        }

        /// <summary>
        /// Joins active job costing items on ProjectID. All six estimate properties read this list,
        /// and a null list makes each of them 0.
        /// </summary>
        [XForeignKey("JobCostingItem", "ProjectID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XJobCostingItem> JobCostingItems { get; private set; }

        /// <summary>
        /// Precached setting read by the PO and PI cost modes to decide whether job labour time
        /// cost is added.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.AlwaysAddJobLabourToCost)]
        public bool AlwaysAddJobLabourToCost { get; private set; }

        /// <summary>
        /// Stored estimated charge column. It is loaded in LoadDataSpecific and kept separate from
        /// the computed EstimatedTotalCharge.
        /// </summary>
        [XField("TotalEstimatedCharge")]
        public decimal TotalEstimatedCharge { get; private set; }

        /// <summary>
        /// Joined currency for CurrencyID. The formatting properties and the estimate conversions
        /// check it for null before using it.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        /// <summary>
        /// Project currency ID. It is the target of every linker conversion in the cost and sell
        /// totals.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// Project exchange rate. The sell totals replace a stored 0 with 1 before converting,
        /// while CostsTotalNativeCurrenty skips conversion when the rate is 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Exchange Rate")]
        [XField("ExchangeRate")]
        public decimal ExchangeRate { get; private set; }

        [GarroraReportOptions(true, true, "Project Number")]
        [XField("ProjectNumber")]
        public int ProjectNumber { get; private set; }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        [GarroraReportOptions(true, false, "Revision")]
        [XField("Revision")]
        public string Revision { get; private set; }

        [GarroraReportOptions(true, true, "Ref")]
        [XField("Ref")]
        public string Ref { get; private set; }

        [GarroraReportOptions(true, true, "Customer Ref")]
        [XField("CustomerRef")]
        public string CustomerRef { get; private set; }

        [GarroraReportOptions(true, true, "Start Date")]
        [XField("StartDate")]
        [XGroupable]
        public DateTime? StartDate { get; private set; }

        [GarroraReportOptions(true, true, "End Date")]
        [XField("EndDate")]
        [XGroupable]
        public DateTime? EndDate { get; private set; }

        [GarroraReportOptions(true, false, "Project Date")]
        [XField("ProjectDate")]
        [XGroupable]
        public DateTime? ProjectDate { get; private set; }

        [GarroraReportOptions(true, false, "Tender Date")]
        [XField("TenderDate")]
        [XGroupable]
        public DateTime? TenderDate { get; private set; }

        [GarroraReportOptions(true, false, "Active Project")]
        [XField("ActiveProject")]
        [XGroupable]
        public bool ActiveProject { get; private set; }

        [GarroraReportOptions(true, false, "Complete")]
        [XField("Complete")]
        [XGroupable]
        public bool Complete { get; private set; }

        [GarroraReportOptions(true, false, "Direct")]
        [XField("Direct")]
        [XGroupable]
        public bool Direct { get; private set; }

        /// <summary>
        /// Classification IDs are plain ints. The matching XClassification objects below are
        /// precached from them.
        /// </summary>
        [XField("ProjectTypeClassificationID")]
        public int ProjectTypeClassificationID { get; private set; }

        [XField("ProjectStatusClassificationID")]
        public int ProjectStatusClassificationID { get; private set; }

        [XField("CompanyID")]
        public int CompanyID { get; private set; }

        [XField("ActionListsCompleteStored")]
        public int? ActionListsCompleteStored { get; private set; }

        /// <summary>
        /// Gives an empty string when the type classification was not precached.
        /// </summary>
        [GarroraReportOptions(true, false, "Project Type")]
        [XPropertyDependency("this", new String[] { "ProjectTypeClassificationID", "ProjectTypeClassification" })]
        [XGroupable]
        public String ProjectTypeClassificationDescription { get { return this.ProjectTypeClassification == null ? "" : this.ProjectTypeClassification.Description; } }


        /// <summary>
        /// Precached from ProjectTypeClassificationID rather than joined through a foreign key. The
        /// status classification below works the same way.
        /// </summary>
        [XPrecachedObjectProperty("ProjectTypeClassificationID", "")]
        public XClassification ProjectTypeClassification { get; private set; }

        [GarroraReportOptions(true, false, "Project Status")]
        [XGroupable]
        [XPropertyDependency("this", new String[] { "ProjectStatusClassificationID", "ProjectStatusClassification" })]
        public String ProjectStatusClassificationDescription { get { return this.ProjectStatusClassification == null ? "" : this.ProjectStatusClassification.Description; } }

        [XPrecachedObjectProperty("ProjectStatusClassificationID", "")]
        public XClassification ProjectStatusClassification { get; private set; }

        /// <summary>
        /// Joins the Company table on its ID against CompanyID, including archived companies.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Client name for reports. It is empty when no company row was joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Client")]
        [XPropertyDependency("Company", new String[] { "DisplayName" })]
        [XGroupable]
        public String CompanyName { get { return this.Company == null ? "" : this.Company.DisplayName; } }


        /// <summary>
        /// Concatenates the three invoice linker lists in order without removing duplicates. The
        /// sell totals deduplicate by invoice ID instead.
        /// </summary>
        private List<XVInvoiceLinker> _EffectiveInvoiceLinkers;
        private bool EffectiveInvoiceLinkers_CACHED = false;
        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        { 
            get
            {
                if (!this.EffectiveInvoiceLinkers_CACHED)
                {
                    _EffectiveInvoiceLinkers = null;
                    // The result is null only when all three lists are null, and empty when they
                    // exist but hold no rows. Callers test for null before iterating.
                    if (this.InvoiceLinkers != null || this.InvoiceLinkers1 != null || this.InvoiceLinkers2 != null)
                    {
                        this._EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        if (this.InvoiceLinkers != null)
                            this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers);

                        if (this.InvoiceLinkers1 != null)
                            this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers1);

                        if (this.InvoiceLinkers2 != null)
                            this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers2);

                    }

                    this.EffectiveInvoiceLinkers_CACHED = true;
                }
         
                return _EffectiveInvoiceLinkers;
            }
        }

        /// <summary>
        /// Each list reads a different linker source, joined where ForeignTable equals [Project]
        /// and ForeignID equals this ID. By the dependency attributes, SQL Server loads this list
        /// and Access loads the numbered ones.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers { get; private set; }

        [XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }

        [XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }


        /// <summary>
        /// Concatenates the three job linker lists in order. The cost, hours and material totals
        /// then sum every entry in the result.
        /// </summary>
        private List<XVJobLinker> _EffectiveJobLinkers;
        private bool EffectiveJobLinkers_CACHED = false;
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (!EffectiveJobLinkers_CACHED)
                {
                    this._EffectiveJobLinkers = null;
                    // This merges the linker lists the same way as invoices: null only when all
                    // three sources are null.
                    if (this.JobLinkers != null || this.JobLinkers1 != null || this.JobLinkers2 != null)
                    {
                        this._EffectiveJobLinkers = new List<XVJobLinker>();
                        if (this.JobLinkers != null)
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers);

                        if (this.JobLinkers1 != null)
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers1);

                        if (this.JobLinkers2 != null)
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers2);

                    }

                    this.EffectiveJobLinkers_CACHED = true;
                }

                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Job linker sources are joined in the same way as the invoice linkers. Which ones are
        /// loaded depends on the database type named in the dependency attributes.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }

        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }

        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }


        /// <summary>
        /// Concatenates the purchase order linker lists. Only PO mode in CostsTotal reads the
        /// result.
        /// </summary>
        private List<XVPOLinker> _EffectivePOLinkers;
        private bool EffectivePOLinkers_CACHED = false;
        public List<XVPOLinker> EffectivePOLinkers
        {
            get
            {
                if (!EffectivePOLinkers_CACHED)
                {
                    this._EffectivePOLinkers = null;
                    // This merges the purchase order linker lists, with the same null rule.
                    if (this.POLinkers != null || this.POLinkers1 != null || this.POLinkers2 != null)
                    {
                        this._EffectivePOLinkers = new List<XVPOLinker>();
                        if (this.POLinkers != null)
                            this._EffectivePOLinkers.AddRange(this.POLinkers);

                        if (this.POLinkers1 != null)
                            this._EffectivePOLinkers.AddRange(this.POLinkers1);

                        if (this.POLinkers2 != null)
                            this._EffectivePOLinkers.AddRange(this.POLinkers2);

                    }

                    this.EffectivePOLinkers_CACHED = true;
                }

                return _EffectivePOLinkers;
            }
        }

        [XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers { get; private set; }

        [XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers1 { get; private set; }

        [XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers2 { get; private set; }


        /// <summary>
        /// Concatenates the purchase invoice linker lists. Only PI mode in CostsTotal reads the
        /// result.
        /// </summary>
        private List<XVPILinker> _EffectivePILinkers;
        private bool EffectivePILinkers_CACHED = false;
        public List<XVPILinker> EffectivePILinkers
        {
            get
            {
                if (!EffectivePILinkers_CACHED)
                {
                    this._EffectivePILinkers = null;
                    // This merges the purchase invoice linker lists, with the same null rule.
                    if (this.PILinkers != null || this.PILinkers1 != null || this.PILinkers2 != null)
                    {
                        this._EffectivePILinkers = new List<XVPILinker>();
                        if (this.PILinkers != null)
                            this._EffectivePILinkers.AddRange(this.PILinkers);

                        if (this.PILinkers1 != null)
                            this._EffectivePILinkers.AddRange(this.PILinkers1);

                        if (this.PILinkers2 != null)
                            this._EffectivePILinkers.AddRange(this.PILinkers2);

                    }

                    this.EffectivePILinkers_CACHED = true;
                }

                return _EffectivePILinkers;
            }
        }

        [XForeignKey("VPILinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers { get; private set; }

        [XForeignKey("VPILinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers1 { get; private set; }

        [XForeignKey("VPILinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Project]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers2 { get; private set; }


        /// <summary>
        /// One-line address with its description. It is empty when no current address was joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Address")]
        [XPropertyDependency("Address", new String[] { "DescriptionAndAddressOneLine" })]
        public string AddressWithDescriptionOnLine
        {
            get
            {
                return this.Address == null ? String.Empty : this.Address.DescriptionAndAddressOneLine;
            }
        }
        /// <summary>
        /// One-line location address with its description. It is empty when no location address was
        /// joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Location Address")]
        [XPropertyDependency("LocationAddress", new String[] { "DescriptionAndAddressOneLine" })]
        public string LocationAddressWithDescriptionOnLine
        {
            get
            {
                return this.LocationAddress == null ? String.Empty : this.LocationAddress.DescriptionAndAddressOneLine;
            }
        }

        /// <summary>
        /// This location column and the two after it each read one field of LocationAddress, and
        /// each returns an empty string when that address was not joined.
        /// </summary>
        [GarroraReportOptions(true, false, "Location Address Description")]
        [XPropertyDependency("LocationAddress", new String[] { "Description" })]
        public string LocationAddressDescription
        {
            get
            {
                return this.LocationAddress == null ? string.Empty : this.LocationAddress.Description;
            }
        }

        [GarroraReportOptions(true, false, "Location Address Line 1")]
        [XPropertyDependency("LocationAddress", new String[] { "Line1" })]
        public string LocationAddressLine1
        {
            get
            {
                return this.LocationAddress == null ? string.Empty : this.LocationAddress.Line1;
            }
        }

        [GarroraReportOptions(true, false, "Location Postcode")]
        [XPropertyDependency("LocationAddress", new String[] { "Postcode" })]
        public string LocationAddressPostcode
        {
            get
            {
                return this.LocationAddress == null ? string.Empty : this.LocationAddress.Postcode;
            }
        }

        /// <summary>
        /// Joins the address whose Grouping equals this row's AddressGrouping and whose
        /// CurrentVersion is true, so the current version in that grouping is the one shown.
        /// </summary>
        [XForeignKey("Address", "Grouping|CurrentVersion", "AddressGrouping|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress Address { get; private set; }

        /// <summary>
        /// The location address is joined directly by LocationAddressID rather than through a
        /// grouping.
        /// </summary>
        [XForeignKey("Address", "ID", "LocationAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress LocationAddress { get; private set; }


        /// <summary>
        /// Has a public setter. The dependency attribute lists every ClassificationLinks column the
        /// container needs.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Project, "")]
        [XPropertyDependency("ClassificationLinks", new String[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" })]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// Joins active classification links where ForeignID equals this ID and ForeignTable is the
        /// literal Project. BuildResultSpecific reads this list.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Project", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        /// <summary>
        /// Reports the Project classification table, the same table named in
        /// ClassificationContainer's attribute.
        /// </summary>
        public eClassificationTableName ClassificationTable => eClassificationTableName.Project;

        /// <summary>
        /// Returns Color.Empty when no SLA instance was joined.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "ServiceLevelAgreementDisplayColour" })]
        public Color ServiceLevelAgreementColour
        {
            get
            {
                return this.ServiceLevelAgreementInstance == null ? Color.Empty : ServiceLevelAgreementInstance.ServiceLevelAgreementDisplayColour;
            }
        }

        /// <summary>
        /// Joins the active SLA instance on ForeignID and [Project]. Every SLA property below falls
        /// back to a default when it is null.
        /// </summary>
        [XForeignKey("ServiceLevelAgreementInstance", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Project]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XServiceLevelAgreementInstance ServiceLevelAgreementInstance { get; private set; }

        /// <summary>
        /// Reports None when no SLA instance was joined.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "DisplayStatus" })]
        public XServiceLevelAgreementInstance.eDisplayStatus ServiceLevelAgreememntIntsanceDisplayStatus
        {
            get
            {
                return this.ServiceLevelAgreementInstance == null ? Garrora.Data.X.XServiceLevelAgreementInstance.eDisplayStatus.None : this.ServiceLevelAgreementInstance.DisplayStatus;
            }
        }

        /// <summary>
        /// Gives an empty string when no SLA instance was joined.
        /// </summary>
        [GarroraReportOptions(true, false, "SLA Title")]
        [XPropertyDependency("ServiceLevelAgreementInstance", new String[] { "ServiceLevelAgreementTitle" })]
        public string ServiceLevelAgreememntIntsanceTitle
        {
            get
            {
                return this.ServiceLevelAgreementInstance == null ? "" : this.ServiceLevelAgreementInstance.ServiceLevelAgreementTitle;
            }
        }

        /// <summary>
        /// False both when there is no SLA and when the SLA is inactive.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "IsActive" })]
        public bool SLAActive
        {
            get 
            {
                return this.ServiceLevelAgreementInstance != null && this.ServiceLevelAgreementInstance.IsActive;
            }
        }

        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "StartDateTime" })]
        public DateTime SLAStartDateTime
        {
            get 
            { 
                // With no SLA this returns the current time, not a stored value, so it changes on
                // every read.
                return this.ServiceLevelAgreementInstance == null ? DateTime.Now : this.ServiceLevelAgreementInstance.StartDateTime; 
            }
        }
        /// <summary>
        /// Returns 0 when no SLA is joined, and otherwise the instance's EffectiveResponseTime.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "ResponseTime" })]
        public int SLAResponseTime
        {
            get
            {
                return this.ServiceLevelAgreementInstance == null ? 0 : this.ServiceLevelAgreementInstance.EffectiveResponseTime;
            }
        }

        /// <summary>
        /// Returns null rather than an empty string when there is no SLA, and otherwise the
        /// instance's formatted remaining time.
        /// </summary>
        [GarroraReportOptions(true, false, "SLA (Resposnse Time)")]
        [XPropertyDependency("ServiceLevelAgreementInstance", new string[] { "ResponseTime", "IsActive", "StartDateTime", "EndDateTime", "ServiceLevelAgreememntIntsanceDisplayStatus", "TriggerTime", "ExcludeWeekends", "WeekendStartDay", "WeekendEndDay", "WeekendStartTime", "WeekendEndTime" })]
        public String ResponseTime
        {
            get
            {
                return this.ServiceLevelAgreementInstance == null ? null : this.ServiceLevelAgreementInstance.FormattedTimeRemaining;
            }
        }

        /// <summary>
        /// True only when an SLA instance row was joined. It carries no dependency attribute of its
        /// own.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Has SLA")]
        public bool HasSLA
        {
            get 
            { 
                return this.ServiceLevelAgreementInstance != null; 
            }
        }

        /// <summary>
        /// A second report column over the same value as ResponseTime.
        /// </summary>
        [GarroraReportOptions(true, false, "Response Time Remaining")]
        [XPropertyDependency("this", new string[] { "ResponseTime" })]
        public string ResponseTimeLeft
        {
            get
            {
                return ResponseTime;
            }
        }

        /// <summary>
        /// Cached close target. The flag is set after the first read even when there is no SLA, so
        /// the null result is kept.
        /// </summary>
        private bool TargetCloseDate_CACHED = false;
        private DateTime? _TargetCloseDate = null;
        /// <summary>
        /// Limited to SQL Server databases by XLimitDatabaseTypes. Only minimum and maximum
        /// aggregates are offered.
        /// </summary>
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] {
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX})]
        [GarroraReportOptions(true, true, "Target Close Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [XLimitDatabaseTypes(eDatabaseType.SQLServer)]
        [XPropertyDependency("this", new string[] { "CallDate", "LocationAddressGrouping" })]
        [XPropertyDependency("ApplicableSLAs", new string[] { "ResponseTime" })]
        public DateTime? TargetCloseDate
        {
            get
            {
                if (!this.TargetCloseDate_CACHED)
                {
                    if (this.ServiceLevelAgreementInstance != null)
                    {
                        //target response time must only be used in XCall targeting, so this is based from the datetime of the XCall the SLA was set up with.
                        //new and existing calls will inherit the ResponseTime, not the TargetResponseTime.
                        DateTime actualStartDateTime = this.ServiceLevelAgreementInstance.StartDateTime;
                        // The close target is the SLA start plus ResponseTime in minutes. For
                        // example, a start of 09:00 with 240 minutes gives 13:00. Without an SLA
                        // the value stays null.
                        this._TargetCloseDate = actualStartDateTime.AddMinutes(this.ServiceLevelAgreementInstance.ResponseTime);
                    }

                    this.TargetCloseDate_CACHED = true;
                }

                return _TargetCloseDate;
            }
        }

        /// <summary>
        /// Perform the second phase (object relationship interconnectedness) of initialisation after we have loaded all instances.
        /// NOT TO BE CALLED OUTSIDE OF BuildResults()
        /// </summary>
        internal override void BuildResultSpecific(String path, XStuff stuff)
        {
            // Each name passed here must match a property declared with XForeignKey on this class.
            // Every linker list must be read here, or its Effective merge sees null.
            this.ReadSingleton<XProject, XCompany>(path, stuff, "Company");
            // Each singleton read names a foreign-key property above. Address and LocationAddress
            // use the same XAddress type but different join keys.
            this.ReadSingleton<XProject, XAddress>(path, stuff, "Address");
            this.ReadSingleton<XProject, XAddress>(path, stuff, "LocationAddress");
            this.ReadSingleton<XProject, XUser>(path, stuff, "CreatedByUser");
            this.ReadSingleton<XProject, XContact>(path, stuff, "ResponsibleUser");
            this.ReadSingleton<XProject, XServiceLevelAgreementInstance>(path, stuff, "ServiceLevelAgreementInstance");

            // All three job linker sources are read whatever the database type, and the Effective
            // merge skips any list that stays null.
            ReadList<XProject, XVJobLinker>(path, stuff, "JobLinkers");
            ReadList<XProject, XVJobLinker>(path, stuff, "JobLinkers1");
            ReadList<XProject, XVJobLinker>(path, stuff, "JobLinkers2");

            ReadList<XProject, XVPOLinker>(path, stuff, "POLinkers");
            ReadList<XProject, XVPOLinker>(path, stuff, "POLinkers1");
            ReadList<XProject, XVPOLinker>(path, stuff, "POLinkers2");

            ReadList<XProject, XVPILinker>(path, stuff, "PILinkers");
            ReadList<XProject, XVPILinker>(path, stuff, "PILinkers1");
            ReadList<XProject, XVPILinker>(path, stuff, "PILinkers2");

            // Invoice linkers feed EffectiveInvoiceLinkers and through it both sell totals.
            ReadList<XProject, XVInvoiceLinker>(path, stuff, "InvoiceLinkers");
            ReadList<XProject, XVInvoiceLinker>(path, stuff, "InvoiceLinkers1");
            ReadList<XProject, XVInvoiceLinker>(path, stuff, "InvoiceLinkers2");

            // Job costing items feed every estimate property.
            ReadList<XProject, XJobCostingItem>(path, stuff, "JobCostingItems");

            // Print records drive IsPrinted, IsEmailed and IsPDF. Notes_FORPRELOAD is read by name
            // here, and Notes is not.
            ReadList<XProject, XPrintRecord>(path, stuff, "PrintRecords");
            ReadList<XProject, XNote>(path, stuff, "Notes_FORPRELOAD");

            // Classification links feed the columns that ClassificationContainer depends on.
            ReadList<XProject, XClassificationLink>(path, stuff, "ClassificationLinks");
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields that XBase does not handle arrive here. A field name with no matching
            // case is ignored, because the switch has no default.
            foreach (XBase.FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    // Each case reads the column at the item's ordinal and passes it to
                    // XAssignValue together with the current property value.
                    case "ProjectNumber": { this.ProjectNumber = XAssignValue(this.ProjectNumber, dr[item.Ordinal]); break; }
                    case "Description": { this.Description = XAssignValue(this.Description, dr[item.Ordinal]); break; }
                    case "Revision": { this.Revision = XAssignValue(this.Revision, dr[item.Ordinal]); break; }
                    case "Ref": { this.Ref = XAssignValue(this.Ref, dr[item.Ordinal]); break; }
                    case "CustomerRef": { this.CustomerRef = XAssignValue(this.CustomerRef, dr[item.Ordinal]); break; }
                    case "StartDate": { this.StartDate = XAssignValue(this.StartDate, dr[item.Ordinal]); break; }
                    case "EndDate": { this.EndDate = XAssignValue(this.EndDate, dr[item.Ordinal]); break; }
                    case "ProjectDate": { this.ProjectDate = XAssignValue(this.ProjectDate, dr[item.Ordinal]); break; }
                    case "ProjectTypeClassificationID": { this.ProjectTypeClassificationID = XAssignValue(this.ProjectTypeClassificationID, dr[item.Ordinal]); break; }
                    case "ProjectStatusClassificationID": { this.ProjectStatusClassificationID = XAssignValue(this.ProjectStatusClassificationID, dr[item.Ordinal]); break; }
                    case "TotalEstimatedCharge": { this.TotalEstimatedCharge = XAssignValue(this.TotalEstimatedCharge, dr[item.Ordinal]); break; }
                    case "CurrencyID": { this.CurrencyID = XAssignValue(this.CurrencyID, dr[item.Ordinal]); break; }
                    case "ExchangeRate": { this.ExchangeRate = XAssignValue(this.ExchangeRate, dr[item.Ordinal]); break; }
                    case "Contribution": { this.Contribution = XAssignValue(this.Contribution, dr[item.Ordinal]); break; }
                    case "OverallMarkup": { this.OverallMarkup = XAssignValue(this.OverallMarkup, dr[item.Ordinal]); break; }
                    case "TenderDate": { this.TenderDate = XAssignValue(this.TenderDate, dr[item.Ordinal]); break; }
                    case "ActiveProject": { this.ActiveProject = XAssignValue(this.ActiveProject, dr[item.Ordinal]); break; }
                    case "Direct": { this.Direct = XAssignValue(this.Direct, dr[item.Ordinal]); break; }
                    case "ActionListsCompleteStored": { this.ActionListsCompleteStored = XAssignValue(this.ActionListsCompleteStored, dr[item.Ordinal]); break; }
                    case "Complete": { this.Complete = XAssignValue(this.Complete, dr[item.Ordinal]); break; }
                    // CostSetting is read as text and then parsed into the enum.
                    case "CostSetting":
                        this.CostSetting = Garrora.Settings.Projects.eProjectCostMode.Original;
                        String value = "";
                        // Enum.TryParse accepts either a member name or a numeric string, so the
                        // column can hold either form.
                        value = XAssignValue(value, dr[item.Ordinal]);
                        // An empty or NULL CostSetting column is read as Original, so older rows
                        // without a stored mode keep the default costing.
                        if (String.IsNullOrEmpty(value))
                        {
                            // Original.ToString() gives the member name, which TryParse maps back
                            // to Original.
                            value = Garrora.Settings.Projects.eProjectCostMode.Original.ToString();
                        }
                        // If the text is not a valid enum name, TryParse sets the field to the
                        // enum's default value rather than keeping the Original assigned above.
                        // The return value is ignored.
                        Enum.TryParse<Garrora.Settings.Projects.eProjectCostMode>(value, out this._CostSetting);
                        break;
                }
            }

        }

        /// <summary>
        /// Wraps a single cost mode in a list and passes it to the list overload.
        /// </summary>
        private static List<XProject> getProjects(List<String> requiredProperties, List<String> sharedRequiredProperties, Settings.Projects.eProjectCostMode costMode, TSearchCriteriaGroup searchGroup)
        {
            return getProjects(requiredProperties, sharedRequiredProperties, new List<Settings.Projects.eProjectCostMode>() { costMode } , searchGroup);
        }

        /// <summary>
        /// Builds the criteria for one query: the caller's search group, a CostSetting filter for
        /// the given modes, and a property list that adds the cost markers those modes need.
        /// sharedRequiredProperties collects property names across calls.
        /// </summary>
        private static List<XProject> getProjects(List<String> requiredProperties, List<String> sharedRequiredProperties, List<Settings.Projects.eProjectCostMode> costModes, TSearchCriteriaGroup searchGroup)
        {
            // A fresh root group, so the caller's group is nested inside it rather than changed.
            TSearchCriteriaGroup group = new TSearchCriteriaGroup();

            // A criteria group whose first item uses MAGIC_ALL means "no filter", so it is dropped
            // rather than nested into the query.
            if (searchGroup != null && searchGroup.Items.Count > 0)
            {
                // Only the first item is tested for MAGIC_ALL. A group that starts with any other
                // item is kept whole.
                if (!(searchGroup.Items[0] is TSearchCriteriaItem && 
                      ((TSearchCriteriaItem)searchGroup.Items[0]).Operator == eSearchOperator.MAGIC_ALL))
                {
                    group.Items.Add(searchGroup);
                }
            }

            //build costsetting string
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // This builds a comma list of the enum's integer values for the IN test, for example
            // "1,2".
            foreach (Settings.Projects.eProjectCostMode costMode in costModes)
            {
                // The first value gets no leading comma, and the text stays empty when costModes
                // is empty.
                if (sb.Length == 0)
                {
                    sb.Append(((int)costMode).ToString());
                }
                else
                {
                    sb.Append(","+((int)costMode).ToString());
                }
            }

            //add costsetting group to where clause
            if (costModes.Exists(a => a == Settings.Projects.eProjectCostMode.Original))
            {
                // When Original is requested, projects with a NULL CostSetting are included
                // through an OR with the IN test. This matches LoadDataSpecific reading an empty
                // column as Original.
                TSearchCriteriaGroup costSettingGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                costSettingGroup.Items.Add(new TSearchCriteriaItem("CostSetting|(int)|Project|CostSetting", eSearchOperator.IS, null));

                if (sb.Length > 0)
                {
                    costSettingGroup.Items.Add(new TSearchCriteriaItem("CostSetting|(int)|Project|CostSetting", eSearchOperator.IN, sb.ToString()));
                }
                group.Items.Add(costSettingGroup);
            }
            else
            {
                // An empty mode list adds no cost filter, so every project is returned.
                if (sb.Length > 0)
                {
                    // Without Original, only rows whose CostSetting matches one of the listed
                    // modes pass the IN test.
                    group.Items.Add(new TSearchCriteriaItem("CostSetting|(int)|Project|CostSetting", eSearchOperator.IN, sb.ToString()));
                }
            }

            // CostSetting and VersionNumber are always requested, because cost reading depends on
            // the mode. The COST_PROPERTIES_* marker for each requested mode pulls in only that
            // mode's linker columns.
            List<String> temp = new List<string> { nameof(CostSetting), XBase.GetPropertyName<int>(() => new XProject().VersionNumber) };

            // The caller's shared list is changed here. Repeated calls across modes add each name
            // only once.
            if (!sharedRequiredProperties.Contains(nameof(CostSetting)))
                sharedRequiredProperties.Add(nameof(CostSetting));

            // VersionNumber's name is produced through a lambda on a throwaway instance, in the
            // same way as the other names.
            if (!sharedRequiredProperties.Contains(XBase.GetPropertyName<int>(() => new XProject().VersionNumber)))
                sharedRequiredProperties.Add(XBase.GetPropertyName<int>(() => new XProject().VersionNumber));


            // Job mode adds its marker both to this query's list and to the shared list.
            if (costModes.Exists(a => a == Settings.Projects.eProjectCostMode.Job))
            {
                String s = XBase.GetPropertyName<bool>(() => new XProject().COST_PROPERTIES_JOBS);

                temp.Add(s);

                if (!sharedRequiredProperties.Contains(s))
                    sharedRequiredProperties.Add(s);
            }

            // PO mode adds its marker the same way, which also brings in the job labour columns.
            if (costModes.Exists(a => a == Settings.Projects.eProjectCostMode.PO))
            {
                String s = XBase.GetPropertyName<bool>(() => new XProject().COST_PROPERTIES_PURCHASEORDERS);

                temp.Add(s);

                if (!sharedRequiredProperties.Contains(s))
                    sharedRequiredProperties.Add(s);
            }

            // PI mode adds its marker the same way, including the purchase credit gate column.
            if (costModes.Exists(a => a == Settings.Projects.eProjectCostMode.PI))
            {
                String s = XBase.GetPropertyName<bool>(() => new XProject().COST_PROPERTIES_PURCHASEINVOICES);

                temp.Add(s);

                if (!sharedRequiredProperties.Contains(s))
                    sharedRequiredProperties.Add(s);
            }


            // This copies the caller's list, so the caller's requiredProperties list is not
            // changed.
            List<String> temp2 = new List<string>(requiredProperties);
            // The caller's names come first, and the cost names are appended after them.
            temp2.AddRange(temp);

            // A blank instance runs the query. GetList receives null instead of an empty group
            // when there are no criteria.
            XProject project = new XProject();
            return project.GetList<XProject>(temp2, group.Items.Count == 0 ? null : group, "");
        }

        /// <summary>
        /// Overload for callers that do not need the shared property list.
        /// </summary>
        public static List<XProject> BuildList(bool delaySlowCostCalculations, List<String> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchGroup)
        {
            List<String> sharedRequiredProperties = null;
            // This overload discards the shared property list.
            return BuildList(delaySlowCostCalculations, requiredProperties, searchGroup, out sharedRequiredProperties);
        }

        /// <summary>
        /// Checks the requested columns for cost or margin ones, runs one query per cost group, and
        /// can enable TProject loading on every result.
        /// </summary>
        public static List<XProject> BuildList(bool delaySlowCostCalculations, List<String> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchGroup, out List<String> sharedRequiredProperties)
        {
            sharedRequiredProperties = new List<string>();
            // Linker data is only fetched when a cost or actual-margin column is asked for.
            bool costProps = requiredProperties.Contains(XBase.GetPropertyName<string>(() => new XProject().CostsTotalFormatted)) ||
                             requiredProperties.Contains(XBase.GetPropertyName<decimal?>(() => new XProject().CostsTotalNativeCurrenty)) ||
                             requiredProperties.Contains(XBase.GetPropertyName<decimal?>(() => new XProject().ActualMarginNativeCurrency)) ||
                             requiredProperties.Contains(XBase.GetPropertyName<decimal?>(() => new XProject().ActualMarginPercent)) ||
                             requiredProperties.Contains(XBase.GetPropertyName<string>(() => new XProject().ActualMarginProjectCurrencyFormatted));

            List<XProject> results;
            if (costProps)
            {
                // Projects are read once per cost mode, so each query joins only the linkers that
                // mode sums. The modes do not overlap, so each project appears in at most one
                // query.
                results = getProjects(requiredProperties, sharedRequiredProperties, Settings.Projects.eProjectCostMode.Job, searchGroup);
                // PO and PI results are appended to the Job results, so the returned list is
                // grouped by cost mode.
                results.AddRange(getProjects(requiredProperties, sharedRequiredProperties, Settings.Projects.eProjectCostMode.PO, searchGroup));
                results.AddRange(getProjects(requiredProperties, sharedRequiredProperties, Settings.Projects.eProjectCostMode.PI, searchGroup));

                // Original and the five item-linked modes share one query because they all take
                // their cost from TProject and need no linker columns. The OR in getProjects also
                // brings in projects with a NULL CostSetting.
                var originals = getProjects(requiredProperties, sharedRequiredProperties, new List<Settings.Projects.eProjectCostMode> {
                        Garrora.Settings.Projects.eProjectCostMode.Original,
                        Garrora.Settings.Projects.eProjectCostMode.JC_JobItems,
                        Garrora.Settings.Projects.eProjectCostMode.JC_POItems,
                        Garrora.Settings.Projects.eProjectCostMode.JC_PIItems,
                        Garrora.Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob,
                        Garrora.Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob }, searchGroup);

                results.AddRange(originals);
                 
            }
            else
            {
                // An empty mode list means no cost filter and no cost markers, so all matching
                // projects come back in a single query.
                results = getProjects(requiredProperties, sharedRequiredProperties, new List<Settings.Projects.eProjectCostMode>(), searchGroup);
            }

            // Turning on TProject loading after the load lets Original-style modes show their
            // cached cost. When calculations are delayed, those modes show 0 until this flag is
            // set.
            if (costProps && !delaySlowCostCalculations)
            {
                // Every loaded project is allowed to load TProject, so each Original-style cost is
                // read on first access through its own TProject read.
                foreach (var item in results)
                {
                    item.AllowTProject = true;
                }
            }

            return results;
        }

        /// <summary>
        /// Loads the list with BuildList, indexes it by project ID, and hands the list, the index
        /// and the shared property list to the binding list.
        /// </summary>
        public static XBindingList<XProject> BuildBindingList(bool delaySlowCostCalculations, List<String> requiredProperties, TSearchCriteriaGroup group)
        {
            List<String> sharedRequiredProperties = null;
            var lst = XProject.BuildList(delaySlowCostCalculations, requiredProperties, group, out sharedRequiredProperties);
            XBindingList<XProject> bindingList = new XBindingList<XProject>();
            Dictionary<int, XProject> newMasterDictionary = new Dictionary<int, XProject>();
            foreach (var item in lst)
            {
                // The first instance of a repeated ID wins in the dictionary, but the list passed
                // to Init keeps every row.
                if (!newMasterDictionary.ContainsKey(item.ID))
                {
                    newMasterDictionary.Add(item.ID, item);
                }
            }

            // The shared properties passed to Init are the ones collected across the per-mode
            // queries.
            bindingList.Init(lst, newMasterDictionary, sharedRequiredProperties);
            return bindingList;
        }
    }
}
