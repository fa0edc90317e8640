/*
 * Represents a credit note in the accounting model and turns it into a Xero API credit note for
 * posting. Post checks that Api is set, builds the API object, sends it through the provider's
 * XeroHelp.ReSync, then stores the number Xero returns in OrderNumber. Building happens in two
 * steps: _PopulateSpecific sets type, number, reference and status, then
 * Xero2Helper.PopulateCommonFields fills the remaining fields from this object.
 * GetAsPopulatedApiCreditNote runs the same build without posting.
 */
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Helpers;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.XeroShared;
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Garrora;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroCreditNote : Garrora.Accounting.Interfaces.IInvoice, IXeroOrderDoc, IXeroCreditNote
    {
        /// <summary>
        /// Needed by Post and by the Xero2Helper created during population; Post throws if it is
        /// null.
        /// </summary>
        public IAccountingApi Api { get; set; }

        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public string CarriageNominalCode_CC { get; set; }
        public string CarriageNominalCode_Dept { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
        public double CarriageForeignNetAmount { get; set; }
        public double CarriageForeignTaxAmount { get; set; }
        public string CustomerTelephone { get; set; }
        public string CustomerOrderNumber { get; set; }
        public Address InvoiceAddress { get; set; }
        public Address DeliveryAddress { get; set; }
        public string GlobalTaxCode { get; set; }
        public string GlobalNominalCode { get; set; }
        public string GlobalDetails { get; set; }
        
        /// <summary>
        /// Shares storage with Date, so writing either one changes both.
        /// </summary>
        public DateTime InvoiceDate { get => Date; set => Date = value; }
        public string InvoiceNumber { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public TransactionType PaymentType { get; set; }
        public LedgerType LedgerType { get; set; }
        public string Name { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string PaymentRef { get; set; }
        public string Prefix { get; set; }
        public string TakenBy { get; set; }
        public string AccountRef { get; set; }
        public Guid? ContactId { get; set; }
        public string ContactName { get; set; }
        public DateTime Date { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public double? ForeignRate { get; set; }
        /// <summary>
        /// Shares storage with LineItems; the constructor's assignment to Items is what makes
        /// LineItems non-null.
        /// </summary>
        public List<InvoiceItem> Items { get => LineItems; set => LineItems = value; }
        public string Number { get; set; }
        public string OrderNumber { get; set; }

        public Guid Id { get; set; }
        /// <summary>
        /// Copied to the API object and also decides whether InvoiceNumber is sent; see
        /// _PopulateSpecific.
        /// </summary>
        public CreditNote.TypeEnum Type { get; set; }
        public string Reference { get; set; }
        public bool? SentToContact { get; set; }
        public decimal AppliedAmount { get; set; }
        public decimal RemainingCredit { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime? DueDate { get; set; }
        public Guid BrandingThemeId { get; set; }
        public CreditNoteStatus Status { get; set; }
        public LineAmountTypes LineAmountTypes { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public string CurrencyCode { get; set; }
        public bool? HasAttachments { get; set; }
        public DateTime FullyPaidOnDate { get; set; }

        public List<InvoiceItem> LineItems { get; set; }
        public List<CreditNoteAllocation> Allocations { get; set; }

        /// <summary>
        /// Allocations is left null here, unlike the addresses and line items.
        /// </summary>
        public XeroCreditNote(IAccountingApi api)
        {
            Api = api;
            InvoiceAddress = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }

        /// <summary>
        /// Populates an Api compatibale Xero Credit Note object and posts to Xero
        /// </summary>
        /// <param name="xap"></param>
        /// <returns></returns>
        public XeroPostFeedback Post(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            if (Api == null) throw new NullReferenceException("You must set the Api property before using this method");

            // Built outside the try block, so an exception raised while populating reaches the
            // caller instead of coming back as feedback.
            GarroraCreditNote apiCreditNote = _GetPopulatedXeroCreditNote(xap, status);

            try
            {
                // The lambda takes the two values ReSync supplies (at, tid) and passes them on,
                // sending this credit note as a one-element batch.
                CreditNotes response = xap.XeroHelp.ReSync((at, tid) => 
                    Api.CreateCreditNotesAsync(at, tid, new CreditNotes { _CreditNotes = new List<CreditNote> { apiCreditNote } })
                );

                // Replaces the reference that was just posted from OrderNumber with the number
                // Xero assigned; an empty response list leaves OrderNumber null.
                OrderNumber = response._CreditNotes.FirstOrDefault()?.CreditNoteNumber;

                // Id is this object's own property and is not read from the response, so the
                // feedback carries whatever the caller set.
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success) { PostedItemId = Id };
            }
            catch (ApiException ex)
            {
                // API failures and any other failure both become Exception feedback holding only
                // the message.
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
            }
            catch (Exception ex)
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
            }
        }

        /// <summary>
        /// Lets a caller inspect the exact object Post would send, with nothing sent to Xero.
        /// </summary>
        public GarroraCreditNote GetAsPopulatedApiCreditNote(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            return _GetPopulatedXeroCreditNote(xap, status);
        }

        /// <summary>
        /// Specific fields first, then the shared helper fills the rest from this object; the cast
        /// throws InvalidCastException if the helper returns anything but a GarroraCreditNote.
        /// </summary>
        private GarroraCreditNote _GetPopulatedXeroCreditNote(Xero2AccountsProvider xap, XeroInvoiceStatus status)
        {
            GarroraCreditNote apiInvoice = _PopulateSpecific(new GarroraCreditNote(), status);

            // Common fields
            Xero2Helper xh = new Xero2Helper(Api, xap);

            return (GarroraCreditNote)xh.PopulateCommonFields(xap, apiInvoice, this);
        }

        private global::Xero.NetStandard.OAuth2.Garrora.GarroraCreditNote _PopulateSpecific(global::Xero.NetStandard.OAuth2.Garrora.GarroraCreditNote apiInvoice, XeroInvoiceStatus status)
        {
            apiInvoice.Type = Type;

            //  Only use InvoiceNumber if we're posting type ACCPAYCREDIT (we don't need to worry about the old SOP protection here because that always used GarroraInvoice (code path used when InvoiceType = Sop...)
            if (Type == CreditNote.TypeEnum.ACCPAYCREDIT)
            {
                // For any other type, such as ACCRECCREDIT, Number stays unset on the new object.
                apiInvoice.Number = this.InvoiceNumber;
            }

            // OrderNumber goes out as the reference; after a successful Post it is overwritten
            // with the returned number.
            apiInvoice.Reference = this.OrderNumber;
            //  N.B. CreditNote Number is created by Xero (passed back to us in the response for ACCREC or ACCPAY transactions)

            if (status == XeroInvoiceStatus.Draft)
            {
                apiInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.CreditNote.StatusEnum.DRAFT;
            }
            else if (status == XeroInvoiceStatus.Submitted)
            {
                apiInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.CreditNote.StatusEnum.SUBMITTED;
            }
            else if (status == XeroInvoiceStatus.Authorised)
            {
                apiInvoice.Status = global::Xero.NetStandard.OAuth2.Model.Accounting.CreditNote.StatusEnum.AUTHORISED;
            }

            return apiInvoice;
        }

    }
}
