/*
 * Holds three groups of posting fields, prefixed SI_, SR_ and SD_, each with its own date, posted
 * date, details and invoice reference. Only the SI_ group has a list of splits, which the
 * constructor creates empty. The SR_ and SD_ groups hold a single split's tax code, net amount and
 * tax amount as plain values, and SR_ adds a bank code and a split nominal code. Post does
 * nothing.
 */
using Garrora.Accounting.Interfaces;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage200
{

    public class Sage200SalesReceipt : ISalesReceipt
    {
        public string AccountRef { get; set; }
        public DateTime SI_Date { get; set; }
        public DateTime SI_PostedDate { get; set; }
        public string SI_Details { get; set; }
        public string SI_InvoiceRef { get; set; }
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

        public Sage200SalesReceipt()
        {
            SI_Splits = new List<TransactionSplit>();
        }

        public void Post()
        {
        }       

    }

}
