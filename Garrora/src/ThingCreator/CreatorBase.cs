/*
 * Holds the shared callback types and the tax-code resolution used by creators derived from this
 * abstract base. Each selector delegate gets a mutable event-args object: the handler writes its
 * choice (a selected record, a list of items or tax codes) and may set Cancel, and the caller
 * reads those properties back once the call returns. The two static helpers collect the distinct
 * tax code IDs on the time, material and misc lines of a job or quote. They ask the multi-tax
 * selector only when some group holds more than one code, then fill any code still unset from the
 * single code in use or from the configured default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garrora.Data;

namespace Garrora.ThingCreator
{
    /// <summary>
    /// Only subclasses can create instances, since the class is abstract and its constructor is
    /// protected; it holds no instance state.
    /// </summary>
    public abstract class CreatorBase
    {
        #region Events
        /// <summary>
        /// Every selector delegate returns void, so a handler's answer travels back only through
        /// the properties it sets on the args object it was given.
        /// </summary>
        public delegate void QuoteSelectorDelegate(QuoteSelectorEventArgs e);
        public delegate void JobSelectorDelegate(JobSelectorEventArgs e);
        public delegate void SOSelectorDelegate(SOSelectorEventArgs e);
        public delegate void POSelectorDelegate(POSelectorEventArgs e);
        public delegate void PISelectorDelegate(PISelectorEventArgs e);
        public delegate void InvoiceSelectorDelegate(InvoiceSelectorEventArgs e);
        public delegate void QuoteItemSelectorDelegate(QuoteItemSelectorEventArgs e);
        public delegate void JobItemSelectorDelegate(JobItemSelectorEventArgs e);
        public delegate void SOItemSelectorDelegate(SOItemSelectorEventArgs e);
        public delegate void POItemSelectorDelegate(POItemSelectorEventArgs e);
        public delegate void PIItemSelectorDelegate(PIItemSelectorEventArgs e);
        public delegate void MultiTaxSelectorDelegate(MultiTaxSelectorEventArgs e);
        #endregion

        #region EventArgs
        /// <summary>
        /// SelectedQuote stays null and Cancel stays false until a handler sets them; CompanyID is
        /// fixed by the caller at construction.
        /// </summary>
        public class QuoteSelectorEventArgs : EventArgs
        {
            public TQuote SelectedQuote { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public QuoteSelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        public class JobSelectorEventArgs : EventArgs
        {
            public TJob SelectedJob { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public JobSelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        public class SOSelectorEventArgs : EventArgs
        {
            public TSalesOrder SelectedSO { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public SOSelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        public class POSelectorEventArgs : EventArgs
        {
            public TPurchaseOrder SelectedPO { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public POSelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        public class PISelectorEventArgs : EventArgs
        {
            public TPurchaseInvoice SelectedPI { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public PISelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        public class InvoiceSelectorEventArgs : EventArgs
        {
            public TInvoice SelectedInvoice { get; set; }
            public int CompanyID { get; set; }
            public bool Cancel { get; set; }

            public InvoiceSelectorEventArgs(int companyID)
            {
                this.CompanyID = companyID;
            }
        }

        /// <summary>
        /// The constructor creates an empty QuoteItems list, so a handler can add items directly
        /// without a null check; IncludeCallout and IncludeCarriage default to false.
        /// </summary>
        public class QuoteItemSelectorEventArgs : EventArgs
        {
            public TQuote Quote { get; set; }
            public List<TQuoteItem> QuoteItems { get; set; }
            public bool IncludeCallout { get; set; }
            public bool IncludeCarriage { get; set; }
            public bool Cancel { get; set; }

            public QuoteItemSelectorEventArgs(TQuote quote)
            {
                this.Quote = quote;
                this.QuoteItems = new List<TQuoteItem>();
            }
        }

        /// <summary>
        /// The constructor creates an empty JobItems list, as in the quote version, so handlers
        /// only append to it.
        /// </summary>
        public class JobItemSelectorEventArgs : EventArgs
        {
            public TJob Job { get; set; }
            public List<TJobItem> JobItems { get; set; }
            public bool IncludeCallout { get; set; }
            public bool IncludeCarriage { get; set; }
            public bool Cancel { get; set; }

            public JobItemSelectorEventArgs(TJob job)
            {
                this.Job = job;
                this.JobItems = new List<TJobItem>();
            }
        }

        /// <summary>
        /// Unlike the quote and job item args, the sales order, purchase order and purchase invoice
        /// item args carry IncludeCarriage but no IncludeCallout.
        /// </summary>
        public class SOItemSelectorEventArgs : EventArgs
        {
            public TSalesOrder SO { get; set; }
            public List<TSalesOrderItem> SOItems { get; set; }
            public bool IncludeCarriage { get; set; }
            public bool Cancel { get; set; }

            public SOItemSelectorEventArgs(TSalesOrder so)
            {
                this.SO = so;
                this.SOItems = new List<TSalesOrderItem>();
            }
        }

        public class POItemSelectorEventArgs : EventArgs
        {
            public TPurchaseOrder PO { get; set; }
            public List<TPurchaseOrderItem> POItems { get; set; }
            public bool IncludeCarriage { get; set; }
            public bool Cancel { get; set; }

            public POItemSelectorEventArgs(TPurchaseOrder po)
            {
                this.PO = po;
                this.POItems = new List<TPurchaseOrderItem>();
            }
        }

        public class PIItemSelectorEventArgs : EventArgs
        {
            public TPurchaseInvoice PI { get; set; }
            public List<TPurchaseInvoiceItem> PIItems { get; set; }
            public bool IncludeCarriage { get; set; }
            public bool Cancel { get; set; }

            public PIItemSelectorEventArgs(TPurchaseInvoice pi)
            {
                this.PI = pi;
                this.PIItems = new List<TPurchaseInvoiceItem>();
            }
        }

        /// <summary>
        /// Carries both the question and the answer for tax-code selection: the Show flags say
        /// which groups hold mixed codes, and the three TTaxCode properties, which start null, are
        /// the handler's answer.
        /// </summary>
        public class MultiTaxSelectorEventArgs : EventArgs
        {
            /// <summary>
            /// These setters are private, so only the constructor sets the flags and a handler can
            /// read them but not change them.
            /// </summary>
            public bool ShowTime { get; private set; }
            public bool ShowMat { get; private set; }
            public bool ShowMisc { get; private set; }
            public TTaxCode MaterialCode { get; set; }
            public TTaxCode MiscCode { get; set; }
            public TTaxCode TimeCode { get; set; }
            public bool Cancel { get; set; }

            public MultiTaxSelectorEventArgs(bool showtime, bool showmats, bool showmisc)
            {
                this.ShowTime = showtime;
                this.ShowMat = showmats;
                this.ShowMisc = showmisc;
            }
        }
        #endregion

        /// <summary>
        /// As a const, its value is compiled into any code that reads it, so changing it means
        /// rebuilding every assembly that uses it.
        /// </summary>
        public const bool NEWCREATORSTUFF = false;

        /// <summary>
        /// Resolves one tax code each for time, material and misc lines. Example: time lines on
        /// codes 3 and 5, material lines all on 3, no misc lines; only showtime is true, so the
        /// selector runs. If the handler sets just TimeCode, MatCode falls back to code 3 read with
        /// AnyButDraft, and MiscCode, with no codes, falls back to the MiscTaxCode setting read
        /// with Archived.
        /// </summary>
        protected static TJob.TJobInvoiceCreationTaxWrapper ProcessJobItemsForTaxWrapper(TJob job, MultiTaxSelectorDelegate multiTaxSelector)
        {
            // All three codes start null, and the null checks further down treat a code that is
            // still null as unresolved.
            TJob.TJobInvoiceCreationTaxWrapper result = new TJob.TJobInvoiceCreationTaxWrapper(null, null, null);
            try
            {
                List<int> timecodes = new List<int>();
                // Contains keeps each tax code ID once, so the list's Count is the number of
                // distinct codes in the Times_IncludingDeleted collection, in first-seen order.
                foreach (TJobItem ji in job.Times_IncludingDeleted)
                {
                    if (!timecodes.Contains(ji.TaxCodeID))
                    {
                        timecodes.Add(ji.TaxCodeID);
                    }
                }

                List<int> matcodes = new List<int>();
                foreach (TJobItem ji in job.Materials_IncludingDeleted)
                {
                    if (!matcodes.Contains(ji.TaxCodeID))
                    {
                        matcodes.Add(ji.TaxCodeID);
                    }
                }

                List<int> misccodes = new List<int>();
                foreach (TJobItem ji in job.Misc_IncludingDeleted)
                {
                    if (!misccodes.Contains(ji.TaxCodeID))
                    {
                        misccodes.Add(ji.TaxCodeID);
                    }
                }

                // A group counts as mixed only with two or more distinct codes; zero or one code
                // needs no choice from the user.
                bool showtime = timecodes.Count > 1;
                bool showmats = matcodes.Count > 1;
                bool showmisc = misccodes.Count > 1;

                // The selector is skipped when no group is mixed or when the caller passed no
                // delegate, and then every code comes from the fallbacks below.
                if ((showtime || showmisc || showmats) && multiTaxSelector != null)
                {
                    MultiTaxSelectorEventArgs e = new MultiTaxSelectorEventArgs(showtime, showmats, showmisc);
                    multiTaxSelector(e);
                    // A handler that does not cancel has all three properties copied, even ones it
                    // left null; those nulls are filled by the fallbacks below. On Cancel nothing
                    // is copied and every code falls back.
                    if (!e.Cancel)
                    {
                        result.MatCode = e.MaterialCode;
                        result.MiscCode = e.MiscCode;
                        result.TimeCode = e.TimeCode;
                    }
                }

                // Fallback order: the one distinct code when there is exactly one, otherwise the
                // code named in the settings. That also covers a mixed group the handler left
                // unset, where the settings default is used rather than any of the codes actually
                // on the lines.
                if (result.MatCode == null)
                {
                    if (matcodes.Count == 1)
                    {
                        result.MatCode = new TTaxCode(matcodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        // The settings hold a code rather than an ID, so GetIDFromCode turns it
                        // into an ID before the tax code is loaded, using the Archived read option
                        // rather than AnyButDraft.
                        result.MatCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.MaterialsTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }

                if (result.MiscCode == null)
                {
                    if (misccodes.Count == 1)
                    {
                        result.MiscCode = new TTaxCode(misccodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        result.MiscCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.MiscTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }

                if (result.TimeCode == null)
                {
                    if (timecodes.Count == 1)
                    {
                        result.TimeCode = new TTaxCode(timecodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        // Time lines fall back to the LabourTaxCode setting; there is no setting
                        // named for time itself.
                        result.TimeCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.LabourTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its stack trace intact, so callers
                // see the original failure and no partial result is returned.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Follows the same steps as the job version, over the quote's Times, Materials and Misc
        /// collections, with the same selector call, fallbacks and defaults.
        /// </summary>
        protected static TQuote.TQuoteInvoiceCreationTaxWrapper ProcessQuoteItemsForTaxWrapper(TQuote quote, MultiTaxSelectorDelegate multiTaxSelector)
        {
            TQuote.TQuoteInvoiceCreationTaxWrapper result = new TQuote.TQuoteInvoiceCreationTaxWrapper(null, null, null);
            try
            {
                List<int> timecodes = new List<int>();
                foreach (TQuoteItem ji in quote.Times_IncludingDeleted)
                {
                    if (!timecodes.Contains(ji.TaxCodeID))
                    {
                        timecodes.Add(ji.TaxCodeID);
                    }
                }

                List<int> matcodes = new List<int>();
                foreach (TQuoteItem ji in quote.Materials_IncludingDeleted)
                {
                    if (!matcodes.Contains(ji.TaxCodeID))
                    {
                        matcodes.Add(ji.TaxCodeID);
                    }
                }

                List<int> misccodes = new List<int>();
                foreach (TQuoteItem ji in quote.Misc_IncludingDeleted)
                {
                    if (!misccodes.Contains(ji.TaxCodeID))
                    {
                        misccodes.Add(ji.TaxCodeID);
                    }
                }

                // As in the job version, only a group with two or more distinct codes is flagged
                // for the selector.
                bool showtime = timecodes.Count > 1;
                bool showmats = matcodes.Count > 1;
                bool showmisc = misccodes.Count > 1;

                if ((showtime || showmisc || showmats) && multiTaxSelector != null)
                {
                    MultiTaxSelectorEventArgs e = new MultiTaxSelectorEventArgs(showtime, showmats, showmisc);
                    multiTaxSelector(e);
                    if (!e.Cancel)
                    {
                        result.MatCode = e.MaterialCode;
                        result.MiscCode = e.MiscCode;
                        result.TimeCode = e.TimeCode;
                    }
                }

                // Same fallback order as for jobs: exactly one distinct code is used directly;
                // zero codes, or a mixed group left unset, take the configured default.
                if (result.MatCode == null)
                {
                    if (matcodes.Count == 1)
                    {
                        result.MatCode = new TTaxCode(matcodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        result.MatCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.MaterialsTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }

                if (result.MiscCode == null)
                {
                    if (misccodes.Count == 1)
                    {
                        result.MiscCode = new TTaxCode(misccodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        result.MiscCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.MiscTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }

                if (result.TimeCode == null)
                {
                    if (timecodes.Count == 1)
                    {
                        result.TimeCode = new TTaxCode(timecodes[0], TTaxCode.eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        result.TimeCode = new TTaxCode(TTaxCode.GetIDFromCode(Settings.Tax.LabourTaxCode), TTaxCode.eReadOptions.Archived);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows unchanged with its stack trace, as in the job version.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Protected and empty, so only a derived class can create an instance and nothing here
        /// needs setting up.
        /// </summary>
        protected CreatorBase()
        {
        }
    }
}
