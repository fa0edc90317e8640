/*
 * Read-only row shared by sales invoices and credits, extending IHasClassifications, whose members
 * carry GarroraReportOptions attributes giving a caption and, on money columns, a display format,
 * summary type, usage and alignment.
 */
using System;
using System.Linq;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface ISalesInvoiceOrCredit : IHasClassifications
    {
        /// <summary>
        /// ID, AccountsDescription and Carriage carry no attribute, so they have no caption of
        /// their own here.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// IsEmailed and IsPrinted match IPrintable by name, but this interface does not extend
        /// IPrintable.
        /// </summary>
        [GarroraReportOptions(true, false, "Emailed")]
        bool IsEmailed { get; }

        [GarroraReportOptions(true, true, "Type")]
        string SalesInvoiceOrCredit_Type { get; }

        /// <summary>
        /// Number and Paid have attributes without a caption argument.
        /// </summary>
        [GarroraReportOptions(true, false)]
        int Number { get; }

        [GarroraReportOptions(true, true, "Number and Prefix")]
        string NumberAndPrefix { get; }

        [GarroraReportOptions(true, true, "Date")]
        DateTime InvoiceCreditDate { get; }

        [GarroraReportOptions(true, true, "Invoice Reference")]
        string InvoiceReference { get; }

        /// <summary>
        /// The nett, tax and gross totals and the native-currency carriage are the only members
        /// with the Money format and Sum summary.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal TotalNettStoredNativeCurrency_ForInvoiceCreditList { get; }

        [GarroraReportOptions(true, true, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal TotalTaxStoredNativeCurrency_ForInvoiceCreditList { get; }

        [GarroraReportOptions(true, true, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal TotalGrossStoredNativeCurrency_ForInvoiceCreditList { get; }

        [GarroraReportOptions(true, true, "Customer")]
        string CompanyName { get; }

        /// <summary>
        /// A decimal amount, but its attribute has no Money format or Sum summary.
        /// </summary>
        [GarroraReportOptions(true, false, "Subject to Commission")]
        decimal TotalSubjectToCommissionNativeCurrency { get; }

        [GarroraReportOptions(true, false, "Printed")]
        bool IsPrinted { get; }

        [GarroraReportOptions(true, false, "Posted Accounts")]
        bool PostedAccounts { get; }

        [GarroraReportOptions(true, true, "Category")]
        string InvoiceCategoryText { get; }

        [GarroraReportOptions(true, false, "Account Manager")]
        string CompanyAccountManager_PRELOAD { get; }

        /// <summary>
        /// Posted, despatch and paid dates are nullable, unlike InvoiceCreditDate.
        /// </summary>
        [GarroraReportOptions(true, false, "Posted Accounts Date")]
        DateTime? PostedAccountsDate { get; }

        [GarroraReportOptions(true, false, "Despatch Date")]
        DateTime? DespatchDate { get; }

        /// <summary>
        /// A nullable int, so an entry can have no terms value.
        /// </summary>
        [GarroraReportOptions(true, false, "Terms")]
        int? TermsForInvoiceCreditList { get; }
        string AccountsDescription { get; }

        [GarroraReportOptions(true, true)]
        bool Paid { get; }

        [GarroraReportOptions(true, true, "Paid Date")]
        DateTime? PaidDate { get; }

        [GarroraReportOptions(true, false, "Created By")]
        string CreatedByUserName { get; }

        [GarroraReportOptions(true, true, "Order Ref")]
        string OrderReference { get; }

        /// <summary>
        /// No attribute here; only CarriageNativeCurrency below is attributed.
        /// </summary>
        decimal Carriage { get; }

        [GarroraReportOptions(true, false, "Carriage (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal CarriageNativeCurrency { get; }

        [GarroraReportOptions(true, false, "Job Number(s)")]
        string JobNumbers { get; }

        [GarroraReportOptions(true, true, "Credit/Invoice Address")]
        string InvoiceCreditCommonAddress { get; }

        /// <summary>
        /// DeliveryAddress is a TAddress object, while the other address members are strings.
        /// </summary>
        [GarroraReportOptions(true, true, "Delivery Address")]
        TAddress DeliveryAddress { get; }

        [GarroraReportOptions(true, false, "Delivery Address (including description)")]
        string DeliveryAddressAndDesc { get; }

        [GarroraReportOptions(true, false, "Delivery Address Description")]
        string DeliveryAddressDesc { get; }

        /// <summary>
        /// Job location address comes as text, text with description, and description alone;
        /// delivery address has the same three, but as an object instead of text.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Location Address")]
        string JobLocationAddressText { get; }

        [GarroraReportOptions(true, false, "Job Location Address (including description)")]
        string JobLocationAddressAndDesc { get; }

        [GarroraReportOptions(true, false, "Job Location Address Description")]
        string JobLocationAddressDesc { get; }
    }
}
