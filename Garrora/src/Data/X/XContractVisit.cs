/*
 * Maps one contract visit row to a reporting object. LoadDataSpecific copies six plain columns
 * from the reader, and BuildResultSpecific fills the contract, site address, notes, job linker and
 * engineer planning relations through ReadSingleton and ReadList. The remaining read-only
 * properties derive report values from those relations, falling back to null or an empty string
 * when a relation is missing. Notes text, job numbers, the merged job linker list and the two job
 * totals are computed on first read and then held in per-instance fields guarded by _CACHED flags,
 * so their source lists must be filled before anything reads them. The totals register each job's
 * amount with the base class, so a job that already has an amount registered is not added again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Core;
using Garrora.Search;
using static Garrora.ReportClasses.PropertyContainer;

namespace Garrora.Data.X
{
    /// <summary>
    /// TypeDescriptor lookups for this class go through
    /// XClassificationTypeDescriptionProvider&lt;XContractVisit&gt;, so property lists built
    /// through System.ComponentModel come from that provider rather than from plain reflection.
    /// </summary>
    [System.ComponentModel.TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XContractVisit>))]
    public class XContractVisit : XBase, IXPreloadNotes
    {
        public XContractVisit() : base()
        {
        }

        //*************
        // Get Methods
        //*************

        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TContractVisit)].DatabaseTable;

        /// <summary>
        /// Each call returns a new TContractVisitSearch, so a caller that configures one does not
        /// share it with any other caller.
        /// </summary>
        public override TSearch GetSearchObject() => new TContractVisitSearch();

        /// <summary>
        /// Returns an empty key, unlike XRefirgerentType, which supplies a pipe-separated ID field;
        /// callers of GetSearchIDFieldName get no ID field for this type.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Pairs this class with TContractVisit, the same type whose metadata supplies the database
        /// table name above.
        /// </summary>
        public override Type GetTBaseType() => typeof(TContractVisit);

        #region Report Fields

        #region Notes Fields

        /// <summary>
        /// Reads the site address's own plain-text notes, not this visit's notes; with no site
        /// address the result is String.Empty, so report cells never receive null from this
        /// property.
        /// </summary>
        [GarroraReportOptions(
            true,
            false,
            "Site Notes (Plain Text)")]
        [XPropertyDependency("SiteAddress", "Notes_PlainText")]
        public string SiteNotes
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Notes_PlainText;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// This visit's notes as delivered through the XPrecachedListProperty attribute with ID and
        /// [ContractItem]; Notes_PlainText builds its text from this list, not from
        /// Notes_FORPRELOAD.
        /// </summary>
        [XPrecachedListProperty("ID", "[ContractItem]")]
        public List<XNote> Notes { get; private set; }

#pragma warning disable 0414
        /// <summary>
        /// Passed by reference to XBase.BuildNote, so any change BuildNote makes to it persists on
        /// this instance; BuildNote runs at most once per instance because Notes_PlainText_CACHED
        /// is never reset here.
        /// </summary>
        private bool Notes_Sorted = false;
#pragma warning restore 0414

        /// <summary>
        /// Joins Note rows by two column/value pairs given as pipe lists aligned by position:
        /// ForeignID against this ID, and ForeignTable against the literal [ContractItem].
        /// BuildResultSpecific fills it with ReadList.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[ContractItem]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// The getter returns false in every case; in this code the property's only effect is its
        /// XPropertyDependency attribute, which lists the note columns read through
        /// Notes_FORPRELOAD: ForeignID, plain text, property name, date added, creator and note
        /// type.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName", "NoteType")]
        public bool Notes_FORPRELOAD_Thing
        {
            get { return false; }
        }

        private string _Notes_PlainText = null;
        [GarroraReportOptions(
            true,
            false,
            "Notes (Plain Text)")]
        [XPropertyDependency("this", "Notes")]
        public string Notes_PlainText
        {
            get
            {
                // Built once: the first read formats Notes through BuildNote, and every later read
                // returns the stored string even if Notes changes afterwards.
                if (this.Notes_PlainText_CACHED == false)
                {
                    _Notes_PlainText = XBase.BuildNote(this.Notes, false, "", ref Notes_Sorted);

                    this.Notes_PlainText_CACHED = true;
                }

                return _Notes_PlainText;
            }
        }

        /// <summary>
        /// Private and not marked GarroraCacheFlag, unlike the job total flags, so nothing in this
        /// class resets it once the text is built.
        /// </summary>
        bool Notes_PlainText_CACHED = false;

        #endregion

        #region Site Note as TClClassificationContainer

        /// <summary>
        /// Exposes the site address's classification container under the Address classification
        /// table with the label Site; null when there is no site address.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Address, "Site")]
        [XPropertyDependency("SiteAddress", "ClassificationContainer")]
        public TClassificationContainer SiteClassificationContainer
        {
            get
            {
                if (this.SiteAddress != null)
                    return this.SiteAddress.ClassificationContainer;
                return null;
            }
        }

        #endregion

        #region Contract can be indirectly reported on. Note it has a different classification table name

        /// <summary>
        /// Same pattern for the contract, but tagged with the Contract classification table instead
        /// of Address; null when the contract join found nothing.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Contract, "Contract")]
        [XPropertyDependency("Contract", "ClassificationContainer")]
        public TClassificationContainer ContractClassificationContainer
        {
            get
            {
                if (this.Contract != null)
                    return this.Contract.ClassificationContainer;
                return null;
            }
        }

        #endregion

        #region StartDate

        /// <summary>
        /// Set by LoadDataSpecific from the StartDate column, groupable, and limited to MIN and MAX
        /// aggregates; it also drives ReminderStartDateTime and the range filter in
        /// BuildDateRangeSearchCriteriaGroup.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Start Date")]
        [XField("StartDate")]
        [XGroupable]
        [XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.MIN, eAggregateFunctionType.MAX })]
        public DateTime? StartDate { get; private set; }

        #endregion

        #region EndDate

        /// <summary>
        /// Loaded and aggregated like StartDate, but it plays no part in ReminderStartDateTime or
        /// in BuildDateRangeSearchCriteriaGroup.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "End Date")]
        [XField("EndDate")]
        [XGroupable]
        [XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.MIN, eAggregateFunctionType.MAX })]
        public DateTime? EndDate { get; private set; }

        #endregion

        #region Contract

        /// <summary>
        /// LEFT join from ContractID to Contract.ID that reads both active and archived contracts,
        /// so a visit on an archived contract still resolves its contract; every Contract-derived
        /// getter below checks it for null.
        /// </summary>
        [XForeignKey("Contract", "ID", "ContractID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContract Contract { get; private set; }

        #endregion


        #region Contract Number

        /// <summary>
        /// Typed int? so that a visit without a contract reports null rather than 0.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Contract No")]
        [XPropertyDependency("Contract", "ContractNumber")]
        [XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.MIN, eAggregateFunctionType.MAX })]
        public int? ContractNumber
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractNumber;
                }

                return null;
            }
        }

        #endregion

        #region CustomerReferenceD

        /// <summary>
        /// Gives the same value as CustomerReference further down; this copy has a different
        /// caption and is not marked XGroupable.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Contract Customer Ref")]
        [XPropertyDependency("Contract", "CustomerReference")]
        public string ContractCustomerReference
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.CustomerReference;
                }

                return string.Empty;
            }
        }

        #endregion

        #region ContractSuspended

        /// <summary>
        /// bool? so that a missing contract gives null, which stays distinct from a contract that
        /// is not suspended.
        /// </summary>
        [GarroraReportOptions(
            true,
            false,
            "Contract Suspended")]
        [XPropertyDependency("Contract", "ContractSuspended")]
        public bool? ContractSuspended
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractSuspended;
                }

                return null;
            }
        }

        #endregion

        #region ContractLevelClassificationDescription

        /// <summary>
        /// Same text as ContractLevel further down; this one is not groupable and its second report
        /// option is false.
        /// </summary>
        [GarroraReportOptions(
            true,
            false,
            "Contract Level")]
        [XPropertyDependency("Contract", "ContractLevelClassificationDescription")]
        public string ContractLevelClassificationDescription
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractLevelClassificationDescription;
                }

                return string.Empty;
            }
        }

        #endregion

        #region ContractTypeClassificationDescription

        /// <summary>
        /// Same text as ContractType further down; this one is not groupable and its second report
        /// option is false.
        /// </summary>
        [GarroraReportOptions(
            true,
            false,
            "Contract Type")]
        [XPropertyDependency("Contract", "ContractTypeClassificationDescription")]
        public string ContractTypeClassificationDescription
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractTypeClassificationDescription;
                }

                return string.Empty;
            }
        }

        #endregion

        #region ReminderDays

        /// <summary>
        /// Reminder moment for the visit: StartDate at midnight, moved back by the contract's
        /// VisitReminderDays, then moved forward by the time of day of VisitReminderTime. Example:
        /// a visit starting at 14:30 on day D, with 2 reminder days and a 09:00 reminder time,
        /// gives 09:00 on day D minus 2.
        /// </summary>
        [XPropertyDependency("this", "StartDate")]
        [XPropertyDependency("Contract", "VisitReminderDays", "VisitReminderTime")]
        public DateTime? ReminderStartDateTime
        {
            get
            {
                // Null unless the visit has a start date, a contract and a start year after 1980;
                // a start date in 1980 or earlier gives no reminder.
                if (this.StartDate != null && this.Contract != null && this.StartDate.Value.Year > 1980)
                {
                    if (this.Contract != null)
                    {
                        var calc = this.StartDate.Value.Date.AddDays(-this.Contract.VisitReminderDays);
                        // Only the TimeOfDay of VisitReminderTime is used, so its date part is
                        // ignored; Date above drops the visit's own start time, so the visit hour
                        // never shifts the reminder.
                        return calc.AddTicks(this.Contract.VisitReminderTime.TimeOfDay.Ticks);
                    }
                    else
                    {
                        return null;
                    }
                }

                return null;
            }
        }

        #endregion

        #region Title

        /// <summary>
        /// Plain column copied by LoadDataSpecific; groupable in reports.
        /// </summary>
        [XField("Title")]
        [GarroraReportOptions(
            true,
            true,
            "Title")]
        [XGroupable]
        public string Title { get; private set; }

        #endregion

        #region SiteAddress

        /// <summary>
        /// LEFT join from SiteID to Address.ID that includes archived addresses; every string
        /// getter derived from the site address falls back to an empty string when it is null.
        /// </summary>
        [XForeignKey("Address", "ID", "SiteID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress SiteAddress { get; private set; }

        #endregion

        #region SiteDescription

        [GarroraReportOptions(
            true,
            true,
            "Site Address")]
        [XPropertyDependency("SiteAddress", "Description")]
        [XGroupable]
        public string SiteDescription
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Complete

        /// <summary>
        /// Non-nullable flag copied from the Complete column by LoadDataSpecific; groupable in
        /// reports.
        /// </summary>
        [XField("Complete")]
        [GarroraReportOptions(
            true,
            true,
            "Complete")]
        [XGroupable]
        public bool Complete { get; private set; }

        #endregion

        #region AllDay

        [XField("AllDay")]
        [GarroraReportOptions(
            true,
            true,
            "All Day")]
        public bool AllDay { get; private set; }

        #endregion

        #region Reference

        /// <summary>
        /// Joins Prefix and the contract number as text with no separator, so prefix CV and number
        /// 42 give CV42; without a contract the result is an empty string.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Reference")]
        [XPropertyDependency("Contract", "ContractNumber", "Prefix")]
        [XGroupable]
        public string Reference
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.Prefix + this.Contract.ContractNumber.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Customer Reference

        /// <summary>
        /// Groupable counterpart of ContractCustomerReference; it returns the same text.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Customer Reference")]
        [XPropertyDependency("Contract", "CustomerReference")]
        [XGroupable]
        public string CustomerReference
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.CustomerReference;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Contract Level

        /// <summary>
        /// Groupable counterpart of ContractLevelClassificationDescription; it returns the same
        /// text.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Contract Level")]
        [XPropertyDependency("Contract", "ContractLevelClassificationDescription")]
        [XGroupable]
        public string ContractLevel
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractLevelClassificationDescription;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Contract Type

        /// <summary>
        /// Groupable counterpart of ContractTypeClassificationDescription; it returns the same
        /// text.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Contract Type")]
        [XPropertyDependency("Contract", "ContractTypeClassificationDescription")]
        [XGroupable]
        public string ContractType
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.ContractTypeClassificationDescription;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Contract Title

        /// <summary>
        /// Passes the contract title through; a missing contract gives an empty string.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Contract Title")]
        [XPropertyDependency("Contract", "Title")]
        [XGroupable]
        public string ContractTitle
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.Title;
                }

                return string.Empty;
            }
        }

        #endregion

        #region ContractID

        /// <summary>
        /// Starts at 0 until LoadDataSpecific copies the ContractID column; the Contract join above
        /// matches Contract.ID against this column.
        /// </summary>
        [XField("ContractID")]
        public int ContractID { get; private set; } = 0;

        #endregion

        #region AddressPostcode

        /// <summary>
        /// This getter and the Site getters after it pass one site address field straight through
        /// and return an empty string when there is no address.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Site Postdode")]
        [XPropertyDependency("SiteAddress", "Postcode")]
        public string AddressPostcode
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Postcode;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressLine1

        [GarroraReportOptions(
            true,
            true,
            "Site Line 1")]
        [XPropertyDependency("SiteAddress", "Line1")]
        public string AddressLine1
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Line1;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressLine2

        [GarroraReportOptions(
            true,
            true,
            "Site Line 2")]
        [XPropertyDependency("SiteAddress", "Line2")]
        public string AddressLine2
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Line2;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressLine3

        [GarroraReportOptions(
            true,
            true,
            "Site Line 3")]
        [XPropertyDependency("SiteAddress", "Line3")]
        public string AddressLine3
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Line3;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressCounty

        [GarroraReportOptions(
            true,
            true,
            "Site County")]
        [XPropertyDependency("SiteAddress", "County")]
        public string AddressCounty
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.County;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressTown

        [GarroraReportOptions(
            true,
            true,
            "Site Town")]
        [XPropertyDependency("SiteAddress", "Town")]
        public string AddressTown
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.Town;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressContactName

        [GarroraReportOptions(
            true,
            true,
            "Site Contact")]
        [XPropertyDependency("SiteAddress", "MainContactName")]
        public string AddressContactName
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.MainContactName;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressContactTelNo

        [GarroraReportOptions(
            true,
            true,
            "Site Contact Tel No")]
        [XPropertyDependency("SiteAddress", "MainContactTelNo")]
        public string AddressContactTelNo
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.MainContactTelNo;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressContactMobileNo

        [GarroraReportOptions(
            true,
            true,
            "Site Contact Mobile No")]
        [XPropertyDependency("SiteAddress", "MainContactMobileNumber")]
        public string AddressContactMobileNo
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.MainContactMobileNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region AddressContactEmail

        [GarroraReportOptions(
            true,
            true,
            "Site Contact Email")]
        [XPropertyDependency("SiteAddress", "MainContactEmail")]
        public string AddressContactEmail
        {
            get
            {
                if (this.SiteAddress != null)
                {
                    return this.SiteAddress.MainContactEmail;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Job Numbers

        /// <summary>
        /// Job numbers are appended here on the first read; it starts empty, so a visit without job
        /// linkers reports an empty string.
        /// </summary>
        private string _JobNumbers = "";

        /// <summary>
        /// One dependency names JobLinkers for SQL Server and two name JobLinkers1 and JobLinkers2
        /// for Access; the getter reads the merged EffectiveJobLinkers, so it uses whichever of
        /// those lists were filled.
        /// </summary>
        [GarroraReportOptions(
                true,
                true,
                "Job Number(s)")]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", "JobNumber", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", "JobNumber", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", "JobNumber", "JobID")]
        public string JobNumbers
        {
            get
            {
                if (JobNumbers_CACHED == false)
                {
                    if (EffectiveJobLinkers != null)
                    {
                        // Puts MULTIPLE_SEPARATOR only between items, with none after the last:
                        // job numbers 101 and 102 give 101, the separator, then 102. A job linked
                        // twice appears twice here, unlike in the totals, which skip repeated
                        // JobIDs.
                        for (int i = 0; i < EffectiveJobLinkers.Count; i++)
                        {
                            if (i < EffectiveJobLinkers.Count - 1)
                            {
                                _JobNumbers += EffectiveJobLinkers[i].JobNumber.ToString() +
                                               MULTIPLE_SEPARATOR;
                            }
                            else
                            {
                                _JobNumbers += EffectiveJobLinkers[i].JobNumber.ToString();
                            }
                        }
                    }

                    JobNumbers_CACHED = true;
                }

                return _JobNumbers;
            }
        }

        /// <summary>
        /// Public and marked GarroraCacheFlag, so code outside this class can read and set it;
        /// while it is true the stored string is returned unchanged.
        /// </summary>
        [GarroraCacheFlag]
        public bool JobNumbers_CACHED = false;

        #endregion

        #region Contract Customer Name

        /// <summary>
        /// Passes the contract's company name through; groupable, with an empty string when there
        /// is no contract.
        /// </summary>
        [GarroraReportOptions(
            true,
            true,
            "Customer")]
        [XPropertyDependency("Contract", "CompanyName")]
        [XGroupable]
        public string ContractCompanyName
        {
            get
            {
                if (this.Contract != null)
                {
                    return this.Contract.CompanyName;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region "Engineers" - effectively another grouping technique

        /// <summary>
        /// Joins EngineerPlanning rows the same way as Notes_FORPRELOAD: ForeignID against this ID
        /// and ForeignTable against [ContractItem]. BuildResultSpecific fills it, and EngineerNames
        /// treats a null list as no engineers.
        /// </summary>
        [XForeignKey("EngineerPlanning", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[ContractItem]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XEngineerPlanning> EngineerPlannings { get; private set; }

        /// <summary>
        /// Not cached, so it is rebuilt on every read. A null list gives an empty string and one
        /// planning gives the bare name. Any other count gets a count prefix: three plannings A, B
        /// and C give (x3) A, then the separator and B, then the separator and C.
        /// </summary>
        [GarroraReportOptions(
            true,
            false,
            "Engineers")]
        [XPropertyDependency("EngineerPlannings", "EngineerName")]
        public string EngineerNames
        {
            get
            {
                if (this.EngineerPlannings == null)
                    return "";

                if (this.EngineerPlannings.Count == 1)
                {
                    return this.EngineerPlannings[0].EngineerName;
                }

                // An empty list also reaches this point and yields only the prefix (x0) followed
                // by a space.
                string engineerNames = string.Format("(x{0}) ", EngineerPlannings.Count);

                bool firstRun = true;

                foreach (XEngineerPlanning ep in this.EngineerPlannings)
                {
                    if (firstRun)
                    {
                        engineerNames += ep.EngineerName;
                    }
                    else
                    {
                        engineerNames += MULTIPLE_SEPARATOR + ep.EngineerName;
                    }

                    firstRun = false;
                }

                return engineerNames;
            }
        }

        #endregion

        /// <summary>
        /// Filled through the XSpecialPrecachedObject default-currency attribute; both job totals
        /// convert into this currency and add amounts unconverted when it is null.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }


        /// <summary>
        /// Sum of JobTotalCost across EffectiveJobLinkers, converted into DefaultCurrency. Each
        /// JobID counts once per pass, and only if no amount is registered under this name for that
        /// job. Example: linkers for job 7 costing 100, job 7 again, and job 9 costing 50, with
        /// none registered and no currencies, give 150. The result is null when there are no
        /// linkers, every cost is null, or every job is already registered.
        /// </summary>
        [GarroraReportOptions(
          true,
          true,
          "Job Total Nett Cost",
          displayFormat: GarroraReportOptions.eDisplayFormat.Money,
          summaryType: GarroraReportOptions.eSummaryType.Custom,
          usage: GarroraReportOptions.eUsage.ListsAndReports,
          alignment: GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", "JobTotalCost", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", "JobTotalCost", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", "JobTotalCost", "JobCurrency", "JobExchangeRate", "JobID")]
        public decimal? JobTotalNettCostNativeCurrency
        {
            get
            {
                // Computed once; the public cache flag has to be cleared before a later read
                // recomputes, and each recomputation first clears the stored total and
                // processJobIds.
                if (this.JobTotalNettCostNativeCurrency_CACHED == false)
                {
                    decimal? jobTotalValue = null;

                    this.processJobIds.Clear();

                    this._JobTotalNettCostNativeCurrency = null;

                    if (this.EffectiveJobLinkers != null)
                    {
                        for (int i = 0; i < this.EffectiveJobLinkers.Count; i++)
                        {
                            // Skips a JobID already handled in this pass, so a job that appears in
                            // more than one linker list is added only once.
                            if (!this.processJobIds.Contains(this.EffectiveJobLinkers[i].JobID))
                            {
                                // A null cost adds nothing, but the JobID is still recorded below,
                                // so later linkers for the same job are skipped as well.
                                if (this.EffectiveJobLinkers[i].JobTotalCost != null)
                                {
                                    int jobID = this.EffectiveJobLinkers[i].JobID;
                                    string customValueName = "JobTotalNettCostNativeCurrency";

                                    // Looks up the base-class registry by this value name, the
                                    // XJob type and the job ID; if an amount is already registered
                                    // there, the job adds nothing to this total.
                                    if (!this.CustomValueRegistered(customValueName, typeof(XJob), jobID))
                                    {
                                        decimal valueToAdd;

                                        // A job without its own exchange rate is converted with a
                                        // rate of 1.
                                        decimal jobCurrencyRate = 1;

                                        if (this.EffectiveJobLinkers[i].JobExchangeRate != null)
                                        {
                                            jobCurrencyRate = (decimal)this.EffectiveJobLinkers[i].JobExchangeRate;
                                        }

                                        // Conversion needs both the job currency and the default
                                        // currency; if either is null the cost is added in its own
                                        // units.
                                        if (this.EffectiveJobLinkers[i].JobCurrency != null && this.DefaultCurrency != null)
                                        {
                                            valueToAdd = Utils.ConvertBetweenExchangeRates(
                                                (decimal)this.EffectiveJobLinkers[i].JobTotalCost,
                                                this.EffectiveJobLinkers[i].JobCurrency.ID,
                                                jobCurrencyRate,
                                                this.DefaultCurrency.ID,
                                                this.DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            valueToAdd = (decimal)this.EffectiveJobLinkers[i].JobTotalCost;
                                        }

                                        // The running total starts at null rather than 0, so the
                                        // result stays null until at least one amount is added.
                                        if (jobTotalValue != null)
                                        {
                                            jobTotalValue += valueToAdd;
                                        }
                                        else
                                        {
                                            jobTotalValue = valueToAdd;
                                        }

                                        // Records this job's converted amount under the property
                                        // name, tagged with XContractVisit and XJob, so a later
                                        // CustomValueRegistered check for the same job and name
                                        // finds it and skips the job.
                                        this.RegisterCustomTotalValue(
                                            customValueName,
                                            jobID,
                                            valueToAdd,
                                            typeof(XContractVisit),
                                            typeof(XJob),
                                            "",
                                            null
                                        );
                                    }
                                }

                                this.processJobIds.Add(this.EffectiveJobLinkers[i].JobID);
                            }
                        }
                    }

                    this._JobTotalNettCostNativeCurrency = jobTotalValue;

                    this.JobTotalNettCostNativeCurrency_CACHED = true;
                }

                return this._JobTotalNettCostNativeCurrency;
            }
        }

        /// <summary>
        /// Same steps as JobTotalNettCostNativeCurrency, but over JobTotal, registered under its
        /// own value name, and with processJobIds_gross as the list of JobIDs already handled.
        /// </summary>
        [GarroraReportOptions(
                true,
                true,
                "Job Total Nett",
                displayFormat: GarroraReportOptions.eDisplayFormat.Money,
                summaryType: GarroraReportOptions.eSummaryType.Custom,
                usage: GarroraReportOptions.eUsage.ListsAndReports,
                alignment: GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        public decimal? JobTotalNettNativeCurrency
        {
            get
            {
                if (this.JobTotalNettNativeCurrency_CACHED == false)
                {
                    decimal? jobTotalValue = null;

                    this.processJobIds.Clear();

                    this._JobTotalNettNativeCurrency = null;

                    if (this.EffectiveJobLinkers != null)
                    {
                        for (int i = 0; i < this.EffectiveJobLinkers.Count; i++)
                        {
                            if (!this.processJobIds_gross.Contains(this.EffectiveJobLinkers[i].JobID))
                            {
                                if (this.EffectiveJobLinkers[i].JobTotal != null)
                                {
                                    int jobID = this.EffectiveJobLinkers[i].JobID;
                                    string customValueName = "JobTotalNettNativeCurrency";

                                    if (!this.CustomValueRegistered(customValueName, typeof(XJob), jobID))
                                    {
                                        decimal valueToAdd;

                                        decimal jobCurrencyRate = 1;

                                        if (this.EffectiveJobLinkers[i].JobExchangeRate != null)
                                        {
                                            jobCurrencyRate = (decimal)this.EffectiveJobLinkers[i].JobExchangeRate;
                                        }

                                        if (this.EffectiveJobLinkers[i].JobCurrency != null && this.DefaultCurrency != null)
                                        {
                                            valueToAdd = Utils.ConvertBetweenExchangeRates(
                                                (decimal)this.EffectiveJobLinkers[i].JobTotal,
                                                this.EffectiveJobLinkers[i].JobCurrency.ID,
                                                jobCurrencyRate,
                                                this.DefaultCurrency.ID,
                                                this.DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            valueToAdd = (decimal)this.EffectiveJobLinkers[i].JobTotal;
                                        }

                                        if (jobTotalValue != null)
                                        {
                                            jobTotalValue += valueToAdd;
                                        }
                                        else
                                        {
                                            jobTotalValue = valueToAdd;
                                        }

                                        this.RegisterCustomTotalValue(
                                            customValueName,
                                            jobID,
                                            valueToAdd,
                                            typeof(XContractVisit),
                                            typeof(XJob),
                                            "",
                                            null
                                        );
                                    }
                                }

                                this.processJobIds_gross.Add(this.EffectiveJobLinkers[i].JobID);
                            }
                        }
                    }

                    this._JobTotalNettNativeCurrency = jobTotalValue;

                    this.JobTotalNettNativeCurrency_CACHED = true;
                }

                return this._JobTotalNettNativeCurrency;
            }
        }

        /// <summary>
        /// The cache flags are public and marked GarroraCacheFlag. The ID lists beside them record
        /// which jobs a pass has already handled.
        /// </summary>
        [GarroraCacheFlag]
        public bool JobTotalNettCostNativeCurrency_CACHED = false;
        private decimal? _JobTotalNettCostNativeCurrency = null;
        /// <summary>
        /// JobIDs handled by the cost total; cleared at the start of each cost computation and
        /// filled as linkers are visited.
        /// </summary>
        private List<int> processJobIds = new List<int>();

        [GarroraCacheFlag]
        public bool JobTotalNettNativeCurrency_CACHED = false;
        private decimal? _JobTotalNettNativeCurrency = null;
        /// <summary>
        /// JobIDs handled by the JobTotal sum in JobTotalNettNativeCurrency.
        /// </summary>
        private List<int> processJobIds_gross = new List<int>();

        #region Effective Job Linkers

        /// <summary>
        /// Private and not a GarroraCacheFlag, so the merged list is fixed after its first read; a
        /// read that happens before BuildResultSpecific fills the three linker lists would keep a
        /// null result.
        /// </summary>
        private bool EffectiveJobLinkers_CACHED = false;

        private List<XVJobLinker> _EffectiveJobLinkers;
        /// <summary>
        /// Merges JobLinkers, JobLinkers1 and JobLinkers2 in that order. The result is null only
        /// when all three lists are null; if any list exists it is a list, possibly empty. Linkers
        /// are not deduplicated here, so the totals skip repeated JobIDs on their own.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (this.EffectiveJobLinkers_CACHED == false)
                {
                    this._EffectiveJobLinkers = null;

                    if (this.JobLinkers != null || this.JobLinkers1 != null || this.JobLinkers2 != null)
                    {
                        this._EffectiveJobLinkers = new List<XVJobLinker>();

                        if (this.JobLinkers != null)
                        {
                            // Keeps a linker only when Archived, Deleted and IsDraft are all
                            // false; the same filter is applied to each of the three lists.
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers.FindAll(o => { return o.Archived == false && o.Deleted == false && o.IsDraft == false; }));
                        }

                        if (this.JobLinkers1 != null)
                        {
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers1.FindAll(o => { return o.Archived == false && o.Deleted == false && o.IsDraft == false; }));
                        }

                        if (this.JobLinkers2 != null)
                        {
                            this._EffectiveJobLinkers.AddRange(this.JobLinkers2.FindAll(o => { return o.Archived == false && o.Deleted == false && o.IsDraft == false; }));
                        }
                    }

                    this.EffectiveJobLinkers_CACHED = true;
                }

                return this._EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Three joins, to VJobLinker, VJobLinker1 and VJobLinker2, each by ForeignTable equal to
        /// [ContractItem] and ForeignID equal to this ID. The dependency attributes above tie the
        /// first to SQL Server and the other two to Access. These joins use the NONE_UseWithCare
        /// read option, and EffectiveJobLinkers applies its own Archived, Deleted and IsDraft
        /// filter.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[ContractItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }

        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[ContractItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }

        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[ContractItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        #endregion

        #endregion

        //*************
        // Build Result
        //*************

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {

            // Each call names its target property as a string, so renaming a relation property
            // means changing its string here too. The two singletons are read first, then the
            // lists, and all three linker lists are requested whatever the database type.
            this.ReadSingleton<XContractVisit, XContract>(path, stuff, "Contract", true);
            this.ReadSingleton<XContractVisit, XAddress>(path, stuff, "SiteAddress", true);
            this.ReadList<XContractVisit, XNote>(path, stuff, "Notes_FORPRELOAD", true);
            this.ReadList<XContractVisit, XVJobLinker>(path, stuff, "JobLinkers", true);
            this.ReadList<XContractVisit, XVJobLinker>(path, stuff, "JobLinkers1", true);
            this.ReadList<XContractVisit, XVJobLinker>(path, stuff, "JobLinkers2", true);
            this.ReadList<XContractVisit, XEngineerPlanning>(path, stuff, "EngineerPlannings", true);

        }

        //*************
        // Load Data
        //*************

        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            // Only the six names in this switch are copied, and any other field name passes
            // through untouched. Each XAssignValue call gets the property's current value together
            // with the reader value at that field's ordinal.
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "StartDate":
                        this.StartDate = XBase.XAssignValue(this.StartDate, dr[fi.Ordinal]);
                        break;
                    case "EndDate":
                        this.EndDate = XBase.XAssignValue(this.EndDate, dr[fi.Ordinal]);
                        break;
                    case "Title":
                        this.Title = XBase.XAssignValue(this.Title, dr[fi.Ordinal]);
                        break;
                    case "Complete":
                        this.Complete = XBase.XAssignValue(this.Complete, dr[fi.Ordinal]);
                        break;
                    case "AllDay":
                        this.AllDay = XBase.XAssignValue(this.AllDay, dr[fi.Ordinal]);
                        break;
                    case "ContractID":
                        this.ContractID = XBase.XAssignValue(this.ContractID, dr[fi.Ordinal]);
                        break;

                }
            }
        }

        /// <summary>
        /// Returns an AND group. When showAll is false it holds one AND subgroup that bounds
        /// StartDate from fromDate to toDate. When showAll is true the group would otherwise be
        /// empty, so a single MAGIC_ALL item with an empty field and a null value is added instead.
        /// EndDate is not used by this filter.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate)
        {
            TSearchCriteriaGroup TOP = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            if (!showAll)
            {
                TSearchCriteriaGroup sg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

                // Both bounds are inclusive: a visit starting exactly at toDate matches, but if
                // toDate is midnight, later start times on that day do not.
                sg.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|ContractItem|StartDate", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                sg.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|ContractItem|StartDate", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));

                TOP.Items.Add(sg);
            }

            if (TOP.Items.Count == 0)
            {
                TOP.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }

            return TOP;
        }
    }
}
