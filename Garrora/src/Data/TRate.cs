/*
 * Represents one charge or cost rate record, loads and saves it through the base persistence
 * hooks, formats it as display text, and copies rates between objects that carry rates. Reads go
 * through GetList or the ID constructor, which fill the backing fields in LoadDataSpecific; saves
 * go through UpdateSpecific, which writes the same columns back, with RateType stored as its enum
 * name. ApplyRates and ApplyCompanyRates walk the target's rate links and match each to a source
 * link by ClassificationID to set rate IDs or custom rate values. They then set a callout amount
 * when the source has exactly one distinct callout charge. ApplyRate pushes one rate's values,
 * converted into the parent's currency, onto a time item's work, travel or mileage fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace Garrora.Data
{
    //
    // The TRate object. This can be used to represent both Charge Rates and Cost Rates.
    // There are four separate types, Work Rates, Travel Rates, Mileage Rates and Callout Charges.
    // For Work Rates, and Travel Rates, there is a 'First X minutes rate' - meaning that the first part of the work/travel time is charged at a different rate.
    // For Mileage Rates, the first X miles can be charged at a different rate.
    //
    public class TRate : TBase
    {
        /// <summary>
        /// The getter maps a null backing value to an empty string, so the Description sort in
        /// GetList and AsTextIncDescription never see null. The setter pattern repeats for each
        /// property below: it assigns only when propertyChangeChecks returns true, then reports the
        /// change under the accessor's own name, which GetCurrentMethod yields as set_Description.
        /// </summary>
        [DatabaseFieldName("Description")]
		public string Description
		{
			get { return _Description == null ? "" : _Description; }
			set { if (propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private string _Description;

        /// <summary>
        /// Defaults to Unknown, the zero enum value, on a new object; it selects the branch that
        /// AsText, FirstXAsHours and ApplyRate take.
        /// </summary>
        public eRateType RateType
		{
			get { return _RateType; }
            set { if (propertyChangeChecks(this, _RateType, value, "RateType")) { _RateType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private eRateType _RateType;

		/// <summary>
		/// Length of the first-period band. Work and travel rates treat it as decimal hours (see
		/// FirstXAsHours, where 1.5 means 1 hr 30 mins); mileage rates treat it as miles. Zero
		/// means AsText shows no first-period band.
		/// </summary>
		public decimal FirstX
		{
			get { return _FirstX; }
			set { if (propertyChangeChecks(this, _FirstX, value, "FirstX")) { _FirstX = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private decimal _FirstX;

		/// <summary>
		/// Amount for the first FirstX period, in the currency given by CurrencyID.
		/// </summary>
		public decimal FirstXRate
		{
			get { return _FirstXRate; }
			set { if (propertyChangeChecks(this, _FirstXRate, value, "FirstXRate")) { _FirstXRate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private decimal _FirstXRate;

		/// <summary>
		/// Amount per hour or per mile after the first period, or the whole amount for a callout
		/// charge, as AsText shows it.
		/// </summary>
		public decimal Rate
		{
			get { return _Rate; }
			set { if (propertyChangeChecks(this, _Rate, value, "Rate")) { _Rate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private decimal _Rate;

        /// <summary>
        /// Key of the currency; the Currency property loads the matching object lazily from this
        /// value.
        /// </summary>
        public int CurrencyID
		{
			get { return _CurrencyID; }
			set { if (propertyChangeChecks(this, _CurrencyID, value, "CurrencyID")) { _CurrencyID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private int _CurrencyID;
		/// <summary>
		/// Set once Currency has loaded _Currency from _CurrencyID; while it is true, the getter
		/// returns the held object without a lookup. It is public and carries the cache flag
		/// attribute, so code outside this class can clear it to force a reload.
		/// </summary>
		[GarroraCacheFlag]
		public bool Currency_CACHED;

		/// <summary>
		/// Chooses between the cost and charge-out field sets in ApplyRate, and is saved with the
		/// record.
		/// </summary>
		public bool IsCostRate
		{
			get { return _IsCostRate; }
			set { if (propertyChangeChecks(this, _IsCostRate, value, "IsCostRate")) { _IsCostRate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private bool _IsCostRate;

		/// <summary>
		/// Filter column for the parameterless and bool GetList overloads; insertDefault sets it on
		/// each default rate.
		/// </summary>
		public bool IsPredefined
		{
			get { return _IsPredefined; }
			set { if (propertyChangeChecks(this, _IsPredefined, value, "IsPredefined")) { _IsPredefined = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		private bool _IsPredefined;

        /// <summary>
        /// Holds the object loaded by the Currency getter, or the one given to the Currency setter.
        /// </summary>
        private TCurrency _Currency;


        //===========================================================================================    
        //Contructor
        //===========================================================================================        ////

		public TRate()
			:
		this(-1, eReadOptions.none)
		{

		}

        /// <summary>
        /// An ItemID of zero or below, such as the -1 that the parameterless constructor passes,
        /// builds an empty unsaved rate; a positive ID loads the row at once. Locking and history
        /// are switched off before ReadDatabase runs.
        /// </summary>
        public TRate(int ItemID, eReadOptions opt)
            :
        base(ItemID, opt)
		{
			UseLockingForThisObject = false;
			_keepHistory = false;

			if (ItemID > 0)
			{
				this.ReadDatabase();
			}
		}
        //===========================================================================================    
        //Overrides
        //===========================================================================================        
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRate)].DatabaseTable;
        /// <summary>
        /// Both names come from the shared metadata entry for TRate and are fixed when the type is
        /// first used; the two overrides below hand them to the base class.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRate)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Inserts a space before each capital after the first character, so WorkRate becomes Work
        /// Rate and CalloutCharge becomes Callout Charge; a one-word name such as Unknown comes
        /// back unchanged.
        /// </summary>
        public string RateTypeText
        {
            get
            {
                string RetVal = "";
                string RawVal = RateType.ToString();
                foreach (char C in RawVal)
                {
                    if (C >= 'A' && C <= 'Z')
                    {
                        // Skipping the space while RetVal is still empty stops a leading space
                        // before the first capital.
                        if (RetVal != "")
                        {
                            RetVal = RetVal + " ";
                        }
                    }
                    RetVal = RetVal + C;
                }
                return RetVal;
            }
        }

        /// <summary>
        /// Delegates to the base root search, passing TRateLink as the type to look for.
        /// </summary>
        public override TBase Root
        {
            get
            {
                return base.FindRoot(typeof(TRateLink));
            }
        }

        /// <summary>
        /// Returns the rates joined to rate-link rows whose ForeignTable and ForeignID match the
        /// arguments, read and sorted through the private overload.
        /// </summary>
        static public List<TRate> GetList(string foreignTable, int foreignID)
        {
            return GetList(Sql.Format("select {0}.* from {0} INNER JOIN {1} ON {1}.[RateID]={0}.[ID] WHERE {1}.[ForeignTable]='{2}' AND {1}.[ForeignID]={3} {!dad}", true, TRate.DatabaseTableName, TRate.DatabaseTableName, TRateLink.DatabaseTableName, foreignTable, foreignID));
        }

        /// <summary>
        /// Returns only predefined rates, using a literal 1 in the SQL.
        /// </summary>
        static public List<TRate> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 and IsPredefined = 1 {!dad}", TRate.DatabaseTableName));
        }

        /// <summary>
        /// Returns predefined or non-predefined rates; the flag is written as the current
        /// database's own true or false literal rather than a fixed number.
        /// </summary>
        static public List<TRate> GetList(bool predifiend)
        {
            return GetList(Sql.Format("select * from {0} where 1=1 and IsPredefined = {1} {!dad}", TRate.DatabaseTableName, predifiend ? TContext.Current.DbConfig.CurrDb.DatabaseTrue : TContext.Current.DbConfig.CurrDb.DatabaseFalse));
        }

        /// <summary>
        /// Runs the query, builds one TRate per row through LoadData, and sorts the list by
        /// Description. With NumberToRead at -1 the limit check never fires, so every row is read.
        /// GetListEnd sits in finally, so the container is released whether reading finishes,
        /// throws, or returns early with an empty list because the reader is null.
        /// </summary>
        static private List<TRate> GetList(string sqlText)
        {
            TRate obj = new TRate();
            List<TRate> retVal = new List<TRate>();
            DbContainer dbc = new DbContainer();
            int NumberToRead = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText, null);
                if (dbc.dataReader == null) return retVal;

                int Count = 0;
                while (dbc.dataReader.Read())
                {
                    Count++;
                    // A new object per row is needed; reusing one would leave every list entry
                    // pointing at the same instance, which would hold the last row.
                    obj = new TRate();
                    obj.LoadData(dbc.dataReader, false);
                    retVal.Add(obj);
                    if (NumberToRead >= 0 && Count >= NumberToRead)
                    {
                        break;
                    }
                }
                // Uses string CompareTo, a culture-sensitive comparison; null cannot reach it
                // because the Description getter returns an empty string instead.
                retVal.Sort((a, b) => a.Description.CompareTo(b.Description));
            }
            finally
            {
                TSuperBase.GetListEnd(dbc, null);
            }
            return retVal;

        }

        /// <summary>
        /// Tells the base delete logic to archive the record.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes all eight columns only when something changed or a draft is being saved;
        /// otherwise no write is made and ID and VersionNumber stay as they are. DoUpdate takes the
        /// version number by reference and returns the ID, so both are copied back onto the object
        /// after the call.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList vals = new ArrayList();
            int vn = this.VersionNumber;
            if (this.SomethingChanged || isDraft)
            {
                vals.Add(new columnInfo("Description", this.Description));
                // Stored as the enum name, for example MileageRate, which LoadDataSpecific parses
                // back without regard to case.
                vals.Add(new columnInfo("RateType", this.RateType.ToString()));
                vals.Add(new columnInfo("FirstX", this.FirstX));
                vals.Add(new columnInfo("FirstXRate", this.FirstXRate));
                vals.Add(new columnInfo("Rate", this.Rate));
                vals.Add(new columnInfo("CurrencyID", this.CurrencyID));
                vals.Add(new columnInfo("IsCostRate", this.IsCostRate));
                vals.Add(new columnInfo("IsPredefined", this.IsPredefined));
                this.ID = this.DoUpdate(vals, ref vn, isDraft);
                this.VersionNumber = vn;
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so no change checks or change notifications run
        /// while loading.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            //Load all fields belonging to this object from a given source. The object is then ready to be used
            try
            {
                this._Description = TBase.AssignValue(this._Description, dr["Description"]);

                // The working string starts as WorkRate and is passed to AssignValue together with
                // the RateType column value.
                string tt = eRateType.WorkRate.ToString();
                tt = TBase.AssignValue(tt, dr["RateType"]);
                try
                {
                    // Parsing ignores case, so a stored workrate still maps to WorkRate; a null
                    // string reaches the catch below and becomes Unknown.
                    this._RateType = (eRateType)Enum.Parse(typeof(eRateType), tt, true);
                }
                catch (ArgumentNullException)
                {
                    this._RateType = eRateType.Unknown;
                }

                this._FirstX = TBase.AssignValue(this._FirstX, dr["FirstX"]);
                this._FirstXRate = TBase.AssignValue(this._FirstXRate, dr["FirstXRate"]);
                this._Rate = TBase.AssignValue(this._Rate, dr["Rate"]);
                this._CurrencyID = TBase.AssignValue(this._CurrencyID, dr["CurrencyID"]);
                this._IsCostRate = TBase.AssignValue(this._IsCostRate, dr["IsCostRate"]);
                this._IsPredefined = TBase.AssignValue(this._IsPredefined, dr["IsPredefined"]);

            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column throws IndexOutOfRangeException from the reader indexer and is
                // reported against this table. Fields read before the missing one keep their
                // loaded values, and the fields after it keep their previous values.
                TBase.MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        /// <summary>
        /// Formats FirstXRate with the currency's display format; reading Currency may trigger its
        /// lazy load the first time.
        /// </summary>
        public string FirstXRateFormatted
        {
            get
            {
                string fmt = Currency.DisplayFormat;
                return this.FirstXRate.ToString(fmt);
            }
        }

        /// <summary>
        /// Same as FirstXRateFormatted, but for Rate.
        /// </summary>
        public string RateFormatted
        {
            get
            {
                string fmt = Currency.DisplayFormat;
                return this.Rate.ToString(fmt);
            }
        }

        /// <summary>
        /// Converts FirstX, in decimal hours, to a time on a fixed base date for work and travel
        /// rates. Other types always get midnight, so AsText builds no hours or minutes text for
        /// them. The getter splits off the whole hours and rounds the remaining fraction to
        /// minutes: FirstX 1.75 gives hr 1 and mins 45. The hour must be below 24 for the DateTime
        /// constructor to accept it.
        /// </summary>
        public DateTime FirstXAsHours
        {
            get
            {
                if (this.RateType == eRateType.TravelRate || this.RateType == eRateType.WorkRate)
                {
                    int hr = Convert.ToInt32(Math.Floor(this.FirstX));
                    int mins = Convert.ToInt32((this.FirstX - hr) * 60);
                    return new DateTime(1900, 1, 1, hr, mins, 0);
                }
                else
                {
                    return new DateTime(1900, 1, 1, 0, 0, 0);
                }
            }
            set
            {
                // Converts back the other way through the FirstX setter, so the change checks run;
                // 2:20 gives 2 + 20/60, about 2.3333. The date part and seconds are dropped.
                this.FirstX = (decimal)value.Hour + ((decimal)value.Minute / (decimal)60);
            }
        }

        /// <summary>
        /// Puts the description and a colon separator in front of AsText, or returns AsText alone
        /// when the description is empty or null.
        /// </summary>
        public string AsTextIncDescription
        {
            get
            {
                if (this.Description == "")
                {
                    return this.AsText;
                }
                else
                {
                    return this.Description + " : " + this.AsText;
                }
            }
        }
        /// <summary>
        /// Builds the readable form of the rate from its type, formatted amounts and first-period
        /// length. For a work or travel rate with FirstX 1.5, FirstXRate 50 and Rate 40, the text
        /// is formatted 50, then for the first 1 hr 30 mins then, then formatted 40 with /hr. With
        /// FirstX 0 only formatted 40 with /hr is returned. Unknown and All types give an empty
        /// string.
        /// </summary>
        public string AsText
        {
            get
            {
                // FirstMins is built with the minutes first and the hours put in front afterwards,
                // so 2 hours 5 minutes gives 2 hrs 5 mins, and exactly 1 hour gives 1 hr followed
                // by a trailing space.
                string FirstMins = "";
                if (FirstXAsHours.Minute == 1)
                {
                    FirstMins = "1 min";
                }
                else if (FirstXAsHours.Minute > 1)
                {
                    FirstMins = FirstXAsHours.Minute.ToString() + " mins";
                }

                if (FirstXAsHours.Hour == 1)
                {
                    FirstMins = "1 hr " + FirstMins;
                }
                else if (FirstXAsHours.Hour > 1)
                {
                    FirstMins = FirstXAsHours.Hour.ToString() + " hrs " + FirstMins;
                }



                if (this.RateType == eRateType.WorkRate)
                {
                    if (this.FirstX > 0)
                    {
                        return this.FirstXRateFormatted.ToString() + " for the first " + FirstMins + " then " + this.RateFormatted.ToString() + "/hr";
                    }
                    else
                    {
                        return this.RateFormatted.ToString() + "/hr";
                    }
                }
                else if (this.RateType == eRateType.TravelRate)
                {
                    if (this.FirstX > 0)
                    {
                        return this.FirstXRateFormatted.ToString() + " for the first " + FirstMins + " then " + this.RateFormatted.ToString() + "/hr";
                    }
                    else
                    {
                        return this.RateFormatted.ToString() + "/hr";
                    }
                }
                else if (this.RateType == eRateType.MileageRate)
                {
                    // Mileage prints FirstX as a plain decimal, since FirstXAsHours is midnight
                    // for this type: FirstX 10 gives for the first 10 miles.
                    if (this.FirstX > 0)
                    {
                        return this.FirstXRateFormatted.ToString() + " for the first " + this.FirstX.ToString() + " miles then " + this.RateFormatted.ToString() + "/mile";
                    }
                    else
                    {
                        return this.RateFormatted.ToString() + "/mile";
                    }
                }
                else if (this.RateType == eRateType.CalloutCharge)
                {
                    // A callout charge has no first period, so only the formatted Rate is shown.
                    return this.RateFormatted.ToString();
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Returning AsText means string formatting or binding of a rate shows the same text,
        /// without the description.
        /// </summary>
        public override string ToString() { return this.AsText; }

        #region ISmartReportable

        /// <summary>
        /// The first read looks up the currency for _CurrencyID through GetCurrencyOrDefault and
        /// keeps it until Currency_CACHED is cleared. The setter stores the object and its ID
        /// together, keeping the two in step.
        /// </summary>
        [GarroraReportOptions(true, false, "Currency")]
        public TCurrency Currency
        {
            get 
            {
                if (!this.Currency_CACHED)
                {
                    this._Currency = TCurrency.GetCurrencyOrDefault(this._CurrencyID);
                    this.Currency_CACHED = true;
                }
                return this._Currency; 
            }
            set 
            {
                if (propertyChangeChecks(this, _CurrencyID, value.ID, "Currency")) 
                { 
                    _Currency = value;
                    _CurrencyID = (value.ID);
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
                } 
            }
        }

        #endregion

        /// <summary>
        /// Unknown is the zero value and so the default for a new rate. Values are saved by name,
        /// so a renamed member would no longer parse from rows stored under the old name.
        /// </summary>
        public enum eRateType
        {
            Unknown,
            All,
            WorkRate,
            TravelRate,
            MileageRate,
            CalloutCharge
        }

        /// <summary>
        /// Apply the pre-defined rates (where they exist) from the source object to the target object
        /// </summary>
        /// <param name="sourceObject">Source object with the rates</param>
        /// <param name="targetObject">Target object to set the rates on</param>
        /// <param name="newBehaviour">If True, No default rates will be applied. This is more like standard Garrora behaviour, useful in the broken rates pruning.</param>
        public static void ApplyRates(Garrora.Interfaces.IHasRates sourceObject, Garrora.Interfaces.IHasRates targetObject, bool newBehaviour = false)
        {
            // A null source leaves the target untouched. So does a job that has rate links and
            // uses contract rates, and any target whose Lock(false) call returns false.
            if (sourceObject == null)
            {
                return;
            }

            // don't apply the job rates onto the job when contract rates are being used
            if (targetObject is TJob && (targetObject as TJob).RateLinks != null && (targetObject as TJob).UsingContractRates)
            {
                return;
            }

            if (((TBase)targetObject).Lock(false))
            {
                // A source in View state has its rate-links cache flag cleared before its
                // RateLinks are read below.
                if (sourceObject is TBase && (sourceObject as TBase).State == eState.View)
                {
                    sourceObject.ClearRateLinksCacheFlag();
                }

                // The travel-at-work-rates flag is copied first. Each target link is then matched
                // to the first source link with the same ClassificationID.
                targetObject.TravelAtWorkRates = sourceObject.TravelAtWorkRates;
                foreach (TRateLink targetRateLink in targetObject.RateLinks)
                {
                    TRateLink rl = sourceObject.RateLinks.Find((delegate(TRateLink o) { return (o.ClassificationID == targetRateLink.ClassificationID); }));
                    // With no matching source link, the target link becomes non-custom with no
                    // rate IDs. CostRateID is cleared only when both objects take cost rates, and
                    // CustomCostRateID only when the source does.
                    if (rl == null)
                    {
                        targetRateLink.IsCustomRate = false;
                        targetRateLink.ChargeOutRateID = 0;
                        if (sourceObject is Garrora.Interfaces.IHasCostRates && targetObject is Garrora.Interfaces.IHasCostRates)
                        {
                            targetRateLink.CostRateID = 0;
                        }
                        targetRateLink.CustomChargeOutRateID = 0;
                        if (sourceObject is Garrora.Interfaces.IHasCostRates)
                        {
                            targetRateLink.CustomCostRateID = 0;
                        }
                    }
                    else
                    {
                        // newBehaviour copies the source link's own choice. A custom source makes
                        // the target custom and copies description, FirstX, FirstXRate and Rate
                        // into the target's existing custom rate objects; a non-custom source
                        // copies its predefined rate IDs. The predefined IDs are zeroed only when
                        // the target switches to custom, so an already-custom target keeps them.
                        if (newBehaviour) // new behaviour, normal Garrora style
                        {
                            // user option - same as before
                            if (rl.IsCustomRate)
                            {
                                if (!targetRateLink.IsCustomRate)
                                {
                                    targetRateLink.IsCustomRate = true;
                                    targetRateLink.ChargeOutRateID = 0;
                                    targetRateLink.CostRateID = 0;
                                }
                                if (rl.CustomChargeOutRate != null)
                                {
                                    // Only these four fields are copied; the target's custom rate
                                    // keeps its own type, currency and cost flag.
                                    targetRateLink.CustomChargeOutRate.Description = rl.CustomChargeOutRate.Description;
                                    targetRateLink.CustomChargeOutRate.FirstX = rl.CustomChargeOutRate.FirstX;
                                    targetRateLink.CustomChargeOutRate.FirstXRate = rl.CustomChargeOutRate.FirstXRate;
                                    targetRateLink.CustomChargeOutRate.Rate = rl.CustomChargeOutRate.Rate;
                                }
                                if (sourceObject is Garrora.Interfaces.IHasCostRates && targetObject is Garrora.Interfaces.IHasCostRates && rl.CustomCostRate != null)
                                {
                                    targetRateLink.CustomCostRate.Description = rl.CustomCostRate.Description;
                                    targetRateLink.CustomCostRate.FirstX = rl.CustomCostRate.FirstX;
                                    targetRateLink.CustomCostRate.FirstXRate = rl.CustomCostRate.FirstXRate;
                                    targetRateLink.CustomCostRate.Rate = rl.CustomCostRate.Rate;
                                }
                            }
                            else
                            {
                                if (targetRateLink.IsCustomRate)
                                {
                                    targetRateLink.IsCustomRate = false;
                                }
                                targetRateLink.ChargeOutRateID = rl.ChargeOutRateID;
                                if (sourceObject is Garrora.Interfaces.IHasCostRates && targetObject is Garrora.Interfaces.IHasCostRates)
                                {
                                    targetRateLink.CostRateID = rl.CostRateID;
                                }
                            }
                        }
                        else // old behaviour, the effective rates of the source are applied
                        {
                            // Old behaviour flattens the source. The target becomes non-custom and
                            // takes the IDs of the source link's effective rates, so a custom
                            // source rate is referenced by its ID rather than copied. A missing
                            // effective rate leaves that ID at zero.
                            targetRateLink.IsCustomRate = false;
                            targetRateLink.ChargeOutRateID = 0;
                            targetRateLink.CostRateID = 0;
                            if (rl.EffectiveChargeOutRate != null)
                            {
                                targetRateLink.ChargeOutRateID = rl.EffectiveChargeOutRate.ID;
                            }
                            if (sourceObject is Garrora.Interfaces.IHasCostRates && rl.EffectiveCostRate != null)
                            {
                                targetRateLink.CostRateID = rl.EffectiveCostRate.ID;
                            }
                        }
                    }
                }

                // Callouts are collected from the source's Rates, skipping nulls, other rate types
                // and repeated IDs. Callout is set only when exactly one distinct callout remains;
                // zero, or two or more, leave the target's Callout unchanged.
                if (targetObject is Garrora.Interfaces.IHasCalloutCharge)
                {
                    List<TRate> CalloutCharges = new List<TRate>();
                    foreach (TRate rate in sourceObject.Rates)
                    {
                        if (rate != null && rate.RateType == eRateType.CalloutCharge && CalloutCharges.Find((delegate(TRate o) { return (o.ID == rate.ID); })) == null)                        
                        {
                            CalloutCharges.Add(rate);
                        }
                    }

                    if (CalloutCharges.Count == 1) // use callout only if 1 exists
                    {
                        if (targetObject is Garrora.Interfaces.IHasCurrency)
                        {
                            // A matching currency ID uses the amount as is; otherwise the amount
                            // is converted from the callout rate's currency to the target's
                            // currency.
                            if ((targetObject as Garrora.Interfaces.IHasCurrency).CurrencyID == CalloutCharges[0].CurrencyID)
                            {
                                (targetObject as Garrora.Interfaces.IHasCalloutCharge).Callout = CalloutCharges[0].Rate;
                            }
                            else
                            {
                                (targetObject as Garrora.Interfaces.IHasCalloutCharge).Callout = Utils.ConvertBetweenCurrencies(CalloutCharges[0].Rate, CalloutCharges[0].Currency, (targetObject as Garrora.Interfaces.IHasCurrency).Currency);
                            }
                        }
                        else
                        {
                            (targetObject as Garrora.Interfaces.IHasCalloutCharge).Callout = CalloutCharges[0].Rate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a TCompany object (Customer?) and applies a charge out rate (and optionally the cost rates) to the worklabels
        /// </summary>
        /// <param name="objectWithRates">Object to have its rates set</param>
        /// <param name="company">Source company to get rates from</param>
        public static void ApplyCompanyRates(Garrora.Interfaces.IHasRates objectWithRates, TCompany company)
        {
            // Follows the old behaviour of ApplyRates, with the company as the source. A null
            // target or a failed Lock(false) does nothing; the company argument is not
            // null-checked, so it must be supplied. A company in View state has its rate-links
            // cache flag cleared before its RateLinks are read.
            if (objectWithRates != null && ((TBase)objectWithRates).Lock(false))
            {
                if (company.State == eState.View)
                {
                    company.RateLinks_CACHED = false;
                }
                objectWithRates.TravelAtWorkRates = company.TravelAtWorkRates;
                foreach (TRateLink rl in objectWithRates.RateLinks)
                {
                    TRateLink rl2 = company.RateLinks.Find((delegate(TRateLink o) { return (o.ClassificationID == rl.ClassificationID); }));
                    // With no matching classification the link is cleared; the cost IDs are
                    // cleared only when the target takes cost rates.
                    if (rl2 == null)
                    {
                        rl.IsCustomRate = false;
                        rl.ChargeOutRateID = 0;
                        if (objectWithRates is Garrora.Interfaces.IHasCostRates)
                        {
                            rl.CostRateID = 0;
                        }
                        rl.CustomChargeOutRateID = 0;
                        if (objectWithRates is Garrora.Interfaces.IHasCostRates)
                        {
                            rl.CustomCostRateID = 0;
                        }
                    }
                    else
                    {
                        // A match always takes the company link's effective rate IDs, never custom
                        // values. CostRateID is zeroed for every target but refilled only for a
                        // target that takes cost rates.
                        rl.IsCustomRate = false;
                        rl.ChargeOutRateID = 0;
                        rl.CostRateID = 0;
                        if (rl2.EffectiveChargeOutRate != null)
                        {
                            rl.ChargeOutRateID = rl2.EffectiveChargeOutRate.ID;
                        }
                        if (objectWithRates is Garrora.Interfaces.IHasCostRates && rl2.EffectiveCostRate != null)
                        {
                            rl.CostRateID = rl2.EffectiveCostRate.ID;
                        }
                    }
                }

                // Callout selection works as in ApplyRates: the company's rates must hold exactly
                // one distinct callout charge, and the amount is converted when the target's
                // currency differs.
                if (objectWithRates is Garrora.Interfaces.IHasCalloutCharge)
                {
                    List<TRate> CalloutCharges = new List<TRate>();
                    foreach (TRate rate in company.Rates)
                    {
                        if (rate != null && rate.RateType == eRateType.CalloutCharge && CalloutCharges.Find((delegate(TRate o) { return (o.ID == rate.ID); })) == null)                        
                        {
                            CalloutCharges.Add(rate);
                        }
                    }

                    if (CalloutCharges.Count == 1) // use callout only if 1 exists
                    {
                        if (objectWithRates is Garrora.Interfaces.IHasCurrency)
                        {
                            if ((objectWithRates as Garrora.Interfaces.IHasCurrency).CurrencyID == CalloutCharges[0].CurrencyID)
                            {
                                (objectWithRates as Garrora.Interfaces.IHasCalloutCharge).Callout = CalloutCharges[0].Rate;
                            }
                            else
                            {
                                (objectWithRates as Garrora.Interfaces.IHasCalloutCharge).Callout = Utils.ConvertBetweenCurrencies(CalloutCharges[0].Rate, CalloutCharges[0].Currency, (objectWithRates as Garrora.Interfaces.IHasCurrency).Currency);
                            }
                        }
                        else
                        {
                            (objectWithRates as Garrora.Interfaces.IHasCalloutCharge).Callout = CalloutCharges[0].Rate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges rateLinksToProcess into effectiveRates by ClassificationID, overwriting only the
        /// parts the two flags select, so a later call replaces rates set by an earlier one.
        /// Example: effectiveRates holds classification 5 with charge rate A and cost rate C.
        /// Processing a link for 5 whose effective charge rate is B, with takeChargeRate true and
        /// takeCostRate false, leaves charge B and cost C.
        /// </summary>
        public static void AddEffectiveRate(List<TRateLink> effectiveRates, List<TRateLink> rateLinksToProcess, bool takeChargeRate, bool takeCostRate)
        {
            foreach (TRateLink RL in rateLinksToProcess)
            {
                // A link with nothing to give under the flags is skipped, so it never creates an
                // empty entry.
                if ((takeChargeRate && RL.EffectiveChargeOutRate != null) || (takeCostRate && RL.EffectiveCostRate != null))
                {
                    bool wasANewRL = false;
                    TRateLink RL2 = effectiveRates.Find((delegate(TRateLink o) { return (o.ClassificationID == RL.ClassificationID); }));
                    if (RL2 == null)
                    {
                        // A new entry is made only for an unseen classification and is added to
                        // the list after its rates are set.
                        RL2 = new TRateLink();
                        RL2.ClassificationID = RL.ClassificationID;
                        wasANewRL = true;
                    }
                    if (takeChargeRate && RL.EffectiveChargeOutRate != null)
                    {
                        RL2.ChargeOutRate = RL.EffectiveChargeOutRate;
                    }
                    if (takeCostRate && RL.EffectiveCostRate != null)
                    {
                        RL2.CostRate = RL.EffectiveCostRate;
                    }
                    if (wasANewRL)
                    {
                        effectiveRates.Add(RL2);
                    }
                }
            }
        }

        /// <summary>
        /// A function to init a an object with the price and other details from a TRate object
        /// </summary>
        /// <param name="rate">The rate object</param>
        /// <param name="_item">The operational target</param>
        /// <returns>true if first.x rate is present</returns>
        public static bool ApplyRate(TRate rate, Garrora.Interfaces.ITimeItem _item)
        {
            // Passes no classification, so descriptions always come from the rate.
            return ApplyRate(rate, _item, null);
        }

        /// <summary>
        /// Copies one rate onto the item's matching field set, chosen by RateType and IsCostRate:
        /// work, travel or mileage, each with a cost and a charge-out variant. Nothing is set and
        /// false is returned when the item's parent has no currency, and for callout, Unknown or
        /// All rates. FirstX is copied unchanged, while both amounts are converted from the rate's
        /// currency to the parent's. The result is true when the converted first-period amount is
        /// above zero.
        /// </summary>
        public static bool ApplyRate(TRate rate, Garrora.Interfaces.ITimeItem _item, TClassification labelClassification)
        {
            bool firstRatePresent = false;

            if (_item.ParentObject is Garrora.Interfaces.IHasCurrency)
            {
                if (rate.RateType == eRateType.WorkRate)
                {
                    if (rate.IsCostRate)
                    {
                        // The classification's description replaces the rate's only when the
                        // setting is on and a classification was passed; the same rule repeats in
                        // every branch below.
                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.CostRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.CostRate_Description = rate.Description;
                        }
                        _item.CostRate_FirstX = rate.FirstX;
                        _item.CostRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.CostRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        // Checked after conversion, so a first-period amount that converts to zero
                        // counts as absent.
                        if (_item.CostRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                    else
                    {
                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.ChargeOutRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.ChargeOutRate_Description = rate.Description;
                        }
                        // Only the work charge-out branch may also overwrite the item's main
                        // description, both plain and formatted, with the description just chosen.
                        if (Settings.Rates.Settings.CopyIntoMainDescription)
                        {
                            _item.Description = _item.ChargeOutRate_Description;
                            _item.Description_Formatted = _item.ChargeOutRate_Description;
                        }
                        _item.ChargeOutRate_FirstX = rate.FirstX;
                        _item.ChargeOutRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.ChargeOutRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        if (_item.ChargeOutRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                }
                else if (rate.RateType == eRateType.TravelRate)
                {
                    if (rate.IsCostRate)
                    {
                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.TravelCostRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.TravelCostRate_Description = rate.Description;
                        }
                        _item.TravelCostRate_FirstX = rate.FirstX;
                        _item.TravelCostRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.TravelCostRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        if (_item.TravelCostRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                    else
                    {
                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.TravelChargeOutRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.TravelChargeOutRate_Description = rate.Description;
                        }
                        _item.TravelChargeOutRate_FirstX = rate.FirstX;
                        _item.TravelChargeOutRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.TravelChargeOutRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        if (_item.TravelChargeOutRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                }

                else if (rate.RateType == eRateType.MileageRate)
                {
                    if (rate.IsCostRate)
                    {
                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.MileageCostRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.MileageCostRate_Description = rate.Description;
                        }
                        _item.MileageCostRate_FirstX = rate.FirstX;
                        _item.MileageCostRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.MileageCostRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        if (_item.MileageCostRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                    else
                    {

                        if (Settings.Rates.Settings.CopyLabelInsteadOfRateDescription && labelClassification != null)
                        {
                            _item.MileageChargeOutRate_Description = labelClassification.Description;
                        }
                        else
                        {
                            _item.MileageChargeOutRate_Description = rate.Description;
                        }
                        _item.MileageChargeOutRate_FirstX = rate.FirstX;
                        _item.MileageChargeOutRate_FirstXRate = Utils.ConvertBetweenCurrencies(rate.FirstXRate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        _item.MileageChargeOutRate_Rate = Utils.ConvertBetweenCurrencies(rate.Rate, rate.Currency, (_item.ParentObject as Garrora.Interfaces.IHasCurrency).Currency);
                        if (_item.MileageChargeOutRate_FirstXRate > 0)
                        {
                            firstRatePresent = true;
                        }
                    }
                }
            }

            return firstRatePresent;
        }


        /// <summary>
        /// Creates twelve predefined rates with descriptions and types but no amounts, so Rate,
        /// FirstX, FirstXRate and CurrencyID all stay at zero. There are seven work rates (four
        /// charge-out and three cost), a charge-out and a cost rate each for travel and mileage,
        /// and one callout charge.
        /// </summary>
        public static void InsertDefaults()
        {
            insertDefault(eRateType.WorkRate, "Normal Rate", false);
            insertDefault(eRateType.WorkRate, "Emergency Rate", false);
            insertDefault(eRateType.WorkRate, "Weekend Rate", false);
            insertDefault(eRateType.WorkRate, "Out of Hours Rate", false);
            insertDefault(eRateType.WorkRate, "Overtime Cost Rate", true);
            insertDefault(eRateType.WorkRate, "Normal Cost Rate", true);
            insertDefault(eRateType.TravelRate, "Engineer Travel Rate", false);
            insertDefault(eRateType.TravelRate, "Engineer Travel Cost Rate", true);
            insertDefault(eRateType.MileageRate, "Engineer Mileage Rate", false);
            insertDefault(eRateType.MileageRate, "Engineer Mileage Cost Rate", true);
            insertDefault(eRateType.CalloutCharge, "Engineer Callout Charge", false);
            insertDefault(eRateType.WorkRate, "Weekend/Emergency Cost Rate", true);
        }

        /// <summary>
        /// Add is called on the empty rate before the properties are set through their setters, so
        /// the change checks run on an added object; Update then saves it.
        /// </summary>
        private static void insertDefault(eRateType type, string description, bool isCost)
        {
            TRate r = new TRate();
            r.Add();
            r.IsPredefined = true;
            r.RateType = type;
            r.Description = description;
            r.IsCostRate = isCost;
            r.Update();
        }
    }
}
