/*
 * Posts a sales invoice, a sales receipt and a sales discount as three successive Sage
 * transactions through the workspace. Each is built as a TransactionPost header plus splits and
 * committed with Update, and each later posting runs only if the previous Update returned true.
 * The posting numbers of the receipt and discount are then used to look up their first splits. The
 * invoice's own linked splits are walked one by one, allocating receipt money first and discount
 * money once the receipt is used up. Success and any exception are both reported to the user by
 * message box rather than returned.
 */
using System;
using System.Windows.Forms;

namespace Garrora.Accounting.Providers.Sage50
{
    internal partial class SageSalesReceipt : Garrora.Accounting.Interfaces.ISalesReceipt
    {
        public void Post()
        {
            // header is reused for all three postings, while headerdata is only used afterwards to
            // read posted transactions back by posting number.
            dynamic header, headerdata;
            dynamic split = null;
            dynamic control, nominal;
            // These posting and split numbers stay zero until the matching Update succeeds and
            // they are read back.
            int transnumber = 0;
            int receiptnumber = 0;
            int receiptsplit = 0;
            int discountnumber = 0;
            int discountsplit = 0;

            //start of sales receipt posting transaction

            try
            {
                header = WorkSpace.CreateObject("TransactionPost");
                // Control and nominal records are created up front but only read after the receipt
                // has posted, to find the discount nominal code.
                control = WorkSpace.CreateObject("ControlData");
                nominal = WorkSpace.CreateObject("NominalData");

                SDOHelper.Write(header.Header, "ACCOUNT_REF", AccountRef);
                SDOHelper.Write(header.Header, "DATE", SI_Date);
                SDOHelper.Write(header.Header, "POSTED_DATE", SI_PostedDate);
                SDOHelper.Write(header.Header, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SI));
                SDOHelper.Write(header.Header, "DETAILS", SI_Details);
                SDOHelper.Write(header.Header, "INV_REF", SI_InvoiceRef);
                double allocationamount, receiptremaining, discountremaining;
                // Each invoice split becomes one posted split, with its date and details copied
                // back from the header so they match exactly.
                foreach (TransactionSplit s in SI_Splits)
                {
                    split = SDOHelper.Add(header.Items);
                    SDOHelper.Write(split, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SI));
                    SDOHelper.Write(split, "NOMINAL_CODE", s.NominalCode);
                    SDOHelper.Write(split, "TAX_CODE", s.TaxCode);
                    SDOHelper.Write(split, "NET_AMOUNT", s.NetAmount);
                    SDOHelper.Write(split, "TAX_AMOUNT", s.TaxAmount);
                    SDOHelper.Write(split, "DATE", (DateTime)SDOHelper.Read(header.Header, "DATE"));
                    SDOHelper.Write(split, "DETAILS", (string)SDOHelper.Read(header.Header, "DETAILS"));
                }

                // Update returns true on success, after which PostingNumber identifies the stored
                // transaction for the later lookups.
                if (header.Update())
                {
                    transnumber = header.PostingNumber;
                    header = null;
                    split = null;

                    // A fresh TransactionPost is needed because each one carries a single
                    // transaction.
                    header = WorkSpace.CreateObject("TransactionPost");

                    SDOHelper.Write(header.Header, "ACCOUNT_REF", AccountRef);
                    SDOHelper.Write(header.Header, "DATE", SR_Date);
                    SDOHelper.Write(header.Header, "POSTED_DATE", SR_PostedDate);
                    SDOHelper.Write(header.Header, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SR));
                    SDOHelper.Write(header.Header, "DETAILS", SR_Details);
                    SDOHelper.Write(header.Header, "INV_REF", SR_InvoiceRef);
                    // The receipt is the only posting that carries a bank code.
                    SDOHelper.Write(header.Header, "BANK_CODE", SR_BankCode);

                    // The receipt has exactly one split, whose gross total drives receipt
                    // allocation below.
                    split = SDOHelper.Add(header.Items);
                    SDOHelper.Write(split, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SR));
                    SDOHelper.Write(split, "NOMINAL_CODE", SR_SplitNominalCode);
                    SDOHelper.Write(split, "TAX_CODE", SR_SplitTaxCode);
                    SDOHelper.Write(split, "NET_AMOUNT", SR_SplitNetAmount);
                    SDOHelper.Write(split, "TAX_AMOUNT", SR_SplitTaxAmount);
                    SDOHelper.Write(split, "DATE", (DateTime)SDOHelper.Read(header.Header, "DATE"));
                    SDOHelper.Write(split, "DETAILS", (string)SDOHelper.Read(header.Header, "DETAILS"));

                    if (header.Update())
                    {
                        receiptnumber = header.PostingNumber;
                        header = null;
                        split = null;

                        // Control record 1 holds the sales discount nominal number, and the
                        // nominal record read by it supplies the ACCOUNT_REF written as the
                        // discount split's nominal code.
                        control.Read(1);
                        nominal.Read((int)SDOHelper.Read(control, "SDISCOUNT_NO")); //Sales Discount nominal code

                        header = WorkSpace.CreateObject("TransactionPost");

                        SDOHelper.Write(header.Header, "ACCOUNT_REF", AccountRef);
                        SDOHelper.Write(header.Header, "DATE", SD_Date);
                        SDOHelper.Write(header.Header, "POSTED_DATE", SD_PostedDate);
                        SDOHelper.Write(header.Header, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SD));
                        SDOHelper.Write(header.Header, "DETAILS", SD_Details);
                        SDOHelper.Write(header.Header, "INV_REF", SD_InvoiceRef);

                        split = SDOHelper.Add(header.Items);
                        SDOHelper.Write(split, "TYPE", (byte)SageAccountsProvider.GetTransType(WorkSpace, SageAccountsProvider.garroraTransType.SD));
                        SDOHelper.Write(split, "NOMINAL_CODE", (string)SDOHelper.Read(nominal, "ACCOUNT_REF"));
                        SDOHelper.Write(split, "TAX_CODE", SD_SplitTaxCode);
                        SDOHelper.Write(split, "NET_AMOUNT", SD_SplitNetAmount);
                        SDOHelper.Write(split, "TAX_AMOUNT", SD_SplitTaxAmount);
                        SDOHelper.Write(split, "DATE", (DateTime)SDOHelper.Read(header.Header, "DATE"));
                        SDOHelper.Write(split, "DETAILS", (string)SDOHelper.Read(header.Header, "DETAILS"));

                        if (header.Update())
                        {
                            discountnumber = header.PostingNumber;
                            // header is not cleared here, so it still refers to the discount
                            // posting object when passed to AllocatePayments below.
                            split = null;

                            // FIRST_SPLIT of the receipt and discount headers gives the split
                            // numbers that invoice splits are allocated against.
                            headerdata = WorkSpace.CreateObject("HeaderData");
                            headerdata.Read(receiptnumber);
                            receiptsplit = (int)SDOHelper.Read(headerdata, "FIRST_SPLIT");
                            headerdata.Read(discountnumber);
                            discountsplit = (int)SDOHelper.Read(headerdata, "FIRST_SPLIT");
                            // The invoice header is read last so that split ends up as a cursor
                            // over the invoice's own linked splits.
                            headerdata.Read(transnumber);
                            split = headerdata.Link;
                            split.MoveFirst();
                        }
                    }
                }
                // End of sales receipt posting transaction
                receiptremaining = SR_SplitNetAmount + SR_SplitTaxAmount;
                // Both targets are gross amounts; for example a receipt of 100 net plus 20 tax
                // gives 120 to allocate.
                discountremaining = SD_SplitNetAmount + SD_SplitTaxAmount;

                split.MoveFirst();

                do
                {
                    // Each invoice split is allocated at its gross value, net plus tax.
                    allocationamount = (double)SDOHelper.Read(split, "NET_AMOUNT") + (double)SDOHelper.Read(split, "TAX_AMOUNT");
                    // If both receipt and discount are exhausted while invoice splits remain, the
                    // posting is treated as unbalanced and reported as an error.
                    if (receiptremaining == 0d && discountremaining == 0d)
                        throw new SageException("Unallocated splits remaining after Receipt and Discount fully cleared during SalesReceipt transaction");
                    // Both amounts are passed by reference, so whatever AllocatePayments leaves in
                    // them carries into the next check and the next split.
                    AllocatePayments(header, split, receiptsplit, ref allocationamount, ref receiptremaining);
                    // Discount is drawn on only once the receipt is fully used; with receipt 120
                    // and invoice splits of 100 and 25, the discount is reached only on the second
                    // split.
                    if (receiptremaining == 0d)
                        AllocatePayments(header, split, discountsplit, ref allocationamount, ref discountremaining);
                } while (split.MoveNext());
                MessageBox.Show("Posting allocation has been successful");
            }
            catch (System.Exception Err)
            {
                // Any failure, including the thrown SageException, ends up here and is shown to
                // the user instead of being rethrown.
                MessageBox.Show(Err.Message, "SDO Examples", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
