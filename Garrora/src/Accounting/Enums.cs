using System;

namespace Garrora.Accounting
{
    /// <summary>
    /// Specifies a type of invoice/quote/credit
    /// </summary>
    [Serializable]
    public enum InvoiceType
    {
        /// <summary>
        /// Implicit values run from ProductInvoice (0) to PurchaseInvoice (11). The type is
        /// Serializable, so add new members only at the end to keep stored values meaningful.
        /// </summary>
        ProductInvoice,
        SopInvoice,
        ServiceInvoice,
        ProductCredit,
        ServiceCredit,
        ProductProforma,
        ProductQuotation,
        ServiceProforma,
        ServiceQuotation,
        SopQuote,
        SopProforma,
        PurchaseInvoice
    }

    /// <summary>
    /// Specifies a type of transaction
    /// </summary>
    [Serializable]
    public enum TransactionType
    {
        /// <summary>
        /// Implicit values run from SalesInvoice (0) to PurchaseReceipt (24). Reordering changes
        /// the serialized numbers, so new members belong after PurchaseReceipt.
        /// </summary>
        SalesInvoice,
        SalesCredit,
        SalesReceipt,
        SalesReceiptOnAccount,
        SalesDiscount,
        PurchaseInvoice,
        PurchaseCredit,
        PurchasePayment,
        PurchasePaymentOnAccount,
        PurchaseDiscount,
        BankPayment,
        BankReceipt,
        CashPayment,
        CashReceipt,
        JournalDebit,
        JournalCredit,
        VisaPayment,
        VisaReceipt,
        ProjectCostCredit,
        ProjectCostDebitCharge,
        ProjectAdjustmentIn,
        ProjectAdjustmentOut,
        ProjectCommittedCost,
        SalesPayment,
        PurchaseReceipt
    }

    /// <summary>
    /// Specifies a type of ledger entry
    /// </summary>
    [Serializable]
    public enum LedgerType
    {
        /// <summary>
        /// A product invoice
        /// </summary>
        Product,
        /// <summary>
        /// A service invoice
        /// </summary>
        Service,
        /// <summary>
        /// A purchase credit
        /// </summary>
        PurchaseCredit,
        /// <summary>
        /// A sales order
        /// </summary>
        SalesOrder,
        /// <summary>
        /// A purchase order
        /// </summary>
        PurchaseOrder,
        /// <summary>
        /// A service credit
        /// </summary>
        ServiceCredit
    }

    /// <summary>
    /// NotSet is 0, so an unassigned field reads as NotSet rather than as a real item kind.
    /// </summary>
    [Serializable]
    public enum StockItemType
    {
        NotSet,
        StockItem,
        NonStockItem,
        ServiceItem
    }

    /// <summary>
    /// Specifies accounts providers
    /// </summary>
    public enum AccountsProvider
    {
        /// <summary>Sage L50</summary>
        SageL50=0,
        /// <summary>Sage 200</summary>
        Sage200=1,
        /// <summary>Intuit QuickBooks Desktop</summary>
        QuickBooks=2,
        /// <summary>Xero</summary>
        Xero=3,
        /// <summary>Intuit QuickBooks Online</summary>
        QBO=4
    }

    /// <summary>
    /// Specifies whether invoice/credit/order/po was successfully posted to accounts.
    /// </summary>
    [Serializable]
    public enum PostType
    {
        /// <summary>
        /// The invoice was posted and the ledger entry was not
        /// </summary>
        InvoiceOnly,
        /// <summary>
        /// The ledger entry was posted and the invoice was not
        /// </summary>
        LedgerOnly,
        /// <summary>
        /// The invoice and the ledger entry was posted
        /// </summary>
        InvoiceAndLedger,
        /// <summary>
        /// The invoice was saved as pending, not yet posted to the ledger
        /// </summary>
        Save
    }
}
