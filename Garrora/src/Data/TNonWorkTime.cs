using System;
using System.Collections;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;

using Core;
using Core.Exceptions;
using System.Collections.Generic;

namespace Garrora.Data
{
    /// <summary>
    /// Used to manage NonWorkTime table
    /// </summary>
    public class TNonWorkTime : TBase
    {
		/// <summary>
		/// Name of the table in the database
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNonWorkTime)].DatabaseTable;
		
		/// <summary>
		/// User friendly name for the class
		/// </summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TNonWorkTime)].FriendlyName; 

		private int _ContactID = 0;
		private DateTime _Start = System.DateTime.MinValue;
		private DateTime _End = System.DateTime.MinValue;
		private int _NonWorkTypeID = 0;
		private string _preloadFirstName;
		private string _prefloatSurname;


		private TContact _Contact;
        [GarroraCacheFlag]
		public bool Contact_CACHED;
		private TNonWorkType _NonWorkType;
        [GarroraCacheFlag]
		public bool NonWorkType_CACHED;

        /// <summary>
        /// Moves the period to day d while keeping both clock times. If the end time is earlier
        /// than the start time, the end rolls to the next day, e.g. 22:00-02:00 on the 5th ends at
        /// 02:00 on the 6th.
        /// </summary>
        public void TimeSheetEditorSetStartDate(DateTime d)
        {
            // Writes the field directly, so propertyChangeChecks and afterPropertyChanged are not
            // run for this change.
            _Start = d.Date.AddTicks(_Start.TimeOfDay.Ticks);
            if (_Start.TimeOfDay <= _End.TimeOfDay)
            {
                _End = d.Date.AddTicks(_End.TimeOfDay.Ticks);
            }
            else
            {
                _End = d.Date.AddDays(1).AddTicks(_End.TimeOfDay.Ticks);
            }
        }

        /// <summary>
        /// Moves the period so that it ends on day d, keeping both clock times. If the start time
        /// is later than the end time, the start goes back one day, e.g. 22:00-02:00 ending on the
        /// 6th starts at 22:00 on the 5th.
        /// </summary>
        public void TimeSheetEditorSetEndDate(DateTime d)
        {
            _End = d.Date.AddTicks(_End.TimeOfDay.Ticks);
            if (_Start.TimeOfDay <= _End.TimeOfDay)
            {
                _Start = d.Date.AddTicks(_Start.TimeOfDay.Ticks);
            }
            else
            {
                // The end keeps day d, so an overnight period starts the day before.
                _Start = d.Date.AddDays(-1).AddTicks(_Start.TimeOfDay.Ticks);
            }
        }

		/// <value>Gets/sets the contact ID value</value>
		public int ContactID
		{
			get
			{
				return this._ContactID;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._ContactID, value, nameof(ContactID)))
				{
					this._ContactID = value;
					this.Contact_CACHED = false;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}
		/// <value>Gets/sets the NonWorkType ID value</value>
		public int NonWorkTypeID
		{
			get
			{
				return this._NonWorkTypeID;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._NonWorkTypeID, value, nameof(NonWorkTypeID)))
				{
					this._NonWorkTypeID = value;
					this.NonWorkType_CACHED = false;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}
		/// <value>Gets/sets the NonWorkTime start value</value>
		public DateTime Start
		{
			get
			{
				return this._Start;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._Start, value, nameof(Start)))
				{
					this._Start = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}
		/// <value>Gets/sets the NonWorkTime end value</value>
		public DateTime End
		{
			get
			{
				return this._End;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._End, value, nameof(End)))
				{
					this._End = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}

        public bool AllowUserEdit
        {
            get;
            set;
        }

        /// <summary>
        /// used by gap marker finder
        /// </summary>
        public bool IsGapMarker
        {
            get;
            set;
        }

		public DateTime Start_Time
		{
			get
			{
				 return this.Start;
			}
			set
			{
				// Keeps the start date and takes only hour and minute from value, with seconds set
				// to 0. The end is then moved to the start date, which can put the end before the
				// start for an overnight period.
				this.Start = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, value.Hour, value.Minute, 0);
				this.End = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, this.End.Hour, this.End.Minute, 0);
			}
		}
		public DateTime End_Time
		{
			get
			{
				 return this.End;
			}
			set
			{
				// The end always takes the start's date, so an end time earlier than the start
				// time is stored as End < Start. Saving and loading roll it to the next day.
				this.End = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, value.Hour, value.Minute, 0);
			}
		}
		
		
		public DateTime Start_Date
		{
			get
			{
				 return this.Start;
			}
			set
			{
                
				// Both ends are put on the chosen date, keeping their times. An end that was on
				// the next day comes back to the same day as the start.
				this.Start = new DateTime(value.Year, value.Month, value.Day, this.Start.Hour, this.Start.Minute, 0);
				this.End = new DateTime(value.Year, value.Month, value.Day, this.End.Hour, this.End.Minute, 0);
			}
		}
		
		[GarroraReportOptions(true, true, "Engineer")]
		public string ContactName
		{
			get
			{
				if (this.Contact == null)
				{
					return "";
				}
				return Contact.DisplayName;
			}
		}
		
		public string PreloadContactName
		{
			get
			{
				// Only filled when the list was loaded with preloadContact. Otherwise this returns
				// a single space between two null values.
				return this._preloadFirstName + " " + this._prefloatSurname;
			}
		}
        
		/// <value>Gets the TContact object specified by the ContactID property. (read-only)</value>
		public TContact Contact
		{
			// Loads the contact only once. The flag is set even when the contact is not found or
			// ContactID <= 0, so a null result is cached as well. The ContactID setter clears
			// Contact_CACHED so the new contact is loaded again.
			get
			{
				if (this.Contact_CACHED == false)
				{
					this._Contact = null;
					try
					{
						if (this.ContactID > 0)
						{
							// Reads with eReadOptions.Archived, so a period that belongs to an
							// archived contact still shows its name.
							this._Contact = new TContact(this.ContactID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException ex)
					{
					}
					this.Contact_CACHED = true;
				}
				return _Contact;
			}
		}
		[GarroraReportOptions(true, true, "Type")]
		public string NonWorkType_String
		{
			get
			{
				if (this.NonWorkType == null)
				{
					return "";
				}
				return NonWorkType.Description;
			}
		}
        
		/// <value>Gets the TNonWorkType object specified by the NonWorkTypeID property. (read-only)</value>
		public TNonWorkType NonWorkType
		{
			// Loads the type once and caches null for a missing record or an ID <= 0. The
			// NonWorkTypeID setter clears the flag so the new type is loaded again.
			get
			{
				if (this.NonWorkType_CACHED == false)
				{
					this._NonWorkType = null;
					try
					{
						if (this._NonWorkTypeID > 0)
						{
							this._NonWorkType = new TNonWorkType(this._NonWorkTypeID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException ex)
					{
					}
					this.NonWorkType_CACHED = true;
				}
				return _NonWorkType;
			}
		}


		protected override string GetObjectFriendlyName
		{
			get
			{
				return FriendlyName;
			}
		}

		protected override string GetDatabaseTableName
		{
			get
			{
				return DatabaseTableName;
			}
		}
        
        
        public TNonWorkTime() : this(-1, eReadOptions.none)
		{
		}

		public TNonWorkTime(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// default is to track history (relies on header table having a HistoryFunctionsEnabled property)
			this._keepHistory = false;
			// this datatype only will be tracked so we don't need to keep history
			if (ItemID > 0)
			{
				this.ReadDatabase();
			}
		}
        
		// called when someone wants the Root object for this object
		public override TBase Root
		{
			get
			{
				return base.FindRoot(typeof(TContact));
			}
		}

		public override void Add()
		{
			// The base Add runs first, so the defaults set afterwards count as property changes
			// through the setters.
			base.Add();
			SetDefaults();
		}

		public override void Add(bool CreateDraft)
		{
			base.Add(CreateDraft);
			SetDefaults();
		}

		private void SetDefaults()
		{
			// The default period is thirty minutes from now. DateTime.Now is read twice, so End
			// can differ from Start by slightly more than thirty minutes.
			Start = System.DateTime.Now;
			End = System.DateTime.Now.AddMinutes(30);

		}

        public static List<TNonWorkTime> GetList()
        {
            
            return GetList(Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TNonWorkTime> GetList(int contactID)
        {
            return GetList(Sql.Format("select * from {0} WHERE [ContactID]={1} {!dad}", DatabaseTableName, contactID));
        }
        

        public static List<TNonWorkTime> GetList(DateTime startDate, DateTime endDate)
        {
            return GetList(startDate, endDate, null);
        }


        /// <summary>
        /// Filters on Start only, including both ends. A period that starts before startDate but
        /// runs into the range is not returned.
        /// </summary>
        public static List<TNonWorkTime> GetList(DateTime startDate, DateTime endDate, int? contactID )
        {
            string start = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string end = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            
            // The contact name columns use aliases that GetList reads back when preloadContact is
            // set. The LEFT JOIN keeps periods that have no matching contact.
            string s = "select {0}.*, {3}.Firstname as _PRELOADFIRSTNAME, {3}.Surname as _PRELOAD_SURNAME from {0} LEFT JOIN {3} ON {3}.[ID]={0}.[ContactID] ";
            
            
            if (contactID.HasValue)
            {
                s += "WHERE {0}.[ContactID]=" + contactID.ToString() + " AND [Start] BETWEEN {1} AND {2} {!dad}";
            }
            else
            {
                s += "WHERE [Start] BETWEEN {1} AND {2} {!dad}";
            }


            // The first DatabaseTableName prefixes the {!dad} columns; then {0} is the table, {1} and
            // {2} are the formatted start and end dates, and {3} is the contact table.
            s = Sql.Format(s, true, DatabaseTableName, DatabaseTableName, start, end, TContact.DatabaseTableName);
                        
            return GetList(s, true);
        }



        private static List<TNonWorkTime> GetList(string sqlText)
        {
            return GetList(sqlText, false);
        }

        private static List<TNonWorkTime> GetList(string sqlText, bool preloadContact)
        {
            TNonWorkTime tmp = new TNonWorkTime();
            List<TNonWorkTime> lst = new List<TNonWorkTime>();
            TSuperBase.DbContainer db = new TSuperBase.DbContainer();
            // -1 means there is no row limit. The break below is only reached for values of 0 or
            // more.
            int maxRows = -1;

            try
            {
                // GetListEnd in the finally block always runs, including on the early return when
                // there is no reader.
                db = GetListStart(sqlText);
                if (db.dataReader == null)
                {
                    return lst;
                }
                // safeguard check but a continuous loop here would solve the server
                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    tmp = new TNonWorkTime();
                    tmp.LoadData(db.dataReader);

					if (preloadContact)
					{
						// These columns exist only in the joined query. Asking for them with
						// preloadContact set on a plain select would throw.
						tmp._preloadFirstName = AssignValue(tmp._preloadFirstName, db.dataReader["_PRELOADFIRSTNAME"]);
						tmp._prefloatSurname = AssignValue(tmp._prefloatSurname, db.dataReader["_PRELOAD_SURNAME"]);
					}

					lst.Add(tmp);
                    if (maxRows >= 0 && i >= maxRows)
                    {
                        break;
                    }
                }

            }
            finally
            {
                GetListEnd(db);
            }
            
            return lst;
        }


        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList lst = new ArrayList();
			int newVersionNumber = this.VersionNumber;

			if (this.SomethingChanged || isDraft)
			{
				// this method just handles the incrementing of the version number- 
				// then the base methods will handle the saving of the changes
				// this method will be called by both draft saves and normal saves so
				// this is a great place to increment the version number
				lst.Add(new columnInfo("ContactID", this.ContactID));
				lst.Add(new columnInfo("Start", this.Start));
				// The stored end is never before the start. A reversed pair is saved with the end
				// moved to the day after the start date at the end's time. For example, Start 5th
				// 22:00 and End 5th 02:00 is saved as 6th 02:00.
				if (this.End >= this.Start)
				{
					lst.Add(new columnInfo("End", this.End));
				}
				else
				{
					lst.Add(new columnInfo("End", this.Start.Date.AddDays(1).AddTicks(this.End.TimeOfDay.Ticks)));
				}
				
				lst.Add(new columnInfo("NonWorkTypeID", this.NonWorkTypeID));
				this.ID = DoUpdate(lst, ref newVersionNumber, isDraft);
				this.VersionNumber = newVersionNumber;
			}
		}
        
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			
			// loads data owned by THIS class
			try
			{
				this._ContactID = AssignValue(this._ContactID, dr["ContactID"]);
				this._Start = AssignValue(this._Start, dr["Start"]);
				this._End = AssignValue(this._End, dr["End"]);

                // The same next-day rule used when saving is applied when loading, so records
                // stored with End < Start are read as overnight periods.
                if (this.End < this.Start)
                {
                    this._End = this.Start.Date.AddDays(1).AddTicks(this.End.TimeOfDay.Ticks);
                }
				this._NonWorkTypeID = AssignValue(this._NonWorkTypeID, dr["NonWorkTypeID"]);
			}
			catch (System.IndexOutOfRangeException Ex)
			{
				MissingColumnError(DatabaseTableName, Ex.Message);
			}

		}
	}


}
