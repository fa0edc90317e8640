/*
 * Maps one GPS capture session row onto a TBase record: an engineer's tracking run with start and
 * end dates, a description, a capture count and an active flag. Property setters feed change
 * tracking, which UpdateSpecific checks before it writes, and LoadDataSpecific fills the fields
 * directly from a reader. CaptureItems calls back into TGPSCaptureItem to list the fixes recorded
 * for this session. Engineer and EngineerInitials load the linked TContact on demand. Static list
 * methods return all sessions, the queued ones, or those of one engineer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using Core;
using Core.Exceptions;
using System.Web.UI.WebControls;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class TGPSCaptureSession : TBase, IIsSyncable
    {
        /// <summary>
        /// Resolved once from the shared metadata when the type is initialized, then handed to
        /// TBase through the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGPSCaptureSession)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TGPSCaptureSession)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        public bool IsSendToAll { get; set; }

        #region Include Contents of DatabaseColumns.cs
        private int _EngineerID;
        private DateTime _StartDate;
        private DateTime _EndDate;
        /// <summary>
        /// May be null after loading; the sort in GetList copes because String.Compare orders null
        /// before any string.
        /// </summary>
        private string _SessionDescription;
        private int _NumberOfCaptures;
        private bool _Active;        
        #endregion
        #region Cached Objects
        /// <summary>
        /// CaptureItems refills this list on every read; the property does not check
        /// captureItems_CACHED before it queries.
        /// </summary>
        private List<TGPSCaptureItem> _captureItems;
        #endregion
        #region Cached Object (CACHED) flags


        [GarroraCacheFlag]
        public bool captureItems_CACHED;
        #endregion

		/// <summary>
		/// Each setter stores the value only when propertyChangeChecks allows it, then passes the
		/// setter's reflected name, such as set_EngineerID, to afterPropertyChanged.
		/// </summary>
		public int EngineerID
        {
            get { return _EngineerID; }
            set
            {
                if (propertyChangeChecks(this, _EngineerID, value))
                {
                    _EngineerID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                if (propertyChangeChecks(this, _StartDate, value))
                {
                    _StartDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime EndDate
        {
            get { return _EndDate; }
            set
            {
                if (propertyChangeChecks(this, _EndDate, value))
                {
                    _EndDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public String SessionDescription
        {
            get { return _SessionDescription; }
            set
            {
                if (propertyChangeChecks(this, _SessionDescription, value))
                {
                    _SessionDescription = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int NumberOfCaptures
        {
            get { return _NumberOfCaptures; }
            set
            {
                if (propertyChangeChecks(this, _NumberOfCaptures, value))
                {
                    _NumberOfCaptures = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Active
        {
            get { return _Active; }
            set
            {
                if (propertyChangeChecks(this, _Active, value))
                {
                    _Active = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region Non-database, calculated properties
        /// <summary>
        /// Each read runs a fresh query through TGPSCaptureItem.GetList, ordered by ItemIndex, and
        /// replaces the held list; a caller who kept an earlier list still has that separate
        /// object.
        /// </summary>
        public List<TGPSCaptureItem> CaptureItems
        {
            get
            {
                _captureItems = TGPSCaptureItem.GetList(this);
                captureItems_CACHED = true;
                return _captureItems;
            }
        }
        #endregion

        #region Read-Only properties
        /// <summary>
        /// Not cached: each read builds a new TContact from the database, and returns null when
        /// that load throws RecordNotFoundException.
        /// </summary>
        public TContact Engineer
        {
            get
            {
                try
                {
                    return new TContact(EngineerID, eReadOptions.Active);
                }
                catch (RecordNotFoundException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Engineer is read up to four times here, and each read is a separate load. The full name
        /// is split on single spaces, and empty pieces from repeated spaces are skipped. Each
        /// remaining piece adds its uppercased first letter and a dot, then the final dot is
        /// dropped. For example, "alpha  beta gamma" splits into alpha, empty, beta and gamma,
        /// builds "A.B.G." and returns "A.B.G".
        /// </summary>
        public String EngineerInitials
        {
            get
            {
                if (Engineer == null) return "";
                if (Engineer.FullName == null || Engineer.FullName.Length == 0) return "";
                String output = "";
                String[] names = Engineer.FullName.Split(' ');
                foreach (String s in names)
                {
                    if (s.Length == 0) continue;
                    output += s.Substring(0, 1).ToUpper();
                    output += ".";
                }
                if (output.EndsWith(".")) output = output.Substring(0, output.Length - 1);
                return output;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The -1 ID skips ReadDatabase, so the object starts as a new, unsaved session.
        /// </summary>
        public TGPSCaptureSession() : this(-1, eReadOptions.none) { }
        public TGPSCaptureSession(Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is disabled before the read; only a positive ID loads a row.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion
        
        #region Retrieving the lists
  
        /// <summary>
        /// Lists sessions filtered by the {!dad} token that Sql.Format expands; the private loader
        /// then sorts them by description.
        /// </summary>
        public static List<TGPSCaptureSession> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1 = 1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Goes through TBase.GetList rather than the loader below, so the queued sessions come
        /// back without the description sort.
        /// </summary>
        public static List<TGPSCaptureSession> GetListOfQueued()
        {
            return TBase.GetList<TGPSCaptureSession>(Sql.Format("SELECT * FROM {0} WHERE Queued = {true} {!deleted} {!archived} {!draft}", DatabaseTableName));
        }
        /// <summary>
        /// Uses the same reader loop as the other data classes, with one added step. Once all rows
        /// are loaded, String.Compare sorts the list by SessionDescription; that comparison is
        /// culture-sensitive and puts null descriptions first. A null reader returns early, before
        /// any sort.
        /// </summary>
        static List<TGPSCaptureSession> GetList(String sqlText)
        {
           
            TGPSCaptureSession obj = new TGPSCaptureSession();
            List<TGPSCaptureSession> output = new List<TGPSCaptureSession>();

            DbContainer db = new DbContainer();
            int howMany = -1;

            try
            {
                db = GetListStart(sqlText);

                if (db.dataReader == null) return output;

                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    obj = new TGPSCaptureSession();
                    obj.LoadData(db.dataReader);
                    output.Add(obj);
                    if (howMany >= 0 && i >= howMany) break;
                }

                output.Sort((a, b) => { return String.Compare(a.SessionDescription, b.SessionDescription); });
            }
            finally
            {
                GetListEnd(db);
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Returns Delete, so TBase uses its delete path rather than archiving.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Delete; }

        /// <summary>
        /// Builds the column list only when something changed or a draft is being saved. DoUpdate
        /// returns the row ID and moves the version number through the reference parameter.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList Fields = new ArrayList();
            int VN = VersionNumber;
            if (SomethingChanged || isDraft)
            {
				Fields.Add(new columnInfo("EngineerID", EngineerID));
				Fields.Add(new columnInfo("StartDate", StartDate));
				Fields.Add(new columnInfo("EndDate", EndDate));
				Fields.Add(new columnInfo("SessionDescription", SessionDescription));
				Fields.Add(new columnInfo("NumberOfCaptures", NumberOfCaptures));
				Fields.Add(new columnInfo("Active", Active));				
                ID = DoUpdate(Fields, ref VN, isDraft);
                VersionNumber = VN;
            }
        }

        /// <summary>
        /// A missing column throws IndexOutOfRangeException from the reader, which
        /// MissingColumnError reports with the table name; fields assigned before it keep their new
        /// values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
          		_EngineerID = AssignValue(_EngineerID, dr["EngineerID"]);
          		_StartDate = AssignValue(_StartDate, dr["StartDate"]);
          		_EndDate = AssignValue(_EndDate, dr["EndDate"]);
          		_SessionDescription = AssignValue(_SessionDescription, dr["SessionDescription"]);
          		_NumberOfCaptures = AssignValue(_NumberOfCaptures, dr["NumberOfCaptures"]);
          		_Active = AssignValue(_Active, dr["Active"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }

        /// <summary>
        /// Sessions for one engineer ID, read through TBase.GetList with no sort.
        /// </summary>
        public static List<TGPSCaptureSession> GetListForContactID(int contactID)
        {
           return TBase.GetList<TGPSCaptureSession>(Sql.Format("SELECT * FROM {0} WHERE EngineerID = {1} {!dad}", DatabaseTableName, contactID));
        }

        /// <summary>
        /// Runs the same query as GetListForContactID but reads the ID from the contact, so a null
        /// contact throws NullReferenceException.
        /// </summary>
        public static List<TGPSCaptureSession> GetListForEngineer(TContact tContact)
        {
            return TBase.GetList<TGPSCaptureSession>(Sql.Format("SELECT * FROM {0} WHERE EngineerID = {1} {!dad}", DatabaseTableName, tContact.ID));
        }
    }
}
