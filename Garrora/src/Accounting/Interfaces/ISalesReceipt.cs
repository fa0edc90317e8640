/*
 * Groups three sets of fields for one customer account under the SI_, SR_ and SD_ prefixes. SI_
 * has a list of splits, SR_ adds a bank code and one nominal split, and SD_ has one tax split.
 * Each set has its own date and posted date.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Interfaces
{
    public interface ISalesReceipt
    {
        string AccountRef { get; set; }

        DateTime SI_Date { get; set; }
        DateTime SI_PostedDate { get; set; }
        string SI_Details { get; set; }
        string SI_InvoiceRef { get; set; }
        List<TransactionSplit> SI_Splits { get; set; }

        DateTime SR_Date { get; set; }
        DateTime SR_PostedDate { get; set; }
        string SR_Details { get; set; }
        string SR_InvoiceRef { get; set; }
        string SR_BankCode { get; set; }
        string SR_SplitNominalCode { get; set; }
        short SR_SplitTaxCode { get; set; }
        double SR_SplitNetAmount { get; set; }
        double SR_SplitTaxAmount { get; set; }

        DateTime SD_Date { get; set; }
        DateTime SD_PostedDate { get; set; }
        string SD_Details { get; set; }
        string SD_InvoiceRef { get; set; }
        short SD_SplitTaxCode { get; set; }
        double SD_SplitNetAmount { get; set; }
        double SD_SplitTaxAmount { get; set; }

        /// <summary>
        /// Takes no arguments and returns nothing, so every field it needs must be set beforehand.
        /// </summary>
        void Post();
    }
}
