/*
 * Builds a purchase order in memory and posts it to Sage 50 as a "PopPost" record through the
 * dynamic SDO objects. A caller sets WorkSpace and SDOEngine, fills the header properties and
 * Items, then calls Post. Post writes each header field, then adds one item line per InvoiceItem,
 * calls Update, and reads back a Sage-assigned order number when none was given. Any exception
 * during posting is rethrown as a SageException whose message includes the engine's last error
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Accounting.Providers.Sage50
{
    public class SagePurchaseOrder : Garrora.Accounting.Interfaces.IPurchaseOrder, Garrora.Accounting.Interfaces.IStringNumbered
    {
        #region IPurchaseOrder Members

        /// <summary>
        /// Creates the "PopPost" record and, per item with a cost code, a "ProjectCostCode" lookup
        /// object; it must be set before Post.
        /// </summary>
        public dynamic WorkSpace { get; set; }

        /// <summary>
        /// Read only in Post's catch block, to add the engine's last error code and text to the
        /// rethrown message.
        /// </summary>
        public dynamic SDOEngine { get; set; }

        /// <summary>
        /// Exposes OrderNumber under the IStringNumbered name; both properties read and write the
        /// same value.
        /// </summary>
        public string Number
        {
            get { return OrderNumber; }
            set {  OrderNumber = value; }
        }

        public string OrderNumber { get; set; }
        public string AccountRef { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public Address DeliveryAddress { get; set; }
        public string SupplierTelephone { get; set; }
        public string ContactName { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
        public DateTime OrderDate { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string TakenBy { get; set; }
        public string SupplierOrderNumber { get; set; }
        public string InvoiceRef { get; set; }
        public double? ForeignRate { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public List<InvoiceItem> Items { get; set; }

        /// <summary>
        /// Returns the value of newRecord.Update(). Every SageException thrown by the checks inside
        /// the try is caught by the catch below and thrown again as a new SageException with a
        /// combined message.
        /// </summary>
        public bool Post()
        {
            bool result = false;

            try
            {
                dynamic newRecord;
                newRecord = WorkSpace.CreateObject("PopPost");

                // A null, empty or "0" number means Sage chooses the number, so ORDER_NUMBER is
                // not written here and is read back after Update. Any other value must parse as an
                // int: "42" writes 42, while "PO42" makes Convert.ToInt32 throw.
                bool autoNumber = OrderNumber == null || OrderNumber == "" || OrderNumber == "0";

                if (!autoNumber)
                {
                    SDOHelper.Write(newRecord.Header, "ORDER_NUMBER", Convert.ToInt32(OrderNumber));
                }

                int currencyID;

                // The currency is required and must be numeric text: "1" writes CURRENCY 1, while
                // null, "" or "GBP" throws.
                if (int.TryParse(ForeignCurrencyCode, out currencyID))
                {
                    SDOHelper.Write(newRecord.Header, "CURRENCY", currencyID);
                }
                else
                {
                    throw new SageException("The Currency Code \"" + ForeignCurrencyCode + "\" was not recognised.");
                }

                // A null, zero or negative rate writes nothing, so FOREIGN_RATE keeps whatever the
                // new record already holds.
                if (ForeignRate != null && ForeignRate > 0)
                {
                    SDOHelper.Write(newRecord.Header, "FOREIGN_RATE", ForeignRate);
                }

                SDOHelper.Write(newRecord.Header, "ACCOUNT_REF", AccountRef);
                // Text fields go through Utils.LimitChars with a limit per field: 60 for most, 30
                // for telephone and contact, and 7 for the invoice reference.
                SDOHelper.Write(newRecord.Header, "NAME", Utils.LimitChars(Name, 60));
                SDOHelper.Write(newRecord.Header, "ADDRESS_1", Utils.LimitChars(Address.Line1, 60));
                SDOHelper.Write(newRecord.Header, "ADDRESS_2", Utils.LimitChars(Address.Line2, 60));
                SDOHelper.Write(newRecord.Header, "ADDRESS_3", Utils.LimitChars(Address.Line3, 60));
                SDOHelper.Write(newRecord.Header, "ADDRESS_4", Utils.LimitChars(Address.Line4, 60));
                SDOHelper.Write(newRecord.Header, "ADDRESS_5", Utils.LimitChars(Address.Line5, 60));
                SDOHelper.Write(newRecord.Header, "DEL_ADDRESS_1", Utils.LimitChars(DeliveryAddress.Line1, 60));
                SDOHelper.Write(newRecord.Header, "DEL_ADDRESS_2", Utils.LimitChars(DeliveryAddress.Line2, 60));
                SDOHelper.Write(newRecord.Header, "DEL_ADDRESS_3", Utils.LimitChars(DeliveryAddress.Line3, 60));
                SDOHelper.Write(newRecord.Header, "DEL_ADDRESS_4", Utils.LimitChars(DeliveryAddress.Line4, 60));
                SDOHelper.Write(newRecord.Header, "DEL_ADDRESS_5", Utils.LimitChars(DeliveryAddress.Line5, 60));
                SDOHelper.Write(newRecord.Header, "SUPP_TEL_NUMBER", Utils.LimitChars(SupplierTelephone, 30));
                SDOHelper.Write(newRecord.Header, "CONTACT_NAME", Utils.LimitChars(ContactName, 30));

                SDOHelper.Write(newRecord.Header, "CARR_NET", CarriageNet);
                SDOHelper.Write(newRecord.Header, "CARR_NOM_CODE", CarriageNominalCode);
                SDOHelper.Write(newRecord.Header, "CARR_TAX", CarriageTax);

                short carrTaxCode;
                // Like the currency, the carriage tax code must parse, here as a short: "1" writes
                // 1, and a missing or non-numeric code stops the post.
                if (short.TryParse(CarriageTaxCode, out carrTaxCode))
                {
                    SDOHelper.Write(newRecord.Header, "CARR_TAX_CODE", carrTaxCode);
                }
                else
                {
                    throw new SageException("The Carriage Tax Code \"" + CarriageTaxCode + "\" was not recognised.");
                }

                // The header date is OrderDate, or today when OrderDate was never set.
                SDOHelper.Write(newRecord.Header, "ORDER_DATE", OrderDate == default(DateTime) ? DateTime.Today : OrderDate);
                // Notes, taken-by and the supplier order number also use the 60-character limit.
                SDOHelper.Write(newRecord.Header, "NOTES_1", Utils.LimitChars(Notes1, 60));
                SDOHelper.Write(newRecord.Header, "NOTES_2", Utils.LimitChars(Notes2, 60));
                SDOHelper.Write(newRecord.Header, "NOTES_3", Utils.LimitChars(Notes3, 60));
                SDOHelper.Write(newRecord.Header, "TAKEN_BY", Utils.LimitChars(TakenBy, 60));
                SDOHelper.Write(newRecord.Header, "SUPP_ORDER_NUMBER", Utils.LimitChars(SupplierOrderNumber, 60));
                SDOHelper.Write(newRecord.Header, "INVOICE_NUMBER", Utils.LimitChars(InvoiceRef, 7));

			    // Each InvoiceItem becomes one line added to the record's Items collection, in
			    // list order.
			    foreach (InvoiceItem item in Items)
                {
                    dynamic line;

                    line = SDOHelper.Add(newRecord.Items);

                    SDOHelper.Write(line, "STOCK_CODE", item.StockCode);
                    // The line's Text gets the full description, while the DESCRIPTION field gets
                    // the description after SageInvoice.ReducePostingText and the 60-character
                    // limit.
                    line.Text = item.Description;
                    SDOHelper.Write(line, "DESCRIPTION", Utils.LimitChars(SageInvoice.ReducePostingText(item.Description), 60));

                    SDOHelper.Write(line, "NOMINAL_CODE", item.NominalCode);
                    SDOHelper.Write(line, "TAX_CODE", item.TaxCode);

                    SDOHelper.Write(line, "QTY_ORDER", item.OrderQuantity);
                    SDOHelper.Write(line, "UNIT_PRICE", item.UnitPrice);
                    SDOHelper.Write(line, "NET_AMOUNT", item.NetAmount);
                    SDOHelper.Write(line, "FULL_NET_AMOUNT", item.FullNetAmount);
                    SDOHelper.Write(line, "TAX_AMOUNT", item.TaxAmount);

                    SDOHelper.Write(line, "COMMENT_1", Utils.LimitChars(item.Comment1, 60));
                    SDOHelper.Write(line, "COMMENT_2", Utils.LimitChars(item.Comment2, 60));

                    SDOHelper.Write(line, "UNIT_OF_SALE", item.UnitOfSale);
                    SDOHelper.Write(line, "ADD_DISC_RATE", item.DiscountRate - 0.0);
                    SDOHelper.Write(line, "DISCOUNT_AMOUNT", item.DiscountRate);
                    SDOHelper.Write(line, "TAX_RATE", item.TaxRate);

                    // A project id is written only when the item has one.
                    if (item.SageProjectId.HasValue)
                    {
                        SDOHelper.Write(line, "PROJECT_ID", item.SageProjectId.Value);
                    }

                    if (!string.IsNullOrEmpty(item.SageProjectCostCode))
                    {
                        // The cost code is boxed into an object so it can be passed by ref to
                        // Load. If Load returns false, no COST_CODE_ID is written and posting
                        // continues.
                        object costCode = item.SageProjectCostCode;
                        dynamic costCodes = WorkSpace.CreateObject("ProjectCostCode");

                        if (costCodes.Load(ref costCode))
                        {
                            SDOHelper.Write(line, "COST_CODE_ID", costCodes.CostCodeID);
                        }
                    }

                    // dept id info isn't available from sage - here we will use the "Dept" column for the dept number on the invoice
                    short deptCode;
                    // Every item needs a Department that parses as a short, for example "3"; an
                    // empty or non-numeric value throws and no line after it is written.
                    if (short.TryParse(item.Department, out deptCode))
                    {
                        SDOHelper.Write(line, "DEPT_NUMBER", deptCode);
                    }
                    else
                    {
                        throw new SageException("The Dept Number \"" + item.Department + "\" was not recognised.");
                    }
                }

                // Update is the call that saves the record in Sage; all the writes before it only
                // fill the record's fields.
                result = newRecord.Update();

                if (autoNumber)
                {
                    // When autoNumber is set, the number Sage assigned is read from the header and
                    // stored in OrderNumber as text; the read happens whatever Update returned.
                    OrderNumber = ((int)SDOHelper.Read(newRecord.Header, "ORDER_NUMBER")).ToString();
                }

                return result;
            }
            catch (Exception ex)
            {
                // With an engine error, the message gets its code and text and the caught
                // exception is kept as the inner exception. Without one, only ex.Message is kept.
                if (SDOEngine.LastError != null)
                {
                    throw new SageException("Unable to post purchase order.\n\n" + SDOEngine.LastError.Code.ToString() + " - " + SDOEngine.LastError.Text, ex);
                }
                else
                {
                    throw new SageException("Unable to post purchase order: \n\n" + ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Starts with empty addresses and an empty item list, so Post can read address lines and
        /// loop over Items without first checking them for null.
        /// </summary>
        public SagePurchaseOrder()
        {
            Address = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }
    }
}
