/*
 * Holds one contract row for reporting and search. LoadDataSpecific fills the scalar columns from
 * a data reader by matching column names, and BuildResultSpecific attaches related rows by
 * property name: company, users, notes, visits, classification links, site links and three
 * invoice-linker lists. Most report columns are derived from those relations. Several derived
 * values are worked out on their first read and kept in a backing field plus a _CACHED flag, so
 * they reflect the related data as it was at that first read. Invoice totals first merge the three
 * linker lists, then use a registry keyed "InvoicedAmount" so each invoice or credit is counted
 * once. A static helper builds the date-range and expiry criteria for contract list views.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Garrora.ReportClasses;
using Garrora.Search;
using Core;
using System.Data.Common;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	/// <summary>
	/// TypeDescriptor queries for this type go through the classification provider closed over
	/// XContract rather than through plain reflection.
	/// </summary>
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XContract>))]
	public class XContract : XBase, IXPreloadNotes, IXPreloadContractVisits, IXClassifications, Garrora.Interfaces.INumberedDocument
	{
		/// <summary>
		/// This is the table that classification code files this contract's links under. It pairs
		/// with the ClassificationLinks key, which matches ForeignTable against the literal
		/// Contract.
		/// </summary>
		public eClassificationTableName ClassificationTable { get { return eClassificationTableName.Contract; } }

		/// <summary>
		/// Forwards to the generic RunReport with XContract, so the report rows are built as
		/// contracts; every argument is passed through unchanged.
		/// </summary>
		public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XContract>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// The table name comes from the metadata registered for TContract, not for XContract, so
		/// both types read and write the same table.
		/// </summary>
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TContract)].DatabaseTable; } }

		/// <summary>
		/// The document number is the ContractNumber column, which stays 0 until LoadDataSpecific
		/// has read it.
		/// </summary>
		public int GetDocumentNumber()
		{
			return this.ContractNumber;
		}

		/// <summary>
		/// Passes a lambda that names ContractNumber to GetPropertyName, so the returned name
		/// follows the property if it is renamed, instead of relying on a hand-typed string.
		/// </summary>
		public string GetDocumentNumberPropertyName()
		{
			return GetPropertyName(() => this.ContractNumber);
		}

		/// <summary>
		/// Builds a new search object on each call; callers do not share an instance.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return new TContractSearch();
		}

		/// <summary>
		/// Pairs this type with TContract, the same type whose metadata supplies the table name.
		/// </summary>
		public override Type GetTBaseType()
		{
			return (typeof(TContract));
		}

		public override string GetSearchIDFieldName { get { return ""; } }

		/// <summary>
		/// Returns null when AddressLinks was not loaded. Otherwise it returns a deferred LINQ
		/// projection that is re-read on each enumeration and keeps one grouping per link,
		/// duplicates included.
		/// </summary>
		[XPropertyDependency("AddressLinks", "AddressGrouping")]
		public IEnumerable<int> SiteGroupings
		{		
			get
			{
				if(this.AddressLinks == null)
					return null;
				return this.AddressLinks.Select(a => a.AddressGrouping); 
			}
		}

		/// <summary>
		/// 9677:Don't archive multiple sites on a contract
		/// </summary>
		[XForeignKey("ContractAddressLink", "ContractID", "ID", eXReadOption.Active)] //All Sites Linked
		public List<XContractAddressLink> AddressLinks { get; private set; }

		

		#region XFields & Complex Properties

		/// <summary>
		/// The string in each XField is the column name, and LoadDataSpecific switches on that
		/// column name. A property is only filled when its column appears both here and as a case
		/// label there.
		/// </summary>
		[XField("VisitReminderDays")]
		public int VisitReminderDays { get; private set; }

		[XField("VisitReminderTime")]
		public DateTime VisitReminderTime { get; private set; }

		[XField("Prefix")]
		public string Prefix { get; private set; }

		[XField("Title")]
		public string Title { get; private set; }

		/// <summary>
		/// MAR51:Add ref (po) to contracts
		/// </summary>
		[XField("CustomerReference")]
		[GarroraReportOptions(true, true, "Customer Reference")]
		public string CustomerReference
		{
			get; set;
		}
		
		[XField("CompanyID")]
		public int CompanyID { get; private set; }

		/// <summary>
		/// AccountManager and the other Company pass-through columns below return "" when Company
		/// was not loaded, so report cells show blank instead of failing.
		/// </summary>
		[GarroraReportOptions(true, false, "Account Manager")]
		[XPropertyDependency("Company", "AccountManagerShortName")]
		public string AccountManager { get { if(Company != null) return Company.AccountManagerShortName; return ""; } }

		/// <summary>
		/// Reads archived companies too, so a contract whose company has been archived still shows
		/// its company columns.
		/// </summary>
		[XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived)]
		public XCompany Company { get; private set; }

		[GarroraReportOptions(true, true, "Company")]		
		[XPropertyDependency("Company", "DisplayName")]
		public string CompanyName { get { if(Company != null) return Company.DisplayName; return ""; } }

		[GarroraReportOptions(true, true, "Company")]
		[XPropertyDependency("Company", "CustomerAccountCode")]
		public string CustomerAccountCode { get { if(Company != null) return Company.CustomerAccountCode; return ""; } }

		[GarroraReportOptions(true, true, "Company")]		
		[XPropertyDependency("Company", "MainContactName")]
		public string MainContactName { get { if(Company != null) return Company.MainContactName; return ""; } }

		[GarroraReportOptions(true, true, "Company")]		
		[XPropertyDependency("Company", "MainContactEmail")]
		public string MainContactEmail { get { if(Company != null) return Company.MainContactEmail; return ""; } }

		/// <summary>
		/// Copies the company's number on the first read only. If Company is null at that moment
		/// the result stays null, not "" as the uncached neighbours return, and it stays null even
		/// if Company is attached later.
		/// </summary>
		[XPropertyDependency("Company", "MainTelephoneNumber")]
		[GarroraReportOptions(true, false, "Main Tel No")]
		public string MainTelephoneNumber
		{
			get
			{
				if (!MainTelephoneNumber_CACHED)
				{
					if (Company != null)
						_MainTelephoneNumber = Company.MainTelephoneNumber;
					MainTelephoneNumber_CACHED = true;
				}
				return _MainTelephoneNumber;
			}
		}
		/// <summary>
		/// Backing value for MainTelephoneNumber; it is only meaningful once the flag below is
		/// true.
		/// </summary>
		string _MainTelephoneNumber;
		bool MainTelephoneNumber_CACHED = false;

		/// <summary>
		/// Uses the same first-read caching as MainTelephoneNumber, so it yields null when there is
		/// no company.
		/// </summary>
		[GarroraReportOptions(true, true, "Main Address (Company)")]
		[XPropertyDependency("Company", "MainAddressText")]
		public string Company_MainAddressText
		{
			get
			{
				if (!MainAddressText_CACHED)
				{
					if (Company != null)
						_MainAddressText = Company.MainAddressText;
					MainAddressText_CACHED = true;
				}
				return _MainAddressText;
			}
		}
		/// <summary>
		/// Backing value and flag for Company_MainAddressText.
		/// </summary>
		string _MainAddressText;
		bool MainAddressText_CACHED = false;

		/// <summary>
		/// Same first-read caching pattern, so it yields null when there is no company.
		/// </summary>
		[XPropertyDependency("Company", "MainEmail")]
		[GarroraReportOptions(true, false, "Main Email")]
		public string MainEmail
		{
			get
			{
				if (!MainEmail_CACHED)
				{
					if (Company != null)
						_MainEmail = Company.MainEmail;
					MainEmail_CACHED = true;
				}
				return _MainEmail;
			}
		}
		/// <summary>
		/// Backing value and flag for MainEmail.
		/// </summary>
		string _MainEmail;
		bool MainEmail_CACHED = false;

		/// <summary>
		/// This one is not cached: it reads Company on every call and returns "" when Company is
		/// null.
		/// </summary>
		[GarroraReportOptions(true, false, "Main Address Postcode")]
		[XPropertyDependency("Company", "MainAddressPostCode")]
		public string MainAddressPostCode { get { if (Company != null) return Company.MainAddressPostCode; return ""; } }

		/// <summary>
		/// Exposes the company's classification container for the customer classifications, or null
		/// without a company.
		/// </summary>
		[XPropertyDependency("Company", "ClassificationContainer")]
		[XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
		public TClassificationContainer CompanyClassificationContainer { get { if(Company != null) return Company.ClassificationContainer; return null; } }

		[GarroraReportOptions(true, false, "Auto Create Visits")]
		[XField("AutoCreateVisits")]
		public bool AutoCreateVisits { get; private set; }

		/// <summary>
		/// The property name differs from the column: AutoCreateJobs is read from
		/// AutoCreateVisits_CreateJob, just as ContractSuspended is read from SuspendContract.
		/// </summary>
		[GarroraReportOptions(true, false, "Auto Create Jobs")]
		[XField("AutoCreateVisits_CreateJob")]
		public bool AutoCreateJobs { get; private set; }
		
		/// <summary>
		/// This has a public setter, unlike most properties here. Its dependency attribute lists
		/// every ClassificationLink column that has to be loaded for it.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Contract, "")]
		[XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" })]
		public TClassificationContainer ClassificationContainer { get; set; }

		/// <summary>
		/// Matches links whose ForeignTable is the literal Contract without brackets, whereas the
		/// note and invoice-linker keys use [Contract].
		/// </summary>
		[XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Contract", eXReadOption.Active)]
		public List<XClassificationLink> ClassificationLinks { get; set; }

        /// <summary>
        /// Scratch list used only by ContractCostAmount to skip visits whose ID has already been
        /// summed; that getter clears it before each recomputation.
        /// </summary>
        private List<int> contractVisitIDsProcessed = new List<int>();
        /// <summary>
        /// Loads only ContractItem rows whose IsTemplate is false (#LITERAL_BOOL#0), so template
        /// items never reach the visit preload.
        /// </summary>
        [XForeignKey("ContractItem", "ContractID|IsTemplate", "ID|#LITERAL_BOOL#0", eXReadOption.Active)]
		public List<XContractVisit> ContractVisits_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always returns false. Only its attribute carries information, namely the visit columns
        /// to load for ContractVisits_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("ContractVisits_FORPRELOAD", "ContractID", "StartDate", "AllDay", "Title", "Complete", "EndDate", "SiteDescription")]
		public bool ContractVisits_FORPRELOAD_Thing{get{return false;}}
		
		/// <summary>
		/// Filled from the precached lists keyed by this contract's ID under "[Contract]", not by
		/// BuildResultSpecific.
		/// </summary>
		[XPrecachedListProperty("ID", "[Contract]")]
		public List<XContractVisit> ContractVisits { get; private set; }

      

        /// <summary>
        /// Sums JobTotalNettCostNativeCurrency across ContractVisits once per distinct visit ID,
        /// with a null cost counting as 0. For example, visits 5 (100), 5 (100) and 7 (null) give
        /// 100. The result is cached after the first read.
        /// </summary>
        [XPropertyDependency("ContractVisits", "JobTotalNettCostNativeCurrency")]
        public decimal ContractCostAmount
        {
            get
            {
                if (!ContractCost_CACHED)
                {
                    contractVisitIDsProcessed.Clear();
                    _ContracTCostAmount = 0;
                    if (ContractVisits != null)
                        foreach(XContractVisit cv in ContractVisits)
                            if (!contractVisitIDsProcessed.Contains(cv.ID))
                            {
                                _ContracTCostAmount += cv.JobTotalNettCostNativeCurrency.GetValueOrDefault();
                                contractVisitIDsProcessed.Add(cv.ID);
                            }

                    ContractCost_CACHED = true;
                }
                return _ContracTCostAmount;
            }
        }

        /// <summary>
        /// Backing total and flag for ContractCostAmount.
        /// </summary>
        decimal _ContracTCostAmount;
		bool ContractCost_CACHED = false;

		[XField("ContractNumber")]
		[GarroraReportOptions(true, true, "Contract number")]
		public int ContractNumber { get; private set; }

		/// <summary>
		/// Nullable and groupable; a missing start date stays null rather than defaulting.
		/// </summary>
		[XField("StartDate")]
		[GarroraReportOptions(true, true, "Start Date")]
		[XGroupable]
		public DateTime? StartDate { get; private set; }

		[XField("EndDate")]
		[GarroraReportOptions(true, true, "End Date")]
		[XGroupable]
		public DateTime? EndDate { get; private set; }
		
		/// <summary>
		/// The property is named ...ID, but it is read from the column ContractTypeClassification.
		/// </summary>
		[XField("ContractTypeClassification")]
		public int ContractTypeClassificationID { get; private set; }

		[XField("ContractLevelClassificationID")]
		public int ContractLevelClassificationID { get; private set; }
		
		/// <summary>
		/// Resolved from the precache using ContractTypeClassificationID; it stays null when no
		/// classification matches.
		/// </summary>
		[XPrecachedObjectProperty("ContractTypeClassificationID", "")]
		public XClassification ContractTypeClassification { get; private set; }

		[XPrecachedObjectProperty("ContractLevelClassificationID", "")]
		public XClassification ContractLevelClassification { get; private set; }
		
		
		/// <summary>
		/// Falls back to "" when the level classification could not be resolved.
		/// </summary>
		[XPropertyDependency("this", "ContractLevelClassificationID", "ContractLevelClassification")]
		[GarroraReportOptions(true, true, "Level")]
		public string ContractLevelClassificationDescription { get { if(this.ContractLevelClassification != null) return this.ContractLevelClassification.Description; return ""; } }

		/// <summary>
		/// Falls back to "" when the type classification could not be resolved.
		/// </summary>
		[GarroraReportOptions(true, true, "Type")]
		[XPropertyDependency("this", "ContractTypeClassificationID", "ContractTypeClassification")]
		public string ContractTypeClassificationDescription { get { if(this.ContractTypeClassification != null) return this.ContractTypeClassification.Description; return ""; } }

		/// <summary>
		/// The stored Colour is a packed 32-bit ARGB integer, so for example -65536 (0xFFFF0000)
		/// becomes opaque red. Color.Empty stands for "no classification".
		/// </summary>
		[XPropertyDependency("this", "ContractLevelClassificationID", "ContractLevelClassification")]
		public System.Drawing.Color ContractLevelClassificationColour { get { if (this.ContractLevelClassification != null) return System.Drawing.Color.FromArgb(this.ContractLevelClassification.Colour); return System.Drawing.Color.Empty; } }

		/// <summary>
		/// Same conversion for the type classification.
		/// </summary>
		[XPropertyDependency("this", "ContractTypeClassificationID", "ContractTypeClassification")]
		public System.Drawing.Color ContractTypeClassificationColour { get { if (this.ContractTypeClassification != null) return System.Drawing.Color.FromArgb(this.ContractTypeClassification.Colour); return System.Drawing.Color.Empty; } }

		
		[XField("SuspendContract")]
		[GarroraReportOptions(true, true, "Suspended")]
		public bool ContractSuspended { get; private set; }

		/// <summary>
		/// Summed in report footers and shown as money.
		/// </summary>
		[XField("ContractValue")]
		[GarroraReportOptions(true, true, "Contract Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		public decimal ContractValue { get; private set; }
		
		/// <summary>
		/// Not cached: it is re-evaluated against DateTime.Now, including the time of day, on every
		/// read. An EndDate stored as midnight counts as expired from that midnight on, and a null
		/// EndDate never expires.
		/// </summary>
		[GarroraReportOptions(true, true, "Expired")]
		[XPropertyDependency("this", "EndDate")]
		public bool Expired
		{
			get
			{
				if (this.EndDate.HasValue == true)
				{
					return this.EndDate.Value < DateTime.Now;
				}
				else
				{
					return false;
				}
			}
		}

		#region Notes - used for showing the unstructured description field if there, followed by notes.
		/// <summary>
		/// Loads notes whose ForeignTable is "[Contract]" and whose ForeignID is this contract's
		/// ID.
		/// </summary>
		[XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Contract]", eXReadOption.Active)]
		public List<XNote> Notes_FORPRELOAD { get;  private set; }

		/// <summary>
		/// Always returns false. Its attribute names the note columns the preload has to fetch.
		/// </summary>
		[XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
		public bool Notes_FORPRELOAD_Thing { get { return false; } }

		/// <summary>
		/// Passes its cache field and flag by ref, so TBase.GetPlainText can fill and mark them on
		/// this instance.
		/// </summary>
		[XField("Description_PlainText")]
		[GarroraReportOptions(true, true, "Description")]
		[XPropertyDependency("this", "Description_HTML", "Description_Formatted")]
		public string Description_PlainText { get { return TBase.GetPlainText(Description_HTML, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED); } }

        [XField("Description_HTML")]
        public string Description_HTML { get; private set; }

        [XField("Description_Formatted")]
        public string Description_Formatted { get; private set; }

        /// <summary>
        /// The plain-text cache starts as "" and is not recomputed while the flag stays true.
        /// </summary>
        bool Description_PlainText_CACHED = false;
        string _Description_PlainText = "";


		/// <summary>
		/// Filled from the precached lists keyed by ID under "[Contract]".
		/// </summary>
		[XPrecachedListProperty("ID", "[Contract]")]
		public List<XNote> Notes { get { return _Notes; } private set { _Notes = value; } }
        List<XNote> _Notes;
        /// <summary>
        /// Passed by ref into BuildNote, so its state is kept on this contract across calls.
        /// </summary>
        bool Notes_Sorted = false;


        /// <summary>
        /// Builds the note text once through BuildNote and keeps it. Notes attached after the first
        /// read do not appear.
        /// </summary>
        [GarroraReportOptions(true, true, "Notes (Plain Text)")]
	    [XPropertyDependency("this", "Notes", "UseTimestampOnNotesAndDescription")]
	    public string Notes_PlainText
        {
            get
            {
                if (!Notes_PlainText_CACHED)
                {
                    _Notes_PlainText = BuildNote(Notes, false, "", ref Notes_Sorted);
                    Notes_PlainText_CACHED = true;
                }
                return _Notes_PlainText;
            }
        }
	    /// <summary>
	    /// Backing text and flag for Notes_PlainText.
	    /// </summary>
	    string _Notes_PlainText = "";
        bool Notes_PlainText_CACHED = false;
        #endregion 
		


        #endregion
          

        /// <summary>
        /// Returns an AND group. When showAll is false, the first item is an OR group that keeps
        /// contracts overlapping the date-only range. The view type then optionally adds one more
        /// filter. With showAll true and the All view, the returned group is empty.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, eViewType viewType)
        {
            // With showAll there is no range to expire within, so this view falls back to Expired.
            if (showAll && viewType == eViewType.ExpiresInSelectedDateRange)
                viewType = eViewType.Expired;


            TSearchCriteriaGroup resultGroupA = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // Overlap test: the start or the end lies in [fromDate.Date, toDate.Date], or the
            // contract spans the whole range.
            if (!showAll)
            {
                TSearchCriteriaGroup resultGroupB = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                resultGroupB.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Contract|StartDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
                resultGroupB.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
                // Catches contracts that start before the range and end after it, with neither
                // date inside it.
                TSearchCriteriaGroup spanGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                spanGroup.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Contract|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
                spanGroup.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.MORE_THAN, toDate.Date));
                resultGroupB.Items.Add(spanGroup);
                // When that setting is on, open-ended contracts that started before the range also
                // count as overlapping.
                if (Settings.General.ShowNullDatesInGrids == true)
                {
                    TSearchCriteriaGroup resultGroupC = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    resultGroupC.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Contract|StartDate", eSearchOperator.LESS_THAN, fromDate.Date));
                    resultGroupC.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.IS, null));
                    resultGroupB.Items.Add(resultGroupC);
                }
                resultGroupA.Items.Add(resultGroupB);
            }
            // A contract is Active when EndDate is tomorrow or later, or when it has no EndDate
            // and started no later than tomorrow. A contract ending today is therefore not Active.
            if (viewType == eViewType.Active)
            {
                TSearchCriteriaGroup resultGroupB = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                resultGroupB.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.MORE_THAN_EQUAL_TO, DateTime.Today.AddDays(1)));
                TSearchCriteriaGroup resultGroupC = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                resultGroupC.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Contract|StartDate", eSearchOperator.LESS_THAN_EQUAL_TO, DateTime.Today.AddDays(1)));
                resultGroupC.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.IS, null));
                resultGroupB.Items.Add(resultGroupC);
                resultGroupA.Items.Add(resultGroupB);
            }
            else if (viewType == eViewType.Expired)
            {
                TSearchCriteriaGroup resultGroupB = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                resultGroupB.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.LESS_THAN, DateTime.Today.AddDays(1)));
                resultGroupA.Items.Add(resultGroupB);
            }
            else if (viewType == eViewType.ExpiresInSelectedDateRange)
            {
                TSearchCriteriaGroup resultGroupB = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                resultGroupB.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Contract|EndDate", eSearchOperator.BETWEEN, fromDate, toDate));
                resultGroupA.Items.Add(resultGroupB);
            }
            return resultGroupA;
        }

        /// <summary>
        /// The All view adds no filter of its own in BuildDateRangeSearchCriteriaGroup.
        /// </summary>
        public enum eViewType
        {
            All,
            Active,
            Expired,
            ExpiresInSelectedDateRange
        }

        
        /// <summary>
        /// Not cached, and it counts list entries, repeated visit IDs included, whereas
        /// ContractCostAmount skips repeated IDs.
        /// </summary>
        [GarroraReportOptions(true, true, "Visit Count")]
        [XPropertyDependency("this", "ContractVisits")]
        public int VisitCount
        {
            get
            {
                if (ContractVisits == null)
                {
                    return 0;
                }
                else
                {
                    return ContractVisits.Count;
                }
            }
        }

		/// <summary>
		/// User added the contract
		/// </summary>
		[XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
		public XUser AddedUser { get; private set; }

		#region Report Cols

		/// <summary>
		/// Returns "" when the adding user was not loaded; archived users still resolve.
		/// </summary>
		[GarroraReportOptions(false, false, "Added UserName")]
		[XPropertyDependency("AddedUser", "DisplayName")]
		public string AddedUserName { get { if (AddedUser != null) return AddedUser.DisplayName; return ""; } }

		/// <summary>
		/// User who last changed the row
		/// </summary>
		[XForeignKey("User", "ID", "ModifiedUserID", eXReadOption.ActiveAndArchived)]
		public XUser ModifiedUser { get; private set; }

		/// <summary>
		/// Returns "" when the modifying user was not loaded.
		/// </summary>
		[GarroraReportOptions(false, false, "Modified UserName")]
		[XPropertyDependency("ModifiedUser", "DisplayName")]
		public string ModifiedUserName { get { if (ModifiedUser != null) return ModifiedUser.DisplayName; return ""; } }

		#endregion

		/// <summary>
		/// Filled by the special default-currency precache rather than from a column.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
		public TCurrency DefaultCurrency { get; private set; }

		#region Invoice Cols
		/// <summary>
		/// On SQL Server the dates come from InvoiceLinkers; on Access they come from
		/// InvoiceLinkers1 and InvoiceLinkers2. The getter returns the latest non-null InvoiceDate
		/// across the merged list, or null if there is none; for example, days 3, null, 7 and 5
		/// give day 7.
		/// </summary>
		[GarroraReportOptions(true, false, "Last Invoice Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceDate")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceDate")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceDate")]
		public DateTime? LastInvoiceDate
		{
			get
			{
				if (LastInvoiceDate_CACHED == false)
				{
					this._LastInvoiceDate = null;

					if (this.EffectiveInvoiceLinkers != null)
					{
						foreach (var x in this.EffectiveInvoiceLinkers)
						{
							{
								if (x.InvoiceDate.HasValue)
								{
									if (_LastInvoiceDate.HasValue)
									{
										if (x.InvoiceDate.Value > _LastInvoiceDate.Value)
										{
											_LastInvoiceDate = x.InvoiceDate.Value;
										}
									}
									else
									{
										_LastInvoiceDate = x.InvoiceDate.Value;
									}
								}
							}
						}
					}

					LastInvoiceDate_CACHED = true;
				}

				return _LastInvoiceDate;
			}
		}
		private DateTime? _LastInvoiceDate = null;
		/// <summary>
		/// Public flag; setting it to false makes the next read rescan EffectiveInvoiceLinkers.
		/// </summary>
		public bool LastInvoiceDate_CACHED = false;
		

		/// <summary>
		/// Adds the nett totals of linkers whose Reason matches CreateInvFromContract, counting
		/// each invoice ID once. For those linkers it also subtracts each linked credit once. For
		/// example, invoice 10 listed twice at 500 with a credit of 120 gives 380.
		/// </summary>
		[GarroraReportOptions(true, false, "Invoiced Amount", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom)]
		[XPropertyDependency("this", "DefaultCurrency" )]
		[XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "TotalNettStoredNativeCurrency", "InvoiceID", "Reason", "TotalCreditNettNativeCurrency")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "TotalNettStoredNativeCurrency", "InvoiceID", "Reason", "TotalCreditNettNativeCurrency")]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "TotalNettStoredNativeCurrency", "InvoiceID", "Reason", "TotalCreditNettNativeCurrency")]

		public decimal InvoicedAmount
		{
			get
			{
				// One key is shared by invoices and credits; the registry keeps them apart by the
				// type argument, XInvoice or XCredit.
				var key = "InvoicedAmount";

				if (InvoicedAmount_CACHED == false)
				{
					this._InvoicedAmount = 0.0m;

					if (this.EffectiveInvoiceLinkers != null)
					{
						foreach(var invoiceLinker in this.EffectiveInvoiceLinkers)
						{
							// Reason is stored as text and compared with the enum member's name,
							// so renaming that member changes which rows match.
							if (invoiceLinker.Reason == TLinker.eLinkReason.CreateInvFromContract.ToString())
							{
								if (invoiceLinker.TotalNettStoredNativeCurrency.HasValue)
								{
									var invoiceID = invoiceLinker.InvoiceID;
									// An invoice already registered under this key is skipped;
									// otherwise it is added and then registered, which stops a
									// repeated linker from counting it twice.
									if(!this.CustomValueRegistered(key, typeof(XInvoice), invoiceID) )
									{
										if (invoiceLinker.TotalNettStoredNativeCurrency.HasValue)
										{
											this._InvoicedAmount += invoiceLinker.TotalNettStoredNativeCurrency.Value;
											RegisterCustomTotalValue(key, invoiceID, invoiceLinker.TotalNettStoredNativeCurrency.Value, typeof(XContract), typeof(XInvoice), "Invoice Total");
										}
									}
								}

								//Added for MAR414
								if(invoiceLinker.TotalCreditNettNativeCurrency.HasValue)
								{
									// Credits are looked up only for linkers that carry a credit
									// total. They are taken from the invoice's own credit linkers,
									// not from this contract's lists.
									if(invoiceLinker.Invoice.EffectiveCreditLinkers != null)
									{
										foreach(var creditLinker in invoiceLinker.Invoice.EffectiveCreditLinkers)
										{
											if (creditLinker.TotalNettStoredNativeCurrency.HasValue)
											{
												var creditID = creditLinker.CreditID;
												if (!this.CustomValueRegistered(key, typeof(XCredit), creditID))
												{
													if (creditLinker.TotalNettStoredNativeCurrency.HasValue)
													{
														var creditNettAmount = creditLinker.TotalNettStoredNativeCurrency.Value;
														this._InvoicedAmount -= creditNettAmount;
														// Registered as a negative value, so the custom
														// total reflects the deduction.
														RegisterCustomTotalValue(key, creditID, -creditNettAmount, typeof(XContract), typeof(XCredit), "");
													}
												}
											}
										}
									}
								}
							}
						}
						

						

						
					}
					InvoicedAmount_CACHED = true;
				}
				return _InvoicedAmount;
			}
		}
		/// <summary>
		/// Backing total and public recompute flag for InvoicedAmount.
		/// </summary>
		private decimal _InvoicedAmount = 0.0m;
		public bool InvoicedAmount_CACHED = false;

		
		

        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        {
            get
            {
                // Merges the three linker lists in the order InvoiceLinkers, 1, 2. The result is
                // null only when all three lists are null. Duplicates
                // are kept; the consumers above remove them.
                if (this.EffectiveInvoiceLinkers_CACHED == false)
                {
                    this._EffectiveInvoiceLinkers = null;
                    if(this.InvoiceLinkers != null || this.InvoiceLinkers1 != null || this.InvoiceLinkers2 != null)
                    {
                        this._EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        if (this.InvoiceLinkers != null)
                        {
                            this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers);
                        }
                        if (this.InvoiceLinkers1 != null)
                        {
                            {
                                this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers1);
                            }
                        }
                        if (this.InvoiceLinkers2 != null)
                        {
                            {
                                this._EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers2);
                            }
                        }
                    }

                    this.EffectiveInvoiceLinkers_CACHED = true;
                }
                return _EffectiveInvoiceLinkers;
            }
        }
        List<XVInvoiceLinker> _EffectiveInvoiceLinkers = null;
        /// <summary>
        /// Public and marked GarroraCacheFlag. LastInvoiceDate and InvoicedAmount keep their own
        /// flags, so clearing only this one does not refresh their results.
        /// </summary>
        [GarroraCacheFlag]
        public bool EffectiveInvoiceLinkers_CACHED = false;

        /// <summary>
        /// The three linker lists come from separate views with the same key: ForeignTable equal to
        /// "[Contract]" and ForeignID equal to this ID.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Contract]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVInvoiceLinker> InvoiceLinkers { get; private set; }

		[XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Contract]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }

		[XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Contract]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }


		#endregion
		#region Location column

		/// <summary>
		/// Declares the same key as AddressLinks, and BuildResultSpecific reads both, so the two
		/// lists are filled independently.
		/// </summary>
		[XForeignKey("ContractAddressLink", "ContractID", "ID", eXReadOption.Active)] //One or more contract sites (addresses)
		public List<XContractAddressLink> ContractAddressLinks { get; private set; }

		/// <summary>
		/// Returns "" when there are no links, the one site's line including its description for a
		/// single link, and "x" plus the count for several, for example "x3".
		/// </summary>
		[GarroraReportOptions(true, false, "Site(s) (incl. desc)")]
		[XPropertyDependency("ContractAddressLinks", "AddressSingleLineIncDesc")]
		public string ContractSites
		{
			get
			{
				string result = "";
				if(this.ContractAddressLinks == null)
					return "";
				if (this.ContractAddressLinks.Count == 0)
					result = "";
				else if (this.ContractAddressLinks.Count > 1)
					result = "x" + this.ContractAddressLinks.Count.ToString();
				else if (this.ContractAddressLinks.Count == 1)
					result = this.ContractAddressLinks[0].AddressSingleLineIncDesc;
				return result;
			}
		}

		/// <summary>
		/// Same branching, but several sites give "x3 sites" rather than "x3".
		/// </summary>
		[GarroraReportOptions(true, false, "Site(s)")]
		[XPropertyDependency("ContractAddressLinks", "AddressSingleLine")]
		public string LocationAddressSingleLine { get { if (this.ContractAddressLinks != null) { if (this.ContractAddressLinks.Count == 0) return ""; else if (this.ContractAddressLinks.Count == 1) return this.ContractAddressLinks[0].AddressSingleLine; else return "x" + this.ContractAddressLinks.Count.ToString() + " sites"; } return ""; } }
		
		/// <summary>
		/// Returns the single link's AddressDescription, or "x" plus the count and " sites" when
		/// there are several.
		/// </summary>
		[GarroraReportOptions(true, false, "Site Description/s")]
		[XPropertyDependency("ContractAddressLinks", "Description")]
		public string LocationAddressDescription {get{ if (this.ContractAddressLinks != null) {	if (this.ContractAddressLinks.Count == 0) return ""; else if (this.ContractAddressLinks.Count == 1) return this.ContractAddressLinks[0].AddressDescription; else return "x" + this.ContractAddressLinks.Count.ToString() + " sites"; } return ""; }}
		#endregion

		/// <summary>
		/// Attaches related rows by property-name string, so each name must match a property
		/// exactly; a typo leaves that property unfilled. Both site-link lists are read separately.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadList<XContract, XNote>(path, stuff, "Notes_FORPRELOAD", true);
			ReadList<XContract, XContractVisit>(path, stuff, "ContractVisits_FORPRELOAD", true);

			ReadList<XContract, XClassificationLink>(path, stuff, "ClassificationLinks", true);
			ReadSingleton<XContract, XCompany>(path, stuff, "Company", true);
			ReadSingleton<XContract, XUser>(path, stuff, "ModifiedUser", true);
			ReadSingleton<XContract, XUser>(path, stuff, "AddedUser", true);
			ReadList<XContract, XContractAddressLink>(path, stuff, "ContractAddressLinks", true);
			ReadList<XContract, XVInvoiceLinker>(path, stuff, "InvoiceLinkers", true);
			ReadList<XContract, XVInvoiceLinker>(path, stuff, "InvoiceLinkers1", true);
			ReadList<XContract, XVInvoiceLinker>(path, stuff, "InvoiceLinkers2", true);
			ReadList<XContract, XContractAddressLink>(path, stuff, "AddressLinks", true);
		}

		/// <summary>
		/// Walks only the columns present in this reader and switches on each column name. Unknown
		/// names fall through, and properties whose column is absent keep their defaults: 0, false
		/// or null. Each XAssignValue call receives the property's current value alongside the raw
		/// cell.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach(var fieldItem in nonXBaseFieldItems)
			{
				switch(fieldItem.FieldName)
				{
					case "VisitReminderDays":
						this.VisitReminderDays = XAssignValue(this.VisitReminderDays, dr[fieldItem.Ordinal]);
						break; 
					case "VisitReminderTime":
						this.VisitReminderTime = XAssignValue(this.VisitReminderTime, dr[fieldItem.Ordinal]);
						break; 
					case "Prefix":
						this.Prefix = XAssignValue(this.Prefix, dr[fieldItem.Ordinal]);
						break; 
					case "Title":
						this.Title = XAssignValue(this.Title, dr[fieldItem.Ordinal]);
						break; 
					case "ContractNumber":
						this.ContractNumber = XAssignValue(this.ContractNumber, dr[fieldItem.Ordinal]);
						break; 
					case "StartDate":
						this.StartDate = XAssignValue(this.StartDate, dr[fieldItem.Ordinal]);
						break; 
					case "EndDate":
						this.EndDate = XAssignValue(this.EndDate, dr[fieldItem.Ordinal]);
						break; 
					case "ContractTypeClassification":
						this.ContractTypeClassificationID = XAssignValue(this.ContractTypeClassificationID, dr[fieldItem.Ordinal]);
						break; 
					case "ContractLevelClassificationID":
						this.ContractLevelClassificationID = XAssignValue(this.ContractLevelClassificationID, dr[fieldItem.Ordinal]);
						break; 
					case "SuspendContract":
						this.ContractSuspended = XAssignValue(this.ContractSuspended, dr[fieldItem.Ordinal]);
						break; 
					case "ContractValue":
						this.ContractValue = XAssignValue(this.ContractValue, dr[fieldItem.Ordinal]);
						break;
                    case "Description_HTML":
                        this.Description_HTML = XAssignValue(Description_HTML, dr[fieldItem.Ordinal]);
                        break;
                    case "Description_Formatted":
                        this.Description_Formatted = XAssignValue(Description_Formatted, dr[fieldItem.Ordinal]);
                        break;
                    case "CustomerReference":
                        this.CustomerReference = XAssignValue(CustomerReference, dr[fieldItem.Ordinal]);
                        break;
					case "AutoCreateVisits":
						this.AutoCreateVisits = XAssignValue(AutoCreateVisits, dr[fieldItem.Ordinal]);
						break;
					case "AutoCreateVisits_CreateJob":
						this.AutoCreateJobs = XAssignValue(AutoCreateJobs, dr[fieldItem.Ordinal]);
						break;

					case "CompanyID":
						this.CompanyID = XAssignValue(this.CompanyID, dr[fieldItem.Ordinal]);
						break;
				}
			}
		}

	}
}
