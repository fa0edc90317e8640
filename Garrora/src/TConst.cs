/*
 * Builds the full set of default privilege entries as one list of TPrivilege values. Each entry is
 * made by TPrivilege.BuildPriv from an identifier, a class constant that groups it, a sub-group
 * string and a display label, and on many rows also an eMinorFlavour edition list and sometimes
 * extra text. The rows come in blocks: ePriv identifiers for the desktop modules, rows whose
 * identifiers are cast from PrivClassRemote2PrivilegeID, service desk rows, certification rows and
 * internal tool rows with digit-prefixed sub-groups. The returned list keeps the order of the Add
 * calls, and RunInfo decides whether two certification rows are added.
 */
using Garrora.Data;
using Core;

namespace Garrora
{
	public partial class TConst
	{
		/// <summary>
		/// Returns a list of all default privileges
		/// </summary>
		public static System.Collections.Generic.List<TPrivilege> GetDefaults()
		{
			// A new list is built on every call, so a caller can add, remove or reorder entries
			// without changing what any other caller gets back.
			System.Collections.Generic.List<TPrivilege> Result = new System.Collections.Generic.List<TPrivilege>();
			
			// This overload takes a list of editions. Entries built without one take whatever
			// default BuildPriv applies, so only the rows with an explicit list are tied to
			// particular editions.
			Result.Add(TPrivilege.BuildPriv(ePriv.ManagePrivileges, PrivClassAdmin, "", "May manage Logins, Groups and Privileges", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Desktop, Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			
			// The second argument is the privilege class that groups the entry. The third is a
			// sub-group string, left empty everywhere outside the internal tool section below.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanRunUpdate, PrivClassAdmin, "", "Can run updates"));
			// Each row here passes four arguments: an ePriv identifier, a class constant from this
			// partial class, an empty sub-group and the label. Every row lands at the position of
			// its Add call, so inserting a new row anywhere shifts the index of every row after it
			// in the returned list.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCheckForUpdates, PrivClassAdmin, "", "Can check for updates"));

			// This Admin run mixes both overloads. System settings passes no edition list, while
			// the staff database row just below passes the same four editions as the
			// privilege-management row: Licensed_Desktop, Certification_Office,
			// Certification_Field and Licensed_MobileApps.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanChangeSystemSettings, PrivClassAdmin, "", "Can change system settings"));
			// The edition list is a new List built inline for this row, so no two rows share a
			// list object even when their contents match. Changing the editions on one row leaves
			// every other row's list as it was.
			Result.Add(TPrivilege.BuildPriv(ePriv.ManageStaff, PrivClassAdmin, "", "Can access the staff database", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Desktop, Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Online users lists three editions, not four. It leaves out Licensed_MobileApps,
			// which the staff row above includes. Check which of the two a new row should match
			// before copying either list.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewOnlineUsers, PrivClassAdmin, "", "Can view online users", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Desktop, Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field }));
			// The label is free text shown beside the privilege. Rewording it leaves the first
			// argument unchanged, and that argument is what tells this row apart from the others.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanForceShutdown, PrivClassAdmin, "", "Can kick other users out of Garrora"));
			Result.Add(TPrivilege.BuildPriv(ePriv.Office365Settings, PrivClassAdmin, "", "Can access Office 365 settings"));
			// The PrivClassRemote rows start here. Their ePriv members all begin with
			// GarroraRemote, and none of them passes an edition list. They are separate from the
			// later block whose values come from PrivClassRemote2PrivilegeID.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemote, PrivClassRemote, "", "May login to Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewAllJobs, PrivClassRemote, "", "Can view all Jobs in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanEditCompleteJobs, PrivClassRemote, "", "Can Edit Complete Jobs in Garrora Remote"));
			// The label describes a limit rather than an extra right, yet the row is built exactly
			// like the grant rows around it. Nothing in this method marks which rows restrict a
			// user and which widen what they may do.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanOnlyUseMaterialsVanLocation, PrivClassRemote, "", "Can Only Use Materials Van Location in Garrora Remote"));
			// The two customer rows and the engineer row after them all share PrivClassRemote.
			// This method has no separate class for customer or engineer rights, so the label is
			// the only place the difference shows.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCustomerCanViewPrices, PrivClassRemote, "", "Customer can view prices in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCustomerCanCreateJobs, PrivClassRemote, "", "Customer Can Create Jobs in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteEngineerCanCreateJobs, PrivClassRemote, "", "Engineer Can Create Jobs in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteHideNotes, PrivClassRemote, "", "Hide Notes in Garrora Remote"));
			// This read-only row and the job-details read-only row further down have different
			// identifiers, GarroraRemoteJobsReadOnly and GarroraRemoteJobDetailsReadOnly. Their
			// labels differ only by the word details, so check the identifier before editing
			// either one.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteJobsReadOnly, PrivClassRemote, "", "Jobs are Read Only in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteOnlyListCommissionedEquipment, PrivClassRemote, "", "Only List Commissioned Equipment in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteViewUnassignedJobs, PrivClassRemote, "", "View Unassigned Jobs in Garrora Remote"));
			// A Remote2 member further down has the matching name CanOnlyEditJobOnDayJobDue. The
			// two belong to different enums, so sharing a name links nothing. Once cast, only the
			// numeric values can make them meet.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanOnlyEditJobOnDayJobDue, PrivClassRemote, "", "Can only edit a job on the day the job is due in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanSelectProductFromAnyLocation, PrivClassRemote, "", "Can select Product from any location in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteJobDetailsReadOnly, PrivClassRemote, "", "Jobs details are read only in Garrora Remote"));
			// The five CRM rows from here use PrivClassRemote, not PrivClassCRM. A caller that
			// groups by class will show them with the other Remote rows and not with the CRM rows
			// added later.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrm, PrivClassRemote, "", "Access to CRM in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrmActivity, PrivClassRemote, "", "Access to CRM Activity in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrmCommsHistory, PrivClassRemote, "", "Access to CRM Comms History in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrmNotes, PrivClassRemote, "", "Access to CRM Notes in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrmSalesOrders, PrivClassRemote, "", "Access to CRM Sales Orders in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewCrmPurchaseOrders, PrivClassRemote, "", "Access to CRM Purchase Orders in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewAllQuotes, PrivClassRemote, "", "Can view all Quotes in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanCreateNewMessages, PrivClassRemote, "", "Can create new Internal Messages in Garrora Remote"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanViewDocuments, PrivClassRemote, "", "Can view Documents in Garrora Remote"));
			// This row ends the PrivClassRemote run. From the next row on, the classes switch to
			// job sheets, job templates and purchasing.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraRemoteCanAddMaterialWhenNoStockAvailable, PrivClassRemote, "", "Can add Product when no stock is available"));
			// Job sheet rights sit in two places: create, delete, edit and the two completion rows
			// here, and the plain access row further down among the other Access rows. Both places
			// use PrivClassJobSheets, so a grouping by class still brings them together.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateJobs, PrivClassJobSheets, "", "Can create jobs"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteJobs, PrivClassJobSheets, "", "Can delete jobs"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditJobs, PrivClassJobSheets, "", "Can edit jobs"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditCompletedJobsheets, PrivClassJobSheets, "", "Can edit completed jobs"));
			// The any-job and own-job completion rows are separate identifiers. The labels
			// contrast any job with jobs the user is assigned to, and nothing in this method ties
			// one to the other.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCompleteAnyJob, PrivClassJobSheets, "", "May complete any job"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCompleteOwnJob, PrivClassJobSheets, "", "May complete any job for which assigned"));
			// Template rows follow the same create, delete and edit pattern as job sheets, plus an
			// apply row. Their access row is added later with the other Access rows and shares
			// PrivClassJobTemplates.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateJobTemplates, PrivClassJobTemplates, "", "Can create job templates"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteJobTemplates, PrivClassJobTemplates, "", "Can delete job templates"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditJobTemplates, PrivClassJobTemplates, "", "Can edit job templates"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanApplyJobTemplates, PrivClassJobTemplates, "", "Can apply job templates"));
			// Purchasing covers three document kinds, orders, invoices and credits, each with
			// create, delete and edit. That makes nine rows here, plus one access row later, all
			// in PrivClassPurchasing.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreatePurchaseOrder, PrivClassPurchasing, "", "Can create Purchase Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeletePurchaseOrder, PrivClassPurchasing, "", "Can delete Purchase Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditPurchaseOrder, PrivClassPurchasing, "", "Can edit Purchase Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreatePurchaseInvoice, PrivClassPurchasing, "", "Can create Purchase Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeletePurchaseInvoice, PrivClassPurchasing, "", "Can delete Purchase Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditPurchaseInvoice, PrivClassPurchasing, "", "Can edit Purchase Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreatePurchaseCredit, PrivClassPurchasing, "", "Can create Purchase Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeletePurchaseCredit, PrivClassPurchasing, "", "Can delete Purchase Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditPurchaseCredit, PrivClassPurchasing, "", "Can edit Purchase Credits"));
			// Quotes have three rows here and one access row later, all in PrivClassQuotes.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateQuote, PrivClassQuotes, "", "Can create Quotes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteQuote, PrivClassQuotes, "", "Can delete Quotes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditQuote, PrivClassQuotes, "", "Can edit Quotes"));
			// Sales invoices and sales credits share PrivClassInvoices: six rows here, three for
			// each kind, plus the combined access row further down. The Remote2 block later has
			// invoice members with the same names. The enum named in the expression decides which
			// identifier a row carries.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateInvoices, PrivClassInvoices, "", "Can create Sales Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteInvoices, PrivClassInvoices, "", "Can delete Sales Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditInvoices, PrivClassInvoices, "", "Can edit Sales Invoices"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateCredits, PrivClassInvoices, "", "Can create Sales Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteCredits, PrivClassInvoices, "", "Can delete Sales Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditCredits, PrivClassInvoices, "", "Can edit Sales Credits"));
			// PrivClassSales collects rows from three places: these three sales order rows, the
			// access row further down, and the any-sales and own-sales rows after the tech stats
			// rows.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateSalesOrder, PrivClassSales, "", "Can create Sales Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteSalesOrder, PrivClassSales, "", "Can delete Sales Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditSalesOrder, PrivClassSales, "", "Can edit Sales Orders"));
			// Access rows start here, one for each module, each in that module's class. Several
			// join rows added earlier under the same class. Insertion order spreads a module's
			// rows apart, but the class keeps them together.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessProjects, PrivClassProjects, "", "Access to Projects"));
			// This access row belongs with the six invoice and credit rows above. Its label names
			// both kinds, which fits that shared class.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessInvoices, PrivClassInvoices, "", "Access to Sales Invoices/Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessJobSheets, PrivClassJobSheets, "", "Access to Job Sheets"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessJobTemplates, PrivClassJobTemplates, "", "Access to job templates"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessSales, PrivClassSales, "", "Access to Sales"));
			// Contracts, News, Tasks, Tech, Tools, Vehicles, Projects and Sites and Equipment each
			// have exactly one row, in this run, and no other row in the method uses their
			// classes.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessContracts, PrivClassContracts, "", "Access to Contracts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessNews, PrivClassNews, "", "Access to News"));
			// Product access is joined much later by the stock take and batch delete rows, which
			// also use PrivClassProducts.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessProducts, PrivClassProducts, "", "Access to Products"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessPurchasing, PrivClassPurchasing, "", "Access to Purchasing"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessQuotes, PrivClassQuotes, "", "Access to Quotes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessTasks, PrivClassTasks, "", "Access to Tasks"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessTechIncidents, PrivClassTech, "", "Access to Tech Incidents"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessTools, PrivClassTools, "", "Access to Tools"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessVehicles, PrivClassVehicles, "", "Access to Vehicles"));
			// Cylinder access uses PrivClassCylinders, but the later create and edit cylinder rows
			// use PrivClassFGas. Cylinder rights therefore fall into two classes, and a third once
			// the Remote2 F-Gas rows are counted.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessCylinders, PrivClassCylinders, "", "Access to Cylinders"));
			// Sites and equipment access has a class of its own. The Remote2 site and equipment
			// history rows later use a different constant,
			// PrivClassRemote2_SiteAndEquipmentHistory.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessSitesAndEquipment, PrivClassSitesAndEquipment, "", "Access to Sites and Equipment"));
			
			// These two Admin entries are added apart from the other Admin rows. Their class, not
			// their position, decides which group they belong to.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewTechStats, PrivClassAdmin, "", "Can view tech stats"));
			// Like the tech stats row above, this row is PrivClassAdmin. A caller that groups by
			// class will show it with the first Admin rows, even though the two sit far apart in
			// this list.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanUseSignatures, PrivClassAdmin, "", "Can use Signatures"));
			
			// Any-user sales and own sales are two separate identifiers. Neither implies the other
			// in this method, and nothing here links them.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewAnySales, PrivClassSales, "", "May view any users sales"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewOwnSales, PrivClassSales, "", "May view own sales"));

			// The PrivClassCRM rows begin here. This constant differs from PrivClassRemote, used
			// by the earlier CRM-labelled rows, and from PrivClassRemote2_CRM in the block further
			// down.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanChangeAccountManager, PrivClassCRM, "", "Can change account manager on a customer"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateCompany, PrivClassCRM, "", "Can create customers/suppliers"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteCompany, PrivClassCRM, "", "Can delete customers/suppliers"));
			// Moving a site to another customer is a right of its own, apart from creating or
			// deleting customers, so it can be granted without either.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanMoveSites, PrivClassCRM, "", "Can move customer sites to other customers"));
			// This hold row ends the CRM run here, but the private staff data row added much later
			// also uses PrivClassCRM and joins this group by class.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanTakeCustomeOnOrOffHold, PrivClassCRM, "", "Can take customers on or off hold"));

			// Audit, console and migration add three more entries to PrivClassAdmin. This is the
			// third separate run of Admin rows in the method.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewAuditHistory, PrivClassAdmin, "", "Can view audit history"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewConsole, PrivClassAdmin, "", "Can view console window"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanMigrateData, PrivClassAdmin, "", "Can migrate data"));

			// Reports has view, edit-own and edit-shared rows in PrivClassReports. Own and shared
			// are distinct identifiers, so this list treats granting one as separate from the
			// other.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewReports, PrivClassReports, "", "Can view reports"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditOwnReports, PrivClassReports, "", "Can edit own reports"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditSharedReports, PrivClassReports, "", "Can edit shared reports"));

			// This list names eMinorFlavour without the Core prefix, relying on the using
			// directive. It resolves to the same enum as the prefixed lists elsewhere.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanResurrectDeletedRecords, PrivClassAdmin, "", "Can resurrect deleted records", new System.Collections.Generic.List<eMinorFlavour> { eMinorFlavour.Licensed_Desktop, eMinorFlavour.Certification_Office, eMinorFlavour.Certification_Field, eMinorFlavour.Licensed_MobileApps }));
			// Stock take and batch delete join the earlier product access row in
			// PrivClassProducts.
			Result.Add(TPrivilege.BuildPriv(ePriv.StockTake, PrivClassProducts, "", "Can perform stock takes"));
			// Unlike most labels, this one ends with a full stop, and the full stop is part of the
			// stored text.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanBatchDeleteProducts, PrivClassProducts, "", "Can batch delete products from settings menu."));
			// The timesheet rows split own from all, both in PrivClassTimesheets. The Remote2
			// timesheet rows later use PrivClassRemote2_Timesheets instead.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditOwnTimesheets, PrivClassTimesheets, "", "Can edit own timesheets"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanEditAllTimesheets, PrivClassTimesheets, "", "Can edit ALL timesheets"));
			// Viewing other users' communications and the anonymisation tool form the fifth
			// separate run of PrivClassAdmin rows.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanViewOtherCommunications, PrivClassAdmin, "", "Can view other users communications"));
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessAnonymisationTool, PrivClassAdmin, "", "Can access the anonymisation tool"));
			// GPS data has a class to itself. This is the only row that uses PrivClassGPS.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanAccessGPSData, PrivClassGPS, "", "Can access GPS data"));

			// One access row and five create or edit rows share PrivClassFGas. The Remote2 F-Gas
			// rows later use PrivClassRemote2_FGas, so grouping by class keeps the two sets apart.
			Result.Add(TPrivilege.BuildPriv(ePriv.AccessFGAS, PrivClassFGas, "", "Access to F-Gas"));
			Result.Add(TPrivilege.BuildPriv(ePriv.FGasCanAddTransactions, PrivClassFGas, "", "Can add refrigerant transactions"));
			Result.Add(TPrivilege.BuildPriv(ePriv.FGasCanCreateSystems, PrivClassFGas, "", "Can create refrigerant systems"));
			Result.Add(TPrivilege.BuildPriv(ePriv.FGasCanEditSystems, PrivClassFGas, "", "Can edit refrigerant systems"));
			Result.Add(TPrivilege.BuildPriv(ePriv.FGasCanCreateCylinders, PrivClassFGas, "", "Can create cylinders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.FGasCanEditCylinders, PrivClassFGas, "", "Can edit cylinders"));
			// Private staff data uses PrivClassCRM and the same four editions as the staff
			// database row near the top. It is the last row drawn straight from ePriv that passes
			// an edition list.
			Result.Add(TPrivilege.BuildPriv(ePriv.ViewPrivateStaffData, PrivClassCRM, "", "Can view private staff data", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Desktop, Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// The print template editor, export and open documents rows each sit alone in their
			// own class: PrivClassPrinting, PrivClassExport and PrivClassDocuments.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanAccessPrintTemplateEditor, PrivClassPrinting, "", "Can access the print template editor"));
			// The label lists formats as free text ending in etc. The identifier stays the same
			// whichever formats the exporting code offers.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanExportData, PrivClassExport, "", "Can Export Data to Excel/CSV/HTML/etc"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanOpenDocuments, PrivClassDocuments, "", "Can Open Documents"));
			// The extra spaces inside these parentheses have no effect. The arguments come in the
			// same order as every other four-argument row.
			Result.Add(TPrivilege.BuildPriv( ePriv.CanViewQualifications, PrivClassQualifications,"", "Can View Qualifications" ));
			// Create and edit share one identifier, CanCreateEditQualifications, so they can only
			// be granted together. Delete has its own row.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanCreateEditQualifications, PrivClassQualifications, "", "Can Create/Edit Qualifications"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteQualifications, PrivClassQualifications, "", "Can Delete Qualifications"));
			// These two rows use PrivClassOffice365, while the settings row for the same service
			// near the top uses PrivClassAdmin. The service's rights are therefore split across
			// two classes.
			Result.Add(TPrivilege.BuildPriv(ePriv.Office365CanUseSharedAccounts, PrivClassOffice365, "", "Can search and send using shared microsoft sign-ins"));
			Result.Add(TPrivilege.BuildPriv(ePriv.Office365CanUploadDocumentsToSharepoint, PrivClassOffice365, "", "Can upload documents to SharePoint"));
			// Deleting calls and deleting callbacks are two identifiers in PrivClassCalls. The
			// Remote2 CRM rows have their own callback delete row in another class.
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteCalls, PrivClassCalls, "", "Can Delete Calls"));
			Result.Add(TPrivilege.BuildPriv(ePriv.CanDeleteCallBacks, PrivClassCalls, "", "Can Delete Callbacks"));
			// This row alone uses PrivClassGarroraJobs. Every row after it in this run uses
			// PrivClassGarroraJobsJobs, so the entry right stands in a class of its own.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobs, PrivClassGarroraJobs, "", "Can use Garrora Jobs"));			
			// From here the rows pair a verb with a part of a job: edit rows for fields, then rows
			// for adding, viewing, editing or deleting times, materials, notes, work and
			// equipment. Not every part has all four verbs, and each verb is its own identifier.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditUserFields, PrivClassGarroraJobsJobs, "", "Can Edit User Fields"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditStatus, PrivClassGarroraJobsJobs, "", "Can Edit Status"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditCategory, PrivClassGarroraJobsJobs, "", "Can Edit Category"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditFaultCode, PrivClassGarroraJobsJobs, "", "Can Edit Fault Code"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditJobDates, PrivClassGarroraJobsJobs, "", "Can Edit Job Dates"));
			// Editing equipment is separate from viewing it a few rows down and from adding and
			// deleting it at the end of this run.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditEquipment, PrivClassGarroraJobsJobs, "", "Can Edit Equipment"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddTimes, PrivClassGarroraJobsJobs, "", "Can Add Times"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddMaterials, PrivClassGarroraJobsJobs, "", "Can Add Materials"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddSignature, PrivClassGarroraJobsJobs, "", "Can Add Signature"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddPhoto, PrivClassGarroraJobsJobs, "", "Can Add Photo"));
			// A job's company and its site are edited under two separate rights.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditJobCompany, PrivClassGarroraJobsJobs, "", "Can Edit Job Company"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditJobSite, PrivClassGarroraJobsJobs, "", "Can Edit Job Site"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanViewEquipment, PrivClassGarroraJobsJobs, "", "Can View Equipment"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanViewUserFields, PrivClassGarroraJobsJobs, "", "Can View User Fields"));
			// Creating jobs here is a separate identifier from ePriv.CanCreateJobs in the job
			// sheet rows and from the Remote2 create-jobs row.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanCreateJobs, PrivClassGarroraJobsJobs, "", "Can Create Jobs"));
			// Times and materials have an add row above and a delete row here. This run has no
			// edit or view row for either.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteTimes, PrivClassGarroraJobsJobs, "", "Can Delete Times"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteMaterials, PrivClassGarroraJobsJobs, "", "Can Delete Materials"));
			// Notes, work to be done and actual work each get four rows in add, edit, view, delete
			// order. That makes twelve rows from here.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddNotes, PrivClassGarroraJobsJobs, "", "Can Add Notes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditNotes, PrivClassGarroraJobsJobs, "", "Can Edit Notes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanViewNotes, PrivClassGarroraJobsJobs, "", "Can View Notes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteNotes, PrivClassGarroraJobsJobs, "", "Can Delete Notes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddWorkToBeDone, PrivClassGarroraJobsJobs, "", "Can Add Work to be done"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditWorkToBeDone, PrivClassGarroraJobsJobs, "", "Can Edit Work to be done"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanViewWorkToBeDone, PrivClassGarroraJobsJobs, "", "Can View Work to be done"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteWorkToBeDone, PrivClassGarroraJobsJobs, "", "Can Delete Work to be done"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddActualWork, PrivClassGarroraJobsJobs, "", "Can Add Actual Work"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanEditActualWork, PrivClassGarroraJobsJobs, "", "Can Edit Actual Work"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanViewActualWork, PrivClassGarroraJobsJobs, "", "Can View Actual Work"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteActualWork, PrivClassGarroraJobsJobs, "", "Can Delete Actual Work"));
			// Adding and deleting equipment close this run. Together with the edit and view rows
			// earlier, equipment has all four verbs, though not side by side.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanAddEquipment, PrivClassGarroraJobsJobs, "", "Can Add Equipment"));
			// This is the last row taken straight from ePriv before the cast block. Every row
			// after it, up to the service desk rows, goes through a cast.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraJobsCanDeleteEquipment, PrivClassGarroraJobsJobs, "", "Can Delete Equipment"));

			// Entries from here on cast PrivClassRemote2PrivilegeID values to ePriv, so both enums
			// feed one identifier space. A Remote2 value equal to an existing ePriv member would
			// give two entries the same identifier.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanExportToExcel, PrivClassRemote2_General, "", "Can Export to Excel",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// The optional sixth argument carries extra explanatory text. It is supplied on only a
			// few rows.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditNotes, PrivClassRemote2_General, "", "Can Edit Notes",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps }, "Can Edit notes when in multiple notes mode"));
			// C# does not check that a cast value names a member of ePriv. If it does not, the
			// ePriv value still holds the number, and ToString on it gives digits instead of a
			// name.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewNotes, PrivClassRemote2_General, "", "Can View Notes",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }, "Hide/Show all notes from customers"));
			// This row lists SAAS_Remote, SAAS_Office and SAAS_MobileApps and names none of the
			// Licensed editions.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewReminders, PrivClassRemote2_General, "", "Can View Reminders",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// A single edition, SAAS_Remote, makes up the whole list here.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.ShowExplicitRatesOnly, PrivClassRemote2_General, "", "Show Explicit Rates Only",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			// This is the only row in PrivClassRemote2_Dashboard. It lists five editions;
			// Licensed_Desktop, Licensed_MobileApps and the certification editions are not among
			// them.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditDashboardWidgets, PrivClassRemote2_Dashboard, "", "Can edit dashboard widgets",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// This row and the Create row a few lines down use different identifiers,
			// CanCreateNewCustomers and CanCreateCustomers, in the same class. Their edition lists
			// differ too: this one adds SAAS_Remote. Merging them would drop one identifier from
			// the list.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateNewCustomers, PrivClassRemote2_CRM, "", "Can Create Customers",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// Create Sites names only Licensed_Office, while the other CRM rows here name SAAS
			// editions.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateSites, PrivClassRemote2_CRM, "", "Can Create Sites",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office }));
			// Many labels in this block are short, such as "Can Access ", and repeat across
			// groups. A label identifies a privilege only together with its class, and the
			// trailing spaces are part of the stored text.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessCustomers, PrivClassRemote2_CRM, "", "Can Access ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// Create, delete and edit follow the access row with the same two editions,
			// SAAS_Office and SAAS_MobileApps. Most Remote2 groups repeat this access, create,
			// delete, edit order.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateCustomers, PrivClassRemote2_CRM, "", "Can Create ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteCustomers, PrivClassRemote2_CRM, "", "Can Delete ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditCustomers, PrivClassRemote2_CRM, "", "Can Edit ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessCrmDocuments, PrivClassRemote2_CRM, "", "Can Access Document ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// View All keeps the short label style. Only together with PrivClassRemote2_CRM does
			// it say what may be viewed.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewAllCrm, PrivClassRemote2_CRM, "", "Can View All ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// This callback delete row lists SAAS_MobileApps alone, narrower than the other CRM
			// rows here.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteCustomerCallbacks, PrivClassRemote2_CRM, "", "Can Delete Callbacks ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps }));
			// The sales enquiry group repeats the CRM pattern: four rows for access, create,
			// delete and edit, each with SAAS_Office and SAAS_MobileApps.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessSalesEnquiry, PrivClassRemote2_SalesEnquiry, "", "Can Access ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateSalesEnquiry, PrivClassRemote2_SalesEnquiry, "", "Can Create ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteSalesEnquiry, PrivClassRemote2_SalesEnquiry, "", "Can Delete ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditSalesEnquiry, PrivClassRemote2_SalesEnquiry, "", "Can Edit ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// Quotes open with two rows for the Licensed pair only, financials and item breakdown,
			// before the access row. This group mixes SAAS and Licensed editions from row to row,
			// so read each row's list on its own.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewCostPricesAndFinancials, PrivClassRemote2_Quotes, "", "Can View Financials",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewQuoteItemBreakdown, PrivClassRemote2_Quotes, "", "Can View Item Breakdown",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Quote access lists five editions, but create, delete and edit below list only
			// SAAS_Office, SAAS_Remote and SAAS_MobileApps. Licensed_Office and Licensed_Remote
			// therefore appear on the access row but not on those three.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessQuotes, PrivClassRemote2_Quotes, "", "Can Access ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateQuotes, PrivClassRemote2_Quotes, "", "Can Create ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteQuotes, PrivClassRemote2_Quotes, "", "Can Delete ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditQuotes, PrivClassRemote2_Quotes, "", "Can Edit ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessQuoteDocuments, PrivClassRemote2_Quotes, "", "Can Access Documents ",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePdfOfQuote, PrivClassRemote2_Quotes, "", "Can Create PDF ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Accept or reject and user fields list only Licensed_Office and Licensed_Remote, like
			// the two opening quote rows.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAcceptOrRejectQuotes, PrivClassRemote2_Quotes, "", "Can Accept/Reject Quotes ",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewQuoteUserFields, PrivClassRemote2_Quotes, "", "Can View User Fields ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Sales orders follow the access, create, delete, edit order, plus a PDF row, all with
			// SAAS_Office and SAAS_MobileApps. The PDF row lists the same two editions in the
			// other order.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessSalesOrders, PrivClassRemote2_SaleOrder, "", "Can Access ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateSalesOrders, PrivClassRemote2_SaleOrder, "", "Can Create ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteSalesOrders, PrivClassRemote2_SaleOrder, "", "Can Delete ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditSalesOrders, PrivClassRemote2_SaleOrder, "", "Can Edit ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePdfFromSalesOrders, PrivClassRemote2_SaleOrder, "", "Can Create PDF ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Office }));
			// Invoice access adds Licensed_Office and Licensed_Remote to the SAAS pair, while
			// create, delete and edit keep to SAAS_Office and SAAS_MobileApps. These members share
			// names with ePriv invoice members above, but the value carried is the Remote2 one.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessInvoices, PrivClassRemote2_Invoice, "", "Can Access ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateInvoices, PrivClassRemote2_Invoice, "", "Can Create ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteInvoices, PrivClassRemote2_Invoice, "", "Can Delete ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditInvoices, PrivClassRemote2_Invoice, "", "Can Edit ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePDFInvoices, PrivClassRemote2_Invoice, "", "Can Create PDF ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessJobs, PrivClassRemote2_Jobs, "", "Can Access ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Remote }));
			// CanCreateJobs here is the Remote2 member of that name, not ePriv.CanCreateJobs from
			// the job sheet rows. The enum named inside the cast decides which one a row refers
			// to.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateJobs, PrivClassRemote2_Jobs, "", "Can Create ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Delete and edit jobs narrow to SAAS_Remote and SAAS_MobileApps, while access and
			// create also list Licensed editions.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteJobs, PrivClassRemote2_Jobs, "", "Can Delete ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditJobs, PrivClassRemote2_Jobs, "", "Can Edit ",																new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Completing any job also exists as an ePriv row in PrivClassJobSheets. This row is a
			// separate entry in PrivClassRemote2_Jobs.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCompleteAnyJob, PrivClassRemote2_Jobs, "", "Can Complete Any Job ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// The Notes Visible label appears again in Contracts further down. The two are
			// separate rows, told apart by identifier and class.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.NotesVisible, PrivClassRemote2_Jobs, "", "Notes Visible ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// The explanatory text contains a <BR> tag, so it is meant for a display that
			// interprets that markup. A plain-text display would show the tag as written.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanSelectProductFromAnyLocation, PrivClassRemote2_Jobs, "", "Can Select Product From Any Location ",						new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }, "Without this privilege, the user is restricted<BR>to stock from their own vehicle."));
			// PDF creation has its own row in each of quotes, sales orders, invoices, jobs and
			// purchase orders. Each has its own identifier and its own edition list, so changing
			// one changes none of the others.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePdfOfJobSheets, PrivClassRemote2_Jobs, "", "Can Create PDF ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Site documents on jobs and job documents a few rows down are separate identifiers.
			// Their edition lists hold the same four editions in a different order.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewSiteDocumentsOnJobs, PrivClassRemote2_Jobs, "", "Can View Site Documents",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// This row is separate from the ePriv row about adding product when no stock is
			// available. It lists only SAAS_Remote and SAAS_MobileApps.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAddProductsWhenNoStockIsAvailable, PrivClassRemote2_Jobs, "", "Can Add Products When No Stock Is Available ",	new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// This row sits among the Jobs rows but uses the General class, so it is grouped with
			// the General entries.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.JobsShowTimeMaterialTotalsIncludingPrices, PrivClassRemote2_General, "", "Show Time/Material Totals, Prices and Costs",	new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			// Unassigned jobs, editing completed jobs and the due-day limit below each list
			// SAAS_Remote alone.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewUnassignedJobs, PrivClassRemote2_Jobs, "", "Can View Unassigned Jobs ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessJobDocuments, PrivClassRemote2_Jobs, "", "Can Access Documents ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditCompletedJobs, PrivClassRemote2_Jobs, "", "Can Edit Completed Jobs ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanOnlyEditJobOnDayJobDue, PrivClassRemote2_Jobs, "", "Can only edit a Job on the day the Job is due",				new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			// Merging jobs is the only Jobs row whose list holds SAAS_MobileApps alone.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanMergeJobs, PrivClassRemote2_Jobs, "", "Can merge Jobs",																new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps }));
			// Purchase orders use the five-row pattern of access, create, delete, edit and PDF,
			// all with SAAS_Remote and SAAS_MobileApps. Sales orders use SAAS_Office instead of
			// SAAS_Remote.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessPurchaseOrders, PrivClassRemote2_PurchaseOrders, "", "Can Access ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePurchaseOrders, PrivClassRemote2_PurchaseOrders, "", "Can Create ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeletePurchaseOrders, PrivClassRemote2_PurchaseOrders, "", "Can Delete ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditPurchaseOrders, PrivClassRemote2_PurchaseOrders, "", "Can Edit ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreatePdfFromPurchaseOrders, PrivClassRemote2_PurchaseOrders, "", "Can Create PDF ",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Contracts has access, notes and documents rows, all with Licensed_Office,
			// Licensed_Remote and SAAS_MobileApps, and no create, delete or edit row in this
			// class.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessContracts, PrivClassRemote2_Contracts, "", "Can Access ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewContractNotesVisible, PrivClassRemote2_Contracts, "", "Notes Visible ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewContractDocuments, PrivClassRemote2_Contracts, "", "Can Access Documents ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Planned visits has a single access row in PrivClassRemote2_PlannedWorkVisits.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessPlannedVisits, PrivClassRemote2_PlannedWorkVisits, "", "Can Access ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Service incidents have the fullest set in this block: access, create, delete, edit,
			// access documents and add documents. Add documents leaves out SAAS_MobileApps, which
			// the other five list.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessServiceIncidents, PrivClassRemote2_ServiceIncidents, "", "Can Access ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateServiceIncidents, PrivClassRemote2_ServiceIncidents, "", "Can Create ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteServiceIncidents, PrivClassRemote2_ServiceIncidents, "", "Can Delete ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditServiceIncidents, PrivClassRemote2_ServiceIncidents, "", "Can Edit ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessSIDocuments, PrivClassRemote2_ServiceIncidents, "", "Can Access Documents ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAddSIDocuments, PrivClassRemote2_ServiceIncidents, "", "Can Add Documents ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Site and equipment history access lists SAAS_Remote, which the documents row below
			// does not. The equipment documents row added after the F-Gas rows joins this class
			// with the Licensed pair only.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessSiteAndEquipmentHistory, PrivClassRemote2_SiteAndEquipmentHistory, "", "Can Access ",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessSiteAndEquipmentHistoryDocuments, PrivClassRemote2_SiteAndEquipmentHistory, "", "Can Access Documents ",	new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// The identifier starts with TimeCal, but the class is PrivClassRemote2_DocumentsTC.
			// The class, not the prefix, decides where the row is grouped.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.TimeCalDocuments, PrivClassRemote2_DocumentsTC, "", "Can Access ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// The communication group uses TimeCal identifiers in PrivClassRemote2_Communication.
			// Access also lists SAAS_MobileApps, which create, delete and edit do not.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.TimeCalCommunication, PrivClassRemote2_Communication, "", "Can Access ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.TimeCalCreateCommunication, PrivClassRemote2_Communication, "", "Can Create ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.TimeCalDeleteCommunication, PrivClassRemote2_Communication, "", "Can Delete ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.TimeCalEditCommunication, PrivClassRemote2_Communication, "", "Can Edit ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_Remote }));
			// This label reads Reports Job rather than Can Access, and it is the only row in
			// PrivClassRemote2_Reports.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessReports, PrivClassRemote2_Reports, "", "Reports Job ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			// Timesheet access and editing your own timesheets list SAAS_Remote and
			// SAAS_MobileApps. Editing any timesheet lists only SAAS_MobileApps.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessTimesheets, PrivClassRemote2_Timesheets, "", "Can Access ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditTimesheetsSelf, PrivClassRemote2_Timesheets, "", "Can Edit Own ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditTimesheetsAll, PrivClassRemote2_Timesheets, "", "Can Edit Any ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps }));
			// Diary access lists five editions, while create, delete and edit list SAAS_Remote,
			// SAAS_Office and SAAS_MobileApps.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessDiary, PrivClassRemote2_Diary, "", "Can Access ",															new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateDiary, PrivClassRemote2_Diary, "", "Can Create ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteDiary, PrivClassRemote2_Diary, "", "Can Delete ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditDiary, PrivClassRemote2_Diary, "", "Can Edit ",														new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.SAAS_Office, Core.eMinorFlavour.SAAS_MobileApps }));
			// These three General rows come just before the F-Gas rows. Their edition lists run
			// from three editions here down to Licensed_Office alone on the live update row.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewSalesQuotePrices, PrivClassRemote2_General, "", "Can View Sales Prices ",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanPerformLiveUpdates, PrivClassRemote2_General, "", "Can Perform Live Update ",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office }));
			// Logo upload pairs one Licensed edition, Licensed_Office, with one SAAS edition,
			// SAAS_Remote.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanUploadLogo, PrivClassRemote2_General, "", "Can Upload Company Logo ",								new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.SAAS_Remote }));

			// The Remote2 F-Gas rows begin. Most list SAAS_MobileApps and SAAS_Remote, but the
			// later ones split between SAAS_Remote alone and the Licensed pair, so read each row's
			// list on its own.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGas, PrivClassRemote2_FGas, "", "Can view F-Gas ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			// Viewing logs lists only SAAS_MobileApps, while viewing all logs further down lists
			// only SAAS_Remote. They are separate rows, not one row with two editions.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasLogs, PrivClassRemote2_FGas, "", "Can view logs ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps }));
			// Viewing systems lists SAAS_MobileApps with the Licensed pair and leaves out
			// SAAS_Remote, unlike the create, edit and delete rows below.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasSystems, PrivClassRemote2_FGas, "", "Can view systems ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateFGasSystems, PrivClassRemote2_FGas, "", "Can create systems ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditFGasSystems, PrivClassRemote2_FGas, "", "Can edit systems ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteFGasSystems, PrivClassRemote2_FGas, "", "Can delete systems ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasEquipment, PrivClassRemote2_FGas, "", "Can view equipment ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			// Create, edit, refill and delete cylinders sit in PrivClassRemote2_FGas. That keeps
			// them apart from the ePriv cylinder rows in PrivClassFGas and from the cylinder
			// access row in PrivClassCylinders.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateFGasCylinders, PrivClassRemote2_FGas, "", "Can create cylinders ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditFGasCylinders, PrivClassRemote2_FGas, "", "Can edit cylinders ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanRefillFGasCylinders, PrivClassRemote2_FGas, "", "Can refill cylinders ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteFGasCylinders, PrivClassRemote2_FGas, "", "Can delete cylinders ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			// Consignment notes have view, create, edit and delete rows, all with SAAS_MobileApps
			// and SAAS_Remote.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasConsignmentNotes, PrivClassRemote2_FGas, "", "Can view consignment notes ",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateFGasConsignmentNotes, PrivClassRemote2_FGas, "", "Can create consignment notes ",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditFGasConsignmentNotes, PrivClassRemote2_FGas, "", "Can edit consignment notes ",										new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteFGasConsignmentNotes, PrivClassRemote2_FGas, "", "Can delete consignment notes ",									new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_MobileApps, Core.eMinorFlavour.SAAS_Remote }));
			// Each of the four rows from here lists SAAS_Remote alone.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewAllFGasLogs, PrivClassRemote2_FGas, "", "Can view all logs ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewAllFGasSystems, PrivClassRemote2_FGas, "", "Can view all systems ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAddFGasCorrections, PrivClassRemote2_FGas, "", "Can add corrections ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewAllFGasCylinders, PrivClassRemote2_FGas, "", "Can view all cylinders ",											new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.SAAS_Remote }));
			// Viewing cylinders, and the system and site logs row after it, list only the Licensed
			// pair.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasCylinders, PrivClassRemote2_FGas, "", "Can view cylinders ",													new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewFGasSiteAndSystemLogs, PrivClassRemote2_FGas, "", "Can view system & site logs ",							new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));
			// Adding systems to jobs stays in the F-Gas class and lists both Licensed editions
			// plus SAAS_Remote.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAddSystemsToJobs, PrivClassRemote2_FGas, "", "Can add systems to jobs ",												new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote, Core.eMinorFlavour.SAAS_Remote }));
			// This row is added after the F-Gas block but belongs to the SiteAndEquipmentHistory
			// class, next to the entries at 250 and 251.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewEquipmentDocuments, PrivClassRemote2_SiteAndEquipmentHistory, "", "Can View Equipment Documents ",new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Licensed_Office, Core.eMinorFlavour.Licensed_Remote }));

			// Service desk entries pass no edition list and use the ePriv enum directly, like the
			// earlier sections.
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskHasAccess, PrivClassServiceDesk, "", "Access to Garrora Service Desk"));
			// The rows after the access row share PrivClassServiceDesk. None of them passes an
			// edition list or a sub-group.
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskCanBeAssigned, PrivClassServiceDesk, "", "Can be assigned to tickets"));
			// Each service desk right is its own identifier. None of these rows refers to the
			// access row, so nothing in this method makes one depend on another.
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskCanCreateJiraIssue, PrivClassServiceDesk, "", "Can create JIRA issues"));
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskCanDeleteTickets, PrivClassServiceDesk, "", "Can delete tickets"));
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskCanAccessReports, PrivClassServiceDesk, "", "Can run reports"));
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskCanEditTickets, PrivClassServiceDesk, "", "Can edit tickets"));
			// Adding resolutions as an office user is the last service desk row. The certification
			// rows follow.
			Result.Add(TPrivilege.BuildPriv(ePriv.ServiceDeskOfficeCanAddResolution, PrivClassServiceDesk, "", "Office users can add resolutions to tickets"));

			// Certification entries use Remote2 identifiers but their own certification classes.
			// Each one lists the two certification editions plus Licensed_MobileApps.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewCertificationFieldMode, PrivClassCertificationLogin, "", "Can login to field mode", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Logging in to field mode and logging in to office mode are separate identifiers.
			// This list does not treat granting one as granting the other.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewCertificationOfficeMode, PrivClassCertificationLogin, "", "Can login to office mode", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Configuring field mode is the third and last row in PrivClassCertificationLogin.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanConfigureCertificationFieldMode, PrivClassCertificationLogin, "", "Can configure Field Mode", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// The rows from here to accepting received certificates are eleven
			// PrivClassCertificationGeneral rows, always present. The two conditional rows further
			// down join this same class.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateCertification, PrivClassCertificationGeneral, "", "Can create certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanOutputCertification, PrivClassCertificationGeneral, "", "Can output certificates (Print, PDF)", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCompleteCertification, PrivClassCertificationGeneral, "", "Can complete certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditCompleteCertification, PrivClassCertificationGeneral, "", "Can edit complete certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Voiding and un-voiding are separate rights, so holding one says nothing here about
			// the other.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanVoidCertification, PrivClassCertificationGeneral, "", "Can void certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanUnvoidCertification, PrivClassCertificationGeneral, "", "Can un-void certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateCertificationTemplates, PrivClassCertificationGeneral, "", "Can create templates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Assigning certificate numbers and downloading them are separate identifiers in the
			// same class.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAssignCertificationNumbers, PrivClassCertificationGeneral, "", "Can assign certificate numbers", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDownloadCertificationNumbers, PrivClassCertificationGeneral, "", "Can download certificate numbers", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanSyncCertification, PrivClassCertificationGeneral, "", "Can sync certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAcceptReceivedCertification, PrivClassCertificationGeneral, "", "Can accept received certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Reminders have create, edit and delete rows but no view row in
			// PrivClassCertificationReminders.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanCreateCertificationReminders, PrivClassCertificationReminders, "", "Can create reminders", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditCertificationReminders, PrivClassCertificationReminders, "", "Can edit reminders", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanDeleteCertificationReminders, PrivClassCertificationReminders, "", "Can delete reminders", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// The address book has a view row and an edit row in
			// PrivClassCertificationAddressBook.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessAddressBook, PrivClassCertificationAddressBook, "", "Can view address book", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditAddressBook, PrivClassCertificationAddressBook, "", "Can edit addresses", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// Four staff rows share PrivClassCertificationStaff: passwords, default settings,
			// staff details and network settings.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanChangePasswordsCertification, PrivClassCertificationStaff, "", "Can change passwords", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanViewDefaultSettingsCertification, PrivClassCertificationStaff, "", "Can view default settings", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanEditStaffDetailsCertification, PrivClassCertificationStaff, "", "Can edit staff details", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// This is the last certification row that is always added. That makes twenty-three:
			// three login, eleven general, three reminder, two address book and four staff.
			Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanAccessNetworkSettingsCertification, PrivClassCertificationStaff, "", "Can access network settings", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field, Core.eMinorFlavour.Licensed_MobileApps }));
			// These two rights are only present when RunInfo reports more than one product. With
			// one product, or none, the list leaves them out entirely, so callers must not assume
			// every certification identifier can be found in the result.
			if (RunInfo.HowManyProductsHaveTouchedMe() > 1)
			{
				// Unlike the other certification rows, these two list only the certification
				// editions and leave out Licensed_MobileApps.
				Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.CanApplyJobNumbersToCertificates, PrivClassCertificationGeneral, "", "Can apply job numbers to certificates", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field }));
				// Both conditional rows rest on the same check, so they are added together or left
				// out together. If RunInfo returns 2, general certification rows go from eleven to
				// thirteen; if it returns 1, they stay at eleven.
				Result.Add(TPrivilege.BuildPriv((ePriv)TConst.PrivClassRemote2PrivilegeID.ForceApplyJobNumberBeforeUpload, PrivClassCertificationGeneral, "", "Force apply job number before certificate upload", new System.Collections.Generic.List<Core.eMinorFlavour> { Core.eMinorFlavour.Certification_Office, Core.eMinorFlavour.Certification_Field }));
			}
			
			// Internal tool rows fill the sub-group argument. Each value starts with a digit, so
			// if the text is sorted as a string, related rows stay together in the order of that
			// digit. Several sub-groups share a digit (the two 4s, the 8s and the 9s), so their
			// relative order then falls to the text after it.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_HasAccess, PrivClassGarroraInternalTool, "1Admin", "Access to Garrora Internal Tool"));
			// These two rows are the only ones with the 1Admin sub-group, so they come first when
			// the sub-group text is sorted.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanUpdateGarrora4ELLATRAAccountNumberClassification, PrivClassGarroraInternalTool, "1Admin", "Can Edit ELLATRA Account Numbers"));
			// Licensing is the largest sub-group at twelve rows, running from create through
			// export.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanCreateLicences, PrivClassGarroraInternalTool, "2Licencing", "Can Create Licences"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanDeleteLicences, PrivClassGarroraInternalTool, "2Licencing", "Can Delete Licences"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanEditLicences, PrivClassGarroraInternalTool, "2Licencing", "Can Edit Licences"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanUseDevFormLicence, PrivClassGarroraInternalTool, "2Licencing", "Can Use Dev Create Licence Window"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanEditLicenceBasePrice, PrivClassGarroraInternalTool, "2Licencing", "Can Edit Licence Base Price"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanChangeOrRemoveGarrora4Customer, PrivClassGarroraInternalTool, "2Licencing", "Can Link or Unlink Licences With Garrora 4 Customer"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanLinkSubLicencestoParent, PrivClassGarroraInternalTool, "2Licencing", "Can Link Sub Licences To a Parent Licence"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanResurrectDeletedLicenceCodes, PrivClassGarroraInternalTool, "2Licencing", "Can Resurrect Deleted Licence Codes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanResolveMissingLicenceGroupings, PrivClassGarroraInternalTool, "2Licencing", "Can Resolve Missing Licence Grouping Values"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanViewRemoteAudit, PrivClassGarroraInternalTool, "2Licencing", "Can View Remote Audit for Customer Licence Codes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanDeactivateLicence, PrivClassGarroraInternalTool, "2Licencing", "Can Deactivate Licence Codes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanExportLicences, PrivClassGarroraInternalTool, "2Licencing", "Can Export Licences"));
			// The contracts sub-group adds create, edit and delete in that order, not the create,
			// delete, edit order used by many other groups.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanCreateContracts, PrivClassGarroraInternalTool, "3Contracts", "Can Create Cover Contracts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanEditContracts, PrivClassGarroraInternalTool, "3Contracts", "Can Edit Cover Contracts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanDeleteContracts, PrivClassGarroraInternalTool, "3Contracts", "Can Delete Cover Contracts"));
			// Worked order: with an ordinal sort, 4Settings comes before the next 4 sub-group,
			// because at the third character e sorts before k. Sorting keeps these two in the
			// order they are added here.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanViewDevSettings, PrivClassGarroraInternalTool, "4Settings", "Can View Dev Settings"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Skynet_CanGeneratePin, PrivClassGarroraInternalTool, "4Skynet", "Can Can Generate Skynet User Pin Codes"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Skynet_CanViewUserPasswords, PrivClassGarroraInternalTool, "4Skynet", "Can View Skynet Users Passwords"));
			// This sub-group has a single row. The space after the digit and word is an ordinary
			// character in a text sort.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateNumbers_CanView, PrivClassGarroraInternalTool, "5Certificate Numbers", "Can View Certificate Numbers"));
			// Ten rows share the 6Certificate Orders sub-group, running from create through export
			// history.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanCreate, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Create DCLIK Certificate Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanRejectforELLATRA, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Reject Certificate Orders for the ELLATRA"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanReissue, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Reissue Certificate Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanViewDownloadedInfo, PrivClassGarroraInternalTool, "6Certificate Orders", "Can View Certificate Order Downloaded Info"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanViewOrderHistory, PrivClassGarroraInternalTool, "6Certificate Orders", "Can View Certificate Order History"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanAddOrderNote, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Add Order Notes to Soap Order"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanExport, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Export Soap Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanChangeAccountNumber, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Change Account Numbers (Software/ Licence Only)"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanMarkAsRefunded, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Mark Order as Refunded (Software/ Licence Only)"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateOrders_CanExportHistory, PrivClassGarroraInternalTool, "6Certificate Orders", "Can Export Certificate Order History"));
			// Certificate types have five rows: view, create, delete, edit and export.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateTypes_CanView, PrivClassGarroraInternalTool, "7Certificate Types", "Can View Certificate Types"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateTypes_CanCreate, PrivClassGarroraInternalTool, "7Certificate Types", "Can Create New Certificate Types"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateTypes_CanDelete, PrivClassGarroraInternalTool, "7Certificate Types", "Can Delete Certificate Types"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateTypes_CanEdit, PrivClassGarroraInternalTool, "7Certificate Types", "Can Edit Certificate Types"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CertificateTypes_CanExport, PrivClassGarroraInternalTool, "7Certificate Types", "Can Export Certificate Types"));
			// Two sub-groups begin with 8. Under an ordinal sort, E (69) comes before P (80) at
			// the second character. So these four help article rows stay ahead of the nine rows of
			// the other 8 sub-group, matching the order added.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_HelpArticles_CanView, PrivClassGarroraInternalTool, "8ELLATRA Help Articles", "Can View Help Articles"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_HelpArticles_CanCreate, PrivClassGarroraInternalTool, "8ELLATRA Help Articles", "Can Create Help Articles"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_HelpArticles_CanDelete, PrivClassGarroraInternalTool, "8ELLATRA Help Articles", "Can Delete Help Articles"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_HelpArticles_CanEdit, PrivClassGarroraInternalTool, "8ELLATRA Help Articles", "Can Edit Help Articles"));
			// Nine rows share this sub-group string. Grouping follows that string, not the
			// spelling of the identifiers.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Penguin_CanAccess, PrivClassGarroraInternalTool, "8Penguin", "Can Access Penguin"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Penguin_CanExportAccounts, PrivClassGarroraInternalTool, "8Penguin", "Can Export Penguin Acounts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Penguin_CanEditAccountDetails, PrivClassGarroraInternalTool, "8Penguin", "Can Edit Penguin Accounts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Pengiuin_CanLinkWithGarrora4, PrivClassGarroraInternalTool, "8Penguin", "Can Link Penguin Accounts With Garrora4 Customers"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Penguin_CanAccess17thEditionOrders, PrivClassGarroraInternalTool, "8Penguin", "Can Access 17th Edition Certificate Orders"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Penguin_CanCreateAccountsInPenguin, PrivClassGarroraInternalTool, "8Penguin", "Can Create Penguin Accounts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Pengiuin_CanDelete, PrivClassGarroraInternalTool, "8Penguin", "Can Delete Penguin Accounts"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Pengiuin_CanMarkOrdersAsDownloaded, PrivClassGarroraInternalTool, "8Penguin", "Can Mark 17th Edition Orders As Downloaded"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_Pengiuin_CanReissueOrders, PrivClassGarroraInternalTool, "8Penguin", "Can Reissue 17th Edition Certificate Orders"));
			// Reports is the first of four sub-groups starting with 9. Their second characters
			// sort P (80), R (82), S (83), T (84). A sort would therefore put the product
			// management rows ahead of these report rows, the reverse of the order added here.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access Prebuilt Reports"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_CanExportReports, PrivClassGarroraInternalTool, "9Reports", "Can Export Reports"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_ELLATRAUpdatesDue_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access ELLATRA Updates Due Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_GarroraUpdatesDue_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access Garrora Updates Due Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_GarroraCertUpdatesDue_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access Garrora Cert Updates Due Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_ELLATRASoftwareLicences_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access ELLATRA Software and Licences Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_ELLATRAOrders_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access ELLATRA Certificate Orders Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_ELLATRATypes_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access ELLATRA Certificate Types Report"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_PreBuiltReports_LiveContracts_CanAccess, PrivClassGarroraInternalTool, "9Reports", "Can Access Live Contracts Report"));
			// Product management starts with access to the update manager. Nine rows share this
			// sub-group string, counting this one.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanAccess, PrivClassGarroraInternalTool, "9Product Management", "Can Access Update Manager"));
			// The label contains a doubled backslash in source, which becomes a single backslash
			// in the stored text.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanAssignCustomersToBuilds, PrivClassGarroraInternalTool, "9Product Management", "Can Create or Edit Update Permissions (Alpha\\ Beta Testers)"));
			// Deleting update permissions follows creating or editing them. The permission group
			// rows below repeat the split: create, assign and delete.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanDeleteUpdatePermissions, PrivClassGarroraInternalTool, "9Product Management", "Can Delete Update Permissions"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanChangePackageStability, PrivClassGarroraInternalTool, "9Product Management", "Can Change Package Stability (Garrora Remote Only)"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanUploadBuilds, PrivClassGarroraInternalTool, "9Product Management", "Can Upload Builds"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanDeletePackages, PrivClassGarroraInternalTool, "9Product Management", "Can Delete Packages"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanCreateOrEditUpdatePermissionGroups, PrivClassGarroraInternalTool, "9Product Management", "Can Create Update Permission Groups"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanAssingUpdatePermissionsToGroups, PrivClassGarroraInternalTool, "9Product Management", "Can Assign Customers To Update Permission Groups"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_ProductManagement_CanDeleteUpdatePermissionGroups, PrivClassGarroraInternalTool, "9Product Management", "Can Delete Update Permission Groups"));
			// SMS has four rows: access, creating clients or logins, editing credits, and linking
			// accounts.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_SMS_CanAccess, PrivClassGarroraInternalTool, "9SMS", "Can Access SMS"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_SMS_CanCreate, PrivClassGarroraInternalTool, "9SMS", "Can Create SMS Clients/ Logins"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_SMS_CanEditCredits, PrivClassGarroraInternalTool, "9SMS", "Can Edit Amount of Credits"));
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_SMS_CanLinkWithGarrora4, PrivClassGarroraInternalTool, "9SMS", "Can Link Accounts With Garrora4"));
			// The single 9Training row is the last entry in the list. In a sort by sub-group it
			// also comes last among the 9 groups, because T is the highest second character of the
			// four.
			Result.Add(TPrivilege.BuildPriv(ePriv.GarroraInternalTool_CanEditGarroraCustomerTraining, PrivClassGarroraInternalTool, "9Training", "Can Edit Training Entries"));

			// The count varies by two depending on the product check above. Code that indexes into
			// this list by position must allow for that.
			return Result;
		}
	}
}
