/*
 * Builds a fixed catalogue of report descriptors when an instance is created, then hands out
 * subsets of it filtered for the current user. The constructor adds every entry in a fixed order,
 * and some entries are added only if a company check, an FGas record count or a settings flag
 * holds at that moment. After that the contents stay the same for the life of the instance.
 * GetAllowed walks the catalogue on each call and keeps each entry whose privilege is UNDEFINED or
 * held by the current user. GetAvailable narrows that result to entries flagged
 * AvailableForNewReports. Both return new lists in the order the entries were added.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data.X.Amalgamation;
using Garrora.Data.X.Amalgamation.Search;
using Garrora.Interfaces;
using Garrora.Search;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// Holds the catalogue and filters it. Nothing outside this class can add or remove entries, so
    /// which entries exist is decided once per instance, in the constructor.
    /// </summary>
    public class TReportDescriptionList
    {
        /// <summary>
        /// Private, and filled only by the constructor. Its order is the order of the Add calls
        /// below, and both public methods keep that order in what they return.
        /// </summary>
        List<ReportDescriptor> Reports = new List<ReportDescriptor>();

        /// <summary>
        /// Reads the current company, the FGas record list and two settings flags while it runs. If
        /// any of these change later, an existing instance does not notice; it needs a new instance
        /// to pick up the change. Privileges, on the other hand, are checked later at each
        /// GetAllowed call, not here.
        /// </summary>
        public TReportDescriptionList()
        {
            // Pairs the invoice and credit object types. It is passed through the constructor
            // overload that takes an extra list before the privilege, for the three invoice/credit
            // header entries.
            List<XASearchEngineBase.eObjectTypes> InvCredit = new List<XASearchEngineBase.eObjectTypes> { XASearchEngineBase.eObjectTypes.Invoices, XASearchEngineBase.eObjectTypes.Credits };
            // Same pairing at item level, used only by the two invoice/credit item entries in the
            // second region.
            List<XASearchEngineBase.eObjectTypes> InvCreditItems = new List<XASearchEngineBase.eObjectTypes> { XASearchEngineBase.eObjectTypes.InvoiceItems, XASearchEngineBase.eObjectTypes.CreditItems };

            #region GARRORA
            // The entries in this region all pass false as the first argument. A UNDEFINED
            // privilege, as here, means GetAllowed includes the entry for every user without
            // calling HasPrivilege.
            Reports.Add(new ReportDescriptor(false, "Company List", "Company", typeof(TCompanyField), typeof(TCompany), typeof(TCompanySearch), TConst.ePriv.UNDEFINED));
            // Summary entries in this file usually pass one summary type as both the object type
            // and the search type. For example, CompanySummaryReport appears twice here, together
            // with the same field type as the list entry above it.
            Reports.Add(new ReportDescriptor(false, "Company Summary", "Company", typeof(TCompanyField), typeof(CompanySummaryReport), typeof(CompanySummaryReport), TConst.ePriv.UNDEFINED));
            // Needs AccessJobSheets. A user without that privilege never gets this entry from
            // either public method.
            Reports.Add(new ReportDescriptor(false, "Jobsheet Summary", "Jobsheet", typeof(TJobField), typeof(XJobSheetSummaryReport), typeof(XJobSheetSummaryReport), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(false, "Jobsheet List", "Jobsheet", typeof(TJobField), typeof(TJob), typeof(TJobSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(false, "Jobsheet Summary", "Jobsheet", typeof(TJobField), typeof(JobSheetSummaryReport), typeof(JobSheetSummaryReport), TConst.ePriv.AccessJobSheets));
            // The object type TIncidentItem is also used by the tech incident entry below. The
            // field and search types are what tell the sales entry and the tech entry apart.
            Reports.Add(new ReportDescriptor(false, "Sales Enquiry List", "Sales Enquiry", typeof(TSalesIncidentField), typeof(TIncidentItem), typeof(TSalesIncidentItemSearch), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(false, "Sales Enquiry Summary", "Sales Enquiry", typeof(TSalesIncidentField), typeof(SalesEnquirySummaryReport), typeof(SalesEnquirySummaryReport), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(false, "Purchase Order List", "Purchase Orders", typeof(PurchaseOrderField), typeof(TPurchaseOrder), typeof(PurchaseOrderSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(false, "Purchase Invoice List", "Purchase Invoices/Credits", typeof(TPurchaseInvoiceField), typeof(TPurchaseInvoice), typeof(TPurchaseInvoiceSearch), TConst.ePriv.AccessPurchasing));
            // The same name is added again in the second region with the first argument true and
            // an X-prefixed object type. Names repeat across such pairs, so a name alone does not
            // pick out one entry.
            Reports.Add(new ReportDescriptor(false, "Contract Visit List", "Contract", typeof(TContractVisitField), typeof(TContractVisit), typeof(TContractVisitSearch), TConst.ePriv.AccessContracts));
            Reports.Add(new ReportDescriptor(false, "Invoice List", "Sales Invoices/Credits", typeof(TInvoiceField), typeof(TInvoice), typeof(TInvoiceSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(false, "Invoice Item List", "Sales Invoices/Credits", typeof(TInvoiceItemField), typeof(TInvoiceItem), typeof(TInvoiceItemSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(false, "Tech Incident List", "Tech Enquiries", typeof(TTechIncidentField), typeof(TIncidentItem), typeof(TTechIncidentItemSearch), TConst.ePriv.AccessTechIncidents));
            Reports.Add(new ReportDescriptor(false, "Purchase Order Item List", "Purchase Orders", typeof(TPurchaseOrderItemField), typeof(TPurchaseOrderItem), typeof(TPurchaseOrderItemSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(false, "Service Incident List", "Service Incident", typeof(TServiceIncidentField), typeof(TServiceIncident), typeof(TServiceIncidentSearch), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(false, "Jobsheet Item List", "Jobsheet", typeof(TJobItemField), typeof(TJobItem), typeof(TJobItemSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(false, "Equipment List", "Equipment", typeof(TEquipmentField), typeof(TEquipment), typeof(TEquipmentSearch), TConst.ePriv.UNDEFINED));
            // The only entry in this region that uses the list overload. Its search type is
            // XASearchEngine_InvoiceCredit, whereas the entries with the same name and list in the
            // second region use the generic XASearchEngine over XAInvoiceCredit.
            Reports.Add(new ReportDescriptor(false, "Invoice/Credit Summary", "Sales Invoices/Credits", typeof(XAInvoiceCreditField), typeof(XGenericSummaryReport<XAInvoiceCredit>), typeof(XASearchEngine_InvoiceCredit), InvCredit, TConst.ePriv.AccessInvoices));
            #endregion GARRORA
            #region X
            // Both rate entries leave the privilege UNDEFINED, so every user gets them from
            // GetAllowed.
            Reports.Add(new ReportDescriptor(true, "Simple Rate List", "Rates", typeof(TRateField), typeof(XRate), typeof(TRateSearchPredefinedOnly), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(true, "Rate Combination List", "Rates", typeof(TRateLinkField), typeof(XRateLink), typeof(TRateLinkSearchOnlyDefault), TConst.ePriv.UNDEFINED));

            // Every staff entry in this group needs ManageStaff, so a user without it loses all
            // five of them together.
            Reports.Add(new ReportDescriptor(true, "Staff List", "Admin", typeof(TStaffContactField), typeof(XStaffContact), typeof(TStaffContactSearch), TConst.ePriv.ManageStaff));
            Reports.Add(new ReportDescriptor(true, "Staff Holiday List", "Admin", typeof(TStaffVacationField), typeof(XStaffVacation), typeof(TStaffVacationSearch), TConst.ePriv.ManageStaff));
            Reports.Add(new ReportDescriptor(true, "Staff Absenteeism List", "Admin", typeof(TStaffAbsentField), typeof(XStaffAbsent), typeof(TStaffAbsentSearch), TConst.ePriv.ManageStaff));
            Reports.Add(new ReportDescriptor(true, "Staff Furlough List", "Admin", typeof(TStaffFurloughField), typeof(XStaffFurlough), typeof(TStaffFurloughSearch), TConst.ePriv.ManageStaff));
            // Uses the same field and search types as the furlough list above. Only the row type
            // differs: it is a nested period type of TStaffFurlough, so one search feeds two
            // entries at different levels of detail.
            Reports.Add(new ReportDescriptor(true, "Staff Furlough Periods", "Admin", typeof(TStaffFurloughField), typeof(TStaffFurlough.FurloughSubPeriod), typeof(TStaffFurloughSearch), TConst.ePriv.ManageStaff));

            // Same name and second string as the first entry of the first region, but with the
            // first argument true and XCompany in place of TCompany. Code that picks an entry by
            // name must also check these other arguments.
            Reports.Add(new ReportDescriptor(true, "Company List", "Company", typeof(TCompanyField), typeof(XCompany), typeof(TCompanySearch), TConst.ePriv.UNDEFINED));
            // The generic summary pattern used throughout this region: XGenericSummaryReport is
            // closed over the object type of the matching list entry and passed as both the object
            // type and the search type. It keeps the field type of that list entry; for example,
            // XCompany here pairs with TCompanyField.
            Reports.Add(new ReportDescriptor(true, "Company Summary", "Company", typeof(TCompanyField), typeof(XGenericSummaryReport<XCompany>), typeof(XGenericSummaryReport<XCompany>), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(true, "Contact List", "Company", typeof(TContactField), typeof(XContact), typeof(TContactSearch), TConst.ePriv.UNDEFINED));

            Reports.Add(new ReportDescriptor(true, "Jobsheet List", "Jobsheet", typeof(TJobField), typeof(XJob), typeof(TJobSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(true, "Jobsheet Summary", "Jobsheet", typeof(TJobField), typeof(XGenericSummaryReport<XJob>), typeof(XGenericSummaryReport<XJob>), TConst.ePriv.AccessJobSheets));
            // The row type is TEngineerPlanning, not a job type, although the entry sits with the
            // other jobsheet entries and needs the same privilege.
            Reports.Add(new ReportDescriptor(true, "Jobsheet Engineer List", "Jobsheet", typeof(TJobEngineerField), typeof(TEngineerPlanning), typeof(TJobEngineerSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(true, "Jobsheet Item List", "Jobsheet", typeof(TJobItemField), typeof(XJobItem), typeof(TJobItemSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(true, "Jobsheet Item Summary", "Jobsheet", typeof(TJobItemField), typeof(XGenericSummaryReport<XJobItem>), typeof(XGenericSummaryReport<XJobItem>), TConst.ePriv.AccessJobSheets));
            // The job agreement entries need AccessJobSheets. The project agreement entries that
            // follow need AccessProjects, even though they share the same second string.
            Reports.Add(new ReportDescriptor(true, "Job Service Level Agreement List", "Service Level Agreement", typeof(TServiceLevelAgreementField), typeof(XServiceLevelAgreementInstance), typeof(TServiceLevelAgreementSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(true, "Job Service Level Agreement Summary", "Service Level Agreement", typeof(TServiceLevelAgreementField), typeof(XGenericSummaryReport<XServiceLevelAgreementInstance>), typeof(XGenericSummaryReport<XServiceLevelAgreementInstance>), TConst.ePriv.AccessJobSheets));

            Reports.Add(new ReportDescriptor(true, "Project Service Level Agreement List", "Service Level Agreement", typeof(TServiceLevelAgreementProjectField), typeof(XServiceLevelAgreementInstanceProject), typeof(TServiceLevelAgreementProjectSearch), TConst.ePriv.AccessProjects));
            Reports.Add(new ReportDescriptor(true, "Project Service Level Agreement Summary", "Service Level Agreement", typeof(TServiceLevelAgreementProjectField), typeof(XGenericSummaryReport<XServiceLevelAgreementInstanceProject>), typeof(XGenericSummaryReport<XServiceLevelAgreementInstanceProject>), TConst.ePriv.AccessProjects));

            // Checked once, at construction. If it is false, the two ticket agreement entries are
            // never added, and GetAllowed cannot return them for any user of this instance.
            if (TContext.Current.IsCompanyGarrora())
            {
                // These need ServiceDeskCanAccessReports as well, so even in the matching company
                // they still pass the per-user check in GetAllowed.
                Reports.Add(new ReportDescriptor(true, "Ticket Service Level Agreement List", "Garrora Service Desk", typeof(TServiceLevelAgreementFieldTicket), typeof(XServiceLevelAgreementInstanceTicket), typeof(TServiceLevelAgreementSearchTicket), TConst.ePriv.ServiceDeskCanAccessReports));
                Reports.Add(new ReportDescriptor(true, "Ticket Service Level Agreement Summary", "Garrora Service Desk", typeof(TServiceLevelAgreementFieldTicket), typeof(XGenericSummaryReport<XServiceLevelAgreementInstanceTicket>), typeof(XGenericSummaryReport<XServiceLevelAgreementInstanceTicket>), TConst.ePriv.ServiceDeskCanAccessReports));
            }

            // The quote entries are added in both forms. The two with false come before the two
            // with true, and both pairs use the same field and search types.
            Reports.Add(new ReportDescriptor(false, "Quote List", "Quote", typeof(TQuoteField), typeof(TQuote), typeof(TQuoteSearch), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(false, "Quote Summary", "Quote", typeof(TQuoteField), typeof(QuoteSummaryReport), typeof(QuoteSummaryReport), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(true, "Quote List", "Quote", typeof(TQuoteField), typeof(XQuote), typeof(TQuoteSearch), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(true, "Quote Summary", "Quote", typeof(TQuoteField), typeof(XGenericSummaryReport<XQuote>), typeof(XGenericSummaryReport<XQuote>), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(true, "Quote Item List", "Quote", typeof(TQuoteItemField), typeof(XQuoteItem), typeof(TQuoteItemSearch), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(true, "Quote Item Summary", "Quote", typeof(TQuoteItemField), typeof(XGenericSummaryReport<XQuoteItem>), typeof(XGenericSummaryReport<XQuoteItem>), TConst.ePriv.AccessQuotes));

            // The only credit entry with false as the first argument. It has the same name as the
            // entry with true and XCreditItem a few lines down.
            Reports.Add(new ReportDescriptor(false, "Credit Item List", "Sales Invoices/Credits", typeof(TCreditItemField), typeof(TCreditItem), typeof(TCreditItemSearch), TConst.ePriv.AccessInvoices));

            // Credit header entries follow the pattern of a list entry plus a generic summary,
            // both under AccessInvoices.
            Reports.Add(new ReportDescriptor(true, "Credit List", "Sales Invoices/Credits", typeof(TCreditField), typeof(XCredit), typeof(TCreditSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Credit Summary", "Sales Invoices/Credits", typeof(TCreditField), typeof(XGenericSummaryReport<XCredit>), typeof(XGenericSummaryReport<XCredit>), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Credit Item List", "Sales Invoices/Credits", typeof(TCreditItemField), typeof(XCreditItem), typeof(TCreditItemSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Credit Item Summary", "Sales Invoices/Credits", typeof(TCreditItemField), typeof(XGenericSummaryReport<XCreditItem>), typeof(XGenericSummaryReport<XCreditItem>), TConst.ePriv.AccessInvoices));

            // Invoice item and invoice header entries, each with a generic summary over its
            // X-prefixed object type.
            Reports.Add(new ReportDescriptor(true, "Invoice Item List", "Sales Invoices/Credits", typeof(TInvoiceItemField), typeof(XInvoiceItem), typeof(TInvoiceItemSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Invoice Item Summary", "Sales Invoices/Credits", typeof(TInvoiceItemField), typeof(XGenericSummaryReport<XInvoiceItem>), typeof(XGenericSummaryReport<XInvoiceItem>), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Invoice List", "Sales Invoices/Credits", typeof(TInvoiceField), typeof(XInvoice), typeof(TInvoiceSearch), TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Invoice Summary", "Sales Invoices/Credits", typeof(TInvoiceField), typeof(XGenericSummaryReport<XInvoice>), typeof(XGenericSummaryReport<XInvoice>), TConst.ePriv.AccessInvoices));

            // Unlike most summary pairs, this list entry and its summary share one search type,
            // the generic XASearchEngine over XAInvoiceCredit. They also share the same InvCredit
            // list.
            Reports.Add(new ReportDescriptor(true, "Invoice/Credit List", "Sales Invoices/Credits", typeof(XAInvoiceCreditField), typeof(XAInvoiceCredit), typeof(XASearchEngine<XAInvoiceCredit>), InvCredit, TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Invoice/Credit Summary", "Sales Invoices/Credits", typeof(XAInvoiceCreditField), typeof(XGenericSummaryReport<XAInvoiceCredit>), typeof(XASearchEngine<XAInvoiceCredit>), InvCredit, TConst.ePriv.AccessInvoices));
            // The item-level counterpart of the pair above, taking InvCreditItems in place of
            // InvCredit.
            Reports.Add(new ReportDescriptor(true, "Invoice/Credit Item List", "Sales Invoices/Credits", typeof(XAInvoiceCreditItemField), typeof(XAInvoiceCreditItem), typeof(XASearchEngine<XAInvoiceCreditItem>), InvCreditItems, TConst.ePriv.AccessInvoices));
            Reports.Add(new ReportDescriptor(true, "Invoice/Credit Item Summary", "Sales Invoices/Credits", typeof(XAInvoiceCreditItemField), typeof(XGenericSummaryReport<XAInvoiceCreditItem>), typeof(XASearchEngine<XAInvoiceCreditItem>), InvCreditItems, TConst.ePriv.AccessInvoices));

            // Passes TSalesOrderItem, not an X-prefixed type, as the object type, and it has no
            // summary entry next to it.
            Reports.Add(new ReportDescriptor(true, "Sales Order Item List", "Sales Orders", typeof(TSalesOrderItemField), typeof(TSalesOrderItem), typeof(TSalesOrderItemSearch), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(true, "Sales Order List", "Sales Orders", typeof(TSalesOrderField), typeof(XSalesOrder), typeof(TSalesOrderSearch), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(true, "Sales Order Summary", "Sales Orders", typeof(TSalesOrderField), typeof(XGenericSummaryReport<XSalesOrder>), typeof(XGenericSummaryReport<XSalesOrder>), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(true, "Sales Enquiry List", "Sales Enquiry", typeof(TSalesIncidentField), typeof(XSalesIncidentItem), typeof(TSalesIncidentItemSearch), TConst.ePriv.AccessSales));
            Reports.Add(new ReportDescriptor(true, "Sales Enquiry Summary", "Sales Enquiry", typeof(TSalesIncidentField), typeof(XGenericSummaryReport<XSalesIncidentItem>), typeof(XGenericSummaryReport<XSalesIncidentItem>), TConst.ePriv.AccessSales));

            // The purchase order entries and the purchase invoice entries below all need
            // AccessPurchasing.
            Reports.Add(new ReportDescriptor(true, "Purchase Order List", "Purchase Orders", typeof(PurchaseOrderField), typeof(XPurchaseOrder), typeof(PurchaseOrderSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Order Summary", "Purchase Orders", typeof(PurchaseOrderField), typeof(XGenericSummaryReport<XPurchaseOrder>), typeof(XGenericSummaryReport<XPurchaseOrder>), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Order Item List", "Purchase Orders", typeof(TPurchaseOrderItemField), typeof(XPurchaseOrderItem), typeof(TPurchaseOrderItemSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Order Item Summary", "Purchase Orders", typeof(TPurchaseOrderItemField), typeof(XGenericSummaryReport<XPurchaseOrderItem>), typeof(XGenericSummaryReport<XPurchaseOrderItem>), TConst.ePriv.AccessPurchasing));

            Reports.Add(new ReportDescriptor(true, "Purchase Invoice List", "Purchase Invoices/Credits", typeof(TPurchaseInvoiceField), typeof(XPurchaseInvoice), typeof(TPurchaseInvoiceSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Invoice Summary", "Purchase Invoices/Credits", typeof(TPurchaseInvoiceField), typeof(XGenericSummaryReport<XPurchaseInvoice>), typeof(XGenericSummaryReport<XPurchaseInvoice>), TConst.ePriv.AccessPurchasing));
            // The item entry uses the T-prefixed TPurchaseInvoiceItem as its object type, with no
            // summary entry beside it.
            Reports.Add(new ReportDescriptor(true, "Purchase Invoice Item List", "Purchase Invoices/Credits", typeof(TPurchaseInvoiceItemField), typeof(TPurchaseInvoiceItem), typeof(TPurchaseInvoiceItemSearch), TConst.ePriv.AccessPurchasing));

            Reports.Add(new ReportDescriptor(true, "Purchase Credit List", "Purchase Invoices/Credits", typeof(TPurchaseCreditField), typeof(XPurchaseCredit), typeof(TPurchaseCreditSearch), TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Credit Summary", "Purchase Invoices/Credits", typeof(TPurchaseCreditField), typeof(XGenericSummaryReport<XPurchaseCredit>), typeof(XGenericSummaryReport<XPurchaseCredit>), TConst.ePriv.AccessPurchasing));

            // Declared here, just before its only two uses. It pairs the purchase invoice and
            // purchase credit object types, the way InvCredit does for sales.
            List<XASearchEngineBase.eObjectTypes> PurchaseBoth = new List<XASearchEngineBase.eObjectTypes> { XASearchEngineBase.eObjectTypes.PurchaseInvoices, XASearchEngineBase.eObjectTypes.PurchaseCredits };

            // The combined purchase list and its summary share the generic search engine type and
            // PurchaseBoth, following the sales invoice/credit pair above.
            Reports.Add(new ReportDescriptor(true, "Purchase Invoice/Credit List", "Purchase Invoices/Credits", typeof(XAPurchaseInvoiceCreditField), typeof(XAPurchaseInvoiceCredit), typeof(XASearchEngine<XAPurchaseInvoiceCredit>), PurchaseBoth, TConst.ePriv.AccessPurchasing));
            Reports.Add(new ReportDescriptor(true, "Purchase Invoice/Credit Summary", "Purchase Invoices/Credits", typeof(XAPurchaseInvoiceCreditField), typeof(XGenericSummaryReport<XAPurchaseInvoiceCredit>), typeof(XASearchEngine<XAPurchaseInvoiceCredit>), PurchaseBoth, TConst.ePriv.AccessPurchasing));

            // Project entries in both forms. The forms with true come first here, the reverse of
            // the quote block, and all four need AccessProjects.
            Reports.Add(new ReportDescriptor(true, "Project List", "Projects", typeof(TProjectField), typeof(XProject), typeof(TProjectSearch), TConst.ePriv.AccessProjects));
            Reports.Add(new ReportDescriptor(true, "Project Summary", "Projects", typeof(TProjectField), typeof(XGenericSummaryReport<XProject>), typeof(XGenericSummaryReport<XProject>), TConst.ePriv.AccessProjects));
            Reports.Add(new ReportDescriptor(false, "Project List", "Projects", typeof(TProjectField), typeof(TProject), typeof(TProjectSearch), TConst.ePriv.AccessProjects));
            Reports.Add(new ReportDescriptor(false, "Project Summary", "Projects", typeof(TProjectField), typeof(ProjectSummaryReport), typeof(ProjectSummaryReport), TConst.ePriv.AccessProjects));

            // The call entries in both forms leave the privilege UNDEFINED, so GetAllowed returns
            // all four of them to any user.
            Reports.Add(new ReportDescriptor(true, "Call List", "Call", typeof(TCallField), typeof(XCall), typeof(TCallSearch), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(true, "Call Summary", "Call", typeof(TCallField), typeof(XGenericSummaryReport<XCall>), typeof(XGenericSummaryReport<XCall>), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(false, "Call List", "Call", typeof(TCallField), typeof(TCall), typeof(TCallSearch), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(false, "Call Summary", "Call", typeof(TCallField), typeof(CallSummaryReport), typeof(CallSummaryReport), TConst.ePriv.UNDEFINED));

            // The address/site entries need no privilege.
            Reports.Add(new ReportDescriptor(true, "Company Address/Site List", "Address/Site", typeof(TCompanyAddressField), typeof(TAddress), typeof(TCompanyAddressSearch), TConst.ePriv.UNDEFINED));
            // The object type is the ISiteHistoryItem interface rather than a class, so the rows
            // it stands for can be of any type that implements it.
            Reports.Add(new ReportDescriptor(true, "Site Activity (Jobs, Contracts, Projects)", "Address/Site", typeof(TSiteHistoryField), typeof(ISiteHistoryItem), typeof(TSiteHistorySearch), TConst.ePriv.UNDEFINED));

            // The equipment list and summary need no privilege. The tech incident entries after
            // them need AccessTechIncidents.
            Reports.Add(new ReportDescriptor(true, "Equipment List", "Equipment", typeof(TEquipmentField), typeof(XEquipment), typeof(TEquipmentSearch), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(true, "Equipment Summary", "Equipment", typeof(TEquipmentField), typeof(XGenericSummaryReport<XEquipment>), typeof(XGenericSummaryReport<XEquipment>), TConst.ePriv.UNDEFINED));
            Reports.Add(new ReportDescriptor(true, "Tech Incident List", "Tech Enquiries", typeof(TTechIncidentField), typeof(XTechIncidentItem), typeof(TTechIncidentItemSearch), TConst.ePriv.AccessTechIncidents));
            Reports.Add(new ReportDescriptor(true, "Tech Incident Summary", "Tech Enquiries", typeof(TTechIncidentField), typeof(XGenericSummaryReport<XTechIncidentItem>), typeof(XGenericSummaryReport<XTechIncidentItem>), TConst.ePriv.AccessTechIncidents));
            Reports.Add(new ReportDescriptor(true, "Service Incident List", "Service Incident", typeof(TServiceIncidentField), typeof(XServiceIncident), typeof(TServiceIncidentSearch), TConst.ePriv.UNDEFINED));

            // Every FGas-related entry in this constructor needs AccessFGAS, including the two
            // conditional FGas entries below and the F-Gas system action list further down.
            Reports.Add(new ReportDescriptor(true, ".PRIORITY.FGas Logs", "FGas", typeof(TRefrigerentAllocationField), typeof(XRefrigerentAllocation), typeof(RefrigerentAllocationSearchAdditionsOnly), TConst.ePriv.AccessFGAS));
            Reports.Add(new ReportDescriptor(true, ".PRIORITY.Cylinder List", "FGas", typeof(TCylinderField), typeof(XCylinder), typeof(CylinderSearch), TConst.ePriv.AccessFGAS));
            Reports.Add(new ReportDescriptor(true, ".PRIORITY.System List", "FGas", typeof(TRefrigerentSystemField), typeof(XRefrigerentSystem), typeof(RefrigerentSystemSearch), TConst.ePriv.AccessFGAS));

            // The full list is fetched here only to test whether it is empty. If there are no
            // records, the legacy entry is left out for the life of this instance.
            if (TFGas.GetList().Count > 0)
            {
                // The only registration that passes an extra argument after the privilege.
                Reports.Add(new ReportDescriptor(true, "FGas Logs (legacy data)", "FGas", typeof(TFGasField), typeof(TFGas), typeof(TFGasSearch), TConst.ePriv.AccessFGAS, true));
            }
            // This is separate from the row-count check above, so both entries can be present at
            // once over the same TFGas type and search. This one also needs AccessFGAS, so when
            // the setting is on, only users who could see the legacy entry see it.
            if (Settings.General.EnableFGasLogging)
            {
                // Registered under the same TFGas field, object and search types and privilege as
                // the legacy entry, only with a different name.
                Reports.Add(new ReportDescriptor(true, "FGas List", "FGas", typeof(TFGasField), typeof(TFGas), typeof(TFGasSearch), TConst.ePriv.AccessFGAS));
            }

            // All three qualification entries need CanViewQualifications.
            Reports.Add(new ReportDescriptor(true, "Qualified Engineer/Supplier List", "Qualifications", typeof(TQualificationItemField), typeof(XQualificationItem), typeof(TQualificationItemSearch), TConst.ePriv.CanViewQualifications));
            Reports.Add(new ReportDescriptor(true, "Qualification List", "Qualifications", typeof(TQualificationField), typeof(XQualification), typeof(TQualificationSearch), TConst.ePriv.CanViewQualifications));
            Reports.Add(new ReportDescriptor(true, "Qualification List (by level)", "Qualifications", typeof(TQualificationLevelField), typeof(XQualificationLevel), typeof(TQualificationLevelSearch), TConst.ePriv.CanViewQualifications));

            // All product entries need AccessProducts. Several of them, such as the product list
            // and the stock entries, pass T-prefixed object types.
            Reports.Add(new ReportDescriptor(true, "Product/Supplier List", "Product", typeof(TProductSupplierField), typeof(XProductSupplier), typeof(TProductSupplierSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Product List", "Product", typeof(TProductField), typeof(TProduct), typeof(TProductSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Product Stock (By Location)", "Product", typeof(TProductLocationStockField), typeof(TProductLocation), typeof(TProductLocationStockSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Stock Transactions", "Product", typeof(TStockAllocationField), typeof(TStockAllocation), typeof(TStockAllocationSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Batch List", "Product", typeof(TBatchLocationLinkField), typeof(XBatchLocationLink), typeof(TBatchLocationLinkSearch), TConst.ePriv.AccessProducts));

            // These three price list entries each pair their own field, object and search types,
            // all under AccessProducts.
            Reports.Add(new ReportDescriptor(true, "Trade Price List", "Product", typeof(TTradePriceListField), typeof(TProductPricesTrade), typeof(TTradePriceListSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Customer Price List", "Product", typeof(TCustomerPriceListField), typeof(TProductPricesCustomer), typeof(TCustomerPriceListSearch), TConst.ePriv.AccessProducts));
            Reports.Add(new ReportDescriptor(true, "Customer/Category Price List", "Product", typeof(TCustomerCategoryPriceListField), typeof(TProductPricesCustomerCategory), typeof(TCustomerCategoryPriceListSearch), TConst.ePriv.AccessProducts));

            // The contract list uses T-prefixed object and search types. The visit list and visit
            // summary after it follow the generic X pattern.
            Reports.Add(new ReportDescriptor(true, "Contract List", "Contract", typeof(TContractField), typeof(TContract), typeof(TContractSearch), TConst.ePriv.AccessContracts));
            Reports.Add(new ReportDescriptor(true, "Contract Visit List", "Contract", typeof(TContractVisitField), typeof(XContractVisit), typeof(TContractVisitSearch), TConst.ePriv.AccessContracts));
            Reports.Add(new ReportDescriptor(true, "Contract Visit Summary", "Contract", typeof(TContractVisitField), typeof(XGenericSummaryReport<XContractVisit>), typeof(XGenericSummaryReport<XContractVisit>), TConst.ePriv.AccessContracts));
            // The vehicle entries all need AccessVehicles.
            Reports.Add(new ReportDescriptor(true, "Vehicle List", "Vehicle", typeof(TVehicleField), typeof(XVehicle), typeof(TVehicleSearch), TConst.ePriv.AccessVehicles));
            Reports.Add(new ReportDescriptor(true, "Vehicle History List", "Vehicle", typeof(TVehicleHistoryField), typeof(XVehicleHistory), typeof(TVehicleHistorySearch), TConst.ePriv.AccessVehicles));


            Reports.Add(new ReportDescriptor(true, "Vehicle Record List", "Vehicle", typeof(TVehicleRecordField), typeof(XVehicleRecord), typeof(TVehicleRecordSearch), TConst.ePriv.AccessVehicles));

            // The tool list needs AccessTools and has no summary entry.
            Reports.Add(new ReportDescriptor(true, "Tool List", "Tool", typeof(TToolField), typeof(XTool), typeof(TToolSearch), TConst.ePriv.AccessTools));

            // A setting read once, at construction. If it is off, only this one equipment action
            // list entry is left out, and the other action list entries are added anyway.
            if (Settings.Equipment.EquipmentActionLists)
            {
                Reports.Add(new ReportDescriptor(true, "Job Equipment Action Lists", "Action List", typeof(TEquipmentActionListLinkField_Job), typeof(XEquipmentActionListLink_Job), typeof(TEquipmentActionListLinkSearch_Job), TConst.ePriv.AccessJobSheets));
            }
            // Added with no condition, unlike the equipment action list above, though both need
            // AccessJobSheets.
            Reports.Add(new ReportDescriptor(true, "Job Action Lists", "Action List", typeof(TJobActionListField), typeof(XJobActionList), typeof(TJobActionListSearch), TConst.ePriv.AccessJobSheets));
            Reports.Add(new ReportDescriptor(true, "Quote Action Lists", "Action List", typeof(TQuoteActionListField), typeof(XQuoteActionList), typeof(TQuoteActionListSearch), TConst.ePriv.AccessQuotes));
            Reports.Add(new ReportDescriptor(true, "Project Action Lists", "Action List", typeof(TProjectActionListField), typeof(XProjectActionList), typeof(TProjectActionListSearch), TConst.ePriv.AccessProjects));
            // Needs AccessFGAS, the same as the other FGas entries, not a jobsheet privilege.
            Reports.Add(new ReportDescriptor(true, "F-Gas System Action Lists", "Action List", typeof(TRefrigerationSystemActionListField), typeof(XRefrigerationSystemActionList), typeof(TRefrigerationSystemActionListSearch), TConst.ePriv.AccessFGAS));

            // The same company check as for the ticket agreement entries, evaluated a second time.
            // These ticket entries also need ServiceDeskCanAccessReports.
            if (TContext.Current.IsCompanyGarrora())
            {
                Reports.Add(new ReportDescriptor(true, "Ticket List", "Garrora Service Desk", typeof(TTicketField), typeof(XTicket), typeof(TTicketSearch), TConst.ePriv.ServiceDeskCanAccessReports));
                Reports.Add(new ReportDescriptor(true, "Ticket Summary", "Garrora Service Desk", typeof(TTicketField), typeof(XGenericSummaryReport<XTicket>), typeof(XGenericSummaryReport<XTicket>), TConst.ePriv.ServiceDeskCanAccessReports));
            }

            #endregion X
        }

        /// <summary>
        /// Runs the full privilege filter first, then keeps entries whose AvailableForNewReports is
        /// true, in catalogue order. So an entry that is flagged but needs a privilege the user
        /// lacks, such as ManageStaff for the staff entries, is still left out.
        /// </summary>
        public List<ReportDescriptor> GetAvailable() { return GetAllowed().FindAll(o => o.AvailableForNewReports); }

        /// <summary>
        /// Builds a new list on every call. Adding to or removing from the result does not change
        /// the catalogue.
        /// </summary>
        public List<ReportDescriptor> GetAllowed()
        {
            List<ReportDescriptor> retval = new List<ReportDescriptor>();

            foreach (ReportDescriptor report in Reports)
            {
                // An UNDEFINED privilege skips the user lookup completely. Entries that need no
                // privilege are therefore returned even when no check is made.
                if (report.Priv != TConst.ePriv.UNDEFINED)
                {
                    // Checked against the current user at call time. The same instance can give
                    // different results if the current user or their privileges change between
                    // calls. The user chain is read once for each privileged entry.
                    if (TContext.Current.UserInfo.User.HasPrivilege(report.Priv))
                        retval.Add(report);
                }
                else
                    retval.Add(report);
            }

            // Entries come back in the order they were added, so names that appear twice show up
            // in the same relative order as in the constructor.
            return retval;
        }
    }
}
