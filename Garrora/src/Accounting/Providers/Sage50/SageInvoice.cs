/*
 * Holds the fields of one Sage 50 invoice and posts it in the way the caller picks, chaining
 * PostInvoice, PostTransaction and PostGoodOutTransactions so that each later step runs only if
 * the steps before it succeeded. ReducePostingText is a static helper that flattens multi-line
 * text according to the configured posting text option.
 */
using Garrora.Accounting.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garrora.Accounting.Providers.Sage50
{
    public partial class SageInvoice : IInvoice, IStringNumbered
    {
        /// <summary>Company object or workspace, dependant on the Sage version. If you want to post the invoice in the background, set this variable</summary>
        public dynamic WorkSpace { get; set; }

        /// <summary>Company object or workspace, dependant on the Sage version. If you want to post the invoice in the background, set this variable</summary>
        public dynamic SDOEngine { get; set; }

        public int? DefaultProjectId { get; set; }

        public string InvoiceNumber { get; set; }
        public string Prefix { get; set; }
        /// <summary>5 character numeric or default value</summary>
        public string AccountRef { get; set; }
        /// <summary>The customer's name</summary>
        public string Name { get; set; }
        public Address InvoiceAddress { get; set; }

        public Address DeliveryAddress { get; set; }
        /// <summary>if left blank, the DeliveryAddress.Address0 will take this value</summary>
        public string DeliveryName { get; set; }

        public string CustomerTelephone { get; set; }
        public string ContactName { get; set; }


        /// <summary>Not to be used for DT/SA</summary>
        public string GlobalTaxCode { get; set; }
        public double? ForeignRate { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public double CarriageForeignNetAmount { get; set; }
        public double CarriageForeignTaxAmount { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public string CarriageNominalCode_CC { get; set; }
        public string CarriageNominalCode_Dept { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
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

        /// <summary>
        /// Creates both addresses and the item list up front, so callers can set address fields and
        /// add items straight away without null checks.
        /// </summary>
        public SageInvoice()
            : base()
        {
            InvoiceAddress = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
            DefaultProjectId = null;
        }

        public bool Post(PostType postType)
        {
            // Posts with no goods-out step, so the fresh error list is never used.
            return Post(postType, false, new List<string>());
        }

        /// <summary>
        /// The &amp;&amp; operators short-circuit. For example, with InvoiceAndLedger, a false
        /// result from PostInvoice means PostTransaction never runs. Goods-out runs only when
        /// createStocktransaction is true and every earlier step returned true. Any PostType value
        /// not handled here leaves the result false. stockAdjustmentErrors is passed through
        /// unchanged to PostGoodOutTransactions.
        /// </summary>
        public bool Post(PostType postType, bool createStocktransaction, List<string> stockAdjustmentErrors)
        {
            bool i = false;

            switch (postType)
            {
                case PostType.InvoiceOnly:
                    i = PostInvoice(false);
                    break;

                case PostType.LedgerOnly:
                    i = PostTransaction() && (!createStocktransaction || PostGoodOutTransactions(InvoiceNumber, stockAdjustmentErrors));
                    break;

                case PostType.InvoiceAndLedger:
                    i = PostInvoice(true) && PostTransaction() && (!createStocktransaction || PostGoodOutTransactions(InvoiceNumber, stockAdjustmentErrors));
                    break;
            }

            return i;
        }

        /// <summary>
        /// Line breaks are treated as CR. For "A\r\nB\r\n", FirstLine gives "A", CommaSeparated
        /// gives "A, B" and SpaceSeparated gives "A B " with the trailing space kept. Any other
        /// option returns the text unchanged. A null s throws in every branch except that last one.
        /// </summary>
        public static string ReducePostingText(string s)
        {
            if (Garrora.Settings.Accounts.SageL50.PostingTextOption == Garrora.Settings.Accounts.SageL50.ePostingTextOption.FirstLine)
            {
                // LF characters are removed, not treated as breaks, so "A\nB" becomes "AB" instead
                // of being split.
                string[] sa = s.Replace("\n", "").Split(new char[] { '\r' });

                if (sa.GetLength(0) > 0)
                {
                    return sa[0];
                }
                else
                {
                    return "";
                }
            }
            else if (Garrora.Settings.Accounts.SageL50.PostingTextOption == Garrora.Settings.Accounts.SageL50.ePostingTextOption.CommaSeparated)
            {
                string s2 = s.Replace("\n", "").Replace("\r", ", ");
                // Only one trailing separator is trimmed, so text ending in "\r\n\r\n" still ends
                // with ", ".
                if (s2.EndsWith(", "))
                {
                    s2 = s2.Substring(0, s2.Length - 2);
                }
                return s2;
            }
            else if (Garrora.Settings.Accounts.SageL50.PostingTextOption == Garrora.Settings.Accounts.SageL50.ePostingTextOption.SpaceSeparated)
            {
                return s.Replace("\n", "").Replace("\r", " ");
            }
            return s;
        }
    }
}
