/*
 * Holds a purchase order's fields and turns them into a Xero API purchase order, which it can
 * either return or post. Post builds the native order, sends it through the provider's ReSync
 * helper, and stores the number Xero gives back. Building sets the order-specific fields first,
 * then Xero2Helper.PopulateCommonFields fills the fields shared with other Xero documents.
 * Failures of the create call come back as feedback rather than exceptions.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero;
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting.Providers.Xero2.Helpers;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xero.NetStandard.OAuth2.Client;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.XeroShared;
using Xero.NetStandard.OAuth2.Garrora;
using System.Text;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroPurchaseOrder : IPurchaseOrder, IStringNumbered, IXeroOrderDoc, IXeroPurchaseOrder
    {
        public IAccountingApi Api { get; set; }

        public string AccountRef { get; set; }
        public Address Address { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
        public string ContactName { get; set; }
        public Guid? ContactId { get; set; }
        public Address DeliveryAddress { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public double? ForeignRate { get; set; }
        public string InvoiceRef { get; set; }
        public List<InvoiceItem> Items { get; set; }
        public string Name { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime Date { get { return OrderDate; } set { OrderDate = value; } }
        public string CustomerOrderNumber { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Number is an alias for OrderNumber, so Post's write-back is visible through both.
        /// </summary>
        public string Number { get { return OrderNumber; } set { OrderNumber = value; } }
        public string SupplierOrderNumber { get; set; }
        public string SupplierTelephone { get; set; }
        public string TakenBy { get; set; }
        public double TotalTax { get; set; }

        /// <summary>
        /// Address, DeliveryAddress and Items start non-null so callers can fill them without
        /// creating them first.
        /// </summary>
        public XeroPurchaseOrder(IAccountingApi api)
        {
            Api = api;
            Address = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }

        public XeroPostFeedback Post(Xero2AccountsProvider xap, XeroPurchaseOrderStatus status)
        {
            if (Api == null)
            {
                // Thrown before anything is built, so nothing is sent without an Api.
                throw new NullReferenceException("You must set the Api property before using this method");
            }

            // The order is built outside the try block, so exceptions while populating reach the
            // caller instead of becoming feedback.
            var populatedPO = _GetPopulatedXeroPurchaseOrder(xap, status);

            try
            {
                // ReSync supplies the access token and tenant id as the lambda's two arguments;
                // the order is sent as a one-item batch.
                PurchaseOrders result = xap.XeroHelp.ReSync(async (at, tid) =>
                {
                    return await Api.CreatePurchaseOrdersAsync(at, tid, new PurchaseOrders { _PurchaseOrders = new List<PurchaseOrder> { populatedPO } });
                });

                // Takes the number from the first returned order; an empty list gives a null
                // OrderNumber.
                OrderNumber = result._PurchaseOrders.FirstOrDefault()?.PurchaseOrderNumber;
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success);
            }
            catch (ApiException apiEx)
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, apiEx.Message);
            }
            catch (Exception ex)
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex.Message);
            }
        }

        /// <summary>
        /// Returns the same object Post would send, without sending it.
        /// </summary>
        public PurchaseOrder GetAsPopulatedApiPurchaseOrder(Xero2AccountsProvider xap, XeroPurchaseOrderStatus status)
        {
            return _GetPopulatedXeroPurchaseOrder(xap, status);
        }

        private GarroraPurchaseOrder _GetPopulatedXeroPurchaseOrder(Xero2AccountsProvider xap, XeroPurchaseOrderStatus status)
        {
            // Specific fields go on a fresh GarroraPurchaseOrder first; the helper's result is
            // then cast back to GarroraPurchaseOrder, so it must return one.
            PurchaseOrder ipo = _PopulateSpecific(new GarroraPurchaseOrder(), status);
            // Now populate and return fields common to all Xero queries
            var helper = new Xero2Helper(Api, xap);
            return (GarroraPurchaseOrder)helper.PopulateCommonFields<XeroPurchaseOrder>(xap, (IOrderDocument)ipo, this);
        }
        
        private PurchaseOrder _PopulateSpecific(PurchaseOrder nativePo, XeroPurchaseOrderStatus status)
        {
            // Year 1 or less means DeliveryDate was never set (default 0001-01-01), so no delivery
            // date is sent.
            nativePo.DeliveryDate = DeliveryDate.Year <= 1 ? (DateTime?)null : DeliveryDate;
            nativePo.Reference = InvoiceRef;
            // A null DeliveryAddress leaves the native field unset; otherwise only non-empty lines
            // are kept, each followed by a newline, e.g. Line1 "Unit 2" and Line3 "Leeds" give
            // "Unit 2", newline, "Leeds", newline.
            if (DeliveryAddress != null)
            {
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(DeliveryAddress.Line1)) sb.AppendLine(DeliveryAddress.Line1);
                if (!string.IsNullOrEmpty(DeliveryAddress.Line2)) sb.AppendLine(DeliveryAddress.Line2);
                if (!string.IsNullOrEmpty(DeliveryAddress.Line3)) sb.AppendLine(DeliveryAddress.Line3);
                if (!string.IsNullOrEmpty(DeliveryAddress.Line4)) sb.AppendLine(DeliveryAddress.Line4);
                if (!string.IsNullOrEmpty(DeliveryAddress.Line5)) sb.AppendLine(DeliveryAddress.Line5);
                nativePo.DeliveryAddress = sb.ToString();
            }

            // Only these four statuses are mapped; any other value leaves Status unset.
            if (status == XeroPurchaseOrderStatus.Draft)
                nativePo.Status = PurchaseOrder.StatusEnum.DRAFT;
            else if (status == XeroPurchaseOrderStatus.Submitted)
                nativePo.Status = PurchaseOrder.StatusEnum.SUBMITTED;
            else if (status == XeroPurchaseOrderStatus.Authorised)
                nativePo.Status = PurchaseOrder.StatusEnum.AUTHORISED;
            else if (status == XeroPurchaseOrderStatus.Billed)
                nativePo.Status = PurchaseOrder.StatusEnum.BILLED;

            return nativePo;
        }
    }
}
