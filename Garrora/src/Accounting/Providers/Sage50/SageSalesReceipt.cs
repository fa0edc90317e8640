/*
 * Holds one sales receipt as plain settable properties: an account reference, a late-bound
 * workspace object, and three groups of dated fields marked by the SI_, SR_ and SD_ prefixes, with
 * no logic beyond initialising the split list.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// A sales receipt.
    /// </summary>
    internal partial class SageSalesReceipt : Interfaces.ISalesReceipt
    {
        /// <summary>
        /// Typed dynamic, so member access on it is resolved at run time, not checked by the
        /// compiler.
        /// </summary>
        public dynamic WorkSpace { get; set; }

        public string AccountRef { get; set; }

        public DateTime SI_Date { get; set; }
        public DateTime SI_PostedDate { get; set; }
        public string SI_Details { get; set; }
        public string SI_InvoiceRef { get; set; }
        /// <summary>
        /// Only this group holds a list of splits. The SR_ and SD_ groups each carry one split as
        /// separate scalar fields.
        /// </summary>
        public List<TransactionSplit> SI_Splits { get; set; }

        public DateTime SR_Date { get; set; }
        public DateTime SR_PostedDate { get; set; }
        public string SR_Details { get; set; }
        public string SR_InvoiceRef { get; set; }
        public string SR_BankCode { get; set; }
        public string SR_SplitNominalCode { get; set; }
        public short SR_SplitTaxCode { get; set; }
        public double SR_SplitNetAmount { get; set; }
        public double SR_SplitTaxAmount { get; set; }

        public DateTime SD_Date { get; set; }
        public DateTime SD_PostedDate { get; set; }
        public string SD_Details { get; set; }
        public string SD_InvoiceRef { get; set; }
        public short SD_SplitTaxCode { get; set; }
        public double SD_SplitNetAmount { get; set; }
        public double SD_SplitTaxAmount { get; set; }

        public SageSalesReceipt()
        {
            // Starts empty so callers can add splits without a null check, though the public
            // setter can still replace it or set it to null.
            SI_Splits = new List<TransactionSplit>();
        }
    }
}
