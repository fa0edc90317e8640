/*
 * Links one classification to a pair of rates, a charge-out rate and a cost rate, for a record
 * named by ForeignTable and ForeignID (or a ForeignGrouping). Each link holds either a standard
 * pair or a custom pair, and IsCustomRate chooses between them and builds the custom TRate objects
 * when switched on. Related objects load lazily, each behind a backing field and a matching
 * _CACHED flag that the ID setters clear. UpdateSpecific saves changed custom rates before writing
 * the link row, and writes zero into whichever pair is not in use. Static readers run SQL through
 * GetList, which gives every loaded link the caller's parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using Garrora.Data;
using Garrora.Utilities;

namespace Garrora.Data
{
    public class TRateLink : TBase
    {

        #region Database Table Name

        /// <summary>
        /// Both values are read from TConst.ObjectMetadata once, when the type is first used; the
        /// friendly-name and table-name overrides below return them.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRateLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRateLink)].FriendlyName;

        #endregion

        #region Fields

        /// <summary>
        /// Standard and custom rate IDs are stored side by side; UpdateSpecific writes only one
        /// pair and writes 0 into the other.
        /// </summary>
        private int _ChargeOutRateID;
        private int _CostRateID;
        private int _ForeignID;
        private int _ForeignGrouping;
        private string _ForeignTable;
        private int _ClassificationID;
        private int _CustomChargeOutRateID;
        private int _CustomCostRateID;
        /// <summary>
        /// The backup rates keep the custom TRate objects after IsCustomRate is switched off, so
        /// switching it back on reuses the same objects rather than building new ones.
        /// </summary>
        private TRate _BackupCustomChargeOutRate;
        private TRate _BackupCustomCostRate;
        /// <summary>
        /// Built on the first read of RateType and kept for the life of this object.
        /// </summary>
        private Dictionary<string, TRate.eRateType> classificationRateTypes;

        /// <summary>
        /// Each lazy field below is paired with a _CACHED flag. A true flag means the field already
        /// holds the answer, even when that answer is null, so a missing record is not queried
        /// again until the flag is cleared.
        /// </summary>
        private TRate _CustomChargeOutRate;
        [GarroraCacheFlag]
        public bool CustomChargeOutRate_CACHED;

        private TRate _CustomCostRate;
        [GarroraCacheFlag]
        public bool CustomCostRate_CACHED;

        private TClassification _Classification;
        [GarroraCacheFlag]
        public bool Classification_CACHED;

        private TRate _ChargeOutRate;
        [GarroraCacheFlag]
        public bool ChargeOutRate_CACHED;

        private TRate _CostRate;
        [GarroraCacheFlag]
        public bool CostRate_CACHED;

        #endregion

        #region Friendly name

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Splits the RateType enum name into words by putting a space before each capital letter
        /// except the first, e.g. WorkRate gives "Work Rate", CalloutCharge gives "Callout Charge"
        /// and Unknown stays "Unknown".
        /// </summary>
        public string RateTypeAsText
        {
            get
            {
                string result;

                var t = RateType;

                result = string.Empty;

                // Convert enumDescription to spaced format.
                foreach (var c in t.ToString())
                {
                    if (Char.IsUpper(c) && result != string.Empty)
                        result += " ";

                    result += c;
                }

                return result;

            }
        }

        public TRate.eRateType RateType
        {
            get
            {
                // The lookup is keyed by the exact description text of the classification's root,
                // not by an ID.
                if (classificationRateTypes == null)
                {
                    classificationRateTypes = new Dictionary<string, TRate.eRateType>();

                    classificationRateTypes.Add("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f", TRate.eRateType.WorkRate);
                    classificationRateTypes.Add("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57", TRate.eRateType.TravelRate);
                    classificationRateTypes.Add("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410", TRate.eRateType.MileageRate);
                    classificationRateTypes.Add("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690", TRate.eRateType.CalloutCharge);
                }

                // Reading Classification may load it from the database. The root description must
                // be one of the four keys above, as the dictionary indexer throws
                // KeyNotFoundException for any other text; with no classification the result is
                // Unknown.
                if (Classification != null)
                    return classificationRateTypes[Classification.RootClassification.Description];

                return TRate.eRateType.Unknown;
            }
        }

        /// <summary>
        /// Holds the ID of the charge out rate for this link
        /// </summary>
        public int ChargeOutRateID
        {
            get { return _ChargeOutRateID; }
            set
            {
                // The backing field and cache are touched only when propertyChangeChecks allows
                // the change. The cached rate object is dropped here so the next read of
                // ChargeOutRate loads the rate for the new ID.
                if (propertyChangeChecks(this, _ChargeOutRateID, value, "ChargeOutRateID"))
                {
                    _ChargeOutRateID = value;
                    _ChargeOutRate = null;
                    ChargeOutRate_CACHED = false;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the ID of the cost rate for this link
        /// </summary>
        public int CostRateID
        {
            get { return _CostRateID; }
            set
            {
                // Works the same way as ChargeOutRateID: the cached cost rate is dropped so
                // CostRate reloads for the new ID.
                if (propertyChangeChecks(this, _CostRateID, value, "CostRateID"))
                {
                    _CostRateID = value;
                    _CostRate = null;
                    CostRate_CACHED = false;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the ID of the custom charge out rate for this link
        /// </summary>
        public int CustomChargeOutRateID
        {
            get { return _CustomChargeOutRateID; }
            set
            {
                // Only the cache flag is cleared, not the object. The next read of
                // CustomChargeOutRate sees the false flag and either reloads for the new ID or
                // sets the field to null when the ID is 0.
                if (propertyChangeChecks(this, _CustomChargeOutRateID, value, "CustomChargeOutRateID"))
                {
                    _CustomChargeOutRateID = value;
                    CustomChargeOutRate_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the ID of the custom cost rate for this link
        /// </summary>
        public int CustomCostRateID
        {
            get { return _CustomCostRateID; }
            set
            {
                // As with CustomChargeOutRateID, clearing the flag is enough to make
                // CustomCostRate reload or return null on its next read.
                if (propertyChangeChecks(this, _CustomCostRateID, value, "CustomCostRateID"))
                {
                    _CustomCostRateID = value;
                    CustomCostRate_CACHED = false;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the ID of the object to which this link refers
        /// </summary>
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the grouping of the object to which this link refers
        /// </summary>
        public int ForeignGrouping
        {
            get { return _ForeignGrouping; }
            set
            {
                if (propertyChangeChecks(this, _ForeignGrouping, value, "ForeignGrouping"))
                {
                    _ForeignGrouping = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Holds the name of the table to which this link refers
        /// </summary>
        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public TRate EffectiveChargeOutRate
        {
            get
            {
                // IsCustomRate looks only at the custom charge-out rate. A link with a custom
                // charge-out rate therefore reports its custom cost rate here even if that one is
                // null, and does not fall back to CostRate.
                if (IsCustomRate)
                    return CustomChargeOutRate;
                else
                    return ChargeOutRate;
            }
        }

        public TRate EffectiveCostRate
        {
            get
            {
                if (IsCustomRate)
                    return CustomCostRate;
                else
                    return CostRate;
            }
        }

        /// <summary>
        /// Is this linked item using the custom rate.
        /// </summary>
        public bool IsCustomRate
        {
            get
            {
                // Reading this triggers the lazy load of CustomChargeOutRate, so it may query the
                // database the first time it is read.
                return CustomChargeOutRate != null;
            }
            set
            {
                bool currentValue;

                // The getter is used as the old value, so setting the flag to the value it already
                // has leaves everything unchanged.
                currentValue = IsCustomRate;

                if (propertyChangeChecks(this, currentValue, value, "IsCustomRate"))
                {
                    if (value == true)
                    {
                        // Make the local custom charge out rate from the backup, if required.
                        if (_CustomChargeOutRate == null)
                        {
                            TRate tmpChargeOutRate;

                            // A rate left over from an earlier load or an earlier switch-on is
                            // reused. Only when there is none is a fresh TRate built, parented to
                            // this link, added, and set to WorkRate.
                            if (_BackupCustomChargeOutRate != null)
                                tmpChargeOutRate = _BackupCustomChargeOutRate;
                            else
                            {
                                tmpChargeOutRate = new TRate();
                                tmpChargeOutRate.ParentObject = this;
                                tmpChargeOutRate.Add();

                                tmpChargeOutRate.RateType = TRate.eRateType.WorkRate;
                                _BackupCustomChargeOutRate = tmpChargeOutRate;
                            }

                            // The ID and the object are set together and the flag is marked
                            // cached, so CustomChargeOutRate returns this object without reading
                            // the database.
                            _CustomChargeOutRateID = tmpChargeOutRate.ID;
                            CustomChargeOutRate_CACHED = true;
                            _CustomChargeOutRate = tmpChargeOutRate;
                        }

                        // Make the local custom cost rate from the backup, if required.
                        if (_CustomCostRate == null)
                        {
                            TRate tmpCostRate;

                            // Mirrors the charge-out branch; a newly built rate is also marked
                            // IsCostRate before it is kept as the backup.
                            if (_BackupCustomCostRate != null)
                                tmpCostRate = _BackupCustomCostRate;
                            else
                            {
                                tmpCostRate = new TRate();
                                tmpCostRate.ParentObject = this;
                                tmpCostRate.Add();

                                tmpCostRate.IsCostRate = true;
                                tmpCostRate.RateType = TRate.eRateType.WorkRate;

                                _BackupCustomCostRate = tmpCostRate;
                            }

                            // Marking the cache as filled keeps the CustomCostRate getter from
                            // reloading over this object while it is still unsaved.
                            _CustomCostRateID = tmpCostRate.ID;
                            CustomCostRate_CACHED = true;
                            _CustomCostRate = tmpCostRate;
                        }
                    }
                    else
                    {
                        // Delete the Custom Rates
                        _CustomChargeOutRate = null;

                        // The object and flag are cleared before the ID is zeroed, so a later read
                        // of CustomChargeOutRate takes the ID-0 path and returns null, and
                        // IsCustomRate reads false. The backups stay, so switching back on
                        // restores the same objects.
                        CustomChargeOutRate_CACHED = false;

                        // The public setters are used for the IDs, so each zeroing runs its own
                        // change checks and notifications as well as the one for IsCustomRate
                        // below.
                        CustomChargeOutRateID = 0;
                        _CustomCostRate = null;
                        CustomCostRate_CACHED = false;
                        CustomCostRateID = 0;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Given we have read the link then the custom charge out rate will be stored in custom chargeout rate object
        /// </summary>
        public TRate CustomChargeOutRate
        {
            get
            {
                if (!CustomChargeOutRate_CACHED)
                {
                    // An ID of 0 or less means no custom charge-out rate, and the cached result is
                    // null.
                    if (CustomChargeOutRateID > 0)
                    {
                        try
                        {
                            // The loaded rate takes this link's RateType, which comes from the
                            // classification, and is parented to this link. It is also kept as the
                            // backup so IsCustomRate can restore it later.
                            _CustomChargeOutRate = new TRate(CustomChargeOutRateID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            _CustomChargeOutRate.ParentObject = this;
                            _CustomChargeOutRate.RateType = RateType;
                            

                            _BackupCustomChargeOutRate = _CustomChargeOutRate;
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            // A missing record clears both the rate and its backup, and the null
                            // result is cached so the read is not repeated.
                            _CustomChargeOutRate = null;
                            _BackupCustomChargeOutRate = null;
                        }
                    }
                    else
                    {
                        _CustomChargeOutRate = null;
                    }
                    CustomChargeOutRate_CACHED = true;
                }

                return _CustomChargeOutRate;
            }
        }

        /// <summary>
        /// Given we have read the link then the custom cost rate will be stored in custom cost rate object
        /// </summary>
        public TRate CustomCostRate
        {
            get
            {
                if (!CustomCostRate_CACHED)
                {
                    // Follows the same steps as CustomChargeOutRate, including keeping the loaded
                    // rate as the backup and caching null when the record is missing.
                    if (CustomCostRateID > 0)
                    {
                        try
                        {
                            _CustomCostRate = new TRate(CustomCostRateID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            _CustomCostRate.RateType = RateType;
                            _CustomCostRate.ParentObject = this;

                            _BackupCustomCostRate = _CustomCostRate;
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            _CustomCostRate = null;
                            _BackupCustomCostRate = null;
                        }
                    }
                    else
                    {
                        _CustomCostRate = null;
                    }

                    CustomCostRate_CACHED = true;
                }

                return _CustomCostRate;
            }
        }

        public string RemoteRateCombinationId
        {
            get
            {
                // Joins the classification ID with the standard rate IDs, never the custom ones,
                // e.g. classification 5, charge-out 12 and cost 0 give "5|12|0".
                return string.Format("{0}|{1}|{2}", ClassificationID, ChargeOutRateID, CostRateID);
            }
        }

        public string ClassificationDescirption
        {
            get
            {
                // Returns an empty string rather than null when there is no classification or it
                // could not be loaded.
                if (Classification != null)
                    return Classification.Description;
                else
                    return "";
            }
        }

        /// <summary>
        /// Holds the ID of the classification for this link
        /// </summary>
        public int ClassificationID
        {
            get { return _ClassificationID; }
            set
            {
                // The cached classification is dropped so the next read loads the new one;
                // RateType follows it through Classification.
                if (propertyChangeChecks(this, _ClassificationID, value, "ClassificationID"))
                {
                    _ClassificationID = value;
                    _Classification = null;
                    Classification_CACHED = false;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public TClassification Classification
        {
            get
            {
                if (!Classification_CACHED)
                {
                    // The field is cleared before the load, so an ID of 0 or a missing record both
                    // leave null and cache it.
                    _Classification = null;
                    try
                    {
                        // The read uses the Archived read option, unlike the rate loads, which use
                        // Any_USE_WITH_CARE.
                        if (_ClassificationID > 0)
                            _Classification = new TClassification(_ClassificationID, TBase.eReadOptions.Archived);
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }

                    Classification_CACHED = true;
                }

                return _Classification;
            }
            set
            {
                // The backing fields are set directly, so unlike the ClassificationID setter this
                // runs no propertyChangeChecks and raises no change notification.
                _Classification = value;
                _ClassificationID = value.ID;
                Classification_CACHED = true;
            }

        }

        public TRate ChargeOutRate
        {
            get
            {
                if (!ChargeOutRate_CACHED)
                {
                    // Only positive IDs are read. A missing record and an unset ID both give a
                    // cached null.
                    if (ChargeOutRateID > 0)
                    {
                        try
                        {
                            _ChargeOutRate = new TRate(ChargeOutRateID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            _ChargeOutRate = null;
                        }
                    }
                    else
                    {
                        _ChargeOutRate = null;
                    }

                    ChargeOutRate_CACHED = true;
                }

                return _ChargeOutRate;
            }
            set
            {
                // Sets the object and its ID directly, skipping the change checks and
                // notifications that the ChargeOutRateID setter performs.
                _ChargeOutRate = value;
                _ChargeOutRateID = value.ID;
                ChargeOutRate_CACHED = true;
            }
        }

        public TRate CostRate
        {
            get
            {
                if (!CostRate_CACHED)
                {
                    // Loads in the same way as ChargeOutRate: positive IDs only, with a missing
                    // record cached as null.
                    if (CostRateID > 0)
                    {
                        try
                        {
                            _CostRate = new TRate(CostRateID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            _CostRate = null;
                        }
                    }
                    else
                    {
                        _CostRate = null;
                    }

                    CostRate_CACHED = true;
                }

                return _CostRate;
            }
            set
            {
                // Like the ChargeOutRate setter, this bypasses the checks and notifications of
                // CostRateID.
                _CostRate = value;
                _CostRateID = value.ID;
                CostRate_CACHED = true;
            }
        }

        #endregion

        #region Constructors, ID Readers

        /// <summary>
        /// Default constructor
        /// </summary>
        public TRateLink()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        public TRateLink(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // Locking and history are both switched off for rate links. A positive ID loads the
            // row right away, while the default constructor passes -1 and loads nothing.
            this.UseLockingForThisObject = false;

            this._keepHistory = false; // indicates that there shouldnt be any history created for TRateLink's

            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Finds the link by its owner and any one of its four rate IDs; when no row matches, the
        /// ID is 0 and nothing is read.
        /// </summary>
        public TRateLink(int foreignID, string foreignTable, int rateID)
        {
            UseLockingForThisObject = false;
            ID = GetID(foreignID, foreignTable, rateID);

            if (_ID > 0)
                ReadDatabase();
        }

        public int GetID(int foreignID, string foreignTable, int rateID)
        {
            // The rate may be the link's charge-out or cost rate, standard or custom. Deleted and
            // draft rows are left out. If none match, 0 is returned and the constructor skips the
            // read.
            int? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where [ForeignID] = {1} AND [ForeignTable] = '{2}' AND {3} IN ([ChargeOutRateID], [CostRateID], [CustomChargeOutRateID], [CustomCostRateID]) {!deleted} {!draft}", DatabaseTableName, foreignID, foreignTable, rateID));
            if (id == null)
                return 0;

            return id.Value;
        }

        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                //Cancel if we dont have the required rights
                if (ParentObject != null)
                {
                    // The types are compared exactly, so a parent whose type is only derived from
                    // TJob or TQuote passes without any privilege check.
                    if (ParentObject.GetType() == typeof(TJob))
                    {
                        // Draft parents are never checked. A saved job needs the edit-jobs
                        // privilege, or the job-template privilege if it is a template. The
                        // completed-job test looks at this link's own draft state and privileges
                        // and at whether the job was complete when it was loaded.
                        if (!ParentObject.IsDraft && ParentObject is TJob && !((TJob)ParentObject).IsTemplate && !ParentObject.HasPrivs(TConst.ePriv.CanEditJobs))
                            throw new Core.Exceptions.NoRights("Cannot edit this Job, you do not have the correct privileges");
                        else if (!ParentObject.IsDraft && ParentObject is TJob && ((TJob)ParentObject).IsTemplate && !ParentObject.HasPrivs(TConst.ePriv.CanEditJobTemplates))
                            throw new Core.Exceptions.NoRights("Cannot edit this Job Template, you do not have the correct privileges");
                        else if (!IsDraft && ParentObject is TJob && ((TJob)ParentObject).WasCompleteAtLoad && !HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
                            throw new Core.Exceptions.NoRights("Cannot edit completed jobs, you do not have the correct privileges");

                    }
                    else if (ParentObject.GetType() == typeof(TQuote))
                    {
                        // A quote that is not a draft needs the edit-quote privilege.
                        if (!ParentObject.IsDraft && !ParentObject.HasPrivs(TConst.ePriv.CanEditQuote))
                            throw new Core.Exceptions.NoRights("Cannot edit this Quote, you do not have the correct privileges");

                    }
                }


                //If we have got to this point without an error, then we are ok
                return true;
            }
            catch (Core.Exceptions.NoRights x)
            {
                //It seems we dont have the correct privs
                this.HandlePrivilgeError(x);

                //Stop the property setting operation                            
                return false;
            }
        }

        #endregion

        #region Root

        public override TBase Root
        {
            get
            {
                // The root is looked up through the parent chain and limited to the owner types
                // listed here.
                return FindRoot(typeof(TCompany), typeof(TContact), typeof(TStaff), typeof(TAddress), typeof(TJob), typeof(TQuote), typeof(TProject), typeof(TContract));
            }
        }

        #endregion

        #region SomethingChangedDeep

        public override bool SomethingChangedDeep
        {
            get
            {
                bool isDirty = false;

                // Only custom rates that are already loaded are inspected. The backing fields are
                // read instead of the getters, so checking for changes never starts a database
                // load, and a rate that was never loaded cannot have changed.
                if (SomethingChanged) isDirty = true;
                else
                {
                    if (_CustomChargeOutRate != null && _CustomChargeOutRate.SomethingChangedDeep) isDirty = true;
                    if (_CustomCostRate != null && _CustomCostRate.SomethingChangedDeep) isDirty = true;
                }

                return isDirty;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns a list of rate links for the specified foreign id
        /// </summary>
        /// <param name="foreignID"></param>
        /// <returns></returns>
        public static List<TRateLink> GetListByForeignID(string foreignTable, int foreignID, TBase parent)
        {
            // The foreign table name and ID are written into the SQL text by Sql.Format, and every
            // returned link gets the given parent.
            return TRateLink.GetList(Sql.Format("select * from {0} where [ForeignTable]='{1}' AND [ForeignID]={2} {!dad}",
                                                DatabaseTableName,
                                                foreignTable,
                                                foreignID),
                                                parent);

        }

        /// <summary>
        /// Returns a list of rate links for the specified foreign grouping
        /// </summary>
        /// <param name="foreignGrouping"></param>
        /// <returns></returns>
        public static List<TRateLink> GetListByGrouping(string foreignTable, int foreignGrouping, TBase parent)
        {
            // Matches on ForeignGrouping rather than ForeignID, so it returns every link in the
            // group.
            return TRateLink.GetList(Sql.Format("select * from {0} where [ForeignTable]='{1}' AND [ForeignGrouping]={2} {!dad}",
                                                DatabaseTableName,
                                                foreignTable,
                                                foreignGrouping),
                                                parent);

        }

        /// <summary>
        /// Generates a TRateLink list
        /// </summary>
        /// <returns></returns>
        public static List<TRateLink> GetList()
        {
            // A null parent is passed, so links from this list have no ParentObject and are not
            // privilege-checked against a job or quote.
            return TRateLink.GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName),
                                     null);

        }

        private static List<TRateLink> GetList(string sqlText, TBase parent)
        {
            TRateLink _temp = new TRateLink();

            List<TRateLink> list = new List<TRateLink>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            int itemsToCreate = -1;

            //Iterate through records
            try
            {
                // If the query gives no reader, an empty list is returned; the finally block still
                // calls GetListEnd.
                dbContainer = GetListStart(sqlText);
                if (dbContainer.dataReader == null) return list;

                int currentCount = 0;
                while (dbContainer.dataReader.Read())
                {
                    currentCount += 1;
                    _temp = new TRateLink();
                    // Each row is loaded into a new link through LoadData and then given the
                    // parent passed in.
                    _temp.LoadData(dbContainer.dataReader, false);

                    _temp.ParentObject = parent;
                    list.Add(_temp);

                    if (itemsToCreate >= 0 && currentCount >= itemsToCreate) break;
                }
            }
            finally
            {
                // GetListEnd always runs, so the reader is released even if a row fails to load.
                GetListEnd(dbContainer);
            }

            //Return the list
            return list;
        }

        #endregion

        #region What happens when something needs to be deleted

        /// <summary>
        /// Describes what method of deletion should be carried out
        /// </summary>

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a rate link archives it rather than removing the row.
            return eDeleteMethod.Archive;
        }

        #endregion

        #region Update Specific/Load Data Specific

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList UpdateParams = new System.Collections.ArrayList();
            int versionNumber = this.VersionNumber;

            //check if we have custom rates and if so, save them first
            if (IsCustomRate)
            {
                // Changed custom rates are saved before the link row, and one with no ID yet is
                // added first. Rates flagged as deleted in memory are not saved.
                if (_CustomChargeOutRate != null && _CustomChargeOutRate.SomethingChanged && !_CustomChargeOutRate.InMemoryDeleted)
                {
                    if (_CustomChargeOutRate.ID <= 0)
                        _CustomChargeOutRate.Add(false);
                    _CustomChargeOutRate.Update();
                }
                if (_CustomCostRate != null && _CustomCostRate.SomethingChanged && !_CustomCostRate.InMemoryDeleted)
                {
                    if (_CustomCostRate.ID <= 0)
                        _CustomCostRate.Add(false);
                    _CustomCostRate.Update();
                }
            }


            // A draft save always writes the row, even when nothing has changed.
            if (SomethingChanged || isDraft)
            {
                // Only the pair in use is written and the other pair is set to 0, so a saved row
                // never holds both standard and custom rate IDs.
                if (IsCustomRate)
                {
                    UpdateParams.Add(new columnInfo("CustomChargeOutRateID", this.CustomChargeOutRateID));
                    UpdateParams.Add(new columnInfo("CustomCostRateID", this.CustomCostRateID));
                    UpdateParams.Add(new columnInfo("ChargeOutRateID", 0));
                    UpdateParams.Add(new columnInfo("CostRateID", 0));
                }
                else
                {
                    UpdateParams.Add(new columnInfo("ChargeOutRateID", this.ChargeOutRateID));
                    UpdateParams.Add(new columnInfo("CostRateID", this.CostRateID));
                    UpdateParams.Add(new columnInfo("CustomChargeOutRateID", 0));
                    UpdateParams.Add(new columnInfo("CustomCostRateID", 0));
                }
                
                UpdateParams.Add(new columnInfo("ForeignID", this.ForeignID));
                UpdateParams.Add(new columnInfo("ForeignGrouping", this.ForeignGrouping));
                UpdateParams.Add(new columnInfo("ForeignTable", this.ForeignTable));
                UpdateParams.Add(new columnInfo("ClassificationID", this.ClassificationID));

                // DoUpdate returns the row ID, which may be new for a draft or first save, and
                // updates the version number through the ref argument.
                ID = DoUpdate(UpdateParams, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Backing fields are set straight from the reader, skipping change checks,
                // notifications and cache resets. A missing column raises
                // IndexOutOfRangeException, which is reported through MissingColumnError instead
                // of being thrown to the caller.
                _ChargeOutRateID = AssignValue(_ChargeOutRateID, dr["ChargeOutRateID"]);
                _CostRateID = AssignValue(_CostRateID, dr["CostRateID"]);
                _CustomChargeOutRateID = AssignValue(_CustomChargeOutRateID, dr["CustomChargeOutRateID"]);
                _CustomCostRateID = AssignValue(_CustomCostRateID, dr["CustomCostRateID"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _ClassificationID = AssignValue(_ClassificationID, dr["ClassificationID"]);
            }
            catch (IndexOutOfRangeException x)
            {
                TBase.MissingColumnError(DatabaseTableName, x.Message);
            }
        }


        #endregion
    }
}
