/*
 * Adds invoice behaviour to the TInvoice partial class: releasing loaded related objects on
 * disposal, picking the next invoice number, expanding #TAG# placeholders in template text,
 * building a new invoice from a template, and loading invoice lists by SQL.
 * CreateInvoiceFromTemplate copies header fields, item groups and live items from a template
 * invoice. It sends Notes and each item's descriptions through ApplyTemplateReplacementTags, using
 * the due date and an optional source object. It stamps CreatedFromRecurringItemID on the result,
 * and GetListForRecurringItem later queries that field. Most list methods exclude templates with
 * [IsTemplate]={false}, while GetListOfTemplates selects only templates.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Garrora.Accounting;
using Garrora.Data;

namespace Garrora.Data
{
    public partial class TInvoice : TBase, Garrora.Accounting.Interfaces.IAccountingInvoiceObject, Garrora.Interfaces.IHasProjects, Garrora.Interfaces.IObjectLinkDescription, Garrora.Interfaces.IHasSalesOrders, Garrora.Interfaces.IHasQuotes
    {
        /// <summary>
        /// Returns at once when already disposed, so a repeated call does nothing further. Each
        /// loaded related object is disposed and its field nulled. Each loaded collection has every
        /// element disposed, then is cleared and nulled, so the invoice no longer keeps those
        /// objects reachable. base.Dispose runs last, after every related object here has been
        /// released.
        /// </summary>
        public override void Dispose()
        {
            if (this.Disposed)
                return;

            // Only the reference is dropped; unlike the fields below, this object is not disposed
            // by the invoice.
            _ClassificationContainer = null;

            // The invoice disposes its loaded company, so that object must not still be in use
            // elsewhere once this invoice is disposed.
            if (_Company != null)
            {
                _Company.Dispose();
                _Company = null;
            }

            if (_CreatedByUser != null)
            {
                _CreatedByUser.Dispose();
                _CreatedByUser = null;
            }

            if (_Credits != null)
            {
                // Elements are disposed before Clear because, once the list is cleared and the
                // field nulled, they can no longer be reached from here.
                foreach (TCredit item in _Credits)
                    item.Dispose();
                _Credits.Clear();
                _Credits = null;
            }

            if (_DeliveryAddress != null)
            {
                _DeliveryAddress.Dispose();
                _DeliveryAddress = null;
            }

            if (_InvoiceAddress != null)
            {
                _InvoiceAddress.Dispose();
                _InvoiceAddress = null;
            }

            if (_InvoiceCategoryClassification != null)
            {
                _InvoiceCategoryClassification.Dispose();
                _InvoiceCategoryClassification = null;
            }

            if (_Items_IncludingDeleted != null)
            {
                foreach (TInvoiceItem item in _Items_IncludingDeleted)
                    item.Dispose();
                _Items_IncludingDeleted.Clear();
                _Items_IncludingDeleted = null;
            }

            if (_Projects != null)
            {
                foreach (TProject item in _Projects)
                    item.Dispose();
                _Projects.Clear();
                _Projects = null;
            }

            if (_PurchaseOrders != null)
            {
                foreach (TPurchaseOrder item in _PurchaseOrders)
                    item.Dispose();
                _PurchaseOrders.Clear();
                _PurchaseOrders = null;
            }

            if (_Quotes != null)
            {
                foreach (TQuote item in _Quotes)
                    item.Dispose();
                _Quotes.Clear();
                _Quotes = null;
            }

            if (_SalesOrders != null)
            {
                foreach (TSalesOrder item in _SalesOrders)
                    item.Dispose();
                _SalesOrders.Clear();
                _SalesOrders = null;
            }

            if (_v3InvoiceAddressObject != null)
            {
                _v3InvoiceAddressObject.Dispose();
                _v3InvoiceAddressObject = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Read-only tax label for printing. On the first read it copies
        /// Settings.Invoices.Defaults.DefaultPrintTaxLabel into _TaxLabelPrint and sets
        /// TaxLabel_CACHED. In the code here, later reads return that copy without consulting the
        /// settings again.
        /// </summary>
        public string InvoiceTaxLabelDisplay
        {
            get
            {
                if (!TaxLabel_CACHED)
                {
                    _TaxLabelPrint = Settings.Invoices.Defaults.DefaultPrintTaxLabel;
                    TaxLabel_CACHED = true;
                }
                return _TaxLabelPrint;
            }
        }

        /// <summary>
        /// Builds the display text from the invoice number. For example, number 1052 gives "Inv
        /// 1052", or "Inv 1052 (Deleted)" when ArchivedOrDeleted is true, so archived invoices are
        /// also shown as Deleted.
        /// </summary>
        public override string ToString()
        {
            string Result = "Inv " + this.InvoiceNumber.ToString();

            if (this.ArchivedOrDeleted)
                Result += " (Deleted)";

            return Result;
        }

        /// <summary>
        /// The invoice contact of the linked company, or null when the invoice has no company.
        /// </summary>
        public TContact Contact
        {
            get
            {
                if (this.Company != null)
                    return this.Company.InvoiceContact;

                return null;
            }
        }

        /// <summary>
        /// The next number is one past the highest InvoiceNumber among non-template invoices kept
        /// by the {!deleted} and {!archived} filters, raised to
        /// Settings.Invoices.Numbering.StartingNumber when that is larger. With a highest number of
        /// 41 and a starting number of 100 it returns 100; with 150 and 100 it returns 151.
        /// Templates are left out, so their numbers never move the sequence.
        /// </summary>
        public int GetNextInvoiceNumber()
        {
            int lastNumber;
            try
            {
                int? maxNumber = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select max(InvoiceNumber) from invoice WHERE [IsTemplate]={false} {!deleted} {!archived} "));
                // Null means the query matched no rows, so counting starts from zero; a starting
                // number of 1 then gives 1.
                if (maxNumber.HasValue)
                    lastNumber = maxNumber.Value;
                else
                    lastNumber = 0;
            }
            catch
            {
                // Any database error is passed on to the caller, so no number is handed out from
                // an unknown highest value.
                throw;
            }

            // Comparing with lastNumber + 1 lets a starting number set above the current highest
            // one skip the gap in one step. A starting number at or below the next value has no
            // effect.
            if (Settings.Invoices.Numbering.StartingNumber > lastNumber + 1)
                return Settings.Invoices.Numbering.StartingNumber;

            return lastNumber + 1;
        }

        /// <param name="dueDate">Due date used to evaluate the due date tags</param>
        public static string ApplyTemplateReplacementTags(string s, DateTime dueDate, TBase sourceObject)
        {
            //#TODAY# = today
            s = s.Replace("#TODAY#", DateTime.Today.ToString("dd/MM/yyyy"));

            //#TOMORROW# = tomorrow
            s = s.Replace("#TOMORROW#", DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"));

            //#YESTERDAY# = yesterday
            s = s.Replace("#YESTERDAY#", DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"));

            //start of this month
            DateTime dtStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Each tag starts and ends with #, so a short tag can never match inside a longer one:
            // #FIRST_OF_MONTH1# cannot match within #FIRST_OF_MONTH10#, nor #DUE_DATE# within
            // #DUE_DATE_MONTH1#. The order of the date replacements therefore does not change the
            // result. Dates use the custom pattern dd/MM/yyyy, whose / is the current culture's
            // date separator. Tags without DUE in the name count from DateTime.Today; the DUE
            // variants further down count from dueDate.
            s = s.Replace("#FIRST_OF_MONTH#", dtStart.ToString("dd/MM/yyyy"));

            //start of month +1
            DateTime dtStart1 = dtStart.AddMonths(1);
            // Month offsets are added to day 1, which exists in every month. Each
            // #FIRST_OF_MONTHn# is therefore day 1 of the month n months ahead, with no day
            // clamping.
            s = s.Replace("#FIRST_OF_MONTH1#", dtStart1.ToString("dd/MM/yyyy"));

            //start of month +2 etc
            DateTime dtStart2 = dtStart.AddMonths(2);
            s = s.Replace("#FIRST_OF_MONTH2#", dtStart2.ToString("dd/MM/yyyy"));
            DateTime dtStart3 = dtStart.AddMonths(3);
            s = s.Replace("#FIRST_OF_MONTH3#", dtStart3.ToString("dd/MM/yyyy"));

            DateTime dtStart4 = dtStart.AddMonths(4);
            s = s.Replace("#FIRST_OF_MONTH4#", dtStart4.ToString("dd/MM/yyyy"));

            DateTime dtStart5 = dtStart.AddMonths(5);
            s = s.Replace("#FIRST_OF_MONTH5#", dtStart5.ToString("dd/MM/yyyy"));

            DateTime dtStart6 = dtStart.AddMonths(6);
            s = s.Replace("#FIRST_OF_MONTH6#", dtStart6.ToString("dd/MM/yyyy"));

            DateTime dtStart7 = dtStart.AddMonths(7);
            s = s.Replace("#FIRST_OF_MONTH7#", dtStart7.ToString("dd/MM/yyyy"));

            DateTime dtStart8 = dtStart.AddMonths(8);
            s = s.Replace("#FIRST_OF_MONTH8#", dtStart8.ToString("dd/MM/yyyy"));

            DateTime dtStart9 = dtStart.AddMonths(9);
            s = s.Replace("#FIRST_OF_MONTH9#", dtStart9.ToString("dd/MM/yyyy"));

            DateTime dtStart10 = dtStart.AddMonths(10);
            s = s.Replace("#FIRST_OF_MONTH10#", dtStart10.ToString("dd/MM/yyyy"));

            DateTime dtStart11 = dtStart.AddMonths(11);
            s = s.Replace("#FIRST_OF_MONTH11#", dtStart11.ToString("dd/MM/yyyy"));

            DateTime dtStart12 = dtStart.AddMonths(12);
            s = s.Replace("#FIRST_OF_MONTH12#", dtStart12.ToString("dd/MM/yyyy"));

            // Used only to derive #END_OF_MONTH12#; no #FIRST_OF_MONTH13# tag is replaced.
            DateTime dtStart13 = dtStart.AddMonths(13);

            //end of this moth
            DateTime dtEnd = dtStart1.AddDays(-1);
            // The end of month n is the first day of month n+1 minus one day. This gives the right
            // last day for 28, 29, 30 and 31 day months without any table of month lengths, which
            // is why #END_OF_MONTH12# needs dtStart13.
            s = s.Replace("#END_OF_MONTH#", dtEnd.ToString("dd/MM/yyyy"));
            DateTime dtEnd1 = dtStart2.AddDays(-1);
            s = s.Replace("#END_OF_MONTH1#", dtEnd1.ToString("dd/MM/yyyy"));
            DateTime dtEnd2 = dtStart3.AddDays(-1);
            s = s.Replace("#END_OF_MONTH2#", dtEnd2.ToString("dd/MM/yyyy"));
            DateTime dtEnd3 = dtStart4.AddDays(-1);
            s = s.Replace("#END_OF_MONTH3#", dtEnd3.ToString("dd/MM/yyyy"));
            DateTime dtEnd4 = dtStart5.AddDays(-1);
            s = s.Replace("#END_OF_MONTH4#", dtEnd4.ToString("dd/MM/yyyy"));
            DateTime dtEnd5 = dtStart6.AddDays(-1);
            s = s.Replace("#END_OF_MONTH5#", dtEnd5.ToString("dd/MM/yyyy"));
            DateTime dtEnd6 = dtStart7.AddDays(-1);
            s = s.Replace("#END_OF_MONTH6#", dtEnd6.ToString("dd/MM/yyyy"));
            DateTime dtEnd7 = dtStart8.AddDays(-1);
            s = s.Replace("#END_OF_MONTH7#", dtEnd7.ToString("dd/MM/yyyy"));
            DateTime dtEnd8 = dtStart9.AddDays(-1);
            s = s.Replace("#END_OF_MONTH8#", dtEnd8.ToString("dd/MM/yyyy"));
            DateTime dtEnd9 = dtStart10.AddDays(-1);
            s = s.Replace("#END_OF_MONTH9#", dtEnd9.ToString("dd/MM/yyyy"));
            DateTime dtEnd10 = dtStart11.AddDays(-1);
            s = s.Replace("#END_OF_MONTH10#", dtEnd10.ToString("dd/MM/yyyy"));
            DateTime dtEnd11 = dtStart12.AddDays(-1);
            s = s.Replace("#END_OF_MONTH11#", dtEnd11.ToString("dd/MM/yyyy"));
            DateTime dtEnd12 = dtStart13.AddDays(-1);
            s = s.Replace("#END_OF_MONTH12#", dtEnd12.ToString("dd/MM/yyyy"));

            //due date
            s = s.Replace("#DUE_DATE#", dueDate.ToString("dd/MM/yyyy"));

            // AddMonths keeps the day number when the target month has it, and otherwise clamps to
            // that month's last day. A due date on day 31, moved one month into a 30-day month,
            // lands on day 30.
            s = s.Replace("#DUE_DATE_MONTH1#", dueDate.AddMonths(1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH2#", dueDate.AddMonths(2).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH3#", dueDate.AddMonths(3).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH4#", dueDate.AddMonths(4).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH5#", dueDate.AddMonths(5).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH6#", dueDate.AddMonths(6).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH7#", dueDate.AddMonths(7).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH8#", dueDate.AddMonths(8).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH9#", dueDate.AddMonths(9).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH10#", dueDate.AddMonths(10).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH11#", dueDate.AddMonths(11).ToString("dd/MM/yyyy"));

            s = s.Replace("#DUE_DATE_MONTH12#", dueDate.AddMonths(12).ToString("dd/MM/yyyy"));

            // These tags move the due date n months and then back one day. A due date on day 15
            // gives day 14 of the month n months later. A day-31 due date moved into a 30-day
            // month is clamped to day 30, and minus one gives day 29.
            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH1#", dueDate.AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH2#", dueDate.AddMonths(2).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH3#", dueDate.AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH4#", dueDate.AddMonths(4).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH5#", dueDate.AddMonths(5).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH6#", dueDate.AddMonths(6).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH7#", dueDate.AddMonths(7).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH8#", dueDate.AddMonths(8).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH9#", dueDate.AddMonths(9).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH10#", dueDate.AddMonths(10).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH11#", dueDate.AddMonths(11).AddDays(-1).ToString("dd/MM/yyyy"));

            s = s.Replace("#DAY_BEFORE_DUE_DATE_MONTH12#", dueDate.AddMonths(12).AddDays(-1).ToString("dd/MM/yyyy"));

            //start of this month DUE
            DateTime dtDueStart = new DateTime(dueDate.Year, dueDate.Month, 1);
            // Same first-of-month and end-of-month scheme as above, but anchored on the month of
            // dueDate instead of today, so these results depend only on the due date passed in.
            s = s.Replace("#FIRST_OF_DUE_MONTH#", dtDueStart.ToString("dd/MM/yyyy"));

            //start of month +1
            DateTime dtDueStart1 = dtDueStart.AddMonths(1);
            s = s.Replace("#FIRST_OF_DUE_MONTH1#", dtDueStart1.ToString("dd/MM/yyyy"));

            //start of month +2 etc
            DateTime dtDueStart2 = dtDueStart.AddMonths(2);
            s = s.Replace("#FIRST_OF_DUE_MONTH2#", dtDueStart2.ToString("dd/MM/yyyy"));
            DateTime dtDueStart3 = dtDueStart.AddMonths(3);
            s = s.Replace("#FIRST_OF_DUE_MONTH3#", dtDueStart3.ToString("dd/MM/yyyy"));

            DateTime dtDueStart4 = dtDueStart.AddMonths(4);
            s = s.Replace("#FIRST_OF_DUE_MONTH4#", dtDueStart4.ToString("dd/MM/yyyy"));

            DateTime dtDueStart5 = dtDueStart.AddMonths(5);
            s = s.Replace("#FIRST_OF_DUE_MONTH5#", dtDueStart5.ToString("dd/MM/yyyy"));

            DateTime dtDueStart6 = dtDueStart.AddMonths(6);
            s = s.Replace("#FIRST_OF_DUE_MONTH6#", dtDueStart6.ToString("dd/MM/yyyy"));

            DateTime dtDueStart7 = dtDueStart.AddMonths(7);
            s = s.Replace("#FIRST_OF_DUE_MONTH7#", dtDueStart7.ToString("dd/MM/yyyy"));

            DateTime dtDueStart8 = dtDueStart.AddMonths(8);
            s = s.Replace("#FIRST_OF_DUE_MONTH8#", dtDueStart8.ToString("dd/MM/yyyy"));

            DateTime dtDueStart9 = dtDueStart.AddMonths(9);
            s = s.Replace("#FIRST_OF_DUE_MONTH9#", dtDueStart9.ToString("dd/MM/yyyy"));

            DateTime dtDueStart10 = dtDueStart.AddMonths(10);
            s = s.Replace("#FIRST_OF_DUE_MONTH10#", dtDueStart10.ToString("dd/MM/yyyy"));

            DateTime dtDueStart11 = dtDueStart.AddMonths(11);
            s = s.Replace("#FIRST_OF_DUE_MONTH11#", dtDueStart11.ToString("dd/MM/yyyy"));

            DateTime dtDueStart12 = dtDueStart.AddMonths(12);
            s = s.Replace("#FIRST_OF_DUE_MONTH12#", dtDueStart12.ToString("dd/MM/yyyy"));

            // Used only for #END_OF_DUE_MONTH12#, as dtStart13 is above.
            DateTime dtDueStart13 = dtDueStart.AddMonths(13);

            //end of this moth DUE
            DateTime dtDueEnd = dtDueStart1.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH#", dtDueEnd.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd1 = dtDueStart2.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH1#", dtDueEnd1.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd2 = dtDueStart3.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH2#", dtDueEnd2.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd3 = dtDueStart4.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH3#", dtDueEnd3.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd4 = dtDueStart5.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH4#", dtDueEnd4.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd5 = dtDueStart6.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH5#", dtDueEnd5.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd6 = dtDueStart7.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH6#", dtDueEnd6.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd7 = dtDueStart8.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH7#", dtDueEnd7.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd8 = dtDueStart9.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH8#", dtDueEnd8.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd9 = dtDueStart10.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH9#", dtDueEnd9.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd10 = dtDueStart11.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH10#", dtDueEnd10.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd11 = dtDueStart12.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH11#", dtDueEnd11.ToString("dd/MM/yyyy"));
            DateTime dtDueEnd12 = dtDueStart13.AddDays(-1);
            s = s.Replace("#END_OF_DUE_MONTH12#", dtDueEnd12.ToString("dd/MM/yyyy"));

            // Contract tags are expanded only when the source object is a TContract; for any other
            // source, including null, they stay in the text unchanged. They are expanded after all
            // date tags, so a date tag that appears inside contract text such as the title is left
            // literal.
            if (sourceObject is TContract)
            {
                s = s.Replace("#CONTRACT_NO#", ((TContract)sourceObject).FullRef);
                // string.Replace with a null new value removes the tag, so a missing customer
                // reference or title leaves nothing behind.
                s = s.Replace("#CONTRACT_CUST_REF#", ((TContract)sourceObject).CustomerReference);
                s = s.Replace("#CONTRACT_TITLE#", ((TContract)sourceObject).Title);
                // The value is formatted with the default currency's display format, not with the
                // invoice's own Currency.
                s = s.Replace("#CONTRACT_VALUE#", ((TContract)sourceObject).ContractValue.ToString(TCurrency.DefaultCurrency.DisplayFormat));

                // A missing classification replaces the tag with an empty string instead of
                // leaving #CONTRACT_LEVEL# or #CONTRACT_TYPE# in the output.
                if (((TContract)sourceObject).ContractLevelClassification != null)
                    s = s.Replace("#CONTRACT_LEVEL#", ((TContract)sourceObject).ContractLevelClassification.Description);
                else
                    s = s.Replace("#CONTRACT_LEVEL#", "");
                if (((TContract)sourceObject).ContractTypeClassification != null)
                    s = s.Replace("#CONTRACT_TYPE#", ((TContract)sourceObject).ContractTypeClassification.Description);
                else
                    s = s.Replace("#CONTRACT_TYPE#", "");

                // #CONTRACT_START_DATE# is replaced first, but because it ends in # right after
                // DATE, it cannot match inside #CONTRACT_START_DATE_MONTH_AND_YEAR#. The pattern
                // MMMM yyyy gives the full month name in the current culture followed by the
                // four-digit year.
                if (((TContract)sourceObject).StartDate.HasValue)
                {
                    s = s.Replace("#CONTRACT_START_DATE#", ((TContract)sourceObject).StartDate.Value.ToString("dd/MM/yyyy"));
                    s = s.Replace("#CONTRACT_START_DATE_MONTH_AND_YEAR#", ((TContract)sourceObject).StartDate.Value.ToString("MMMM yyyy"));
                }
                else
                {
                    s = s.Replace("#CONTRACT_START_DATE#", "");
                    s = s.Replace("#CONTRACT_START_DATE_MONTH_AND_YEAR#", "");
                }

                // End dates follow the same rules as start dates, giving empty text when no end
                // date is set.
                if (((TContract)sourceObject).EndDate.HasValue)
                {
                    s = s.Replace("#CONTRACT_END_DATE#", ((TContract)sourceObject).EndDate.Value.ToString("dd/MM/yyyy"));
                    s = s.Replace("#CONTRACT_END_DATE_MONTH_AND_YEAR#", ((TContract)sourceObject).EndDate.Value.ToString("MMMM yyyy"));
                }
                else
                {
                    s = s.Replace("#CONTRACT_END_DATE#", "");
                    s = s.Replace("#CONTRACT_END_DATE_MONTH_AND_YEAR#", "");
                }
            }

            return s;
        }


        /// <param name="template">template to create invoice from</param>
        /// <param name="dueDate">Invoice Date</param>

        public static TInvoice CreateInvoiceFromTemplate(TInvoice template, int RecurringItemID, DateTime dueDate, DateTime? occurrenceDate, TCompany scheduleCompany)
        {
            // Convenience overload with no source object, so contract tags in the template text
            // are not expanded.
            return CreateInvoiceFromTemplate(template, RecurringItemID, dueDate, occurrenceDate, null, scheduleCompany);
        }

        /// <summary>
        /// Builds and saves a new invoice from a template. Header fields are copied first, then
        /// item groups, then live items in ItemOrder order, followed by a single Update on the
        /// invoice. The new invoice records RecurringItemID and, when given, the occurrence date,
        /// and its InvoiceDate is dueDate. Any exception propagates to the caller; the finally
        /// block cancels the invoice if it is still in Edit state.
        /// </summary>
        public static TInvoice CreateInvoiceFromTemplate(TInvoice template, int RecurringItemID, DateTime dueDate, DateTime? occurrenceDate, TBase sourceObject, TCompany scheduleCompany)
        {
            TInvoice resultObject = null;
            TInvoice newI = null;
            try
            {

                //
                //create new fields based on template
                //

                newI = new TInvoice();
                // Add runs before any field or child is set, and the items below copy newI.ID into
                // InvoiceID after this call.
                newI.Add();

                newI.CreatedFromRecurringItemID = RecurringItemID;
                if (occurrenceDate.HasValue)
                {
                    newI.RecurringOccurrenceDate = occurrenceDate.Value;
                }

                newI.InvoiceDate = dueDate;
                // A schedule company overrides the template's company, but the invoice and
                // delivery addresses below still come from the template.
                if (scheduleCompany != null)
                {
                    newI.CompanyID = scheduleCompany.ID;
                }
                else
                {
                    newI.CompanyID = template.CompanyID;
                }
                newI.InvoiceAddressID = template.InvoiceAddressID;
                newI.DeliveryAddressID = template.DeliveryAddressID;
                newI.InvoiceReference = template.InvoiceReference;
                newI.OrderReference = template.OrderReference;
                newI.Prefix = template.Prefix;
                newI.Terms = template.Terms;
                newI.NettMonthly = template.NettMonthly;
                // DespatchDate is copied only when the template has one; otherwise the new invoice
                // keeps the value it had after Add.
                if (template.DespatchDate.HasValue)
                {
                    newI.DespatchDate = template.DespatchDate;
                }
                newI.InvoiceCategoryClassificationID = template.InvoiceCategoryClassificationID;
                // Notes go through tag replacement with the same due date and source object as the
                // item descriptions.
                newI.Notes = ApplyTemplateReplacementTags(template.Notes, dueDate, sourceObject);
                newI.Currency = template.Currency;
                newI.RoundItemTax = template.RoundItemTax;
                newI.Carriage = template.Carriage;
                newI.CarriageTaxCodeID = template.CarriageTaxCodeID;
                newI.Commissioned = template.Commissioned;
                newI.CarriageNominalCode = template.CarriageNominalCode;
                newI.GroupedView = template.GroupedView;

                //
                //copy itemGroups
                //
                Dictionary<int, int> groupIDMapping = new Dictionary<int, int>();

                // groupIDMapping maps each template group ID to the ID of the group created for
                // it, so items can be moved into the matching new group. The mapping relies on
                // AddItemGroup having given newGroup its ID by the time it is read. Dictionary.Add
                // throws if two template groups share an ID. Only Qty and Description are copied
                // to each group.
                foreach (var item in template.ItemGroups)
                {
                    TItemGroup newGroup = newI.AddItemGroup();
                    newGroup.Qty = item.Qty;
                    newGroup.Description = item.Description;
                    groupIDMapping.Add(item.ID, newGroup.ID);
                }

                //
                //copy items
                //

                List<TInvoiceItem> items = template.Items_IncludingDeleted;

                // Sorting by ItemOrder makes the new items get added in template order. List.Sort
                // is not stable, so items with equal ItemOrder values may be copied in either
                // order.
                items.Sort(delegate (TInvoiceItem a, TInvoiceItem b)
                {
                    return a.ItemOrder.CompareTo(b.ItemOrder);
                });

                // The source list includes deleted template items. These are skipped, and only live
                // items are copied.
                foreach (TInvoiceItem item in items)
                {
                    if (item.InMemoryDeleted)
                        continue;

                    TInvoiceItem newI_Item = new TInvoiceItem();

                    //important to add before copying product allocation
                    newI.AddItem(newI_Item);

                    // ItemDate is today's date, not dueDate, so an invoice created for a later due
                    // date still carries the creation day on its items.
                    newI_Item.ItemDate = DateTime.Today;
                    newI_Item.InvoiceID = newI.ID;

                    newI_Item.Quantity = item.Quantity;
                    newI_Item.AccountsDepartment = item.AccountsDepartment;
                    newI_Item.SageNominalCode = item.SageNominalCode;
                    // Items whose group is 0, or whose group is not among the copied groups, keep
                    // the new item's default GroupID.
                    if (item.GroupID > 0 && groupIDMapping.ContainsKey(item.GroupID))
                    {
                        newI_Item.GroupID = groupIDMapping[item.GroupID];
                    }

                    // Without a product allocation only the quantity is set. With one, a new
                    // allocation is created with the same product and quantity, instead of sharing
                    // the template's allocation.
                    if (item.ProductAllocation == null)
                    {
                        newI_Item.Quantity = item.Quantity;
                    }
                    else
                    {
                        newI_Item.ProductAllocation = new TProductAllocation();
                        newI_Item.ProductAllocation.Add();
                        newI_Item.ProductAllocation.ParentObject = newI_Item;
                        newI_Item.ProductAllocation.ProductID = item.ProductAllocation.ProductID;
                        newI_Item.ProductAllocation.Quantity = item.ProductAllocation.Quantity;
                        // Copied allocations always control stock, whatever the template
                        // allocation's setting.
                        newI_Item.ProductAllocation.ControlsStock = true;
                        // The allocation is updated before its ID is read, so ProductAllocationID
                        // takes the value present after Update.
                        newI_Item.ProductAllocation.Update();
                        newI_Item.ProductAllocationID = newI_Item.ProductAllocation.ID;
                    }

                    // The plain and formatted descriptions both go through tag replacement with
                    // the same arguments, so they expand the same tags to the same values.
                    newI_Item.Description = ApplyTemplateReplacementTags(item.Description, dueDate, sourceObject);
                    newI_Item.Description_Formatted = ApplyTemplateReplacementTags(item.Description_Formatted, dueDate, sourceObject);
                    newI_Item.Price = item.Price;
                    newI_Item.Markup = item.Markup;
                    newI_Item.UnitOfSale = item.UnitOfSale;
                    newI_Item.PartRef = item.PartRef;
                    newI_Item.TaxCodeID = item.TaxCodeID;
                    newI_Item.CommissionRate = item.CommissionRate;
                }



                //
                // commit
                //
                newI.Update();
                // resultObject is set only after Update returns, so an exception in any earlier
                // step skips this and propagates.
                resultObject = newI;


            }
            finally
            {
                if (newI != null)
                {
                    // This check sits in finally, so it also runs when an exception escapes the
                    // copying steps. An invoice whose State is no longer Edit is left alone.
                    if (newI.State == eState.Edit)
                        newI.Cancel();
                }
            }

            return resultObject;
        }

        /// <summary>
        /// Runs the given SQL through GetListSQL and returns the invoices as TSuperBase items in
        /// the same order, for callers that work with the base type.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            var r = new List<TSuperBase>();
            foreach (TInvoice i in GetListSQL(SQL, false))
                r.Add(i);
            return r;
        }

        public static List<TInvoice> GetListOfTemplates()
        {
            // Only templates, the invoices that CreateInvoiceFromTemplate copies from, filtered by
            // {!dad}.
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where [IsTemplate]={true} {!dad}", DatabaseTableName), false);
        }

        public static List<TInvoice> GetListForRecurringItem(int RecurringItemID)
        {
            // Finds invoices stamped with the given recurring item ID, which
            // CreateInvoiceFromTemplate sets on every invoice it builds.
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where [CreatedFromRecurringItemID]={1} {!dad}", DatabaseTableName, RecurringItemID), false);
        }

        public static List<TInvoice> GetListByProduct(int productID)
        {
            string sql = "";

            // An invoice with several items allocating the same product would appear once per item
            // through the joins; DISTINCT collapses those repeats into one row per invoice.
            sql = "select DISTINCT Invoice.* FROM (Invoice INNER JOIN InvoiceItem ON Invoice.ID = InvoiceItem.InvoiceID) INNER JOIN ProductAllocation";
            sql += " ON (ProductAllocation.ID = InvoiceItem.ProductAllocationID) WHERE ProductAllocation.ProductID = {0} ";


            // The {!dad} clause is formatted separately for each of the three joined tables and
            // appended after the WHERE condition, so each table gets its own clause.
            string dad1 = Garrora.Data.Sql.Format("{!dad}", true, DatabaseTableName);
            string dad2 = Garrora.Data.Sql.Format("{!dad}", true, TInvoiceItem.DatabaseTableName);
            string dad3 = Garrora.Data.Sql.Format("{!dad}", true, TProductAllocation.DatabaseTableName);

            sql = Garrora.Data.Sql.Format(sql, true, DatabaseTableName, productID) + " " + dad1 + " " + dad2 + " " + dad3;

            return GetListSQL(sql, false);
        }

        public static List<TInvoice> GetListForAccountManager(int accountManagerID, DateTime startDate, DateTime endDate)
        {
            // Both bounds are formatted by the current database's FormatDateAndTime and compared
            // with >= and <=, so invoices dated exactly on either bound are included.
            string startDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // The inner join on Company keeps only invoices whose company has the given account
            // manager; templates are excluded.
            return GetListSQL(Garrora.Data.Sql.Format("select {0}.* from {0} INNER JOIN [Company] ON ([Company].[ID]={0}.[CompanyID] AND [Company].[AccountManagerID]={1}) WHERE [IsTemplate]={false} AND [InvoiceDate]>=" + startDateSql + " AND [InvoiceDate]<=" + endDateSql + " {!dad}", true, DatabaseTableName, DatabaseTableName, accountManagerID), false);
        }
        
        /// <summary>
        /// Only eReadOptions.Active appends {!dad}. Any other read option returns the company's
        /// non-template invoices in the date range without that clause.
        /// </summary>
        public static List<TInvoice> GetList(int companyId, DateTime startDate, DateTime endDate, eReadOptions readOptions = eReadOptions.Active)
        {
            string startDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string sql = "select  * from {0} WHERE [IsTemplate]={false} AND [InvoiceDate]>=" + startDateSql + " AND [InvoiceDate]<=" + endDateSql + " and [CompanyID]={1}";
            if (readOptions == eReadOptions.Active)
            {
                sql += "{!dad}";
            }

            sql = Sql.Format(sql, true, DatabaseTableName, DatabaseTableName, companyId);

            return GetListSQL(sql, false);
        }

        /// <summary>
        /// All non-template invoices in the inclusive date range that pass {!dad}.
        /// </summary>
        public static List<TInvoice> GetList(DateTime startDate, DateTime endDate)
        {
            string startDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where [IsTemplate]={false} AND [InvoiceDate]>=" + startDateSql + " AND [InvoiceDate]<=" + endDateSql + " {!dad}", DatabaseTableName), false);
        }

        public static List<TInvoice> GetList(DateTime startDate, DateTime endDate, bool onlyUnposted)
        {
            string startDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endDateSql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string sql;
            // onlyUnposted adds [PostedAccounts]={false}; otherwise posted and unposted invoices
            // are both returned.
            if (onlyUnposted)
            {
                sql = Garrora.Data.Sql.Format("select * from {0} where [PostedAccounts]={false} AND [IsTemplate]={false} AND [InvoiceDate]>=" + startDateSql + " AND [InvoiceDate]<=" + endDateSql + " {!dad}", DatabaseTableName);
            }
            else
            {
                sql = Garrora.Data.Sql.Format("select * from {0} where [IsTemplate]={false} AND [InvoiceDate]>=" + startDateSql + " AND [InvoiceDate]<=" + endDateSql + " {!dad}", DatabaseTableName);
            }

            return GetListSQL(sql, false);
        }

        /// <summary>
        /// Returns up to top non-template invoices. The query has no ORDER BY, so which rows come
        /// back is up to the database.
        /// </summary>
        public static List<TInvoice> GetListTEST(int top)
        {
            return GetListSQL(Garrora.Data.Sql.Format("select top {0} * from {1} where [IsTemplate]={false} {!dad} ", top, DatabaseTableName), false);
        }

        /// <summary>
        /// Every non-template invoice that passes {!dad}.
        /// </summary>
        public static List<TInvoice> GetList()
        {
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where [IsTemplate]={false} {!dad} ", DatabaseTableName), false);
        }

        public static List<TInvoice> GetArchivedAndDeleted()
        {
            // This query has no {!dad} clause and no IsTemplate filter, so archived or deleted
            // templates are returned along with ordinary invoices.
            return GetListSQL(Garrora.Data.Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName), false);
        }

        /// <summary>
        /// Same unposted switch as the dated overload, without a date range.
        /// </summary>
        public static List<TInvoice> GetList(bool onlyUnposted)
        {
            string sql;
            if (onlyUnposted)
            {
                sql = Garrora.Data.Sql.Format("select * from {0} where [PostedAccounts]={false} AND [IsTemplate]={false} {!dad} ", DatabaseTableName);
            }
            else
            {
                sql = Garrora.Data.Sql.Format("select * from {0} where [IsTemplate]={false} {!dad} ", DatabaseTableName);
            }

            return GetListSQL(sql, false);
        }



    }

}
