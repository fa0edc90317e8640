/*
 * Extends TJob with properties that lazily load the records linked to a job and reduce them to
 * values for lists, reports and notifications. The linked records include its print template,
 * access visits, engineer planning entries, faults, repairs, projects, equipment links, Outlook
 * entries, action lists, SLAs and contacts. Most of these are loaded once through a static list or
 * constructor call and held in a backing field guarded by a matching _CACHED flag; the ID setters
 * shown clear the relevant flag so the next read reloads. Filtered views such as
 * EngineerPlanningsEntries, Faults and EquipmentLinks drop entries marked InMemoryDeleted from
 * those cached lists, and report strings collapse several linked records into a count. Two static
 * methods move jobs between location addresses: DoNewLocationDirtyWrite stamps a pending
 * NewLocationAddressID by direct SQL, and DoLocationAddressChanges later applies it through each
 * job's Update.
 */
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.SLA;
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// A Job entry.
    /// </summary>
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency,
        IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription,
        IHasHistory, IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries,
        IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices, IHasCalls, IGenericReferenceNumber,
        ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance, IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject
    {
        public TPrintTemplate TemplatePrintTemplate
        {
            get
            {
                // The template is read at most once per cache cycle; the TemplatePrintTemplateID
                // setter clears the flag so the next read reloads it for the new ID.
                if (!TemplatePrintTemplate_CACHED)
                {
                    // Reset first so that an ID of zero or less, or a missing record, leaves null
                    // in the cache rather than the previously loaded template.
                    _TemplatePrintTemplate = null;

                    if (TemplatePrintTemplateID > 0)
                    {
                        try
                        {
                            // Only active records are read; an archived or missing template raises
                            // RecordNotFoundException, which is swallowed, so the property returns
                            // null.
                            _TemplatePrintTemplate = new TPrintTemplate(TemplatePrintTemplateID, TBase.eReadOptions.Active);
                        }
                        catch (RecordNotFoundException) { }
                    }

                    // The flag is set even when nothing was found, so a missing template is not
                    // looked up again on every read.
                    TemplatePrintTemplate_CACHED = true;
                }
                return _TemplatePrintTemplate;
            }
        }

        public string TemplatePrintTemplateDescription
        {
            get
            {
                // Empty string when there is no template ID or the template could not be loaded.
                if (TemplatePrintTemplate != null)
                    return TemplatePrintTemplate.Description;

                return string.Empty;
            }
        }

        /// <summary>
        /// Changing the ID invalidates the cached TemplatePrintTemplate; the cache and notification
        /// steps run only when propertyChangeChecks accepts the new value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TemplatePrintTemplateID
        {
            get { return _TemplatePrintTemplateID; }
            set
            {
                if (this.propertyChangeChecks(this, _TemplatePrintTemplateID, value, "TemplatePrintTemplateID"))
                {
                    _TemplatePrintTemplateID = value;
                    TemplatePrintTemplate_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns the time span for a job from the call date until it is completed
        /// </summary>
        [GarroraReportOptions(true, true, "Job Duration (To Complete Date)")]
        public TimeSpan? JobDuration
        {
            // Null unless both CallDate and CompleteDate are set. Both dates pass through
            // TrimSeconds before the subtraction, so a call at 09:05 and completion at 11:20 give
            // 02:15:00; a completion earlier than the call gives a negative span.
            get
            {
                if (CallDate.HasValue && CompleteDate.HasValue)
                {
                    DateTime complete = CompleteDate.TrimSeconds().Value;
                    return complete.Subtract(CallDate.TrimSeconds().Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the time span for a job from call date to start job button pressed
        /// </summary>
        [GarroraReportOptions(true, true, "Job Response Time")]
        public TimeSpan? JobResponseTime
        {
            // Same calculation as JobDuration but ending at StartDate; for example, a call at
            // 08:00 and a start at 10:30 give 02:30:00, and a missing date gives null.
            get
            {
                if (CallDate.HasValue && StartDate.HasValue)
                {
                    DateTime start = StartDate.TrimSeconds().Value;
                    return start.Subtract(CallDate.TrimSeconds().Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// IsSLATriggered
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "IsSLATriggered")]
        public bool IsTriggered
        {
            // Serialized under the name IsSLATriggered while the property itself is named
            // IsTriggered, so serialized data and code refer to it by different names.
            get { return _IsTriggered; }
            set { if (this.propertyChangeChecks(this, _IsTriggered, value, "IsTriggered")) { _IsTriggered = value; this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public List<TJobAccess> JobAccessIncludingDeleted
        {
            get
            {
                // The full list, including entries flagged InMemoryDeleted, is fetched once and
                // shared by JobAccessCarded and JobAccessAppointment below.
                if (!JobAccessListIncudiungDeleted_CACHED)
                {
                    _JobAccessIncludingDeleted = TJobAccess.GetList(this);
                    JobAccessListIncudiungDeleted_CACHED = true;
                }
                return _JobAccessIncludingDeleted;
            }
        }

        public List<TJobAccess> JobAccessCarded
        {
            get
            {
                if (!JobAccessCarded_CACHED)
                {
                    // The filtered result is cached separately, so an entry marked InMemoryDeleted
                    // after the first read still appears here until JobAccessCarded_CACHED is
                    // cleared.
                    _JobAccessCarded = (JobAccessIncludingDeleted).FindAll(o => !o.InMemoryDeleted && o.AccessType == TJobAccess.eAccessType.CardedVisit);
                    JobAccessCarded_CACHED = true;
                }
                return _JobAccessCarded;
            }
        }

        public List<TJobAccess> JobAccessAppointment
        {
            get
            {
                if (!JobAccessAppointment_CACHED)
                {
                    // Same filtering as JobAccessCarded but for appointment visits; the result is
                    // cached independently of the carded list.
                    _JobAccessAppointment = (JobAccessIncludingDeleted).FindAll(o => !o.InMemoryDeleted && o.AccessType == TJobAccess.eAccessType.AppoinmentVisit);
                    JobAccessAppointment_CACHED = true;
                }

                return _JobAccessAppointment;
            }
        }

        [GarroraReportOptions(true, false, "Hours Booked to job", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal JobHoursBookedTotal
        {
            get
            {
                // Each live planning entry adds its own length in hours; the total starts at zero,
                // so a job with no entries reports 0.
                decimal totalHours = 0M;

                foreach (TEngineerPlanning engPlanEntry in EngineerPlanningsEntries)
                {
                    // An all-day entry has no meaningful start and end times, so it counts as one
                    // standard working day from Settings instead. For example, a default start of
                    // 08:00 and end of 17:00 add 9 hours per all-day entry.
                    if (engPlanEntry.AllDay)
                    {
                        // find working hours 
                        DateTime startTime = Settings.WorkHours.DefaultStartTime;
                        DateTime endTime = Settings.WorkHours.DefaultEndTime;

                        TimeSpan diff = endTime.Subtract(startTime);

                        totalHours += Convert.ToDecimal(diff.TotalHours);
                    }
                    else
                    {
                        // A timed entry adds its exact length: 09:00 to 10:30 adds 1.5 hours.
                        TimeSpan span = engPlanEntry.EndDate.Subtract(engPlanEntry.StartDate);
                        totalHours += Convert.ToDecimal(span.TotalHours);
                    }
                }

                // The sum is rounded to two decimal places by Rounding.Round, so three 20-minute
                // entries report 1.00 rather than a long fraction.
                totalHours = Rounding.Round(totalHours, 2);

                return totalHours;
            }
        }

        [GarroraReportOptions(true, false, "Hours Used on Job", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal JobHoursUsedTotal
        {
            get
            {
                decimal totalHours = 0M;

                // Sums HoursDurationDecimal of every time item without rounding, unlike
                // JobHoursBookedTotal; no time items give 0.
                foreach (TJobItem timeItem in Times)
                {
                    totalHours += timeItem.HoursDurationDecimal;
                }

                return totalHours;
            }
        }

        [GarroraReportOptions(true, false, "Total Invoice Value (Gross - Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalInvoiceValue
        {
            get
            {
                decimal value = 0.0M;

                // Adds the stored gross total of every invoice in its native currency; no currency
                // conversion is done, and a job without invoices returns 0.
                foreach (TInvoice invoice in Invoices)
                {
                    value += invoice.TotalGrossStoredNativeCurrency;
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Invoice Value (Nett - Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalInvoiceValueNett
        {
            get
            {
                decimal value = 0.0M;

                // Same as TotalInvoiceValue but summing the stored nett totals.
                foreach (TInvoice invoice in Invoices)
                {
                    value += invoice.TotalNettStoredNativeCurrency;
                }
                return value;
            }
        }

        public List<TSLA> ApplicableSLA
        {
            get
            {
                if (!ApplicableSLA_CACHED)
                {
                    // Without a location address the SLA lookup runs with grouping 0.
                    var groupingID = 0;
                    if (this.LocationAddress != null) groupingID = this.LocationAddress.Grouping;
                    // The list is looked up by company, this job and the address grouping, then
                    // cached until ApplicableSLA_CACHED is cleared.
                    _ApplicableSLAs = TSLA.GetList(CompanyID, this, groupingID);
                    ApplicableSLA_CACHED = true;
                }
                return _ApplicableSLAs;
            }
        }

        [GarroraReportOptions(true, false, "Has SLA")]
        public bool HasSLA
        {
            get
            {
                // False both when the lookup returned null and when it returned an empty list.
                return (this.ApplicableSLA != null && this.ApplicableSLA.Count > 0);
            }
        }

        /// <summary>
        /// Was the job created on a device with no internet connection
        /// </summary>
        [Garrora.Attributes.PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Garrora Jobs - New Job Created On Device (Merged)", "QueuedReverse", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE")]
        public bool QueuedReverse
        {
            get
            {
                // The value is just the inverse of Queued; it has no backing field and is
                // recalculated on each read.
                return !this.Queued;
            }
        }

        /// <summary>
        /// Has the job been updated after the merge
        /// </summary>
        [Garrora.Attributes.PCNProperty(typeof(bool), "Garrora Jobs - Updated (Merged Back)", "UpdatedFromMerge", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE")]
        public bool UpdatedFromMerge
        {
            get { return _UpdatedFromMerge; }
            set
            {
                if (this.propertyChangeChecks(this, _UpdatedFromMerge, value, "UpdatedFromMerge"))
                {
                    _UpdatedFromMerge = value;
                    // Notifies through afterPropertyChangedCMN with the literal property name
                    // rather than through afterPropertyChanged as the other setters here do.
                    this.afterPropertyChangedCMN("UpdatedFromMerge");
                }
            }
        }

        /// <summary>
        /// The result starts with a space, for example " Job No: 1042 - Acme", so callers that
        /// concatenate it get a separator.
        /// </summary>
        public string JobLabel { get { return " Job No: " + FullJobNumber + " - " + CompanyName; } }

        [GarroraReportOptions(true, false, "Equipment Reference")]
        public string EquipmentReference
        {
            get
            {
                // Equipment builds a fresh list on every read, so each access in this getter
                // repeats the load of every linked equipment record.
                if (this.Equipment != null)
                {
                    // One item shows its reference, several show a count such as "x3", and none
                    // shows an empty string; the four getters below follow the same rule.
                    if (this.Equipment.Count == 1)
                        return this.Equipment[0].RefNo;
                    else
                    if (this.Equipment.Count > 1)
                        return "x" + this.Equipment.Count.ToString();
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Equipment Make")]
        public string EquipmentMake
        {
            get
            {
                if (this.Equipment != null)
                {
                    // Same single, count or empty rule as EquipmentReference, returning the make.
                    if (this.Equipment.Count == 1)
                        return this.Equipment[0].Make;
                    else
                    if (this.Equipment.Count > 1)
                        return "x" + this.Equipment.Count.ToString();
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Equipment Model")]
        public string EquipmentModel
        {
            get
            {
                if (this.Equipment != null)
                {
                    // Same single, count or empty rule as EquipmentReference, returning the model.
                    if (this.Equipment.Count == 1)
                        return this.Equipment[0].Model;
                    else
                    if (this.Equipment.Count > 1)
                        return "x" + this.Equipment.Count.ToString();
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Equipment Serial")]
        public string EquipmentSerial
        {
            get
            {
                if (this.Equipment != null)
                {
                    // Same single, count or empty rule as EquipmentReference, returning the
                    // serial.
                    if (this.Equipment.Count == 1)
                        return this.Equipment[0].Serial;
                    else
                    if (this.Equipment.Count > 1)
                        return "x" + this.Equipment.Count.ToString();
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Equipment Description")]
        public string EquipmentDescription
        {
            get
            {
                if (this.Equipment != null)
                {
                    // Same single, count or empty rule as EquipmentReference, returning the
                    // description.
                    if (this.Equipment.Count == 1)
                        return this.Equipment[0].Description;
                    else
                    if (this.Equipment.Count > 1)
                        return "x" + this.Equipment.Count.ToString();
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Chargable")]
        [Garrora.Attributes.ObjectTree("IsChargeable", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        [Garrora.Attributes.PCNProperty(typeof(bool), "Chargable", "IsChargeable", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsChargeable
        {
            get { return _IsChargeable; }
            set
            {
                // The field changes and the notification is raised only when propertyChangeChecks
                // accepts the new value.
                if (this.propertyChangeChecks(this, _IsChargeable, value, "IsChargeable"))
                {
                    _IsChargeable = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TravelAtWorkRates
        {
            get
            {
                // The stored field is only the fallback; a contract reached through the job's
                // contract visit or its location address overrides it.
                bool value = _TravelAtWorkRates;
                // First case: the job belongs to a contract visit, so the visit's contract decides
                // the value.
                if (IsLinkedToContractVisit)
                {
                    TContractVisit visit = LinkedContractVisit;
                    TContract contract = null;
                    if (visit != null)
                    {
                        try
                        {
                            // The contract is read with active records only; if it is missing the
                            // exception is swallowed and the stored field is returned.
                            contract = new TContract(visit.ContractID, TBase.eReadOptions.Active);
                            if (contract != null && contract.ID > 0)
                            {
                                value = contract.TravelAtWorkRates;
                            }
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                }
                else
                {
                    // Second case: no contract visit, but the site's address grouping has a
                    // contract and the job sheet setting UseContractRates is on.
                    if (this.LocationAddress != null && TContractAddressLink.DoesAddressHaveContract(this.LocationAddress.Grouping) && Settings.JobSheets.Behaviour.UseContractRates)
                    {
                        try
                        {
                            int contractID = TContractAddressLink.GetContractIDForAddress(this.LocationAddress.Grouping);
                            if (contractID > 0)
                            {
                                // Here the contract is read with the Archived read option, so the
                                // two branches can find different sets of contracts.
                                TContract contract = new TContract(contractID, TBase.eReadOptions.Archived);
                                value = contract.TravelAtWorkRates;
                            }
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                }
                return value;
            }
            set
            {
                // The change check compares against the stored field, not the contract-derived
                // value returned by the getter, so setting a value may not change what the getter
                // returns while a contract applies.
                if (this.propertyChangeChecks(this, _TravelAtWorkRates, value, "TravelAtWorkRates"))
                {
                    _TravelAtWorkRates = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [Garrora.Attributes.PCNProperty(typeof(Int32), "Responsible Contact", "ResponsibleContactID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ResponsibleContactID
        {
            get { return _ResponsibleContactID; }
            set
            {
                // A new ID clears ResponsibleContact_CACHED so the contact is reloaded on the next
                // read of ResponsibleContact.
                if (this.propertyChangeChecks(this, _ResponsibleContactID, value, "ResponsibleContactID"))
                {
                    _ResponsibleContactID = value;
                    ResponsibleContact_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Responsible Contact", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        [ActionRecipient("Responsible Contact", IsStaff = true)]
        public TContact ResponsibleContact
        {
            get
            {
                // The contact is loaded once per ID; an ID of zero or less, or a missing record,
                // caches null.
                if (!ResponsibleContact_CACHED)
                {
                    try
                    {
                        if (this.ResponsibleContactID > 0)
                            _responsibleContact = new TContact(this.ResponsibleContactID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        else
                            _responsibleContact = null;
                    }
                    catch (RecordNotFoundException)
                    {
                        _responsibleContact = null;
                    }
                    ResponsibleContact_CACHED = true;
                }
                return _responsibleContact;
            }
            // Assignments to this property are ignored; the contact can only be changed through
            // ResponsibleContactID.
            set { }
        }

        [GarroraReportOptions(true, false, "Responsible Contact")]
        public string ResponsibleContactName
        {
            get
            {
                // An empty string stands in for a missing contact, so report columns never receive
                // null.
                if (ResponsibleContact == null)
                    return "";
                return ResponsibleContact.FullName;
            }
        }

        /// <summary>
        /// Find the engineer planning entry nearest to the current time (calculated from starttime)
        /// </summary>
        [Garrora.Attributes.ObjectTree("Next Engineer", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        public TEngineerPlanning NextEngineer
        {
            get
            {
                DateTime currentTime = DateTime.Now;
                // Picks the entry whose StartDate is closest to now, past or future. For example,
                // at 10:00 an entry starting 09:30 (30 min away) wins over one starting 11:00 (60
                // min away). Returns null when there are no live planning entries.
                return (from m in this.EngineerPlanningsEntries
                        orderby (m.StartDate > currentTime ? m.StartDate - currentTime : currentTime - m.StartDate)
                        select m).Take(1).FirstOrDefault();
            }
        }


        /// <summary>
        /// Find the most recently added engineer
        /// </summary>
        [Garrora.Attributes.ObjectTree("Newest Engineer", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        public TEngineerPlanning RecentlyAddedEngineer
        {
            get
            {
                // The highest ID is treated as the most recently added entry. Returns null when
                // the job has no live planning entries.
                return (from m in this.EngineerPlanningsEntries
                        orderby m.ID descending
                        select m).Take(1).FirstOrDefault();
            }
        }

        [GarroraReportOptions(true, false, "Engineer")]
        public string Engineer
        {
            get
            {
                // No live planning entries give an empty string.
                if (this.EngineerPlanningsEntries.Count == 0)
                    return "";
                else
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (TEngineerPlanning engPlanEntry in this.EngineerPlanningsEntries)
                    {
                        // Names are joined with ", " in list order, for example "A Smith, B
                        // Jones".
                        sb.Append(sb.Length == 0 ? engPlanEntry.EngineerName : ", " + engPlanEntry.EngineerName);
                    }

                    return sb.ToString();
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Engineers", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        public List<TEngineerPlanning> EngineerPlanningsEntries { get { return this.EngineerPlanningsEntriesIncludingDeleted.FindAll(o => !o.InMemoryDeleted); } }

        public List<TFault> Faults
        {
            get
            {
                // Faults_IncludingDeleted is cached, while this filtered view is rebuilt on each
                // read and drops entries flagged InMemoryDeleted.
                return this.Faults_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TFault> Faults_IncludingDeleted
        {
            get
            {
                if (!Faults_IncludingDeleted_CACHED)
                {
                    // Faults are fetched by this job's ID and table name once, then reused until
                    // Faults_IncludingDeleted_CACHED is cleared.
                    _Faults_IncludingDeleted = TFault.GetList(this.ID, DatabaseTableName, this);
                    Faults_IncludingDeleted_CACHED = true;
                }
                return _Faults_IncludingDeleted;
            }
        }

        public List<TRepair> Repairs
        {
            get
            {
                // Same pattern as Faults: a filtered view rebuilt on each read over the cached
                // full list.
                return this.Repairs_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TRepair> Repairs_IncludingDeleted
        {
            get
            {
                if (!Repairs_IncludingDeleted_CACHED)
                {
                    // Repairs are fetched by this job's ID and table name once per cache cycle.
                    _Repairs_IncludingDeleted = TRepair.GetList(this.ID, DatabaseTableName, this);
                    Repairs_IncludingDeleted_CACHED = true;
                }
                return _Repairs_IncludingDeleted;
            }
        }
        /// <summary>
        /// Call ONLY when there is an update on this list of projects
        /// </summary>
        public void ClearProjectsCachedFlag()
        {
            // Only clears the flag; the list itself is rebuilt from TLinker the next time Projects
            // is read.
            Projects_CACHED = false;
        }

        public List<TProject> Projects
        {
            get
            {
                if (!Projects_CACHED)
                {
                    // A new list is started so that stale projects do not survive a reload.
                    _Projects = new List<TProject>();

                    // Projects come from the general linker with the ProjectJS reason, and the
                    // foreach casts each linked object to TProject.
                    foreach (TProject ent in TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ProjectJS))
                    {
                        _Projects.Add(ent);
                    }
                    Projects_CACHED = true;
                }
                return _Projects;
            }
        }

        /// <summary>
        /// Return the project number (or numbers) as a string
        /// </summary>
        [GarroraReportOptions(true, false, "Project(s)")]
        public string ProjectNumber
        {
            get
            {
                // Several projects are joined with commas and no spaces, for example "12,15,20";
                // one gives just its number and none gives an empty string.
                if (this.Projects.Count > 1)
                {
                    string s = "";
                    for (int n = 0; n < Projects.Count; n++)
                    {
                        if (n < Projects.Count - 1)
                            s = s + Projects[n].ProjectNumber.ToString() + ",";
                        else
                            s = s + Projects[n].ProjectNumber.ToString();
                    }
                    return s;
                }
                else
                    if (this.Projects.Count == 1)
                    return this.Projects[0].ProjectNumber.ToString();
                else
                    return "";
            }
        }

        public List<TEquipmentLink> EquipmentLinksIncludingdeleted
        {
            get
            {
                // The links are fetched once and then returned from the cache.
                if (EquipmentLinksIncludingdeleted_CACHED) return _EquipmentLinksIncludingdeleted;
                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(ID, DatabaseTableName, this);
                EquipmentLinksIncludingdeleted_CACHED = true;
                return _EquipmentLinksIncludingdeleted;
            }

            // The setter replaces the list but leaves the cached flag alone, so a value assigned
            // before the first read is overwritten when the getter loads the list.
            set { _EquipmentLinksIncludingdeleted = value; }
        }

        public List<TEquipmentLink> EquipmentLinksIncludingQueued
        {
            get
            {
                if (this.EquipmentLinksIncludingQueued_CACHED) return _EquipmentLinksIncludingQueued;
                // Uses GetListAll rather than GetList, the only difference from
                // EquipmentLinksIncludingdeleted; it has its own cache flag and the same setter
                // behaviour.
                _EquipmentLinksIncludingQueued = TEquipmentLink.GetListAll(ID, DatabaseTableName, this);
                EquipmentLinksIncludingQueued_CACHED = true;
                return _EquipmentLinksIncludingQueued;
            }

            set { _EquipmentLinksIncludingQueued = value; }
        }

        public List<TOutlookEntry> OutlookEntryIDs
        {
            get
            {
                if (!OutlookEntryIDs_CACHED)
                {
                    // Looked up by the raw _ID field and table name, then cached until
                    // OutlookEntryIDs_CACHED is cleared.
                    _OutlookEntryIDs = TOutlookEntry.GetList(_ID, DatabaseTableName);
                    OutlookEntryIDs_CACHED = true;
                }
                return _OutlookEntryIDs;
            }
        }

        /// <summary>
        /// A plain auto-property with no change check or notification, unlike the properties around
        /// it.
        /// </summary>
        public string LastSkynetEngineer { get; set; }

        public static string GetSkynetStatusFriendly(eSkynetStatus status)
        {
            // Unknown is the starting value; values not named in the switch fall to the default
            // branch and show their enum name.
            string value = "Unknown";

            switch (status)
            {
                case eSkynetStatus.Unknown:
                    value = "Unknown";
                    break;
                case eSkynetStatus.Available:
                    value = "Available";
                    break;
                case eSkynetStatus.NeedsUpdating:
                    value = "Cloud version is out of date";
                    break;
                case eSkynetStatus.NotAvailable:
                    value = "Not Available";
                    break;
                case eSkynetStatus.Sending:
                    value = "Sending...";
                    break;
                case eSkynetStatus.Queued:
                    value = "Queued";
                    break;
                // Deleted shows the same text as NotAvailable, so the two states look identical in
                // the UI.
                case eSkynetStatus.Deleted:
                    value = "Not Available";
                    break;
                default:
                    value = status.ToString();
                    break;
            }
            return value;
        }

        [GarroraReportOptions(true, true, "Cloud Status")]
        public string SkynetStatusFriendly
        {
            get
            {
                return GetSkynetStatusFriendly(SkynetStatus);
            }
        }

        /// <summary>
        /// Notify that the equipment has changed
        /// </summary>
        public void EquipmentItemAdded()
        {
            // Equipment has no setter, so callers use this method to raise the "Equipment" change
            // notification after adding a link.
            afterPropertyChanged("Equipment");
        }

        public static void DoNewLocationDirtyWrite(int newID, int oldID)
        {
            // The UPDATE runs straight through Sql and bypasses the object model. For example,
            // (57, 12) sets NewLocationAddressID to 57 on every job whose LocationAddressID is 12,
            // and DoLocationAddressChanges later picks those jobs up.
            Sql.Execute(Sql.Format("UPDATE {0} SET NewLocationAddressID = {1} WHERE LocationAddressID = {2}", DatabaseTableName, newID, oldID));
        }

        /// <summary>
        /// Used by the Network message manager to do an dirty write to update the Job.LocationAddressID if there is a value in NewLocationAddressId
        /// </summary>
        public static void DoLocationAddressChanges()
        {
            // Each job is loaded with its own lock. A job locked elsewhere raises
            // GarroraLockException, which is swallowed, so that job keeps its pending
            // NewLocationAddressID and is retried on a later pass.
            foreach (TJob tj in TJob.GetListWithNewLocationAddressIDs())
            {
                try
                {
                    // Privilege checks are turned off for this object, so the move does not depend
                    // on the current user's rights.
                    tj.UsePrivilegesForThisObject = false;
                    // Only a pending address that is set and differs from the current one triggers
                    // a move.
                    if (tj.LocationAddressID != tj.NewLocationAddressID && tj.NewLocationAddressID > 0)
                    {
                        int oldLocationAddressID = tj.LocationAddressID;
                        tj.LocationAddressID = tj.NewLocationAddressID;
                        // Sets NewLocationAddressID back to 0 on every row still stored with the
                        // old address, including this job's own row, whose new address has not yet
                        // been saved.
                        TJob.DoNewLocationDirtyWrite(0, oldLocationAddressID);
                    }

                    // Update runs only when something changed, so jobs whose pending ID matched
                    // their current address are not saved again.
                    if (tj.SomethingChanged)
                    {
                        tj.Update();
                    }
                }
                catch (Core.Exceptions.GarroraLockException) { }
            }
        }

        public List<TEquipmentLink> EquipmentLinks { get { return this.EquipmentLinksIncludingdeleted.FindAll(o => !o.InMemoryDeleted); } }

        /// <summary>
        /// Returns the equipment items linked to this job
        /// </summary>
        [Garrora.Attributes.ObjectTree("Equipment", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        public List<TEquipment> Equipment
        {
            get
            {
                // The list is rebuilt on every read regardless of Equipment_CACHED.
                _Equipment = new List<TEquipment>();

                foreach (TEquipmentLink el in this.EquipmentLinks)
                {
                    // Links without an equipment ID are skipped, and equipment that can no longer
                    // be read is left out quietly.
                    if (el.EquipmentID > 0)
                    {
                        try
                        {
                            // Read with the Archived read option, so equipment that is no longer
                            // active can still be listed.
                            TEquipment eq = new TEquipment(el.EquipmentID, TBase.eReadOptions.Archived);
                            _Equipment.Add(eq);
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                }
                Equipment_CACHED = true;

                return _Equipment;
            }
        }

        public List<TEngineerPlanning> EngineerPlanningsEntriesIncludingDeleted
        {
            get
            {
                if (!EngineerPlanningsEntriesIncludingDeleted_CACHED)
                {
                    // Loaded once by this job's ID and table name; every engineer-related property
                    // in this file works from this cached list through EngineerPlanningsEntries.
                    _EngineerPlanningsEntriesIncludingDeleted = TEngineerPlanning.GetListForForeignItem(this.ID, DatabaseTableName, this);
                    EngineerPlanningsEntriesIncludingDeleted_CACHED = true;
                }
                return _EngineerPlanningsEntriesIncludingDeleted;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CreatedByContactID
        {
            get { return _CreatedByContactID; }
            set
            {
                if (this.propertyChangeChecks(this, _CreatedByContactID, value, "CreatedByContactID"))
                {
                    // The CreatedByUser cache is cleared only when the change is accepted, so the
                    // name is looked up again for the new contact.
                    _CreatedByContactID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    CreatedByUser_CACHED = false;
                }
            }
        }

        [GarroraReportOptions(true, false, "Created by")]
        public string CreatedByUser
        {
            get
            {
                // Computed once per cache cycle; if every lookup fails the empty string is cached.
                if (!CreatedByUser_CACHED)
                {
                    _CreatedByUser = "";
                    try
                    {
                        TContact tc = new TContact(_CreatedByContactID, TBase.eReadOptions.Archived);
                        // A contact with a blank name falls back to the user name of AddedUserID;
                        // a contact that cannot be read raises RecordNotFoundException, which is
                        // caught by the outer handler, so that fallback is skipped and the result
                        // stays empty.
                        if (string.IsNullOrEmpty(tc.FullName))
                        {
                            if (this.AddedUserID > 0)
                            {
                                try
                                {
                                    TUser user = new TUser(this.AddedUserID, TBase.eReadOptions.Archived);
                                    if (user != null) _CreatedByUser = user.UserName;
                                }
                                catch (RecordNotFoundException) { }
                            }
                        }
                        else
                            _CreatedByUser = tc.FullName;
                    }
                    catch (RecordNotFoundException) { }
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        /// <summary>
        /// Get the action lists for this object
        /// </summary>
        public List<TActionList> ActionLists
        {
            get
            {
                if (!ActionLists_CACHED)
                {
                    // Fetched once by table name and this job's ID, then returned from the cache
                    // until ActionLists_CACHED is cleared.
                    _ActionLists = TActionList.GetList(DatabaseTableName, this.ID, this, false);
                    ActionLists_CACHED = true;
                }
                return _ActionLists;
            }
        }

        /// <summary>
        /// Join the invoice number to the job to attach info
        /// </summary>
        [Garrora.Attributes.ObjectTree("Invoice Number", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        [GarroraReportOptions(true, false, "Inv No")]
        public string InvoiceNumber
        {
            get
            {
                string invoiceNo = "";
                // One invoice shows its full number and several show a count in brackets such as
                // "(x2)", unlike the bare "x2" used for equipment; none gives an empty string.
                if (this.Invoices.Count == 1)
                    invoiceNo = this.Invoices[0].FullInvoiceNumber;
                else if (this.Invoices.Count > 1)
                    invoiceNo = "(x" + this.Invoices.Count.ToString() + ")";

                return invoiceNo;
            }
        }

        /// <summary>
        /// Join the Quote number to the job to attach info 
        /// </summary>
        [Garrora.Attributes.ObjectTree("Quote Number", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        [GarroraReportOptions(true, false, "Quote No")]
        public string QuoteNumber
        {
            get
            {
                string quoteNo = "";
                // Same rule as InvoiceNumber: one quote shows its full number, several show
                // "(xN)".
                if (this.Quotes.Count == 1)
                    quoteNo = this.Quotes[0].FullQuoteNumber;
                else if (this.Quotes.Count > 1)
                    quoteNo = "(x" + this.Quotes.Count.ToString() + ")";

                return quoteNo;
            }
        }

        /// <summary>
        /// Whether any invoice of the job is unpaid
        /// </summary>
        [Garrora.Attributes.ObjectTree("Unpaid Invoice/s", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2 | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event)]
        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        public bool UnpaidInvoices
        {
            get
            {
                // Returns true at the first invoice not marked Paid; a null list or one where
                // every invoice is paid gives false.
                if (this.Invoices != null)
                {
                    foreach (TInvoice inv in this.Invoices)
                    {
                        if (!inv.Paid)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
