/*
 * Holds one dated pay record for a contact: a record type, three hourly rates, a monthly rate, and
 * commission and target figures, persisted through TBase. Each setter stores a value only when
 * propertyChangeChecks allows it, then calls afterPropertyChanged. RecordTypeString and
 * CurrentRate give text and rate views of the record type. Contact lazily reads the owning
 * TContact, and Root asks FindRoot for a TContact. Lists come from one reader loop fed by two
 * queries, while UpdateSpecific and LoadDataSpecific map the fields to columns, storing RecordType
 * by its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
    public class TStaffSalary : TBase, IHasNotes
    {
        /// <summary>
        /// Members are stored by name (see UpdateSpecific), so renaming one stops existing rows
        /// from parsing.
        /// </summary>
        public enum eStaffSalaryType
        {
            Monthly,
            Weekly,
            Hourly
        }

        public static string DatabaseTableName = Garrora.TConst.ObjectMetadata[typeof(TStaffSalary)].DatabaseTable;
        public static string FriendlyName = Garrora.TConst.ObjectMetadata[typeof(TStaffSalary)].FriendlyName;

        /// <summary>
        /// ContactID keys both GetList(contactID) and the lazy Contact read.
        /// </summary>
        public int ContactID
        { 
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _ContactID;

        /// <summary>
        /// HourlyRate1 is the value CurrentRate reports for Hourly records; HourlyRate2 and
        /// HourlyRate3 are only stored and loaded.
        /// </summary>
        public decimal HourlyRate1
        {
            get { return _HourlyRate1; }
            set
            {
                if (propertyChangeChecks(this, _HourlyRate1, value))
                {
                    _HourlyRate1 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _HourlyRate1;

        public decimal HourlyRate2
        {
            get { return _HourlyRate2; }
            set
            {
                if (propertyChangeChecks(this, _HourlyRate2, value))
                {
                    _HourlyRate2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _HourlyRate2;

        public decimal HourlyRate3
        {
            get { return _HourlyRate3; }
            set
            {
                if (propertyChangeChecks(this, _HourlyRate3, value))
                {
                    _HourlyRate3 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _HourlyRate3;

        public decimal MonthlyRate
        {
            get { return _MonthlyRate; }
            set
            {
                if (propertyChangeChecks(this, _MonthlyRate, value))
                {
                    _MonthlyRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _MonthlyRate;

        public decimal CommissionStart
        {
            get { return _CommissionStart; }
            set
            {
                if (propertyChangeChecks(this, _CommissionStart, value))
                {
                    _CommissionStart = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _CommissionStart;

        public decimal MonthlyTarget
        {
            get { return _MonthlyTarget; }
            set
            {
                if (propertyChangeChecks(this, _MonthlyTarget, value))
                {
                    _MonthlyTarget = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        decimal _MonthlyTarget;
        
        public DateTime RecordDate
        {
            get { return _RecordDate; }
            set
            {
                if (propertyChangeChecks(this, _RecordDate, value))
                {
                    _RecordDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        DateTime _RecordDate;

        public eStaffSalaryType RecordType
        {
            get { return _RecordType; }
            set
            {
                if(propertyChangeChecks(this, _RecordType, value))
                {
                    _RecordType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        eStaffSalaryType _RecordType;
        /// <summary>
        /// The setter needs an exact, case-sensitive member name, so "Weekly" sets Weekly. Any
        /// other text, null included, leaves RecordType unchanged without an error.
        /// </summary>
        public string RecordTypeString {
            get { return RecordType.ToString(); }
            set
            {
                if (value == eStaffSalaryType.Hourly.ToString())
                {
                    RecordType = eStaffSalaryType.Hourly;
                    return;
                }
                if (value == eStaffSalaryType.Monthly.ToString())
                {
                    RecordType = eStaffSalaryType.Monthly;
                    return;
                }
                if (value == eStaffSalaryType.Weekly.ToString())
                {
                    RecordType = eStaffSalaryType.Weekly;
                }
            }
        }
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// The contact is read with eReadOptions.Any_USE_WITH_CARE, and a ContactID of 0 or less
        /// caches null. The result, null included, is kept until Contact_CACHED is set to false;
        /// the ContactID setter does not clear that flag.
        /// </summary>
        public TContact Contact
        {
            get
            {
                if (Contact_CACHED == false)
                {
                    if (ContactID > 0)
                    {
                        _Contact = new TContact(ContactID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else
                    {
                        _Contact = null;
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }
        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;

        /// <summary>
        /// Monthly gives MonthlyRate and Hourly gives HourlyRate1. Weekly has no branch of its own
        /// and yields null.
        /// </summary>
        public decimal? CurrentRate
        {
            get
            {
                if(RecordType == eStaffSalaryType.Monthly)
                {
                    return MonthlyRate;
                }
                else if (RecordType == eStaffSalaryType.Hourly)
                {
                    return HourlyRate1;
                }
                else
                {
                    return null;
                }
            }
        }



        /// <summary>
        /// Default Empty Constructor
        /// This creates a new object in memory.
        /// This will normally be used to create a new empty/blank record.
        /// </summary>
        public TStaffSalary() : this(-1) { }

        /// <summary>
        /// Constructor - generic
        /// Can be used to create BLANK or NEW Object or use the opt parameter of
        /// TBase.eReadOptions to read specific object BUT IF YOU ARE SELECTING BY PRIMARY KEY YOU SHOULD USE THE eReadOptions.Active/Any constructor.
        /// </summary>
        public TStaffSalary(int ItemID, eReadOptions opt = eReadOptions.none) : base(ItemID, opt)
        {
            // History is off for this type, and only a positive ItemID causes a read.
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field, so the clone carries the same ID, cache flag and
        /// cached TContact instance as this object.
        /// </summary>
        public TStaffSalary CloneShallow()
        {
            return (TStaffSalary)this.MemberwiseClone();
        }

        public override TBase Root
        {
            get
            {
                // Passes TContact to FindRoot as the type of root to look for.
                return FindRoot(typeof(TContact));
            }
        }

        public static List<TStaffSalary> GetList(int contactID)
        {
            // Returns every salary row for one contact, with the {!dad} filter applied as in the
            // unfiltered overload.
            return GetList(Sql.Format("select * from {0} where [ContactID]={1} {!dad}", DatabaseTableName, contactID));
        }

        static public List<TStaffSalary> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// GetListStart opens a reader and each row becomes a fresh object filled by LoadData. The
        /// finally block makes GetListEnd run on the early return and on an exception. A null
        /// reader yields an empty list, and with maxListItems at -1 every row is returned.
        /// </summary>
        static private List<TStaffSalary> GetList(string sqlText)
        {
            TStaffSalary obj = new TStaffSalary();
            List<TStaffSalary> list = new List<TStaffSalary>();
            DbContainer dbc = new DbContainer();
            int maxListItems = -1;

            try
            {
                dbc = GetListStart(sqlText);

                if (dbc.dataReader == null)
                {
                    return list;
                }

                int counter = 0;
                while (dbc.dataReader.Read())
                {
                    counter++;
                    obj = new TStaffSalary();
                    obj.LoadData(dbc.dataReader, false);
                    list.Add(obj);
                    if ((maxListItems >= 0) && (counter >= maxListItems))
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return list;
        }

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Writes the nine columns, RecordType as its name text, only when something changed or for
        /// a draft. DoUpdate returns the ID and sets the new version through ref.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            //any database fields (excluding keys) setup a list
            ArrayList updates = new ArrayList();
            int newVersion = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                updates.Add(new columnInfo("ContactID", ContactID));
                updates.Add(new columnInfo("RecordDate", RecordDate));
                updates.Add(new columnInfo("RecordType", RecordType.ToString()));
                updates.Add(new columnInfo("HourlyRate1", HourlyRate1));
                updates.Add(new columnInfo("HourlyRate2", HourlyRate2));
                updates.Add(new columnInfo("HourlyRate3", HourlyRate3));
                updates.Add(new columnInfo("MonthlyRate", MonthlyRate));
                updates.Add(new columnInfo("CommissionStart", CommissionStart));
                updates.Add(new columnInfo("MonthlyTarget", MonthlyTarget));
                
                ID = DoUpdate(updates, ref newVersion, isDraft);
                VersionNumber = newVersion;
            }
        }

        /// <summary>
        /// An absent column makes the reader indexer throw IndexOutOfRangeException, which goes to
        /// MissingColumnError and leaves the later fields unread.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _RecordDate = AssignValue(_RecordDate, dr["RecordDate"]);
                // Monthly is set as the default before AssignValue and applied again if the column
                // comes back null or empty. Parsing ignores case, so a stored "hourly" loads as
                // Hourly.
                string recordType = eStaffSalaryType.Monthly.ToString();
                recordType = AssignValue(recordType, dr["RecordType"]);
                if(recordType == null || recordType == "")
                {
                    recordType = eStaffSalaryType.Monthly.ToString();
                }
                _RecordType = (eStaffSalaryType)Enum.Parse(typeof(eStaffSalaryType), recordType, true);
                _HourlyRate1 = AssignValue(_HourlyRate1, dr["HourlyRate1"]);
                _HourlyRate2 = AssignValue(_HourlyRate2, dr["HourlyRate2"]);
                _HourlyRate3 = AssignValue(_HourlyRate3, dr["HourlyRate3"]);
                _MonthlyRate = AssignValue(_MonthlyRate, dr["MonthlyRate"]);
                _CommissionStart = AssignValue(_CommissionStart, dr["CommissionStart"]);
                _MonthlyTarget = AssignValue(_MonthlyTarget, dr["MonthlyTarget"]);

            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
