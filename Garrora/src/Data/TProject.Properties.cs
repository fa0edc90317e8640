/*
 * Defines the stored and derived properties of a project record: plain fields, related records
 * loaded on demand, and values exposed for linking, site history, currency and rates. Most setters
 * send the old and new value through propertyChangeChecks, and only when that passes do they store
 * the field and raise afterPropertyChanged. Related records such as the responsible contact,
 * company, addresses, documents, planning entries and rate links are read once, kept in a backing
 * field, and marked loaded by a matching _CACHED flag. The ID and grouping setters clear that
 * flag, so the next read reloads the record. An owner or location address can also come from a
 * free-text v3 string, which is parsed into an unsaved TAddress. Setting Complete or CompanyID
 * also updates other state: the completion date, the SLA, the active flag, the status
 * classification, and the rates and markups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Core.Exceptions;
using Garrora.Interfaces;
using Garrora.Utilities;

namespace Garrora.Data
{
    #region TProject  *****************************************************************************************
    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable,
        IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments,
        IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress,
        IObjectLinkDescription, IHasHistory, IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets,
        IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications,
        IHasQuotes, IHasCalls,
        ICalculateReminders,
        Garrora.SLA.IObjectWithSLA, Garrora.SLA.IObjectWithSLAInstance,
        ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN
    {
        #region Basic Props
        /// <summary>
        /// The getter turns a null field into "", so readers never see null here. The setter shows
        /// the pattern most properties share: the field changes only when propertyChangeChecks
        /// approves, and then afterPropertyChanged gets the accessor's name from GetCurrentMethod,
        /// which inside a setter is "set_Description".
        /// </summary>
        [DatabaseFieldName("Description")]
        [GarroraReportOptions(true, false, "Description")]
        [Garrora.Attributes.ObjectTree("Description", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description { get { return (_Description == null) ? "" : _Description; } set { if (base.propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        /// <summary>
        /// Unlike Description, this getter returns the field as stored, so a missing reference can
        /// come back as null.
        /// </summary>
        [DatabaseFieldName("Ref")]
        [GarroraReportOptions(true, true, "Ref")]
        [Garrora.Attributes.ObjectTree("Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.String), "Ref", "Ref")]
        public string Ref { get { return _Ref; } set { if (base.propertyChangeChecks(this, _Ref, value, "Ref")) { _Ref = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("CustomerRef")]
        [GarroraReportOptions(true, true, "Customer Reference")]
        [Garrora.Attributes.ObjectTree("Customer Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.String), "CustomerRef", "CustomerRef")]
        public string CustomerRef { get { return _CustomerRef; } set { if (base.propertyChangeChecks(this, _CustomerRef, value, "CustomerRef")) { _CustomerRef = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        /// <summary>
        /// The full date and time are kept; StartDate_Date and StartDate_Time below split this
        /// value for linking.
        /// </summary>
        [Garrora.SLA.SLAStartTime(typeof(TProject), "Start Date")]
        [UserVisible("Start Date", typeof(DateTime), false)]
        [Garrora.Attributes.ObjectTree("Start Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.DateTime), "Start Date", "StartDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? StartDate { get { return _StartDate; } set { if (base.propertyChangeChecks(this, _StartDate, value, "StartDate")) { _StartDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [UserVisible("End Date", typeof(DateTime), false)]
        [Garrora.Attributes.ObjectTree("End Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.DateTime), "End Date", "EndDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? EndDate { get { return _EndDate; } set { if (base.propertyChangeChecks(this, _EndDate, value, "EndDate")) { _EndDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [Garrora.SLA.SLAStartTime(typeof(TProject), "Project Date")]
        [GarroraDemoDate]
        [Garrora.Attributes.ObjectTree("Project Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.DateTime), "Project Date", "ProjectDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? ProjectDate { get { return _ProjectDate; } set { if (base.propertyChangeChecks(this, _ProjectDate, value, "ProjectDate")) { _ProjectDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        /// <summary>
        /// This is the only setter in this file that raises TriggerReminderCalc. It does so after
        /// the notification, so reminders are flagged for recalculation only when the change was
        /// accepted.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Tender Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.DateTime), "Tender Date", "TenderDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? TenderDate { get { return _TenderDate; } set { if (base.propertyChangeChecks(this, _TenderDate, value, "TenderDate")) { _TenderDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); TriggerReminderCalc = true; } } }
        [Garrora.Attributes.ObjectTree("Active Project", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(bool), "Active Project", "ActiveProject", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [GarroraReportOptions(true, false, "Active Project")]
        public bool ActiveProject {
            get { return _ActiveProject; }
            set
            {
                // The Complete setter can also clear _ActiveProject by writing the field directly,
                // which bypasses this check and its notification.
                if (base.propertyChangeChecks(this, _ActiveProject, value, "ActiveProject"))
                {
                    _ActiveProject = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Direct")]
        [Garrora.Attributes.ObjectTree("Direct", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Direct
        { 
           get { return _Direct; } 
           set { if (base.propertyChangeChecks(this, _Direct, value, "Direct")) { _Direct = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } 
        }

        [GarroraReportOptions(true, false, "Complete")]
        [Garrora.Attributes.ObjectTree("Complete", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.Boolean), "Complete", "Complete", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Complete
        {
            get { return _Complete; }
            set
            {
                // Everything below runs only for an accepted change. Setting Complete to the value
                // it already has leaves CompleteDate, the SLA, the active flag and the status
                // untouched.
                if (base.propertyChangeChecks(this, _Complete, value, "Complete"))
                {
                    _Complete = value;

                    // This assigns through the CompleteDate property, so that property runs its
                    // own change check and notification. True stamps the current local date and
                    // time, and false clears the date.
                    if (value)
                        CompleteDate = DateTime.Now;
                    else
                        CompleteDate = null;

                    // This runs after _Complete and CompleteDate are updated, so the SLA manager
                    // sees the finished state. It is skipped when the project has no SLA instance.
                    if (ServiceLevelAgreementInstance != null)
                        Garrora.SLA.SLAManager.GetInstance().CheckSLAEnd(this, _SLAInstance);

                    // The field is written directly, so ActiveProject raises no change check or
                    // notification of its own here.
                    if (value && Settings.Projects.UntickActiveWhenComplete)
                    {
                        _ActiveProject = false;
                    }

                    if (value && Settings.Projects.SetCompletedStatusWhenComplete)
                    {
                        // The status is matched by upper-casing each description, so "Complete" or
                        // "complete" also match. If no child of "Project Status" matches, the
                        // status stays as it was. If several match, Find takes the first.
                        List<TClassification> l = TClassification.GetChildList("Project Status");
                        if (l.Exists(delegate(TClassification o) { return o.Description.ToUpper() == "COMPLETE"; }))
                            ProjectStatusClassificationID = l.Find(delegate(TClassification o) { return o.Description.ToUpper() == "COMPLETE"; }).ID;
                    }


                    // The Complete notification is raised last, after the dependent date, SLA,
                    // active flag and status have all been updated.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    
                }
            }
        }

        public decimal Contribution
        {
            get { return _Contribution; }
            set { if (base.propertyChangeChecks(this, _Contribution, value, "Contribution")) { _Contribution = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        #region Responsibility

        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.Int32), "Responsible User", "ResponsibleUserID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        public int ResponsibleUserID
        {
            get { return _ResponsibleUserID; }
            set
            {
                // Setting a new ID does not clear ResponsibleUser_CACHED, so ResponsibleUser keeps
                // whatever contact it had already loaded.
                if (base.propertyChangeChecks(this, _ResponsibleUserID, value, "ResponsibleUserID"))
                {
                    _ResponsibleUserID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Responsible User")]
        public string ResponsibleUserName
        {
            get
            {
                // Returns "" when there is no contact, for example when the ID is 0 or no readable
                // record exists.
                if (ResponsibleUser != null)
                    return ResponsibleUser.DisplayName;
                else
                    return string.Empty;
            }
        }
        [Garrora.Attributes.ObjectTree("Responsible User", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact ResponsibleUser
        {
            get
            {
                // The contact is looked up once. A RecordNotFoundException leaves null and still
                // sets the flag, so a missing contact is not looked up again on every read. Any
                // other exception escapes, the flag stays false, and the next read tries again.
                if (!ResponsibleUser_CACHED)
                {
                    _ResponsibleUser = null;
                    try
                    {
                        // AnyButDraft is the read option used here, so the contact is loaded as
                        // long as it is not a draft record.
                        _ResponsibleUser = new TContact(_ResponsibleUserID, TBase.eReadOptions.AnyButDraft);
                    }
                    catch (RecordNotFoundException)
                    { }
                    ResponsibleUser_CACHED = true;
                }
                return _ResponsibleUser;
            }
        }
        #endregion

        /// <summary>
        /// This wraps the plain bool, so it is only ever true or false and never null.
        /// </summary>
        public bool? Complete_Null { get { return Complete; } }

        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.DateTime), "Complete Date", "CompleteDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Complete Date",  GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.ObjectTree("Complete Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CompleteDate
        {
            get { return _CompleteDate; }
            set
            {
                if (base.propertyChangeChecks(this, _CompleteDate, value, "CompleteDate"))
                {
                    // This is also set by the Complete setter, which stamps DateTime.Now when a
                    // project is completed and clears it when completion is removed.
                    _CompleteDate = value;                                        
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Convenience properties for other code

        /// <summary>
        /// Gives the project number under the shorter name No.
        /// </summary>
        public int No { get { return ProjectNumber; } }

        /// <summary>
        /// This is the project number as plain text, for example 1234 gives "1234".
        /// </summary>
        [Garrora.Attributes.ObjectTree("Full Project Number", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string NoAndPrefix { get { return this.ProjectNumber.ToString(); } }
        #endregion

        #region Site History
        /// <summary>
        /// These are the site-history values for a project. Only the work-to-be-done text carries
        /// project data, taken from the notes as plain text. The job texts are empty and every cost
        /// total is null.
        /// </summary>
        public string SiteHistoryItemType { get { return "Project"; } }
        public string SiteHistory_WorkToBeDone { get { return this.Notes_PlainText; } }
        public string SiteHistory_JobActualWorkDone { get { return ""; } }
        public string SiteHistory_JobNotes { get { return ""; } }
        public decimal? SiteHistory_TotalMiscNativeCurrency { get { return null; } }
        public decimal? SiteHistory_TotalTimesNativeCurrency { get { return null; } }
        public decimal? SiteHistory_TotalMaterialsNativeCurrency { get { return null; } }
        #endregion

        #region IHasAddress Members

        public string LocationAddressDescription
        {
            get
            {
                // Returns "" when Address is null. Address may be the record read from the
                // grouping or an object parsed from the v3 text.
                return (Address == null) ? "" : Address.Description;
            }
        }

        public string LocationAddressSingleLine
        {
            get
            {
                // Formats the same address on one line with eAddressFormat.SingleLine, and returns
                // "" when there is no address.
                return (Address == null) ? "" : Address.ToString(Garrora.Data.eAddressFormat.SingleLine);
            }
        }

        #endregion

        #region IIsLinkable Members

        public bool AllDay
        {
            // A project always counts as an all-day item when linked, whatever time of day its
            // dates hold.
            get { return true; }
        }

        public DateTime? StartDate_Date
        {
            // Keeps null as null and drops the time, so a start at 14:30 gives the same day at
            // midnight.
            get { return (StartDate == null) ? (DateTime?)null : StartDate.Value.Date; }
        }

        public DateTime? EndDate_Date
        {
            get { return (EndDate == null) ? (DateTime?)null : EndDate.Value.Date; }
        }

        public TimeSpan? StartDate_Time
        {
            // Gives only the time of day, so a start at 14:30 gives 14:30:00, and a null start
            // stays null.
            get { return (StartDate == null) ? (TimeSpan?)null : StartDate.Value.TimeOfDay; }
        }

        public TimeSpan? EndDate_Time
        {
            get { return (EndDate == null) ? (TimeSpan?)null : EndDate.Value.TimeOfDay; }
        }

        #endregion

        #region IHasEngineerPlanning Members
        public List<TEngineerPlanning> EngineerPlanningsEntries
        {
            // Builds a new filtered list on each read, leaving out entries marked InMemoryDeleted.
            // Adding to or removing from the returned list does not change the cached list
            // underneath.
            get { return EngineerPlanningsEntriesIncludingDeleted.FindAll(delegate(TEngineerPlanning o) { return !o.InMemoryDeleted; }); }
        }

        public List<TEngineerPlanning> EngineerPlanningsEntriesIncludingDeleted
        {
            get
            {
                if (!EngineerPlanningsEntriesIncludingDeleted_CACHED)
                {
                    // The entries are read once for this project's ID and table, with the project
                    // passed as owner. They then stay cached until the flag is cleared, so
                    // in-memory additions and deletions stay in this list.
                    _EngineerPlanningEntriesIncludingDeleted = TEngineerPlanning.GetListForForeignItem(this.ID, DatabaseTableName, this);
                    EngineerPlanningsEntriesIncludingDeleted_CACHED = true;
                }
                return _EngineerPlanningEntriesIncludingDeleted;
            }
        }
        #endregion

        #region IHasDocuments Members

        [GarroraReportOptions(true, false, "Documents")]
        public List<TDocument> Documents { get { return DocumentsIncludingDeleted.FindAll(delegate(TDocument o) { return !o.InMemoryDeleted; }); } }

        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                // The debug call gets the cache flag as it is before this read, so it can record
                // whether the list came from the cache or was loaded.
                Utils.DebugGetter(Documents_CACHED, _ID, "TProject.DocumentsIncludingDeleted");
                if (Documents_CACHED) return _DocumentsIncludingDeleted;
                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set
            {
                // Assigning does not set Documents_CACHED. While the flag is false, the next read
                // loads from storage again and replaces the list that was assigned.
                _DocumentsIncludingDeleted = value;
            }
        }

        #endregion

        #region IHasRates Interface

        public List<TRate> Rates
        {
            get
            {
                // Builds a new list each time from RateLinks, so reading Rates fills the rate-link
                // cache first. Each link adds its custom rate when IsCustomRate is set, and its
                // charge-out rate otherwise, so the order matches RateLinks.
                List<TRate> _rates = new List<TRate>();
                foreach (TRateLink o in RateLinks)
                {
                    if (o.IsCustomRate)
                        _rates.Add(o.CustomChargeOutRate);
                    else
                        _rates.Add(o.ChargeOutRate);
                }
                return _rates;
            }

        }
        #endregion

        #region IHasTimeItems Members

        public List<ITimeItem> Times_As_ITimeItem
        {
            get
            {
                // Keeps only costing items whose type is Time, then casts each one. The cast
                // throws InvalidCastException if a time item does not implement ITimeItem.
                return JobCostingItems.Where(ci => ci.ItemType == Garrora.eItemType.Time).Cast<ITimeItem>().ToList();
            }
        }

        #endregion

        #region IHasMiscItems Members

        public List<IMiscItem> Misc_As_IMiscItem
        {
            // Casts every misc item. As with the time items, an item that does not implement
            // IMiscItem makes Cast throw.
            get { return MiscItems.Cast<IMiscItem>().ToList(); }
        }

        #endregion


        #region IHasCurrency Members
        [GarroraReportOptions(true, false, "Exchange Rate Date")]
        public DateTime ExchangeRateDate { get { return _ExchangeRateDate; } set { if (base.propertyChangeChecks(this, _ExchangeRateDate, value, "ExchangeRateDate")) { _ExchangeRateDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }

        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                if (base.propertyChangeChecks(this, _ExchangeRate, value, "ExchangeRate"))
                {
                    _ExchangeRate = value;
                    // The date is set through its property, so it gets its own change check and
                    // notification. Any accepted rate change therefore also records today's date
                    // as the rate date.
                    ExchangeRateDate = DateTime.Today;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int CurrencyID { get { return _CurrencyID; } }

        [GarroraReportOptions(true, false, "Currency")]
        public TCurrency Currency
        {
            get
            {
                // No currency object is cached here. Each read resolves _CurrencyID again, falling
                // back to a default currency when that ID does not resolve.
                return TCurrency.GetCurrencyOrDefault(_CurrencyID);
            }
            set
            {
                if (base.propertyChangeChecks(this, _CurrencyID, -999, "Currency"))
                {
                    // The ID, rate and rate date are written straight to their fields. This
                    // bypasses the ExchangeRate setter, so the rate date comes from the currency's
                    // RateDate instead of today. The value must not be null, because its members
                    // are read here.
                    _CurrencyID = value.ID;
                    _ExchangeRate = value.ExchangeRate;
                    _ExchangeRateDate = value.RateDate;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion


        #region Effective Rates


        public void ClearRateLinksCacheFlag()
        {
            // The next read of RateLinks rebuilds the list from storage and fills the gaps again.
            // Blank links added only in memory are dropped at that point.
            RateLinks_CACHED = false;
        }

        /// <summary>
        /// Given a contactID, this will retrieve the effective rates for that contactID
        /// The effective rates are either the contact specific rate linking, or
        /// the default rate linking, or a blank one
        /// </summary>
        /// <param name="ContactID"></param>
        /// <returns></returns>
        public List<TRateLink> GetEffectiveRates(int ContactID)
        {
            // Hands over the full RateLinks list, including any blank links added for
            // classifications that had none, so the helper sees a link for every rate
            // classification.
            return RateLinkUtils.GetEffectiveRates(ContactID, RateLinks);
        }

        #endregion

        #region RateLink Functions


        public List<TRateLink> RateLinks
        {
            get
            {
                // On the first read, this gathers every child classification of the four rate
                // lists and loads the stored rate links for this project. It then adds a new blank
                // link for each classification that has no link yet. For example, with five
                // classifications and stored links for two of them, three blank links are
                // appended.
                if (!RateLinks_CACHED)
                {
                    // Fill in missing link entries
                    List<TClassification> lc1 = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                    lc1.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
                    lc1.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
                    lc1.AddRange(TClassification.GetChildList("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));

                    List<TClassification> lc2 = new List<TClassification>();

                    // The stored links are loaded before the blanks are added, and the blanks are
                    // appended to this same list, so stored links keep their order and come first.
                    _RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, this.ID, this);




                    // Links whose Classification is null are left out of lc2, so they never stop a
                    // blank link from being added.
                    foreach (TRateLink r in _RateLinks)
                        if (r.Classification != null) lc2.Add(r.Classification);

                    // Classifications are matched by ID. lc2 is not extended as blank links are
                    // added, so a classification that appears in two of the source lists gets two
                    // blank links.
                    foreach (TClassification c in lc1) // list of classifications
                        if (lc2.Find(delegate(TClassification o) { return o.ID == c.ID; }) == null) // if no matching rate link for classification in lc2
                        {
                            // Each blank link exists only in memory, with its classification and
                            // its owner set to this project.
                            TRateLink rateLink = new TRateLink(); // add rate link for classification
                            rateLink.Classification = c;
                            rateLink.ParentObject = this;
                            _RateLinks.Add(rateLink);
                        }

                    RateLinks_CACHED = true;
                }
                return _RateLinks;
            }
        }
        #endregion

        #region IHasUserLocationAddress Members

        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.Int32), "Address", "AddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int AddressGrouping
        {
            get { return _AddressGrouping; }
            set
            {
                // An accepted change forgets the loaded address and clears the v3 text. The next
                // read of Address then resolves the new grouping instead of showing stale or
                // free-text data.
                if (base.propertyChangeChecks(this, _AddressGrouping, value, "AddressGrouping"))
                {
                    _AddressGrouping = value;
                    _Address = null;
                    Address_CACHED = false;
                    v3Address = "";
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TAddress v3AddressObject
        {
            get
            {
                // Splits the v3Address text into lines and maps them onto a new TAddress, which is
                // not saved. The object is built once and then cached behind
                // v3AddressObject_CACHED.
                if (!v3AddressObject_CACHED)
                {
                    _v3AddressObject = new TAddress();
                    _v3AddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3AddressObject.Description = "";
                    // The description is copied from the stored address only if _Address is
                    // already loaded. The Address getter loads it before returning this object.
                    if (_Address != null) _v3AddressObject.Description = _Address.Description;
                    // Removing "\r" before splitting on "\n" handles both CRLF and LF line
                    // endings. For example, "1 High St\r\nTown\r\nAB1 2CD" gives three lines.
                    string[] items = v3Address.Replace("\r", "").Split('\n');
                    int postcodeindex = AddressValidation.ValidUkPostCodeIndex(items);
                    string postcode = "";
                    try
                    {
                        // Only an index above 0 is used, so a postcode found on the first line is
                        // ignored. The empty catch leaves the postcode as "" if the index is
                        // outside the array.
                        if (postcodeindex > 0) postcode = items[postcodeindex];
                    }
                    catch
                    {

                    }
                    _v3AddressObject.Postcode = postcode;

                    int i = 0;
                    foreach (string s in items)
                    {
                        // Lines equal to the postcode are skipped, and i counts only the lines
                        // that are kept. If the postcode is found at index 2 of the three-line
                        // example, Line1 is "1 High St", Line2 is "Town", and Postcode is "AB1
                        // 2CD".
                        if (postcode == "" || s != postcode)
                        {
                            if (i == 0)
                                _v3AddressObject.Line1 = s;
                            else if (i == 1)
                                _v3AddressObject.Line2 = s;
                            else if (i == 2)
                                _v3AddressObject.Line3 = s;
                            else if (i == 3)
                                _v3AddressObject.Town = s;
                            else if (i == 4)
                                _v3AddressObject.County = s;
                            else if (i == 5)
                            {
                                // The sixth kept line becomes the postcode only when none was
                                // found. Lines after the sixth still increase i but are not
                                // stored.
                                if (postcode == null || postcode == "") _v3AddressObject.Postcode = s; ;
                            }
                            i++;
                        }
                    }

                    v3AddressObject_CACHED = true;
                }
                return _v3AddressObject;
            }
        }

        [Garrora.Attributes.ObjectTree("Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Address (owner)")]
        public TAddress Address
        {
            get
            {
                // The record is resolved once per cache cycle. A grouping of 0 or less gives null
                // without a lookup, and a missing record is also cached as null.
                if (!Address_CACHED)
                {
                    _Address = null;
                    if (_AddressGrouping > 0)
                    {
                        try
                        {
                            // The grouping is first turned into the ID of its current version, and
                            // that version is then read as the most recent record.
                            int ad = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, _AddressGrouping);
                            _Address = new TAddress(ad, TBase.eReadOptions.MostRecent);
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                    Address_CACHED = true;
                }

                // Non-empty v3 text takes priority over the stored record. _Address is still
                // loaded first, so the parsed object can copy its description.
                if (v3Address != null && v3Address != "")
                    return v3AddressObject;
                else
                    return _Address;
            }
            set
            {
                // Unlike AddressGrouping, this setter skips propertyChangeChecks and
                // afterPropertyChanged. It copies the grouping from the value, which must not be
                // null, and clears the v3 text so that the stored address is what gets returned.
                _Address = value;
                Address_CACHED = true;
                _AddressGrouping = value.Grouping;
                v3Address = "";
            }
        }



        [Garrora.Attributes.PCNCalculatedProperty(typeof(System.Int32), GarroraReportOptions.eDisplayFormat.None, "Location Address", "LocationAddressGrouping", DropDownSpec="COMPANY_ADDRESS_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int LocationAddressGrouping { get {return LocationAddress?.Grouping??0;} }

        public int LocationAddressID
        {
            get { return _LocationAddressID; }
            set
            {
                if (base.propertyChangeChecks(this, _LocationAddressID, value, "LocationAddressID"))
                {
                    // Like AddressGrouping, an accepted change clears the loaded address, its
                    // cache flag and the v3 text, so the next read loads the new ID.
                    _LocationAddressID = value;
                    _LocationAddress = null;
                    LocationAddress_CACHED = false;
                    v3LocationAddress = "";
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TAddress v3LocationAddressObject
        {
            get
            {
                // This parses the v3LocationAddress text with the same rules as v3AddressObject:
                // lines are split, the postcode is removed, the first kept lines fill Line1 to
                // County, and a sixth line is a fallback postcode.
                if (!v3LocationAddressObject_CACHED)
                {
                    _v3LocationAddressObject = new TAddress();
                    _v3LocationAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3LocationAddressObject.Description = "";
                    if (_LocationAddress != null) _v3LocationAddressObject.Description = _LocationAddress.Description;
                    string[] items = v3LocationAddress.Replace("\r", "").Split('\n');
                    int postcodeindex = AddressValidation.ValidUkPostCodeIndex(items);
                    string postcode = "";
                    try
                    {
                        if (postcodeindex > 0) postcode = items[postcodeindex];
                    }
                    catch
                    {

                    }
                    _v3LocationAddressObject.Postcode = postcode;

                    int i = 0;
                    foreach (string s in items)
                    {
                        if (postcode == "" || s != postcode)
                        {
                            if (i == 0)
                                _v3LocationAddressObject.Line1 = s;
                            else if (i == 1)
                                _v3LocationAddressObject.Line2 = s;
                            else if (i == 2)
                                _v3LocationAddressObject.Line3 = s;
                            else if (i == 3)
                                _v3LocationAddressObject.Town = s;
                            else if (i == 4)
                                _v3LocationAddressObject.County = s;
                            else if (i == 5)
                            {
                                if (postcode == null || postcode == "") _v3LocationAddressObject.Postcode = s; ;
                            }
                            i++;
                        }
                    }

                    v3LocationAddressObject_CACHED = true;
                }
                return _v3LocationAddressObject;
            }
        }

        [Garrora.Attributes.ObjectTree("Location Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Address (location)")]
        [ActionRecipient("Location Address (Main Contact)")]
        public TAddress LocationAddress
        {
            get
            {
                if (!LocationAddress_CACHED)
                {
                    _LocationAddress = null;
                    if (_LocationAddressID > 0)
                    {
                        try
                        {
                            // The address is read by its ID with the Any_USE_WITH_CARE option
                            // rather than through a grouping. The project is then set as its
                            // parent object.
                            _LocationAddress = new TAddress(_LocationAddressID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            _LocationAddress.ParentObject = this;
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                    LocationAddress_CACHED = true;
                }
                // As with Address, non-empty v3 text takes priority over the loaded record.
                if (v3LocationAddress != null && v3LocationAddress != "")
                    return v3LocationAddressObject;
                else
                    return _LocationAddress;
            }
            set
            {
                // This sets the cache directly, with no change check or notification. The value
                // must not be null, because its ID is read.
                LocationAddress_CACHED = true;
                _LocationAddress = value;
                _LocationAddressID = value.ID;
                v3LocationAddress = "";
            }
        }

        #endregion

        #region IHasCompany Members
        [Garrora.Attributes.ObjectTree("Company", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Company (owner)")]
        [ActionRecipient("Client (Main Contact)")]
        public TCompany Company
        {
            get
            {
                // The company is read only when CompanyID is above 0. Otherwise, or when the
                // record is missing, null is cached until CompanyID changes.
                if (!Company_CACHED)
                {
                    _Company = null;
                    try
                    {
                        if (CompanyID > 0) _Company = new TCompany(CompanyID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException)
                    { }
                    Company_CACHED = true;
                }
                return _Company;
            }
            set
            {
                // This writes the company and its ID directly, so unlike CompanyID it applies no
                // rates, changes no markups and raises no notification. The value must not be
                // null.
                _Company = value;
                Company_CACHED = true;
                _CompanyID = value.ID;
            }
        }

        /// <summary>
        /// This copies the company's MarkupDiscount onto every material costing item. When
        /// OnlyOverrideNonZeroMarkup is on, a discount of 0 leaves the markups alone. For example,
        /// a discount of 15 sets every material item's markup to 15, while time and misc items are
        /// not touched.
        /// </summary>
        private void UpdateAllMarkups()
        {
            foreach (TJobCostingItem jci in JobCostingItems)
            {
                if (Company != null)
                {
                    if(!Settings.CRM.OnlyOverrideNonZeroMarkup || Company.MarkupDiscount != 0)
                    {
                        if (jci.ItemType == Garrora.eItemType.Material)
                            jci.Markup = Company.MarkupDiscount;
                    }
                }
            }
        }

        [Garrora.Attributes.PCNPropertyAttribute(typeof(System.Int32), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                if (base.propertyChangeChecks(this, _CompanyID, value, "CompanyID"))
                {
                    // The cache is cleared before Company is read, so the Company getter below
                    // loads the new company.
                    _CompanyID = value;
                    _Company = null;
                    Company_CACHED = false;
                    if (Company != null)
                    {
                        // Rates, and markups when that setting is on, are applied only when the
                        // new company exists. They run before the CompanyID notification is
                        // raised.
                        TRate.ApplyCompanyRates(this,Company);
                        if (Settings.CRM.OverrideExistingMarkups) UpdateAllMarkups();
                    }
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

    }
    #endregion
}
