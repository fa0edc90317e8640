/*
 * Represents one quote row and the records related to it, and derives the values that quote lists
 * and reports show from them. These values include tax, cost and profit totals by item type,
 * amounts converted to the default currency, linked job, invoice, sales order and purchase order
 * numbers, and summaries of linked equipment. LoadDataSpecific copies plain columns into the
 * properties, and BuildResultSpecific reads the related lists and single objects by property name.
 * Most derived getters compute once on first read and keep the result in a private field guarded
 * by a matching _CACHED flag, so the related data must be in place before they are first read. The
 * static BuildDateRangeSearchCriteriaGroup builds the filter used to list quotes by date, active
 * state and customer.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using Garrora.Utilities;
using Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Text;
using System.Linq;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// Quote entity whose properties carry their own metadata: XField names the column, XForeignKey
    /// the related table and join fields, XPropertyDependency the related properties a derived
    /// getter reads, and GarroraReportOptions the label and format used in reports. Most column
    /// properties have private setters and are assigned only by LoadDataSpecific. Prospect,
    /// ClassificationContainer and ClassificationLinks are the exceptions, with public setters.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XQuote>))]
    public class XQuote : XBase, IXClassifications, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
    {
        [XField("IsTemplate")]
        public bool IsTemplate { get; private set; }

        /// <summary>
        /// Returns an empty string when Company is null. Otherwise it returns whatever the
        /// company's AccountManagerShortName holds, which may itself be null.
        /// </summary>
        [XPropertyDependency("Company", "AccountManagerShortName")]
        [GarroraReportOptions(true, false, "Account Manager")]
        [XGroupable]
        public string AccountManager => Company != null ? Company.AccountManagerShortName : "";

        /// <summary>
        /// The null-conditional access yields null instead of throwing when Company has not been
        /// loaded. The container attribute files this under company classifications with the
        /// "Customer" label.
        /// </summary>
        [XPropertyDependency("Company", "ClassificationContainer")]
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        public TClassificationContainer CompanyClassificationContainer => Company?.ClassificationContainer;

        /// <summary>
        /// Same shape as the company container: null when LocationAddress is not loaded, otherwise
        /// the address's own classification container, labelled "Location".
        /// </summary>
        [XPropertyDependency("LocationAddress", "ClassificationContainer")]
        [XFoxyClassificationContainer(eClassificationTableName.Address, "Location")]
        public TClassificationContainer LocationAddressClassificationContainer => LocationAddress?.ClassificationContainer;

        /// <summary>
        /// Optional text placed in front of QuoteNumber by FullQuoteNumber. It may be null or
        /// empty, and both cases drop it.
        /// </summary>
        [XField("Prefix")]
        [GarroraReportOptions(true, false, "Prefix")] 
        public string Prefix { get; private set; }

        /// <summary>
        /// The bare quote number. GetDocumentNumber also returns it, and
        /// GetDocumentNumberPropertyName names it.
        /// </summary>
        [XField("QuoteNumber")]
        [GarroraReportOptions(true, true, "Quote No")]
        public int QuoteNumber { get; private set; }

        /// <summary>
        /// Concatenates the prefix directly with no separator. For example, Prefix "Q" and
        /// QuoteNumber 123 give "Q123", while a null or empty prefix gives "123". The "this"
        /// dependency lists both inputs on the same object.
        /// </summary>
        [XPropertyDependency("this", "Prefix", "QuoteNumber")]
        [GarroraReportOptions(true, false, "Quote No (including prefix)")]
        public string FullQuoteNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Prefix))
                {
                    return this.Prefix + QuoteNumber.ToString();
                }
                else
                {
                    return this.QuoteNumber.ToString();
                }
            }
        }

        /// <summary>
        /// Net total as stored on the quote, in the quote's own currency. TotalGross adds TotalTax
        /// to it, Profit subtracts TotalCost from it, and TotalNativeCurrency converts it.
        /// </summary>
        [XField("Total")]
        public decimal Total { get; private set; }

        /// <summary>
        /// Not cached itself, but TotalTax is, so a changed tax input after the first read is not
        /// reflected. For example, Total 100.00 and TotalTax 20.00 give 120.00.
        /// </summary>
        [XPropertyDependency("this", "Total", "TotalTax")]
        public decimal TotalGross => this.Total + this.TotalTax;

        /// <summary>
        /// Selects how TotalTax is summed. When true, the already rounded item, carriage and
        /// callout tax amounts are added. When false, the unrounded amounts are added and the sum
        /// is rounded once.
        /// </summary>
        [XField("RoundItemTax")]
        public bool RoundItemTax { get; private set; }

        /// <summary>
        /// Backing store for TotalTax. _TotalTaxNotRounded is only a running sum inside that getter
        /// and is not exposed.
        /// </summary>
        private decimal _TotalTax;
        private decimal _TotalTaxNotRounded;
        /// <summary>
        /// Set once the tax total has been computed. Nothing in this class clears it, so later
        /// changes to items or tax fields are not picked up.
        /// </summary>
        private Boolean TotalTax_CACHED;
        /// <summary>
        /// The dependencies cover both the per-item rounded and unrounded tax and the quote-level
        /// carriage and callout tax fields, because either set can end up in the result depending
        /// on RoundItemTax.
        /// </summary>
        [XPropertyDependency("QuoteItems", "TaxAmount", "TaxAmountNotRounded")]
        [XPropertyDependency("this", "RoundItemTax", "CarriageTaxAmount", "CarriageTaxAmountNotRounded", "CalloutTaxAmount", "CalloutTaxAmountNotRounded")]
        public decimal TotalTax
        {
            get
            {
                if (!TotalTax_CACHED)
                {
                    // Both sums restart from zero because this block runs only once per instance.
                    // Both are always gathered, since the branch below decides which one survives.
                    _TotalTax = 0;
                    _TotalTaxNotRounded = 0;

                    // A null item list adds nothing, so a quote without loaded items gets only its
                    // carriage and callout tax.
                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems)
                        {
                            _TotalTax += qi.TaxAmount;
                            _TotalTaxNotRounded += qi.TaxAmountNotRounded;
                        }
                    }

                    // Worked example with two items of unrounded tax 1.004 each, whose rounded
                    // amounts are 1.00 each, and no carriage or callout. With RoundItemTax false
                    // the result is 2.008 rounded to two places, which is 2.01. With RoundItemTax
                    // true it is 1.00 + 1.00 = 2.00.
                    if (!RoundItemTax)
                    {
                        _TotalTaxNotRounded += this.CarriageTaxAmountNotRounded;
                        _TotalTaxNotRounded += this.CalloutTaxAmountNotRounded;

                        // This overwrites the rounded item sum built in the loop, so in this
                        // branch only the unrounded item, carriage and callout amounts count,
                        // rounded once to two decimal places.
                        _TotalTax = Rounding.Round(_TotalTaxNotRounded, 2);
                    }
                    else
                    {
                        // In this branch the stored rounded carriage and callout tax amounts are
                        // added to the rounded item sum as they are, with no further rounding.
                        _TotalTax += this.CarriageTaxAmount;
                        _TotalTax += this.CalloutTaxAmount;
                    }
                    TotalTax_CACHED = true;
                }
                return _TotalTax;
            }
        }

        /// <summary>
        /// Callout amount in the quote's currency. CalloutNativeCurrency converts it, and
        /// CalloutTaxAmount holds its tax.
        /// </summary>
        [XField("Callout")]
        public decimal Callout { get; private set; }

        /// <summary>
        /// Carriage amount in the quote's currency. CarriageNativeCurrency converts it, and
        /// CarriageTaxAmount holds its tax.
        /// </summary>
        [XField("Carriage")]
        public decimal Carriage { get; private set; }

        /// <summary>
        /// Key for the Currency property, which is resolved through the precache by this ID.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// The quote's own rate, passed as the source rate in every conversion to the default
        /// currency below. The aggregate attribute offers average, minimum and maximum for reports.
        /// </summary>
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
        [XField("ExchangeRate")]
        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate { get; private set; }

        [XField("ExchangeRateDate")]
        [GarroraReportOptions(true, false, "Exchange Rate Date")]
        public DateTime ExchangeRateDate { get; private set; }

        [XField("QuoteDate")]
        [XGroupable]
        [GarroraReportOptions(true, true, "Date")]
        public DateTime QuoteDate { get; private set; }

        /// <summary>
        /// Filled as a special precached value, not from a quote column. It gives the month number
        /// at which a financial year begins, and FinancialYear compares QuoteDate.Month with it.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.FinancialYearStartsMonth)]
        public int FinancialYearStartsMonth { get; private set; }

        /// <summary>
        /// Labels the financial year containing QuoteDate as "start/end" years. With a start month
        /// of 4, a quote in month 3 of year Y gives "Y-1/Y", and a quote in month 4 gives "Y/Y+1".
        /// </summary>
        [XPropertyDependency("this", "QuoteDate", "FinancialYearStartsMonth")]
        [GarroraReportOptions(true, false, "Financial Year")]
        public string FinancialYear
        {
            get
            {
                // A month before the start month belongs to the year that began in the previous
                // calendar year. A start month of 1 or lower never matches this test, so every
                // quote then falls in "Y/Y+1".
                if (QuoteDate.Month < this.FinancialYearStartsMonth)
                {
                    return (QuoteDate.Year - 1).ToString() + "/" + QuoteDate.Year.ToString();
                }
                else
                {
                    return QuoteDate.Year.ToString() + "/" + (QuoteDate.Year + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Currency record resolved from CurrencyID through the precache. When it is null, every
        /// native currency getter falls back to the unconverted amount.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        /// <summary>
        /// The target currency for every native currency conversion. Its ID and ExchangeRate are
        /// passed as the destination pair to Utils.ConvertBetweenExchangeRates.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Returns the currency's ISOCODEA, or an empty string when Currency is null.
        /// </summary>
        [XPropertyDependency("this", "Currency")]
        [GarroraReportOptions(true, false, "Currency")]
        public string CurrencyISOCODEA
        {
            get
            {
                if (this.Currency != null)
                {
                    return this.Currency.ISOCODEA;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Always returns 0. Only its dependency attribute carries information, naming the Qty
        /// field of ItemGroups.
        /// </summary>
        [XPropertyDependency("ItemGroups", "Qty")]
        public Int32 ItemGroups_Qty { get { return 0; } }
        /// <summary>
        /// Always returns 0, like ItemGroups_Qty. Its attribute names the Description field of
        /// ItemGroups.
        /// </summary>
        [XPropertyDependency("ItemGroups", "Description")]
        public Int32 ItemGroups_Desc { get { return 0; } }

        /// <summary>
        /// Item groups are joined on two fields: ForeignID to this quote's ID and ForeignTable to
        /// the literal "[Quote]". Only active rows are read.
        /// </summary>
        [XForeignKey("ItemGroup", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Quote]", eXReadOption.Active)]
        public List<XItemGroup> ItemGroups { get; private set; }

        /// <summary>
        /// Quote lines joined on QuoteID. They are the source of every tax, cost, per-type total
        /// and hours figure below, and may be null when not loaded.
        /// </summary>
        [XForeignKey("QuoteItem", "QuoteID", "ID", eXReadOption.Active)]
        public List<XQuoteItem> QuoteItems { get; private set; }

        /// <summary>
        /// Key for the Company foreign key below.
        /// </summary>
        [XField("CompanyID")]
        public int CompanyID { get; private set; }

        /// <summary>
        /// Company read through CompanyID, including archived companies, so quotes for archived
        /// customers still resolve their company.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Nullable column copied by LoadDataSpecific. Nothing else in this class reads it.
        /// </summary>
        [XField("ActionListsCompleteStored")]
        public int? ActionListsCompleteStored { get; private set; }

        /// <summary>
        /// The Company-based getters from here on follow one rule: an empty string when Company is
        /// null, otherwise the company's own value unchanged, which may itself be null.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("Company", "DisplayName")]
        [GarroraReportOptions(true, true, "Company Name")]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the company's main contact name.
        /// </summary>
        [XPropertyDependency("Company", "MainContactName")]
        [GarroraReportOptions(true, true, "Customer Main Contact")]
        [XGroupable]
        public string CompanyMainContactName
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the company's invoice contact name.
        /// </summary>
        [XPropertyDependency("Company", "InvoiceContactName")]
        [GarroraReportOptions(true, true, "Customer Invoice Contact")]
        [XGroupable]
        public string CompanyInvoiceContactName
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the invoice contact's telephone number.
        /// </summary>
        [XPropertyDependency("Company", "InvoiceContactTelephoneNumber")]
        [GarroraReportOptions(true, true, "Customer Invoice Contact Tel No")]
        [XGroupable]
        public string CompanyInvoiceContactTelephoneNumber
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactTelephoneNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the main contact's telephone number.
        /// </summary>
        [XPropertyDependency("Company", "MainContactTelephoneNumber")]
        [GarroraReportOptions(true, true, "Customer Main Contact Tel No")]
        [XGroupable]
        public string CompanyMainContactTelephoneNumber
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactTelephoneNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the main contact's email.
        /// </summary>
        [XPropertyDependency("Company", "MainContactEmail")]
        [GarroraReportOptions(true, true, "Customer Main Contact Email")]
        [XGroupable]
        public string CompanyMainContactEmail
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactEmail;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same null rule as CompanyName, returning the invoice contact's email.
        /// </summary>
        [XPropertyDependency("Company", "InvoiceContactEmail")]
        [GarroraReportOptions(true, true, "Customer Invoice Contact Email")]
        [XGroupable]
        public string CompanyInvoiceContactEmail
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactEmail;
                }
                else
                {
                    return "";
                }
            }
        }

        [XField("Title")]
        [GarroraReportOptions(true, true, "Title")]
        public string Title { get; private set; }

        /// <summary>
        /// Copied from its column by LoadDataSpecific. Its report label is the property name
        /// itself.
        /// </summary>
        [XField("TemplateDescription")]
        [GarroraReportOptions(true, true, "TemplateDescription")]
        public string TemplateDescription { get; private set; }

        [XField("CustRef")]
        [GarroraReportOptions(true, true, "Cust Ref")]

        public string CustRef { get; private set; }

        [XField("OurRef")]
        [GarroraReportOptions(true, true, "Our Ref")]
        public string OurRef { get; private set; }

        /// <summary>
        /// The only column property here with a public setter. It is read as a whole number
        /// percentage by ProspectForReporting.
        /// </summary>
        [XField("Prospect")]
        public int Prospect { get; set; }

        /// <summary>
        /// Converts the whole number percentage into a fraction for percent display. For example,
        /// Prospect 75 gives 0.75 and 0 gives 0. The cast to decimal happens before the division,
        /// so no integer division takes place.
        /// </summary>
        [XPropertyDependency("this", "Prospect")]        
        [GarroraReportOptions(true, true, "Prospect %", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal ProspectForReporting
        {
            get
            {
                return (decimal)Prospect / 100.0M;
            }
        }


        /// <summary>
        /// Responsible person read from the Contact table through ResponsibleUserID, with archived
        /// contacts included.
        /// </summary>
        [XForeignKey("Contact", "ID", "ResponsibleUserID", eXReadOption.ActiveAndArchived)]
        public XContact ResponsibleUser { get; private set; }

        /// <summary>
        /// Empty string when ResponsibleUser is null, otherwise the contact's FullName.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("ResponsibleUser", "FullName")]
        [GarroraReportOptions(true, false, "Responsible User")]
        public string ResponsibleUserFullName
        {
            get
            {
                if (ResponsibleUser != null)
                {
                    return ResponsibleUser.FullName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Cached plain text built from Notes. QuoteNotes_CACHED guards it, and neither flag is
        /// cleared anywhere in this class.
        /// </summary>
        private string _QuoteNotes;
        private Boolean QuoteNotes_CACHED;
        /// <summary>
        /// Passed by reference to BuildNote, so the call can change it. It stays with the instance
        /// across calls.
        /// </summary>
        private Boolean Notes_Sorted = false;
        /// <summary>
        /// Notes attached through the precache by this quote's ID and the "[Quote]" table tag.
        /// QuoteNotes_PlainText reads this list, not Notes_FORPRELOAD.
        /// </summary>
        [XPrecachedListProperty("ID", "[Quote]")]
        public List<XNote> Notes { get; private set; }
        [XPropertyDependency("this", "Notes")]
        [GarroraReportOptions(true, false, "Notes")]
        public string QuoteNotes_PlainText
        {
            get
            {
                if (!QuoteNotes_CACHED)
                {
                    // BuildNote receives the note list, false, an empty string and the sort flag
                    // by reference. The result is kept for every later read of this property.
                    _QuoteNotes = BuildNote(Notes, false, "", ref Notes_Sorted);
                    QuoteNotes_CACHED = true;
                }
                return _QuoteNotes;
            }
        }

        /// <summary>
        /// Notes joined by ForeignID and the literal "[Quote]" table tag, active rows only.
        /// BuildResultSpecific reads this list, not Notes.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Quote]", eXReadOption.Active)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always returns false. Its dependency attribute names the note fields (ForeignID,
        /// Notes_PlainText, PropertyName, DateAdded, CreatedByUserName) on Notes_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
        public Boolean Notes_FORPRELOAD_Thing { get { return false; } }

        /// <summary>
        /// When false, TotalNativeCurrency_IfActive returns 0.
        /// </summary>
        [XField("Active")]
        [GarroraReportOptions(true, false, "Active")] 
        [XGroupable]
        public bool Active { get; private set; }

        /// <summary>
        /// Text column copied as stored.
        /// </summary>
        [XField("Revision")]
        [GarroraReportOptions(true, false, "Revision")]
        public string Revision { get; private set; }

        /// <summary>
        /// Nullable, so a quote may have no required date.
        /// </summary>
        [XField("RequiredDate")]
        [GarroraReportOptions(true, false, "Required Date")]
        public DateTime? RequiredDate { get; private set; }

        [XField("Commissioned")]
        [GarroraReportOptions(true, false, "Commissioned")]
        public bool Commissioned { get; private set; }

        /// <summary>
        /// Whole number column copied as stored.
        /// </summary>
        [XField("Terms")]
        [GarroraReportOptions(true, false, "Terms")]
        public int Terms { get; private set; }

        /// <summary>
        /// Rounded carriage tax, used by TotalTax when RoundItemTax is true and converted by
        /// CarriageTaxNativeCurrency.
        /// </summary>
        [XField("CarriageTaxAmount")]
        public decimal CarriageTaxAmount { get; private set; }

        /// <summary>
        /// Unrounded carriage tax, used by TotalTax only when RoundItemTax is false.
        /// </summary>
        [XField("CarriageTaxAmountNotRounded")]
        public decimal CarriageTaxAmountNotRounded { get; private set; }

        /// <summary>
        /// Rounded callout tax, used by TotalTax when RoundItemTax is true.
        /// </summary>
        [XField("CalloutTaxAmount")]
        public decimal CalloutTaxAmount { get; private set; }

        /// <summary>
        /// Unrounded callout tax, used by TotalTax only when RoundItemTax is false.
        /// </summary>
        [XField("CalloutTaxAmountNotRounded")]
        public decimal CalloutTaxAmountNotRounded { get; private set; }

        /// <summary>
        /// Fixed to eClassificationTableName.Quote, which matches the table passed to the quote
        /// classification container attribute below.
        /// </summary>
        public eClassificationTableName ClassificationTable
        {
            get
            {
                return eClassificationTableName.Quote;
            }
        }

        /// <summary>
        /// Category classification resolved through the precache from
        /// QuoteCategoryClassificationID. It supplies CategoryDescription and CategoryColour.
        /// </summary>
        [XPrecachedObjectProperty("QuoteCategoryClassificationID", "")]
        public XClassification CategoryClassification { get; private set; }

        /// <summary>
        /// Status classification resolved through the precache from StatusClassificationID. It
        /// supplies StatusDescription and StatusColour.
        /// </summary>
        [XPrecachedObjectProperty("StatusClassificationID", "")]
        public XClassification StatusClassification { get; private set; }

        /// <summary>
        /// Empty string when no status classification resolved, otherwise its Description.
        /// </summary>
        [XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
        [GarroraReportOptions(true, false, "Status")]
        [XGroupable]
        public string StatusDescription
        {
            get
            {
                if (this.StatusClassification != null)
                {
                    return this.StatusClassification.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Empty string when no category classification resolved, otherwise its Description.
        /// </summary>
        [XPropertyDependency("this", "QuoteCategoryClassificationID", "CategoryClassification")]
        [GarroraReportOptions(true, false, "Category")]
        [XGroupable]
        public string CategoryDescription
        {
            get
            {
                if (this.CategoryClassification != null)
                {
                    return this.CategoryClassification.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }

        [XField("QuoteCategoryClassificationID")]
        public int QuoteCategoryClassificationID { get; private set; }

        /// <summary>
        /// Publicly settable, unlike most properties here. Its dependency lists the classification
        /// link fields it is built from.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Quote, "")]
        [XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// Links matched on ForeignID and the literal table value "Quote", active rows only.
        /// BuildResultSpecific reads them.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Quote", eXReadOption.Active)]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        /// <summary>
        /// Builds a colour from the classification's integer Colour through Color.FromArgb. It
        /// falls back to White when no category classification resolved.
        /// </summary>
        [XPropertyDependency("this", "QuoteCategoryClassificationID", "CategoryClassification")]
        public System.Drawing.Color CategoryColour
        {
            get
            {
                if (this.CategoryClassification != null)
                {
                    return Color.FromArgb(this.CategoryClassification.Colour);
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Same conversion as CategoryColour, using the status classification, with White when none
        /// resolved.
        /// </summary>
        [XPropertyDependency("this", "QuoteStatusClassificationID", "StatusClassification")]
        public System.Drawing.Color StatusColour
        {
            get
            {
                if (this.StatusClassification != null)
                {
                    return Color.FromArgb(this.StatusClassification.Colour);
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Computed on each read from Total and the cached TotalCost. For example, Total 200 and
        /// TotalCost 150 give 50.
        /// </summary>
        [XPropertyDependency("this", "Total", "TotalCost")]
        public decimal Profit => Total - TotalCost;

        /// <summary>
        /// Profit as a fraction of Total, rounded to four places. For example, Total 200 and Profit
        /// 50 give 0.25. It is null when Total is 0.
        /// </summary>
        [XAggregateFuntion(4, PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency("this", "Total", "Profit")]
        [GarroraReportOptions(true, false, "Profit (%)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? ProfitPercent
        {
            get
            {
                // Returning null here avoids dividing by a zero Total, which would throw for
                // decimal values.
                if (Total == 0)
                    return null;
                else
                    return Rounding.Round(Profit / Total, 4);
            }
        }

        /// <summary>
        /// Cost of all quote lines in the quote's currency. Profit and TotalCostNativeCurrency read
        /// it.
        /// </summary>
        private decimal _TotalCost;
        private Boolean TotalCost_CACHED;
        [XPropertyDependency("QuoteItems", "CostTotal")]
        public decimal TotalCost
        {
            get
            {
                if (!TotalCost_CACHED)
                {
                    // Sums CostTotal over every item regardless of ItemType, so items outside
                    // MATERIAL, TIME and MISC count here but in none of the per-type cost totals.
                    _TotalCost = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems)
                        {
                            _TotalCost += qi.CostTotal;
                        }
                    }
                    TotalCost_CACHED = true;
                }
                return _TotalCost;
            }
        }

        /// <summary>
        /// Sum of Total over items whose ItemType is exactly "MATERIAL". The == comparison is
        /// case-sensitive, and a null ItemType matches nothing.
        /// </summary>
        private decimal _TotalMaterials;
        private Boolean TotalMaterials_CACHED;
        [XPropertyDependency("QuoteItems", "Total", "ItemType")]
        public decimal TotalMaterials
        {
            get
            {
                if (!TotalMaterials_CACHED)
                {
                    _TotalMaterials = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "MATERIAL"))
                        {
                            _TotalMaterials += qi.Total;
                        }
                    }
                    TotalMaterials_CACHED = true;
                }
                return _TotalMaterials;
            }
        }

        /// <summary>
        /// Sum of Total over items whose ItemType is exactly "TIME", the same type TotalHours and
        /// TotalLabourCost filter on.
        /// </summary>
        private decimal _TotalLabour;
        private Boolean TotalLabour_CACHED;
        [XPropertyDependency("QuoteItems", "Total", "ItemType")]
        public decimal TotalLabour
        {
            get
            {
                if (!TotalLabour_CACHED)
                {
                    _TotalLabour = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            _TotalLabour += qi.Total;
                        }
                    }
                    TotalLabour_CACHED = true;
                }
                return _TotalLabour;
            }
        }

        /// <summary>
        /// Sum of Total over items whose ItemType is exactly "MISC". Together with TotalMaterials
        /// and TotalLabour it covers only these three item types.
        /// </summary>
        private decimal _TotalMisc;
        private Boolean TotalMisc_CACHED;
        [XPropertyDependency("QuoteItems", "Total", "ItemType")]
        public decimal TotalMisc
        {
            get
            {
                if (!TotalMisc_CACHED)
                {
                    _TotalMisc = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            _TotalMisc += qi.Total;
                        }
                    }
                    TotalMisc_CACHED = true;
                }
                return _TotalMisc;
            }
        }
        /// <summary>
        /// Cost counterpart of TotalMaterials, summing CostTotal for "MATERIAL" items only.
        /// </summary>
        private decimal _TotalMaterialsCost;
        private Boolean TotalMaterialsCost_CACHED;
        [XPropertyDependency("QuoteItems", "CostTotal", "ItemType")]
        public decimal TotalMaterialsCost
        {
            get
            {
                if (!TotalMaterialsCost_CACHED)
                {
                    _TotalMaterialsCost = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "MATERIAL"))
                        {
                            _TotalMaterialsCost += qi.CostTotal;
                        }
                    }
                    TotalMaterialsCost_CACHED = true;
                }
                return _TotalMaterialsCost;
            }
        }
        /// <summary>
        /// Cost counterpart of TotalLabour, summing CostTotal for "TIME" items only.
        /// </summary>
        private decimal _TotalLabourCost;
        private Boolean TotalLabourCost_CACHED;
        [XPropertyDependency("QuoteItems", "CostTotal", "ItemType")]
        public decimal TotalLabourCost
        {
            get
            {
                if (!TotalLabourCost_CACHED)
                {
                    _TotalLabourCost = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            _TotalLabourCost += qi.CostTotal;
                        }
                    }
                    TotalLabourCost_CACHED = true;
                }
                return _TotalLabourCost;
            }
        }

        /// <summary>
        /// Cost counterpart of TotalMisc. The three per-type costs add up to TotalCost only when
        /// every item has one of the three types.
        /// </summary>
        private decimal _TotalMiscCost;
        private Boolean TotalMiscCost_CACHED;
        [XPropertyDependency("QuoteItems", "CostTotal", "ItemType")]
        public decimal TotalMiscCost
        {
            get
            {
                if (!TotalMiscCost_CACHED)
                {
                    _TotalMiscCost = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            _TotalMiscCost += qi.CostTotal;
                        }
                    }
                    TotalMiscCost_CACHED = true;
                }
                return _TotalMiscCost;
            }
        }

        /// <summary>
        /// Sums HoursDurationDecimal over "TIME" items only, so hours recorded on other item types
        /// are left out. The report summary sums it across rows.
        /// </summary>
        private decimal _TotalHours;
        private Boolean TotalHours_CACHED;
        [XPropertyDependency("QuoteItems", "HoursDurationDecimal", "ItemType")]
        [GarroraReportOptions(true, false, "Total Hours Duration", GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalHours
        {
            get
            {
                if (!TotalHours_CACHED)
                {
                    _TotalHours = 0;

                    if (this.QuoteItems != null)
                    {
                        foreach (XQuoteItem qi in this.QuoteItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            _TotalHours += qi.HoursDurationDecimal;
                        }
                    }
                    TotalHours_CACHED = true;
                }
                return _TotalHours;
            }
        }

        /// <summary>
        /// Profit converted from the quote's currency into the default currency. Because Profit
        /// reads the cached TotalCost, both caches fix the value at first read.
        /// </summary>
        private decimal _ProfitNativeCurrency;
        private Boolean ProfitNativeCurrency_CACHED;
        [XPropertyDependency("this", "Profit", "ExchangeRate", "DefaultCurrency", "Currency")]
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Profit", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal ProfitNativeCurrency
        {
            get
            {
                if (!ProfitNativeCurrency_CACHED)
                {
                    // Both currency records are needed for the conversion. If either is missing,
                    // the amount passes through unconverted, so figures from different currencies
                    // can then be summed together.
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        // Passes the amount, the quote's currency ID and its own ExchangeRate as
                        // the source, and the default currency's ID and rate as the target.
                        _ProfitNativeCurrency = Utils.ConvertBetweenExchangeRates(this.Profit, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _ProfitNativeCurrency = this.Profit;
                    }
                    ProfitNativeCurrency_CACHED = true;
                }
                return _ProfitNativeCurrency;
            }
        }

        /// <summary>
        /// TotalTax in the default currency, using the same conversion and fallback as
        /// ProfitNativeCurrency.
        /// </summary>
        private decimal _TotalTaxNativeCurrency;
        private Boolean TotalTaxNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalTax", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                if (!TotalTaxNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalTax, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalTaxNativeCurrency = this.TotalTax;
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }

        /// <summary>
        /// TotalGross in the default currency. It converts the gross sum rather than adding the
        /// separately converted net and tax.
        /// </summary>
        private decimal _TotalGrossNativeCurrency;
        private Boolean TotalGrossNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalGross", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                if (!TotalGrossNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalGrossNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalGross, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalGrossNativeCurrency = this.TotalGross;
                    }
                    TotalGrossNativeCurrency_CACHED = true;
                }
                return _TotalGrossNativeCurrency;
            }
        }

        /// <summary>
        /// Total in the default currency. It is the value TotalNativeCurrency_IfActive returns for
        /// active quotes.
        /// </summary>
        private decimal _TotalNativeCurrency;
        private Boolean TotalNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "Total", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalNativeCurrency
        {
            get
            {
                if (!TotalNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalNativeCurrency = Utils.ConvertBetweenExchangeRates(this.Total, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalNativeCurrency = this.Total;
                    }
                    TotalNativeCurrency_CACHED = true;
                }
                return _TotalNativeCurrency;
            }
        }

        /// <summary>
        /// Nullable, so a quote may have no remote accept or reject recorded.
        /// </summary>
        [XField("CustomerRemoteAcceptReject_Accepted")]
        [GarroraReportOptions(true, false, "Customer Remote - Accepted")]
        public bool? CustomerRemoteAcceptReject_Accepted { get; private set; }

        [XField("CustomerRemoteAcceptReject_Name")]
        [GarroraReportOptions(true, false, "Customer Remote - Accept/Reject Username")]
        public string CustomerRemoteAcceptReject_Name { get; private set; }

        [XField("CustomerRemoteAcceptReject_AcceptRejectTime")]
        [GarroraReportOptions(true, false, "Customer Remote - Accept/Reject Timestamp")]
        public DateTime? CustomerRemoteAcceptReject_AcceptRejectTime { get; private set; }

        [XField("CustomerRemoteAcceptReject_Status")]
        [GarroraReportOptions(true, false, "Customer Remote - Accept/Reject Status")]
        public string CustomerRemoteAcceptReject_Status { get; private set; }

        /// <summary>
        /// Empty string when the accept or reject company is not loaded, otherwise its DisplayName.
        /// </summary>
        [XPropertyDependency("CustomerRemoteAcceptReject_Company", "DisplayName")]
        [GarroraReportOptions(true, false, "Customer Remote - Accept/Reject Customer")]
        public string CustomerRemoteAcceptReject_CompanyDisplayName
        {
            get
            {
                if (CustomerRemoteAcceptReject_Company != null)
                {
                    return CustomerRemoteAcceptReject_Company.DisplayName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        
        /// <summary>
        /// Company read through the string column CustomerRemoteAcceptReject_CompanyID, with
        /// archived companies included.
        /// </summary>
        [XForeignKey("Company", "ID", "CustomerRemoteAcceptReject_CompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany CustomerRemoteAcceptReject_Company { get; private set; }

        [XField("CustomerRemoteAcceptReject_CompanyID")]
        public string CustomerRemoteAcceptReject_CompanyID { get; private set; }

        [XField("CustomerRemoteAcceptReject_Notes")]
        [GarroraReportOptions(true, false, "Customer Remote - Accept/Reject Notes")]
        public string CustomerRemoteAcceptReject_Notes { get; private set; }

        /// <summary>
        /// TotalCost in the default currency, converted and falling back as in the other native
        /// currency getters.
        /// </summary>
        private decimal _TotalCostNativeCurrency;
        private Boolean TotalCostNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalCost", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalCostNativeCurrency
        {
            get
            {
                if (!TotalCostNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalCostNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalCost, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalCostNativeCurrency = this.TotalCost;
                    }
                    TotalCostNativeCurrency_CACHED = true;
                }
                return _TotalCostNativeCurrency;
            }
        }

        /// <summary>
        /// Not cached itself. It returns 0 for inactive quotes, so a sum over many quotes counts
        /// only active ones. Otherwise it returns the cached TotalNativeCurrency.
        /// </summary>
        [XPropertyDependency("this", "Active", "TotalNativeCurrency")]
        public decimal TotalNativeCurrency_IfActive
        {
            get
            {
                if (!this.Active)
                    return 0;
                return this.TotalNativeCurrency;
            }
        }

        /// <summary>
        /// Callout amount in the default currency, converted and falling back as in
        /// ProfitNativeCurrency.
        /// </summary>
        private decimal _CalloutNativeCurrency;
        private Boolean CalloutNativeCurrency_CACHED;
        [XPropertyDependency("this", "ExchangeRate", "Callout", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Callout", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CalloutNativeCurrency
        {
            get
            {
                if (!CalloutNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _CalloutNativeCurrency = Utils.ConvertBetweenExchangeRates(this.Callout, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _CalloutNativeCurrency = this.Callout;
                    }
                    CalloutNativeCurrency_CACHED = true;
                }
                return _CalloutNativeCurrency;
            }
        }

        /// <summary>
        /// Carriage amount in the default currency, converted and falling back as in
        /// ProfitNativeCurrency.
        /// </summary>
        private decimal _CarriageNativeCurrency;
        private Boolean CarriageNativeCurrency_CACHED;
        [XPropertyDependency("this", "ExchangeRate", "Carriage", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CarriageNativeCurrency
        {
            get
            {
                if (!CarriageNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(this.Carriage, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _CarriageNativeCurrency = this.Carriage;
                    }
                    CarriageNativeCurrency_CACHED = true;
                }
                return _CarriageNativeCurrency;
            }
        }

        /// <summary>
        /// Converts the rounded CarriageTaxAmount, never the unrounded value, whatever RoundItemTax
        /// says.
        /// </summary>
        private decimal _CarriageTaxNativeCurrency;
        private Boolean CarriageTaxNativeCurrency_CACHED;
        [XPropertyDependency("this", "ExchangeRate", "CarriageTaxAmount", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, false, "Carriage Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CarriageTaxNativeCurrency
        {
            get
            {
                if (!CarriageTaxNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _CarriageTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(this.CarriageTaxAmount, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _CarriageTaxNativeCurrency = this.CarriageTaxAmount;
                    }
                    CarriageTaxNativeCurrency_CACHED = true;
                }
                return _CarriageTaxNativeCurrency;
            }
        }

        /// <summary>
        /// TotalLabour, the "TIME" items only, converted to the default currency.
        /// </summary>
        private decimal _TotalLabourNativeCurrency;
        private Boolean TotalLabourNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalLabour", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Labour", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalLabourNativeCurrency
        {
            get
            {
                if (!TotalLabourNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalLabourNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalLabour, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalLabourNativeCurrency = this.TotalLabour;
                    }
                    TotalLabourNativeCurrency_CACHED = true;
                }
                return _TotalLabourNativeCurrency;
            }
        }

        /// <summary>
        /// TotalMaterials, the "MATERIAL" items only, converted to the default currency.
        /// </summary>
        private decimal _TotalMaterialsNativeCurrency;
        private Boolean TotalMaterialsNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalMaterials", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Materials", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalMaterialsNativeCurrency
        {
            get
            {
                if (!TotalMaterialsNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalMaterialsNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalMaterials, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalMaterialsNativeCurrency = this.TotalMaterials;
                    }
                    TotalMaterialsNativeCurrency_CACHED = true;
                }
                return _TotalMaterialsNativeCurrency;
            }
        }

        /// <summary>
        /// TotalMisc, the "MISC" items only, converted to the default currency.
        /// </summary>
        private decimal _TotalMiscNativeCurrency;
        private Boolean TotalMiscNativeCurrency_CACHED;
        [XPropertyDependency("this", "ExchangeRate", "TotalMisc", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Misc", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalMiscNativeCurrency
        {
            get
            {
                if (!TotalMiscNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalMiscNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalMisc, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalMiscNativeCurrency = this.TotalMisc;
                    }
                    TotalMiscNativeCurrency_CACHED = true;
                }
                return _TotalMiscNativeCurrency;
            }
        }

        /// <summary>
        /// TotalLabourCost converted to the default currency.
        /// </summary>
        private decimal _TotalLabourCostNativeCurrency;
        private Boolean TotalLabourCostNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalLabourCost", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Labour Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalLabourCostNativeCurrency
        {
            get
            {
                if (!TotalLabourCostNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalLabourCostNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalLabourCost, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalLabourCostNativeCurrency = this.TotalLabourCost;
                    }
                    TotalLabourCostNativeCurrency_CACHED = true;
                }
                return _TotalLabourCostNativeCurrency;
            }
        }

        /// <summary>
        /// TotalMaterialsCost converted to the default currency.
        /// </summary>
        private decimal _TotalMaterialsCostNativeCurrency;
        private Boolean TotalMaterialsCostNativeCurrency_CACHED;
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "ExchangeRate", "TotalMaterialsCost", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Materials Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalMaterialsCostNativeCurrency
        {
            get
            {
                if (!TotalMaterialsCostNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalMaterialsCostNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalMaterialsCost, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalMaterialsCostNativeCurrency = this.TotalMaterialsCost;
                    }
                    TotalMaterialsCostNativeCurrency_CACHED = true;
                }
                return _TotalMaterialsCostNativeCurrency;
            }
        }

        /// <summary>
        /// TotalMiscCost converted to the default currency.
        /// </summary>
        private decimal _TotalMiscCostNativeCurrency;
        private Boolean TotalMiscCostNativeCurrency_CACHED;
        [XPropertyDependency("this", "ExchangeRate", "TotalMiscCost", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, true, "Total Misc Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalMiscCostNativeCurrency
        {
            get
            {
                if (!TotalMiscCostNativeCurrency_CACHED)
                {
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        _TotalMiscCostNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalMiscCost, this.Currency.ID, this.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalMiscCostNativeCurrency = this.TotalMiscCost;
                    }
                    TotalMiscCostNativeCurrency_CACHED = true;
                }
                return _TotalMiscCostNativeCurrency;
            }
        }

        /// <summary>
        /// Comma-joined purchase invoice references from all linked purchase orders. The attributes
        /// declare the eDatabaseType.SQLServer dependency on POLinkers, and eDatabaseType.Access on
        /// POLinkers1 and POLinkers2.
        /// </summary>
        private string _PIRefs;
        private Boolean PIRefs_CACHED;
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "PIInvoiceRefs")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "PIInvoiceRefs")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "PIInvoiceRefs")]
        [GarroraReportOptions(true, false, "PI Ref(s)")]
        public string PIRefs
        {
            get
            {
                if (!PIRefs_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    // The result is an empty string when no purchase order links exist at all.
                    if (this.EffectivePOLinkers != null)
                    {
                        for (int i = 0; i < this.EffectivePOLinkers.Count; i++)
                        {
                            // Linkers with null PIInvoiceRefs are skipped entirely. For example,
                            // refs "A" and "B" give "A,B".
                            if (this.EffectivePOLinkers[i].PIInvoiceRefs != null)
                            {
                                // The comma depends on the linker's position in the merged list,
                                // not on whether later entries are skipped.
                                if (i < this.EffectivePOLinkers.Count - 1)
                                {
                                    sb.Append(this.EffectivePOLinkers[i].PIInvoiceRefs.ToString() + ",");
                                }
                                else
                                {
                                    sb.Append(this.EffectivePOLinkers[i].PIInvoiceRefs.ToString());
                                }
                            }
                        }
                    }
                    _PIRefs = sb.ToString();
                    PIRefs_CACHED = true;
                }
                return _PIRefs;
            }
        }

        /// <summary>
        /// Comma-joined purchase credit references, drawn from the same merged purchase order links
        /// as PIRefs.
        /// </summary>
        private string _PCRefs;
        private Boolean PCRefs_CACHED;
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "PurchaseCreditRefs")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "PurchaseCreditRefs")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "PurchaseCreditRefs")]
        [GarroraReportOptions(true, false, "PC Ref(s)")]
        public string PCRefs
        {
            get
            {
                if (!PCRefs_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectivePOLinkers != null)
                    {
                        for (int i = 0; i < this.EffectivePOLinkers.Count; i++)
                        {
                            // Unlike PIRefs, every linker adds its separator, and a null ref adds
                            // only that comma. So "A", null, "B" give "A,,B".
                            if (i < this.EffectivePOLinkers.Count - 1)
                            {
                                sb.Append(this.EffectivePOLinkers[i].PurchaseCreditRefs?.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(this.EffectivePOLinkers[i].PurchaseCreditRefs?.ToString());
                            }
                        }
                    }
                    _PCRefs = sb.ToString();
                    PCRefs_CACHED = true;
                }
                return _PCRefs;
            }
        }

        /// <summary>
        /// Comma-joined purchase order numbers from the merged links. A number is always appended,
        /// so the output holds one entry per linker.
        /// </summary>
        private string _PONumbers;
        private Boolean PONumbers_CACHED;
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "PONumber")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "PONumber")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "PONumber")]
        [GarroraReportOptions(true, false, "PO No(s)")]
        public string PONumbers
        {
            get
            {
                if (!PONumbers_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectivePOLinkers != null)
                    {
                        for (int i = 0; i < this.EffectivePOLinkers.Count; i++)
                        {
                            if (i < this.EffectivePOLinkers.Count - 1)
                            {
                                sb.Append(this.EffectivePOLinkers[i].PONumber.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(this.EffectivePOLinkers[i].PONumber.ToString());
                            }
                        }
                    }
                    _PONumbers = sb.ToString();
                    PONumbers_CACHED = true;
                }
                return _PONumbers;
            }
        }

        /// <summary>
        /// The three purchase order link lists combined into one. It is null only when all three
        /// are null and an empty list when they exist but hold no rows.
        /// </summary>
        private List<XVPOLinker> _EffectivePOLinkers;
        private Boolean EffectivePOLinkers_CACHED;
        public List<XVPOLinker> EffectivePOLinkers
        {
            get
            {
                if (!EffectivePOLinkers_CACHED)
                {
                    _EffectivePOLinkers = null;
                    // The order is POLinkers, then POLinkers1, then POLinkers2. Every joined
                    // string below follows this order.
                    if (POLinkers != null || POLinkers1 != null || POLinkers2 != null)
                    {
                        _EffectivePOLinkers = new List<XVPOLinker>();
                        if (POLinkers != null)
                        {
                            _EffectivePOLinkers.AddRange(POLinkers);
                        }
                        if (POLinkers1 != null)
                        {
                            _EffectivePOLinkers.AddRange(POLinkers1);
                        }
                        if (POLinkers2 != null)
                        {
                            _EffectivePOLinkers.AddRange(POLinkers2);
                        }
                    }
                    EffectivePOLinkers_CACHED = true;
                }
                return _EffectivePOLinkers;
            }
        }

        /// <summary>
        /// Purchase order links matched on ForeignTable "[Quote]" and ForeignID. POLinkers1 and
        /// POLinkers2 use the same match on different link sources.
        /// </summary>
        [XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers { get; private set; }

        [XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers1 { get; private set; }

        [XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers2 { get; private set; }

        /// <summary>
        /// Comma-joined job numbers, one per linker in merged order, or an empty string when there
        /// are no job links.
        /// </summary>
        private string _JobNumbers;
        private Boolean JobNumbers_CACHED;
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", "JobNumber")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", "JobNumber")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", "JobNumber")]
        [GarroraReportOptions(true, false, "Job number(s)")]
        public string JobNumbers
        {
            get
            {
                if (!JobNumbers_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (EffectiveJobLinkers != null)
                    {
                        for (int i = 0; i < EffectiveJobLinkers.Count; i++)
                        {
                            if (i < EffectiveJobLinkers.Count - 1)
                            {
                                sb.Append(EffectiveJobLinkers[i].JobNumber.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(EffectiveJobLinkers[i].JobNumber.ToString());
                            }
                        }
                    }
                    _JobNumbers = sb.ToString();
                    JobNumbers_CACHED = true;
                }
                return _JobNumbers;
            }
        }

        /// <summary>
        /// Merges JobLinkers, JobLinkers1 and JobLinkers2 in that order. It is null when all three
        /// are null.
        /// </summary>
        private List<XVJobLinker> _EffectiveJobLinkers;
        private Boolean EffectiveJobLinkers_CACHED;
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (!EffectiveJobLinkers_CACHED)
                {
                    _EffectiveJobLinkers = null;
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null)
                        {
                            _EffectiveJobLinkers.AddRange(JobLinkers);
                        }
                        if (JobLinkers1 != null)
                        {
                            _EffectiveJobLinkers.AddRange(JobLinkers1);
                        }
                        if (JobLinkers2 != null)
                        {
                            _EffectiveJobLinkers.AddRange(JobLinkers2);
                        }
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Job links matched on ForeignTable "[Quote]" and ForeignID, with the numbered variants
        /// reading the other link sources.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers { get; private set; }

        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers1 { get; private set; }

        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        /// <summary>
        /// Invoice IDs from the merged invoice links. The list is always created, so it is empty
        /// rather than null when there are no links.
        /// </summary>
        private List<int> _InvoiceIDs;
        private Boolean InvoiceIDs_CACHED;

        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceID")]

        public List<int> InvoiceIDs
        {
            get
            {
                if (!InvoiceIDs_CACHED)
                {
                    _InvoiceIDs = new List<int>();
                    if (EffectiveInvoiceLinkers != null)
                    {
                        for (int i = 0; i < EffectiveInvoiceLinkers.Count; i++)
                        {
                            _InvoiceIDs.Add(EffectiveInvoiceLinkers[i].InvoiceID);
                        }
                    }
                    InvoiceIDs_CACHED = true;
                }
                return _InvoiceIDs;
            }
        }

        /// <summary>
        /// Comma-joined invoice numbers in merged link order, or an empty string when there are
        /// none.
        /// </summary>
        private string _InvoiceNumbers;
        private Boolean InvoiceNumbers_CACHED;
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        [GarroraReportOptions(true, false, "Invoice number(s)")]
        public string InvoiceNumbers
        {
            get
            {
                if (!InvoiceNumbers_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (EffectiveInvoiceLinkers != null)
                    {
                        for (int i = 0; i < EffectiveInvoiceLinkers.Count; i++)
                        {
                            if (i < EffectiveInvoiceLinkers.Count - 1)
                            {
                                sb.Append(EffectiveInvoiceLinkers[i].InvoiceNumber.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(EffectiveInvoiceLinkers[i].InvoiceNumber.ToString());
                            }
                        }
                    }
                    _InvoiceNumbers = sb.ToString();
                    InvoiceNumbers_CACHED = true;
                }
                return _InvoiceNumbers;
            }
        }

        /// <summary>
        /// Merges InvoiceLinkers, InvoiceLinkers1 and InvoiceLinkers2 in that order. It is null
        /// when all three are null. InvoiceIDs, InvoiceNumbers, UnpaidInvoices and Invoiced read
        /// it.
        /// </summary>
        private List<XVInvoiceLinker> _EffectiveInvoiceLinkers;
        private Boolean EffectiveInvoiceLinkers_CACHED;
        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        {
            get
            {
                if (!EffectiveInvoiceLinkers_CACHED)
                {
                    _EffectiveInvoiceLinkers = null;
                    if (InvoiceLinkers != null || InvoiceLinkers1 != null || InvoiceLinkers2 != null)
                    {
                        _EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        if (InvoiceLinkers != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers);
                        }
                        if (InvoiceLinkers1 != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers1);
                        }
                        if (InvoiceLinkers2 != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers2);
                        }
                    }
                    EffectiveInvoiceLinkers_CACHED = true;
                }
                return _EffectiveInvoiceLinkers;
            }
        }

        /// <summary>
        /// Invoice links matched on ForeignTable "[Quote]" and ForeignID.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers { get; private set; }

        [XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }
        
        [XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }

        /// <summary>
        /// Not cached. It returns true as soon as one linked invoice has InvoicePaid explicitly
        /// false. A null InvoicePaid does not count as unpaid, so links whose paid state is null
        /// give false.
        /// </summary>
        [XGroupable]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoicePaid")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoicePaid")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoicePaid")]
        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        public bool UnpaidInvoices
        {
            get
            {
                if (this.EffectiveInvoiceLinkers != null)
                {
                    foreach (XVInvoiceLinker vi in this.EffectiveInvoiceLinkers)
                    {
                        if (vi.InvoicePaid.HasValue)
                        {
                            if (vi.InvoicePaid.Value == false)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when the merged invoice link list exists and holds at least one entry, whatever
        /// each invoice's paid state.
        /// </summary>
        [XGroupable]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceID")]
        [GarroraReportOptions(true, false, "Invoiced")]
        public bool Invoiced
        {
            get
            {
                return this.EffectiveInvoiceLinkers != null && this.EffectiveInvoiceLinkers.Count > 0;
            }
        }

        /// <summary>
        /// Site address read through LocationAddressID, with archived addresses included.
        /// </summary>
        [XForeignKey("Address", "ID", "LocationAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress LocationAddress { get; private set; }

        /// <summary>
        /// Empty string when LocationAddress is null, otherwise its combined description and
        /// one-line address.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("LocationAddress", "DescriptionAndAddressOneLine")]
        [GarroraReportOptions(true, false, "Location Address and Description")]
        public string LocationAddressDescriptionAndAddressOneLine
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.DescriptionAndAddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }

        [XGroupable]
        [XPropertyDependency("LocationAddress", "Description")]
        [GarroraReportOptions(true, false, "Location Address Description")]
        public string LocationAddressDescription
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Single-line formatting of the location address through its own ToString overload. Empty
        /// string when there is no address.
        /// </summary>
        [XPropertyDependency("LocationAddress", "Line1", "Line2", "Line3", "Town", "County", "Postcode")]
        [GarroraReportOptions(true, false, "Location Address")]
        public string LocationAddressOneLine
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.ToString(eAddressFormat.SingleLine, false, true);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Empty string when LocationAddress is null, otherwise the address's TelephoneNumber.
        /// </summary>
        [XPropertyDependency("LocationAddress", "TelephoneNumber")]
        [GarroraReportOptions(true, false, "Location Address Tel No")]
        public string LocationAddressTelehponeNo
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.TelephoneNumber;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [XPropertyDependency("LocationAddress", "MobileNumber")]
        [GarroraReportOptions(true, false, "Location Address Mobile No")]
        public string LocationAddressMobileNumber
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.MobileNumber;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The quote's own address, read through QuoteAddressID, separate from LocationAddress,
        /// with archived addresses included.
        /// </summary>
        [XForeignKey("Address", "ID", "QuoteAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress QuoteAddress { get; private set; }

        /// <summary>
        /// Empty string when QuoteAddress is null, otherwise its combined description and one-line
        /// address.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("QuoteAddress", "DescriptionAndAddressOneLine")]
        [GarroraReportOptions(true, false, "Address and Description")]
        public string QuoteAddressDescriptionAndAddressOneLine
        {
            get
            {
                if (QuoteAddress != null)
                {
                    return QuoteAddress.DescriptionAndAddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }

        [XGroupable]
        [XPropertyDependency("QuoteAddress", "Description")]
        [GarroraReportOptions(true, false, "Address Description")]
        public string QuoteAddressDescription
        {
            get
            {
                if (QuoteAddress != null)
                {
                    return QuoteAddress.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Single-line formatting of the quote address, with the same arguments as
        /// LocationAddressOneLine. Empty string when there is no address.
        /// </summary>
        [XPropertyDependency("QuoteAddress", "Line1", "Line2", "Line3", "Town", "County", "Postcode")]
        [GarroraReportOptions(true, true, "Address")]
        public string QuoteAddressOneLine
        {
            get
            {
                if (QuoteAddress != null)
                {
                    return QuoteAddress.ToString(eAddressFormat.SingleLine, false, true);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// True when any print record of type Printed exists. It stays false when PrintRecords is
        /// null, because the backing field is then never assigned.
        /// </summary>
        private Boolean _IsPrinted;
        private Boolean IsPrinted_CACHED;
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Printed")]
        public Boolean IsPrinted
        {
            get
            {
                if (!IsPrinted_CACHED)
                {
                    if (this.PrintRecords != null)
                    {
                        _IsPrinted = this.PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// True only for a PdfAndEmailed record. A plain Pdf record does not set it.
        /// </summary>
        private Boolean _IsEmailed;
        private Boolean IsEmailed_CACHED;
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Emailed")]
        public Boolean IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (this.PrintRecords != null)
                    {
                        _IsEmailed = this.PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// True for either Pdf or PdfAndEmailed records, so an emailed quote also counts as a PDF.
        /// </summary>
        private Boolean _IsPDF;
        private Boolean IsPDF_CACHED;
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "PDF")]
        public Boolean IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    if (this.PrintRecords != null)
                    {
                        _IsPDF = this.PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Pdf || o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        /// <summary>
        /// Empty string when CreatedByUser is null, otherwise the user's DisplayName.
        /// </summary>
        [XPropertyDependency("CreatedByUser", "DisplayName")]
        [GarroraReportOptions(true, false, "Created By")]
        [XGroupable]
        public string CreatedByUserText
        {
            get
            {
                if (this.CreatedByUser != null)
                {
                    return this.CreatedByUser.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Creator read from the User table through AddedUserID, with archived users included.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// Print history matched on ForeignID and "[Quote]", active rows only. IsPrinted, IsEmailed
        /// and IsPDF each search it.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Quote]", eXReadOption.Active)]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Merges SOLinkers, SOLinkers1 and SOLinkers2 in that order. It is null when all three are
        /// null. Both sales order totals read it.
        /// </summary>
        private List<XVSOLinker> _EffectiveSOLinkers;
        private Boolean EffectiveSOLinkers_CACHED;
        public List<XVSOLinker> EffectiveSOLinkers
        {
            get
            {
                if (!EffectiveSOLinkers_CACHED)
                {
                    _EffectiveSOLinkers = null;
                    if (SOLinkers != null || SOLinkers1 != null || SOLinkers2 != null)
                    {
                        _EffectiveSOLinkers = new List<XVSOLinker>();
                        if (SOLinkers != null)
                        {
                            _EffectiveSOLinkers.AddRange(SOLinkers);
                        }
                        if (SOLinkers1 != null)
                        {
                            _EffectiveSOLinkers.AddRange(SOLinkers1);
                        }
                        if (SOLinkers2 != null)
                        {
                            _EffectiveSOLinkers.AddRange(SOLinkers2);
                        }
                    }
                    EffectiveSOLinkers_CACHED = true;
                }
                return _EffectiveSOLinkers;
            }
        }

        [XForeignKey("VSOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers { get; private set; }

        [XForeignKey("VSOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers1 { get; private set; }

        [XForeignKey("VSOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Quote]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers2 { get; private set; }

        /// <summary>
        /// Net sales order total in the default currency. It stays null when no linker contributed,
        /// rather than showing zero.
        /// </summary>
        private decimal? _SOTotalNativeCurrency;
        private bool SOTotalNativeCurrency_CACHED;
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "SOLinkers", "SOTotal", "SOCurrency", "SOExchangeRate", "SOID")]
        [XPropertyDependency(eDatabaseType.Access, "SOLinkers1", "SOTotal", "SOCurrency", "SOExchangeRate", "SOID")]
        [XPropertyDependency(eDatabaseType.Access, "SOLinkers2", "SOTotal", "SOCurrency", "SOExchangeRate", "SOID")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Sales Order Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? SOTotalNativeCurrency
        {
            get
            {
                if (!SOTotalNativeCurrency_CACHED)
                {
                    decimal? tot = null;

                    if (EffectiveSOLinkers != null)
                    {
                        foreach (XVSOLinker linker in this.EffectiveSOLinkers)
                        {
                            // Linkers with a null SOTotal are skipped and contribute nothing.
                            if (linker.SOTotal != null)
                            {
                                var soid = linker.SOID;
                                var cacheKey = nameof(SOTotalNativeCurrency);
                                // A sales order already registered under this key and its SOID is
                                // skipped, so it adds nothing to this quote's sum.
                                if (!CustomValueRegistered(cacheKey, typeof(XSalesOrder), soid))
                                {
                                    // A missing sales order rate defaults to 1.0 before
                                    // conversion.
                                    decimal exchRate = 1.0m;
                                    if (linker.SOExchangeRate != null)
                                        exchRate = linker.SOExchangeRate.Value;
                                    decimal price;

                                    // The conversion uses the sales order's own currency and rate,
                                    // not the quote's. If either the sales order currency or
                                    // DefaultCurrency is missing, the raw total is used.
                                    if (linker.SOCurrency != null && DefaultCurrency != null)
                                    {
                                        price = Utils.ConvertBetweenExchangeRates(linker.SOTotal.Value, linker.SOCurrency.ID, exchRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        price = linker.SOTotal.Value;
                                    }

                                    // The first contribution replaces null, and later ones add to
                                    // it. For example, 100 and 50 in default currency give 150.
                                    if (tot != null)
                                    {
                                        tot += price;
                                    }
                                    else
                                    {
                                        tot = price;
                                    }

                                    // Records the converted value under this property's name and
                                    // the sales order ID, so a later check for the same order
                                    // finds it registered.
                                    this.RegisterCustomTotalValue(cacheKey, soid, price, typeof(XQuote), typeof(XSalesOrder));
                                }
                            }
                        }
                    }

                    _SOTotalNativeCurrency = tot;
                    SOTotalNativeCurrency_CACHED = true;
                }
                return _SOTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Gross sales order total in the default currency, built the same way as
        /// SOTotalNativeCurrency with its own registration key.
        /// </summary>
        private decimal? _SOTotalGrossNativeCurrency;
        private bool SOTotalGrossNativeCurrency_CACHED;
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "SOLinkers", "SOTotalGross", "SOCurrency", "SOExchangeRate", "SOID")]
        [XPropertyDependency(eDatabaseType.Access, "SOLinkers1", "SOTotalGross", "SOCurrency", "SOExchangeRate", "SOID")]
        [XPropertyDependency(eDatabaseType.Access, "SOLinkers2", "SOTotalGross", "SOCurrency", "SOExchangeRate", "SOID")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Sales Order Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? SOTotalGrossNativeCurrency
        {
            get
            {
                if (!SOTotalGrossNativeCurrency_CACHED)
                {
                    decimal? tot = null;

                    if (this.EffectiveSOLinkers != null)
                    {
                        foreach (XVSOLinker linker in this.EffectiveSOLinkers)
                        {
                            // Linkers with a null SOTotalGross are skipped and contribute nothing.
                            if (linker.SOTotalGross != null)
                            {
                                var soid = linker.SOID;
                                var cacheKey = nameof(SOTotalGrossNativeCurrency);
                                // Uses the gross property name as the key, so registering a net
                                // total does not block the gross one for the same order.
                                if (!CustomValueRegistered(cacheKey, typeof(XSalesOrder), soid))
                                {
                                    decimal exchRate = 1.0m;
                                    if (linker.SOExchangeRate != null)
                                        exchRate = linker.SOExchangeRate.Value;
                                    decimal price;

                                    if (linker.SOCurrency != null && this.DefaultCurrency != null)
                                    {
                                        price = Utils.ConvertBetweenExchangeRates(linker.SOTotalGross.Value, linker.SOCurrency.ID, exchRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        price = linker.SOTotalGross.Value;
                                    }

                                    if (tot != null)
                                    {
                                        tot += price;
                                    }
                                    else
                                    {
                                        tot = price;
                                    }

                                    this.RegisterCustomTotalValue(cacheKey, soid, price, typeof(XQuote), typeof(XSalesOrder));
                                }
                            }
                        }
                    }

                    _SOTotalGrossNativeCurrency = tot;
                    SOTotalGrossNativeCurrency_CACHED = true;
                }
                return _SOTotalGrossNativeCurrency;
            }
        }


        #region Equipment Link
               

        /// <summary>
        /// Equipment links matched on ForeignID and "[Quote]", active rows only. Every equipment
        /// summary below reads them.
        /// </summary>
        [XForeignKey("EquipmentLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Quote]", eXReadOption.Active)]
        public List<XEquipmentLink> EquipmentLinks { get; private set; }

        /// <summary>
        /// Joins the distinct non-empty references with MULTIPLE_SEPARATOR and adds a count to
        /// repeated ones. For example, references A, A, B give "A(x2)" then B, separated by
        /// MULTIPLE_SEPARATOR.
        /// </summary>
        private string _EquipmentReference;
        private Boolean EquipmentReference_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentReference")]
        [GarroraReportOptions(true, false, "Equipment Reference")]
        public string EquipmentReference
        {
            get
            {
                if (!EquipmentReference_CACHED)
                {
                    // The default string comparer is case-sensitive, so "abc" and "ABC" are
                    // counted as separate entries.
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        // Null or empty references are dropped before counting. When all are
                        // dropped, or there are no links, the result is an empty string.
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentReference));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentReference))
                            {
                                Lookup[item.EquipmentReference]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentReference, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        // A single occurrence shows the bare value, and two or more occurrences
                        // add "(xN)".
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        // The separator goes only between entries, tested by whether anything has
                        // been appended yet.
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentReference = sb.ToString();
                    EquipmentReference_CACHED = true;
                }
                return _EquipmentReference;
            }
        }

        /// <summary>
        /// Same counting and joining as EquipmentReference, applied to EquipmentMake.
        /// </summary>
        private string _EquipmentMake;
        private Boolean EquipmentMake_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentMake")]
        [GarroraReportOptions(true, false, "Equipment Make")]
        public string EquipmentMake
        {
            get
            {
                if (!EquipmentMake_CACHED)
                {
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentMake));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentMake))
                            {
                                Lookup[item.EquipmentMake]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentMake, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentMake = sb.ToString();
                    EquipmentMake_CACHED = true;
                }
                return _EquipmentMake;
            }
        }

        /// <summary>
        /// Same counting and joining as EquipmentReference, applied to EquipmentModel.
        /// </summary>
        private string _EquipmentModel;
        private Boolean EquipmentModel_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentModel")]
        [GarroraReportOptions(true, false, "Equipment Model")]
        public string EquipmentModel
        {
            get
            {
                if (!EquipmentModel_CACHED)
                {
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentModel));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentModel))
                            {
                                Lookup[item.EquipmentModel]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentModel, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentModel = sb.ToString();
                    EquipmentModel_CACHED = true;
                }
                return _EquipmentModel;
            }
        }

        /// <summary>
        /// The latest install date among the links that have one, or null when none have a date.
        /// </summary>
        private DateTime? _EquipmentInstallDate;
        private Boolean EquipmentInstallDate_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "InstallDate")]
        [GarroraReportOptions(true, false, "Equipment Install Date")]
        public DateTime? EquipmentInstallDate
        {
            get
            {
                if (!EquipmentInstallDate_CACHED)
                {
                    // When EquipmentLinks is null this block is skipped, leaving the backing field
                    // at its initial value.
                    if (this.EquipmentLinks != null)
                    {
                        var dates = new List<DateTime>();
                        foreach (var item in this.EquipmentLinks)
                        {
                            if (item.InstallDate.HasValue)
                            {
                                dates.Add(item.InstallDate.Value);
                            }
                        }
                        if (dates.Count > 0)
                        {
                            _EquipmentInstallDate = dates.Max();
                        }
                        else
                        {
                            _EquipmentInstallDate = null;
                        }
                        
                    }

                    EquipmentInstallDate_CACHED = true;
                }
                return _EquipmentInstallDate;
            }
        }
        
        /// <summary>
        /// Same counting and joining as EquipmentReference, applied to EquipmentPlantLocation.
        /// </summary>
        private string _EquipmentPlantLocation;
        private Boolean EquipmentPlantLocation_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentPlantLocation")]
        [GarroraReportOptions(true, false, "Equipment Plant Location")]
        public string EquipmentPlantLocation
        {
            get
            {
                if (!EquipmentPlantLocation_CACHED)
                {
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentPlantLocation));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentPlantLocation))
                            {
                                Lookup[item.EquipmentPlantLocation]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentPlantLocation, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentPlantLocation = sb.ToString();
                    EquipmentPlantLocation_CACHED = true;
                }
                return _EquipmentPlantLocation;
            }
        }
        
        /// <summary>
        /// Same counting and joining as EquipmentReference, applied to EquipmentSerial.
        /// </summary>
        private string _EquipmentSerial;
        private Boolean EquipmentSerial_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentSerial")]
        [GarroraReportOptions(true, false, "Equipment Serial")]
        public string EquipmentSerial
        {
            get
            {
                if (!EquipmentSerial_CACHED)
                {
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentSerial));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentSerial))
                            {
                                Lookup[item.EquipmentSerial]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentSerial, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentSerial = sb.ToString();
                    EquipmentSerial_CACHED = true;
                }
                return _EquipmentSerial;
            }
        }
       
        /// <summary>
        /// Same counting and joining as EquipmentReference, applied to EquipmentDescription.
        /// </summary>
        private string _EquipmentDescription;
        private Boolean EquipmentDescription_CACHED;
        [XGroupable]
        [XPropertyDependency("EquipmentLinks", "EquipmentDescription")]
        [GarroraReportOptions(true, false, "Equipment Description")]
        public string EquipmentDescription
        {
            get
            {
                if (!EquipmentDescription_CACHED)
                {
                    var Lookup = new Dictionary<string, int>();
                    if (this.EquipmentLinks != null && this.EquipmentLinks.Count > 0)
                    {
                        var EquipmentLinkevResults = this.EquipmentLinks.FindAll(o => !string.IsNullOrEmpty(o.EquipmentDescription));
                        foreach (var item in EquipmentLinkevResults)
                        {
                            if (Lookup.ContainsKey(item.EquipmentDescription))
                            {
                                Lookup[item.EquipmentDescription]++;
                            }
                            else
                            {
                                Lookup.Add(item.EquipmentDescription, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var item in Lookup)
                    {
                        var val = (item.Value == 1) ? item.Key : $"{item.Key}(x{item.Value})";
                        sb.Append(sb.Length == 0 ? val : $"{MULTIPLE_SEPARATOR}{val}");
                    }

                    _EquipmentDescription = sb.ToString();
                    EquipmentDescription_CACHED = true;
                }
                return _EquipmentDescription;
            }
        }
        #endregion


        /// <summary>
        /// Reads each related list or single object by property name, and each name must match a
        /// property declared above. All three variants of each link list are read, because the
        /// merged Effective getters combine them.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadList<XQuote, XQuoteItem>(path, stuff, "QuoteItems", true);
            this.ReadList<XQuote, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            this.ReadSingleton<XQuote, XCompany>(path, stuff, "Company", true);
            this.ReadSingleton<XQuote, XContact>(path, stuff, "ResponsibleUser", true);
            this.ReadList<XQuote, XVJobLinker>(path, stuff, "JobLinkers", true);
            this.ReadList<XQuote, XVJobLinker>(path, stuff, "JobLinkers1", true);
            this.ReadList<XQuote, XVJobLinker>(path, stuff, "JobLinkers2", true);
            this.ReadList<XQuote, XVInvoiceLinker>(path, stuff, "InvoiceLinkers", true);
            this.ReadList<XQuote, XVInvoiceLinker>(path, stuff, "InvoiceLinkers1", true);
            this.ReadList<XQuote, XVInvoiceLinker>(path, stuff, "InvoiceLinkers2", true);
            this.ReadList<XQuote, XVSOLinker>(path, stuff, "SOLinkers", true);
            this.ReadList<XQuote, XVSOLinker>(path, stuff, "SOLinkers1", true);
            this.ReadList<XQuote, XVSOLinker>(path, stuff, "SOLinkers2", true);
            this.ReadList<XQuote, XVPOLinker>(path, stuff, "POLinkers", true);
            this.ReadList<XQuote, XVPOLinker>(path, stuff, "POLinkers1", true);
            this.ReadList<XQuote, XVPOLinker>(path, stuff, "POLinkers2", true);
            this.ReadSingleton<XQuote, XAddress>(path, stuff, "QuoteAddress", true);
            this.ReadSingleton<XQuote, XAddress>(path, stuff, "LocationAddress", true);
            this.ReadList<XQuote, XNote>(path, stuff, "Notes_FORPRELOAD", true);
            this.ReadList<XQuote, XPrintRecord>(path, stuff, "PrintRecords", true);
            this.ReadSingleton<XQuote, XUser>(path, stuff, "CreatedByUser", true);
            this.ReadList<XQuote, XItemGroup>(path, stuff, "ItemGroups", true);
            this.ReadSingleton<XQuote, XCompany>(path, stuff, "CustomerRemoteAcceptReject_Company", true);
            this.ReadList<XQuote, XEquipmentLink>(path, stuff, "EquipmentLinks", true);
        }
        /// <summary>
        /// Assigns each non-base column to its property by field name. Every XField property here
        /// has a matching case, so a new column property also needs a case, or it keeps its
        /// default.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            //This is so we're able to assign the variables in this class that aren't assigned in the XBase class
            //Note: You don't know the order of dr that the columns were put in, so you have to compare it to be sure you're assigning the right value
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Column names with no case are ignored silently. XAssignValue receives the
                // current value alongside the column value for each assignment.
                switch (fi.FieldName)
                {
                    case "QuoteNumber": QuoteNumber = XAssignValue(QuoteNumber, dr[fi.Ordinal]); break;
                    case "Total": Total = XAssignValue(Total, dr[fi.Ordinal]); break;
                    case "CurrencyID": CurrencyID = XAssignValue(CurrencyID, dr[fi.Ordinal]); break;
                    case "ExchangeRate": ExchangeRate = XAssignValue(ExchangeRate, dr[fi.Ordinal]); break;
                    case "ExchangeRateDate": ExchangeRateDate = XAssignValue(ExchangeRateDate, dr[fi.Ordinal]); break;
                    case "QuoteDate": QuoteDate = XAssignValue(QuoteDate, dr[fi.Ordinal]); break;
                    case "Callout": Callout = XAssignValue(Callout, dr[fi.Ordinal]); break;
                    case "Carriage": Carriage = XAssignValue(Carriage, dr[fi.Ordinal]); break;
                    case "Title": Title = XAssignValue(Title, dr[fi.Ordinal]); break;
                    case "TemplateDescription": TemplateDescription = XAssignValue(TemplateDescription, dr[fi.Ordinal]); break;
                    case "CustRef": CustRef = XAssignValue(CustRef, dr[fi.Ordinal]); break;
                    case "OurRef": OurRef = XAssignValue(OurRef, dr[fi.Ordinal]); break;
                    case "Prospect": Prospect = XAssignValue(Prospect, dr[fi.Ordinal]); break;
                    case "Active": Active = XAssignValue(Active, dr[fi.Ordinal]); break;
                    case "StatusClassificationID": StatusClassificationID = XAssignValue(StatusClassificationID, dr[fi.Ordinal]); break;
                    case "QuoteCategoryClassificationID": QuoteCategoryClassificationID = XAssignValue(QuoteCategoryClassificationID, dr[fi.Ordinal]); break;
                    case "Revision": Revision = XAssignValue(Revision, dr[fi.Ordinal]); break;
                    case "RequiredDate": RequiredDate = XAssignValue(RequiredDate, dr[fi.Ordinal]); break;
                    case "Commissioned": Commissioned = XAssignValue(Commissioned, dr[fi.Ordinal]); break;
                    case "Terms": Terms = XAssignValue(Terms, dr[fi.Ordinal]); break;
                    case "Prefix": Prefix = XAssignValue(Prefix, dr[fi.Ordinal]); break;
                    case "ActionListsCompleteStored": ActionListsCompleteStored = XAssignValue(ActionListsCompleteStored, dr[fi.Ordinal]); break;
                    case "CarriageTaxAmount": CarriageTaxAmount = XAssignValue(CarriageTaxAmount, dr[fi.Ordinal]); break;
                    case "CarriageTaxAmountNotRounded": CarriageTaxAmountNotRounded = XAssignValue(CarriageTaxAmountNotRounded, dr[fi.Ordinal]); break;
                    case "CalloutTaxAmount": CalloutTaxAmount = XAssignValue(CalloutTaxAmount, dr[fi.Ordinal]); break;
                    case "CalloutTaxAmountNotRounded": CalloutTaxAmountNotRounded = XAssignValue(CalloutTaxAmountNotRounded, dr[fi.Ordinal]); break;
                    case "RoundItemTax": RoundItemTax = XAssignValue(RoundItemTax, dr[fi.Ordinal]); break;
                    case "CompanyID": CompanyID = XAssignValue(CompanyID, dr[fi.Ordinal]); break;
                    case "IsTemplate": IsTemplate = XAssignValue(IsTemplate, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_Accepted":
                        this.CustomerRemoteAcceptReject_Accepted = XAssignValue(this.CustomerRemoteAcceptReject_Accepted, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_Name":
                        this.CustomerRemoteAcceptReject_Name = XAssignValue(this.CustomerRemoteAcceptReject_Name, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_AcceptRejectTime":
                        this.CustomerRemoteAcceptReject_AcceptRejectTime = XAssignValue(this.CustomerRemoteAcceptReject_AcceptRejectTime, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_Status":
                        this.CustomerRemoteAcceptReject_Status = XAssignValue(this.CustomerRemoteAcceptReject_Status, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_CompanyID":
                        this.CustomerRemoteAcceptReject_CompanyID = XAssignValue(this.CustomerRemoteAcceptReject_CompanyID, dr[fi.Ordinal]); break;
                    case "CustomerRemoteAcceptReject_Notes":
                        this.CustomerRemoteAcceptReject_Notes = XAssignValue(this.CustomerRemoteAcceptReject_Notes, dr[fi.Ordinal]); break;
                }
            }
        }
        /// <summary>
        /// Looks up the table name from shared object metadata keyed by TQuote, not from a literal
        /// in this class.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TQuote)].DatabaseTable;
            }
        }
        /// <summary>
        /// Uses the same pipe-separated field form as the criteria items built in
        /// BuildDateRangeSearchCriteriaGroup.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|Quote|ID";
            }
        }
        /// <summary>
        /// Returns a new TQuoteSearch on every call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TQuoteSearch();
        }
        /// <summary>
        /// Pairs this class with TQuote, the same type used for the table name lookup.
        /// </summary>
        public override Type GetTBaseType()
        {
            return typeof(TQuote);
        }

        /// <summary>
        /// Returns the bare QuoteNumber, without Prefix.
        /// </summary>
        public int GetDocumentNumber()
        {
            return this.QuoteNumber;
        }

        /// <summary>
        /// The name comes from a lambda that selects QuoteNumber, so it follows that property if it
        /// is renamed.
        /// </summary>
        public string GetDocumentNumberPropertyName()
        {
            return GetPropertyName(() => this.QuoteNumber);
        }
        /// <summary>
        /// Passes every argument unchanged to the generic XBase.RunReport, with XQuote as the row
        /// type.
        /// </summary>
        public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, String cacheGuid, Core.eMinorFlavour minorFlavour, Int32 customerID, int userID, int contactID, IEnumerable<Int32> siteGroupings)
        {
            return XBase.RunReport<XQuote>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Returns a search criteria group based on the criteria used in the quote manager:
        /// 
        /// Quote Date (if showAll is False, between the fromDate and toDate)
        /// Active (if active is not null)
        /// CompanyID (if companyID is not null)
        /// 
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(Boolean showAll, DateTime fromDate, DateTime toDate, Boolean? active, Int32? companyID)
        {
            // Every item and nested group is combined with AND, so each filter given narrows the
            // result.
            TSearchCriteriaGroup searchCritiaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            // Both date bounds are inclusive. showAll true drops the date range entirely, whatever
            // fromDate and toDate hold.
            if (!showAll)
            {
                //Date
                TSearchCriteriaGroup dateCritiaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                dateCritiaGroup.Items.Add(new TSearchCriteriaItem("Date|(datetime)|Quote|QuoteDate", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                dateCritiaGroup.Items.Add(new TSearchCriteriaItem("Date|(datetime)|Quote|QuoteDate", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));
                // The two date bounds sit in their own AND group, added to the outer group as one
                // item.
                searchCritiaGroup.Items.Add(dateCritiaGroup);
            }

            // A null active adds no filter, so both active and inactive quotes match.
            if (active != null)
            {
                //Active
                searchCritiaGroup.Items.Add(new TSearchCriteriaItem("Active|(bool)|Quote|Active|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, active));
            }

            // A null companyID adds no filter, so quotes for every customer match.
            if (companyID != null)
            {
                //Company ID (customerID)
                searchCritiaGroup.Items.Add(new TSearchCriteriaItem("Customer|(int)|Quote|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));
            }

            // With showAll true and both active and companyID null, the group would be empty, so a
            // MAGIC_ALL item is added instead and the result always holds at least one item.
            if (searchCritiaGroup.Items.Count == 0)
            {
                searchCritiaGroup.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }

            return searchCritiaGroup;
        }

    }
}
