/*
 * Allocates one payment split against one receipt split through the Sage transaction post, booking
 * the smaller of the two remaining amounts and returning both remainders by ref so the caller can
 * carry leftovers on.
 */
using System;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting;


namespace Garrora.Accounting.Providers.Sage50
{
    internal partial class SageSalesReceipt : Interfaces.ISalesReceipt
    {
        private void AllocatePayments(dynamic oTransactionPost, dynamic oSplitData, int paymentSplitNumber, ref double splitRemainder, ref double paymentRemainder)
        {
            // Each successful pass zeroes one side, so the loop ends after a single allocation;
            // zero or negative amounts allocate nothing.
            while (splitRemainder > 0 && paymentRemainder > 0)
            {
                if (splitRemainder <= paymentRemainder)
                {
                    if ((oTransactionPost.AllocatePayment((int)oSplitData.RecordNumber, paymentSplitNumber, splitRemainder, System.DateTime.Today)))
                    {
                        // For example, split 30 and payment 50 allocates 30, leaving payment 20
                        // and split 0.
                        paymentRemainder = paymentRemainder - splitRemainder;
                        splitRemainder = splitRemainder - splitRemainder;
                    }
                    else
                    {
                        // Throwing leaves both remainders as they were before this pass.
                        throw new SageException("AllocatePayment error on SR/SD during SalesReceipt transaction");
                    }
                }
                else
                {
                    // For example, split 50 and payment 30 allocates 30, leaving split 20 and
                    // payment 0.
                    if ((oTransactionPost.AllocatePayment((int)oSplitData.RecordNumber, paymentSplitNumber, paymentRemainder, System.DateTime.Today)))
                    {
                        splitRemainder = splitRemainder - paymentRemainder;
                        paymentRemainder = paymentRemainder - paymentRemainder;
                    }
                    else
                    {
                        throw new SageException("AllocatePayment error on SR/SD during SalesReceipt transaction");
                    }
                }
            }
            return;
        }

    }

}
