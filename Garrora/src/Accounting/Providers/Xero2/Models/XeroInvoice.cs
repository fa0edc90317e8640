/*
 * Represents a sales or purchase invoice in the accounting model and turns it into a Xero API
 * invoice for posting. Post checks that Api is set, builds the API object, sends it through the
 * provider's XeroHelp.ReSync, then stores the invoice number Xero returns in OrderNumber. Building
 * runs _PopulateSpecific for type, due date, number, reference and status, then
 * Xero2Helper.PopulateCommonFields for the remaining fields, the same helper XeroCreditNote uses.
 * GetAsPopulatedApiInvoice runs that build without posting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xero.NetStandard.OAuth2.Model.Accounting;

using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Client;

using Garrora.Accounting.Providers.XeroShared;
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.Xero2.Helpers;

using GarroraCustomisations = Xero.NetStandard.OAuth2.Garrora.GarroraCustomisations;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroInvoice : Garrora.Accounting.Interfaces.IInvoice, IXeroInvoice, IXeroOrderDoc
    {
        /// <summary>
        /// Needed by Post and by the Xero2Helper built during population; Post throws if it is
        /// null.
        /// </summary>
        public IAccountingApi Api { get; set; }

        public string AccountRef { get; set; }
        public double CarriageForeignNetAmount { get; set; }
        public double CarriageForeignTaxAmount { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public string CarriageNominalCode_CC { get; set; }
        public string CarriageNominalCode_Dept { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
        public string ContactName { get; set; }
        public Guid? ContactId { get; set; }
        public string CustomerOrderNumber { get; set; }
        public string CustomerTelephone { get; set; }
        public Address DeliveryAddress { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public double? ForeignRate { get; set; }
        public string GlobalDetails { get; set; }
        public string GlobalNominalCode { get; set; }
        public string GlobalTaxCode { get; set; }
        public Address InvoiceAddress { get; set; }
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// Here Date is the alias and InvoiceDate the stored value, so writing either changes both.
        /// </summary>
        public DateTime Date { get => InvoiceDate; set => InvoiceDate = value; }
        public DateTime? DueDate { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Shares storage with InvoiceNumber.
        /// </summary>
        public string Number { get => InvoiceNumber; set => InvoiceNumber = value; }
        public InvoiceType InvoiceType { get; set; }
        public List<InvoiceItem> Items { get; set; }
        public LedgerType LedgerType { get; set; }
        public string Name { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string OrderNumber { get; set; }
        public string PaymentRef { get; set; }
        public TransactionType PaymentType { get; set; }
        public string Prefix { get; set; }
        public string TakenBy { get; set; }

        /// <summary>
        /// The addresses and the item list start empty rather than null.
        /// </summary>
        public XeroInvoice(IAccountingApi api)
        {
            Api = api;
            InvoiceAddress = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }

        /// <summary>
        /// Populates an Api compatibale Xero Invoice object and posts to Xero
        /// </summary>
        /// <param name="xap"></param>
        /// <returns></returns>
        public XeroPostFeedback Post(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            if (Api == null) throw new NullReferenceException("You must set the Api property before using this method");

            // Populated before the try block, so population failures are thrown to the caller, not
            // returned as feedback.
            GarroraCustomisations.GarroraInvoice populatedInvoice = _GetPopulatedApiInvoice(xap, status);

            try
            {
                // The lambda receives the two values ReSync supplies (at, tid) and sends this
                // invoice as a one-element batch.
                Invoices response = xap.XeroHelp.ReSync((at, tid) => 
                {
                    return Api.CreateInvoicesAsync(at, tid, new Invoices { _Invoices = new List<Invoice> { populatedInvoice } });
                });

                // The reference just posted from OrderNumber is replaced by the invoice number
                // Xero returned, or null if the returned list is empty.
                OrderNumber = response._Invoices.FirstOrDefault()?.InvoiceNumber;

                // No PostedItemId is given, so the feedback keeps its default of Guid.Empty.
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success);
            }
            catch (ApiException ex)
            {
                // Both catch blocks return Exception feedback carrying only the message.
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
            }
            catch (Exception ex)
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
            }
        }

        /// <summary>
        /// Returns the same object Post would send, with nothing sent to Xero.
        /// </summary>
        public global::Xero.NetStandard.OAuth2.Garrora.GarroraCustomisations.GarroraInvoice GetAsPopulatedApiInvoice(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            return _GetPopulatedApiInvoice(xap, status);
        }

        /// <summary>
        /// The cast throws InvalidCastException if PopulateCommonFields returns anything other than
        /// a GarroraInvoice.
        /// </summary>
        private GarroraCustomisations.GarroraInvoice _GetPopulatedApiInvoice(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            GarroraCustomisations.GarroraInvoice apiInvoice = _PopulateSpecific(new GarroraCustomisations.GarroraInvoice(), status);

            // Common fields
            Xero2Helper xh = new Xero2Helper(Api, xap);

            return (GarroraCustomisations.GarroraInvoice)xh.PopulateCommonFields(xap, apiInvoice, this);
        }

        private GarroraCustomisations.GarroraInvoice _PopulateSpecific(GarroraCustomisations.GarroraInvoice nativeInvoice, XeroInvoiceStatus status)
        {
            // Sales invoices and every quotation type map to ACCREC; PurchaseInvoice and any
            // unlisted type map to ACCPAY, so a ServiceQuotation posts as ACCREC while an unlisted
            // type posts as a bill.
            switch (InvoiceType)
            {
                case Accounting.InvoiceType.ProductInvoice:
                case Accounting.InvoiceType.SopInvoice:
                case Accounting.InvoiceType.ServiceInvoice:
                case Accounting.InvoiceType.ProductQuotation:
                case Accounting.InvoiceType.ServiceQuotation:
                case Accounting.InvoiceType.SopQuote:
                    nativeInvoice.Type = Invoice.TypeEnum.ACCREC;
                    break;
                case Accounting.InvoiceType.PurchaseInvoice:
                    nativeInvoice.Type = Invoice.TypeEnum.ACCPAY;
                    break;
                default:
                    nativeInvoice.Type = Invoice.TypeEnum.ACCPAY;
                    break;
            }

            // Copied as is, so a null DueDate goes out as null.
            nativeInvoice.DueDate = this.DueDate;
            // Copied for every type, unlike credit notes, which send a number only for
            // ACCPAYCREDIT.
            nativeInvoice.InvoiceNumber = this.InvoiceNumber;

            // Before posting, OrderNumber is the reference; after a successful Post it holds the
            // returned invoice number.
            nativeInvoice.Reference = this.OrderNumber;
            //  N.B. InvoiceNumber is created by Xero (passed back to us in the response)

            if (status == XeroInvoiceStatus.Draft)
            {
                nativeInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.Invoice.StatusEnum.DRAFT;
            }
            else if (status == XeroInvoiceStatus.Submitted)
            {
                nativeInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.Invoice.StatusEnum.SUBMITTED;
            }
            else if (status == XeroInvoiceStatus.Authorised)
            {
                nativeInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.Invoice.StatusEnum.AUTHORISED;
            }

            return nativeInvoice;
        }
    }
}
