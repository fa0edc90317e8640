/*
 * Represents one level row under a qualification, holding its description, sort order, validity
 * span, training frequency and duration, and training provider, and stores it through the shared
 * TBase machinery. Each setter runs propertyChangeChecks and then afterPropertyChanged, and that
 * change tracking decides whether UpdateSpecific writes anything. Objects are filled either by the
 * ID constructor calling ReadDatabase or by the static GetList overloads, which build one object
 * per reader row through LoadData. The training provider is loaded lazily from its ID and cached
 * until that ID changes, and deletion is requested as an archive.
 */
using Garrora.Data;
using System;
using Core.Exceptions;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Garrora.Data
{
    public class TQualificationLevel : TBase, Garrora.Interfaces.IQualificationDates
    {
        /// <summary>
        /// Both names come from the shared metadata entry for this type, and the two overrides
        /// below return them so the base class works against the same table and display name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQualificationLevel)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TQualificationLevel)].FriendlyName;
        protected override string GetObjectFriendlyName
        {
            get { return TQualificationLevel.FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return TQualificationLevel.DatabaseTableName; }
        }

        private string _Description;
        private int _QualificationID; //Confusing. The new Level, linked to the Primary ID of a TQualification
        private decimal _Order;

        /// <summary>
        /// Starts at 1 rather than the int default of 0, and the setter never stores a negative.
        /// </summary>
        private int _ValidityLength = 1;

        private TQualification.eValidityPeriod _ValidityPeriod;

        private TQualification.eTrainingFrequency _TrainingCourseFrequencyPeriod;
        private TQualification.eTrainingDuration _TrainingCourseDurationPeriod;
        private int _TrainingCourseFrequencyLength;
        private decimal _TrainingCourseDurationLength;

        private string _TrainingReference;
        private int _TrainingCompanyID = 0;
        /// <summary>
        /// While false, the next read of TrainingCompany fetches the company again; the
        /// TrainingCompanyID setter clears it so a new ID is not masked by the old company.
        /// </summary>
        [GarroraCacheFlag]
        public bool TrainingCompany_CACHED = false;
        private TCompany _TrainingCompany = null;

        public int ValidityLength
        {
            get { return _ValidityLength; }
            set
            {
                // The change check sees the raw value before clamping, so with 0 stored, setting
                // -3 counts as a change and stores 0 again.
                if (propertyChangeChecks(this, _ValidityLength, value))
                {
                    _ValidityLength = value < 0 ? 0 : value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public TQualification.eValidityPeriod ValidityPeriod
        {
            get { return _ValidityPeriod; }
            set { if (propertyChangeChecks(this, _ValidityPeriod, value))
                {
                    _ValidityPeriod = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Training Course Ref")]
        public string TrainingReference
        {
            get { return _TrainingReference; }
            set { if (propertyChangeChecks(this, _TrainingReference, value))
                {
                    _TrainingReference = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int TrainingCompanyID
        {
            get { return _TrainingCompanyID; }
            set
            {
                if (propertyChangeChecks(this, _TrainingCompanyID, value))
                {
                    _TrainingCompanyID = value;
                    // Cleared only after the ID is stored, so the next TrainingCompany read uses
                    // the new ID.
                    TrainingCompany_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Training Provider Website")]
        public string TrainingCompanyURL
        {
            // Returns an empty string rather than null when there is no provider or it has no main
            // address; reading this may trigger the lazy company load.
            get
            {
                if (TrainingCompany != null && TrainingCompany.MainAddress != null)
                {
                    return TrainingCompany.MainAddress.URL;
                }
                else
                {
                    return "";
                }
            }
        }
        [GarroraReportOptions(true, false, "Training Provider")]
        public string TrainingCompanyName
        {
            // Empty string when no provider could be loaded, including an ID of 0 or a company
            // record that was not found.
            get
            {
                if (TrainingCompany != null)
                {
                    return TrainingCompany.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }
        public TCompany TrainingCompany
        {
            // When the cache is stale the old company is dropped first, so an ID of 0 or less
            // yields null; in that case the flag stays false and the ID is checked again on every
            // read.
            get
            {
                if (!TrainingCompany_CACHED)
                {
                    _TrainingCompany = null;
                    if (_TrainingCompanyID > 0)
                    {
                        try
                        {
                            _TrainingCompany = new TCompany(_TrainingCompanyID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                            // nothing to worry about. We deal with this scenario later
                        }
                        // Set even when the lookup threw RecordNotFoundException, so a missing
                        // company is cached as null and is not looked up again until
                        // TrainingCompanyID changes.
                        TrainingCompany_CACHED = true;
                    }
                }
                return _TrainingCompany;
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int QualificationID
        {
            get { return _QualificationID; }
            set
            {
                if (propertyChangeChecks(this, _QualificationID, value))
                {
                    _QualificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public decimal Order
        {
            get { return _Order; }
            set
            {
                if (propertyChangeChecks(this, _Order, value))
                {
                    _Order = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TrainingCourseDurationLength
        {
            get { return _TrainingCourseDurationLength; }
            set
            {
                if (propertyChangeChecks(this, _TrainingCourseDurationLength, value))
                {
                    // Negative durations are clamped to 0; for example -0.5 is stored as 0.
                    _TrainingCourseDurationLength = value < 0 ? 0 : value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int TrainingCourseFrequencyLength
        {
            get { return _TrainingCourseFrequencyLength; }
            set
            {
                if (propertyChangeChecks(this, _TrainingCourseFrequencyLength, value))
                {
                    // Negative frequencies are clamped to 0, as for ValidityLength.
                    _TrainingCourseFrequencyLength = value < 0 ? 0 : value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public TQualification.eTrainingFrequency TrainingCourseFrequencyPeriod
        {
            get { return _TrainingCourseFrequencyPeriod; }
            set { if (propertyChangeChecks(this, _TrainingCourseFrequencyPeriod, value))
                {
                    _TrainingCourseFrequencyPeriod = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public TQualification.eTrainingDuration TrainingCourseDurationPeriod
        {
            get { return _TrainingCourseDurationPeriod; }
            set
            {
                if (propertyChangeChecks(this, _TrainingCourseDurationPeriod, value))
                {
                    _TrainingCourseDurationPeriod = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// An ID of -1 skips the database read and gives a blank, unsaved object.
        /// </summary>
        public TQualificationLevel() : this(-1, eReadOptions.none)
        {

        }
        /// <summary>
        /// History is switched off for this type, and only a positive ID causes a database read.
        /// </summary>
        public TQualificationLevel(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }

        /// <summary>
        /// Writes the fields directly, bypassing propertyChangeChecks and afterPropertyChanged, so
        /// these defaults (every 1 year, lasting 1 day) raise no change notifications.
        /// </summary>
        private void SetDefaults()
        {
            _TrainingCourseFrequencyPeriod = TQualification.eTrainingFrequency.Years;
            _TrainingCourseFrequencyLength = 1;
            _TrainingCourseDurationPeriod = TQualification.eTrainingDuration.Days;
            _TrainingCourseDurationLength = 1;
        }
        /// <summary>
        /// base.Add runs first, so these defaults overwrite whatever the base left in the training
        /// fields of the new object.
        /// </summary>
        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
            SetDefaults();
        }

        
        private TBase _Root; // Needed because by default its base object
        /// <summary>
        /// FindRoot is called on first use and cached; while it returns null it is called again on
        /// every read.
        /// </summary>
        public override TBase Root
        {
            get
            {
                if (_Root == null)
                    _Root = FindRoot(typeof(TQualification));
                return _Root;
            }
        }

        /// <summary>
        /// Returns every row in the table with no parent attached.
        /// </summary>
        public static List<TQualificationLevel> GetList()
        {
            return GetList( Sql.Format("select * from {0} ", TQualificationLevel.DatabaseTableName), null);
        }
        /// <summary>
        /// Filters on QualificationID and sets the given parent on each returned level.
        /// </summary>
        public static List<TQualificationLevel> GetList(int qualificationID, TBase parent)
        {
            return GetList(Sql.Format("select * from {0} WHERE [QualificationID]={1} {!dad}", TQualificationLevel.DatabaseTableName, qualificationID), parent);
        }
        
        /// <summary>
        /// Runs the query through GetListStart and returns an empty list when no reader comes back;
        /// GetListEnd in the finally block runs on that early return as well as after the loop or
        /// an exception.
        /// </summary>
        private static List<TQualificationLevel> GetList(string sqlText, TBase parent)
        {
            TQualificationLevel newO = new TQualificationLevel();
            List<TQualificationLevel> list = new List<TQualificationLevel>();
            DbContainer container = new DbContainer();
            int maximumRecords = -1;

            try
            {
                container = GetListStart(sqlText);

                //--- Bomb out if there is no data
                if (container.dataReader == null)
                    return list;

                int tempCtr = 0;
                while (container.dataReader.Read())
                {
                    tempCtr++;
                    newO = new TQualificationLevel();
                    newO.LoadData(container.dataReader);
                    newO.ParentObject = parent;
                    list.Add(newO);
                    // With maximumRecords at -1 there is no limit; at a value of 5 the loop would
                    // stop after the fifth row.
                    if (maximumRecords >= 0 && tempCtr >= maximumRecords)
                        break;
                }
            }
            finally
            {
                GetListEnd(container);
            }

            return list;

        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        /// <summary>
        /// Nothing is written unless a property changed or a draft is being saved; previousID is
        /// not used here.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList fields = new ArrayList();
            int tempVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                // The column names must match the table's columns, and the enum values are passed
                // as enums for DoUpdate to convert.
                fields.Add(new columnInfo("Description", Description));
                fields.Add(new columnInfo("QualificationID", QualificationID));
                fields.Add(new columnInfo("Order", Order));
                fields.Add(new columnInfo("TrainingCourseDurationLength", TrainingCourseDurationLength));
                fields.Add(new columnInfo("TrainingCourseDurationPeriod", TrainingCourseDurationPeriod));
                fields.Add(new columnInfo("TrainingCourseFrequencyLength", TrainingCourseFrequencyLength));
                fields.Add(new columnInfo("TrainingCourseFrequencyPeriod", TrainingCourseFrequencyPeriod));
                fields.Add(new columnInfo("TrainingReference", TrainingReference));
                fields.Add(new columnInfo("TrainingCompanyID", TrainingCompanyID));
                fields.Add(new columnInfo("ValidityPeriod", ValidityPeriod));
                fields.Add(new columnInfo("ValidityLength", ValidityLength));
                // DoUpdate returns the record's ID, which replaces this.ID, and hands the new
                // version number back through the ref local, which is then copied to
                // VersionNumber.
                this.ID = DoUpdate(fields, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        /// <summary>
        /// Fills the fields directly, so no change tracking runs, negative stored values are not
        /// clamped and TrainingCompany_CACHED is not reset; the enums go through int because
        /// AssignValue is given the int form of the current value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._Description = AssignValue(this._Description, dr["Description"]);
                this._QualificationID = AssignValue(this._QualificationID, dr["QualificationID"]);
                this._Order = AssignValue(this._Order, dr["Order"]);
                this._TrainingCourseDurationLength = AssignValue(this._TrainingCourseDurationLength, dr["TrainingCourseDurationLength"]);
                this._TrainingCourseDurationPeriod = (TQualification.eTrainingDuration)AssignValue((int)this._TrainingCourseDurationPeriod, dr["TrainingCourseDurationPeriod"]);
                this._TrainingCourseFrequencyLength = AssignValue(this._TrainingCourseFrequencyLength, dr["TrainingCourseFrequencyLength"]);
                this._TrainingCourseFrequencyPeriod = (TQualification.eTrainingFrequency)AssignValue((int)this._TrainingCourseFrequencyPeriod, dr["TrainingCourseFrequencyPeriod"]);
                this._TrainingReference = AssignValue(this._TrainingReference, dr["TrainingReference"]);
                this._TrainingCompanyID = AssignValue(this._TrainingCompanyID, dr["TrainingCompanyID"]);
                this._ValidityPeriod = (TQualification.eValidityPeriod)AssignValue((int)this._ValidityPeriod, dr["ValidityPeriod"]);
                        this._ValidityLength = AssignValue(this._ValidityLength, dr["ValidityLength"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // The reader throws IndexOutOfRangeException for an unknown column name, so the
                // first missing column stops the load, leaves later fields unread and is reported
                // with this table's name.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
