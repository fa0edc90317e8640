/*
 * Holds a staff record for one contact: the contact id, a classification id, a date, a record type
 * and anonymisation fields. Lists are read by contact or in full through a shared reader loop.
 * Saves send the columns to the base class through UpdateSpecific, and LoadDataSpecific fills the
 * fields from a row. RecordType is stored as its enum name and parsed back on load. Contact and
 * RecordTypeClassification are fetched lazily and held until their public cache flags are cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
	/// Summary description for TStaffRecord.
	/// </summary>
	public class TStaffRecord : TBase,
                                    IHasNotes
	{
		// constructor, loads the row from the database with the ID specified
		public TStaffRecord() : this(-1,eReadOptions.none){}

		/// <summary>
		/// An ItemID of zero or less, as with the default constructor, creates an unsaved record
		/// without reading the database.
		/// </summary>
		public TStaffRecord(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory=false;

			if (ItemID > 0)
				ReadDatabase();
		}
		/// <summary>
		/// MemberwiseClone copies fields one by one, so the clone shares the cached Contact and
		/// classification objects and copies the cache flags with them.
		/// </summary>
		public TStaffRecord CloneShallow()
		{
			return (TStaffRecord)this.MemberwiseClone();
		}
		/// <summary>
		/// Member names are stored as text in the RecordType column and parsed back without regard
		/// to case.
		/// </summary>
		public enum eStaffRecordType
		{
			Disciplinary,
			Lateness,
			General
		}
		/// <summary>
		/// The root is located by FindRoot with TContact as the target type.
		/// </summary>
		public override TBase Root { get { return FindRoot(typeof(TContact)); } }

		#region database const definitions
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStaffRecord)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TStaffRecord)].FriendlyName;
		#endregion

		#region master data
		#endregion
		#region GetList
        public static List<TStaffRecord> GetList(int contactID)
		{
			string sqlText = Garrora.Data.Sql.Format("select * from {0} where [ContactID]={1} {!dad}", DatabaseTableName, contactID);
			return GetList(sqlText);
		}
        public static List<TStaffRecord> GetList()
		{
            string sqlText = Garrora.Data.Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
			return GetList(sqlText);
		}
        /// <summary>
        /// The reader is released in the finally block even when a row fails to load. A null reader
        /// gives an empty list, and a maxRows of -1 reads every row.
        /// </summary>
        private static List<TStaffRecord> GetList(string sqlText)
		{
			TStaffRecord tmp = new TStaffRecord();
			List<TStaffRecord> l = new List<TStaffRecord>();

			TSuperBase.DbContainer db = new TSuperBase.DbContainer();
			int maxRows = -1;

			try
			{
				db = TSuperBase.GetListStart(sqlText);

				if (db.dataReader == null)
					 return l;

				int iCount = 0;
				while (db.dataReader.Read())
				{
					iCount++;
					tmp = new TStaffRecord();
					tmp.LoadData(db.dataReader, false);
					l.Add(tmp);

					if (maxRows >= 0 && iCount >= maxRows)
						break;
				}
			}
			finally
			{
				TSuperBase.GetListEnd(db);
			}
			return l;
		}
		#endregion

		#region Delete code
		protected override eDeleteMethod DeleteMethod(){ return eDeleteMethod.Archive;}
		#endregion

		#region Update
		/// <summary>
		/// Saves nothing unless something changed or the record is a draft. The anonymisation
		/// columns are written from the backing fields, and RecordType is written as its name, e.g.
		/// Lateness.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();

			int newVersion = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				cols.Add(new columnInfo("ContactID", ContactID));
				cols.Add(new columnInfo("RecordTypeClassificationID", RecordTypeClassificationID));
				cols.Add(new columnInfo("RecordDate", RecordDate));
				cols.Add(new columnInfo("RecordType", this.RecordType.ToString()));
				cols.Add(new columnInfo("Anonymised", _Anonymised));
                cols.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));
				ID = DoUpdate(cols, ref newVersion, isDraft);
				VersionNumber = newVersion;

			}
		}
		#endregion

		#region  Read
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				_ContactID =AssignValue(_ContactID,dr["ContactID"]);
				_RecordDate = AssignValue(_RecordDate, dr["RecordDate"]);
                _RecordTypeClassificationID = AssignValue(_RecordTypeClassificationID, dr["RecordTypeClassificationID"]);
				// A null or empty stored type falls back to General. Non-empty text that names no
				// member, such as Warning, makes Enum.Parse throw ArgumentException, which the
				// IndexOutOfRangeException handler does not catch.
				string recordTypeString = eStaffRecordType.General.ToString();
                recordTypeString = AssignValue(recordTypeString, dr["RecordType"]);
				if(recordTypeString == null || recordTypeString == "")
					recordTypeString = eStaffRecordType.General.ToString();
				_RecordType = (eStaffRecordType)Enum.Parse(typeof(eStaffRecordType),recordTypeString,true);
				_Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
                _AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
			}
			catch (System.IndexOutOfRangeException indexEx)
			{
				// Reached when the reader lacks a column. Fields read before that column keep
				// their new values.
				TBase.MissingColumnError(DatabaseTableName,indexEx.Message);
			}
		}
		#endregion


		#region private data members

		private int _ContactID;
		private int _RecordTypeClassificationID;
		private System.DateTime _RecordDate;
		private eStaffRecordType _RecordType;
		private bool _Anonymised;
        private DateTime? _AnonymisedDate;
        #endregion
		#region public properties

		public int ContactID
		{
			get { return _ContactID;}
			set
			{
				if(propertyChangeChecks(this, _ContactID, value, "ContactID"))
				{
					_ContactID = value;
					// GetCurrentMethod().Name here is the setter's name, set_ContactID, not the
					// property name. Every setter below does the same.
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        public int RecordTypeClassificationID
        {
            get { return _RecordTypeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _RecordTypeClassificationID, value, "RecordTypeClassificationID"))
                {
                    _RecordTypeClassificationID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

		public System.DateTime RecordDate
		{
			get{return _RecordDate;}
			set
			{
				if(propertyChangeChecks(this,_RecordDate, value,"RecordDate"))
				{
					_RecordDate=value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public eStaffRecordType RecordType
		{
			get{return _RecordType;}
			set
			{
				if(propertyChangeChecks(this,_RecordType, value,"RecordType"))
				{
					_RecordType=value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool Anonymised
		{
			get{return _Anonymised;}
			set
			{
				if(propertyChangeChecks(this,_Anonymised, value,"Anonymised"))
				{
					_Anonymised=value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        public DateTime? AnonymisedDate
        {
            get { return _AnonymisedDate; }
            set
            {
                if (propertyChangeChecks(this, _AnonymisedDate, value, "AnonymisedDate"))
                {
                    _AnonymisedDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
		#region Public Navigation Properties

        TContact _Contact;
        /// <summary>
        /// The first access reads the contact with Any_USE_WITH_CARE and caches the result,
        /// including null when ContactID is zero or less. Later reads return the cached value until
        /// Contact_CACHED is set to false.
        /// </summary>
        public TContact Contact
		{
			get
			{
				if (!Contact_CACHED)
				{
					if (ContactID > 0)
						_Contact = new TContact(ContactID, eReadOptions.Any_USE_WITH_CARE);
					else
						_Contact = null;

					Contact_CACHED = true;
				}
				return _Contact;
			}
		}
		[GarroraCacheFlag]
		public bool Contact_CACHED;

        /// <summary>
        /// Returns an empty string when the classification could not be loaded.
        /// </summary>
        public string RecordTypeString
        {
            get
            {
                if (RecordTypeClassification == null)
                {
                    return "";
                }
                else
                {
                    return RecordTypeClassification.Description;
                }
            }
        }

        TClassification _RecordTypeClassification;
        [GarroraReportOptions(true, false, "Record Type")]
        public TClassification RecordTypeClassification
        {
            // Reads with the Archived option. A RecordNotFoundException leaves null and still sets
            // the cache flag, so the lookup is not retried until the flag is cleared.
            get
            {
                if (!RecordTypeClassification_CACHED)
                {
                    _RecordTypeClassification = null;

                    try
                    {
                        _RecordTypeClassification = new TClassification(_RecordTypeClassificationID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException)
                    {
                        //do nothing
                    }

                    RecordTypeClassification_CACHED = true;
                }
                return _RecordTypeClassification;
            }
            // Sets only the cached object. RecordTypeClassificationID, which UpdateSpecific saves,
            // is left unchanged.
            set
            {
                _RecordTypeClassification = value;
                RecordTypeClassification_CACHED = true;
            }
        }

        [GarroraCacheFlag]
        public bool RecordTypeClassification_CACHED;

		#endregion

		#region IHasNotes Members

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion
	};
};
