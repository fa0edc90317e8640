/*
 * Records the outcome of posting one business record and gathers those outcomes into a printable
 * batch posting report. Each PostFeedbackContainer starts unsuccessful with a "processing..."
 * comment, and it builds a short description from the record's type and reference.
 * PostFeedbackContainer_Print holds the list of results. It supplies a fixed report name, filename
 * and table name through IIsPrintable and returns itself as the object to print.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class PostFeedbackContainer
    {
        #region Public Properties
        
        public TBase BaseObject { get; set; }

        public Boolean Success { get; set; }

        public String Comment { get; set; }

        public String Description { get; set; }

        #endregion
        
        #region Constructors
        
        public PostFeedbackContainer(TBase baseObject)
        {
            Success = false;
            BaseObject = baseObject;
            Comment = "processing...";
            // Description stays null for a null record or for any type not tested below. The type
            // checks run in order and the first match wins. For example, a TCredit gets "Credit "
            // followed by its FullCreditNumber.
            if (BaseObject != null)
            {
                if (baseObject is TInvoice)
                {
                    TInvoice invoice = baseObject as TInvoice;
                    Description = "Invoice " + invoice.FullInvoiceNumber;
                }
                else if (baseObject is TCredit)
                {
                    TCredit credit = baseObject as TCredit;
                    Description = "Credit " + credit.FullCreditNumber;
                }
                else if (baseObject is TPurchaseOrder)
                {
                    TPurchaseOrder purchaseOrder = baseObject as TPurchaseOrder;
                    Description = "PO " + purchaseOrder.FullPONumber;
                }
                else if (baseObject is TPurchaseInvoice)
                {
                    TPurchaseInvoice purchaseInvoice = baseObject as TPurchaseInvoice;
                    // A purchase invoice label joins the invoice reference and the company name
                    // with a single space.
                    Description = "PI " + purchaseInvoice.InvoiceRef + " " + purchaseInvoice.CompanyName;
                }
            }
        }
        #endregion
    }
    
    public class PostFeedbackContainer_Print : IIsPrintable
    {
        #region IIsPrintable Members

        /// <summary>
        /// The list is not created here and stays null until the caller assigns it.
        /// </summary>
        public List<PostFeedbackContainer> Items { get; set; }

        public string OutputFilename
        {
            get { return "BatchPostingReport"; }
        }

        public string PrintName
        {
            get { return "Batch Posting Report"; }
        }

        public Type PrintType
        {
            get { return GetType(); }
        }

        public string PrintDatabaseTableName
        {
            get { return "ONID"; }
        }

        public object GetInternalObject
        {
            get { return this; }
        }
        public bool UseInternalObjectAsRoot
        {
            get { return false; }
        }
        #endregion
    }
}
