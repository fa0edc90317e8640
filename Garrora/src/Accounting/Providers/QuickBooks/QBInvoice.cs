/*
 * Holds one invoice's header, addresses and lines, and posts them to QuickBooks as a single
 * InvoiceAdd request. Post checks that the SessionManager and RequestMsgSet supplied by the
 * provider are set. _BuildInvoiceAddRq then clears the shared request set and fills it from the
 * properties, DoRequests sends it, and _WalkInvoiceAddRs turns the reply into true, false or a
 * QBException. Number exposes InvoiceNumber to callers that work with string-numbered documents.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.QuickBooks.Helpers;
using Core.Exceptions;
using QBFC11Lib;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooks
{
    public class QBInvoice : IInvoice, IStringNumbered
    {
        /// <summary>
        /// QBAccountsProvider's factory methods supply this and RequestMsgSet; Post throws if
        /// either is null.
        /// </summary>
        public QBSessionManager SessionManager { get; set; }
        public IMsgSetRequest RequestMsgSet { get; set; }
        public string QBInvoiceRef { get; set; }

        #region IInvoice Members

        public DateTime CreatedDate { get; set; }

        public string InvoiceNumber { get; set; }

        public string Prefix { get; set; }

        public string AccountRef { get; set; }

        public string Name { get; set; }

        public Address InvoiceAddress { get; set; }

        public Address DeliveryAddress { get; set; }

        public string CustomerTelephone { get; set; }

        public string ContactName { get; set; }

        public string GlobalTaxCode { get; set; }

        /// <summary>
        /// Only a positive value is sent as the exchange rate; null or zero sends none.
        /// </summary>
        public double? ForeignRate { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public double CarriageNet { get; set; }

        public string CarriageNominalCode { get; set; }

        public string CarriageNominalCode_CC { get; set; }

        public string CarriageNominalCode_Dept { get; set; }

        public double CarriageTax { get; set; }

        public string CarriageTaxCode { get; set; }

        public double CarriageForeignNetAmount { get; set; }

        public double CarriageForeignTaxAmount { get; set; }

        public DateTime InvoiceDate { get; set; }

        public string Notes1 { get; set; }

        public string Notes2 { get; set; }

        public string Notes3 { get; set; }

        public string TakenBy { get; set; }

        public string OrderNumber { get; set; }

        public string CustomerOrderNumber { get; set; }

        public string PaymentRef { get; set; }

        public string GlobalNominalCode { get; set; }

        public string GlobalDetails { get; set; }

        public InvoiceType InvoiceType { get; set; }

        public TransactionType PaymentType { get; set; }

        public LedgerType LedgerType { get; set; }

        public List<InvoiceItem> Items { get; set; }
        #endregion

        /// <summary>
        /// The addresses and item list start non-null, so _BuildInvoiceAddRq can read them without
        /// null checks.
        /// </summary>
        public QBInvoice()
        {
            InvoiceAddress = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }
        public bool Post(PostType postType)
        {
            if (SessionManager == null)
            {
                throw new NullReferenceException("You must set the SessionManager property before using this method");
            }

            if (RequestMsgSet == null)
            {
                throw new NullReferenceException("You must set the RequestMsgSet property before using this method");
            }

            IMsgSetResponse responseMsgSet = null;

            bool isPending = false;

            // PostType.Save posts the invoice as pending; every other post type posts it as not
            // pending.
            if (postType == PostType.Save)
            {
                isPending = true;
            }

            _BuildInvoiceAddRq(RequestMsgSet, isPending);

            responseMsgSet = SessionManager.DoRequests(RequestMsgSet);

            return _WalkInvoiceAddRs(responseMsgSet);
        }

        private void _BuildInvoiceAddRq(IMsgSetRequest requestMsgSet, bool pending)
        {
            // The request set is shared with the provider and other objects, so earlier requests
            // are cleared first; otherwise they would be sent again along with this invoice.
            QBFCHelper.ClearExistingRequests(requestMsgSet);
            IInvoiceAdd invoiceAddRq = requestMsgSet.AppendInvoiceAddRq();

            // An invoice number of "0" is replaced by null before being sent, and the change stays
            // on this object after Post.
            if (this.InvoiceNumber == "0")
            {
                this.InvoiceNumber = null;
            }

            // AccountRef is sent as the customer's ListID, not as a name.
            invoiceAddRq.CustomerRef.ListID.SetValue(this.AccountRef);
            invoiceAddRq.TxnDate.SetValue(this.InvoiceDate);
            invoiceAddRq.RefNumber.SetValue(this.InvoiceNumber);

            // Each address line is cut to 41 characters, and Line5 goes into the postal code
            // field.
            invoiceAddRq.BillAddress.Addr1.SetValue(Utils.LimitChars(this.InvoiceAddress.Line1, 41));
            invoiceAddRq.BillAddress.Addr2.SetValue(Utils.LimitChars(this.InvoiceAddress.Line2, 41));
            invoiceAddRq.BillAddress.Addr3.SetValue(Utils.LimitChars(this.InvoiceAddress.Line3, 41));
            invoiceAddRq.BillAddress.Addr4.SetValue(Utils.LimitChars(this.InvoiceAddress.Line4, 41));
            invoiceAddRq.BillAddress.PostalCode.SetValue(Utils.LimitChars(this.InvoiceAddress.Line5, 41));
            
            invoiceAddRq.ShipAddress.Addr1.SetValue(Utils.LimitChars(this.DeliveryAddress.Line1, 41));
            invoiceAddRq.ShipAddress.Addr2.SetValue(Utils.LimitChars(this.DeliveryAddress.Line2, 41));
            invoiceAddRq.ShipAddress.Addr3.SetValue(Utils.LimitChars(this.DeliveryAddress.Line3, 41));
            invoiceAddRq.ShipAddress.Addr4.SetValue(Utils.LimitChars(this.DeliveryAddress.Line4, 41));
            invoiceAddRq.ShipAddress.PostalCode.SetValue(Utils.LimitChars(this.DeliveryAddress.Line5, 41));

            invoiceAddRq.IsPending.SetValue(pending);
            // The order number is cut to 25 characters for the PO number.
            invoiceAddRq.PONumber.SetValue(Utils.LimitChars(this.OrderNumber, 25));
            // The three notes are joined with newlines, and null notes become empty. Notes1 "Paid"
            // with the other two null gives "Paid" followed by two newlines.
            invoiceAddRq.Memo.SetValue(this.Notes1 + Environment.NewLine + this.Notes2 + Environment.NewLine + this.Notes3);

            // This is a lifted comparison: a null ForeignRate is not greater than 0, so no rate is
            // set. A set rate is narrowed to float.
            if (this.ForeignRate > 0)
            {
                invoiceAddRq.ExchangeRate.SetValue((float)this.ForeignRate.Value);
            }

            foreach (var invitem in this.Items)
            {
                // One line is appended per item, in list order; an empty Items list posts an
                // invoice with no lines.
                IORInvoiceLineAdd invoiceLineAddRq = invoiceAddRq.ORInvoiceLineAddList.Append();

                switch ("InvoiceLineAdd")
                {
                    case "InvoiceLineAdd":
                        // StockCode is sent as the item's ListID.
                        invoiceLineAddRq.InvoiceLineAdd.ItemRef.ListID.SetValue(invitem.StockCode);
                        invoiceLineAddRq.InvoiceLineAdd.Desc.SetValue(invitem.Description);
                        invoiceLineAddRq.InvoiceLineAdd.Quantity.SetValue(invitem.OrderQuantity);
                        // Amount is sent as the line net, negated for a credit so that it
                        // reduces the customer's balance; QuickBooks gets no unit rate from this
                        // code.
                        invoiceLineAddRq.InvoiceLineAdd.Amount.SetValue(this.InvoiceType == InvoiceType.ProductCredit || this.InvoiceType == InvoiceType.ServiceCredit ? -invitem.NetAmount : invitem.NetAmount);
                        invoiceLineAddRq.InvoiceLineAdd.Other1.SetValue(invitem.Comment1);
                        invoiceLineAddRq.InvoiceLineAdd.Other2.SetValue(invitem.Comment2);
                        break;
                }
            }
        }

        /// <summary>
        /// Looks only at InvoiceAdd responses. An error-severity status above zero throws
        /// QBException with the code and message, and a status of zero or below counts as success.
        /// A positive status that is not an error, such as a warning, leaves the result false
        /// unless another InvoiceAdd response succeeded. A null message set or response list
        /// returns false.
        /// </summary>
        private bool _WalkInvoiceAddRs(IMsgSetResponse responseMsgSet)
        {
            bool rtn = false;

            if (responseMsgSet == null)
            {
                return false;
            }

            IResponseList responseList = responseMsgSet.ResponseList;

            if (responseList == null)
            {
                return false;
            }

            for (int i = 0; i < responseList.Count; i++)
            {
                IResponse response = responseList.GetAt(i);

                if (response.Type.GetValue() == (int)ENResponseType.rtInvoiceAddRs)
                {
                    if (response.StatusCode > 0)
                    {
                        if (response.StatusSeverity.ToLower() == "error")
                        {
                            string errorDescription = response.StatusMessage;

                            throw new QBException(response.StatusCode.ToString() + ": " + errorDescription);
                        }
                    }
                    else
                    {
                        rtn = true;
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Reads and writes InvoiceNumber directly, so the "0" to null rule in _BuildInvoiceAddRq
        /// also shows through Number.
        /// </summary>
        public string Number { get => InvoiceNumber; set => InvoiceNumber = value; }
    }
}
