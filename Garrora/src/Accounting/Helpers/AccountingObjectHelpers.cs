/*
 * Records the outcome of posting an accounting object to the configured provider and builds the
 * message shown for it. DoInvoicePostPostProcessing takes the caller's posted flag and whichever
 * provider feedback object is non-null. On success it marks the item posted, may copy the
 * provider's document number back, calls Update and writes a summary into the container. On
 * failure it fills the comment from the feedback and cancels the item.
 * GetAccountingObjectDescription supplies the document-type words used in those messages, and
 * provider branches follow the shared accounts settings, not which feedback object was passed.
 */
using Garrora.Accounting.Factories;
using Garrora.Accounting.Interfaces;
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garrora.Accounting.Helpers
{
    public class AccountingObjectHelpers
    {
        /// <summary>
        /// The container and the item are the outputs. Success is set true only on the path where
        /// the first Update call returns without throwing. stockTransactionErrors and the three
        /// feedback arguments may each be null.
        /// </summary>
        public void DoInvoicePostPostProcessing(IAccountingObject garroraItem, IStringNumbered accountingItem, Containers.PostFeedbackContainer container, List<string> stockTransactionErrors, Providers.Xero.Models.XeroPostFeedback xeroFeedback, Providers.Xero2.Models.XeroPostFeedback xero2Feedback,  Providers.QuickBooksOnline.QBOPostFeedback qboFeedback, bool posted)
        {
            if (posted)
            {
                garroraItem.PostedAccounts = true;
                // DateTime.Today is the local date with the time of day at midnight.
                garroraItem.PostedAccountsDate = DateTime.Today;

                INumberedAccountingObject ano = garroraItem as INumberedAccountingObject;
                // oldNumber keeps the number as it was before any provider number is copied in, so
                // the key-violation handler below can put it back.
                int oldNumber = 0;
                if (ano != null)
                {
                    oldNumber = ano.Number;

                    // Only one provider branch applies, and each copies the number only when its
                    // own settings allow it. For any other provider the number is left as it is.
                    if (Garrora.Settings.Accounts.Provider == AccountsProvider.SageL50)
                    {
                        if (!Garrora.Settings.Accounts.SageL50.UseGarroraNumbers)
                        {
                            if (Garrora.Settings.Accounts.SageL50.SynchroniseNumbers)
                            {
                                // Convert.ToInt32 throws on text that is not a whole number and
                                // gives 0 for null. A throw here propagates out before Update
                                // runs.
                                ano.Number = Convert.ToInt32(accountingItem.Number);
                            }
                        }
                    }
                    else if (Garrora.Settings.Accounts.Provider == AccountsProvider.Xero)
                    {
                        if (Garrora.Settings.Accounts.Xero.UseXeroDocumentNumbers && Garrora.Settings.Accounts.Xero.SaveXeroDocumentNumberBackIntoGarrora && !string.IsNullOrEmpty(accountingItem.Number))
                        {
                            // The number is split by scanning backwards from its last character.
                            // Trailing digits go to value; from the first non-digit met onwards,
                            // every character, digit or not, goes to prefix. For example
                            // "INV-0042" gives value "0042" and prefix "INV-", so the number
                            // becomes 42. "A1B23" gives prefix "A1B" and value "23".
                            bool notNumeric = false;
                            string prefix = "";
                            string value = "";
                            for (int i = accountingItem.Number.Length - 1; i >= 0; i--)
                            {
                                char ch = accountingItem.Number[i];
                                if (!notNumeric)
                                {
                                    if (ch < '0' || ch > '9')
                                    {
                                        notNumeric = true;
                                    }
                                }
                                if (notNumeric)
                                {
                                    prefix = ch.ToString() + prefix;
                                }
                                else
                                {
                                    value = ch.ToString() + value;
                                }
                            }

                            // The prefix is stored only when extraction is enabled, and it is
                            // stored even when empty: a purely numeric document number sets Prefix
                            // to "".
                            if (Garrora.Settings.Accounts.Xero.ExtractXeroPrefix)
                            {
                                ano.Prefix = prefix;
                            }

                            int i2;
                            // With no trailing digits (value is empty), or digits too large for an
                            // int, TryParse fails and Number keeps its previous value.
                            if (int.TryParse(value, out i2))
                            {
                                ano.Number = i2;
                            }
                        }
                    }
                    else if (Garrora.Settings.Accounts.Provider == AccountsProvider.QBO)
                    {
                        if (Garrora.Settings.Accounts.QBO.UseQuickbooksDocumentNumbers && Garrora.Settings.Accounts.QBO.SaveQBODocumentNumberBackIntoGarrora && !string.IsNullOrEmpty(accountingItem.Number))
                        {
                            // Same backwards split as the Xero branch, controlled by the QBO
                            // settings instead.
                            bool notNumeric = false;
                            string prefix = "";
                            string value = "";
                            for (int i = accountingItem.Number.Length - 1; i >= 0; i--)
                            {
                                char ch = accountingItem.Number[i];
                                if (!notNumeric)
                                {
                                    if (ch < '0' || ch > '9')
                                    {
                                        notNumeric = true;
                                    }
                                }
                                if (notNumeric)
                                {
                                    prefix = ch.ToString() + prefix;
                                }
                                else
                                {
                                    value = ch.ToString() + value;
                                }
                            }

                            if (Garrora.Settings.Accounts.QBO.ExtractQBOPrefix)
                            {
                                ano.Prefix = prefix;
                            }

                            int i2;
                            if (int.TryParse(value, out i2))
                            {
                                ano.Number = i2;
                            }
                        }
                    }
                }

                try
                {
                    // A GarroraKeyViolation from this Update is handled below by restoring the old
                    // number and calling Update once more. Any other exception propagates to the
                    // caller.
                    garroraItem.Update();

                    if (ano == null)
                    {
                        container.Comment = string.Format("Posted successfully : {0}", GetAccountingObjectDescription(garroraItem, false, true));                        
                    }
                    else
                    {
                        // Under Xero the message uses FullNumber rather than the bare Number used
                        // for the other providers.
                        if (Garrora.Settings.Accounts.Provider == AccountsProvider.Xero)
                        {
                            container.Comment = string.Format("Posted successfully : {0} {1}", GetAccountingObjectDescription(garroraItem, false, true), ano.FullNumber);
                        }
                        else
                        {
                            container.Comment = string.Format("Posted successfully : {0} {1}", GetAccountingObjectDescription(garroraItem, false, true), ano.Number);
                        }
                    }
                    container.Success = true;
                }
                catch (Core.Exceptions.GarroraKeyViolation)
                {
                    if (ano != null)
                    {
                        // i keeps the clashing number for the message before the old number is
                        // restored.
                        int i = ano.Number;

                        ano.Number = oldNumber;

                        try
                        {
                            // Retry with the original number. PostedAccounts and
                            // PostedAccountsDate set above are still on the item for this call.
                            garroraItem.Update();
                            container.Comment = string.Format("Posted successfully, but Garrora {0} not synchronised (new number clashes with existing Garrora {1} {2})", GetAccountingObjectDescription(garroraItem, true), GetAccountingObjectDescription(garroraItem, false, true), i);
                        }
                        catch (System.Exception exc)
                        {
                            container.Comment = string.Format("Posted successfully, but Garrora {0} could not be saved : {1}", GetAccountingObjectDescription(garroraItem, true), exc.Message);
                            // If saving the restored number also fails, the comment still reports
                            // the post, and the unsaved edits are cancelled to release the lock.
                            garroraItem.Cancel();
                        }
                    }
                }

                // These notes are appended to whatever Comment the success or key-violation path
                // left, including when the retry failed.
                if (stockTransactionErrors != null && stockTransactionErrors.Count > 0)
                {
                    container.Comment += "\n\nNote : Some stock transactions failed (possibly not enough stock in Line50) :-";
                    foreach (string x in stockTransactionErrors)
                    {
                        container.Comment += "\n" + x;
                    }
                }

                // Warnings from both Xero feedback kinds are appended one per line; QBO feedback
                // is consulted only on the failure path.
                if (xeroFeedback != null && xeroFeedback.Warnings.Count > 0)
                {
                    foreach (string w in xeroFeedback.Warnings)
                    {
                        container.Comment += "\nwarning: " + w;
                    }
                }

                if (xero2Feedback != null && xero2Feedback.Warnings.Count > 0)
                {
                    foreach (string w in xero2Feedback.Warnings)
                    {
                        container.Comment += "\nwarning: " + w;
                    }
                }
            }
            else
            {
                // Only the first non-null feedback is used, in the order Xero, Xero2, QBO. A
                // ValidationErrors status joins the errors one per line; any other status uses the
                // feedback's Message.
                if (xeroFeedback != null)
                {
                    if (xeroFeedback.PostStatus == Providers.Xero.Models.XeroPostFeedback.eXeroPostStatus.ValidationErrors)
                    {
                        StringBuilder errs = new StringBuilder();

                        foreach (string validationError in xeroFeedback.ValidationErrors)
                        {
                            // The newline is added only once the builder holds text, so errors "A"
                            // and "B" give "A\nB" with no leading line break.
                            errs.Append(errs.Length == 0 ? validationError : "\n" + validationError);
                        }

                        container.Comment = errs.ToString(); 
                    }
                    else
                    {
                        container.Comment = xeroFeedback.Message;
                    }
                }
                else if (xero2Feedback != null)
                {
                    if (xero2Feedback.PostStatus == Providers.Xero2.Models.XeroPostFeedback.eXeroPostStatus.ValidationErrors)
                    {
                        StringBuilder errs = new StringBuilder();

                        foreach (string validationError in xero2Feedback.ValidationErrors)
                        {
                            errs.Append(errs.Length == 0 ? validationError : "\n" + validationError);
                        }

                        container.Comment = errs.ToString();
                    }
                    else
                    {
                        container.Comment = xero2Feedback.Message;
                    }
                }
                else if (qboFeedback != null)
                {
                    if (qboFeedback.PostStatus == Providers.QuickBooksOnline.QBOPostFeedback.eQBOPostStatus.ValidationErrors)
                    {
                        StringBuilder errs = new StringBuilder();

                        foreach (string validationError in qboFeedback.ValidationErrors)
                        {
                            errs.Append(errs.Length == 0 ? validationError : "\n" + validationError);
                        }

                        container.Comment = errs.ToString();
                    }
                    else
                    {
                        container.Comment = qboFeedback.Message;
                    }
                }
                else
                {
                    // With no feedback object at all, this fixed text is the whole comment.
                    container.Comment = "Failed to post";
                }
                
                // Cancel runs on every failed post after the comment is written; PostedAccounts
                // and the date are not set on this path.
                garroraItem.Cancel();
            }
        }

        /// <summary>
        /// Maps the item's runtime type to a document word. lc true gives the lower-case form;
        /// otherwise longDescription picks between a full name and an abbreviation where one
        /// exists. For a TPurchaseOrder with lc false, longDescription gives "Purchase Order" and
        /// its absence gives "PO". TInvoice and TPurchaseCredit ignore longDescription, and any
        /// other type gives an empty string.
        /// </summary>
        public string GetAccountingObjectDescription(IAccountingObject inv, bool lc, bool longDescription = false)
        {
            string invoiceType = "";
            if (inv is Garrora.Data.TInvoice)
            {
                if (lc)
                {
                    invoiceType = "invoice";
                }
                else
                {
                    invoiceType = "Invoice";
                }
            }
            else if (inv is Garrora.Data.TCredit)
            {
                if (lc)
                {
                    invoiceType = "credit";
                }
                else
                {
                    if (longDescription)
                    {
                        invoiceType = "Credit Note";
                    }
                    else
                    {
                        invoiceType = "Credit";
                    }
                }
            }
            else if (inv is Garrora.Data.TPurchaseOrder)
            {
                if (lc)
                {
                    invoiceType = "purchase order";
                }
                else
                {
                    if (longDescription)
                    {
                        invoiceType = "Purchase Order";
                    }
                    else
                    {
                        invoiceType = "PO";
                    }
                }
            }
            else if (inv is Garrora.Data.TPurchaseInvoice)
            {
                if (lc)
                {
                    invoiceType = "purchase invoice";
                }
                else
                {
                    if (longDescription)
                    {
                        invoiceType = "Purchase Invoice";
                    }
                    else
                    {
                        invoiceType = "PI";
                    }
                }
            }
            else if (inv is Garrora.Data.TPurchaseCredit)
            {
                if (lc)
                {
                    invoiceType = "purchase credit";
                }
                else
                {
                    invoiceType = "PC";
                }
            }

            return invoiceType;
        }
    }
}
