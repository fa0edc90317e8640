/*
 * Builds a Sage invoice posting object from this invoice's header fields, addresses, tax codes and
 * line items, then commits it with a single Update call. Each value goes through SDOHelper.Write,
 * and strings are first cut to fixed widths with Utils.LimitChars. WorkSpace must be set
 * beforehand: it creates the posting object and is passed to the SageAccountsProvider converters.
 * Any failure inside the build, including a code that will not parse, is rethrown as a
 * SageException. When no invoice number was given, the number Sage assigns is read back into
 * InvoiceNumber.
 */
using System;
using Garrora.Printing;

using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50 {
    public partial class SageInvoice : IInvoice, IStringNumbered {
        /// <summary>
        /// Returns whatever sInvoice.Update() returns; errors never produce false here because they
        /// are rethrown. The posted flag only decides whether POSTED_CODE is written.
        /// </summary>
        private bool PostInvoice(bool posted) {
            bool rValue = false;

            // This check sits outside the try so the NullReferenceException reaches the caller as
            // is, rather than being wrapped by the catch below.
            if (WorkSpace == null) {
                throw new NullReferenceException("You must set the WorkSpace property before using this method");
            }

            try {
                dynamic sInvoice = WorkSpace.CreateObject("InvoicePost");

                sInvoice.Type = SageAccountsProvider.ConvertToSageLedgerType(WorkSpace, this.LedgerType);


                // A global setting, not a per-invoice value, decides whether the header is marked
                // as printed.
                if (Garrora.Settings.Accounts.SageL50.PostRecordsAsPrinted) {
                    SDOHelper.Write(sInvoice.Header, "PRINTED_CODE", 1);
                }

                // Null, empty or "0" all mean "no number yet", so Sage is left to assign one. Any
                // other value must be numeric: "INV1" makes Convert.ToInt32 throw, and the catch
                // wraps that error.
                if (!(InvoiceNumber == null || InvoiceNumber == "" || InvoiceNumber == "0")) {
                    SDOHelper.Write(sInvoice.Header, "INVOICE_NUMBER", Convert.ToInt32(InvoiceNumber));
                }

                int nCurrency;
                // The currency code must be a numeric string. "1" writes 1, while "GBP" fails to
                // parse and stops the posting with a SageException.
                if (int.TryParse(ForeignCurrencyCode, out nCurrency)) {
                    SDOHelper.Write(sInvoice.Header, "CURRENCY", nCurrency);
                }
                else {
                    throw new SageException("The Currency Code \"" + ForeignCurrencyCode + "\" was not recognised.");
                }

                // nTaxCode is reused by both the global and the carriage tax code parses below.
                short nTaxCode;
                // The foreign rate is written only when it is positive, so zero or a negative rate
                // leaves the header field unset.
                if (ForeignRate > 0) {
                    SDOHelper.Write(sInvoice.Header, "FOREIGN_RATE", ForeignRate);
                }

                SDOHelper.Write(sInvoice.Header, "ACCOUNT_REF", Utils.LimitChars(AccountRef, 8));

                if (posted) {
                    SDOHelper.Write(sInvoice.Header, "POSTED_CODE", Convert.ToSByte(1));
                }
                // Field length is going to be > 30 soon (upto 60 characters).
                SDOHelper.Write(sInvoice.Header, "NAME", Utils.LimitChars(Name, 60));
                SDOHelper.Write(sInvoice.Header, "ADDRESS_1", Utils.LimitChars(InvoiceAddress.Line1, 60));
                SDOHelper.Write(sInvoice.Header, "ADDRESS_2", Utils.LimitChars(InvoiceAddress.Line2, 60));
                SDOHelper.Write(sInvoice.Header, "ADDRESS_3", Utils.LimitChars(InvoiceAddress.Line3, 60));
                SDOHelper.Write(sInvoice.Header, "ADDRESS_4", Utils.LimitChars(InvoiceAddress.Line4, 60));
                SDOHelper.Write(sInvoice.Header, "ADDRESS_5", Utils.LimitChars(InvoiceAddress.Line5, 60));

                SDOHelper.Write(sInvoice.Header, "DELIVERY_NAME", Utils.LimitChars(DeliveryName, 60));
                SDOHelper.Write(sInvoice.Header, "DEL_ADDRESS_1", Utils.LimitChars(DeliveryAddress.Line1, 60));
                SDOHelper.Write(sInvoice.Header, "DEL_ADDRESS_2", Utils.LimitChars(DeliveryAddress.Line2, 60));
                SDOHelper.Write(sInvoice.Header, "DEL_ADDRESS_3", Utils.LimitChars(DeliveryAddress.Line3, 60));
                SDOHelper.Write(sInvoice.Header, "DEL_ADDRESS_4", Utils.LimitChars(DeliveryAddress.Line4, 60));
                SDOHelper.Write(sInvoice.Header, "DEL_ADDRESS_5", Utils.LimitChars(DeliveryAddress.Line5, 60));

                SDOHelper.Write(sInvoice.Header, "CUST_TEL_NUMBER", Utils.LimitChars(CustomerTelephone, 30));
                SDOHelper.Write(sInvoice.Header, "CONTACT_NAME", Utils.LimitChars(ContactName, 30));

                // The global tax code and the carriage tax code must each parse as a short.
                // Otherwise the posting stops before any items are added.
                if (short.TryParse(GlobalTaxCode, out nTaxCode)) {
                    SDOHelper.Write(sInvoice.Header, "GLOBAL_TAX_CODE", nTaxCode);
                }
                else {
                    throw new SageException("The Global Tax Code \"" + GlobalTaxCode + "\" was not recognised.");
                }
                SDOHelper.Write(sInvoice.Header, "CARR_NET", CarriageNet);
                SDOHelper.Write(sInvoice.Header, "CARR_NOM_CODE", Utils.LimitChars(CarriageNominalCode, 8));
                SDOHelper.Write(sInvoice.Header, "CARR_TAX", CarriageTax);

                if (short.TryParse(CarriageTaxCode, out nTaxCode)) {
                    SDOHelper.Write(sInvoice.Header, "CARR_TAX_CODE", nTaxCode);
                }
                else {
                    throw new SageException("The Carriage Tax Code \"" + CarriageTaxCode + "\" was not recognised.");
                }

                SDOHelper.Write(sInvoice.Header, "INVOICE_DATE", InvoiceDate);
                SDOHelper.Write(sInvoice.Header, "NOTES_1", Utils.LimitChars(Notes1, 60));
                SDOHelper.Write(sInvoice.Header, "NOTES_2", Utils.LimitChars(Notes2, 60));
                SDOHelper.Write(sInvoice.Header, "NOTES_3", Utils.LimitChars(Notes3, 60));
                SDOHelper.Write(sInvoice.Header, "TAKEN_BY", Utils.LimitChars(TakenBy, 60));

                SDOHelper.Write(sInvoice.Header, "ORDER_NUMBER", Utils.LimitChars(OrderNumber, 7));
                SDOHelper.Write(sInvoice.Header, "CUST_ORDER_NUMBER", Utils.LimitChars(CustomerOrderNumber, 60));
                SDOHelper.Write(sInvoice.Header, "PAYMENT_REF", Utils.LimitChars(PaymentRef, 30));

                // The global nominal code and global details are always cleared to empty strings,
                // whatever this invoice holds.
                SDOHelper.Write(sInvoice.Header, "GLOBAL_NOM_CODE", "");
                SDOHelper.Write(sInvoice.Header, "GLOBAL_DETAILS", "");

                SDOHelper.Write(sInvoice.Header, "INVOICE_TYPE_CODE", SageAccountsProvider.ConvertToSageInvoiceType(WorkSpace, this.InvoiceType));
                SDOHelper.Write(sInvoice.Header, "PAYMENT_TYPE", SageAccountsProvider.ConvertToSageTransactionType(WorkSpace, this.PaymentType));


                // Each InvoiceItem adds one new row to sInvoice.Items. A row's failure, such as a
                // bad department, aborts the whole invoice, because Update is never reached.
                foreach (InvoiceItem item in this.Items) {
                    dynamic sItem = SDOHelper.Add(sInvoice.Items);
                    SDOHelper.Write(sItem, "STOCK_CODE", Utils.LimitChars(item.StockCode, 30));

                    // The item's own project id takes precedence over DefaultProjectId. When both
                    // are null, PROJECT_ID is not written at all.
                    if (item.SageProjectId != null) {
                        SDOHelper.Write(sItem, "PROJECT_ID", item.SageProjectId.Value);
                    }
                    else if (this.DefaultProjectId != null) {
                        SDOHelper.Write(sItem, "PROJECT_ID", this.DefaultProjectId.Value);
                    }

                    // Text receives the full, unmodified description, while DESCRIPTION gets the
                    // ReducePostingText result cut to 60 characters.
                    sItem.Text = item.Description;

                    SDOHelper.Write(sItem, "DESCRIPTION", Utils.LimitChars(ReducePostingText(item.Description), 60));
                    SDOHelper.Write(sItem, "NOMINAL_CODE", Utils.LimitChars(item.NominalCode, 8));
                    SDOHelper.Write(sItem, "TAX_CODE", item.TaxCode);
                    SDOHelper.Write(sItem, "QTY_ORDER", item.OrderQuantity);
                    SDOHelper.Write(sItem, "UNIT_PRICE", item.UnitPrice);
                    SDOHelper.Write(sItem, "NET_AMOUNT", item.NetAmount);
                    SDOHelper.Write(sItem, "TAX_AMOUNT", item.TaxAmount);
                    SDOHelper.Write(sItem, "COMMENT_1", Utils.LimitChars(item.Comment1, 60));
                    SDOHelper.Write(sItem, "COMMENT_2", Utils.LimitChars(item.Comment2, 60));

                    SDOHelper.Write(sItem, "UNIT_OF_SALE", Utils.LimitChars(item.UnitOfSale, 8));
                    SDOHelper.Write(sItem, "FULL_NET_AMOUNT", item.FullNetAmount);
                    SDOHelper.Write(sItem, "TAX_RATE", item.TaxRate);
                    SDOHelper.Write(sItem, "EXT_ORDER_REF", Utils.LimitChars(item.ExtOrderRef, 30));


                    // convert to number
                    short dept;
                    // The department string must parse as a short. Empty or non-numeric values,
                    // e.g. "Sales", throw a SageException.
                    if (short.TryParse(item.Department, out dept))
                    {
                        SDOHelper.Write(sItem, "DEPT_NUMBER", dept);
                    }
                    else
                    {
                        throw new SageException("The Dept Number \"" + item.Department + "\" was not recognised.");
                    }
                }

                // Only this call commits the invoice; every write above only fills the in-memory
                // posting object.
                rValue = sInvoice.Update();

                // This repeats the "no number" test from before posting. It reads back the number
                // Sage assigned, casts it to int and stores its string form, so later calls on
                // this instance carry a real number.
                if (InvoiceNumber == null || InvoiceNumber == "" || InvoiceNumber == "0") {
                    InvoiceNumber = ((int)SDOHelper.Read(sInvoice.Header, "INVOICE_NUMBER")).ToString();
                }

            }
            catch (Exception ex) {
                // When the SDO engine recorded an error, its code and text go into the message.
                // Otherwise a generic message is used. Both paths keep the original exception as
                // the inner exception.
                if (SDOEngine.LastError != null) {
                    throw new SageException("Unable to post invoice.\n\n" + SDOEngine.LastError.Code.ToString() + " - " + SDOEngine.LastError.Text, ex);
                }

                throw new SageException("Unable to post Invoice. See inner exception for details.", ex);
            }

            return rValue;
        }
    }
}
