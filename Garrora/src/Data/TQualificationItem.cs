/*
 * Holds one qualification record for a contact or company owner, identified by ForeignTable and
 * ForeignID, with its validity dates, training dates, training provider and reminder settings.
 * Rows are read through the TBase constructor or GetListSQL, which call LoadDataSpecific, and are
 * written by UpdateSpecific, which saves changed reminder link containers, then the item's own
 * columns, then documents, and last recalculates reminders. Related objects such as Qualification,
 * QualificationLevel and the companies are loaded lazily and kept behind public _CACHED flags; the
 * ID setters clear the matching flag. Setting QualificationID or QualificationLevelID fills in
 * missing start dates and derives end dates through ApplyDates. Date and reminder setters raise
 * TriggerReminderCalc, and UpdateSpecific consumes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Garrora.Interfaces;
using System.Text;
using Core;
using Core.Exceptions;
using TSuperBase = Garrora.Data.TBase;
namespace Garrora.Data
{
    /// <summary>
    /// Besides the persisted columns, it provides the document lists for IHasDocuments and the
    /// subject and message text for reminder notifications through GetSubject and GetMessage.
    /// </summary>
    public class TQualificationItem : TBase, IHasDocuments, Garrora.Interfaces.IHasReminderNotificationDescriptor
    {
        /// <summary>
        /// The lazy getters treat any value of 0 or less as "no qualification", so no read is
        /// attempted for it.
        /// </summary>
        private int _QualificationID;

        /// <summary>
        /// Selects a level; the QualificationLevel getter resolves it from the parent
        /// qualification's Levels first, then from the database.
        /// </summary>
        private int _QualificationLevelID;
        /// <summary>
        /// A value of 0 or less means no training provider, and TrainingCompany then returns null.
        /// </summary>
        private int _TrainingCompanyID;

        /// <summary>
        /// Paired with _ForeignTable; together they point at the owning contact or company row.
        /// </summary>
        private int _ForeignID;
        /// <summary>
        /// Compared with TContact.DatabaseTableName and TCompany.DatabaseTableName using ordinary
        /// case-sensitive string equality, so any other spelling counts as Unknown.
        /// </summary>
        private string _ForeignTable;
        private  DateTime? _ValidFrom = null;
        private DateTime? _ValidTo = null;
        private DateTime? _TrainingFrom = null;
        private DateTime? _TrainingTo = null;
        /// <summary>
        /// A stored date entered for the item, separate from NextTrainingDueDate, which is
        /// calculated from TrainingFrom and a frequency.
        /// </summary>
        private DateTime? _NextTrainingDate = null;
        private string _TrainingReference;
        private TCompany _Company;
        /// <summary>
        /// Set once the Company getter has tried a lookup, even when the result is null; clearing
        /// it makes the next read look the company up again.
        /// </summary>
        public bool Company_CACHED;
        /// <summary>
        /// Holds the contact's FullName or the company's DisplayName once DisplayValue has read it.
        /// </summary>
        private string _DisplayValue;

        /// <summary>
        /// Only set after a successful lookup, so a failed or unknown-table lookup is tried again
        /// on every read.
        /// </summary>
        [GarroraCacheFlag]
        public bool DisplayValue_CACHED;

        /// <summary>
        /// Only set when a positive TrainingCompanyID was loaded; with no ID the getter returns
        /// null without setting it.
        /// </summary>
        [GarroraCacheFlag]
        public bool TrainingCompany_CACHED;

        /// <summary>
        /// Filled by the TrainingCompany getter, which reads the company with
        /// eReadOptions.Archived.
        /// </summary>
        private TCompany _TrainingCompany = null;
        private TQualification _Qualification;

        /// <summary>
        /// Cleared by the QualificationID setter; set after any lookup, including one that found
        /// nothing.
        /// </summary>
        [GarroraCacheFlag]
        public bool Qualficiation_CACHED;

        private TQualificationLevel _QualificationLevel = null;

        /// <summary>
        /// Cleared by the QualificationLevelID setter; set after any lookup, so a missing level
        /// stays cached as null.
        /// </summary>
        [GarroraCacheFlag]
        public bool QualficiationLevel_CACHED;





        /// <summary>
        /// Caches the owning contact or company for ParentDescription; null means not loaded yet,
        /// so a failed lookup is repeated on each read. The ForeignTable and ForeignID setters
        /// leave it as it is.
        /// </summary>
        private TBase basething = null;
        /// <summary>
        /// Raised by the date and reminder setters and by changed reminder link containers;
        /// UpdateSpecific clears it and recalculates reminders only while it is true.
        /// </summary>
        public bool TriggerReminderCalc = false;

        /// <summary>
        /// Both statics are read from TConst.ObjectMetadata once, when the type is first
        /// initialised, and are returned by the two overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQualificationItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TQualificationItem)].FriendlyName;

        /// <summary>
        /// The numeric values are fixed; UserObjectType derives the value from ForeignTable and it
        /// is not stored.
        /// </summary>
        public enum eUserObjectType : int
        {
            Unknown = 0,
            Contact = 1,
            Company = 2,
        }

        /// <summary>
        /// Supplies the base class with the friendly name held in the static field.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return TQualificationItem.FriendlyName;
            }
        }

        /// <summary>
        /// Supplies the base class with the table name used for this type's rows.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TQualificationItem.DatabaseTableName;
            }
        }
        /// <summary>
        /// Builds the label for the next training due date and appends the frequency that
        /// NextTrainingDueDate would use. For example, a level with TrainingCourseFrequencyLength 6
        /// in Months gives "Next Training Due (frequency : every 6 months)".
        /// </summary>
        public string NextTrainingDueAdvice
        {
            get
            {
                StringBuilder retstr = new StringBuilder();
                retstr.Append("Next Training Due");
                IQualificationDates xx = null;

                // A frequency is only looked for once TrainingFrom is set, matching
                // NextTrainingDueDate, which cannot compute a date without it.
                if (this.TrainingFrom.HasValue)
                {
                    // The level is checked before the qualification and wins whenever its
                    // frequency length is above zero; the qualification is only a fallback.
                    if (this.QualificationLevel != null && this.QualificationLevel.TrainingCourseFrequencyLength > 0)
                        xx = this.QualificationLevel;
                    else if (this.Qualification != null && this.Qualification.TrainingCourseFrequencyLength > 0)
                        xx = Qualification;
                }

                // A frequency period other than Months or Years adds nothing, and the label stays
                // "Next Training Due".
                if (xx != null)
                {
                    if (xx.TrainingCourseFrequencyPeriod == TQualification.eTrainingFrequency.Months)
                    {
                        retstr.Append(" (frequency : every " + xx.TrainingCourseFrequencyLength.ToString() + " months)");
                    }

                    else
                    {
                        if (xx.TrainingCourseFrequencyPeriod == TQualification.eTrainingFrequency.Years)
                        {
                            retstr.Append(" (frequency : every " + xx.TrainingCourseFrequencyLength.ToString() + " years)");
                        }
                    }
                }


                return retstr.ToString();
            }
        }
        /// <summary>
        /// Formats NextTrainingDueDate with the "d" short date pattern of the current culture, or
        /// returns an empty string when no due date can be calculated.
        /// </summary>
        public string NextTrainingDueDateFormatted
        {
            get
            {
                if (!this.NextTrainingDueDate.HasValue)
                    return "";
                else
                    return this.NextTrainingDueDate.Value.ToString("d");
            }
        }

        /// <summary>
        /// Calculates the next due date from TrainingFrom using the level's training frequency when
        /// its length is positive, otherwise the qualification's. For example, with a level length
        /// of 0 and a qualification length of 12, the qualification's length and period are passed
        /// to TQualification.TrainingFrequency_CalcNextDate.
        /// </summary>
        public DateTime? NextTrainingDueDate
        {
            get
            {
                IQualificationDates xx = null;

                if (this.TrainingFrom.HasValue)
                {
                    if (this.QualificationLevel != null && this.QualificationLevel.TrainingCourseFrequencyLength > 0)
                        xx = this.QualificationLevel;
                    else if (this.TrainingFrom.HasValue && this.Qualification != null && this.Qualification.TrainingCourseFrequencyLength > 0)
                        xx = Qualification;
                }

                // Returns null when TrainingFrom is empty or when neither the level nor the
                // qualification has a positive frequency length.
                if (xx == null)
                    return null;
                return TQualification.TrainingFrequency_CalcNextDate(this.TrainingFrom.Value,
                    xx.TrainingCourseFrequencyLength, xx.TrainingCourseFrequencyPeriod);
            }
        }

        /// <summary>
        /// The setter pattern used throughout this class: propertyChangeChecks decides whether the
        /// value is applied, and afterPropertyChanged receives MethodBase.GetCurrentMethod().Name,
        /// which inside a setter is the accessor name, such as "set_NextTrainingDate".
        /// </summary>
        public DateTime? NextTrainingDate
        {
            get { return _NextTrainingDate; }
            set
            {
                if (this.propertyChangeChecks(this, _NextTrainingDate, value, nameof(NextTrainingDate)))
                {
                    _NextTrainingDate = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // This date feeds TrainingActualDateReminderStartDate and the training-actual
                    // reminder message, so a change flags a reminder recalculation at the next
                    // save.
                    TriggerReminderCalc = true;
                }
            }
        }
    
   
        /// <summary>
        /// A free-text reference; unlike the date setters, changing it does not flag a reminder
        /// recalculation.
        /// </summary>
        public string TrainingReference
        {
            get { return _TrainingReference; }
            set
            {
                if (this.propertyChangeChecks(this, _TrainingReference, value, nameof(TrainingReference)))
                {
                    _TrainingReference = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                 }
            }
        }


        /// <summary>
        /// Works out the owner kind from ForeignTable alone; a null or unrecognised table name
        /// gives Unknown.
        /// </summary>
        public eUserObjectType UserObjectType
        {
            get
            {
                if (ForeignTable == TContact.DatabaseTableName)
                    return TQualificationItem.eUserObjectType.Contact;
                if (ForeignTable == TCompany.DatabaseTableName)
                    return TQualificationItem.eUserObjectType.Company;



                return TQualificationItem.eUserObjectType.Unknown;
            }

        }

        /// <summary>
        /// Maps the owner kind to report text: Contact shows as "Engineer", Company as "Supplier",
        /// and anything else as "Unknown".
        /// </summary>
        [GarroraReportOptions(true, false, "Type")]
        public string UserObjectTypeFriendly
        {
            get
            {
                switch (this.UserObjectType)
                {
                    case eUserObjectType.Contact:
                        return "Engineer";
                    case eUserObjectType.Company:
                        return "Supplier";
                    default:
                        return "Unknown";

                }

            }

        }



        /// <summary>
        /// ValidTo drives Expired, ExpiryReminderStartDate and the valid-date reminder text, and
        /// ApplyDates overwrites it when a validity length is available.
        /// </summary>
        [GarroraReportOptions(true, false, "Valid To")]
        public  DateTime? ValidTo
        {
            get { return _ValidTo; }
            set
            {


                if (this.propertyChangeChecks(this, _ValidTo, value, nameof(ValidTo)))
                {
                    _ValidTo = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Changes to any of the four date fields flag a reminder recalculation for the
                    // next UpdateSpecific.
                    TriggerReminderCalc = true;
                 }
            }
        }

        /// <summary>
        /// ApplyDates fills ValidFrom with today when it is empty and then derives ValidTo from it.
        /// </summary>
        [GarroraReportOptions(true, false, "Valid From")]
        public  DateTime?  ValidFrom
        {
            get { return _ValidFrom; }
            set
            {
                if (this.propertyChangeChecks(this, _ValidFrom, value, nameof(ValidFrom)))
                {
                    _ValidFrom = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;

                }
            }
        }
        /// <summary>
        /// ApplyDates overwrites TrainingTo from TrainingFrom when the qualification or level has a
        /// positive training duration.
        /// </summary>
        [GarroraReportOptions(true, false, "Training To")]
        public DateTime? TrainingTo
        {
            get { return _TrainingTo; }
            set
            {
                if (this.propertyChangeChecks(this, _TrainingTo, value, nameof(TrainingTo)))
                {
                    _TrainingTo = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;

                }
            }
        }

        /// <summary>
        /// Base date for NextTrainingDueDate; without it no due date, due reminder start date or
        /// duration check can be worked out.
        /// </summary>
        [GarroraReportOptions(true, false, "Training From")]
        public DateTime? TrainingFrom
        {
            get { return _TrainingFrom; }
            set
            {
                if (this.propertyChangeChecks(this, _TrainingFrom, value, nameof(TrainingFrom)))
                {
                    _TrainingFrom = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;

                }
            }
        }



        /// <summary>
        /// Loads the owning company only when ForeignTable is the company table, using
        /// eReadOptions.Any_USE_WITH_CARE; for any other owner it caches null.
        /// </summary>
        public TCompany Company
        {
            get
            {
                if (!Company_CACHED)
                {
                    _Company = null;
                    if (this.ForeignTable == TCompany.DatabaseTableName)
                    {
                        try
                        {
                            // A RecordNotFoundException is swallowed, so a missing company is
                            // cached as null; other exceptions from the constructor reach the
                            // caller and leave the flag unset.
                            this._Company = new TCompany(this.ForeignID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException r)
                        {

                        }

                    }
                    Company_CACHED = true;
                }
                return _Company;
            }
        }

        /// <summary>
        /// Resolves the owner's display text: a contact's FullName or a company's DisplayName, both
        /// read with eReadOptions.Active. Any exception is swallowed and the previous
        /// _DisplayValue, initially null, is returned uncached.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (!DisplayValue_CACHED)
                {
                    // For an owner table that is neither contact nor company, the getter returns
                    // null and never sets the cache flag.
                    if (ForeignTable == TContact.DatabaseTableName)
                    {


                        try
                        {

                            TContact cx = new TContact(ForeignID, eReadOptions.Active);

                            _DisplayValue = cx.FullName;
                            DisplayValue_CACHED = true;
                        }
                        catch (Exception ex)
                        {


                        }

                    }


                    else if (ForeignTable == TCompany.DatabaseTableName)
                    {



                        try
                        {

                            TCompany cx = new TCompany(ForeignID, eReadOptions.Active);

                            _DisplayValue = cx.DisplayName;
                            DisplayValue_CACHED = true;
                        }
                        catch (Exception ex)
                        {


                        }


                    }



                }
                return _DisplayValue;
            }
        }


        /// <summary>
        /// Returns an empty string rather than null when there is no training provider.
        /// </summary>
        [GarroraReportOptions(true, false, "Training Provider")]
        public string TrainingCompanyName
        {

            get
            {
                if (TrainingCompany != null)
                    return this.TrainingCompany.DisplayName;
                else
                    return "";
            }
            
        }
        /// <summary>
        /// Reads the provider with eReadOptions.Archived; unlike the Qualification getter,
        /// exceptions from the TCompany constructor are not caught here.
        /// </summary>
        public TCompany TrainingCompany
        {
            get
            {
                if (!TrainingCompany_CACHED)
                {
                    _TrainingCompany = null;
                    // With an ID of 0 or less, null is returned and the flag stays false, so the
                    // check is repeated on each read.
                    if (_TrainingCompanyID > 0)
                    {
                        //unrestricted

                        _TrainingCompany = new TCompany(_TrainingCompanyID, eReadOptions.Archived);
                        TrainingCompany_CACHED = true;
                    }

                }
                return _TrainingCompany;
            }
        }

        /// <summary>
        /// Loads the qualification with eReadOptions.Archived; a missing record is swallowed and
        /// cached as null until QualificationID changes or the flag is cleared.
        /// </summary>
        public TQualification Qualification
        {
            get
            {
                if (!Qualficiation_CACHED)
                {
                    _Qualification = null;
                    if (_QualificationID > 0)
                    {
                        //unrestricted
                        try
                        {

                            _Qualification = new TQualification(_QualificationID, eReadOptions.Archived);

                        }
                        catch (RecordNotFoundException r)
                        {

                        }

                    }
                    Qualficiation_CACHED = true;
                }
                return _Qualification;
            }
        }

        /// <summary>
        /// This report column and the next two return an empty string when the qualification or
        /// level cannot be resolved.
        /// </summary>
        [GarroraReportOptions(true, true, "Regulation")]
        public string QualificationRegulationDescription
        {
            get
            {
                if (this.Qualification != null)
                    return this.Qualification.RegulationDescription;
                else
                    return "";

            }
        }

        [GarroraReportOptions(true, true, "Qualification Reference")]
        public string QualificationReference
        {
            get
            {
                if (this.Qualification != null)
                    return this.Qualification.Reference;
                else
                    return "";

            }
        }

        [GarroraReportOptions(true, true, "Level/Achievement")]
        public string QualificationLevelDescription
        {
            get
            {
                if (this.QualificationLevel != null)
                    return this.QualificationLevel.Description;
                else
                    return "";

            }
        }
        /// <summary>
        /// Resolves the level, first from the parent qualification's in-memory Levels when
        /// ParentObject is a TQualification, otherwise by reading it with eReadOptions.Active.
        /// </summary>
        public TQualificationLevel QualificationLevel
        {
            get
            {
                if (!QualficiationLevel_CACHED)
                {
                    _QualificationLevel = null;

                    if (_QualificationLevelID > 0)
                    {

                        // has to come from qualification
                        if (this.ParentObject is TQualification)
                        {
                            // ParentObject is a TQualification when the item was loaded through
                            // GetList with a parent, so its already loaded level instance is
                            // reused instead of a separate read.
                            _QualificationLevel = ((this.ParentObject as TQualification).Levels.Find(o => o.ID == _QualificationLevelID));
                        }

                        // if not found in qualification (eg customer level)
                        if (_QualificationLevel == null)
                        {

                            try
                            {
                                _QualificationLevel = new TQualificationLevel(_QualificationLevelID, eReadOptions.Active);
                            }
                            catch (RecordNotFoundException r)
                            {

                            }
                        }




                    }
                    QualficiationLevel_CACHED = true;
                }
                return _QualificationLevel;
            }
        }

        /// <summary>
        /// Returns the owner's CompanyName for a company or FullName for a contact, or an empty
        /// string when the lookup fails or the owner is of another type.
        /// </summary>
        public string ParentDescription
        {
            get
            {
                if (this.basething == null)
                {
                    try
                    {
                        // Only RecordNotFoundException is swallowed here; basething stays null and
                        // the lookup is repeated on the next read.
                        basething = Utils.ObjectFromTable(this.ForeignTable, this.ForeignID, eReadOptions.Active);
                    }
                    catch (RecordNotFoundException r)
                    {

                    }

                }

                string xx = "";
                if (this.basething != null)
                {
                    if (this.basething is TCompany)
                        xx = (this.basething as TCompany).CompanyName;
                    if (this.basething is TContact)
                        xx = (this.basething as TContact).FullName;
                }



                return xx;

            }
        }

        /// <summary>
        /// Compares date parts only: a ValidTo of yesterday gives true, today gives false, and an
        /// empty ValidTo is never treated as expired.
        /// </summary>
        [GarroraReportOptions(true, false, "Expired")]
        public bool Expired
        {
            get
            {

                if (this.ValidTo.HasValue)
                {
                    if (ValidTo.Value.Date < DateTime.Today.Date)
                        return true;

                }

                return false;
            }
        }

        /// <summary>
        /// Changing ForeignTable or ForeignID leaves the cached Company and DisplayValue in place,
        /// so values read before the change are still returned until their flags are cleared.
        /// </summary>
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (this.propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
                {
                    _ForeignTable = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }



        /// <summary>
        /// Changing the qualification clears its cache and then reads the new qualification at
        /// once, because its Levels decide whether dates are derived here.
        /// </summary>
        public int QualificationID
        {
            get { return _QualificationID; }
            set
            {
                if (this.propertyChangeChecks(this, _QualificationID, value, nameof(QualificationID)))
                {
                    _QualificationID = value;

                    // The flag must be cleared before the Qualification getter below is used;
                    // otherwise the getter would return the previously cached qualification.
                    Qualficiation_CACHED = false;

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Dates are only derived here when the qualification has no levels, using the
                    // qualification's own lengths.
                    if (this.Qualification != null)
                    {
                        if (this.Qualification.Levels.Count == 0)
                        {
                            this.ApplyDates(this.Qualification);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills empty TrainingFrom and ValidFrom with today, then overwrites TrainingTo and
        /// ValidTo with end dates calculated from the given durations. Existing start dates are
        /// kept, and an end date is left untouched when its length is 0 or less. All writes go
        /// through the setters, so change tracking applies and TriggerReminderCalc is raised.
        /// </summary>
        private void ApplyDates(IQualificationDates thingWithDates)
        {
            if (!this.TrainingFrom.HasValue)
                this.TrainingFrom = DateTime.Today.Date;

            if (!this.ValidFrom.HasValue)
                this.ValidFrom = DateTime.Today.Date;

            // A null source still applies the today defaults above; only the end-date calculations
            // are skipped.
            if (thingWithDates != null)
            {
                if (thingWithDates.TrainingCourseDurationLength > 0)
                {
                    // For example, with TrainingFrom already set and a duration length of 0,
                    // TrainingTo keeps its value; with a positive length,
                    // TrainingDurationPeriod_CalcEndDate replaces it.
                    if (this.TrainingFrom.HasValue)
                        this.TrainingTo = TQualification.TrainingDurationPeriod_CalcEndDate(this.TrainingFrom.Value, thingWithDates.TrainingCourseDurationLength, thingWithDates.TrainingCourseDurationPeriod);

                }
                if (thingWithDates.ValidityLength > 0)
                {
                    if (this.ValidFrom.HasValue)
                        this.ValidTo = TQualification.ValidityPeriod_CalcEndDate(this.ValidFrom.Value, thingWithDates.ValidityLength, thingWithDates.ValidityPeriod);

                }




            }
        }
        /// <summary>
        /// True when TrainingTo does not match the end date calculated from TrainingFrom and the
        /// level's duration, or the qualification's duration when no level resolves. Empty start or
        /// end dates give false.
        /// </summary>
        public bool TrainingDurationDateRangeInConsistentWithQualificationOrLevel
        {
            get
            {
                bool hasissue = false;
                if (this.TrainingFrom.HasValue)
                {
                    // The branch is chosen by whether a level exists, not by its length: a level
                    // whose duration length is 0 gives false, and the qualification is not checked
                    // in that case.
                    if (this.TrainingTo.HasValue && this.QualificationLevel != null)
                    {
                        // check this  as more specific
                        if (this.QualificationLevel.TrainingCourseDurationLength > 0)
                        {
                            DateTime calced = TQualification.TrainingDurationPeriod_CalcEndDate(
                                this.TrainingFrom.Value,
                                this.QualificationLevel.TrainingCourseDurationLength,
                                this.QualificationLevel.TrainingCourseDurationPeriod);
                            // Only date parts are compared, so a time of day on TrainingTo does
                            // not count as a mismatch.
                            hasissue = (calced.Date != this.TrainingTo.Value.Date);

                        }

                    }


                    else if (this.TrainingTo.HasValue)
                    {
                        if (this.Qualification != null && this.Qualification.TrainingCourseDurationLength > 0)
                        {
                            DateTime calced = TQualification.TrainingDurationPeriod_CalcEndDate(
                                this.TrainingFrom.Value,
                                this.Qualification.TrainingCourseDurationLength,
                                this.Qualification.TrainingCourseDurationPeriod);
                            hasissue = (calced.Date != this.TrainingTo.Value.Date);

                        }

                    }

                }
                return hasissue;
            }
        }




        /// <summary>
        /// Same check as the training duration one, applied to ValidFrom, ValidTo and the validity
        /// length and period of the level, or of the qualification when no level resolves.
        /// </summary>
        public bool ValidDateRangeInConsistentWithQualificationOrLevel
        {
            get
            {
                bool hasissue = false;
                if (this.ValidFrom.HasValue)
                {
                    // As above, a resolved level whose ValidityLength is 0 gives false, and the
                    // qualification's validity length is not consulted.
                    if (this.ValidTo.HasValue && this.QualificationLevel != null)
                    {
                        // check this as more specific
                        if (this.QualificationLevel.ValidityLength > 0)
                        {
                            DateTime calced = TQualification.ValidityPeriod_CalcEndDate(
                                this.ValidFrom.Value,
                                this.QualificationLevel.ValidityLength,
                                this.QualificationLevel.ValidityPeriod);
                            hasissue = (calced.Date != this.ValidTo.Value.Date);

                        }

                    }


                    else if (this.ValidTo.HasValue)
                    {
                        if (this.Qualification != null && this.Qualification.ValidityLength > 0)
                        {
                            DateTime calced = TQualification.ValidityPeriod_CalcEndDate(
                                this.ValidFrom.Value,
                                this.Qualification.ValidityLength,
                                this.Qualification.ValidityPeriod);
                            hasissue = (calced.Date != this.ValidTo.Value.Date);

                        }

                    }

                }
                return hasissue;
            }
        }
        /// <summary>
        /// Changing the level clears its cache, resolves the new level at once and, when one is
        /// found, applies its dates. Even with zero lengths, ApplyDates still fills empty start
        /// dates with today.
        /// </summary>
        public int QualificationLevelID
        {
            get { return _QualificationLevelID; }
            set
            {
                if (this.propertyChangeChecks(this, _QualificationLevelID, value, nameof(QualificationLevelID)))
                {
                    _QualificationLevelID = value;
                    QualficiationLevel_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    if (this.QualificationLevel != null)
                    {
                        this.ApplyDates(this.QualificationLevel);

                    }




                }

            }
        }

        /// <summary>
        /// The ForeignID setter likewise leaves the Company, DisplayValue and ParentDescription
        /// caches untouched.
        /// </summary>
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (this.propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
                {
                    _ForeignID = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Clearing the flag makes the next TrainingCompany or TrainingCompanyName read load the
        /// new provider.
        /// </summary>
        public int TrainingCompanyID
        {
            get { return _TrainingCompanyID; }
            set
            {
                if (this.propertyChangeChecks(this, _TrainingCompanyID, value, nameof(TrainingCompanyID)))
                {
                    _TrainingCompanyID = value;
                    TrainingCompany_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Creates an unsaved item with ID -1; the other constructor skips the database read for
        /// it.
        /// </summary>
        public TQualificationItem() : this(-1, eReadOptions.none)
        {


        }
        /// <summary>
        /// Sets the base class's _keepHistory to false, then reads the row only when ItemID is
        /// positive, using the given read option through the base constructor.
        /// </summary>
        public TQualificationItem(int ItemID, eReadOptions opt) :
            base(ItemID, opt)
        {
            _keepHistory = false;



            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }

        /// <summary>
        /// Builds a query with no where clause at all, so every row of the table is loaded.
        /// </summary>
        public static List<TQualificationItem> GetList()
        {
            return GetListSQL(Sql.Format("select * from {0} ",TQualificationItem.DatabaseTableName));
        }


        /// <summary>
        /// The parent object, when given, becomes each item's ParentObject, which lets
        /// QualificationLevel find levels in the parent's Levels list without reading them again.
        /// </summary>
        public static List<TQualificationItem> GetList(int qualificationID, TBase parentObject=null)
        {
            return GetListSQL(Sql.Format("select * from {0} where QualificationID = {1} {!dad}",
                TQualificationItem.DatabaseTableName, qualificationID   ), parentObject);
        }
        /// <summary>
        /// Loads the items of one owner. The table name is placed inside quotes in the SQL text
        /// produced by Sql.Format.
        /// </summary>
        public static List<TQualificationItem> GetList(string foriengTable, int foreignID)
        {
            return GetListSQL(Sql.Format("select * from {0} where ForeignID={1} and ForeignTable='{2}' {!dad}",
                TQualificationItem.DatabaseTableName, foreignID, foriengTable));
        }

        /// <summary>
        /// Returns the item with the latest DateAdded for this qualification and owner, or null
        /// when none exist.
        /// </summary>
        public static TQualificationItem GetLatest(int qualificationid, string foriengTable, int foreignID)
        {
            List<TQualificationItem> xx = GetListSQL(Sql.Format("select * from {0} where ForeignID={1} and ForeignTable='{2}' and QualificationID={3} {!dad}",
                TQualificationItem.DatabaseTableName, foreignID, foriengTable,qualificationid));
            if (xx.Count > 0)
            {
                // Sorting ascending and taking the last entry picks the greatest DateAdded;
                // List.Sort is not stable, so among equal DateAdded values any one of them may be
                // returned.
                xx.Sort((a, b) => { return a.DateAdded.CompareTo(b.DateAdded); });
                return xx[xx.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Shared loader behind all the GetList variants: it opens a reader with GetListStart,
        /// builds one item per row through LoadData, and always releases the reader with
        /// GetListEnd.
        /// </summary>
        internal static List<TQualificationItem> GetListSQL(string sqlText, TBase parentObject=null)
        {
            TQualificationItem b = new TQualificationItem();
            List<TQualificationItem> a = new List<TQualificationItem>();

            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            int maxNumRecords = -1;
            try
            {
                container = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list; the finally block still runs GetListEnd on
                // the way out.
                if (container.dataReader == null)
                {

                    return a;

                }

                int intCount = 0;
                while (container.dataReader.Read())
                {
                    intCount++;
                    b = new TQualificationItem();
                    // ParentObject is set on every row before loading, so later QualificationLevel
                    // reads can search the parent's Levels.
                    b.ParentObject = parentObject;
                    b.LoadData(container.dataReader);

                    a.Add(b);

                    // maxNumRecords stays at -1, so this cap never applies and every row is read.
                    if (maxNumRecords >= 0)
                    {
                        if (intCount >= maxNumRecords)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(container);
            }
            return a;
        }


        /// <summary>
        /// Tells the base class to use eDeleteMethod.Archive when this item is deleted.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// The order matters: link containers are saved first so that their IDs can be written into
        /// this item's columns, documents come after DoUpdate has assigned this.ID, and reminders
        /// are recalculated last against the saved row.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList updates = new System.Collections.ArrayList();
            int newVersionNumber = this.VersionNumber;


            // The private field is only non-null after the container getter or setter has been
            // used, so untouched containers are skipped; a loaded one is saved only when something
            // in it changed.
            if (_QualificationValidUserObjectInterestLinkContainer != null && _QualificationValidUserObjectInterestLinkContainer.SomethingChangedDeep)
            {
                this.TriggerReminderCalc = true;
                // An unsaved container is added first to obtain an ID, which is then stored in
                // this item's ContainerID property and written out with the columns below.
                if (_QualificationValidUserObjectInterestLinkContainer.ID <= 0) _QualificationValidUserObjectInterestLinkContainer.Add();
                this.QualificationValidUserObjectInterestLinkContainerID = _QualificationValidUserObjectInterestLinkContainer.ID;
                _QualificationValidUserObjectInterestLinkContainer.ForeignID = this.ID;
                _QualificationValidUserObjectInterestLinkContainer.ForeignTable = TQualificationItem.DatabaseTableName;
                _QualificationValidUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Qualification_VALID;
                _QualificationValidUserObjectInterestLinkContainer.Update();
            }
            // Same save sequence for the training-actual-date container, tagged with
            // Qualification_TRAINING_ACTUAL.
            if (_QualificationTrainingActualDateUserObjectInterestLinkContainer != null && _QualificationTrainingActualDateUserObjectInterestLinkContainer.SomethingChangedDeep)
            {
                this.TriggerReminderCalc = true;
                if (_QualificationTrainingActualDateUserObjectInterestLinkContainer.ID <= 0) _QualificationTrainingActualDateUserObjectInterestLinkContainer.Add();
                this.QualificationTrainingActualDateUserObjectInterestLinkContainerID = _QualificationTrainingActualDateUserObjectInterestLinkContainer.ID;
                _QualificationTrainingActualDateUserObjectInterestLinkContainer.ForeignID = this.ID;
                _QualificationTrainingActualDateUserObjectInterestLinkContainer.ForeignTable = TQualificationItem.DatabaseTableName;
                _QualificationTrainingActualDateUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_ACTUAL;
                _QualificationTrainingActualDateUserObjectInterestLinkContainer.Update();
            }
            // Same save sequence for the training-due container, tagged with
            // Qualification_TRAINING_DUE.
            if (_QualificationTrainingDueUserObjectInterestLinkContainer != null && _QualificationTrainingDueUserObjectInterestLinkContainer.SomethingChangedDeep)
            {
                this.TriggerReminderCalc = true;
                if (_QualificationTrainingDueUserObjectInterestLinkContainer.ID <= 0) _QualificationTrainingDueUserObjectInterestLinkContainer.Add();
                this.QualificationTrainingDueUserObjectInterestLinkContainerID = _QualificationTrainingDueUserObjectInterestLinkContainer.ID;
                _QualificationTrainingDueUserObjectInterestLinkContainer.ForeignID = this.ID;
                _QualificationTrainingDueUserObjectInterestLinkContainer.ForeignTable = TQualificationItem.DatabaseTableName;
                _QualificationTrainingDueUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_DUE;
                _QualificationTrainingDueUserObjectInterestLinkContainer.Update();
            }
            // Columns are written only when the item changed or is saved as a draft; their names
            // must match those read in LoadDataSpecific.
            if ((this.SomethingChanged || isDraft))
            {
                updates.Add(new columnInfo("QualificationID", this.QualificationID));
                updates.Add(new columnInfo("QualificationLevelID", this.QualificationLevelID));
                updates.Add(new columnInfo("ForeignID", this.ForeignID));
                updates.Add(new columnInfo("ForeignTable", this.ForeignTable));
                updates.Add(new columnInfo("ValidFrom", this.ValidFrom));
                updates.Add(new columnInfo("ValidTo", this.ValidTo));
                updates.Add(new columnInfo("TrainingFrom", this.TrainingFrom));
                updates.Add(new columnInfo("TrainingTo", this.TrainingTo));
                updates.Add(new columnInfo("TrainingCompanyID", this.TrainingCompanyID));
                updates.Add(new columnInfo("QualificationValidUserObjectInterestLinkContainerID", this.QualificationValidUserObjectInterestLinkContainerID));
                updates.Add(new columnInfo("QualificationTrainingDueUserObjectInterestLinkContainerID", this.QualificationTrainingDueUserObjectInterestLinkContainerID));
                updates.Add(new columnInfo("QualificationTrainingActualDateUserObjectInterestLinkContainerID", this.QualificationTrainingActualDateUserObjectInterestLinkContainerID));
                updates.Add(new columnInfo("EnableExpiryReminder", this.EnableExpiryReminder));
                updates.Add(new columnInfo("ExpiryReminderDays", this.ExpiryReminderDays));
                updates.Add(new columnInfo("NextTrainingDate", this.NextTrainingDate));
                updates.Add(new columnInfo("TrainingReference", this.TrainingReference));



                updates.Add(new columnInfo("EnableTrainingActualDateReminder", this.EnableTrainingActualDateReminder));
                updates.Add(new columnInfo("TrainingActualDateReminderDays", this.TrainingActualDateReminderDays));
                updates.Add(new columnInfo("EnableTrainingDueReminder", this.EnableTrainingDueReminder));
                updates.Add(new columnInfo("TrainingDueReminderDays", this.TrainingDueReminderDays));
                // DoUpdate returns the row ID, new for an insert, and hands back the new version
                // number through the ref argument.
                this.ID = DoUpdate(updates, ref newVersionNumber, isDraft);
                this.VersionNumber = newVersionNumber;
            }
            // Only a document list that has been loaded is processed. Changed documents that are
            // not marked deleted are added when new, linked to this item and updated, while saved
            // documents marked deleted in memory are deleted.
            if (this._DocumentsIncludingDeleted != null)
            {
                foreach (TDocument document in this._DocumentsIncludingDeleted)
                {
                    if (document.SomethingChangedDeep && !document.InMemoryDeleted)
                    {
                        if (document.ID <= 0) document.Add();
                        document.ForeignObject = this;
                        document.Update();
                    }
                    // A document marked deleted that was never saved, with an ID of 0 or less, is
                    // simply skipped.
                    if (document.ID > 0 && document.InMemoryDeleted)
                    {
                        document.Delete();
                    }
                }
            }

            // Same add, update and delete handling for the separately cached list without document
            // data.
            if (this._DocumentsNoDataIncludingDeleted   != null)
            {
                foreach (TDocument document in this._DocumentsNoDataIncludingDeleted  )
                {
                    if (document.SomethingChangedDeep && !document.InMemoryDeleted)
                    {
                        if (document.ID <= 0) document.Add();
                        document.ForeignObject = this;
                        document.Update();
                    }
                    if (document.ID > 0 && document.InMemoryDeleted)
                    {
                        document.Delete();
                    }
                }
            }




            // The flag is cleared before the recalculation, and all three reminder kinds are
            // recalculated for this ID; the base class flag
            // AvoidDoingAdditionalProcessingInUpdateSpecific suppresses this step and leaves the
            // flag raised.
            if (this.TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                this.TriggerReminderCalc = false;
                TQualificationItem.RecalculateReminders(this.ID, true, true, true);
            }



        }
        /// <summary>
        /// Static so it can be called with only an ID; each flag selects one TReminder calculation,
        /// all using the general popup reminder interval setting, run in the order expiry, training
        /// actual, training due.
        /// </summary>
        public static void RecalculateReminders(int ID, bool valid, bool trainingdue, bool trainingactual)
        {
            if (valid)
                TReminder.CalculateQualificationExpiryReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID,true);

            if (trainingactual)
                TReminder.CalculateQualificationTrainingActualDateReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID,true);

            if (trainingdue)
                TReminder.CalculateQualificationTrainingDueReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }

        /// <summary>
        /// Assigns the backing fields directly, bypassing the setters, so loading raises no change
        /// tracking, no TriggerReminderCalc and no ApplyDates.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            // Assignments run in order, so when a column is missing, the fields before it are
            // loaded and the rest keep their earlier values.
            try
            {
                _QualificationID = AssignValue(_QualificationID, dr["QualificationID"]);
                _QualificationLevelID = AssignValue(_QualificationLevelID, dr["QualificationLevelID"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _ValidFrom = AssignValue(_ValidFrom, dr["ValidFrom"]);
                _ValidTo = AssignValue(_ValidTo, dr["ValidTo"]);
                _TrainingFrom = AssignValue(_TrainingFrom, dr["TrainingFrom"]);
                _TrainingTo = AssignValue(_TrainingTo, dr["TrainingTo"]);
                _TrainingCompanyID = AssignValue(_TrainingCompanyID, dr["TrainingCompanyID"]);
                _QualificationValidUserObjectInterestLinkContainerID = AssignValue(_QualificationValidUserObjectInterestLinkContainerID, dr["QualificationValidUserObjectInterestLinkContainerID"]);
                _QualificationTrainingDueUserObjectInterestLinkContainerID = AssignValue(_QualificationTrainingDueUserObjectInterestLinkContainerID, dr["QualificationTrainingDueUserObjectInterestLinkContainerID"]);
                _QualificationTrainingActualDateUserObjectInterestLinkContainerID = AssignValue(_QualificationTrainingActualDateUserObjectInterestLinkContainerID, dr["QualificationTrainingActualDateUserObjectInterestLinkContainerID"]);
                _EnableExpiryReminder = AssignValue(_EnableExpiryReminder, dr["EnableExpiryReminder"]);
                _ExpiryReminderDays = AssignValue(_ExpiryReminderDays, dr["ExpiryReminderDays"]);
                _NextTrainingDate = AssignValue(_NextTrainingDate, dr["NextTrainingDate"]);
                _TrainingReference = AssignValue(_TrainingReference, dr["TrainingReference"]);


                _EnableTrainingActualDateReminder = AssignValue(_EnableTrainingActualDateReminder, dr["EnableTrainingActualDateReminder"]);
                _TrainingActualDateReminderDays = AssignValue(_TrainingActualDateReminderDays, dr["TrainingActualDateReminderDays"]);
                _EnableTrainingDueReminder = AssignValue(_EnableTrainingDueReminder, dr["EnableTrainingDueReminder"]);
                _TrainingDueReminderDays = AssignValue(_TrainingDueReminderDays, dr["TrainingDueReminderDays"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column raises IndexOutOfRangeException from the reader, which is
                // reported through MissingColumnError instead of being rethrown.
                MissingColumnError(TQualificationItem.DatabaseTableName, e.Message);
            }
        }

        /// <summary>
        /// SMS messages always get an empty subject; other transports get a subject chosen from the
        /// link container's context, or an empty one when there is no container or the context is
        /// not a qualification one.
        /// </summary>
        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {

            if (transportType != eMessageTransport.SMS)
            {
                if (linkContainer != null)
                {
                    if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_ACTUAL)
                    {
                        return "Actual Training Due Date Reminder";
                    }
                    else if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_DUE)
                    {
                        return "Training Due Date Reminder";
                    }
                    else if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_VALID)
                    {
                        return "Valid Date Reminder";
                    }
                    else
                    {
                        return "";
                    }



                }
            }
            return "";
        }
        /// <summary>
        /// Unlike GetSubject, this ignores the transport type. Each known context reads
        /// Qualification.Title, so the qualification must resolve, and for example the valid
        /// context gives " 'Title' expires on " followed by the short-format ValidTo.
        /// </summary>
        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {

            // The training-actual message shows NextTrainingDate; the training-due message shows
            // the calculated next due date. The valid message shows ValidTo. An empty date leaves
            // the text ending in "on ".
            if (linkContainer != null)
            {
                if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_ACTUAL)
                {
                    return " Training : '" + this.Qualification.Title + "' on " + (this.NextTrainingDate.HasValue ? this.NextTrainingDate.Value.ToString("d") : "");
                }
                else if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_DUE)
                {
                    return " Training due : '" + this.Qualification.Title + "' on " + (this.NextTrainingDueDate.HasValue ? this.NextTrainingDueDate.Value.ToString("d") : "");
                }

                else if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_VALID)
                {
                    return " '" + this.Qualification.Title + "' expires on " + (this.ValidTo.HasValue ? this.ValidTo.Value.ToString("d") : "");
                }
                else
                {
                    return "";
                }



            }
            return "";
        }




        #region IHasDocuments interface members
        /// <summary>
        /// FindAll returns a new list on every read, so adding to it does not attach a document;
        /// additions belong in DocumentsIncludingDeleted, which UpdateSpecific saves.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }

        }

        private List<TDocument> _DocumentsIncludingDeleted;

        [GarroraCacheFlag]
        public bool Documents_CACHED;
        /// <summary>
        /// Loads this item's documents once, including those marked deleted in memory, so
        /// UpdateSpecific can delete them. The setter does not set Documents_CACHED, so an assigned
        /// list is replaced on the next read if the flag is still false.
        /// </summary>
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(this.Documents_CACHED, this._ID, "TQualificationItem.DocumentsIncludingDeleted");

                if (Documents_CACHED) return _DocumentsIncludingDeleted;
                // Uses this._ID and the base table name as the link, so for an unsaved item the
                // lookup runs with the unsaved ID.
                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set { _DocumentsIncludingDeleted = value; }
        }


        /// <summary>
        /// Filters out documents marked deleted in memory and, unlike Documents, also those whose
        /// ArchivedOrDeleted is true.
        /// </summary>
        public List<TDocument> DocumentsNoData
        {
            get
            {
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }

        }

        private List<TDocument> _DocumentsNoDataIncludingDeleted;

        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;
      
        /// <summary>
        /// Cached separately from DocumentsIncludingDeleted and loaded through TDocument.GetList
        /// with an extra false argument; its setter also leaves the cache flag unchanged.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED) return _DocumentsNoDataIncludingDeleted;
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, this._databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set { _DocumentsNoDataIncludingDeleted = value; }
        }



        /// <summary>
        /// Builds a relative, backslash-separated folder path ending in a backslash. For example,
        /// reference "Q1" and ID 42 give QualificationItem\QualificationItem Ref Q1 (42)\, and with
        /// no qualification the reference part is empty.
        /// </summary>
        public string CloudStorageFolderPath
        {
            get
            {
                return String.Format(@"QualificationItem\QualificationItem Ref {0} ({1})\", this.QualificationReference, this.ID);
            }
        }
        #endregion

        #region Reminders
        private bool _EnableExpiryReminder;
        private int _ExpiryReminderDays;
        /// <summary>
        /// Each reminder switch and day count setter raises TriggerReminderCalc, so any change
        /// recalculates reminders on the next save.
        /// </summary>
        public bool EnableExpiryReminder { get { return _EnableExpiryReminder; } set { if (this.propertyChangeChecks(this, _EnableExpiryReminder, value, nameof(EnableExpiryReminder))) { _EnableExpiryReminder = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }
        public int ExpiryReminderDays { get { return _ExpiryReminderDays; } set { if (this.propertyChangeChecks(this, _ExpiryReminderDays, value, nameof(ExpiryReminderDays))) { _ExpiryReminderDays = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }

        private bool _EnableTrainingDueReminder;
        private int _TrainingDueReminderDays;
        public bool EnableTrainingDueReminder { get { return _EnableTrainingDueReminder; } set { if (this.propertyChangeChecks(this, _EnableTrainingDueReminder, value, nameof(EnableTrainingDueReminder))) { _EnableTrainingDueReminder = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }
        public int TrainingDueReminderDays { get { return _TrainingDueReminderDays; } set { if (this.propertyChangeChecks(this, _TrainingDueReminderDays, value, nameof(TrainingDueReminderDays))) { _TrainingDueReminderDays = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }

        private bool _EnableTrainingActualDateReminder;
        private int _TrainingActualDateReminderDays;
        public bool EnableTrainingActualDateReminder { get { return _EnableTrainingActualDateReminder; } set { if (this.propertyChangeChecks(this, _EnableTrainingActualDateReminder, value, nameof(EnableTrainingActualDateReminder))) { _EnableTrainingActualDateReminder = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }
        public int TrainingActualDateReminderDays { get { return _TrainingActualDateReminderDays; } set { if (this.propertyChangeChecks(this, _TrainingActualDateReminderDays, value, nameof(TrainingActualDateReminderDays))) { _TrainingActualDateReminderDays = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                } } }

        /// <summary>
        /// The expiry reminder starts ExpiryReminderDays before ValidTo: a ValidTo on day 30 of a
        /// month with 14 days gives day 16, 0 days gives ValidTo itself, and negative days move the
        /// start after ValidTo.
        /// </summary>
        public DateTime? ExpiryReminderStartDate
        {
            get
            {
                if (ValidTo.HasValue) return ValidTo.Value.AddDays(-ExpiryReminderDays);
                return null;
            }
        }
        /// <summary>
        /// Uses the calculated NextTrainingDueDate, so it is null whenever TrainingFrom or a
        /// positive training frequency is missing.
        /// </summary>
        public DateTime? TrainingNextDueReminderStartDate
        {
            get
            {
                if (this.NextTrainingDueDate.HasValue) return NextTrainingDueDate.Value.AddDays(-TrainingDueReminderDays);
                return null;
            }
        }
        /// <summary>
        /// Based on the stored NextTrainingDate rather than the calculated due date.
        /// </summary>
        public DateTime? TrainingActualDateReminderStartDate
        {
            get
            {
                if (this.NextTrainingDate.HasValue) return NextTrainingDate.Value.AddDays(-TrainingActualDateReminderDays);
                return null;
            }
        }


        #endregion Reminders

        #region Child Tables

        #region  TUserObjectInterestLinkContainer
        /// <summary>
        /// Loaded directly in LoadDataSpecific; the public property below adds change tracking
        /// around it.
        /// </summary>
        private int _QualificationValidUserObjectInterestLinkContainerID { get; set; }
        public int QualificationValidUserObjectInterestLinkContainerID { get { return _QualificationValidUserObjectInterestLinkContainerID; } set { if (this.propertyChangeChecks(this, _QualificationValidUserObjectInterestLinkContainerID, value, nameof(QualificationValidUserObjectInterestLinkContainerID))) { _QualificationValidUserObjectInterestLinkContainerID = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
        private TUserObjectInterestLinkContainer _QualificationValidUserObjectInterestLinkContainer;
        [GarroraCacheFlag]
        public bool QualificationValidUserObjectInterestLinkContainer_CACHED;
        /// <summary>
        /// Never returns null: it reads the saved container with eReadOptions.AnyButDraft when the
        /// ID is positive, otherwise creates a new unsaved one, and in both cases sets ParentObject
        /// to this item. Merely reading it makes the field non-null, but UpdateSpecific saves it
        /// only when something in it changed.
        /// </summary>
        public TUserObjectInterestLinkContainer QualificationValidUserObjectInterestLinkContainer
        {
            get
            {
                if (!QualificationValidUserObjectInterestLinkContainer_CACHED)
                {
                    _QualificationValidUserObjectInterestLinkContainer = null;
                    if (_QualificationValidUserObjectInterestLinkContainerID > 0)
                    {
                        _QualificationValidUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_QualificationValidUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _QualificationValidUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _QualificationValidUserObjectInterestLinkContainer.ParentObject = this;
                    QualificationValidUserObjectInterestLinkContainer_CACHED = true;
                }
                return _QualificationValidUserObjectInterestLinkContainer;
            }
            // The assigned value must not be null, because ParentObject is set on it straight
            // away; the setter does not set the cache flag, so a later read with the flag still
            // false replaces the assigned container.
            set
            {
                _QualificationValidUserObjectInterestLinkContainer = value;
                _QualificationValidUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        private int _QualificationTrainingDueUserObjectInterestLinkContainerID { get; set; }
        public int QualificationTrainingDueUserObjectInterestLinkContainerID { get { return _QualificationTrainingDueUserObjectInterestLinkContainerID; } set { if (this.propertyChangeChecks(this, _QualificationTrainingDueUserObjectInterestLinkContainerID, value, nameof(QualificationTrainingDueUserObjectInterestLinkContainerID))) { _QualificationTrainingDueUserObjectInterestLinkContainerID = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
        private TUserObjectInterestLinkContainer _QualificationTrainingDueUserObjectInterestLinkContainer;
        [GarroraCacheFlag]
        public bool QualificationTrainingDueUserObjectInterestLinkContainer_CACHED;
        /// <summary>
        /// Same lazy load or create pattern for the training-due reminder container.
        /// </summary>
        public TUserObjectInterestLinkContainer QualificationTrainingDueUserObjectInterestLinkContainer
        {
            get
            {
                if (!QualificationTrainingDueUserObjectInterestLinkContainer_CACHED)
                {
                    _QualificationTrainingDueUserObjectInterestLinkContainer = null;
                    if (_QualificationTrainingDueUserObjectInterestLinkContainerID > 0)
                    {
                        _QualificationTrainingDueUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_QualificationTrainingDueUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _QualificationTrainingDueUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _QualificationTrainingDueUserObjectInterestLinkContainer.ParentObject = this;
                    QualificationTrainingDueUserObjectInterestLinkContainer_CACHED = true;
                }
                return _QualificationTrainingDueUserObjectInterestLinkContainer;
            }
            // As with the valid container, a null value fails on the ParentObject assignment, and
            // the cache flag is left as it was.
            set
            {
                _QualificationTrainingDueUserObjectInterestLinkContainer = value;
                _QualificationTrainingDueUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        private int _QualificationTrainingActualDateUserObjectInterestLinkContainerID { get; set; }
        public int QualificationTrainingActualDateUserObjectInterestLinkContainerID { get { return _QualificationTrainingActualDateUserObjectInterestLinkContainerID; } set { if (this.propertyChangeChecks(this, _QualificationTrainingActualDateUserObjectInterestLinkContainerID, value, nameof(QualificationTrainingActualDateUserObjectInterestLinkContainerID))) { _QualificationTrainingActualDateUserObjectInterestLinkContainerID = value; this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
        private TUserObjectInterestLinkContainer _QualificationTrainingActualDateUserObjectInterestLinkContainer;
        [GarroraCacheFlag]
        public bool QualificationTrainingActualDateUserObjectInterestLinkContainer_CACHED;
        /// <summary>
        /// Same lazy load or create pattern for the training-actual-date reminder container.
        /// </summary>
        public TUserObjectInterestLinkContainer QualificationTrainingActualDateUserObjectInterestLinkContainer
        {
            get
            {
                if (!QualificationTrainingActualDateUserObjectInterestLinkContainer_CACHED)
                {
                    _QualificationTrainingActualDateUserObjectInterestLinkContainer = null;
                    if (_QualificationTrainingActualDateUserObjectInterestLinkContainerID > 0)
                    {
                        _QualificationTrainingActualDateUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_QualificationTrainingActualDateUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _QualificationTrainingActualDateUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _QualificationTrainingActualDateUserObjectInterestLinkContainer.ParentObject = this;
                    QualificationTrainingActualDateUserObjectInterestLinkContainer_CACHED = true;
                }
                return _QualificationTrainingActualDateUserObjectInterestLinkContainer;
            }
            // As with the other containers, the value must be non-null, and the cache flag is left
            // unchanged.
            set
            {
                _QualificationTrainingActualDateUserObjectInterestLinkContainer = value;
                _QualificationTrainingActualDateUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        #endregion TUserObjectInterestLinkContainer
        #endregion Child Tables

    }


}
