/*
 * Maps an invoice row and the rows linked to it into a record with private setters, which reports,
 * lists and searches read. LoadDataSpecific copies the plain columns into properties.
 * BuildResultSpecific reads linked lists and single records into properties of the same name. The
 * XPropertyDependency attributes name the columns each computed property reads. Many computed
 * getters keep their result in a backing field guarded by a flag. Linked job, quote, sales order,
 * PO, credit and project rows arrive in up to three parallel lists, which the Effective* getters
 * merge before values are built from them. Money values are converted into the default currency,
 * and quote, sales order and credit totals are registered per linked ID for custom summaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using Garrora.Search;
using Garrora.ReportClasses;
using System.ComponentModel;
using Core;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// Invoice record for reports and lists. Most derived properties compute once and keep the
    /// result in a paired _CACHED flag, so they reflect the loaded fields at first read and are not
    /// recomputed later.
    /// </summary>
    [TypeDescriptionProviderAttribute(typeof(XClassificationTypeDescriptionProvider<XInvoice>))]
    public class XInvoice : XBase, IXClassifications, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
    {
        /// <summary>
        /// The table name is looked up in the metadata registered for TInvoice, so this record
        /// reads whatever table that type is mapped to rather than naming one here.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TInvoice)].DatabaseTable;

        /// <summary>
        /// Forwards every argument unchanged to the generic RunReport, with XInvoice as the row
        /// type, so the report yields a list of these records.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID,
          int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XInvoice>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// A new TInvoiceSearch is created on each call, so callers never share one search object.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TInvoiceSearch();
        }

        /// <summary>
        /// Pairs this record with TInvoice, the same type whose metadata supplies the table name
        /// above.
        /// </summary>
        public override Type GetTBaseType()
        {
            return typeof(TInvoice);
        }

        /// <summary>
        /// Uses the same pipe-separated layout as the criteria strings in
        /// BuildDateRangeSearchCriteriaGroup, here naming an int ID column on the Invoice table.
        /// </summary>
        public override string GetSearchIDFieldName => "ID|(int)|Invoice|ID";

    

        //IXClassification
        //IXClassification
        //IXClassification

        [XFoxyClassificationContainer(eClassificationTableName.Invoice, "")]
        [XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" } )]
        public TClassificationContainer ClassificationContainer { get; set; }


        /// <summary>
        /// Links are matched on two columns: ForeignID against this invoice's ID, and ForeignTable
        /// against the literal text Invoice. Unlike the note, print, item group and linker
        /// attributes, this literal has no square brackets.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Invoice", eXReadOption.Active)]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        /// <summary>
        /// Always returns Invoice, matching the table given to the classification container
        /// attribute above. CompanyClassificationContainer further down uses the Company table
        /// instead.
        /// </summary>
        public eClassificationTableName ClassificationTable
        {
            get
            {
                return eClassificationTableName.Invoice;
            }
        }

        //IXClassification IXClassification IXClassification
        //IXClassification IXClassification IXClassification


        //CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL


        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        //CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL CURRENCY SNAPSHOT DETAIL

        [XField("InvoiceNumber")]
        [GarroraReportOptions(true, true, "Invoice No")]
        public int InvoiceNumber { get; private set; }


        /// <summary>
        /// Joins Prefix and the number with no separator, so prefix INV and number 1042 give
        /// INV1042. A null or empty Prefix gives the bare 1042. There is no cache, so the string is
        /// rebuilt on every read.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoice No (Prefixed)")]
        [XPropertyDependency("this", new string[] { "InvoiceNumber", "Prefix" })]
        public string FullInvoiceNumber
        {
            get
            {
                // IsNullOrEmpty treats a null Prefix and an empty Prefix the same, so neither adds
                // anything in front of the number.
                if (!String.IsNullOrEmpty(Prefix))
                {
                    return Prefix + InvoiceNumber.ToString();
                }
                else
                {
                    return InvoiceNumber.ToString();
                }
            }
        }


        /// <summary>
        /// Returns the number without its prefix. Callers that need the prefixed form read
        /// FullInvoiceNumber instead.
        /// </summary>
        public int GetDocumentNumber()
        {
            return InvoiceNumber;
        }

        /// <summary>
        /// Passes a lambda over InvoiceNumber to GetPropertyName instead of writing the property
        /// name as a string literal.
        /// </summary>
        public string GetDocumentNumberPropertyName()
        {
            return GetPropertyName<int>(() => InvoiceNumber);
        }



        /// <summary>
        /// This is not nullable, unlike the other dates on the record, so DueIn and IsOverdue
        /// always have a date to compare against.
        /// </summary>
        [XField("DueByDate")]
        [GarroraReportOptions(true, true, "Due By")]
        public DateTime DueByDate { get; private set; }

        /// <summary>
        /// Backing value for DueIn. It is set back to null at the start of each uncached
        /// computation.
        /// </summary>
        TimeSpan? _DueIn;
        bool DueIn_CACHED = false;
        /// <summary>
        /// The inputs are DueByDate, Paid and the computed PostedAccounts flag, which itself reads
        /// PostedAccounts_int. Either flag being set gives null.
        /// </summary>
        [XPropertyDependency("this", new string[] { "DueByDate", "PostedAccounts", "Paid" })]
        public TimeSpan? DueIn
        {
            get
            {
                if (DueIn_CACHED == false)
                {
                    _DueIn = null;
                    // Due-in is only worked out for invoices that are neither posted nor paid;
                    // otherwise the result is null.
                    if (PostedAccounts == false && Paid == false)
                    {
                        // The difference is negated so a future due date gives a positive count.
                        // For example, due 2.5 days ahead: Now - DueByDate is -2.5 days, .Days
                        // truncates toward zero to -2, and the result is +2 days.
                        TimeSpan timespan = DateTime.Now.Subtract(DueByDate);
                        // Because .Days truncates toward zero, anything from just under one day
                        // overdue to just under one day ahead gives 0. For example, due 0.9 days
                        // ago gives Now - DueByDate of +0.9 days, .Days of 0, and a result of 0,
                        // which DueInFormmated shows as Today.
                        return new TimeSpan(-timespan.Days, 0, 0, 0);
                    }
                    DueIn_CACHED = true;
                }
                return _DueIn;
            }
        }

        /// <summary>
        /// Backing value for IsOverdue. It starts false, and the flag below records whether it has
        /// been worked out.
        /// </summary>
        bool _IsOverdue;
        bool IsOverdue_CACHED = false;
        /// <summary>
        /// Unlike DueIn, this compares full times with no truncation. An invoice due at 17:00 today
        /// is not overdue at 16:59, although DueIn already gives 0 days then.
        /// </summary>
        [XPropertyDependency("this", new string[] { "DueByDate", "PostedAccounts", "Paid" })]
        public bool IsOverdue
        {
            get
            {
                if (IsOverdue_CACHED == false)
                {
                    _IsOverdue = false;
                    // The comparison is inclusive and uses the full time of DueByDate. A due date
                    // stored at midnight therefore makes the invoice overdue from the start of
                    // that day.
                    if (PostedAccounts == false && Paid == false && DateTime.Now >= DueByDate)
                    {
                        _IsOverdue = true;
                    }
                    // The flag is set whether or not the condition held, so a false result is kept
                    // too and the clock is not read again.
                    IsOverdue_CACHED = true;
                }
                return _IsOverdue;
            }
        }

        /// <summary>
        /// Starts false and is only changed here through the ref argument that
        /// InvoiceNotes_PlainText passes to BuildNote.
        /// </summary>
        bool Notes_Sorted = false;
        string _InvoiceNotes;
        bool InvoiceNotes_CACHED = false;
        /// <summary>
        /// Builds one plain-text string from the Notes list by calling BuildNote with fixed false
        /// and empty-string arguments. The result is then kept for later reads.
        /// </summary>
        [GarroraReportOptions(true, true, "Invoice Notes")]
        [XPropertyDependency("this", new string[] { "Notes" })]
        public string InvoiceNotes_PlainText
        {
            get
            {
                // Notes may be null if nothing was loaded into it. What BuildNote returns in that
                // case is decided by BuildNote, not by this getter.
                if (InvoiceNotes_CACHED == false)
                {
                    // Notes_Sorted is passed by ref so BuildNote can record that the Notes list
                    // has already been sorted.
                    _InvoiceNotes = BuildNote(Notes, false, "", ref Notes_Sorted);
                    InvoiceNotes_CACHED = true;
                }
                return _InvoiceNotes;
            }
        }
        /// <summary>
        /// The bracketed "[Invoice]" matches the ForeignTable value used by the other note, print
        /// and item group links on this class.
        /// </summary>
        [XPrecachedListProperty("ID", "[Invoice]")]
        public List<XNote> Notes { get; private set; }

        /// <summary>
        /// Matches ForeignID against this ID and ForeignTable against the literal [Invoice],
        /// reading with eXReadOption.Active. BuildResultSpecific reads linked notes into this list,
        /// while Notes is filled through its precached list attribute.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Invoice]", eXReadOption.Active)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// This always returns false. The dependency attribute is what causes the listed note
        /// columns to be loaded with Notes_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
        public bool Notes_FORPRELOAD_Thing
        {
            // The value itself carries no information and is never derived from the notes,
            // whatever was loaded.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Backing text for DueInFormmated. It starts as an empty string and is recomputed only
        /// while the flag below is false.
        /// </summary>
        string _DueInFormatted;
        bool DueInFormatted_CACHED = false;
        /// <summary>
        /// Combined with DueIn's truncation, a due date anywhere from one day to just under two
        /// days ahead reads 1 day. For example, 1.5 days ahead gives Now - DueByDate of -1.5, .Days
        /// of -1, and DueIn of 1.
        /// </summary>
        [XPropertyDependency("this", new string[] { "DueIn" })]
        [GarroraReportOptions(true, false, "Due In")]
        public string DueInFormmated
        {
            get
            {
                // DueIn is read again for each branch test below, so the text follows the DueIn
                // values returned during this one computation.
                if (DueInFormatted_CACHED == false)
                {
                    _DueInFormatted = "";
                    // A null DueIn, for a posted or paid invoice, leaves the text empty.
                    if (DueIn.HasValue)
                    {
                        // Only exactly 1 takes the singular form. 0 becomes "Today", -3 becomes "3
                        // days ago" and 5 becomes "5 days".
                        if (DueIn.Value.Days == 1)
                        {
                            // The value here can only be 1, so this branch always produces the
                            // text 1 day.
                            _DueInFormatted = String.Format("{0} day", DueIn.Value.Days);
                        }
                        else if (DueIn.Value.Days == 0)
                        {
                            _DueInFormatted = "Today";
                        }
                        else if (DueIn.Value.Days < 0)
                        {
                            _DueInFormatted = String.Format("{0} days ago", -DueIn.Value.Days);
                        }
                        else
                        {
                            _DueInFormatted = String.Format("{0} days", DueIn.Value.Days);
                        }
                    }
                    DueInFormatted_CACHED = true;
                }
                return _DueInFormatted;
            }
        }



        /// <summary>
        /// Nullable. Only MIN and MAX aggregation are offered, as with the other report dates, with
        /// no SUM or AVG.
        /// </summary>
        [XField("DespatchDate")]
        [GarroraReportOptions(true, false, "Despatch Date")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? DespatchDate { get; private set; }

  

        /// <summary>
        /// The invoice's own currency. Every native-currency conversion below uses this ID with
        /// ExchangeRate as the source side. The Currency property above is resolved from this same
        /// ID by its precached attribute.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }


        /// <summary>
        /// The rate stored on the invoice, used as the source rate in each conversion. The target
        /// rate comes from DefaultCurrency.ExchangeRate as loaded, not from this field.
        /// </summary>
        [XField("ExchangeRate")]
        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate { get; private set; }

        /// <summary>
        /// Nullable. FinancialYear gives an empty string and DaysFromQuoteToInvoice gives null when
        /// it is missing. It is the only date on this record marked groupable.
        /// </summary>
        [XField("InvoiceDate")]
        [GarroraReportOptions(true, true, "Date")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XGroupable()]
        public DateTime? InvoiceDate { get; private set; }


        /// <summary>
        /// Not an invoice column: LoadDataSpecific has no case for it, and it is supplied by the
        /// special precached attribute. Its range is not checked here. Any value above 12 puts
        /// every date in the previous-year branch, so March 2021 would give 2020/2021.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.FinancialYearStartsMonth)]
        public int FinancialYearStartsMonth { get; private set; }

        /// <summary>
        /// No cache is used, so the label is rebuilt from InvoiceDate on every read. It always
        /// spans two consecutive years joined by a slash.
        /// </summary>
        [XPropertyDependency("this", new string[] { "InvoiceDate", "FinancialYearStartsMonth" })]
        [GarroraReportOptions(true, false, "Financial Year")]
        public string FinancialYear
        {
            get
            {
                // The test uses HasValue semantics through != null, so only a missing InvoiceDate
                // reaches the empty-string branch.
                if (InvoiceDate != null)
                {
                    // A month before the start month belongs to the year that began in the
                    // previous calendar year. With a start month of 4, March 2021 gives
                    // "2020/2021" and April 2021 gives "2021/2022". With a start month of 1, the
                    // first branch never runs.
                    if (InvoiceDate.Value.Month < FinancialYearStartsMonth)
                    {
                        // Only the month is compared. The day of the month never moves a date into
                        // a different financial year.
                        return ((InvoiceDate.Value.Year - 1).ToString() + "/" + InvoiceDate.Value.Year.ToString());
                    }
                    else
                    {
                        return (InvoiceDate.Value.Year.ToString() + "/" + (InvoiceDate.Value.Year + 1).ToString());
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Stored in the invoice's currency. TotalTaxStoredNativeCurrency converts it, and
        /// TotalGrossStored adds it to the nett.
        /// </summary>
        [XField("TotalTax")]
        public decimal TotalTaxStored { get; private set; }

        /// <summary>
        /// Stored in the invoice's currency. It is converted for reporting by
        /// TotalDRCStoredNativeCurrency but is not included in TotalGrossStored.
        /// </summary>
        [XField("TotalDRC")]
        public decimal TotalDRCStored { get; private set; }

        /// <summary>
        /// Stored in the invoice's currency. It feeds TotalGrossStored, its own native conversion
        /// and TotalSubjectToCommission.
        /// </summary>
        [XField("TotalNett")]
        public decimal TotalNettStored { get; private set; }

        /// <summary>
        /// Either this flag or PostedAccounts being true stops DueIn from giving a value and stops
        /// IsOverdue from being true.
        /// </summary>
        [XField("Paid")]
        [GarroraReportOptions(true, true, "")]
        [XGroupable()]
        public bool Paid { get; private set; }

        /// <summary>
        /// Loaded separately from Paid. Nothing in this class checks that the date and the flag
        /// agree.
        /// </summary>
        [XField("PaidDate")]
        [GarroraReportOptions(true, true, "Paid Date")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PaidDate { get; private set; }

        /// <summary>
        /// May be null or empty. FullInvoiceNumber treats both the same way.
        /// </summary>
        [XField("Prefix")]
        [GarroraReportOptions(true, false, "")]
        [XGroupable()]
        public string Prefix { get; private set; }

        [GarroraReportOptions(true, false, "Accounts Description")]
        [XField("AccountsDescription")]
        [XGroupable()]
        public string AccountsDescription { get; private set; }

        /// <summary>
        /// The key that the precached object attribute on InvoiceCategoryClassification resolves
        /// into a classification record.
        /// </summary>
        [XField("InvoiceCategoryClassificationID")]
        public int InvoiceCategoryClassificationID { get; private set; }

        /// <summary>
        /// Mapped to the PostedAccounts column but held as an int under a different name, which
        /// leaves the PostedAccounts name free for the bool view below.
        /// </summary>
        [XField("PostedAccounts")]
        public int PostedAccounts_int { get; private set; }
        /// <summary>
        /// DueIn and IsOverdue read this bool rather than the int, so they follow the same non-zero
        /// rule.
        /// </summary>
        [GarroraReportOptions(true, false, "Posted")]
        [XPropertyDependency("this", new string[] { "PostedAccounts_int" })]
        [XGroupable()]
        public bool PostedAccounts
        {
            get
            {
                // The column is stored as an int, and any non-zero value counts as posted.
                return PostedAccounts_int != 0;
            }
        }

        /// <summary>
        /// Nullable and loaded as-is. It is offered for MIN and MAX aggregation, and nothing ties
        /// it to the posted flag.
        /// </summary>
        [XField("PostedAccountsDate")]
        [GarroraReportOptions(true, false, "Posted Date")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PostedAccountsDate { get; private set; }


        /// <summary>
        /// Read as a plain int. DueByDate is a separate stored column and is not derived from Terms
        /// anywhere in this class.
        /// </summary>
        [XField("Terms")]
        [GarroraReportOptions(true, false, "")]
        public int Terms { get; private set; }


        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference
        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference
        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference
        [XField("OrderReference")]
        [GarroraReportOptions(true, true, "Cust Ref")]
        [XGroupable()]
        public string OrderReference { get; private set; }


        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference
        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference
        //OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference OrderReference


        [XField("InvoiceReference")]
        [GarroraReportOptions(true, true, "Our Ref")]
        [XGroupable()]
        public string InvoiceReference { get; private set; }

        /// <summary>
        /// Address is loaded from InvoiceAddressID through the foreign key further down. When it is
        /// not loaded, this and the other invoice address texts give an empty string rather than
        /// null.
        /// </summary>
        [GarroraReportOptions(true, true, "Address Line 1")]
        [XPropertyDependency("Address", new string[] { "Line1" })]
        [XGroupable()]
        public string AddressLine1
        {
            get
            {
                if (Address != null)
                {
                    return Address.Line1;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same pattern as AddressLine1, reading the address's Postcode.
        /// </summary>
        [GarroraReportOptions(true, true, "Postcode")]
        [XPropertyDependency("Address", new string[] { "Postcode" })]
        [XGroupable()]
        public string Postcode
        {
            get
            {
                if (Address != null)
                {
                    return Address.Postcode;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same pattern as AddressLine1, reading the address's Town.
        /// </summary>
        [GarroraReportOptions(true, true, "Town")]
        [XPropertyDependency("Address", new string[] { "Town" })]
        [XGroupable()]
        public string Town
        {
            get
            {
                if (Address != null)
                {
                    return Address.Town;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the one-line form that XAddress builds. This property only passes it through.
        /// </summary>
        [GarroraReportOptions(true, true, "Address")]
        [XPropertyDependency("Address", new string[] { "AddressOneLine" })]
        [XGroupable()]
        public string AddressTextOneLine
        {
            get
            {
                if (Address != null)
                {
                    return Address.AddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Uses the same report label, Address, as AddressTextOneLine, but returns the address's
        /// Description instead of its one-line text.
        /// </summary>
        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Address", new string[] { "Description" })]
        [XGroupable()]
        public string AddressDescription
        {
            get
            {
                if (Address != null)
                {
                    return Address.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Joins the address's ID to this invoice's InvoiceAddressID column. That column has no
        /// XField and no LoadDataSpecific case here and is named only in this attribute.
        /// </summary>
        [XForeignKey("Address", "ID" , "InvoiceAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress Address { get; private set; }

        /// <summary>
        /// Reads from DeliveryAddress, a second XAddress loaded from DeliveryAddressID. A missing
        /// delivery address gives an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Delivery Address")]
        [XPropertyDependency("DeliveryAddress", new string[] { "AddressOneLine" })]
        [XGroupable()]
        public string DeliveryAddressTextOneLine
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.AddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same pattern as DeliveryAddressTextOneLine, reading the delivery address's Description.
        /// </summary>
        [GarroraReportOptions(true, false, "Delivery Address Desc")]
        [XPropertyDependency("DeliveryAddress", new string[] { "Description" })]
        [XGroupable()]
        public string DeliveryAddressDescription
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same pattern again, reading the delivery address's combined description and one-line
        /// text.
        /// </summary>
        [GarroraReportOptions(true, false, "Delivery Address (incl. Desc))")]
        [XPropertyDependency("DeliveryAddress", new string[] { "DescriptionAndAddressOneLine" })]
        [XGroupable()]
        public string DeliveryAdressAndDescription
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.DescriptionAndAddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Same address table as Address but keyed on DeliveryAddressID, so the invoice and
        /// delivery addresses may be the same row or different rows.
        /// </summary>
        [XForeignKey("Address", "ID", "DeliveryAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress DeliveryAddress { get; private set; }

        /// <summary>
        /// Reads from Company, which is loaded by CompanyID. Like every string built from Company
        /// below, a missing Company gives an empty string rather than null.
        /// </summary>
        [GarroraReportOptions(true, false, "Account Manager")]
        [XPropertyDependency("Company", new string[] { "AccountManagerShortName" })]
        [XGroupable()]
        public string AccountManager
        {
            get
            {
                if (Company != null)
                {
                    return Company.AccountManagerShortName;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Resolved from InvoiceCategoryClassificationID by the precached object attribute, not by
        /// a read in BuildResultSpecific.
        /// </summary>
        [XPrecachedObjectProperty("InvoiceCategoryClassificationID", "")]
        public XClassification InvoiceCategoryClassification { get; private set; }

        /// <summary>
        /// Gives the resolved classification's Description. When no classification was resolved, it
        /// gives an empty string.
        /// </summary>
        [XGroupable()]
        [GarroraReportOptions(true, false, "Category")]
        [XPropertyDependency("this", new string[] { "InvoiceCategoryClassificationID", "InvoiceCategoryClassification" })]
        public string InvoiceCategoryString
        {
            get
            {
                if (InvoiceCategoryClassification != null)
                {

                    return InvoiceCategoryClassification.Description;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Despite its name this is not a stored column. It adds two stored columns on every read,
        /// so nett 100 and tax 20 give 120. TotalDRCStored is not part of the sum.
        /// </summary>
        [XPropertyDependency("this", new string[] { "TotalNettStored", "TotalTaxStored" })]
        public decimal TotalGrossStored
        {
            get
            {
                // This is the gross in the invoice's own currency. The native-currency figures
                // below convert from CurrencyID at the stored ExchangeRate.
                return TotalNettStored + TotalTaxStored;
            }
        }

        /// <summary>
        /// Supplied by a special precached attribute. Its ID and ExchangeRate form the target side
        /// of every conversion here. When it is null, quote and sales order totals fall back to
        /// their raw values.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Backing value for the converted gross. It keeps the decimal default of 0 until a
        /// conversion assigns it.
        /// </summary>
        decimal _TotalGrossStoredNativeCurrency;
        bool TotalGrossStoredNativeCurrency_CACHED = false;
        /// <summary>
        /// Converts TotalGrossStored from CurrencyID at the invoice's ExchangeRate into the default
        /// currency at the rate held on DefaultCurrency. Reports sum it, and aggregation offers
        /// AVG, MIN, MAX and SUM.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalGrossStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossStoredNativeCurrency
        {
            get
            {
                // If DefaultCurrency is only available later, the cached 0 from an earlier read is
                // still returned, because the flag is already set.
                if (TotalGrossStoredNativeCurrency_CACHED == false)
                {
                    // Without a default currency, the converted value stays at 0 but is still
                    // marked cached. The same applies to every *NativeCurrency property of this
                    // kind below.
                    if (DefaultCurrency != null)
                    {
                        _TotalGrossStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalGrossStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalGrossStoredNativeCurrency_CACHED = true;
                }
                return _TotalGrossStoredNativeCurrency;
            }
        }

        /// <summary>
        /// Key for the Company foreign key further down, loaded as a plain column in
        /// LoadDataSpecific.
        /// </summary>
        [XField("CompanyID")]
        public int CompanyID { get; private set; }

      
        /// <summary>
        /// Reads CustomerAccountCode from the loaded company. The report label says Customer while
        /// the property name says Company.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Account Code")]
        [XPropertyDependency("Company", new string[] { "CustomerAccountCode" })]
        public string CompanyAccountCode
        {
            get
            {
                if (Company != null)
                {
                    return Company.CustomerAccountCode;
                }
                else
                {
                    return "";
                }
            }
        }

        //CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID
        //CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID
        //CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID
        //CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID CompanyID
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived) ]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Reads the company's DisplayName. It is groupable, so lists can group invoices by this
        /// text.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer")]
        [XPropertyDependency("Company", new string[] { "DisplayName" })]
        [XGroupable()]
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
        /// Reads the main contact's name as the company provides it. This getter does no
        /// formatting.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact")]
        [XPropertyDependency("Company", new string[] { "MainContactName" })]
        [XGroupable()]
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
        /// Reads the invoice contact's name. The company keeps it separately from the main contact.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Invoice Contact")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactName" })]
        [XGroupable()]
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
        /// The main contact salutation, first name and surname are three separate properties, each
        /// with its own dependency on a single company column.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact Salutation")]
        [XPropertyDependency("Company", new string[] { "MainContactSalutation" })]
        [XGroupable()]
        public string CompanyMainContactSalutation
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactSalutation;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Same pattern, reading the main contact's first name.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact First Name")]
        [XPropertyDependency("Company", new string[] { "MainContactFirstName" })]
        [XGroupable()]
        public string CompanyMainContactFirstName
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactFirstName;
                }
                else
                {
                    return "";
                }
            }
        }


        [GarroraReportOptions(true, true, "Customer Main Contact Surname")]
        [XPropertyDependency("Company", new string[] { "MainContactSurname" })]
        [XGroupable()]
        public string CompanyMainContactSurname
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactSurname;
                }
                else
                {
                    return "";
                }
            }
        }


        [GarroraReportOptions(true, true, "Customer Invoice Contact Salutation")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactSalutation" })]
        [XGroupable()]
        public string CompanyInvoiceContactSalutation
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactSalutation;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Reads the invoice contact's first name. The property name leaves out the word Contact,
        /// while the label keeps it.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Invoice Contact First Name")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactFirstName" })]
        [XGroupable()]
        public string CompanyInvoiceFirstName
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactFirstName;
                }
                else
                {
                    return "";
                }
            }
        }


        [GarroraReportOptions(true, true, "Customer Invoice Contact Surname")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactSurname" })]
        [XGroupable()]
        public string CompanyInvoiceContactSurname
        {
            get
            {
                if (Company != null)
                {
                    return Company.InvoiceContactSurname;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Same pattern, reading the main contact's email address.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact Email")]
        [XPropertyDependency("Company", new string[] { "MainContactEmail" })]
        [XGroupable()]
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


        [GarroraReportOptions(true, true, "Customer Invoice Contact Email")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactEmail" })]
        [XGroupable()]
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

        /// <summary>
        /// Same pattern, reading the invoice contact's telephone number.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Invoice Contact Tel No")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactTelephoneNumber" })]
        [XGroupable()]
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

        [GarroraReportOptions(true, true, "Customer Main Contact Tel No")]
        [XPropertyDependency("Company", new string[] { "MainContactTelephoneNumber" })]
        [XGroupable()]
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
        /// Nullable int. Without a Company it gives null rather than 0, so a missing company can be
        /// told apart from a department value of 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Accounts Dept")]
        [XPropertyDependency("Company", new string[] { "AccountsDepartment" })]
        public int? CompanyAccountsDepartment
        {
            get
            {
                if (Company != null)
                {
                    return Company.AccountsDepartment;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns string.Empty without a Company, which is the same value as the "" used by the
        /// other company texts.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Nominal Code")]
        [XPropertyDependency("Company", new string[] { "CustomerNominalCode" })]
        public string CustomerNominalCode
        {
            get
            {
                if (Company != null)
                {
                    return Company.CustomerNominalCode;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads the company's GeneralVATCode under a tax-code name. Without a Company it gives
        /// null.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Tax Code (General)")]
        [XPropertyDependency("Company", new string[] { "GeneralVATCode" })]
        public int? CustomerGeneralTaxCode
        {
            get
            {
                if (Company != null)
                {
                    return Company.GeneralVATCode;
                }
                else
                {
                    return null;
                }
            }
        }





        /// <summary>
        /// Exposes the company's classification container, with the Company table and a Customer
        /// label in its attribute, alongside this invoice's own container on the Invoice table.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", new string[] {"ClassificationContainer" } )]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                // Without a Company this returns null, not an empty container.
                if (Company != null)
                {
                    return Company.ClassificationContainer;                   
                }
                return null;
            }
        }

        /// <summary>
        /// Backing value for DaysFromQuoteToInvoice. It is reset to null before each uncached
        /// computation.
        /// </summary>
        int? _DaysFromQuoteToInvoice;
        bool DaysFromQuoteToInvoice_CACHED = false;

        /// <summary>
        /// The dependency attributes request QuoteDate from QuoteLinkers under SQLServer and from
        /// QuoteLinkers1 and QuoteLinkers2 under Access. The getter reads the merged
        /// EffectiveQuoteLinkers in either case.
        /// </summary>
        [GarroraReportOptions(true, false, "Days from Quote")]
        [XPropertyDependency("this", new string[] { "InvoiceDate" })]
        [XPropertyDependency((eDatabaseType.SQLServer), "QuoteLinkers", new string[] { "QuoteDate" })]
        [XPropertyDependency((eDatabaseType.Access), "QuoteLinkers1", new string[] { "QuoteDate" })]
        [XPropertyDependency((eDatabaseType.Access), "QuoteLinkers2", new string[] { "QuoteDate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public int? DaysFromQuoteToInvoice
        {
            get
            {
                // Once cached, the value is not rebuilt, even if the quote lists change later.
                if (DaysFromQuoteToInvoice_CACHED == false)
                {
                    _DaysFromQuoteToInvoice = null;
                    // A figure is only given when exactly one quote is linked. With none, several,
                    // or a missing quote or invoice date, the result is null.
                    if (EffectiveQuoteLinkers != null && EffectiveQuoteLinkers.Count == 1)
                    {
                        // Only the first entry is read, and the count test above guarantees it is
                        // the only one.
                        if (EffectiveQuoteLinkers[0].QuoteDate.HasValue)
                        {
                            if (InvoiceDate.HasValue)
                            {
                                // Both sides are taken as dates only, so the span is whole days
                                // and Ceiling does not change it. For example, a quote on the 1st
                                // and an invoice on the 11th gives 10. An invoice dated before its
                                // quote gives a negative number.
                                TimeSpan ts = InvoiceDate.Value.Date - EffectiveQuoteLinkers[0].QuoteDate.Value.Date;                               
                                // No day count can overflow this conversion, since the whole
                                // DateTime range is about 3.65 million days, far inside the int
                                // range.
                                _DaysFromQuoteToInvoice = Convert.ToInt32(System.Math.Ceiling(ts.TotalDays));
                            }
                        }
                    }
                    DaysFromQuoteToInvoice_CACHED = true;
                }
                return _DaysFromQuoteToInvoice;
            }
        }

        /// <summary>
        /// Backing value for the converted nett. It stays 0 when DefaultCurrency is missing.
        /// </summary>
        decimal _TotalNettStoredNativeCurrency;
        bool TotalNettStoredNativeCurrency_CACHED = false;
        /// <summary>
        /// Same conversion as TotalGrossStoredNativeCurrency, applied to TotalNettStored, and
        /// likewise summed in reports.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalNettStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettStoredNativeCurrency
        {
            get
            {
                if (TotalNettStoredNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalNettStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalNettStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalNettStoredNativeCurrency_CACHED = true;
                }
                return _TotalNettStoredNativeCurrency;
            }
        }

        /// <summary>
        /// Backing value and flag for the converted tax. Without a default currency it stays 0.
        /// </summary>
        decimal _TotalTaxStoredNativeCurrency;
        bool TotalTaxStoredNativeCurrency_CACHED = false;
        /// <summary>
        /// Same conversion applied to TotalTaxStored, with the same aggregation options as the
        /// gross and nett figures.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalTaxStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxStoredNativeCurrency
        {
            get
            {
                if (TotalTaxStoredNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalTaxStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalTaxStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalTaxStoredNativeCurrency_CACHED = true;
                }
                return _TotalTaxStoredNativeCurrency;
            }
        }


        /// <summary>
        /// Backing value and flag for the converted domestic reverse charge total.
        /// </summary>
        decimal _TotalDRCStoredNativeCurrency;
        bool TotalDRCStoredNativeCurrency_CACHED = false;
        /// <summary>
        /// Same conversion applied to TotalDRCStored. Because DRC is not part of TotalGrossStored,
        /// this figure is reported on its own.
        /// </summary>
        [GarroraReportOptions(true, false, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalDRCStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalDRCStoredNativeCurrency
        {
            get
            {
                if (TotalDRCStoredNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalDRCStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalDRCStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalDRCStoredNativeCurrency_CACHED = true;
                }
                return _TotalDRCStoredNativeCurrency;
            }
        }




        /// <summary>
        /// Backing list for EffectiveJobLinkers. Once the flag is set it stays either null or the
        /// same merged list.
        /// </summary>
        List<XVJobLinker>  _EffectiveJobLinkers;
        bool EffectiveJobLinkers_CACHED = false;
        //JobLinkers JobLinkers JobLinkers JobLinkers JobLinkers JobLinkers JobLinkers JobLinkers
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                // The job-derived strings below all read this property, so the merge happens at
                // most once per instance.
                if (EffectiveJobLinkers_CACHED == false)
                {
                    _EffectiveJobLinkers = null;
                    // The result is null only when all three sources are null. If any source is
                    // loaded, the result is a list, which may be empty. Per the dependency
                    // attributes, MYSQL55 fills JobLinkers and MSSQL2016 fills JobLinkers1 and
                    // JobLinkers2. The same pattern is used for the quote, sales order, PO, credit
                    // and project linkers.
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        // A new list is built instead of returning one of the sources, so anything
                        // added to the merged list leaves JobLinkers, JobLinkers1 and JobLinkers2
                        // unchanged.
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        // Sources are merged in the order JobLinkers, JobLinkers1, JobLinkers2.
                        // That order sets the order of joined job numbers and categories.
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
                    // The flag is also set when the result is null, so an instance with no job
                    // sources loaded does not retry the merge.
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Matches ForeignTable against the literal [Invoice] and ForeignID against this ID. The
        /// column order is the reverse of the note and print links, with the table first.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers { get; private set; }

        /// <summary>
        /// Same match against the VJobLinker1 source. The Access dependency attributes point job
        /// columns here.
        /// </summary>
        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers1 { get; private set; }

        /// <summary>
        /// Same match against the VJobLinker2 source. It is also requested under Access.
        /// </summary>
        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers2 { get; private set; }


        /// <summary>
        /// Per the dependency attributes, SQLServer requests JobCategory from JobLinkers and Access
        /// requests it from JobLinkers1 and JobLinkers2. The getter only reads the merged list.
        /// </summary>
        string _JobCategory;
        bool JobCategory_CACHED = false;
        //JobCategory JobCategory JobCategory JobCategory JobCategory JobCategory JobCategory JobCategory JobCategory
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "JobCategory" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "JobCategory" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "JobCategory" })]
        [GarroraReportOptions(true, false, "Job Category")]
        [XGroupable()]
        public string JobCategory
        {
            get
            {
                if (JobCategory_CACHED == false)
                {
                    // With no linkers, or only empty categories, the result is an empty string,
                    // not null.
                    StringBuilder jc = new StringBuilder();
                    if (EffectiveJobLinkers != null)
                    {
                        // Duplicates are kept. Two jobs in the same category give that category
                        // twice, with the separator between.
                        foreach (XVJobLinker o in EffectiveJobLinkers)
                        {
                            // Empty categories are skipped, so the separator never appears at the
                            // start or doubled.
                            if (!String.IsNullOrEmpty(o.JobCategory))
                            {
                                // For jobs in categories A and B, this builds A followed by
                                // MULTIPLE_SEPARATOR and B. The separator is only prepended once
                                // the builder already holds text.
                                jc.Append(jc.Length == 0 ? o.JobCategory : MULTIPLE_SEPARATOR + o.JobCategory);
                            }
                        }
                    }
                    _JobCategory = jc.ToString();
                    JobCategory_CACHED = true;
                }
                return _JobCategory;
            }
        }



        /// <summary>
        /// Backing text for JobNumber. The flag keeps the first joined result.
        /// </summary>
        string _JobNumber;
        bool JobNumber_CACHED = false;
        //JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber JobNumber
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "JobNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "JobNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "JobNumber" })]
        [GarroraReportOptions(true, false, "Job No")]
        [XGroupable()]
        public string JobNumber
        {
            get
            {
                if (JobNumber_CACHED == false)
                {
                    // Same join pattern as JobCategory, but over nullable job numbers. Jobs 101
                    // and 205 give 101, the separator, then 205.
                    StringBuilder jn = new StringBuilder();
                    if (EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker o in EffectiveJobLinkers)
                        {
                            // Jobs with no number are skipped, so they add neither text nor a
                            // separator.
                            if (o.JobNumber.HasValue)
                            {
                                jn.Append(jn.Length == 0 ? o.JobNumber.ToString() : MULTIPLE_SEPARATOR + o.JobNumber.ToString());
                            }
                        }
                    }
                    _JobNumber = jn.ToString();
                    JobNumber_CACHED = true;
                }
                return _JobNumber;
            }
        }

       

        /// <summary>
        /// Backing text for JobNumberPrefixed, built the same way as JobNumber.
        /// </summary>
        string _JobNumberPrefixed;
        bool JobNumberPrefixed_CACHED = false;
        //JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed JobNumberPrefixed
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "JobNumberPrefixed" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "JobNumberPrefixed" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "JobNumberPrefixed" })]
        [GarroraReportOptions(true, false, "Job No (Prefixed)")]
        [XGroupable()]
        public string JobNumberPrefixed
        {
            get
            {
                if (JobNumberPrefixed_CACHED == false)
                {
                    // The same three dependency sources are requested as for JobNumber, but for
                    // the JobNumberPrefixed column.
                    StringBuilder jn = new StringBuilder();
                    if (EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker o in EffectiveJobLinkers)
                        {
                            if (!String.IsNullOrEmpty(o.JobNumberPrefixed))
                            {
                                // ToString on a string returns the same text, so the prefixed
                                // values are joined as they are.
                                jn.Append(jn.Length == 0 ? o.JobNumberPrefixed.ToString() : MULTIPLE_SEPARATOR + o.JobNumberPrefixed.ToString());
                            }
                        }
                    }
                    _JobNumberPrefixed = jn.ToString();
                    JobNumberPrefixed_CACHED = true;
                }
                return _JobNumberPrefixed;
            }
        }




        /// <summary>
        /// Backing text for JobLocationAddressText. It starts empty on the first computation.
        /// </summary>
        string _JobLocationAddressText;
        bool JobLocationAddressText_CACHED = false;
        //JobLocationAddressText JobLocationAddressText JobLocationAddressText JobLocationAddressText JobLocationAddressText JobLocationAddressText
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "LocationAddressOneLine" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "LocationAddressOneLine" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "LocationAddressOneLine" })]
        [GarroraReportOptions(true, false, "Job Address")]
        [XGroupable()]
        public string JobLocationAddressText
        {
            get
            {
                if (JobLocationAddressText_CACHED == false)
                {
                    // Starts empty, so when no job source was loaded at all the text stays empty
                    // rather than showing a count.
                    _JobLocationAddressText = "";
                    if (EffectiveJobLinkers != null)
                    {
                        // A single job shows its address. Any other count, including an empty
                        // list, shows the count instead, for example "(x0)" or "(x3)".
                        if (EffectiveJobLinkers.Count == 1)
                        {
                            _JobLocationAddressText = EffectiveJobLinkers[0].LocationAddressOneLine;
                        }
                        else
                        {
                            _JobLocationAddressText = "(x" + EffectiveJobLinkers.Count.ToString() + ")";
                        }
                    }
                    JobLocationAddressText_CACHED = true;
                }
                return _JobLocationAddressText;
            }
        }

      

        /// <summary>
        /// Backing text for the address-with-description variant. It follows the same
        /// single-or-count rule.
        /// </summary>
        string _JobLocationAddressAndDesc;
        bool JobLocationAddressAndDesc_CACHED = false;
        //JobLocationAddressAndDesc JobLocationAddressAndDesc JobLocationAddressAndDesc JobLocationAddressAndDesc JobLocationAddressAndDesc JobLocationAddressAndDesc JobLocationAddressAndDesc 
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "LocationAddressDescriptionAndAddressOneLine" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "LocationAddressDescriptionAndAddressOneLine" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "LocationAddressDescriptionAndAddressOneLine" })]
        [GarroraReportOptions(true, false, "Job Address (inc. Description)")]
        [XGroupable()]
        public string JobLocationAddressAndDesc
        {
            get
            {
                if (JobLocationAddressAndDesc_CACHED == false)
                {
                    // Empty when no job source was loaded, as with JobLocationAddressText.
                    _JobLocationAddressAndDesc = "";
                    if (EffectiveJobLinkers != null)
                    {
                        // One job gives its combined description and one-line address, while any
                        // other count gives the bracketed count.
                        if (EffectiveJobLinkers.Count == 1)
                        {
                            _JobLocationAddressAndDesc = EffectiveJobLinkers[0].LocationAddressDescriptionAndAddressOneLine;
                        }
                        else
                        {
                            _JobLocationAddressAndDesc = "(x" + EffectiveJobLinkers.Count.ToString() + ")";
                        }
                    }
                    JobLocationAddressAndDesc_CACHED = true;
                }
                return _JobLocationAddressAndDesc;
            }
        }

        /// <summary>
        /// Backing text for the address description variant, with the same single-or-count rule.
        /// </summary>
        string _JobLocationAddressDesc;
        bool JobLocationAddressDesc_CACHED = false;
        //JobLocationAddressDesc JobLocationAddressDesc JobLocationAddressDesc JobLocationAddressDesc JobLocationAddressDesc JobLocationAddressDesc JobLocationAddressDesc
        [XPropertyDependency((eDatabaseType.SQLServer), "JobLinkers", new string[] { "LocationAddressDescription" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers1", new string[] { "LocationAddressDescription" })]
        [XPropertyDependency((eDatabaseType.Access), "JobLinkers2", new string[] { "LocationAddressDescription" })]
        [GarroraReportOptions(true, false, "Job Address Description")]
        [XGroupable()]
        public string JobLocationAddressDesc
        {
            get
            {
                if (JobLocationAddressDesc_CACHED == false)
                {
                    _JobLocationAddressDesc = "";
                    if (EffectiveJobLinkers != null)
                    {
                        if (EffectiveJobLinkers.Count == 1)
                        {
                            _JobLocationAddressDesc = EffectiveJobLinkers[0].LocationAddressDescription;
                        }
                        else
                        {
                            _JobLocationAddressDesc = "(x" + EffectiveJobLinkers.Count.ToString() + ")";
                        }
                    }
                    JobLocationAddressDesc_CACHED = true;
                }
                return _JobLocationAddressDesc;
            }
        }        
        







        /// <summary>
        /// Backing value for QuoteTotalNativeCurrency. It is null when no quote contributed
        /// anything.
        /// </summary>
        decimal? _QuoteTotalNativeCurrency;
        bool QuoteTotalNativeCurrency_CACHED = false;
        //QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID QuoteID
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Quote Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency" })]
        [XPropertyDependency((eDatabaseType.SQLServer), "QuoteLinkers", new string[] { "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID" })]
        [XPropertyDependency((eDatabaseType.Access), "QuoteLinkers1", new string[] { "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID" })]
        [XPropertyDependency((eDatabaseType.Access), "QuoteLinkers2", new string[] { "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID" })]
        public decimal? QuoteTotalNativeCurrency
        {
            get
            {
                if (QuoteTotalNativeCurrency_CACHED == false)
                {
                    // The total stays null until the first quote is counted. An invoice whose
                    // quotes were all skipped or had no total therefore reports null, not 0.
                    decimal? total = null;
                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Quotes without a total are ignored. If no quote has a total, the
                            // result stays null rather than 0.
                            if (ql.QuoteTotal != null)
                            {
                                // The quote is registered inside this loop, so a second linker row
                                // with the same QuoteID reaches the check after the first row has
                                // registered it.
                                int id = ql.QuoteID;

                                // The value name comes from nameof, so the registration key always
                                // equals this property's name.
                                string CUSTOM_VALUE_NAME = nameof(QuoteTotalNativeCurrency);
                                // A quote ID already registered under this value name is skipped
                                // and adds nothing to this invoice's total. Each registered quote
                                // then contributes its converted value once to the custom summary.
                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XQuote), id) == false)
                                {
                                    // A missing quote exchange rate is treated as 1.
                                    decimal exchangeRate = 1;
                                    // The quote's own rate is used when present. Otherwise the
                                    // default of 1 set above is passed to the conversion.
                                    if (ql.QuoteExchangeRate != null)
                                    {
                                        exchangeRate = ql.QuoteExchangeRate.Value;
                                    }

                                    decimal tempQuoteTotal;

                                    // If the quote currency or the default currency is missing,
                                    // the raw quote total is added unconverted.
                                    if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                    {
                                        // Converts from the quote's own currency and rate, not the
                                        // invoice's, into the default currency.
                                        tempQuoteTotal = Utils.ConvertBetweenExchangeRates(ql.QuoteTotal.Value, ql.QuoteCurrency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        tempQuoteTotal = ql.QuoteTotal.Value;
                                    }

                                    // Nullable addition is avoided by checking HasValue first, so
                                    // the first counted quote sets the total rather than adding to
                                    // null.
                                    if (total.HasValue)
                                    {
                                        total = total + tempQuoteTotal;
                                    }
                                    else
                                    {
                                        total = tempQuoteTotal;
                                    }

                                    // Registers the converted amount, so the custom summary
                                    // receives the same figure that was added here, with XInvoice
                                    // and XQuote passed as the two types.
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, tempQuoteTotal, typeof(XInvoice), typeof(XQuote));
                                }
                            }
                        }
                    }
                    // The result is only copied into the backing field after the loop, so a reader
                    // never sees a partial sum.
                    _QuoteTotalNativeCurrency = total;
                    QuoteTotalNativeCurrency_CACHED = true;
                }
                return _QuoteTotalNativeCurrency;
            }
        }


        /// <summary>
        /// Backing list for EffectiveQuoteLinkers. Both quote totals and the day count read it.
        /// </summary>
        List<XVQuoteLinker> _EffectiveQuoteLinkers;
        bool EffectiveQuoteLinkers_CACHED = false;
        //QuoteLinkers QuoteLinkers QuoteLinkers QuoteLinkers QuoteLinkers QuoteLinkers QuoteLinkers QuoteLinkers
        public List<XVQuoteLinker> EffectiveQuoteLinkers
        {
            get
            {
                if (EffectiveQuoteLinkers_CACHED==false)
                {
                    _EffectiveQuoteLinkers = null;
                    // Null only when none of the three quote sources was loaded. A loaded but
                    // empty source still gives an empty list.
                    if (QuoteLinkers != null || QuoteLinkers1 != null|| QuoteLinkers2 != null)
                    {
                        // Merged in the order QuoteLinkers, QuoteLinkers1, QuoteLinkers2. That
                        // order decides which quote's date DaysFromQuoteToInvoice reads when
                        // exactly one exists.
                        _EffectiveQuoteLinkers = new List<XVQuoteLinker>();
                        if (QuoteLinkers != null)
                        {
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers);
                        }
                        if (QuoteLinkers1 != null)
                        {
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers1);
                        }
                        if (QuoteLinkers2 != null)
                        {
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers2);
                        }
                    }
                    EffectiveQuoteLinkers_CACHED = true;
                }
                return _EffectiveQuoteLinkers;
            }
        }

        /// <summary>
        /// Matches the VQuoteLinker source on ForeignTable [Invoice] and ForeignID. It is the
        /// SQLServer source in the dependency attributes.
        /// </summary>
        [XForeignKey("VQuoteLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers { get; private set; }

        /// <summary>
        /// Access source for quotes, with the same match columns.
        /// </summary>
        [XForeignKey("VQuoteLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers1 { get; private set; }

        /// <summary>
        /// Second Access source for quotes, with the same match columns.
        /// </summary>
        [XForeignKey("VQuoteLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers2 { get; private set; }



        /// <summary>
        /// Backing value for SOTotalNativeCurrency. It is null when no sales order contributed
        /// anything.
        /// </summary>
        decimal? _SOTotalNativeCurrency;
        bool SOTotalNativeCurrency_CACHED = false;
        //SOID SOID SOID SOID SOID SOID SOID SOID SOID SOID SOID
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Sales Order Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency" })]
        [XPropertyDependency((eDatabaseType.SQLServer), "SOLinkers", new string[] { "SOTotal", "SOCurrency", "SOExchangeRate", "SOID" })]
        [XPropertyDependency((eDatabaseType.Access), "SOLinkers1", new string[] { "SOTotal", "SOCurrency", "SOExchangeRate", "SOID" })]
        [XPropertyDependency((eDatabaseType.Access), "SOLinkers2", new string[] { "SOTotal", "SOCurrency", "SOExchangeRate", "SOID" })]
        public decimal? SOTotalNativeCurrency
        {
            get
            {
                if (SOTotalNativeCurrency_CACHED == false)
                {
                    // As with the quote total, this stays null until a sales order is counted.
                    decimal? total = null;
                    if (EffectiveSOLinkers != null)
                    {
                        foreach (XVSOLinker so in EffectiveSOLinkers)
                        {
                            if (so.SOTotal != null)
                            {
                                // The sales order ID is the registration key, so repeated rows for
                                // one order within this loop count once.
                                int id = so.SOID;

                                string CUSTOM_VALUE_NAME = nameof(SOTotalNativeCurrency);

                                // This uses the same once-per-ID rule as the quote total, keyed on
                                // the sales order ID.
                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XSalesOrder), id) == false)
                                {
                                    // A missing sales order rate is treated as 1, as for quotes.
                                    decimal exchangeRate = 1;
                                    if (so.SOExchangeRate != null)
                                    {
                                        exchangeRate = so.SOExchangeRate.Value;
                                    }

                                    decimal tempSOTotal;

                                    if (so.SOCurrency != null && DefaultCurrency != null)
                                    {
                                        // Converts from the sales order's own currency and rate
                                        // into the default currency.
                                        tempSOTotal = Utils.ConvertBetweenExchangeRates(so.SOTotal.Value, so.SOCurrency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        tempSOTotal = so.SOTotal.Value;
                                    }

                                    if (total.HasValue)
                                    {
                                        total = total + tempSOTotal;
                                    }
                                    else
                                    {
                                        total = tempSOTotal;
                                    }
                                    // Registers the converted amount, with XInvoice and
                                    // XSalesOrder as the two types.
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, tempSOTotal, typeof(XInvoice), typeof(XSalesOrder));
                                }
                            }
                        }
                    }
                    _SOTotalNativeCurrency = total;
                    SOTotalNativeCurrency_CACHED = true;
                }
                return _SOTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Backing list for EffectiveSOLinkers, built by the same three-source merge.
        /// </summary>
        List<XVSOLinker> _EffectiveSOLinkers;
        bool EffectiveSOLinkers_CACHED = false;
        //SOLinkers SOLinkers SOLinkers SOLinkers SOLinkers SOLinkers SOLinkers SOLinkers SOLinkers
        public List<XVSOLinker> EffectiveSOLinkers
        {
            get
            {
                if (EffectiveSOLinkers_CACHED == false)
                {
                    _EffectiveSOLinkers = null;
                    // Null only when all three sales order sources are null. The merge order is
                    // SOLinkers, SOLinkers1, SOLinkers2.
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

        /// <summary>
        /// Sales order sources follow the same match and the same SQLServer and Access split as the
        /// quote sources.
        /// </summary>
        [XForeignKey("VSOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers { get; private set; }

        [XForeignKey("VSOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers1 { get; private set; }

        [XForeignKey("VSOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVSOLinker> SOLinkers2 { get; private set; }


        /// <summary>
        /// When this is false, TotalSubjectToCommission is 0 whatever the totals are.
        /// </summary>
        [XField("Commissioned")]
        [GarroraReportOptions(true, true, "")]
        public bool Commissioned { get; private set; }



        /// <summary>
        /// Stored in the invoice's currency. It is subtracted from TotalNettStored for commission
        /// and converted on its own for reporting.
        /// </summary>
        [XField("Carriage")]
        public decimal Carriage { get; private set; }


        /// <summary>
        /// Backing value for the converted carriage. It stays 0 without a default currency.
        /// </summary>
        decimal _CarriageNativeCurrency;
        bool CarriageNativeCurrency_CACHED = false;
        [GarroraReportOptions(true, false, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "Carriage", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal CarriageNativeCurrency
        {
            get
            {
                if (CarriageNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        _CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(Carriage, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    CarriageNativeCurrency_CACHED = true;
                }
                return _CarriageNativeCurrency;
            }
        }

        /// <summary>
        /// This is the nett total less carriage when commissioned, and 0 otherwise. For example,
        /// nett 500 with carriage 20 gives 480. The result is in the invoice's currency.
        /// </summary>
        [XPropertyDependency("this", new string[] { "Commissioned", "Carriage", "TotalNettStored" })]
        public decimal TotalSubjectToCommission
        {
            // No cache is used. The result is recomputed from the three stored values on every
            // read.
            get
            {
                if (Commissioned == true)
                {
                    // Nothing clamps the result at 0, so carriage larger than the nett total gives
                    // a negative amount. For example, nett 10 and carriage 15 give -5.
                    return TotalNettStored - Carriage;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Backing value for the converted commission base.
        /// </summary>
        decimal _TotalSubjectToCommissionNativeCurrency;
        bool TotalSubjectToCommissionNativeCurrency_CACHED = false;
        [GarroraReportOptions(true, false, "Subject to commission", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "TotalSubjectToCommission", "CurrencyID", "ExchangeRate", "DefaultCurrency" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalSubjectToCommissionNativeCurrency
        {
            get
            {
                if (TotalSubjectToCommissionNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        // Converts the commission base at the invoice's currency and rate, as for
                        // the other native totals.
                        _TotalSubjectToCommissionNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalSubjectToCommission, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalSubjectToCommissionNativeCurrency_CACHED = true;
                }
                return _TotalSubjectToCommissionNativeCurrency;
            }
        }
     


        /// <summary>
        /// Reads the loaded user's DisplayName. When no user was loaded it gives an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XGroupable()]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        public string CreatedByUserText
        {
            get
            {
                if (CreatedByUser != null)
                {
                    return CreatedByUser.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Joins the user's ID to this invoice's AddedUserID, a column that, like InvoiceAddressID,
        /// appears only in this attribute.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// The attribute limits this property to MYSQL55 databases. It sums CostTotal over the
        /// loaded items, giving 0 when no items are loaded.
        /// </summary>
        [XLimitDatabaseTypes(eDatabaseType.SQLServer)]
        [XPropertyDependency("Items", new string[] { "CostTotal" })]
        public decimal TotalCost
        {
            // The getter uses the fields declared just after the property. C# allows fields to be
            // declared in any order within a class.
            get
            {
                if (TotalCost_CACHED == false)
                {
                    // Reset to 0 before summing, so the first computation starts from zero rather
                    // than from any earlier value.
                    _TotalCost = 0;
                    if (Items != null)
                    {
                        foreach (XInvoiceItem o in Items)
                        {
                            // Each item's CostTotal is added as a decimal, so the sum itself
                            // introduces no binary rounding.
                            _TotalCost = _TotalCost + o.CostTotal;
                        }
                    }
                    TotalCost_CACHED = true;
                }
                return _TotalCost;
            }
        }

        /// <summary>
        /// Backing value and flag for TotalCost, followed by the pair for its converted form.
        /// </summary>
        decimal _TotalCost;
        bool TotalCost_CACHED = false;
        decimal _TotalCostNativeCurrency;
        bool TotalCostNativeCurrency_CACHED = false;
        //TotalCost TotalCost TotalCost TotalCost TotalCost TotalCost TotalCost TotalCost
        [GarroraReportOptions(true, true, "Total Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalCost", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalCostNativeCurrency
        {
            // Converts the summed item cost with the invoice's currency and rate into the default
            // currency, staying 0 without one.
            get
            {
                if (TotalCostNativeCurrency_CACHED == false)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalCostNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalCost, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalCostNativeCurrency_CACHED = true;
                }
                return _TotalCostNativeCurrency;
            }
        }


        /// <summary>
        /// Print records use the same ForeignID and ForeignTable match as notes, with the bracketed
        /// [Invoice] literal.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Invoice]", eXReadOption.Active)]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Flag and backing value for IsPrinted. The value stays false unless print records were
        /// loaded.
        /// </summary>
        bool IsPrinted_CACHED = false;
        bool _IsPrinted;
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable()]
        public bool IsPrinted
        {
            get
            {
                if (IsPrinted_CACHED==false)
                {
                    // When print records are not loaded, IsPrinted, IsEmailed and IsPDF stay
                    // false.
                    if (PrintRecords != null)
                    {
                        // Find returns the first record with the Printed type, or null. Comparing
                        // that result with null turns it into a bool.
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// Flag and backing value for IsEmailed.
        /// </summary>
        bool IsEmailed_CACHED = false;
        bool _IsEmailed;
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable()]
        public bool IsEmailed
        {
            get
            {
                if (IsEmailed_CACHED==false)
                {
                    if (PrintRecords != null)
                    {
                        // Only the PdfAndEmailed type counts as emailed. No other record type is
                        // checked.
                        _IsEmailed = (PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null);
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// Flag and backing value for IsPDF. This flag is not marked groupable, unlike IsPrinted
        /// and IsEmailed.
        /// </summary>
        bool IsPDF_CACHED = false;
        bool _IsPDF;
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                if (IsPDF_CACHED == false)
                {
                    if (PrintRecords != null)
                    {
                        // Both PDF record types count as PDF.
                        _IsPDF = (PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Pdf || o.PrintRecordType == TPrintRecordType.Pdf) != null);
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }


        /// <summary>
        /// Item groups use the same ForeignID and ForeignTable match with [Invoice]. Their Qty and
        /// Description columns are requested through the two dummy properties below.
        /// </summary>
        [XForeignKey("ItemGroup", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Invoice]", eXReadOption.Active)]
        public List<XItemGroup> ItemGroups { get; private set; }



        /// <summary>
        /// This getter always returns 0. The property exists only so its dependency attribute
        /// forces the item group columns to load. The same applies to ItemGroups_Desc and
        /// POLinkers_POID.
        /// </summary>
        [XPropertyDependency("ItemGroups", new string[] { "Qty" })]
        public int ItemGroups_Qty
        {
            // Obsolete with false as its second argument produces a compiler warning, not an
            // error, for any code that reads this getter.
            [Obsolete("This property does not exist! It is used to force the load of another table!", false)]
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Same dummy pattern as ItemGroups_Qty, requesting the Description column.
        /// </summary>
        [XPropertyDependency("ItemGroups", new string[] { "Description" })]
        public int ItemGroups_Desc
        {
            [Obsolete("This property does not exist! It is used to force the load of another table!", false)]
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Items are matched by their InvoiceID against this ID. This is the reverse direction from
        /// the address, company and user links, which match their own ID against a column here.
        /// </summary>
        [XForeignKey("InvoiceItem", "InvoiceID", "ID", eXReadOption.Active)]
        public List<XInvoiceItem> Items { get; private set; }

        /// <summary>
        /// Requests POID from POLinkers under SQLServer and from POLinkers1 and POLinkers2 under
        /// Access.
        /// </summary>
        [XPropertyDependency((eDatabaseType.SQLServer), "POLinkers", new string[] { "POID" })]
        [XPropertyDependency((eDatabaseType.Access), "POLinkers1", new string[] { "POID" })]
        [XPropertyDependency((eDatabaseType.Access), "POLinkers2", new string[] { "POID" })]
        public int POLinkers_POID
        {
            [Obsolete("This property does not exist! It is used to force the load of another table!", false)]
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Backing list for EffectivePOLinkers, built by the same three-source merge.
        /// </summary>
        List<XVPOLinker> _EffectivePOLinkers;
        bool EffectivePOLinkers_CACHED = false;
        //POLinkers POLinkers POLinkers POLinkers POLinkers POLinkers POLinkers POLinkers 
        public List<XVPOLinker> EffectivePOLinkers
        {
            get
            {
                if (EffectivePOLinkers_CACHED == false)
                {
                    _EffectivePOLinkers = null;
                    // Null only when all three PO sources are null. The merge order is POLinkers,
                    // POLinkers1, POLinkers2.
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
        /// PO sources follow the same match and the same database split as the other linker
        /// sources.
        /// </summary>
        [XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers { get; private set; }

        [XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers1 { get; private set; }

        [XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPOLinker> POLinkers2 { get; private set; }


        /// <summary>
        /// Backing text for PONumber, joined with MULTIPLE_SEPARATOR like the job numbers.
        /// </summary>
        string _PONumber;
        bool PONumber_CACHED = false;
        //PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber PONumber
        [GarroraReportOptions(true, false, "PO No")]
        [XGroupable()]
        [XPropertyDependency((eDatabaseType.SQLServer), "POLinkers", new string[] { "PONumber" })]
        [XPropertyDependency((eDatabaseType.Access), "POLinkers1", new string[] { "PONumber" })]
        [XPropertyDependency((eDatabaseType.Access), "POLinkers2", new string[] { "PONumber" })]
        public string PONumber
        {
            get
            {
                if (PONumber_CACHED == false)
                {
                    StringBuilder pn = new StringBuilder();
                    if (EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker o in EffectivePOLinkers)
                        {
                            // PO linkers with no number are skipped, so they add neither text nor
                            // a separator.
                            if (o.PONumber.HasValue)
                            {
                                pn.Append(pn.Length == 0 ? o.PONumber.ToString() : MULTIPLE_SEPARATOR + o.PONumber.ToString());
                            }
                        }
                    }
                    _PONumber = pn.ToString();
                    PONumber_CACHED = true;
                }
                return _PONumber;
            }
        }


        /// <summary>
        /// Backing list for EffectiveCreditLinkers. All six credit-derived properties read it.
        /// </summary>
        List<XVCreditLinker> _EffectiveCreditLinkers;
        bool EffectiveCreditLinkers_CACHED = false;
        //CreditLinkers CreditLinkers CreditLinkers CreditLinkers CreditLinkers CreditLinkers CreditLinkers CreditLinkers 
        public List<XVCreditLinker> EffectiveCreditLinkers
        {
            get
            {
                if (EffectiveCreditLinkers_CACHED == false)
                {
                    _EffectiveCreditLinkers = null;
                    // Null only when all three credit sources are null. The merge order is
                    // CreditLinkers, CreditLinkers1, CreditLinkers2.
                    if (CreditLinkers != null || CreditLinkers1 != null || CreditLinkers2 != null)
                    {
                        _EffectiveCreditLinkers = new List<XVCreditLinker>();
                        if (CreditLinkers != null)
                        {
                            _EffectiveCreditLinkers.AddRange(CreditLinkers);
                        }
                        if (CreditLinkers1 != null)
                        {
                            _EffectiveCreditLinkers.AddRange(CreditLinkers1);
                        }
                        if (CreditLinkers2 != null)
                        {
                            _EffectiveCreditLinkers.AddRange(CreditLinkers2);
                        }
                    }
                    EffectiveCreditLinkers_CACHED = true;
                }
                return _EffectiveCreditLinkers;
            }
        }


        /// <summary>
        /// Credit sources follow the same match and database split as the other linker sources.
        /// </summary>
        [XForeignKey("VCreditLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVCreditLinker> CreditLinkers { get; private set; }

        [XForeignKey("VCreditLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVCreditLinker> CreditLinkers1 { get; private set; }

        [XForeignKey("VCreditLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVCreditLinker> CreditLinkers2 { get; private set; }


        /// <summary>
        /// Sums each credit's own native nett figure as the linker supplies it. Unlike the quote
        /// and sales order totals, no conversion happens here.
        /// </summary>
        decimal? _CreditTotalNettNativeCurrency;
        bool CreditTotalNettNativeCurrency_CACHED = false;
        //CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency 
        //CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency CreditTotalNettNativeCurrency
        [GarroraReportOptions(true, false, "Credit Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "TotalNettStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "TotalNettStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "TotalNettStoredNativeCurrency", "CreditID" })]
        public decimal? CreditTotalNettNativeCurrency
        {
            get
            {
                if (CreditTotalNettNativeCurrency_CACHED == false)
                {
                    _CreditTotalNettNativeCurrency = null;
                    // When no credit source was loaded, the value stays null and the flag is still
                    // set.
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Credits without a native nett value are skipped. Each credit ID is
                            // added at most once per value name, as with the quote total.
                            if (cl.TotalNettStoredNativeCurrency != null)
                            {
                                int id = cl.CreditID;

                                // Each of the five credit totals registers under its own nameof
                                // key, so one credit ID is checked separately for each total.
                                string CUSTOM_VALUE_NAME = nameof(CreditTotalNettNativeCurrency);
                                
                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XCredit), id) == false)
                                {
                                    decimal value = cl.TotalNettStoredNativeCurrency.Value;
                                    // The sum is kept in the backing field itself, but it still
                                    // stays null until the first counted credit.
                                    if (_CreditTotalNettNativeCurrency != null)
                                    {
                                        _CreditTotalNettNativeCurrency = _CreditTotalNettNativeCurrency + value;
                                    }
                                    else
                                    {
                                        _CreditTotalNettNativeCurrency = value;
                                    }

                                    // Registers the same unconverted native value that was added
                                    // here, with XInvoice and XCredit as the two types.
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, value, typeof(XInvoice), typeof(XCredit));
                                }                                
                            }
                        }
                    }
                    CreditTotalNettNativeCurrency_CACHED = true;
                }
                return _CreditTotalNettNativeCurrency;
            }
        }


        /// <summary>
        /// Backing text for CreditNumbers, joined with MULTIPLE_SEPARATOR in merge order.
        /// </summary>
        string _CreditNumbers;
        bool CreditNumbers_CACHED = false;
        //CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers
        //CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers CreditNumbers 
        [GarroraReportOptions(true, false, "Credit No/s")]
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "CreditNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "CreditNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "CreditNumber" })]
        public string CreditNumbers
        {
            get
            {
                if (CreditNumbers_CACHED == false)
                {
                    // An empty string results when no credit source was loaded or the merged list
                    // is empty.
                    StringBuilder cns = new StringBuilder();
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Every linked credit is appended, even one with an empty number. This
                            // differs from the job and PO lists, which skip missing values.
                            if (cns.Length == 0)
                            {
                                cns.Append(cl.CreditNumber);
                            }
                            else
                            {
                                cns.Append(MULTIPLE_SEPARATOR + cl.CreditNumber);
                            }
                        }
                    }
                    _CreditNumbers = cns.ToString();
                    CreditNumbers_CACHED = true;
                }
                return _CreditNumbers;
            }
        }

        /// <summary>
        /// Adds each credit's TotalNettStored as given, with no currency conversion. It has no
        /// report options attribute, unlike the native-currency credit totals.
        /// </summary>
        decimal? _CreditTotalNett;
        bool CreditTotalNett_CACHED = false;
        //CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett 
        //CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett CreditTotalNett 
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "TotalNettStored", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "TotalNettStored", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "TotalNettStored", "CreditID" })]
        public decimal? CreditTotalNett
        {
            get
            {
                if (CreditTotalNett_CACHED == false)
                {
                    _CreditTotalNett = null;
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Credits without a stored nett value are skipped and not registered.
                            if (cl.TotalNettStored != null)
                            {
                                int id = cl.CreditID;

                                string CUSTOM_VALUE_NAME = nameof(CreditTotalNett);

                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XCredit), id) == false)
                                {
                                    decimal value = cl.TotalNettStored.Value;
                                    if (_CreditTotalNett != null)
                                    {
                                        _CreditTotalNett = _CreditTotalNett + value;
                                    }
                                    else
                                    {
                                        _CreditTotalNett = value;
                                    }
                                    // Registers under the CreditTotalNett key, separate from the
                                    // native nett key used above.
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, value, typeof(XInvoice), typeof(XCredit));
                                }                                
                            }
                        }
                    }
                    CreditTotalNett_CACHED = true;
                }
                return _CreditTotalNett;
            }
        }

        //CreditMaxDate CreditMaxDate CreditMaxDate CreditMaxDate CreditMaxDate CreditMaxDate CreditMaxDate
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "CreditDate" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "CreditDate" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "CreditDate" })]
        public DateTime? CreditMaxDate
        {
            // No cache is used, so Max runs over the merged list on every read.
            get
            {
                // An empty list returns null here. This also keeps Max from being called on an
                // empty sequence, which would throw for a non-nullable DateTime.
                if (EffectiveCreditLinkers != null && EffectiveCreditLinkers.Count > 0)
                {
                    // A credit with no date counts as DateTime.MinValue. If no linked credit has a
                    // date, the result is MinValue rather than null.
                    return EffectiveCreditLinkers.Max(o => o.CreditDate ?? DateTime.MinValue);
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Backing value for CreditTotalGross, which sums stored gross values without conversion.
        /// </summary>
        decimal? _CreditTotalGross;
        bool CreditTotalGross_CACHED = false;
        //CreditTotalGross CreditTotalGross CreditTotalGross CreditTotalGross CreditTotalGross CreditTotalGross CreditTotalGross
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "TotalGrossStored", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "TotalGrossStored", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "TotalGrossStored", "CreditID" })]
        public decimal? CreditTotalGross
        {
            get
            {
                if (CreditTotalGross_CACHED == false)
                {
                    _CreditTotalGross = null;
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Credits without a stored gross value are skipped and add nothing to
                            // the total or the registry.
                            if (cl.TotalGrossStored != null)
                            {
                                int id = cl.CreditID;

                                string CUSTOM_VALUE_NAME = nameof(CreditTotalGross);

                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XCredit), id) == false)
                                {
                                    decimal value = cl.TotalGrossStored.Value;
                                    if (_CreditTotalGross != null)
                                    {
                                        _CreditTotalGross = _CreditTotalGross + value;
                                    }
                                    else
                                    {
                                        _CreditTotalGross = value;
                                    }
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, value, typeof(XInvoice), typeof(XCredit));
                                }                                
                            }
                        }
                    }
                    CreditTotalGross_CACHED = true;
                }
                return _CreditTotalGross;
            }
        }


        /// <summary>
        /// Backing text for CreditIDs.
        /// </summary>
        string _CreditIDs;
        bool CreditIDs_CACHED = false;
        //CreditIDs CreditIDs CreditIDs CreditIDs CreditIDs CreditIDs CreditIDs CreditIDs 
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "CreditID" })]
        public string CreditIDs
        {
            get
            {
                if (CreditIDs_CACHED == false)
                {
                    StringBuilder ids = new StringBuilder();
                    if (EffectiveCreditLinkers != null)
                    {
                        // Every merged credit's ID is written, so a credit linked through more
                        // than one source appears more than once.
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // The IDs are joined with a plain comma, not MULTIPLE_SEPARATOR,
                            // giving for example "12,15".
                            ids.Append(ids.Length == 0 ? cl.CreditID.ToString() : "," + cl.CreditID.ToString());
                        }
                    }
                    // An empty string results when there are no credits. There is no trailing
                    // comma, because a comma is only written before the second and later IDs.
                    _CreditIDs = ids.ToString();
                    CreditIDs_CACHED = true;
                }
                return _CreditIDs;
            }
        }

        /// <summary>
        /// Backing value for the native gross credit total, summed like the native nett total.
        /// </summary>
        decimal? _CreditTotalGrossNativeCurrency;
        bool CreditTotalGrossNativeCurrency_CACHED = false;
        //CreditTotalGrossNativeCurrency CreditTotalGrossNativeCurrency CreditTotalGrossNativeCurrency CreditTotalGrossNativeCurrency CreditTotalGrossNativeCurrency
        [GarroraReportOptions(true, false, "Credit Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "TotalGrossStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "TotalGrossStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "TotalGrossStoredNativeCurrency", "CreditID" })]
        public decimal? CreditTotalGrossNativeCurrency
        {
            get
            {
                if (CreditTotalGrossNativeCurrency_CACHED == false)
                {
                    _CreditTotalGrossNativeCurrency = null;
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Skips credits with no native gross value. Each remaining ID is
                            // checked under the CreditTotalGrossNativeCurrency key.
                            if (cl.TotalGrossStoredNativeCurrency != null)
                            {
                                int id = cl.CreditID;

                                string CUSTOM_VALUE_NAME = nameof(CreditTotalGrossNativeCurrency);

                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XCredit), id) == false)
                                {
                                    decimal value = cl.TotalGrossStoredNativeCurrency.Value;
                                    if (_CreditTotalGrossNativeCurrency != null)
                                    {
                                        _CreditTotalGrossNativeCurrency = _CreditTotalGrossNativeCurrency + value;
                                    }
                                    else
                                    {
                                        _CreditTotalGrossNativeCurrency = value;
                                    }
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, value, typeof(XInvoice), typeof(XCredit));
                                }                                
                            }
                        }
                    }
                    CreditTotalGrossNativeCurrency_CACHED = true;
                }
                return _CreditTotalGrossNativeCurrency;
            }
        }

        /// <summary>
        /// Backing value for the native tax credit total. The banner above names
        /// TotalTaxStoredNativeCurrency, but this sum is kept apart from the invoice's own
        /// converted tax.
        /// </summary>
        decimal? _CreditTotalTaxNativeCurrency;
        bool CreditTotalTaxNativeCurrency_CACHED = false;
        //TotalTaxStoredNativeCurrency TotalTaxStoredNativeCurrency TotalTaxStoredNativeCurrency TotalTaxStoredNativeCurrency TotalTaxStoredNativeCurrency
        [GarroraReportOptions(true, false, "Credit Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency((eDatabaseType.SQLServer), "CreditLinkers", new string[] { "TotalTaxStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers1", new string[] { "TotalTaxStoredNativeCurrency", "CreditID" })]
        [XPropertyDependency((eDatabaseType.Access), "CreditLinkers2", new string[] { "TotalTaxStoredNativeCurrency", "CreditID" })]
        public decimal? CreditTotalTaxNativeCurrency
        {
            get
            {
                if (CreditTotalTaxNativeCurrency_CACHED == false)
                {
                    _CreditTotalTaxNativeCurrency = null;
                    if (EffectiveCreditLinkers != null)
                    {
                        foreach (XVCreditLinker cl in EffectiveCreditLinkers)
                        {
                            // Skips credits with no native tax value, then applies the same
                            // once-per-ID check under its own key.
                            if (cl.TotalTaxStoredNativeCurrency != null)
                            {
                                int id = cl.CreditID;

                                string CUSTOM_VALUE_NAME = nameof(CreditTotalTaxNativeCurrency);

                                if (CustomValueRegistered(CUSTOM_VALUE_NAME, typeof(XCredit), id) == false)
                                {
                                    decimal value = cl.TotalTaxStoredNativeCurrency.Value;
                                    if (_CreditTotalTaxNativeCurrency != null)
                                    {
                                        _CreditTotalTaxNativeCurrency = _CreditTotalTaxNativeCurrency + value;
                                    }
                                    else
                                    {
                                        _CreditTotalTaxNativeCurrency = value;                                        
                                    }
                                    RegisterCustomTotalValue(CUSTOM_VALUE_NAME, id, value, typeof(XInvoice), typeof(XCredit));
                                }                                
                            }
                        }
                    }
                    CreditTotalTaxNativeCurrency_CACHED = true;
                }
                return _CreditTotalTaxNativeCurrency;
            }
        }




        /// <summary>
        /// Backing text for ProjectNumber, joined with MULTIPLE_SEPARATOR like the job and PO
        /// numbers.
        /// </summary>
        string _ProjectNumber;
        bool ProjectNumber_CACHED = false;
        //ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber ProjectNumber
        [XPropertyDependency((eDatabaseType.SQLServer), "ProjectLinkers", new string[] { "ProjectNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "ProjectLinkers1", new string[] { "ProjectNumber" })]
        [XPropertyDependency((eDatabaseType.Access), "ProjectLinkers2", new string[] { "ProjectNumber" })]
        [GarroraReportOptions(true, false, "Project No")]
        [XGroupable()]
        public string ProjectNumber
        {
            get
            {
                if (ProjectNumber_CACHED == false)
                {
                    StringBuilder pn = new StringBuilder();
                    if (EffectiveProjectLinkers != null)
                    {
                        foreach (XVProjectLinker pl in EffectiveProjectLinkers)
                        {
                            // Projects with no number are skipped.
                            if (pl.ProjectNumber.HasValue)
                            {
                                pn.Append(pn.Length == 0 ? pl.ProjectNumber.ToString() : MULTIPLE_SEPARATOR + pl.ProjectNumber.ToString());
                            }
                        }
                    }
                    _ProjectNumber = pn.ToString();
                    ProjectNumber_CACHED = true;
                }
                return _ProjectNumber;
            }
        }

        /// <summary>
        /// Backing list for EffectiveProjectLinkers, built by the same three-source merge.
        /// </summary>
        List<XVProjectLinker> _EffectiveProjectLinkers;
        bool EffectiveProjectLinkers_CACHED = false;
        //ProjectLinkers ProjectLinkers ProjectLinkers ProjectLinkers ProjectLinkers ProjectLinkers ProjectLinkers ProjectLinkers 
        public List<XVProjectLinker> EffectiveProjectLinkers
        {
            get
            {
                if (EffectiveProjectLinkers_CACHED == false)
                {
                    _EffectiveProjectLinkers = null;
                    // Null only when all three project sources are null. The merge order is
                    // ProjectLinkers, ProjectLinkers1, ProjectLinkers2.
                    if (ProjectLinkers != null || ProjectLinkers1 != null || ProjectLinkers2 != null)
                    {
                        _EffectiveProjectLinkers = new List<XVProjectLinker>();
                        if (ProjectLinkers != null)
                        {
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers);
                        }
                        if (ProjectLinkers1 != null)
                        {
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers1);
                        }
                        if (ProjectLinkers2 != null)
                        {
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers2);
                        }
                    }
                    EffectiveProjectLinkers_CACHED = true;
                }
                return _EffectiveProjectLinkers;
            }
        }

        /// <summary>
        /// Project sources follow the same match and database split as the other linker sources.
        /// </summary>
        [XForeignKey("VProjectLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVProjectLinker> ProjectLinkers { get; private set; }

        [XForeignKey("VProjectLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVProjectLinker> ProjectLinkers1 { get; private set; }

        [XForeignKey("VProjectLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Invoice]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVProjectLinker> ProjectLinkers2 { get; private set; }



        /// <summary>
        /// Receives a path and an XStuff, and passes both unchanged to every read, naming one
        /// target property for each call.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each name must match a property name on this class, because the linked rows are read
            // into the property with that name.
            ReadList<XInvoice, XInvoiceItem>(path, stuff, "Items");
            // ItemGroups is read here, while the column choice for it comes from the dummy
            // ItemGroups_Qty and ItemGroups_Desc dependencies.
            ReadList<XInvoice, XItemGroup>(path, stuff, "ItemGroups");
            ReadList<XInvoice, XClassificationLink>(path, stuff, "ClassificationLinks");
            // Company, CreatedByUser, Address and DeliveryAddress hold single records and use
            // ReadSingleton. Everything else here is a list read with ReadList.
            ReadSingleton<XInvoice, XCompany>(path, stuff, "Company");
            ReadSingleton<XInvoice, XUser>(path, stuff, "CreatedByUser");
            ReadList<XInvoice, XPrintRecord>(path, stuff, "PrintRecords");

            ReadSingleton<XInvoice, XAddress>(path, stuff, "Address");
            ReadSingleton<XInvoice, XAddress>(path, stuff, "DeliveryAddress");

            // All three variants are read, so whichever the database type filled becomes available
            // to the Effective* merges.
            ReadList<XInvoice, XVJobLinker>(path, stuff, "JobLinkers");
            // The Access-side job sources are read as well as JobLinkers. These calls are
            // identical apart from the property name.
            ReadList<XInvoice, XVJobLinker>(path, stuff, "JobLinkers1");
            ReadList<XInvoice, XVJobLinker>(path, stuff, "JobLinkers2");

            ReadList<XInvoice, XVQuoteLinker>(path, stuff, "QuoteLinkers");
            ReadList<XInvoice, XVQuoteLinker>(path, stuff, "QuoteLinkers1");
            ReadList<XInvoice, XVQuoteLinker>(path, stuff, "QuoteLinkers2");

            ReadList<XInvoice, XVSOLinker>(path, stuff, "SOLinkers");
            ReadList<XInvoice, XVSOLinker>(path, stuff, "SOLinkers1");
            ReadList<XInvoice, XVSOLinker>(path, stuff, "SOLinkers2");

            ReadList<XInvoice, XVPOLinker>(path, stuff, "POLinkers");
            ReadList<XInvoice, XVPOLinker>(path, stuff, "POLinkers1");
            ReadList<XInvoice, XVPOLinker>(path, stuff, "POLinkers2");

            ReadList<XInvoice, XVCreditLinker>(path, stuff, "CreditLinkers");
            ReadList<XInvoice, XVCreditLinker>(path, stuff, "CreditLinkers1");
            ReadList<XInvoice, XVCreditLinker>(path, stuff, "CreditLinkers2");

            ReadList<XInvoice, XVProjectLinker>(path, stuff, "ProjectLinkers");
            ReadList<XInvoice, XVProjectLinker>(path, stuff, "ProjectLinkers1");
            ReadList<XInvoice, XVProjectLinker>(path, stuff, "ProjectLinkers2");
            // Notes_FORPRELOAD is read rather than Notes. Notes, Currency,
            // InvoiceCategoryClassification and DefaultCurrency come from their precached
            // attributes, not from this method.
            ReadList<XInvoice, XNote>(path, stuff, "Notes_FORPRELOAD");
        }

        /// <summary>
        /// Walks only the non-base field items the caller passes in and reads each column by
        /// ordinal rather than by name. XAssignValue gets the property's current value alongside
        /// the raw column value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each case matches an XField column name. Columns not listed here are ignored.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Matching is on the column name. For the totals this differs from the property
                // name: TotalNett goes to TotalNettStored, TotalTax to TotalTaxStored and TotalDRC
                // to TotalDRCStored.
                switch (fi.FieldName)
                {
                    case "InvoiceNumber":
                        // Each case assigns only its own property, so the order of columns in the
                        // reader does not matter.
                        InvoiceNumber = XAssignValue(InvoiceNumber, dr[fi.Ordinal]);
                        break;
                    case "CurrencyID":
                        CurrencyID = XAssignValue(CurrencyID, dr[fi.Ordinal]);
                        break;
                    case "ExchangeRate":
                        ExchangeRate = XAssignValue(ExchangeRate, dr[fi.Ordinal]);
                        break;
                    case "TotalNett":
                        // Loading this column does not clear TotalNettStoredNativeCurrency,
                        // TotalGrossStored's converted form or any other cached value that depends
                        // on it.
                        TotalNettStored = XAssignValue(TotalNettStored, dr[fi.Ordinal]);
                        break;
                    case "TotalTax":
                        TotalTaxStored = XAssignValue(TotalTaxStored, dr[fi.Ordinal]);
                        break;
                    case "InvoiceDate":
                        InvoiceDate = XAssignValue(InvoiceDate, dr[fi.Ordinal]);
                        break;
                    case "DueByDate":
                        DueByDate = XAssignValue(DueByDate, dr[fi.Ordinal]);
                        break;
                    case "CompanyID":
                        CompanyID = XAssignValue(CompanyID, dr[fi.Ordinal]);
                        break;
                    case "Paid":
                        Paid = XAssignValue(Paid, dr[fi.Ordinal]);
                        break;
                    case "Prefix":
                        Prefix = XAssignValue(Prefix, dr[fi.Ordinal]);
                        break;
                    case "AccountsDescription":
                        AccountsDescription = XAssignValue(AccountsDescription, dr[fi.Ordinal]);
                        break;
                    case "InvoiceCategoryClassificationID":
                        InvoiceCategoryClassificationID = XAssignValue(InvoiceCategoryClassificationID, dr[fi.Ordinal]);
                        break;
                    case "PaidDate":
                        PaidDate = XAssignValue(PaidDate, dr[fi.Ordinal]);
                        break;
                    case "PostedAccounts":
                        // The column is read as an int. PostedAccounts turns it into a bool.
                        PostedAccounts_int = XAssignValue(PostedAccounts_int, dr[fi.Ordinal]);
                        break;
                    case "PostedAccountsDate":
                        PostedAccountsDate = XAssignValue(PostedAccountsDate, dr[fi.Ordinal]);
                        break;
                    case "Terms":
                        Terms = XAssignValue(Terms, dr[fi.Ordinal]);
                        break;
                    case "OrderReference":
                        OrderReference = XAssignValue(OrderReference, dr[fi.Ordinal]);
                        break;
                    case "DespatchDate":
                        DespatchDate = XAssignValue(DespatchDate, dr[fi.Ordinal]);
                        break;
                    case "Commissioned":
                        // Commissioned and Carriage are loaded independently.
                        // TotalSubjectToCommission combines them only when read.
                        Commissioned = XAssignValue(Commissioned, dr[fi.Ordinal]);
                        break;
                    case "Carriage":
                        Carriage = XAssignValue(Carriage, dr[fi.Ordinal]);
                        break;
                    case "InvoiceReference":
                        InvoiceReference = XAssignValue(InvoiceReference, dr[fi.Ordinal]);
                        break;
                    case "TotalDRC":
                        TotalDRCStored = XAssignValue(TotalDRCStored, dr[fi.Ordinal]);
                        break;
                    default:
                        break;
                }
            }
        }




        //SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH 
        //SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH 

        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, int? companyID)
        {
            // The outer group joins its parts with AND. It may hold a date sub-group, a customer
            // item, both, or a match-all item when neither was added.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            // When showAll is false, both date bounds are inclusive and are ANDed together.
            if (!showAll)
            {
                // The two bounds sit in their own AND sub-group, so they stay together as one
                // entry inside the outer group.
                TSearchCriteriaGroup dateRange = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                // No time adjustment is made, so fromDate and toDate are used exactly as passed,
                // including any time of day they carry.
                dateRange.Items.Add(new TSearchCriteriaItem("Invoice Date|(datetime)|Invoice|InvoiceDate", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                dateRange.Items.Add(new TSearchCriteriaItem("Invoice Date|(datetime)|Invoice|InvoiceDate", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));
                searchCriteriaGroup.Items.Add(dateRange);
            }

            // A null companyID adds no filter. Any non-null value, including 0, adds an equality
            // test on CompanyID.
            if (companyID != null)
            {
                // The nullable is cast to a plain int, so the criteria item holds an int value
                // rather than a nullable one.
                searchCriteriaGroup.Items.Add(new TSearchCriteriaItem("Customer|(int)|Invoice|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, (int)companyID));
            }

            // A group with no criteria gets a MAGIC_ALL item instead, so the search matches every
            // invoice rather than being left empty.
            if (searchCriteriaGroup.Items.Count == 0)
            {
                searchCriteriaGroup.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }

            // The returned group always has at least one item, because of the match-all fallback
            // just above.
            return searchCriteriaGroup;
        }


        //SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH 
        //SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH SEARCH 
    }
}
